/*
 * Inspector for one color matrix element that switches it between a global matrix and a local one.
 * In local mode the element holds its own ScriptableColorMatrix, cloned from the current data or
 * newly created, and edits it through a cached nested editor whose value-update callback saves the
 * local data and marks the element dirty. Switching back to global destroys the local data, calls
 * EditorRemoveLocal and stops drawing for that frame. In global mode the serialized fields are
 * drawn, except the script and IsLocal.
 */
using UnityEngine;
using UnityEditor;

namespace EVLETEC.Wonderland
{
    /// <summary>
    /// Class that implement user interface for Color Matrix element.
    /// </summary>
    [CustomEditor(typeof(ColorMatrixElement))]
    public class ColorMatrixElementEditor : Editor
    {
        // Editor

        private Editor _editor = null;


        // Properties

        private ColorMatrixElement Target
        {
            get
            {
                return target as ColorMatrixElement;
            }
        }


        // Editor

        private void Awake()
        {
            // Save local attribute exist but there is no data... :/
            if (Target.IsLocal && Target.MatrixData == null)
            {
                // Re-runs the element's Awake when it is flagged local but holds no matrix data.
                Target.Awake();
            }
        }

        public override void OnInspectorGUI()
        {
            // Matrix - Check if the local state changed
            bool oldLocalState = Target.IsLocal;
            Target.IsLocal = EditorGUILayout.Toggle("Local Instance", Target.IsLocal);
            if (oldLocalState != Target.IsLocal)
            {
                // Any change of the local flag discards the nested editor, because it is bound to
                // the previous data object.
                DestroyImmediate(_editor);
                _editor = null;

                // Switch between local or global state
                if (Target.IsLocal)
                {
                    // Going local copies the current data when there is any; otherwise it starts
                    // from a new empty matrix.
                    Target.MatrixData = Target.MatrixData != null ? Target.MatrixData.Clone() : ScriptableObject.CreateInstance<ScriptableColorMatrix>();
                }
                else
                {
                    DestroyImmediate(Target.MatrixData);
                    Target.MatrixData = null;
                    Target.EditorRemoveLocal();
                    Repaint();
                    // Returns right after repainting, so nothing else is drawn on this frame.
                    return;
                }
            }

            // Show global matrix properties
            if (Target.IsLocal == false)
            {
                serializedObject.Update();
                DrawPropertiesExcluding(serializedObject, new string[] { "m_Script", "IsLocal" });
                serializedObject.ApplyModifiedProperties();
            }
            else if (Target.MatrixData != null)
            {
                if (_editor == null)
                {
                    // The nested editor is created only while null, so the save callback is
                    // subscribed once per editor instance.
                    Editor.CreateCachedEditor(Target.MatrixData, null, ref _editor);
                    (_editor as ScriptableColorMatrixEditor).IsLocalEdit = true;
                    (_editor as ScriptableColorMatrixEditor).OnValueUpdate += () => {
                        Target.EditorSaveLocal();
                        Target.EditorSetDirty();
                    };
                }

                    _editor.OnInspectorGUI();
            }
        }
    }
}
