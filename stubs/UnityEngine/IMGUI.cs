// Stand-in for the Unity engine's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin) called from OnGUI.
// Nothing is drawn: each OnGUI pass records the captions it put on the screen (EngineHost.GUIShown), a button
// answers true once when the host clicked its caption (EngineHost.ClickGUI), and a text field returns what the
// host typed into it (EngineHost.TypeGUI).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;
    }

    public class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            alignment = other.alignment;
            padding = new RectOffset { left = other.padding.left, right = other.padding.right, top = other.padding.top, bottom = other.padding.bottom };
        }

        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public class GUISkin
    {
        public GUIStyle box { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle textField { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        internal static readonly List<string> Shown = new List<string>();
        internal static string Clicked;
        internal static string Typed;

        public static GUISkin skin { get; set; } = new GUISkin();

        public static void BeginGroup(Rect position) { }

        public static void EndGroup() { }

        public static void Box(Rect position, string text, GUIStyle style) { Shown.Add(text); }

        public static void Label(Rect position, string text) { Shown.Add(text); }

        public static void Label(Rect position, string text, GUIStyle style) { Shown.Add(text); }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            Shown.Add("[" + text + "]");
            if (Clicked != text) { return false; }
            Clicked = null;
            return true;
        }

        public static string TextField(Rect position, string text, GUIStyle style)
        {
            if (Typed != null) { text = Typed; Typed = null; }
            Shown.Add("<" + text + ">");
            return text;
        }
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect) { }

        public static void EndArea() { }

        public static void BeginVertical() { }

        public static void EndVertical() { }

        public static void FlexibleSpace() { }

        public static void Label(string text, GUIStyle style) { GUI.Shown.Add(text); }
    }
}
