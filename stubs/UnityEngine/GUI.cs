// Stand-in for Unity's immediate-mode GUI, input and screen: GUI.Label records what is drawn this frame, Input.GetKey answers the keys a host holds.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle
    {
        Normal,
        Bold
    }

    public enum TextAnchor
    {
        UpperLeft,
        MiddleCenter = 4,
        LowerRight = 8
    }

    public enum KeyCode
    {
        A = 97,
        D = 100,
        W = 119
    }

    public sealed class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
        }

        public int fontSize { get; set; }

        public FontStyle fontStyle { get; set; }

        public TextAnchor alignment { get; set; }
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle();
    }

    public static class GUI
    {
        public static readonly List<(Rect rect, string text, Color color)> Drawn = new List<(Rect, string, Color)>();

        public static Color color { get; set; } = Color.white;

        public static GUISkin skin { get; } = new GUISkin();

        /// <summary>
        /// The style argument is ignored and nothing is drawn here; the call only appends the
        /// rectangle, text and current GUI.color to Drawn, while Unity renders the label.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style)
        {
            Drawn.Add((position, text, color));
        }
    }

    public static class Input
    {
        public static readonly HashSet<KeyCode> HeldKeys = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key)
        {
            return HeldKeys.Contains(key);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Screen size is fixed at 1920 by 1080 here, unlike Unity, which reports the current
        /// window size.
        /// </summary>
        public static int width => 1920;

        public static int height => 1080;
    }
}
