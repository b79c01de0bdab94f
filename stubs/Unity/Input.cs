// Stand-in for Unity's input (UnityEngine.Input, KeyCode, Cursor): the host sets keys and mouse for a frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete, Insert, Home, End, PageUp, PageDown,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        KeypadEnter, UpArrow, DownArrow, RightArrow, LeftArrow,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0, Mouse1, Mouse2, Mouse3, Mouse4, JoystickButton0, JoystickButton1
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible;
    }

    /// <summary>Keys held now; a key counts as pressed down in the first frame it is held.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_before = new HashSet<KeyCode>();
        public static Vector3 mousePosition;
        public static Vector2 mouseScrollDelta;

        public static bool GetKey(KeyCode key) => s_held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_held.Contains(key) && !s_before.Contains(key);

        /// <summary>Host: holds these keys from now on.</summary>
        public static void Hold(params KeyCode[] keys) { foreach (var k in keys) s_held.Add(k); }
        /// <summary>Host: lets go of every key and the wheel.</summary>
        public static void ReleaseAll() { s_held.Clear(); mouseScrollDelta = Vector2.zero; }

        internal static void EndFrame()
        {
            s_before.Clear();
            s_before.UnionWith(s_held);
        }
    }
}
