/*
 * When editor scripts load, this class subscribes to scene loads and walks every transform of each
 * loaded scene, calling EditorEnable on each ColorMatrix it finds. On the first editor tick after
 * asset updating has finished, it runs the same walk once for every scene already open. It also
 * writes the default shader replacement path into the configuration when none is stored.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

using UnityEditor;


namespace EVLETEC.Wonderland
{
    /// <summary>
    /// Implements tools to setup color matrices.
    /// </summary>
    [InitializeOnLoad]
    public static class ColorMatrixGlobalEvents
    {
        static ColorMatrixGlobalEvents()
        {
            // Removing before adding keeps the handler subscribed at most once.
            SceneManager.sceneLoaded -= SceneLoadedCallback;
            SceneManager.sceneLoaded += SceneLoadedCallback;
            EditorApplication.update += Init;

            if (!ConfigurationWindow.ValueExists("ColorMatrix", "ShaderReplacement"))
            {
                ConfigurationWindow.SetValue("ColorMatrix", "ShaderReplacement", "Wonderland/ColorMatrix/ShaderReplaceList");
            }
        }


        // Private methods

        private static void Init()
        {
            if (EditorApplication.isUpdating)
                return;

            EditorApplication.update -= Init;

            // Scenes that are already open are processed as if they had been loaded in Single
            // mode.
            for (int i = 0; i < SceneManager.sceneCount; ++i)
            {
                SceneLoadedCallback(SceneManager.GetSceneAt(i), LoadSceneMode.Single);
            }
        }

        // Recursive function called to update every ColorMatrix in a Scene.
        private static void RecursiveUpdateColorMatrix(Transform tr)
        {
            // Depth-first walk: a node's matrix is enabled before any of its children.
            ColorMatrix cm = tr.GetComponent<ColorMatrix>();
            if (cm != null)
            {
                cm.EditorEnable();
            }

            for (int i = 0; i < tr.childCount; ++i)
            {
                RecursiveUpdateColorMatrix(tr.GetChild(i));
            }
        }


        // SceneManager callback

        private static void SceneLoadedCallback(Scene scene, LoadSceneMode mode)
        {
            // Scenes that are not loaded are skipped, because their root objects are not
            // available.
            if (scene.isLoaded)
            {
                GameObject[] gameObjects = scene.GetRootGameObjects();

                for (int i = 0; i < gameObjects.Length; ++i)
                {
                    RecursiveUpdateColorMatrix(gameObjects[i].transform);
                }
            }
        }
    }
}
