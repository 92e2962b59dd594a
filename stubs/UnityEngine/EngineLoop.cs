// Stand-in for the Unity engine (not available here): EngineLoop, what the host drives (not Unity API).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // What the host drives: settings, the frame loop, mouse events, native messages, quitting, scene access.
    //
    // Step() runs one frame, in this order:
    //   1. time: Time.frameCount++, realtimeSinceStartup += DeltaTime, deltaTime = DeltaTime * Time.timeScale,
    //      time += deltaTime
    //   2. input edges: the mouse event posted since the last frame takes effect (mousePosition, GetMouseButton*)
    //   3. EventSystem pointer dispatch: OnPointerDown / OnDrag / OnPointerUp to every active, enabled handler
    //   4. Start for behaviours not started yet (Awake done, active and enabled, added before this frame), then
    //      Update for every started, active, enabled MonoBehaviour, in creation order; behaviours added during the
    //      frame get Start/Update from the next frame
    //   5. coroutines (WaitForSeconds on game time, null = next frame)
    //   6. 2D physics (falling, resting, triggers, collisions; skipped when deltaTime is 0)
    //   7. deferred Destroy (OnDestroy, removal)
    //   8. pending SceneManager.LoadScene: the previous scene's objects except DontDestroyOnLoad ones are destroyed,
    //      then SceneLoaded(name) is raised
    // An exception out of a message, coroutine or pointer handler is logged and the frame goes on.
    public static class EngineLoop
    {
        // Folder that Resources.Load reads.
        public static string ResourcesRoot { get; set; }

        // Returned by Application.persistentDataPath; must be set before the game first reads it.
        public static string PersistentDataPath { get; set; }

        public static RuntimePlatform Platform { get; set; } = RuntimePlatform.LinuxPlayer;

        // Fixed frame step in seconds.
        internal const float DeltaTime = 1f / 30f;

        public static TextWriter LogWriter { get; set; } = Console.Out;

        // Set by Application.Quit().
        public static bool QuitRequested { get; internal set; }

        // Scene root objects in creation order.
        public static IEnumerable<GameObject> Roots
        {
            get
            {
                foreach (GameObject go in World.Objects.ToArray())
                    if (go.m_Transform.m_Parent == null) yield return go;
            }
        }

        // Like GameObject.Find, but returns null instead of creating.
        public static GameObject FindExisting(string path) => World.FindGameObject(path, false);

        // Raised at the end of the frame in which SceneManager.LoadScene(name) was called, after the previous scene's
        // objects (except DontDestroyOnLoad ones) were destroyed; the host puts the scene's objects in here.
        public static event Action<string> SceneLoaded;

        public static void Step()
        {
            Time.Advance(DeltaTime);
            Input.NextFrame();
            EventSystem.DispatchPointer();
            StartAndUpdate();
            World.TickCoroutines();
            Physics2DWorld.Step(Time.deltaTime);
            World.ProcessPendingDestroys();
            LoadPendingScene();
        }

        // Runs frames for that many seconds of unscaled time (seconds / DeltaTime frames, rounded up), so a wait
        // ends even while Time.timeScale is 0. Stops early once the game called Application.Quit().
        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / DeltaTime - 1e-4);
            for (int i = 0; i < frames && !QuitRequested; i++) Step();
        }

        // Mouse (button 0) in screen pixels, (0,0) bottom-left; takes effect in the next frame.
        public static void MouseDown(float x, float y) => Input.Post(Input.MouseEvent.Down, x, y);
        public static void MouseMove(float x, float y) => Input.Post(Input.MouseEvent.Move, x, y);
        public static void MouseUp(float x, float y) => Input.Post(Input.MouseEvent.Up, x, y);

        // What UnitySendMessage does, at once: the first root object with that name (the SDK's receiver is one) gets
        // the call on each of its MonoBehaviours that has an instance method of that name (public or not, base classes
        // included) taking one string. A name that finds nothing is reported, as in Unity (it is the player's input).
        public static void SendMessage(string objectName, string method, string arg)
        {
            GameObject target = null;
            foreach (GameObject go in World.Objects)
                if (go.name == objectName && go.m_Transform.m_Parent == null) { target = go; break; }
            if (target == null)
            {
                Debug.LogError("SendMessage: object " + objectName + " not found!");
                return;
            }
            bool received = false;
            foreach (Component c in target.m_Components.ToArray())
                if (c is MonoBehaviour mb && Messages.Send(mb, method, arg, typeof(string))) received = true;
            if (!received) Debug.LogError("SendMessage " + method + " has no receiver!");
        }

        // The app goes away: OnApplicationPause(true), then OnApplicationQuit, to every live behaviour (Awake done,
        // active in hierarchy), in creation order.
        public static void Quit()
        {
            foreach (MonoBehaviour mb in World.Behaviours.ToArray())
                if (mb.m_AwakeCalled && mb.m_GameObject.activeInHierarchy)
                    Messages.Send(mb, "OnApplicationPause", true, typeof(bool));
            foreach (MonoBehaviour mb in World.Behaviours.ToArray())
                if (mb.m_AwakeCalled && mb.m_GameObject.activeInHierarchy)
                    Messages.Send(mb, "OnApplicationQuit");
        }

        static void StartAndUpdate()
        {
            MonoBehaviour[] behaviours = World.Behaviours.ToArray();
            int frame = Time.frameCount;
            foreach (MonoBehaviour mb in behaviours)
            {
                if (mb.m_Started || !mb.m_AwakeCalled || mb.m_AddedFrame >= frame || !mb.isActiveAndEnabled) continue;
                mb.m_Started = true;
                Messages.Send(mb, "Start");
            }
            foreach (MonoBehaviour mb in behaviours)
            {
                if (!mb.m_Started || !mb.isActiveAndEnabled) continue;
                Messages.Send(mb, "Update");
            }
        }

        static void LoadPendingScene()
        {
            string scene = SceneManager.s_PendingScene;
            if (scene == null) return;
            SceneManager.s_PendingScene = null;
            foreach (GameObject go in World.Objects.ToArray())
                if (go.m_Transform.m_Parent == null && !go.m_DontDestroyOnLoad) World.DestroyNow(go);
            World.ProcessPendingDestroys();
            SceneLoaded?.Invoke(scene);
        }

        // An exception thrown out of a message, coroutine or pointer handler: logged, and the loop goes on.
        public static void LogException(Exception e)
        {
            if (e is System.Reflection.TargetInvocationException) e = e.InnerException;
            LogWriter.WriteLine("Exception: " + e.GetType().Name + ": " + e.Message);
            // the game's frames only: the reflection frames of the message dispatch are left out
            foreach (string line in e.StackTrace.Split('\n'))
            {
                string l = line.TrimEnd('\r');
                if (l.Contains("System.Reflection.") || l.Contains("InvokeStub_") || l.Contains("System.RuntimeMethodHandle.")) continue;
                LogWriter.WriteLine(l);
            }
        }
    }
}
