// Stand-in for Unity's AssetDatabase: assets are kept by their path in the project folder; CreateAsset also writes
// the asset's serialized fields as JSON at that path (references to other objects are not written) and
// LoadAssetAtPath reads such a file back when the asset is not loaded. Plain: SaveAssets, and Refresh (the reimport
// of changed files is the editor's; the files on disk are already what the code reads). The Assets/Create menu
// entries of [CreateAssetMenu] types create their asset here.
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

        public static void CreateAsset(Object asset, string path)
        {
            path = Path.GetFullPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonUtility.ToJson(asset, true));
            asset.name = Path.GetFileNameWithoutExtension(path);
            s_assets[path] = asset;
        }

        public static Object LoadAssetAtPath(string assetPath, Type type)
        {
            var path = Path.GetFullPath(assetPath);
            if (!s_assets.TryGetValue(path, out var asset) || !asset)
            {
                if (!File.Exists(path) || !typeof(ScriptableObject).IsAssignableFrom(type)) return null;
                asset = ScriptableObject.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(path), asset);
                asset.name = Path.GetFileNameWithoutExtension(path);
                s_assets[path] = asset;
            }
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        public static void SaveAssets() { }

        public static void Refresh() { }

        // Assets/Create/<menuName>: a new asset named after fileName, in the folder of the selected asset (else Assets), selected.
        internal static void CreateFromMenu(Type type, CreateAssetMenuAttribute menu)
        {
            var selected = s_assets.FirstOrDefault(p => Selection.activeObject && p.Value == Selection.activeObject).Key;
            var folder = selected != null ? Path.GetDirectoryName(selected) : Path.GetFullPath("Assets");
            var name = menu.fileName ?? "New " + type.Name;
            var path = Path.Combine(folder, name + ".asset");
            for (int i = 1; File.Exists(path); i++) path = Path.Combine(folder, name + " " + i + ".asset");
            var asset = ScriptableObject.CreateInstance(type);
            CreateAsset(asset, path);
            Selection.activeObject = asset;
        }
    }
}
