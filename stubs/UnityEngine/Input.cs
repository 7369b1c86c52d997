// Stand-in for the Unity engine's input: mouse, touches and keys come from the host's commands, one frame at a time.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
        public float deltaTime { get; set; }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
        private static readonly bool[] s_mouseHeld = new bool[3];
        private static readonly bool[] s_mouseDown = new bool[3];
        private static readonly bool[] s_mouseUp = new bool[3];
        private static readonly List<Touch> s_touches = new List<Touch>();

        public static Vector3 mousePosition { get; set; }
        public static int touchCount => s_touches.Count;
        public static Touch[] touches => s_touches.ToArray();
        public static Vector3 acceleration => Vector3.zero;

        public static Touch GetTouch(int index) => s_touches[index];
        public static bool GetKey(KeyCode key) => s_held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_up.Contains(key);
        public static bool GetMouseButton(int button) => s_mouseHeld[button];
        public static bool GetMouseButtonDown(int button) => s_mouseDown[button];
        public static bool GetMouseButtonUp(int button) => s_mouseUp[button];

        /// <summary>A key press for the next frame: down and held in it, up in the one after.</summary>
        public static void PressKey(KeyCode key)
        {
            s_down.Add(key);
            s_held.Add(key);
        }

        public static void PressMouse(Vector3 position, int button = 0)
        {
            mousePosition = position;
            s_mouseDown[button] = s_mouseHeld[button] = true;
            s_touches.Clear();
            s_touches.Add(new Touch { position = position, phase = TouchPhase.Began, tapCount = 1 });
        }

        public static void MoveMouse(Vector3 position)
        {
            var delta = (Vector2)(position - mousePosition);
            mousePosition = position;
            if (s_touches.Count > 0) s_touches[0] = new Touch { position = position, deltaPosition = delta, phase = TouchPhase.Moved, tapCount = 1 };
        }

        public static void ReleaseMouse(int button = 0)
        {
            s_mouseHeld[button] = false;
            s_mouseUp[button] = true;
            if (s_touches.Count > 0) s_touches[0] = new Touch { position = mousePosition, phase = TouchPhase.Ended, tapCount = 1 };
        }

        internal static void EndFrame()
        {
            foreach (var k in s_down) if (!s_up.Contains(k)) s_up.Add(k);
            foreach (var k in s_up) s_held.Remove(k);
            var released = new List<KeyCode>(s_down);
            s_down.Clear();
            s_up.RemoveWhere(k => !released.Contains(k));
            for (var i = 0; i < 3; i++) { s_mouseDown[i] = false; s_mouseUp[i] = false; }
            s_touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (var i = 0; i < s_touches.Count; i++) { var t = s_touches[i]; t.phase = TouchPhase.Stationary; s_touches[i] = t; }
        }
    }
}
