// Stand-in for Unity's Editor (inspector) and EditorWindow: CreateEditor finds the [CustomEditor] for a target's
// type (or its base types with editorForChildClasses), OnInspectorGUI draws through the GUI stand-in, and open
// windows are drawn by each EditorHost.Frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public class Editor : ScriptableObject
    {
        internal Object[] m_Targets = new Object[0];
        SerializedObject m_SerializedObject;

        public Object target
        {
            get => m_Targets.Length > 0 ? m_Targets[0] : null;
            set => m_Targets = new[] { value };
        }

        public Object[] targets => m_Targets;

        public SerializedObject serializedObject => m_SerializedObject ?? (m_SerializedObject = new SerializedObject(m_Targets));

        public virtual void OnInspectorGUI() => DrawDefaultInspector();

        public bool DrawDefaultInspector()
        {
            DrawPropertiesExcluding(serializedObject, "m_Script");
            return GUI.changed;
        }

        protected static void DrawPropertiesExcluding(SerializedObject obj, params string[] propertyToExclude)
        {
            obj.Update();
            var it = obj.GetIterator();
            for (bool enter = true; it.NextVisible(enter); enter = false)
                if (!propertyToExclude.Contains(it.name)) EditorGUILayout.PropertyField(it, true);
            obj.ApplyModifiedProperties();
        }

        public virtual bool RequiresConstantRepaint() => false;

        public virtual bool UseDefaultMargins() => true;

        public void Repaint() { }

        public static Editor CreateEditor(Object targetObject, Type editorType = null) => CreateEditor(new[] { targetObject }, editorType);

        public static Editor CreateEditor(Object[] targetObjects, Type editorType = null)
        {
            if (targetObjects.Length == 0 || !targetObjects[0]) return null;
            var type = editorType ?? FindEditorType(targetObjects[0].GetType());
            var editor = (Editor)Activator.CreateInstance(type, true);
            editor.m_Targets = targetObjects;
            editor.hideFlags = HideFlags.HideAndDontSave;
            Engine.SendMessage(editor, "Awake");
            Engine.SendMessage(editor, "OnEnable");
            return editor;
        }

        public static void CreateCachedEditor(Object targetObject, Type editorType, ref Editor previousEditor)
        {
            if (previousEditor != null && previousEditor.target == targetObject && (editorType == null || previousEditor.GetType() == editorType)) return;
            if (previousEditor != null) DestroyImmediate(previousEditor);
            previousEditor = CreateEditor(targetObject, editorType);
        }

        static Type FindEditorType(Type inspected)
        {
            var editors = Engine.ScriptTypes().Where(t => typeof(Editor).IsAssignableFrom(t) && !t.IsAbstract)
                .SelectMany(t => t.GetCustomAttributes(typeof(CustomEditor), false).Cast<CustomEditor>().Select(a => new { t, a })).ToList();
            for (var t = inspected; t != null; t = t.BaseType)
            {
                var match = editors.FirstOrDefault(e => e.a.m_InspectedType == t && (t == inspected || e.a.m_EditorForChildClasses));
                if (match != null) return match.t;
            }
            return typeof(Editor);
        }
    }

    public class EditorWindow : ScriptableObject
    {
        internal static readonly List<EditorWindow> s_open = new List<EditorWindow>();

        public GUIContent titleContent { get; set; } = new GUIContent("");
        public Vector2 minSize { get; set; }
        public Vector2 maxSize { get; set; }
        public Rect position { get; set; } = new Rect(0, 0, 640, 480);
        public bool wantsMouseMove { get; set; }
        public bool wantsMouseEnterLeaveWindow { get; set; }
        public bool autoRepaintOnSceneChange { get; set; }

        public static EditorWindow focusedWindow { get; private set; }

        public static EditorWindow GetWindow(Type t) => GetWindow(t, false, null, true);

        public static EditorWindow GetWindow(Type t, bool utility) => GetWindow(t, utility, null, true);

        public static EditorWindow GetWindow(Type t, bool utility, string title) => GetWindow(t, utility, title, true);

        public static EditorWindow GetWindow(Type t, bool utility, string title, bool focus)
        {
            var w = s_open.FirstOrDefault(x => x && t.IsInstanceOfType(x));
            if (w == null)
            {
                w = (EditorWindow)CreateInstance(t);
                if (title != null) w.titleContent = new GUIContent(title);
                w.Show();
            }
            if (focus) w.Focus();
            return w;
        }

        public static T GetWindow<T>() where T : EditorWindow => (T)GetWindow(typeof(T));
        public static T GetWindow<T>(bool utility) where T : EditorWindow => (T)GetWindow(typeof(T), utility);
        public static T GetWindow<T>(bool utility, string title) where T : EditorWindow => (T)GetWindow(typeof(T), utility, title);
        public static T GetWindow<T>(string title) where T : EditorWindow => (T)GetWindow(typeof(T), false, title);
        public static T GetWindow<T>(bool utility, string title, bool focus) where T : EditorWindow => (T)GetWindow(typeof(T), utility, title, focus);
        public static T GetWindow<T>(string title, bool focus) where T : EditorWindow => (T)GetWindow(typeof(T), false, title, focus);

        public static bool HasOpenInstances<T>() where T : EditorWindow => s_open.Any(w => w is T);

        public void Show()
        {
            if (!s_open.Contains(this)) s_open.Add(this);
        }

        public void ShowUtility() => Show();

        public void ShowPopup() => Show();

        bool m_DropDown;

        public void ShowAsDropDown(Rect buttonRect, Vector2 windowSize)
        {
            position = new Rect(buttonRect.x, buttonRect.y + buttonRect.height, windowSize.x, windowSize.y);
            m_DropDown = true;
            Show();
        }

        // A drop-down window closes when it loses the focus.
        public void Focus()
        {
            if (focusedWindow && focusedWindow != this && focusedWindow.m_DropDown) focusedWindow.Close();
            focusedWindow = this;
        }

        public void Repaint() { }

        public void Close()
        {
            s_open.Remove(this);
            if (focusedWindow == this) focusedWindow = null;
            DestroyImmediate(this);
        }

        internal static void DrawGUI(EditorWindow w) => Engine.SendMessage(w, "OnGUI");
    }
}
