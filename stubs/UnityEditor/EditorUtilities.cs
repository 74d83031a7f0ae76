// Stand-in for Unity's editor utilities: EditorPrefs (kept in <project>/Library/EditorPrefs.json), Undo (destroys
// at once; recording is plain), EditorUtility, PrefabUtility and scene dirtiness (plain; a folder panel is confirmed
// at once), OpenScene (an empty scene of that path), UnityStats (the headless screen size), CompilationPipeline
// (one assembly per *.csproj at the project root), icons and annotations of scripts (kept as plain data; previews
// are the engine's and answer null), GenericMenu (its entries are drawn when shown, and a host click on one runs
// it) and SceneView (no scene view is drawing).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public static class EditorPrefs
    {
        static PlayerPrefs.Store s_store;

        static PlayerPrefs.Store Prefs
        {
            get
            {
                var file = Path.Combine(Directory.GetCurrentDirectory(), "Library", "EditorPrefs.json");
                if (s_store == null || s_store.Path != file) s_store = PlayerPrefs.Store.Open(file);
                return s_store;
            }
        }

        public static bool GetBool(string key, bool defaultValue = false) => Prefs.Get(key, defaultValue);
        public static void SetBool(string key, bool value) => Prefs.Set(key, value);
    }

    public static class Undo
    {
        /// <summary>
        /// Nothing is recorded, so no undo step exists, unlike Unity, which records the object's
        /// state under this name.
        /// </summary>
        public static void RecordObject(Object objectToUndo, string name) { }
        public static void DestroyObjectImmediate(Object objectToUndo) => Object.DestroyImmediate(objectToUndo);
    }

    public static class EditorUtility
    {
        /// <summary>
        /// Does nothing in this stub, whereas Unity marks the object so its changes get saved.
        /// </summary>
        public static void SetDirty(Object target) { }

        // The panel answers as if the user accepted its default file.
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension) => directory + "/" + defaultName;

        public static void FocusProjectWindow() { }

        // The host cannot pick in a dialog: the panel is confirmed at the folder it opens on (the project folder when
        // none is given).
        public static string SaveFolderPanel(string title, string folder, string defaultName) => string.IsNullOrEmpty(folder) ? Directory.GetCurrentDirectory() : folder;

        // Plain: there is no file browser; the path is logged.
        public static void RevealInFinder(string path) => Debug.Log("RevealInFinder: " + path);
    }

    public static class PrefabUtility
    {
        public static void RecordPrefabInstancePropertyModifications(Object targetObject) { }
    }

    public static class UnityStats
    {
        public static string screenRes => UnityEngine.Screen.width + "x" + UnityEngine.Screen.height;
    }

    public static class EditorGUIUtility
    {
        static readonly Dictionary<object, Texture2D> s_icons = new Dictionary<object, Texture2D>();

        public static void SetIconSize(Vector2 size) { }

        public static string systemCopyBuffer { get; set; } = "";

        // A script's icon belongs to its script (its type), another object's to the object.
        static object IconKey(Object obj) => obj is MonoBehaviour || obj is ScriptableObject ? obj.GetType() : (object)obj;

        internal static void SetIconForObject(Object obj, Texture2D icon)
        {
            if (icon == null) s_icons.Remove(IconKey(obj));
            else s_icons[IconKey(obj)] = icon;
        }

        internal static Texture2D GetIconForObject(Object obj) => s_icons.TryGetValue(IconKey(obj), out var icon) ? icon : null;
    }

    // The gizmo and icon settings of the scripts, as Unity's Gizmos menu keeps them.
    internal static class AnnotationUtility
    {
        internal class Annotation
        {
            public int classID = 114;
            public string scriptClass;
            public int gizmoEnabled = 1;
            public int iconEnabled = 1;
        }

        static readonly Dictionary<string, Annotation> s_annotations = new Dictionary<string, Annotation>();

        static Annotation[] GetAnnotations()
        {
            foreach (var t in Engine.ScriptTypes().Where(t => typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract))
                if (!s_annotations.ContainsKey(t.Name)) s_annotations[t.Name] = new Annotation { scriptClass = t.Name };
            return s_annotations.Values.ToArray();
        }

        static void SetGizmoEnabled(int classId, string scriptClass, int gizmoEnabled) => Find(classId, scriptClass).gizmoEnabled = gizmoEnabled;

        static void SetIconEnabled(int classId, string scriptClass, int iconEnabled) => Find(classId, scriptClass).iconEnabled = iconEnabled;

        static Annotation Find(int classId, string scriptClass) => GetAnnotations().First(a => a.classID == classId && a.scriptClass == scriptClass);
    }

    public static class AssetPreview
    {
        public static Texture2D GetAssetPreview(Object asset) => null;
        public static Texture2D GetMiniThumbnail(Object obj) => null;
        public static Texture2D GetMiniTypeThumbnail(Type type) => null;
    }

    public sealed class GenericMenu
    {
        public delegate void MenuFunction();

        readonly List<KeyValuePair<GUIContent, MenuFunction>> m_Items = new List<KeyValuePair<GUIContent, MenuFunction>>();

        /// <summary>
        /// The on flag is ignored, so no entry shows the check mark Unity draws for it.
        /// </summary>
        public void AddItem(GUIContent content, bool on, MenuFunction func) => m_Items.Add(new KeyValuePair<GUIContent, MenuFunction>(content, func));

        public void ShowAsContext()
        {
            foreach (var item in m_Items)
                if (GUIRecord.Button(item.Key.text)) item.Value?.Invoke();
        }
    }

    public class SceneView : EditorWindow
    {
        public static SceneView currentDrawingSceneView { get; private set; }
        public Camera camera { get; private set; }
    }
}

namespace UnityEditor.SceneManagement
{
    public enum OpenSceneMode { Single, Additive, AdditiveWithoutLoading }

    public static class EditorSceneManager
    {
        public delegate void SceneOpenedCallback(Scene scene, OpenSceneMode mode);

        public static event SceneOpenedCallback sceneOpened;

        public static bool MarkSceneDirty(Scene scene) => scene.IsValid();

        // Dirtiness is plain, so no scene waits to be saved and the dialog is not needed.
        public static bool SaveCurrentModifiedScenesIfUserWantsTo() => true;

        // The scene file is the engine's: the opened scene takes that path and name, empty.
        public static Scene OpenScene(string scenePath, OpenSceneMode mode = OpenSceneMode.Single)
        {
            var scene = new Scene(SceneData.Load(Path.GetFileNameWithoutExtension(scenePath), scenePath, mode == OpenSceneMode.Single ? LoadSceneMode.Single : LoadSceneMode.Additive));
            sceneOpened?.Invoke(scene, mode);
            return scene;
        }

        public static AsyncOperation LoadSceneAsyncInPlayMode(string path, LoadSceneParameters parameters) => SceneManager.LoadSceneAsync(path, parameters.loadSceneMode);
    }
}

namespace UnityEditor.Compilation
{
    public class Assembly
    {
        public string name { get; }
        public string outputPath { get; }

        public Assembly(string name, string outputPath)
        {
            this.name = name;
            this.outputPath = outputPath;
        }
    }

    public static class CompilationPipeline
    {
        // The project's assemblies: one per *.csproj at the project root.
        public static Assembly[] GetAssemblies() => Directory.GetFiles(Directory.GetCurrentDirectory(), "*.csproj").OrderBy(f => f)
            .Select(f => Path.GetFileNameWithoutExtension(f)).Select(n => new Assembly(n, "Library/ScriptAssemblies/" + n + ".dll")).ToArray();
    }
}
