using System.IO;
using System.Reflection;
using UnityEditor;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    /// <summary>
    /// Helpers for assets related operations
    /// </summary>
    public static class AssetsUtility
    {
        /// <summary>
        /// These are markers in Unity's YAML scene files. Class ID 1 is GameObject, and the number
        /// after '&amp;' is its local file ID.
        /// </summary>
        const string _lineID = "--- !u!";
        const string _lineGOID = "--- !u!1 &";
        const string _lineComponents = "m_Component:";
        const string _lineComponent = "fileID: ";

        /// <summary>
        /// Gets the Local ID in file of the given GameObject
        /// </summary>
        /// <param name="go">GameObject instance</param>
        /// <returns>Local ID in file</returns>
        public static int GetLocalIdInFile(GameObject go)
        {
            return GetLocalIdInFile(new SerializedObject(go));
        }

        /// <summary>
        /// Gets the Local ID in file of the given Component
        /// </summary>
        /// <param name="component">Component instance</param>
        /// <returns>Local ID in file</returns>
        public static int GetLocalIdInFile(Component component)
        {
            return GetLocalIdInFile(new SerializedObject(component));
        }

        /// <summary>
        /// Gets the Local ID of a SerializedObject in file.
        /// This way you can quickly know which serialized object matches to which serialized data in the file
        /// Simmilar to InstanceId, but instances don't get saved
        /// </summary>
        /// <param name="serializedObject">SerializedObject instance.</param>
        /// <returns>The local ID in file of the SerializedObject</returns>
        public static int GetLocalIdInFile(SerializedObject serializedObject)
        {
            // inspectorMode is non-public and is set through reflection. Debug mode is what
            // exposes m_LocalIdentfierInFile to FindProperty.
            PropertyInfo debugModeProperty = typeof(SerializedObject).GetProperty("inspectorMode", BindingFlags.NonPublic | BindingFlags.Instance);
            debugModeProperty.SetValue(serializedObject, InspectorMode.Debug, null); //Force InspectorMode to Debug, so we can see the m_LocalIdentfierInFile property
            SerializedProperty localIdProperty = serializedObject.FindProperty("m_LocalIdentfierInFile");
            if (localIdProperty != null)
            {
                return localIdProperty.intValue;
            }
            else
            {
                // 0 means no local ID was found, and the file-reading overload below uses the same
                // convention.
                return 0;
            }
        }

        /// <summary>
        /// Removes the component from a GameObject by ID.
        /// </summary>
        /// <param name="parent">Parent GameObject</param>
        /// <param name="componentId">Component identifier from the Editor (index of the components list).</param>
        public static void RemoveComponentById(GameObject parent, int componentId)
        {
            // Get components from the GameObject
            SerializedObject objSerialized = new SerializedObject(parent);
            // componentId indexes the m_Component array. RemoveAllMissings passes the index from
            // GetComponents.
            SerializedProperty components = objSerialized.FindProperty("m_Component");

            // Remove component in the given index
            components.DeleteArrayElementAtIndex(componentId);
            // This removal bypasses Undo, so the scene is marked dirty to get it saved.
            objSerialized.ApplyModifiedPropertiesWithoutUndo();

            Debug.Log("Missing component " + parent.name + "[" + componentId + "] removed");
            UnityEditor.SceneManagement.EditorSceneManager.MarkSceneDirty(parent.scene);
        }

        /// <summary>
        /// Removes all missing components from target component GameObject.
        /// </summary>
        /// <param name="target">Target.</param>
        public static void RemoveAllMissings(Component target)
        {
            //check if it's really an asset
            if (!target.gameObject.scene.IsValid()) return; //valid is the same as !AssetDatabase.Contains(go) but much less expensive

            Component[] coms = target.GetComponents<Component>();
            for (int i = 0; i < coms.Length; i++)
            {
                if (coms[i] != null)
                {
                    continue;
                }

                // Removing a component shifts the later indices, so the search restarts from
                // scratch and the stale loop is left. One component is removed per recursion
                // level.
                RemoveComponentById(target.gameObject, i);
                RemoveAllMissings(target);
                break;
            }
        }

        /// <summary>
        /// The Transform is passed as the Component whose GameObject gets cleaned.
        /// </summary>
        public static void RemoveAllMissings(GameObject target)
        {
            RemoveAllMissings(target.transform);
        }

        public static void RemoveAllMissingsRecursive(Transform target)
        {
            RemoveAllMissings(target);

            for (int i = 0; i < target.childCount; i++)
            {
                RemoveAllMissingsRecursive(target.GetChild(i));
            }
        }

        public static void RemoveAllMissingsRecursive(GameObject target)
        {
            RemoveAllMissingsRecursive(target.transform);
        }

        /// <summary>
        /// Gets the Local ID of a Component based on its index, from the .unity file.
        /// Inefficient because it opens and loads the whole file.
        /// </summary>
        /// <param name="parent">Parent.</param>
        /// <param name="index">Index.</param>
        public static int GetLocalIdInFile(GameObject parent, int index)
        {
            // Only scene objects are handled. Anything else returns 0.
            if (parent.scene.IsValid())
            {
                int parentlocalid = GetLocalIdInFile(parent);
                //Get file contents
                string[] file = File.ReadAllLines(Path.Combine(Application.dataPath, parent.scene.path.Substring(7)));

                if (file.Length != 0)
                {
                    int currentGoId = 0;

                    //Look for GO
                    for (int i = 0; i < file.Length; i++)
                    {
                        if (file[i].StartsWith(_lineGOID))
                        {
                            try
                            {
                                // A matching GameObject header starts the scan of its body for the
                                // component list.
                                if (int.TryParse(file[i].Substring(_lineGOID.Length).Trim(), out currentGoId) && currentGoId == parentlocalid)
                                {
                                    i++;
                                    //look for components
                                    while (i < file.Length)
                                    {
                                        if (file[i].Trim() == _lineComponents)
                                        {
                                            // Component entries follow the m_Component line one
                                            // per line, so index 0 is the line directly after it.
                                            i += (index + 1);

                                            // For example, "- component: {fileID: 114}" yields 114
                                            // once the braces and brackets are trimmed.
                                            return int.Parse(file[i].Substring(file[i].IndexOf(_lineComponent) + _lineComponent.Length).Trim(' ', '}', ']'));

                                        }

                                        i++;
                                    }

                                    // When a GameObject matches but has no component list, the
                                    // search stops and 0 is returned.
                                    break;
                                }
                            }
                            catch
                            {
                                // Any parse or index failure is reported as 0, the same as not
                                // found.
                                return 0;
                            }

                        }
                    }
                }
            }
            return 0;
        }
    }
}
