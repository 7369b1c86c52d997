// Stand-in for the Unity engine's input: mouse and keys come from the host's commands, one frame at a time.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
        private static readonly bool[] s_mouseHeld = new bool[3];
        private static readonly bool[] s_mouseDown = new bool[3];
        private static readonly bool[] s_mouseUp = new bool[3];

        /// <summary>
        /// Settable here, unlike Unity's read-only mousePosition; PressMouse and MoveMouse write
        /// it.
        /// </summary>
        public static Vector3 mousePosition { get; set; }

        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_up.Contains(key);
        /// <summary>
        /// An out-of-range button throws IndexOutOfRangeException here; Unity throws
        /// ArgumentException.
        /// </summary>
        public static bool GetMouseButton(int button) => s_mouseHeld[button];
        public static bool GetMouseButtonDown(int button) => s_mouseDown[button];
        public static bool GetMouseButtonUp(int button) => s_mouseUp[button];

        /// <summary>A key press for the next frame: down in it, up in the one after.</summary>
        public static void PressKey(KeyCode key)
        {
            s_down.Add(key);
        }

        public static void PressMouse(Vector3 position, int button = 0)
        {
            mousePosition = position;
            s_mouseDown[button] = s_mouseHeld[button] = true;
        }

        public static void MoveMouse(Vector3 position)
        {
            mousePosition = position;
        }

        public static void ReleaseMouse(int button = 0)
        {
            s_mouseHeld[button] = false;
            s_mouseUp[button] = true;
        }

        internal static void EndFrame()
        {
            foreach (var k in s_down) if (!s_up.Contains(k)) s_up.Add(k);
            var released = new List<KeyCode>(s_down);
            s_down.Clear();
            s_up.RemoveWhere(k => !released.Contains(k));
            for (var i = 0; i < 3; i++) { s_mouseDown[i] = false; s_mouseUp[i] = false; }
        }
    }
}
