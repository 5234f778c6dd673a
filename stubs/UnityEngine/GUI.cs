// Stand-in for the Unity engine (not the engine itself): immediate-mode GUI, Input and
// ScreenCapture. Nothing is rendered: each frame keeps what the GUI drew as text, which the player
// prints and a click from the player presses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor = Color.white;
        public Texture2D background;
        internal GUIStyleState Copy() => (GUIStyleState)MemberwiseClone();
    }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public bool richText, wordWrap;
        public TextAnchor alignment;
        public RectOffset border = new RectOffset(0, 0, 0, 0), padding = new RectOffset(0, 0, 0, 0);
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(),
            active = new GUIStyleState(), focused = new GUIStyleState();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize; fontStyle = other.fontStyle; richText = other.richText; wordWrap = other.wordWrap;
            alignment = other.alignment; border = other.border; padding = other.padding;
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle { richText = true, wordWrap = true };
        public GUIStyle box = new GUIStyle { richText = true, alignment = TextAnchor.UpperCenter };
        public GUIStyle button = new GUIStyle { richText = true, alignment = TextAnchor.MiddleCenter };
    }

    public static class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();
        public static Matrix4x4 matrix;
        public static Color color = Color.white, backgroundColor = Color.white;
        public static bool enabled = true;

        /// <summary>What one frame drew: text as the player shows it, and for buttons whether they were enabled.</summary>
        internal sealed class Drawn
        {
            internal string text;
            internal bool button, enabled;
            public override string ToString() => button ? "[" + text + "]" + (enabled ? "" : " (disabled)") : text;
        }

        internal static List<Drawn> Frame = new List<Drawn>();

        /// <summary>A click waiting for the Nth button whose text starts with Prefix.</summary>
        internal static string ClickPrefix;
        internal static int ClickIndex, ClickSeen;
        internal static bool ClickTaken;

        static readonly Regex Tags = new Regex("</?(color|size|b|i)(=[^>]*)?>");

        internal static void Reset()
        {
            Frame = new List<Drawn>();
            ClickPrefix = null;
        }

        internal static void BeginFrame() => Frame = new List<Drawn>();

        /// <summary>Each OnGUI starts from the default state.</summary>
        internal static void BeginCall()
        {
            matrix = default; color = Color.white; backgroundColor = Color.white; enabled = true;
        }

        internal static string Screen(IEnumerable<Drawn> drawn) => string.Join("\n", drawn.Select(d => d.ToString()));

        static Drawn Draw(string text, GUIStyle style, bool button)
        {
            text = text ?? "";
            if (style.richText) text = Tags.Replace(text, "");
            var d = new Drawn { text = text.Replace("\n", " | "), button = button, enabled = enabled };
            if (d.text.Length > 0 || button) Frame.Add(d);
            return d;
        }

        public static void Label(Rect position, string text, GUIStyle style) => Draw(text, style, false);
        public static void Box(Rect position, string text, GUIStyle style) => Draw(text, style, false);
        public static void DrawTexture(Rect position, Texture image) { }

        /// <summary>True once, in the frame after the player's click names it, when it is enabled.</summary>
        public static bool Button(Rect position, string text, GUIStyle style)
        {
            var d = Draw(text, style, true);
            if (ClickPrefix == null || ClickTaken || !d.text.StartsWith(ClickPrefix, StringComparison.OrdinalIgnoreCase)) return false;
            if (++ClickSeen != ClickIndex || !enabled) return false;
            ClickTaken = true;
            return true;
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => scrollPosition;
        public static void EndScrollView() { }
    }

    public static class Input
    {
        static readonly Dictionary<KeyCode, int> held = new Dictionary<KeyCode, int>();

        internal static void Reset() => held.Clear();
        /// <summary>Held from the next frame on.</summary>
        internal static void Press(KeyCode key) => held[key] = Engine.Frame + 1;
        internal static void Release(KeyCode key) => held.Remove(key);

        public static bool GetKey(KeyCode key) => held.ContainsKey(key);
        public static bool GetKeyDown(KeyCode key) => held.TryGetValue(key, out int frame) && frame == Engine.Frame;

        public static float GetAxisRaw(string axisName)
        {
            float Axis(KeyCode minus1, KeyCode minus2, KeyCode plus1, KeyCode plus2) =>
                (GetKey(plus1) || GetKey(plus2) ? 1f : 0f) - (GetKey(minus1) || GetKey(minus2) ? 1f : 0f);
            return axisName == "Horizontal" ? Axis(KeyCode.A, KeyCode.LeftArrow, KeyCode.D, KeyCode.RightArrow)
                : axisName == "Vertical" ? Axis(KeyCode.S, KeyCode.DownArrow, KeyCode.W, KeyCode.UpArrow)
                : throw new ArgumentException("Input Axis " + axisName + " is not setup");
        }
    }

    public static class ScreenCapture
    {
        /// <summary>There is no renderer: writes the text this frame's GUI drew, the screen as the player prints it.</summary>
        public static void CaptureScreenshot(string filename) => File.WriteAllText(filename, GUI.Screen(GUI.Frame) + "\n");
    }
}
