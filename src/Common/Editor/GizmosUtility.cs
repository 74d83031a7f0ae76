/*
 * Sets, reads and removes editor icons and gizmo or icon visibility for single objects and whole
 * script types, by calling non-public UnityEditor methods through reflection. Type-level calls
 * work on a throwaway instance: a ScriptableObject that is created and destroyed, or a component
 * added to a temporary GameObject that is destroyed with it. Type-level SetIcon calls made before
 * the first editor update after a domain load are only queued. AutoStartupSetIcon then replays
 * them once and keeps them in lists, which AutoReloadIcons reapplies each time a scene opens.
 * Visibility reads and writes go through an Annotation found by matching its script class against
 * the type's simple name.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EVLETEC.Wonderland
{
    public static class GizmosUtility
    {
        #region Startup methods

        /// <summary>
        /// Queues of type-level SetIcon calls made before startup runs, with each type keeping only
        /// its last texture or path. AutoStartupSetIcon sets them to null, and that null is what
        /// makes later SetIcon calls apply at once instead of queueing.
        /// </summary>
        private static Dictionary<Type, Texture2D>	_setIconStartupDictionary		= new Dictionary<Type, Texture2D>();
        private static Dictionary<Type, string>		_setIconStrStartupDictionary	= new Dictionary<Type, string>();

        #endregion

        #region Aute reload methods

        /// <summary>
        /// Snapshots of the queued calls, filled once at startup and replayed on every scene open;
        /// calls made after startup are never added here.
        /// </summary>
        private static List<KeyValuePair<Type, Texture2D>>	_setIconReloadDictionary		= null;
        private static List<KeyValuePair<Type, string>>		_setIconStrReloadDictionary		= null;

        /// <summary>
        /// Wraps one entry of the editor's annotation list and reads its public instance fields
        /// classID and scriptClass by reflection; each FieldInfo is looked up on first access and
        /// then cached.
        /// </summary>
        private class Annotation
        {
            #region Varaibles

            FieldInfo _classIdField;
            FieldInfo _scriptClassField;

            #endregion

            #region Properties

            public object Obj { get; protected set; }

            public Type Type { get; protected set; }

            public Annotation(System.Object obj)
            {
                this.Obj = obj;
                if (Obj != null)
                    this.Type = obj.GetType();
            }

            public FieldInfo ClassIdField
            {
                get
                {
                    if (null == _classIdField)
                    {
                        _classIdField = this.Type.GetField("classID", BindingFlags.Public | BindingFlags.Instance);
                    }

                    return _classIdField;
                }
            }

            public FieldInfo ScriptClassField
            {
                get
                {
                    if (null == _scriptClassField)
                    {
                        _scriptClassField = this.Type.GetField("scriptClass", BindingFlags.Public | BindingFlags.Instance);
                    }

                    return _scriptClassField;
                }
            }

            /// <summary>
            /// A missing field yields 0 or null rather than throwing, so callers check IsValid
            /// first.
            /// </summary>
            public int ClassId => ClassIdField != null ? (int)ClassIdField.GetValue(Obj) : 0;
            public string ScriptClass => ScriptClassField != null ? (string)ScriptClassField.GetValue(Obj) : null;
            #endregion

            #region Accessing

            /// <summary>
            /// Obj is tested first, so an Annotation built from null, whose Type is never set, is
            /// invalid before the field properties can touch the null Type.
            /// </summary>
            public bool IsValid => Obj != null && ClassIdField != null && ScriptClassField != null;

            #endregion
        }
        
        /// <summary>
        /// Runs on every editor domain load; the icon work is deferred to the first update callback
        /// rather than done here.
        /// </summary>
        [UnityEditor.InitializeOnLoadMethod]
        private static void InitStartup()
        {
            UnityEditor.EditorApplication.update += AutoStartupSetIcon;
        }

        /// <summary>
        /// Calls the non-public static EditorGUIUtility.SetIconForObject by reflection; a null
        /// texture is passed straight through, which RemoveIcon relies on.
        /// </summary>
        public static void SetIcon(UnityEngine.Object obj, Texture2D texture)
        {
            Type editorGUIUtilityType = typeof(UnityEditor.EditorGUIUtility);

            System.Reflection.BindingFlags bindings = BindingFlags.NonPublic | BindingFlags.Static;
            System.Reflection.MethodInfo methodInfo = editorGUIUtilityType.GetMethod("SetIconForObject", bindings);

            methodInfo.Invoke(null, new object[] { obj, texture });
        }

        public static void SetIcon(UnityEngine.Object obj, string texturePath)
        {
            SetIcon(obj, TextureUtility.GetEmbeddedIcon(texturePath));
        }

        /// <summary>
        /// Reads the icon back through the non-public static EditorGUIUtility.GetIconForObject; any
        /// result that is not a Texture2D becomes null.
        /// </summary>
        public static UnityEngine.Texture2D GetIcon(UnityEngine.Object obj)
        {
            Type editorGUIUtilityType = typeof(UnityEditor.EditorGUIUtility);

            System.Reflection.BindingFlags bindings = BindingFlags.NonPublic | BindingFlags.Static;
            System.Reflection.MethodInfo methodInfo = editorGUIUtilityType.GetMethod("GetIconForObject", bindings);

            return methodInfo.Invoke(null, new object[] { obj }) as UnityEngine.Texture2D;
        }

        /// <summary>
        /// GetAssetPreview can return null while a preview is still being generated, or for objects
        /// that have none, so the mini thumbnail is the fallback.
        /// </summary>
        public static UnityEngine.Texture2D GetPreview(UnityEngine.Object obj)
        {
            UnityEngine.Texture2D tex = UnityEditor.AssetPreview.GetAssetPreview(obj);

            if (tex == null)
                tex = UnityEditor.AssetPreview.GetMiniThumbnail(obj);

            return tex;
        }

        public static void RemoveIcon(UnityEngine.Object obj)
        {
            // The cast selects the Texture2D overload, because a bare null would be ambiguous with
            // the string overload.
            SetIcon(obj, null as UnityEngine.Texture2D);
        }

        public static void SetIcon<T>(string texturePath) where T : UnityEngine.Object
        {
            SetIcon(typeof(T), texturePath);
        }

        public static void SetIcon<T>(Texture2D texture) where T : UnityEngine.Object
        {
            SetIcon(typeof(T), texture);
        }

        /// <summary>
        /// Before startup the path is only recorded, replacing any earlier path for the same type;
        /// afterwards it is resolved through TextureUtility.GetEmbeddedIcon and applied through the
        /// Texture2D overload.
        /// </summary>
        public static void SetIcon(Type type, string texturePath)
        {
            if (_setIconStrStartupDictionary != null)
            {
                _setIconStrStartupDictionary[type] = texturePath;
            }
            else
                SetIcon(type, TextureUtility.GetEmbeddedIcon(texturePath));
        }

        /// <summary>
        /// Queues while the startup dictionary exists; otherwise it applies the icon to a temporary
        /// instance, because the reflected setter takes an object and not a type. A type deriving
        /// from neither ScriptableObject nor MonoBehaviour falls through every branch, and nothing
        /// happens.
        /// </summary>
        public static void SetIcon(Type type, Texture2D texture)
        {
            if (_setIconStartupDictionary != null)
            {
                _setIconStartupDictionary[type] = texture;
            }
            else if (typeof(UnityEngine.ScriptableObject).IsAssignableFrom(type))
            {
                UnityEngine.ScriptableObject so = UnityEngine.ScriptableObject.CreateInstance(type);
                SetIcon(so, texture);
                UnityEngine.Object.DestroyImmediate(so);
            }
            else if (typeof(UnityEngine.MonoBehaviour).IsAssignableFrom(type))
            {
                UnityEngine.GameObject gameObject = new UnityEngine.GameObject();
                UnityEngine.Component component = gameObject.AddComponent(type);
                SetIcon(component, texture);

                // When a matching annotation exists, this also switches off the type's icon in the
                // annotation settings; the temporary GameObject is destroyed right after.
                GizmosUtility.SetIconVisibility(component.GetType(), false);

                UnityEngine.Object.DestroyImmediate(gameObject);
            }
        }

        /// <summary>
        /// Returns while the asset database is refreshing, then unhooks itself so the rest runs
        /// once per domain load.
        /// </summary>
        static void AutoStartupSetIcon()
        {
            if (UnityEditor.EditorApplication.isUpdating)
                return;

            UnityEditor.EditorApplication.update -= AutoStartupSetIcon;
            
            // Removing before adding keeps a single sceneOpened subscription even if this runs
            // more than once.
            UnityEditor.SceneManagement.EditorSceneManager.sceneOpened -= AutoReloadIcons;
            UnityEditor.SceneManagement.EditorSceneManager.sceneOpened += AutoReloadIcons;

            _setIconReloadDictionary	= _setIconStartupDictionary.ToList();
            _setIconStrReloadDictionary	= _setIconStrStartupDictionary.ToList();

            // The snapshots are taken first. Nulling the dictionaries then switches SetIcon from
            // queueing to applying, so the loops below really set the icons. Example:
            // SetIcon<Foo>("a") followed by SetIcon<Foo>("b") before startup leaves one entry, and
            // only "b" is applied.
            _setIconStartupDictionary		= null;
            _setIconStrStartupDictionary	= null;

            foreach (var keyValuePair in _setIconReloadDictionary)
            {
                SetIcon(keyValuePair.Key, keyValuePair.Value);
            }

            foreach (var keyValuePair in _setIconStrReloadDictionary)
            {
                SetIcon(keyValuePair.Key, keyValuePair.Value);
            }
        }

        /// <summary>
        /// Reapplies the startup snapshot whenever a scene opens, whatever the open mode; before
        /// startup both lists are null and nothing happens.
        /// </summary>
        private static void AutoReloadIcons(UnityEngine.SceneManagement.Scene scene, OpenSceneMode mode)
        {
            if (_setIconReloadDictionary != null)
            {
                foreach (var keyValuePair in _setIconReloadDictionary)
                {
                    SetIcon(keyValuePair.Key, keyValuePair.Value);
                }
            }

            if (_setIconStrReloadDictionary != null)
            {
                foreach (var keyValuePair in _setIconStrReloadDictionary)
                {
                    SetIcon(keyValuePair.Key, keyValuePair.Value);
                }
            }
        }

        public static Texture2D GetIcon<T>() where T : UnityEngine.Object
        {
            return GetIcon(typeof(T));
        }

        /// <summary>
        /// Uses the same temporary-instance approach as SetIcon; for a type that is neither a
        /// ScriptableObject nor a MonoBehaviour, the result stays null.
        /// </summary>
        public static Texture2D GetIcon(Type type)
        {
            Texture2D tex = null;

            if (typeof(UnityEngine.ScriptableObject).IsAssignableFrom(type))
            {
                UnityEngine.ScriptableObject so = UnityEngine.ScriptableObject.CreateInstance(type);
                tex = GetIcon(so);
                UnityEngine.Object.DestroyImmediate(so);
            }
            else if (typeof(UnityEngine.MonoBehaviour).IsAssignableFrom(type))
            {
                UnityEngine.GameObject gameObject = new UnityEngine.GameObject();
                UnityEngine.Component component = gameObject.AddComponent(type);
                tex = GetIcon(component);

                UnityEngine.Object.DestroyImmediate(gameObject);
            }

            return tex;
        }

        public static void RemoveIcon<T>() where T : UnityEngine.Object
        {
            RemoveIcon(typeof(T));
        }

        /// <summary>
        /// Clears the icon on a temporary instance without consulting the startup queues, so a
        /// SetIcon queued for the same type still applies when startup runs.
        /// </summary>
        public static void RemoveIcon(Type type)
        {
            if (typeof(UnityEngine.ScriptableObject).IsAssignableFrom(type))
            {
                UnityEngine.ScriptableObject so = UnityEngine.ScriptableObject.CreateInstance(type);
                RemoveIcon(so);
                UnityEngine.Object.DestroyImmediate(so);
            }
            else if (typeof(UnityEngine.MonoBehaviour).IsAssignableFrom(type))
            {
                UnityEngine.GameObject gameObject = new UnityEngine.GameObject();
                UnityEngine.Component component = gameObject.AddComponent(type);
                RemoveIcon(component);

                UnityEngine.Object.DestroyImmediate(gameObject);
            }
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Fetches the current list from the non-public
        /// UnityEditor.AnnotationUtility.GetAnnotations and returns the first valid entry whose
        /// scriptClass equals objType.Name, the simple name without its namespace. If the utility
        /// type or a match is missing, it returns an Annotation over null, which IsValid reports as
        /// false.
        /// </summary>
        static Annotation GetAnnotation(System.Type objType)
        {
            Assembly annotationAssembly = Assembly.GetAssembly(typeof(UnityEditor.Editor));

            Type editorAnnotationUtility = annotationAssembly.GetType("UnityEditor.AnnotationUtility");

            if (editorAnnotationUtility != null)
            {
                MethodInfo methodInfo = editorAnnotationUtility.GetMethod("GetAnnotations", BindingFlags.NonPublic | BindingFlags.Static);

                var annotations = methodInfo.Invoke(null, null);

                foreach (var annotation in annotations as System.Collections.IEnumerable)
                {
                    Annotation a = new Annotation(annotation);

                    if (a.IsValid)
                    {
                        if (a.ScriptClass == objType.Name)
                        {
                            return a;
                        }
                    }
                }
            }

            return new Annotation(null);
        }

        public static void SetGizmosVisibility<T>(bool visible) where T : UnityEngine.Object
        {
            SetGizmosVisibility(typeof(T), visible);
        }

        /// <summary>
        /// Does nothing when no annotation matches; otherwise it passes the class id, the script
        /// class and 1 or 0 to the non-public SetGizmoEnabled.
        /// </summary>
        public static void SetGizmosVisibility(System.Type objType, bool visible)
        {
            var annotation = GetAnnotation(objType);

            if (annotation.IsValid)
            {
                Assembly annotationAssembly = Assembly.GetAssembly(typeof(UnityEditor.Editor));

                Type editorAnnotationUtility = annotationAssembly.GetType("UnityEditor.AnnotationUtility");

                MethodInfo methodInfo = editorAnnotationUtility.GetMethod("SetGizmoEnabled", BindingFlags.NonPublic | BindingFlags.Static);

                methodInfo.Invoke(null, new object[] { annotation.ClassId, annotation.ScriptClass, visible ? 1 : 0 });
            }
        }

        public static bool GetGizmosVisibility<T>() where T : UnityEngine.Object
        {
            return GetGizmosVisibility(typeof(T));
        }

        /// <summary>
        /// Reads the int field gizmoEnabled, where any value above 0 counts as visible. False also
        /// comes back when no annotation matches, so false alone does not distinguish hidden from
        /// not found.
        /// </summary>
        public static bool GetGizmosVisibility(System.Type objType)
        {
            var annotation = GetAnnotation(objType);

            if (annotation.IsValid)
            {
                return (int)annotation.Type.GetField("gizmoEnabled", BindingFlags.Public | BindingFlags.Instance).GetValue(annotation.Obj) > 0;
            }

            return false;
        }

        public static void SetIconVisibility<T>(bool visible) where T : UnityEngine.Object
        {
            SetIconVisibility(typeof(T), visible);
        }

        /// <summary>
        /// Works like SetGizmosVisibility but goes through SetIconEnabled; SetIcon(Type, Texture2D)
        /// uses it to hide a MonoBehaviour type's icon.
        /// </summary>
        public static void SetIconVisibility(System.Type objType, bool visible)
        {
            var annotation = GetAnnotation(objType);

            if (annotation.IsValid)
            {
                Assembly annotationAssembly = Assembly.GetAssembly(typeof(UnityEditor.Editor));

                Type editorAnnotationUtility = annotationAssembly.GetType("UnityEditor.AnnotationUtility");

                MethodInfo methodInfo = editorAnnotationUtility.GetMethod("SetIconEnabled", BindingFlags.NonPublic | BindingFlags.Static);

                methodInfo.Invoke(null, new object[] { annotation.ClassId, annotation.ScriptClass, visible ? 1 : 0 });
            }
        }

        public static bool GetIconVisibility<T>() where T : UnityEngine.Object
        {
            return GetIconVisibility(typeof(T));
        }

        public static bool GetIconVisibility(System.Type objType)
        {
            var annotation = GetAnnotation(objType);

            if (annotation.IsValid)
            {
                return (int)annotation.Type.GetField("iconEnabled", BindingFlags.Public | BindingFlags.Instance).GetValue(annotation.Obj) > 0;
            }

            return false;
        }

        /// <summary>
        /// Takes the scene view currently drawing and the current event's mouse position, so it
        /// only works while a SceneView is drawing; the nullable result of RaycastPosition is
        /// returned unchanged.
        /// </summary>
        public static UnityEngine.Vector3? GetWorldMousePosition(Plane plane)
        {
            return UnityEditor.SceneView.currentDrawingSceneView.camera.RaycastPosition(UnityEngine.Event.current.mousePosition, plane);
        }

        public static UnityEngine.Vector3? GetWorldMousePosition(Vector3 planeNormal, Vector3 planePoint)
        {
            return UnityEditor.SceneView.currentDrawingSceneView.camera.RaycastPosition(UnityEngine.Event.current.mousePosition, new Plane(planeNormal, planePoint));
        }

        #endregion
    }
}
