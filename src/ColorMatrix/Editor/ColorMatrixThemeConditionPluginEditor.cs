/*
 * Inspector for a theme-condition plugin: it picks one of this object's color matrix elements and
 * ticks which of the parent matrix's elements enable it. The picker lists local elements sorted by
 * Index. Theme rows appear only when the inherited ColorMatrix has a theme plugin, with rows
 * tinted from that plugin's info tuple. The ticked row indices are rewritten into the serialized
 * _activeConditions array, and Init runs whenever any control changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using UnityEditor;


namespace EVLETEC.Wonderland
{
    /// <summary>
    /// Class that handles the editor of color matrix theme condition.
    /// </summary>
    [CustomEditor(typeof(ColorMatrixThemeConditionPlugin))]
    public class ColorMatrixThemeConditionPluginEditor : Editor
    {
        private ColorMatrixThemeConditionPlugin Target
        {
            get
            {
                return target as ColorMatrixThemeConditionPlugin;
            }
        }
        


        public override void OnInspectorGUI()
        {
            // Retrieve color matrix list
            int undefinedNameCounter = 0;
            // Unnamed elements show their editor title plus a running count that starts at 1: two
            // unnamed elements become Title1 and Title2.
            List<string> lstMatrix = Target.GetComponents<ColorMatrixElement>().OrderBy((e) => e.Index).Select((e) => e.NameInInspector.Length > 0 ? e.NameInInspector : e.EditorTitle + ++undefinedNameCounter).ToList();

            // At least one matrix
            if (lstMatrix.Count > 0)
            {
                EditorGUI.BeginChangeCheck();
                serializedObject.Update();


                // Selected matrix
                using (new GUILayout.HorizontalScope())
                {
                    SerializedProperty selectedMatrix = serializedObject.FindProperty("_selectedMatrix");

                    GUILayout.Label("Matrix");
                    GUILayout.FlexibleSpace();
                    // The stored value is a position in the Index-sorted element list, not an
                    // element's Index.
                    selectedMatrix.intValue = EditorGUILayout.Popup(selectedMatrix.intValue, lstMatrix.ToArray());
                }


                // Themes
                GUILayout.Label("Enable for themes :");

                ColorMatrix parent = Target.FindInheritColorMatrix();
                // Theme rows are drawn only when an inherited parent matrix exists and carries a
                // theme plugin.
                if (parent != null && parent.GetComponent<ColorMatrixThemePlugin>() != null)
                {
                    var themeInfo = parent.GetComponent<ColorMatrixThemePlugin>().getInfos();
                    List<ColorMatrixElement> lstColorMatrix = parent.GetComponents<ColorMatrixElement>().OrderBy((e) => e.Index).ToList();

                    // Defined themes
                    SerializedProperty activeConditions = serializedObject.FindProperty("_activeConditions");
                    List<int> checkedConditions = new List<int>();
                    for (int i = 0; i < activeConditions.arraySize; ++i)
                    {
                        // Copies the stored condition indices so each row's checked state can be
                        // looked up.
                        checkedConditions.Add(activeConditions.GetArrayElementAtIndex(i).intValue);
                    }

                    // Show matrix
                    List<int> newCheckedConditions = new List<int>();
                    for (int i = 0; i < lstColorMatrix.Count; i++)
                    {
                        // Rows at Item1 and Item3 are tinted with blue equal to one minus Item2 or
                        // Item4: 0 gives cyan and 1 gives pure green. When both point at the same
                        // row, the second tint wins.
                        if (themeInfo.Item1 == i)
                        {
                            GUI.color = new Color(0, 1, (1 - themeInfo.Item2));
                        }

                        if (themeInfo.Item3 == i)
                        {
                            GUI.color = new Color(0, 1, (1 - themeInfo.Item4));
                        }

                        // The white label style lets the row's GUI.color tint show on its text.
                        if (EditorGUILayout.ToggleLeft(lstColorMatrix[i].NameInInspector, checkedConditions.Contains(i), EditorStyles.whiteLabel))
                        {
                            newCheckedConditions.Add(i);
                        }

                        // The color is reset so the tint does not spill into the next row.
                        GUI.color = Color.white;
                    }

                    // Update themes - Apply
                    activeConditions.ClearArray();
                    // The array is rebuilt from scratch on each draw in row order, so the stored
                    // indices end up ascending.
                    for (int i = 0; i < newCheckedConditions.Count; i++)
                    {
                        activeConditions.InsertArrayElementAtIndex(i);
                        activeConditions.GetArrayElementAtIndex(i).intValue = newCheckedConditions[i];
                    }
                }

                // Apply
                serializedObject.ApplyModifiedProperties();
                // Init runs only when a popup or checkbox actually changed this frame.
                if (EditorGUI.EndChangeCheck())
                {
                    Target.Init();
                }
            }
            else
            {
                // With no element to choose, nothing is editable until one is added.
                GUILayout.Label("Waiting for a minimum of 1 matrix...");
            }
        }
    }
}
