#if UNITY_EDITOR
using System.IO;
using UnityEngine;
using UnityEditor;
using System.Collections.Generic;

namespace EVLETEC.Wonderland
{
    [CustomPropertyDrawer(typeof(AssetField), true)]
    public class AssetFieldEditor : PropertyDrawer
    {
        UnityEngine.Object _cache = null;

        protected virtual string GetAssetPath(Rect position, UnityEngine.Object oldAsset)
        {
            return AssetDatabase.GetAssetPath(EditorGUI.ObjectField(position, oldAsset, typeof(UnityEngine.Object), false));
        }

        public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
            SerializedProperty pathField = property.FindPropertyRelative("Path");
            if (_cache == null || AssetDatabase.GetAssetPath(_cache) != pathField.stringValue)
            {
                _cache = AssetDatabase.LoadAssetAtPath<UnityEngine.Object>(pathField.stringValue);
            }

            // Using BeginProperty / EndProperty on the parent property means that
            // prefab override logic works on the entire property.
            EditorGUI.BeginProperty(position, label, property);

            EditorGUI.BeginChangeCheck();
            label.text = Path.GetFileName(label.text);
            position = EditorGUI.PrefixLabel(position, GUIUtility.GetControlID(FocusType.Passive), label);

            if (WithBundle)
                position.height -= 15;

            pathField.stringValue = GetAssetPath(position, _cache);

            if (WithBundle)
                position.y += GetPropertyHeight(property, label) - 18;
            AssetBundleField(property, pathField, position, EditorGUI.EndChangeCheck());

            EditorGUI.EndProperty();

        }

        private const double _updateDelay = 2;
        private static double _lastCacheUpdate = 0;
        private static bool _assetBundleBrowserExists = ReflectionHelpers.NamespaceExists("AssetBundleBrowser");
        private static Dictionary<string, BundledAsset> _assetsCache;

        public override float GetPropertyHeight(SerializedProperty property, GUIContent label)
        {
            if (WithBundle)
            {
                return 32;
            }

            return 17;
        }

        private void AssetBundleField(SerializedProperty property, SerializedProperty pathField, Rect position, bool changed)
        {
            if (WithBundle)
            {
                if (_assetsCache == null)
                {
                    changed = true;
                    _assetsCache = new Dictionary<string, BundledAsset>();
                    _lastCacheUpdate = EditorApplication.timeSinceStartup;

                    foreach (string assetBundle in AssetDatabase.GetAllAssetBundleNames())
                    {
                        foreach (string assetPath in AssetDatabase.GetAssetPathsFromAssetBundle(assetBundle))
                        {
                            _assetsCache[assetPath] = new BundledAsset(assetBundle, Path.GetFileNameWithoutExtension(assetPath));
                        }
                    }
                }

                Rect newPosition = new Rect(position.x, position.y, position.width, position.height);

                if (changed && pathField != null && !string.IsNullOrEmpty(pathField.stringValue))
                {
                    _cache = null;

                    BundledAsset target = new BundledAsset();

                    if (_assetsCache.ContainsKey(pathField.stringValue))
                    {
                        target = _assetsCache[pathField.stringValue];
                    }
                    else if (_lastCacheUpdate + _updateDelay < EditorApplication.timeSinceStartup)
                    {
                        _assetsCache = null;
                        AssetBundleField(property, pathField, position, true);

                        return;
                    }

                    if (target.Bundle != null && !string.IsNullOrEmpty(target.Bundle))
                    {
                        property.FindPropertyRelative("Bundle").stringValue = target.Bundle;
                        property.FindPropertyRelative("Asset").stringValue = target.Asset;
                    }
                    else
                    {
                        property.FindPropertyRelative("Bundle").stringValue = "";
                        property.FindPropertyRelative("Asset").stringValue = "";
                    }
                }

                if (!string.IsNullOrEmpty(property.FindPropertyRelative("Bundle").stringValue) && !string.IsNullOrEmpty(property.FindPropertyRelative("Asset").stringValue))
                {
                    GUI.color = new Color(0.5f, 0.5f, 1);
                    EditorGUI.LabelField(newPosition, property.FindPropertyRelative("Bundle").stringValue + "/" + property.FindPropertyRelative("Asset").stringValue, EditorStyles.whiteMiniLabel);
                    GUI.color = Color.white;
                }
                else
                {
                    GUI.color = new Color(1, 0.5f, 0.5f);
                    EditorGUI.LabelField(newPosition, "AssetBundle not found", EditorStyles.whiteMiniLabel);
                    GUI.color = Color.white;
                }
            }
            else
            {
                if (_lastCacheUpdate + _updateDelay < EditorApplication.timeSinceStartup)
                {
                    _assetBundleBrowserExists = ReflectionHelpers.NamespaceExists("AssetBundleBrowser");

                    if (_assetBundleBrowserExists)
                    {
                        _lastCacheUpdate = 0;
                    }
                    else
                    {
                        _lastCacheUpdate = EditorApplication.timeSinceStartup;
                    }
                }
            }
        }

        protected bool WithBundle => _assetBundleBrowserExists;
    }
}

#endif
