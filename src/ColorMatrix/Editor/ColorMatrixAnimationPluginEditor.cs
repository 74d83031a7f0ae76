/*
 * Draws the inspector for an animation plugin as an ordered, drag-reorderable list of color-matrix
 * keys, each with a preview swatch, a clamped time field and a remove toggle, followed by an add
 * button. Two lists run parallel to the key array by index: per-key expansion flags and lazily
 * created nested editors. They are padded to the key count on each draw, reordered with the same
 * indices on drop, and trimmed at the same index on removal. When a key is expanded its nested
 * editor is drawn, and a change in that editor's last-update time copies the runtime data back
 * into the key and marks the target dirty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using UnityEditor;


namespace EVLETEC.Wonderland
{
    /// <summary>
    /// Class that handles the editor of color matrix animation.
    /// </summary>
    [CustomEditor(typeof(ColorMatrixAnimationPlugin))]
    public class ColorMatrixAnimationPluginEditor : Editor
    {
        // Fields

        private Texture2D _preview;


        // Properties

        public ColorMatrixAnimationPlugin Target
        {
            get
            {
                // The cast yields null when the inspected object is not a
                // ColorMatrixAnimationPlugin.
                return target as ColorMatrixAnimationPlugin;
            }
        }

        /// <summary>
        /// One flag per key, matched by position; true shows that key's nested matrix editor under
        /// its row.
        /// </summary>
        private List<bool> _expanded = new List<bool>();
        /// <summary>
        /// Entries start as null placeholders and are filled on the first draw of each key; they
        /// are destroyed with this editor or when their key is removed.
        /// </summary>
        private List<Editor> _editors = new List<Editor>();


        // Editor

        private void Awake()
        {
            // The slider-range texture is drawn through each key's preview material to give its
            // color swatch.
            _preview = TextureUtility.GetEmbeddedIcon("ColorMatrix_sliderRanges");
        }

        private void OnDestroy()
        {
            // The nested editors are Unity objects created by CreateCachedEditor, so they are
            // destroyed explicitly here.
            foreach (var editor in _editors)
                DestroyImmediate(editor);
        }

        public override void OnInspectorGUI()
        {
            // The change check spans only the two header controls, so only IsActive and Position
            // edits mark the target dirty here.
            EditorGUI.BeginChangeCheck();
            Target.IsActive = EditorGUILayout.ToggleLeft("Is Active", Target.IsActive);

            // Position is a normalized time from 0 to 1 along the key list.
            Target.Position = EditorGUILayout.Slider("Actual Time", Target.Position, 0f, 1f);
            if (EditorGUI.EndChangeCheck())
            {
                Target.EditorSetDirty();
            }

            EditorGUILayout.Space();

            // The parallel lists are only grown, never shrunk, so indexing them by key position
            // stays valid after keys are added.
            while (_expanded.Count < Target.AnimationKeyList.Length)
            {
                _expanded.Add(false);
            }

            while (_editors.Count < Target.AnimationKeyList.Length)
            {
                _editors.Add(null);
            }

            // Running key position, shared by the key loop and both parallel lists.
            int imat = 0;
            // Removal is deferred until after the loop so the key array is not changed while it is
            // being enumerated.
            int rm = -1; //<! Remove index.
            using (new GUILayout.HorizontalScope())
            {
                using (new GUILayout.VerticalScope())
                {
                    // Rect
                    using (ReorderableRectsScope rr_scope = new ReorderableRectsScope(Style.Colors.Gold, ReorderableRectsScope.EStyle.Thin))
                    {
                        // Setup drag'n'drop callback
                        rr_scope.OnDrop = (from, to) =>
                        {
                            // All three lists are reordered with the same from/to pair, so each
                            // flag and nested editor stays with its key.
                            Target.AnimationKeyList = ReorderableRectsScope.ReorderList<ColorMatrixAnimationPlugin.AnimationKey>(Target.AnimationKeyList.ToList(), from, to).ToArray();
                            _expanded = ReorderableRectsScope.ReorderList<bool>(_expanded, from, to);
                            _editors = ReorderableRectsScope.ReorderList<Editor>(_editors, from, to);
                        };


                        foreach (var key in Target.AnimationKeyList)
                        {
                            if (imat > 0)
                                EditorGUILayout.Space();

                            // Data may be missing on a key
                            if (key.Data == null)
                            {
                                // A key without data gets an empty ColorMatrixData instead of
                                // being skipped.
                                key.Data = new ScriptableColorMatrix.ColorMatrixData();
                            }

                            // Editor
                            if (_editors[imat] == null)
                            {
                                Editor tmp = null;
                                // Passing a null reference makes CreateCachedEditor build a fresh
                                // editor for the key's runtime data.
                                Editor.CreateCachedEditor(key.RuntimeData, null, ref tmp);
                                _editors[imat] = tmp;

                                // Init preview
                                ScriptableColorMatrixEditor scm = _editors[imat] as ScriptableColorMatrixEditor;
                                if (scm != null)
                                {
                                    // The preview material is prepared once, when the nested
                                    // editor is created, so the swatch can be drawn on the same
                                    // frame.
                                    scm.UpdatePreviewMaterial();
                                }
                            }

                            // Matrix
                            using (new SimpleScope())
                            {
                                using (new GUILayout.HorizontalScope())
                                {
                                    Rect region = EditorGUILayout.GetControlRect(GUILayout.Height(20), GUILayout.Width(150));
                                    // The preview is inset 4 pixels on every side: a 150 by 20
                                    // button gives a 142 by 12 swatch.
                                    Rect regionPreview = new Rect(region.x + 4, region.y + 4, region.width - 8, region.height - 8);

                                    // A button with an empty label covers the whole swatch area,
                                    // so clicking the swatch toggles the key's expansion.
                                    if (GUI.Button(region, ""))
                                    {
                                        _expanded[imat] = !_expanded[imat];
                                    }

                                    EditorGUI.DrawPreviewTexture(regionPreview, _preview, (_editors[imat] as ScriptableColorMatrixEditor).PreviewMaterial, ScaleMode.StretchToFill);

                                    GUIStyle gs = new GUIStyle("MiniTextField");
                                    gs.margin = new RectOffset(0, 0, 6, 0);
                                    gs.fixedHeight = 15;

                                    // Typed times are clamped into range: 1.3 becomes 1 and -0.2
                                    // becomes 0.
                                    key.Time = Mathf.Clamp(EditorGUILayout.FloatField(key.Time, gs, GUILayout.Width(60)), 0, 1);
                                    GUILayout.FlexibleSpace();

                                    // The toggle is always drawn unchecked, so it acts as a
                                    // momentary button and returns true only on the frame it is
                                    // clicked.
                                    if (EditorGUILayout.Toggle(false, "OL Minus", GUILayout.Width(15)))
                                    {
                                        rm = imat;
                                    }
                                }
                            }

                            if (_expanded[imat])
                            {
                                // Comparing the update time before and after drawing detects
                                // whether the nested editor changed the matrix.
                                double prev = (_editors[imat] as ScriptableColorMatrixEditor).LastUpdateTime;

                                _editors[imat].OnInspectorGUI();

                                if ((_editors[imat] as ScriptableColorMatrixEditor).LastUpdateTime != prev)
                                {
                                    // The edited runtime data is copied back into the stored key
                                    // data so the change is serialized with the plugin.
                                    key.Data = key.RuntimeData.Data;
                                    Target.EditorSetDirty();
                                }
                            }

                            // Items are pushed in array order, so the from/to indices passed to
                            // OnDrop match positions in the key array.
                            rr_scope.PushItem();
                            ++imat;
                        }
                    }
                }

                // Leaves a 14-pixel right margin beside the key list.
                GUILayout.Space(14);
            }

            // Matrix - Remove
            if (rm >= 0)
            {
                // The key, its flag and its nested editor are removed at the same index, and the
                // editor is destroyed first so it is not leaked.
                List<ColorMatrixAnimationPlugin.AnimationKey> keys = Target.AnimationKeyList.ToList();
                keys.RemoveAt(rm);
                _expanded.RemoveAt(rm);
                DestroyImmediate(_editors[rm]);
                _editors.RemoveAt(rm);
                Target.AnimationKeyList = keys.ToArray();
                Target.EditorSetDirty();
            }
            // Matrix - Add
            else
            {
                // The add button is shown only on frames where no key was removed.
                using (new GUILayout.HorizontalScope())
                {
                    GUILayout.FlexibleSpace();

                    if (GUILayout.Button(" Add Matrix", "OL Plus"))
                    {
                        List<ColorMatrixAnimationPlugin.AnimationKey> keys = Target.AnimationKeyList.ToList();
                        // The new key is placed halfway between the last key's time and 1: with
                        // the last key at 0.5 it lands at 0.75, and an empty list starts at 0.
                        keys.Add(new ColorMatrixAnimationPlugin.AnimationKey()
                        {
                            Time = keys.Count == 0 ? 0 : keys.Last().Time + (1f - keys.Last().Time) * 0.5f,
                            Data = new ScriptableColorMatrix.ColorMatrixData()
                        });

                        Target.AnimationKeyList = keys.ToArray();
                        Target.EditorSetDirty();
                    }
                }
            }
        }
    }
}
