// Stand-in for Unity's immediate-mode GUI (UnityEngine.GUI, GUILayout): keeps what was drawn in a frame
// and answers the host's clicks, typing and toggles.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Records each frame's labels, button texts, window titles and toggle texts into GUI.Drawn
    /// instead of drawing them, and replays input that the host queued through Click, Type and
    /// SetToggle. BeginFrame and EndFrame must bracket every frame.
    /// </summary>
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyleState { public Color textColor = Color.white; }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public bool richText;
        public TextAnchor alignment;
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize; fontStyle = other.fontStyle; richText = other.richText; alignment = other.alignment;
            normal = new GUIStyleState { textColor = other.normal.textColor };
        }
        /// <summary>
        /// Unity measures the glyphs of the style's font. This code estimates instead: width is the
        /// longest line's character count times 0.6 of the font size (13 when unset), and height is
        /// 1.2 times that size per line.
        /// </summary>
        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = (content.text ?? "").Split('\n');
            int longest = 0;
            foreach (string l in lines) longest = Math.Max(longest, l.Length);
            float size = fontSize > 0 ? fontSize : 13;
            return new Vector2(longest * size * 0.6f, lines.Length * size * 1.2f);
        }
    }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public class GUISkin { public GUIStyle label = new GUIStyle(); }
    public sealed class GUILayoutOption { }

    public static class GUI
    {
        public delegate void WindowFunction(int id);
        public static GUISkin skin = new GUISkin();
        public static int depth;

        /// <summary>What was drawn in the last frame: labels, window titles and button texts.</summary>
        public static List<string> Drawn = new List<string>();
        private static List<string> s_drawing = new List<string>();
        private static readonly List<string> s_clicks = new List<string>();
        private static readonly Dictionary<int, string> s_typed = new Dictionary<int, string>();
        private static readonly Dictionary<int, bool> s_toggles = new Dictionary<int, bool>();
        internal static int s_textFields, s_toggleCount;

        /// <summary>Host: the next frame, the first button whose text starts with this label is clicked.</summary>
        public static void Click(string label) => s_clicks.Add(label);
        /// <summary>Host: the next frame, the text field with this index (in drawing order) holds this text.</summary>
        public static void Type(int field, string text) => s_typed[field] = text;
        /// <summary>Host: the next frame, the toggle with this index (in drawing order) is set to this value.</summary>
        public static void SetToggle(int toggle, bool value) => s_toggles[toggle] = value;

        internal static void BeginFrame() { s_drawing = new List<string>(); s_textFields = 0; s_toggleCount = 0; }
        internal static void EndFrame() { Drawn = s_drawing; s_clicks.Clear(); s_typed.Clear(); s_toggles.Clear(); }
        internal static void Record(string text) => s_drawing.Add(text);

        internal static bool Clicked(string text)
        {
            int i = s_clicks.FindIndex(c => text.StartsWith(c, StringComparison.Ordinal));
            if (i < 0) return false;
            s_clicks.RemoveAt(i);
            return true;
        }
        internal static string Typed(string text) => s_typed.TryGetValue(s_textFields++, out var t) ? t : text;
        internal static bool Toggled(bool value) => s_toggles.TryGetValue(s_toggleCount++, out var v) ? v : value;

        public static void Label(Rect position, string text) => Record(text);
        public static void Label(Rect position, string text, GUIStyle style) => Record(text);
    }

    public static class GUILayout
    {
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
        {
            GUI.Record(text);
            func(id);
            return screenRect;
        }
        public static void Label(string text, params GUILayoutOption[] options) => GUI.Record(text);
        /// <summary>
        /// Returns true when a queued Click label is a prefix of this text, not on a mouse press as
        /// in Unity. Each queued click is used by one button only.
        /// </summary>
        public static bool Button(string text, params GUILayoutOption[] options) { GUI.Record(text); return GUI.Clicked(text); }
        public static string TextField(string text, params GUILayoutOption[] options) => GUI.Typed(text);
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options)
        {
            string t = GUI.Typed(text);
            return t != null && t.Length > maxLength ? t.Substring(0, maxLength) : t;
        }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { GUI.Record(text); return GUI.Toggled(value); }
        public static void BeginVertical(string style, params GUILayoutOption[] options) { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
    }
}
