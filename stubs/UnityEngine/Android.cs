// Stand-in for the Unity engine (not available here): Android JNI bridge; the phone and its SDK are not here.
using System.Collections.Generic;

namespace UnityEngine
{
    // Call writes "[Android] <method>(<args joined by ", ">)" to the log; Call<T> does the same and returns default(T).
    public class AndroidJavaObject
    {
        internal readonly string m_Name;

        internal AndroidJavaObject(string name) { m_Name = name; }

        public void Call(string methodName, params object[] args) => LogCall(methodName, args);

        public T Call<T>(string methodName, params object[] args)
        {
            LogCall(methodName, args);
            return default;
        }

        static void LogCall(string methodName, object[] args)
        {
            var parts = new List<string>();
            foreach (object a in args) parts.Add(a == null ? "null" : a.ToString());
            EngineLoop.LogWriter.WriteLine("[Android] " + methodName + "(" + string.Join(", ", parts) + ")");
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }

        // An object standing for the static field (e.g. "currentActivity"; the game asks only for objects).
        public T GetStatic<T>(string fieldName) => (T)(object)new AndroidJavaObject(m_Name + "." + fieldName);
    }
}
