/*
 * At editor load, hands GizmosUtility's gizmo, icon and preview functions to GameObjectExtensions
 * through its injection delegates, so code there can reach editor-only APIs. Also adds extensions
 * that detect a scene without a path and mark objects dirty accordingly.
 */
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EVLETEC.Wonderland
{
	public static class GameObjectExtensionsEditor
	{
		/// <summary>
		/// Runs again after every domain reload, so the delegates are reassigned each time.
		/// </summary>
		[InitializeOnLoadMethod]
		private static void GameObjectExtensions_injector()
		{
            GameObjectExtensions.SetGizmosVisibility_injection  = GizmosUtility.SetGizmosVisibility;
            GameObjectExtensions.GetGizmosVisibility_injection  = GizmosUtility.GetGizmosVisibility;
            GameObjectExtensions.SetIconVisibility_injection    = GizmosUtility.SetIconVisibility;
            GameObjectExtensions.GetIconVisibility_injection    = GizmosUtility.GetIconVisibility;
            GameObjectExtensions.SetEditorIconTexture_injection = GizmosUtility.SetIcon;
            // The same method name fills both icon setters; the delegate type picks the matching
            // overload.
            GameObjectExtensions.SetEditorIconPath_injection    = GizmosUtility.SetIcon;
            GameObjectExtensions.GetEditorIcon_injection        = GizmosUtility.GetIcon;
            GameObjectExtensions.GetEditorPreview_injection     = GizmosUtility.GetPreview;
            GameObjectExtensions.RemoveEditorIcon_injection     = GizmosUtility.RemoveIcon;
        }

        public static bool IsPrefabMode(this GameObject go)
        {
            Scene s = go.scene;
            // A null or empty scene path counts as prefab mode; an unsaved new scene also has an
            // empty path, so it counts too.
            return s.path == null || s.path.Length == 0;
        }

        public static bool IsPrefabMode(this Component comp)
        {
            return comp.gameObject.IsPrefabMode();
        }

        public static void EditorSetDirty(this Component comp)
        {
            // In that mode the whole scene is marked dirty; otherwise only the component is.
            if (comp.IsPrefabMode())
            {
                EditorSceneManager.MarkSceneDirty(comp.gameObject.scene);
            }
            else
            {
                EditorUtility.SetDirty(comp);
            }
        }
    }
}
