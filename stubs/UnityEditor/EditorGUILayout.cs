// Stand-in for Unity's EditorGUILayout/EditorGUI/EditorStyles: fields record "label: value" in the GUI pass and
// return the value they were given (a toggle or foldout flips when the host clicks its label, a field takes what the
// host types in it).
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public static class EditorGUILayout
    {
        public static void LabelField(string label, params GUILayoutOption[] options) => GUIRecord.Text(label);
        public static void LabelField(string label, GUIStyle style, params GUILayoutOption[] options) => GUIRecord.Text(label);
        public static void LabelField(string label, string label2, params GUILayoutOption[] options) => GUIRecord.Field(label, label2);
        public static void LabelField(string label, string label2, GUIStyle style, params GUILayoutOption[] options) => GUIRecord.Field(label, label2);
        public static void LabelField(GUIContent label, params GUILayoutOption[] options) => GUIRecord.Text(label?.text);
        public static void LabelField(GUIContent label, GUIStyle style, params GUILayoutOption[] options) => GUIRecord.Text(label?.text);
        public static string TextField(string text, params GUILayoutOption[] options) => GUIRecord.Field("", text);
        public static string TextField(string label, string text, params GUILayoutOption[] options) => GUIRecord.Field(label, text);
        public static int IntField(int value, params GUILayoutOption[] options) => GUIRecord.Field("", value);
        public static int IntField(string label, int value, params GUILayoutOption[] options) => GUIRecord.Field(label, value);
        public static float FloatField(float value, params GUILayoutOption[] options) => GUIRecord.Field("", value);
        public static float FloatField(string label, float value, params GUILayoutOption[] options) => GUIRecord.Field(label, value);
        public static float FloatField(float value, GUIStyle style, params GUILayoutOption[] options) => GUIRecord.Field("", value);
        public static float Slider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) => GUIRecord.Field("", value);
        public static float Slider(string label, float value, float leftValue, float rightValue, params GUILayoutOption[] options) => GUIRecord.Field(label, value);
        public static void MinMaxSlider(ref float minValue, ref float maxValue, float minLimit, float maxLimit, params GUILayoutOption[] options) => GUIRecord.Field("", minValue + " - " + maxValue);
        public static Color ColorField(Color value, params GUILayoutOption[] options) => GUIRecord.Field("", value);
        public static Color ColorField(string label, Color value, params GUILayoutOption[] options) => GUIRecord.Field(label, value);
        public static Rect GetControlRect(params GUILayoutOption[] options) => GUIRecord.Line(GUIRecord.Screen.Count);
        public static bool Toggle(bool value, params GUILayoutOption[] options) => GUIRecord.Toggle(value, "");
        public static bool Toggle(string label, bool value, params GUILayoutOption[] options) => GUIRecord.Toggle(value, label);
        public static bool ToggleLeft(string label, bool value, params GUILayoutOption[] options) => GUIRecord.Toggle(value, label);
        public static bool ToggleLeft(string label, bool value, GUIStyle labelStyle, params GUILayoutOption[] options) => GUIRecord.Toggle(value, label);
        // A toggle drawn as a style alone (an icon) answers to the style's name.
        public static bool Toggle(bool value, GUIStyle style, params GUILayoutOption[] options) => GUIRecord.Toggle(value, style?.name ?? "");
        /// <summary>
        /// In this stub a click on the label flips the foldout even when toggleOnLabelClick is
        /// false; Unity then flips it only from its arrow.
        /// </summary>
        public static bool Foldout(bool foldout, string content, bool toggleOnLabelClick = true) => GUIRecord.Toggle(foldout, content);
        public static bool Foldout(bool foldout, string content, GUIStyle style) => GUIRecord.Toggle(foldout, content);

        public static int Popup(string label, int selectedIndex, string[] displayedOptions, params GUILayoutOption[] options) => Popup(selectedIndex, displayedOptions, label);

        public static int Popup(int selectedIndex, string[] displayedOptions, params GUILayoutOption[] options) => Popup(selectedIndex, displayedOptions, "");

        // A popup lists its entries; clicking one selects it.
        static int Popup(int selectedIndex, string[] options, string label)
        {
            for (int i = 0; i < options.Length; i++)
                if (GUIRecord.Clicked(options[i])) selectedIndex = i;
            GUIRecord.Field(label, selectedIndex >= 0 && selectedIndex < options.Length ? options[selectedIndex] : "");
            return selectedIndex;
        }

        /// <summary>
        /// Entries are the enum's raw member names, so a click must name the member as declared,
        /// while Unity lists nicified names.
        /// </summary>
        public static Enum EnumPopup(string label, Enum selected, params GUILayoutOption[] options)
        {
            var names = Enum.GetNames(selected.GetType());
            return (Enum)Enum.Parse(selected.GetType(), names[Popup(Array.IndexOf(names, selected.ToString()), names, label)]);
        }

        public static Enum EnumPopup(Enum selected, params GUILayoutOption[] options) => EnumPopup("", selected, options);

        /// <summary>
        /// Typed text is read as an asset path: one that gives no asset of objType sets the field
        /// to None. allowSceneObjects is ignored here, while Unity refuses scene objects when it is
        /// false.
        /// </summary>
        public static Object ObjectField(string label, Object obj, Type objType, bool allowSceneObjects, params GUILayoutOption[] options)
        {
            if (GUIRecord.Typed(label, obj ? obj.name : "None", out var path)) obj = AssetDatabase.LoadAssetAtPath(path, objType);
            GUIRecord.Field(label, obj ? obj.name : "None");
            return obj;
        }

        public static bool PropertyField(SerializedProperty property, params GUILayoutOption[] options) => PropertyField(property, null, false);

        public static bool PropertyField(SerializedProperty property, bool includeChildren, params GUILayoutOption[] options) => PropertyField(property, null, includeChildren);

        public static bool PropertyField(SerializedProperty property, GUIContent label, params GUILayoutOption[] options) => PropertyField(property, label, false);

        /// <summary>
        /// This stub gives true for every array or generic property, whether expanded or not. Unity
        /// gives true only when the property has children, is expanded, and includeChildren is
        /// false.
        /// </summary>
        public static bool PropertyField(SerializedProperty property, GUIContent label, bool includeChildren, params GUILayoutOption[] options)
        {
            var text = label?.text ?? property.displayName;
            var drawer = PropertyDrawer.For(property);
            if (drawer != null)
            {
                // A drawer always gets a fixed 300×18 rect here; Unity sizes it from the drawer's
                // GetPropertyHeight.
                drawer.OnGUI(new Rect(0, 0, 300, 18), property, new GUIContent(text));
                return false;
            }
            switch (property.propertyType)
            {
                case SerializedPropertyType.Boolean:
                    bool b = GUIRecord.Toggle(property.boolValue, text);
                    if (b != property.boolValue) property.boolValue = b;
                    return false;
                // Object references and enums are only shown, so typing into them changes nothing
                // here, unlike Unity's editable fields.
                case SerializedPropertyType.ObjectReference:
                    var o = property.objectReferenceValue;
                    GUIRecord.Field(text, o ? o.name : "None");
                    return false;
                case SerializedPropertyType.Enum:
                    GUIRecord.Field(text, property.boxedValue);
                    return false;
                case SerializedPropertyType.Generic:
                    if (property.isArray)
                    {
                        GUIRecord.Field(text, "Size " + property.arraySize);
                        if (includeChildren)
                            for (int i = 0; i < property.arraySize; i++) PropertyField(property.GetArrayElementAtIndex(i), new GUIContent("Element " + i), true);
                        return true;
                    }
                    GUIRecord.Text(text);
                    if (includeChildren)
                        foreach (var c in property.Children()) PropertyField(c, null, true);
                    return true;
                default:
                    var value = GUIRecord.Field(text, property.boxedValue);
                    if (!Equals(value, property.boxedValue)) property.boxedValue = value;
                    return false;
            }
        }

        /// <summary>
        /// These layout calls record nothing and give no spacing, while Unity adds space and
        /// grouping.
        /// </summary>
        public static void Space() { }
        public static void Space(float width) { }
        public static void Separator() { }
        public static void HelpBox(string message, MessageType type) => GUIRecord.Text(message);
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }

        public static bool BeginFadeGroup(float value) => value > 0f;
        public static void EndFadeGroup() { }

        public class FadeGroupScope : GUI.Scope
        {
            public bool visible { get; }
            public FadeGroupScope(float value) => visible = BeginFadeGroup(value);
            protected override void CloseScope() => EndFadeGroup();
        }

        public class ScrollViewScope : GUI.Scope
        {
            public Vector2 scrollPosition { get; set; }
            public ScrollViewScope(Vector2 scrollPosition, params GUILayoutOption[] options) => this.scrollPosition = scrollPosition;
            protected override void CloseScope() { }
        }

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
    }

    public enum MessageType { None, Info, Warning, Error }

    public static class EditorGUI
    {
        static int s_changeDepth;
        static readonly System.Collections.Generic.Stack<bool> s_changed = new System.Collections.Generic.Stack<bool>();

        public static int indentLevel { get; set; }

        public static bool Foldout(Rect position, bool foldout, string content, bool toggleOnLabelClick) => GUIRecord.Toggle(foldout, content);

        public static Rect PrefixLabel(Rect totalPosition, GUIContent label)
        {
            GUIRecord.Text(label?.text);
            return totalPosition;
        }

        public static Rect PrefixLabel(Rect totalPosition, int id, GUIContent label) => PrefixLabel(totalPosition, label);

        public static GUIContent BeginProperty(Rect totalPosition, GUIContent label, SerializedProperty property) => label;

        public static void EndProperty() { }

        /// <summary>
        /// The position is ignored, so the field records like the layout version, with an empty
        /// label.
        /// </summary>
        public static Object ObjectField(Rect position, Object obj, Type objType, bool allowSceneObjects) => EditorGUILayout.ObjectField("", obj, objType, allowSceneObjects);

        public static void LabelField(Rect position, string label, GUIStyle style) => GUIRecord.Text(label);

        public static void FocusTextInControl(string name) { }

        public static void DrawPreviewTexture(Rect position, Texture image, Material mat = null, ScaleMode scaleMode = ScaleMode.StretchToFill) { }

        // Unity's internal search box: a text field labelled "Search".
        internal static string SearchField(Rect position, string text) => GUIRecord.Field("Search", text ?? "");

        public static void BeginChangeCheck()
        {
            s_changed.Push(GUI.changed);
            GUI.changed = false;
        }

        public static bool EndChangeCheck()
        {
            bool changed = GUI.changed;
            GUI.changed = (s_changed.Count > 0 && s_changed.Pop()) || changed;
            return changed;
        }
    }

    public static class EditorStyles
    {
        /// <summary>
        /// Each getter builds a new style, so changes to a returned style do not carry over. Unity
        /// returns shared instances, whose changes reach every later use.
        /// </summary>
        public static GUIStyle label => new GUIStyle { name = "label" };
        public static GUIStyle boldLabel => new GUIStyle { name = "BoldLabel", fontStyle = FontStyle.Bold };
        public static GUIStyle largeLabel => new GUIStyle { name = "LargeLabel" };
        public static Font boldFont { get; } = new Font();
        public static GUIStyle miniLabel => new GUIStyle { name = "miniLabel" };
        public static GUIStyle centeredGreyMiniLabel => new GUIStyle { name = "centeredGreyMiniLabel" };
        public static GUIStyle whiteLabel => new GUIStyle { name = "whiteLabel" };
        public static GUIStyle whiteBoldLabel => new GUIStyle { name = "whiteBoldLabel" };
        public static GUIStyle whiteMiniLabel => new GUIStyle { name = "whiteMiniLabel" };
        public static GUIStyle wordWrappedLabel => new GUIStyle { name = "wordWrappedLabel", wordWrap = true };
        public static GUIStyle popup => new GUIStyle { name = "MiniPopup" };
        public static GUIStyle foldout => new GUIStyle { name = "Foldout" };
        public static GUIStyle toolbar => new GUIStyle { name = "toolbar" };
    }

    public static class Selection
    {
        static Object[] s_objects = new Object[0];

        public static event Action selectionChanged;

        public static Object[] objects
        {
            get => s_objects.Where(o => o).ToArray();
            set
            {
                s_objects = value ?? new Object[0];
                selectionChanged?.Invoke();
            }
        }

        public static Object activeObject
        {
            get => objects.FirstOrDefault();
            set => objects = value ? new[] { value } : new Object[0];
        }

        public static GameObject activeGameObject
        {
            get => activeObject as GameObject;
            set => activeObject = value;
        }

        public static GameObject[] gameObjects => objects.OfType<GameObject>().ToArray();
    }

    public abstract class PropertyDrawer
    {
        internal FieldInfoHolder m_Holder = new FieldInfoHolder();
        internal class FieldInfoHolder { public System.Reflection.FieldInfo Field; }

        public System.Reflection.FieldInfo fieldInfo => m_Holder.Field;

        /// <summary>
        /// The default records the value as a field, while Unity's default draws a "No GUI
        /// Implemented" label.
        /// </summary>
        public virtual void OnGUI(Rect position, SerializedProperty property, GUIContent label) => GUIRecord.Field(label?.text, property.boxedValue);

        public virtual float GetPropertyHeight(SerializedProperty property, GUIContent label) => 18f;

        // The [CustomPropertyDrawer] for the property's field type (or base types when useForChildren).
        internal static PropertyDrawer For(SerializedProperty property)
        {
            var field = property.fieldInfo;
            if (field == null) return null;
            var drawers = Engine.ScriptTypes().Where(t => typeof(PropertyDrawer).IsAssignableFrom(t) && !t.IsAbstract)
                .SelectMany(t => t.GetCustomAttributes(typeof(CustomPropertyDrawer), false).Cast<CustomPropertyDrawer>().Select(a => new { t, a })).ToList();
            // Only the field's type and its base types are matched; Unity also picks drawers for
            // PropertyAttribute attributes on the field, which this stub never does.
            for (var t = property.FieldType; t != null; t = t.BaseType)
            {
                var match = drawers.FirstOrDefault(d => d.a.m_Type == t && (t == property.FieldType || d.a.m_UseForChildren));
                if (match != null)
                {
                    var drawer = (PropertyDrawer)Activator.CreateInstance(match.t, true);
                    drawer.m_Holder.Field = field;
                    return drawer;
                }
            }
            return null;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class CustomPropertyDrawer : Attribute
    {
        internal Type m_Type;
        internal bool m_UseForChildren;
        public CustomPropertyDrawer(Type type) : this(type, false) { }
        public CustomPropertyDrawer(Type type, bool useForChildren)
        {
            m_Type = type;
            m_UseForChildren = useForChildren;
        }
    }
}
