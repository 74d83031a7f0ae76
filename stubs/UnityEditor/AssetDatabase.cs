// Stand-in for Unity's AssetDatabase: the files under Assets are the project's assets. LoadAssetAtPath gives one object
// a path, of the file's main type (from its extension), named after the file; the asset bundle labels are read from
// the assets' .meta files as Unity writes them ("assetBundleName: env"). Plain: Refresh (the reimport of changed
// files is the editor's; the files on disk are already what the code reads). CreateAsset writes a ScriptableObject's
// serialized fields as JSON in its .asset file (references to other objects are not written), which LoadAssetAtPath
// reads back; SaveAssets is plain. The Assets/Create entries of [CreateAssetMenu] types create their asset here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public static class AssetDatabase
    {
        static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>
        {
            { ".prefab", typeof(GameObject) }, { ".mat", typeof(Material) }, { ".png", typeof(Texture2D) }, { ".jpg", typeof(Texture2D) },
            { ".wav", typeof(AudioClip) }, { ".ogg", typeof(AudioClip) }, { ".mp3", typeof(AudioClip) }, { ".unity", typeof(SceneAsset) },
        };

        public static void Refresh() { }

        public static void SaveAssets() { }

        public static void CreateAsset(Object asset, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, JsonUtility.ToJson(asset, true));
            asset.name = Path.GetFileNameWithoutExtension(path);
            s_assets[path] = asset;
        }

        // Assets/Create/<menuName>: a new asset named after fileName, in the folder of the selected asset (else Assets), selected.
        internal static void CreateFromMenu(Type type, CreateAssetMenuAttribute menu)
        {
            var selected = GetAssetPath(Selection.activeObject);
            var folder = selected != "" ? Path.GetDirectoryName(selected).Replace('\\', '/') : "Assets";
            var name = folder + "/" + (menu.fileName ?? "New " + type.Name);
            var path = name + ".asset";
            for (int i = 1; File.Exists(path); i++) path = name + " " + i + ".asset";
            var asset = ScriptableObject.CreateInstance(type);
            CreateAsset(asset, path);
            Selection.activeObject = asset;
        }

        public static string GetAssetPath(Object assetObject) => assetObject ? s_assets.FirstOrDefault(p => p.Value == assetObject).Key ?? "" : "";

        public static T LoadAssetAtPath<T>(string assetPath) where T : Object => LoadAssetAtPath(assetPath, typeof(T)) as T;

        public static Object LoadAssetAtPath(string assetPath, Type type)
        {
            var main = GetMainAssetTypeAtPath(assetPath);
            if (main == null) return null;
            if (!s_assets.TryGetValue(assetPath, out var asset) || !asset)
            {
                if (Path.GetExtension(assetPath) == ".asset" && typeof(ScriptableObject).IsAssignableFrom(type))
                {
                    asset = ScriptableObject.CreateInstance(type);
                    JsonUtility.FromJsonOverwrite(File.ReadAllText(assetPath), asset);
                    asset.name = Path.GetFileNameWithoutExtension(assetPath);
                }
                else asset = AssetBundle.NewAsset(main, Path.GetFileNameWithoutExtension(assetPath));
                s_assets[assetPath] = asset;
            }
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        public static Type GetMainAssetTypeAtPath(string assetPath) =>
            !File.Exists(assetPath) ? null : s_types.TryGetValue(Path.GetExtension(assetPath).ToLowerInvariant(), out var t) ? t : typeof(DefaultAsset);

        // Each labelled asset's path and bundle name.
        static IEnumerable<KeyValuePair<string, string>> Labels() => !Directory.Exists("Assets") ? new KeyValuePair<string, string>[0] :
            Directory.GetFiles("Assets", "*.meta", SearchOption.AllDirectories).OrderBy(m => m)
                .Select(m => new KeyValuePair<string, string>(m.Substring(0, m.Length - 5).Replace('\\', '/'),
                    File.ReadLines(m).Select(l => l.Trim()).Where(l => l.StartsWith("assetBundleName:")).Select(l => l.Substring(16).Trim()).FirstOrDefault() ?? ""))
                .Where(p => p.Value != "" && File.Exists(p.Key));

        public static string[] GetAllAssetBundleNames() => Labels().Select(p => p.Value).Distinct().OrderBy(n => n).ToArray();

        public static string[] GetAssetPathsFromAssetBundle(string assetBundleName) => Labels().Where(p => p.Value == assetBundleName).Select(p => p.Key).ToArray();

        public static string[] GetAssetPathsFromAssetBundleAndAssetName(string assetBundleName, string assetName) =>
            GetAssetPathsFromAssetBundle(assetBundleName).Where(p => string.Equals(Path.GetFileNameWithoutExtension(p), assetName, StringComparison.OrdinalIgnoreCase)).ToArray();
    }

    public class SceneAsset : Object { }

    public class DefaultAsset : Object { }
}
