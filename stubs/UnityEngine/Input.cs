// Stand-in for the Unity engine (not available here): mouse input, set by the frame loop from the host's events.
namespace UnityEngine
{
    // Only button 0 (the touch/left button; the game asks for no other). The host's mouse event (EngineLoop.MouseDown/
    // Move/Up) takes effect in the next frame (the host runs one after each event): s_Down/s_Up are true during
    // exactly one frame, s_Held while pressed.
    public static class Input
    {
        internal enum MouseEvent { Down, Move, Up }

        internal static Vector3 s_MousePosition;
        internal static Vector3 s_PrevPosition;      // the position during the previous frame
        internal static bool s_Held;
        internal static bool s_Down;
        internal static bool s_Up;
        static (MouseEvent kind, Vector3 pos)? s_Pending;

        public static Vector3 mousePosition => s_MousePosition;

        public static bool GetMouseButton(int button) => s_Held;
        public static bool GetMouseButtonDown(int button) => s_Down;
        public static bool GetMouseButtonUp(int button) => s_Up;

        internal static void Post(MouseEvent kind, float x, float y) => s_Pending = (kind, new Vector3(x, y, 0f));

        // Called by the frame loop at the start of each frame (after the time step).
        internal static void NextFrame()
        {
            s_Down = false;
            s_Up = false;
            s_PrevPosition = s_MousePosition;
            if (s_Pending == null) return;
            (MouseEvent kind, Vector3 pos) = s_Pending.Value;
            s_Pending = null;
            s_MousePosition = pos;
            if (kind == MouseEvent.Down && !s_Held)
            {
                s_Held = true;
                s_Down = true;
            }
            else if (kind == MouseEvent.Up && s_Held)
            {
                s_Held = false;
                s_Up = true;
            }
        }
    }
}
