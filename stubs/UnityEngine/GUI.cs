// Stand-in for Unity's immediate-mode GUI: drawing is the engine's, so each control records its text in the
// current GUI pass (read by the host as EditorHost.Screen) and returns what it was given; the host's Click(label)
// makes the next control with that label report a click (Click("label#N"): the Nth one). A control that the code
// hit-tests itself (a box, a styled draw) receives that click as a MouseDown Event at its rect, current until the
// next control is drawn (a click on "LABEL/ENTRY" is a right click there, then a click on ENTRY of the context menu
// it opens). The host's Type(label, text) gives the next field with that label (an unlabelled one: the field showing
// that label) the typed text, converted to the field's type. Layout is plain: each recorded control is one 20-pixel line.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class GUIRecord
    {
        internal static readonly List<string> Screen = new List<string>();
        internal static string PendingClick;
        internal static int PendingSkip;
        internal static readonly Dictionary<string, string> PendingTypes = new Dictionary<string, string>();

        static Event s_clickEvent;

        internal static void Text(string text)
        {
            if (s_clickEvent != null) s_clickEvent.type = EventType.Repaint;
            s_clickEvent = null;
            if (!string.IsNullOrEmpty(text)) Screen.Add(text);
        }

        internal static Rect Line(int index, float width = 400f, float height = 20f) => new Rect(0f, index * 20f, width, height);

        // Records the text of a control the code hit-tests itself; a click on it becomes a MouseDown at its rect.
        // "LABEL/ENTRY" right-clicks it (button 1) and leaves ENTRY to click in the context menu it shows.
        internal static void Hit(string text, Rect rect)
        {
            Text(text);
            if (string.IsNullOrEmpty(text)) return;
            bool context = PendingClick != null && PendingClick.Trim().StartsWith(text.Trim() + "/") && GUI.enabled && PendingSkip-- <= 0;
            if (context) PendingClick = PendingClick.Trim().Substring(text.Trim().Length + 1);
            else if (!Clicked(text)) return;
            s_clickEvent = Event.current;
            s_clickEvent.type = EventType.MouseDown;
            s_clickEvent.button = context ? 1 : 0;
            s_clickEvent.mousePosition = rect.center;
        }

        internal static bool Clicked(string label)
        {
            if (PendingClick == null || label == null || label.Trim() != PendingClick.Trim() || !GUI.enabled) return false;
            if (PendingSkip-- > 0) return false;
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

        // Whether the host typed into this field (its label, or the text it shows when unlabelled); the typed text is out.
        internal static bool Typed(string label, object shown, out string text)
        {
            var key = (string.IsNullOrEmpty(label) ? Convert.ToString(shown) : label)?.Trim();
            text = null;
            if (key == null || !GUI.enabled || !PendingTypes.TryGetValue(key, out text)) return false;
            PendingTypes.Remove(key);
            GUI.changed = true;
            return true;
        }

        internal static T Field<T>(string label, T value)
        {
            if (Typed(label, value, out var typed))
            {
                var type = typeof(T) == typeof(object) && value != null ? value.GetType() : typeof(T);
                value = (T)(type.IsEnum ? Enum.Parse(type, typed) : Convert.ChangeType(typed, type, System.Globalization.CultureInfo.InvariantCulture));
            }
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
        public static void Box(Rect position, GUIContent content, GUIStyle style) => GUIRecord.Hit(content?.text, position);
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
        /// <summary>
        /// The control name is dropped and FocusControl does nothing, so no control ever holds
        /// keyboard focus here; in Unity a named control can be focused and then receives key
        /// input.
        /// </summary>
        public static void SetNextControlName(string name) { }
        public static void FocusControl(string name) { }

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
        /// <summary>
        /// An image label records nothing and takes no line, so GetLastRect after it still returns
        /// the previous control's line; in Unity it returns the image's rect.
        /// </summary>
        public static void Label(Texture image, params GUILayoutOption[] options) { }
        public static void Box(string text, params GUILayoutOption[] options) => GUIRecord.Text(text);
        public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) => GUIRecord.Text(text);
        public static void Box(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GUIRecord.Hit(content?.text, GUIRecord.Line(GUIRecord.Screen.Count));
        public static bool Button(string text, params GUILayoutOption[] options) => GUIRecord.Button(text);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => GUIRecord.Button(text);
        public static bool Button(GUIContent content, params GUILayoutOption[] options) => GUIRecord.Button(content?.text);
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GUIRecord.Button(content?.text);
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => GUIRecord.Toggle(value, text);
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) => GUIRecord.Toggle(value, text);
        public static bool Toggle(bool value, GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GUIRecord.Toggle(value, content?.text);
        public static string TextField(string text, params GUILayoutOption[] options) => GUIRecord.Field("", text);
        /// <summary>
        /// The slider records no text and returns its value unchanged, so the host can neither see
        /// nor move it; in Unity the user drags the thumb to change the value.
        /// </summary>
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) => value;
        public static float HorizontalSlider(float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb, params GUILayoutOption[] options) => value;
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
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption(GUILayoutOption.Type.stretchWidth, expand ? 1 : 0);
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption(GUILayoutOption.Type.stretchHeight, expand ? 1 : 0);

        public class HorizontalScope : GUI.Scope
        {
            public HorizontalScope(params GUILayoutOption[] options) { }
            public HorizontalScope(GUIStyle style, params GUILayoutOption[] options) { }
            protected override void CloseScope() { }
        }

        public class VerticalScope : GUI.Scope
        {
            public VerticalScope(params GUILayoutOption[] options) { }
            public VerticalScope(GUIStyle style, params GUILayoutOption[] options) { }
            protected override void CloseScope() { }
        }

        public class AreaScope : GUI.Scope
        {
            public AreaScope(Rect screenRect) { }
            protected override void CloseScope() { }
        }

        public class ScrollViewScope : GUI.Scope
        {
            public Vector2 scrollPosition { get; set; }
            /// <summary>
            /// scrollPosition keeps the value passed in, since nothing scrolls here; Unity updates
            /// it as the user scrolls.
            /// </summary>
            public ScrollViewScope(Vector2 scrollPosition, params GUILayoutOption[] options) => this.scrollPosition = scrollPosition;
            protected override void CloseScope() { }
        }
    }

    public static class GUILayoutUtility
    {
        // The line of the last recorded control; GetRect reserves the next line.
        public static Rect GetLastRect() => GUIRecord.Line(Math.Max(0, GUIRecord.Screen.Count - 1));
        /// <summary>
        /// The width is raised to at least 400, the options are ignored, and y is the next recorded
        /// line, not a laid-out position as in Unity.
        /// </summary>
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options) => GUIRecord.Line(GUIRecord.Screen.Count, Math.Max(width, 400f), height);
        /// <summary>
        /// Only maxWidth and minHeight are used; minWidth and maxHeight are ignored, unlike Unity,
        /// which sizes the rect between those bounds.
        /// </summary>
        public static Rect GetRect(float minWidth, float maxWidth, float minHeight, float maxHeight, params GUILayoutOption[] options) => GUIRecord.Line(GUIRecord.Screen.Count, maxWidth, minHeight);
        public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GUIRecord.Line(GUIRecord.Screen.Count);
        public static Rect GetAspectRect(float aspect, params GUILayoutOption[] options) => GUIRecord.Line(GUIRecord.Screen.Count, 400f, 400f / aspect);
    }

    public static class GUIUtility
    {
        static readonly Dictionary<int, object> s_states = new Dictionary<int, object>();

        // Plain: the id of a control is its hint, so that its state object lasts from one GUI pass to the next.
        public static int GetControlID(int hint, FocusType focus) => hint;
        /// <summary>
        /// Every call returns 0, so all such controls share one id and one state object from
        /// GetStateObject; Unity hands out a distinct id per control.
        /// </summary>
        public static int GetControlID(FocusType focus) => 0;

        public static object GetStateObject(Type t, int controlID)
        {
            if (!s_states.TryGetValue(controlID, out var o) || !t.IsInstanceOfType(o)) s_states[controlID] = o = Activator.CreateInstance(t, true);
            return o;
        }

        /// <summary>
        /// Returns the point unchanged; Unity adds the offset of the current GUI area and window.
        /// </summary>
        public static Vector2 GUIToScreenPoint(Vector2 guiPoint) => guiPoint;
    }

    public enum FocusType { Keyboard = 1, Passive = 2 }

    public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }

    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8, Used = 12, MouseEnterWindow = 20, MouseLeaveWindow = 21 }

    // The event of the GUI pass: a Repaint unless the host's click or the host itself sets another.
    public sealed class Event
    {
        static Event s_current = new Event();

        public static Event current
        {
            // Never null here, because a null assignment is replaced by a fresh Repaint event;
            // Unity's Event.current is null outside GUI event handling.
            get => s_current;
            set => s_current = value ?? new Event();
        }

        public EventType type { get; set; } = EventType.Repaint;
        public int button { get; set; }
        public Vector2 mousePosition { get; set; }
        public KeyCode keyCode { get; set; }

        public void Use() => type = EventType.Used;
    }

    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; }
    }

    public enum ImagePosition { ImageLeft, ImageAbove, ImageOnly, TextOnly }

    public class GUIStyle
    {
        public string name { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public TextAnchor alignment { get; set; }
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset padding { get; set; } = new RectOffset();
        public bool stretchWidth { get; set; }
        public bool stretchHeight { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public Vector2 contentOffset { get; set; }
        public ImagePosition imagePosition { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();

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
            margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            stretchWidth = other.stretchWidth;
            stretchHeight = other.stretchHeight;
            fixedWidth = other.fixedWidth;
            fixedHeight = other.fixedHeight;
            contentOffset = other.contentOffset;
            imagePosition = other.imagePosition;
            normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
            hover = new GUIStyleState { background = other.hover.background, textColor = other.hover.textColor };
            active = new GUIStyleState { background = other.active.background, textColor = other.active.textColor };
        }

        public void Draw(Rect position, GUIContent content, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) => GUIRecord.Hit(content?.text, position);

        public static GUIStyle none => new GUIStyle();

        /// <summary>
        /// A style named by a string is a new default style that carries only that name; Unity
        /// looks the name up in the current GUI skin.
        /// </summary>
        public static implicit operator GUIStyle(string name) => new GUIStyle { name = name };
    }

    public class Font : Object { }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}
