// Stand-in for the Unity engine (not available here): scene loading (the frame loop performs it at the end of the frame).
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Pending load, picked up by the frame loop (EngineLoop.Step) after the current frame's work: it destroys the
        // previous scene's objects except DontDestroyOnLoad ones and raises EngineLoop.SceneLoaded(name). The last
        // call in a frame wins.
        internal static string s_PendingScene;

        public static void LoadScene(string sceneName)
        {
            s_PendingScene = sceneName;
        }
    }
}
