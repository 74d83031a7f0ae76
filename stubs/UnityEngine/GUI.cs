// Stand-in for Unity's immediate-mode GUI: drawing is the engine's, so each control records its text in the
// current GUI pass (read by the host as EditorHost.Screen) and returns what it was given; the host's Click(label)
// makes the next control with that label report a click.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class GUIRecord
    {
        internal static readonly List<string> Screen = new List<string>();
        internal static string PendingClick;

        internal static void Text(string text)
        {
            if (!string.IsNullOrEmpty(text)) Screen.Add(text);
        }

        internal static bool Clicked(string label)
        {
            if (PendingClick == null || label == null || label.Trim() != PendingClick.Trim() || !GUI.enabled) return false;
            PendingClick = null;
            GUI.changed = true;
            return true;
        }

        internal static bool Button(string label)
        {
            Text("[" + label + "]");
            return Clicked(label);
        }

        internal static bool Toggle(bool value, string label)
        {
            if (Clicked(label)) value = !value;
            Text((value ? "[x] " : "[ ] ") + label);
            return value;
        }

        internal static T Field<T>(string label, T value)
        {
            Text(string.IsNullOrEmpty(label) ? Convert.ToString(value) : label + ": " + value);
            return value;
        }
    }

    public class GUIContent
    {
        public static GUIContent none => new GUIContent("");
        public string text { get; set; }
        public Texture image { get; set; }
        public string tooltip { get; set; }

        public GUIContent() : this("") { }
        public GUIContent(string text) : this(text, null, "") { }
        public GUIContent(string text, string tooltip) : this(text, null, tooltip) { }
        public GUIContent(string text, Texture image) : this(text, image, "") { }
        public GUIContent(Texture image) : this("", image, "") { }
        public GUIContent(string text, Texture image, string tooltip)
        {
            this.text = text;
            this.image = image;
            this.tooltip = tooltip;
        }
        public GUIContent(GUIContent src) : this(src.text, src.image, src.tooltip) { }

        public override string ToString() => text;
    }

    public sealed class GUILayoutOption
    {
        internal enum Type { fixedWidth, fixedHeight, minWidth, maxWidth, minHeight, maxHeight, stretchWidth, stretchHeight, alignStart, alignMiddle, alignEnd, alignJustify, equalSize, spacing }
        internal Type type;
        internal object value;
        internal GUILayoutOption(Type type, object value)
        {
            this.type = type;
            this.value = value;
        }
    }

    public static class GUI
    {
        public static bool changed { get; set; }
        public static bool enabled { get; set; } = true;
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;

        public static void Label(Rect position, string text) => GUIRecord.Text(text);
        public static void Label(Rect position, string text, GUIStyle style) => GUIRecord.Text(text);
        public static void Label(Rect position, GUIContent content) => GUIRecord.Text(content?.text);
        public static void Label(Rect position, GUIContent content, GUIStyle style) => GUIRecord.Text(content?.text);
        public static bool Button(Rect position, string text) => GUIRecord.Button(text);
        public static bool Button(Rect position, string text, GUIStyle style) => GUIRecord.Button(text);
        public static bool Button(Rect position, GUIContent content) => GUIRecord.Button(content?.text);
        public static bool Button(Rect position, GUIContent content, GUIStyle style) => GUIRecord.Button(content?.text);
        public static bool Toggle(Rect position, bool value, string text) => GUIRecord.Toggle(value, text);
        public static void Box(Rect position, string text) => GUIRecord.Text(text);
        public static void Box(Rect position, string text, GUIStyle style) => GUIRecord.Text(text);
        public static void Box(Rect position, GUIContent content, GUIStyle style) => GUIRecord.Text(content?.text);
        public static void DrawTexture(Rect position, Texture image) { }

        public abstract class Scope : IDisposable
        {
            bool m_Disposed;
            protected abstract void CloseScope();
            public void Dispose()
            {
                if (m_Disposed) return;
                m_Disposed = true;
                CloseScope();
            }
        }
    }

    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) => GUIRecord.Text(text);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUIRecord.Text(text);
        public static void Label(GUIContent content, params GUILayoutOption[] options) => GUIRecord.Text(content?.text);
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GUIRecord.Text(content?.text);
        public static void Label(Texture image, params GUILayoutOption[] options) { }
        public static void Box(string text, params GUILayoutOption[] options) => GUIRecord.Text(text);
        public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) => GUIRecord.Text(text);
        public static void Box(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GUIRecord.Text(content?.text);
        public static bool Button(string text, params GUILayoutOption[] options) => GUIRecord.Button(text);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => GUIRecord.Button(text);
        public static bool Button(GUIContent content, params GUILayoutOption[] options) => GUIRecord.Button(content?.text);
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GUIRecord.Button(content?.text);
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => GUIRecord.Toggle(value, text);
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) => GUIRecord.Toggle(value, text);
        public static string TextField(string text, params GUILayoutOption[] options) => GUIRecord.Field("", text);
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static GUILayoutOption Width(float width) => new GUILayoutOption(GUILayoutOption.Type.fixedWidth, width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption(GUILayoutOption.Type.fixedHeight, height);
        public static GUILayoutOption MinWidth(float w) => new GUILayoutOption(GUILayoutOption.Type.minWidth, w);
        public static GUILayoutOption MaxWidth(float w) => new GUILayoutOption(GUILayoutOption.Type.maxWidth, w);
        public static GUILayoutOption MinHeight(float h) => new GUILayoutOption(GUILayoutOption.Type.minHeight, h);
        public static GUILayoutOption MaxHeight(float h) => new GUILayoutOption(GUILayoutOption.Type.maxHeight, h);
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption(GUILayoutOption.Type.stretchWidth, expand ? 1 : 0);
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption(GUILayoutOption.Type.stretchHeight, expand ? 1 : 0);
    }

    public class GUIStyle
    {
        public string name { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public TextAnchor alignment { get; set; }

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name;
            font = other.font;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            wordWrap = other.wordWrap;
            richText = other.richText;
            alignment = other.alignment;
        }

        public static GUIStyle none => new GUIStyle();

        public static implicit operator GUIStyle(string name) => new GUIStyle { name = name };
    }

    public class Font : Object { }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}
