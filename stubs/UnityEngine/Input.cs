// Stand-in for the Unity engine (not available here): mouse input, set by the frame loop from the host's events.
using System.Collections.Generic;

namespace UnityEngine
{
    // Only button 0 (the touch/left button). The host's mouse events (EngineLoop.MouseDown/Move/Up) are queued and
    // each frame takes at most one of them, so every event gets its own frame: s_Down/s_Up are true during exactly
    // one frame, s_Held while pressed.
    public static class Input
    {
        internal enum MouseEvent { Down, Move, Up }

        internal static Vector3 s_MousePosition;
        internal static Vector3 s_PrevPosition;      // the position during the previous frame
        internal static bool s_Held;
        internal static bool s_Down;
        internal static bool s_Up;
        static readonly Queue<(MouseEvent kind, Vector3 pos)> s_Queue = new Queue<(MouseEvent, Vector3)>();

        public static Vector3 mousePosition => s_MousePosition;

        public static bool GetMouseButton(int button) => button == 0 && s_Held;
        public static bool GetMouseButtonDown(int button) => button == 0 && s_Down;
        public static bool GetMouseButtonUp(int button) => button == 0 && s_Up;

        internal static void Enqueue(MouseEvent kind, float x, float y) => s_Queue.Enqueue((kind, new Vector3(x, y, 0f)));

        // Called by the frame loop at the start of each frame (after the time step).
        internal static void NextFrame()
        {
            s_Down = false;
            s_Up = false;
            s_PrevPosition = s_MousePosition;
            if (s_Queue.Count == 0) return;
            (MouseEvent kind, Vector3 pos) = s_Queue.Dequeue();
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
