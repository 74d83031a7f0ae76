/*
 * Supplies the editor side of asset bundle access. On every editor load, Init hands delegates to
 * private static members of AssetBundlesUtility and AssetBundles, which resolve the platform name,
 * report the simulation flag, and load assets and scenes by bundle and asset name through the
 * AssetDatabase instead of built bundles. The simulation flag lives in EditorPrefs, and a checked
 * menu item toggles it. The remaining menu commands report on the bundle cache or open cache and
 * data folders in the file browser.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace EVLETEC.Wonderland
{
    public static class AssetBundlesManagerEditor
    {
        /// <summary>
        /// Only the simulation toggle and Reveal Data Path use this priority; the other menu items
        /// use 61.
        /// </summary>
        private const int _menuPriority = 60;
        private const string _menuRoot = "Wonderland/AssetBundles/";
        private const string kSimulationMenuPath = _menuRoot + "Simulation Mode";

        /// <summary>
        /// Injects the proper methods for the AssetBundleManager
        /// </summary>
        [InitializeOnLoadMethod]
        private static void Init()
        {
            WonderlandEditor.Inject<string>(typeof(AssetBundlesUtility), "_getCurrentPlatformNameEditor", new Func<string>(GetCurrentPlatformNameEditor), BindingFlags.Static | BindingFlags.NonPublic);
            // The lambda reads EditorPrefs on every call, so a menu toggle takes effect without
            // injecting again.
            WonderlandEditor.Inject<bool>(typeof(AssetBundles), "_getSimulateInEditor", new Func<bool>(() => SimulateInEditor), BindingFlags.Static | BindingFlags.NonPublic);
            WonderlandEditor.Inject(typeof(AssetBundles), "_loadAssetSimulate", new Func<Type, string, string, Object>(LoadAsset), BindingFlags.Static | BindingFlags.NonPublic);
            WonderlandEditor.Inject(typeof(AssetBundles), "_loadAllAssetsSimulate", new Func<Type, string, Object[]>(LoadAllAssets), BindingFlags.Static | BindingFlags.NonPublic);
            WonderlandEditor.Inject(typeof(AssetBundles), "_loadScene", new Func<string, string, LoadSceneMode, Task>(LoadScene), BindingFlags.Static | BindingFlags.NonPublic);
        }

        /// <summary>
        /// The key is built from the AssetBundles type's full name, so renaming or moving that type
        /// silently resets the stored flag to its default.
        /// </summary>
        private static readonly string kSimulateInEditor = typeof(AssetBundles).FullName + ".SimulateInEditor";

        private static bool SimulateInEditor
        {
            // When nothing has been stored yet, the default is true, so simulation starts enabled.
            get => EditorPrefs.GetBool(kSimulateInEditor, true);
            set => EditorPrefs.SetBool(kSimulateInEditor, value);
        }

        [MenuItem(kSimulationMenuPath, false, _menuPriority)]
        public static void ToggleSimulationMode()
        {
            SimulateInEditor = !SimulateInEditor;
        }

        /// <summary>
        /// Unity calls this validate function before showing the menu, so the checkmark always
        /// mirrors the stored flag; returning true keeps the item enabled.
        /// </summary>
        [MenuItem(kSimulationMenuPath, true, _menuPriority)]
        public static bool ToggleSimulationModeValidate()
        {
            Menu.SetChecked(kSimulationMenuPath, SimulateInEditor);
            return true;
        }

        /// <summary>
        /// Standalone targets map to short names, for example StandaloneWindows64 gives "Windows".
        /// Any other target falls back to its enum name, for example Android gives "Android".
        /// </summary>
        private static string GetCurrentPlatformNameEditor()
        {
            switch (EditorUserBuildSettings.activeBuildTarget)
            {
                case BuildTarget.StandaloneWindows:
                case BuildTarget.StandaloneWindows64:
                    return "Windows";
                case BuildTarget.StandaloneOSX:
                    return "OSX";
                case BuildTarget.StandaloneLinux64:
                    return "Linux";
                default:
                    return EditorUserBuildSettings.activeBuildTarget.ToString();
            }
        }

        private static string[] GetAssetPathsFromAssetBundleAndAssetName(string bundle, string asset)
        {
            return AssetDatabase.GetAssetPathsFromAssetBundleAndAssetName(bundle, asset);
        }
        private static string[] GetAllAssetBundleNames()
        {
            return AssetDatabase.GetAllAssetBundleNames();
        }
        private static string[] GetAssetPathsFromAssetBundle(string bundle)
        {
            return AssetDatabase.GetAssetPathsFromAssetBundle(bundle);
        }

        public static Object LoadAsset(Type type, string bundleName, string assetName)
        {
            // With "Hero.prefab", the query runs for the name "Hero", then keeps only paths ending
            // in "Hero.prefab". This drops a same-named Hero.png in the same bundle.
            var hasExtension = !string.IsNullOrEmpty(Path.GetExtension(assetName));
            string[] assetPaths = GetAssetPathsFromAssetBundleAndAssetName(bundleName, hasExtension ? Path.GetFileNameWithoutExtension(assetName) : assetName);
            // If there is an extension, discard other results when the final name does not match
            if (hasExtension)
            {
                assetPaths = assetPaths.Where(p => p.EndsWith(assetName)).ToArray();
            }
            if (assetPaths.Length == 0)
            {
                throw new Exception(string.Format("[AssetBundles] There is no asset with name {0} in bundle {1}", assetName, bundleName));
            }
            // The array is index-aligned with assetPaths, so a candidate index below refers to the
            // same entry in both arrays.
            Type[] assetTypes = assetPaths.Select(p => AssetDatabase.GetMainAssetTypeAtPath(p)).ToArray();
            List<int> candidateIds = new List<int>();
            for (int i = 0; i < assetTypes.Length; i++)
            {
                // An asset qualifies when its main type equals the requested type or derives from
                // it. For example, a GameObject prefab qualifies for a request of typeof(Object).
                if (assetTypes[i].IsSubclassOf(type) || assetTypes[i] == type)
                {
                    candidateIds.Add(i);
                }
            }
            if (candidateIds.Count == 0)
            {
                throw new Exception(string.Format("[AssetManager] No asset with name {0} in bundle {1} castable to type {2}. Available types are [{3}]",
                    assetName, bundleName, type, string.Join(", ", assetTypes.Select(t => t.ToString()).ToArray())));
            }
            // An ambiguous name raises an error rather than picking one. The message lists every
            // candidate with Unity rich-text color tags for the console.
            if (candidateIds.Count > 1)
            {
                string[] candidatesDescs = candidateIds.Select(id =>
                    string.Format("<color=cyan><b>{0}</b></color> of type <color=green>{1}</color> and full path <color=orange>{2}</color>",
                        Path.GetFileName(assetPaths[id]), assetTypes[id], assetPaths[id])).ToArray();
                throw new Exception(string.Format("[AssetManager] Too many candidate for loading asset with name {0} in bundle {1}. <color=red><b>Use a more precise name or full path</b></color>. Available ones are:\n{2}\n", assetName, bundleName, string.Join("\n", candidatesDescs)));
            }
            // Exactly one candidate remains at this point, so index 0 is the only match.
            return AssetDatabase.LoadAssetAtPath(assetPaths[candidateIds[0]], type);
        }

        public static Object[] LoadAllAssets(Type type, string bundleName)
        {
            // Unlike LoadAsset, an empty bundle or no type match throws nothing here; the result
            // is just an empty array. A null main type is filtered out instead of being
            // dereferenced.
            var paths = AssetBundlesManagerEditor.GetAssetPathsFromAssetBundle(bundleName).Where(p =>
            {
                var assetType = AssetDatabase.GetMainAssetTypeAtPath(p);
                return (assetType != null && assetType.IsSubclassOf(type)) || assetType == type;
            });
            // The filter is lazy and runs here, once per path, during ToArray.
            return paths.Select(p => AssetDatabase.LoadAssetAtPath(p, type)).ToArray();
        }

        private static async Task LoadScene(string bundle, string scene, LoadSceneMode mode)
        {

            // The scene name is passed through unchanged, without the extension handling LoadAsset
            // applies. When several paths match, only the first is loaded.
            string[] scenePaths = AssetBundlesManagerEditor.GetAssetPathsFromAssetBundleAndAssetName(bundle, scene);
            if (scenePaths.Length == 0)
            {
                // FirstOrDefault yields null when no bundle has this name. That case separates a
                // missing bundle from a missing scene inside an existing bundle.
                if (string.IsNullOrEmpty(AssetBundlesManagerEditor.GetAllAssetBundleNames().FirstOrDefault(name => name == bundle)))
                {
                    throw new Exception(string.Format("[AssetBundles] AssetBundle {0} does not exist.", bundle));
                }
                throw new Exception(string.Format("[AssetBundles] Scene {0} in AssetBundle {1} does not exist.", scene, bundle));
            }

            // Load level from path.
            var operation = EditorSceneManager.LoadSceneAsyncInPlayMode(scenePaths[0], new LoadSceneParameters(mode));

            operation = await operation;
            // The async operation is checked again after the await, and an unfinished load is
            // reported as a failure to the caller of the task.
            if (!operation.isDone)
            {
                operation = null;
                throw new Exception(string.Format("[AssetBundles] Failed to load scene {0} from AssetBundle {1}", scene, bundle));
            }
        }

        [MenuItem(_menuRoot + "Clear Cache", false, 61)]
        public static void ClearCache()
        {
            // This clears every cached bundle of the player cache, not only the default cache.
            Caching.ClearCache();
        }

        [MenuItem(_menuRoot + "Cache Info", false, 61)]
        public static void Info()
        {
            var mb = new System.Text.StringBuilder();
            mb.AppendFormat("Number of caches: {0}\n", Caching.cacheCount);
            mb.AppendFormat("Compression enabled: {0}\n", Caching.compressionEnabled);
            mb.AppendFormat("Default path: {0}\n", Caching.defaultCache.path);
            mb.AppendFormat("Expiration delay: {0}\n", Caching.defaultCache.expirationDelay);
            // Bytes are divided by 1,000,000, which gives decimal megabytes. For example, 2500000
            // bytes shows as "2.50MB".
            mb.AppendFormat("Default max space available: {0}MB\n", (Caching.defaultCache.maximumAvailableStorageSpace / 1000000f).ToString("0.00"));
            mb.AppendFormat("Default free space: {0}MB\n", (Caching.defaultCache.spaceFree / 1000000f).ToString("0.00"));
            mb.AppendFormat("Default occupied space: {0}MB\n", (Caching.defaultCache.spaceOccupied / 1000000f).ToString("0.00"));
            Debug.Log(mb.ToString());
        }

        [MenuItem(_menuRoot + "Reveal Default Cache", false, 61)]
        public static void RevealDefaultCache()
        {
            // When the __info file exists, revealing it opens the file browser inside the cache
            // folder. Otherwise the folder itself is revealed.
            string infoPath = Path.Combine(Caching.defaultCache.path, "__info");
            EditorUtility.RevealInFinder(File.Exists(infoPath) ? infoPath : Caching.defaultCache.path);
        }

        [MenuItem(_menuRoot + "Reveal Data Path", false, _menuPriority)]
        public static void RevealDataPath()
        {
            // Application.dataPath in the editor points at the project's Assets folder.
            EditorUtility.RevealInFinder(Application.dataPath);
        }

        [MenuItem(_menuRoot + "Reveal Persitent Data Path", false, 61)]
        public static void RevealPersistantDataPath()
        {
            // The persistent data path depends on the company and product names in Player
            // Settings, so it moves when they change.
            EditorUtility.RevealInFinder(Application.persistentDataPath);
        }

        [MenuItem(_menuRoot + "Reveal StreamingAssets Path", false, 61)]
        public static void RevealStreamingAssetsPath()
        {
            EditorUtility.RevealInFinder(Application.streamingAssetsPath);
        }
    }
}
