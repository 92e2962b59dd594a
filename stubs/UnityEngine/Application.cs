// Stand-in for the Unity engine (not available here): Time, Screen, Application, Debug, PlayerPrefs.
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    // Set by the frame loop (fixed step, so runs repeat). deltaTime = EngineLoop.DeltaTime * timeScale, and s_Time adds
    // it up (game time: coroutine waits and physics freeze at timeScale 0); realtimeSinceStartup is the unscaled sum of
    // the steps (frameCount * DeltaTime).
    public static class Time
    {
        internal static float s_DeltaTime = EngineLoop.DeltaTime;
        internal static float s_Time;
        internal static int s_FrameCount;
        static double s_GameTime;
        static double s_RealTime;

        public static float deltaTime => s_DeltaTime;
        public static float realtimeSinceStartup => (float)s_RealTime;
        public static int frameCount => s_FrameCount;

        public static float timeScale { get; set; } = 1f;

        // Called by the frame loop at the start of each frame.
        internal static void Advance(float step)
        {
            s_FrameCount++;
            s_RealTime += step;
            s_DeltaTime = step * timeScale;
            s_GameTime += s_DeltaTime;
            s_Time = (float)s_GameTime;
        }
    }

    // A fixed 720 x 1280 portrait screen.
    public static class Screen
    {
        internal const int Width = 720;
        internal const int Height = 1280;

        public static int width => Width;
        public static int height => Height;
        public static Resolution currentResolution => new Resolution { width = Width, height = Height };
    }

    public enum RuntimePlatform
    {
        Android = 11,
        LinuxPlayer = 13,
    }

    public static class Application
    {
        public static string persistentDataPath => EngineLoop.PersistentDataPath;

        /// <summary>
        /// Always true here; in Unity it is false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;

        public static RuntimePlatform platform => EngineLoop.Platform;

        /// <summary>
        /// Only sets a flag for the frame loop; in Unity, Quit ends the player.
        /// </summary>
        public static void Quit() { EngineLoop.QuitRequested = true; }
    }

    public static class Debug
    {
        public static void Log(object message) => EngineLoop.LogWriter.WriteLine(Format(message));
        public static void LogWarning(object message) => EngineLoop.LogWriter.WriteLine("Warning: " + Format(message));
        public static void LogError(object message) => EngineLoop.LogWriter.WriteLine("Error: " + Format(message));

        static string Format(object message) => message == null ? "Null" : message.ToString();
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace() => new System.Diagnostics.StackTrace(1, true).ToString();
    }

    // Persisted as key=value lines (kind:key=value) in <PersistentDataPath>/PlayerPrefs.txt,
    // read lazily on first access, written on every Set.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_Values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, string> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int eq = line.IndexOf('=');
                        s_Values[line.Substring(0, eq)] = line.Substring(eq + 1);
                    }
                return s_Values;
            }
        }

        static void Save()
        {
            var lines = new List<string>();
            foreach (KeyValuePair<string, string> kv in Values) lines.Add(kv.Key + "=" + kv.Value);
            File.WriteAllLines(FilePath, lines);
        }

        public static int GetInt(string key)
        {
            return Values.TryGetValue("int:" + key, out string s) ? int.Parse(s, CultureInfo.InvariantCulture) : 0;
        }

        public static void SetInt(string key, int value)
        {
            Values["int:" + key] = value.ToString(CultureInfo.InvariantCulture);
            Save();
        }

        public static float GetFloat(string key, float defaultValue)
        {
            return Values.TryGetValue("float:" + key, out string s) ? float.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            Values["float:" + key] = value.ToString("R", CultureInfo.InvariantCulture);
            Save();
        }
    }
}
