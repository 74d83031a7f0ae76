/*
 * Inspector for a plugin that drives the object's animation plugins. Without any
 * ColorMatrixAnimationPlugin it only offers a button that adds a hidden one. Otherwise it lowers
 * the target's Index below every animation plugin's Index, then draws one row for each animation
 * at position i, bound to the serialized fields AnimationIsActive{i} and AnimationPosition{i}.
 */
using System;
using System.Linq;

using UnityEngine;

using UnityEditor;


namespace EVLETEC.Wonderland
{
    /// <summary>
    /// Class that handles the editor of Unity UI timeline.
    /// </summary>
    [CustomEditor(typeof(ColorMatrixUnityAnimationPlugin))]
    public class ColorMatrixUnityAnimationPluginEditor : Editor
    {
        // Properties

        private ColorMatrixUnityAnimationPlugin Target
        {
            get
            {
                return target as ColorMatrixUnityAnimationPlugin;
            }
        }


        // Methods

        public override void OnInspectorGUI()
        {
            // Retrieve ColorMatrixAnimationPlugin list
            ColorMatrixAnimationPlugin[] animations = Target.GetComponents<ColorMatrixAnimationPlugin>();

            // Warning - ColorMatrixAnimationPlugin needed for animation.
            if (animations.Length < 1)
            {
                // Add button
                if (GUILayout.Button(" Add animation", "OL Plus"))
                {
                    Component component = Target.gameObject.AddComponent<ColorMatrixAnimationPlugin>();
                    // The added animation plugin is hidden from the hierarchy and inspector.
                    component.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
                }
            }
            else
            {
                serializedObject.UpdateIfRequiredOrScript();


                // Internal - Check order index
                if (Event.current.type != EventType.Layout)
                {
                foreach (ColorMatrixAnimationPlugin anim in animations)
                {
                        if (anim.Index <= Target.Index)
                        {
                            Target.Index = anim.Index-1;
                        }
                    }
                }

                // Animations
                for (int i = 0; i < animations.Length; i++)
                {
                    using (new GUILayout.HorizontalScope())
                    {
                        // Property names are built from the loop position: i = 0 reads
                        // AnimationIsActive0 and AnimationPosition0.
                        SerializedProperty isActive = serializedObject.FindProperty("AnimationIsActive" + i);
                        SerializedProperty position = serializedObject.FindProperty("AnimationPosition" + i);

                        isActive.boolValue = EditorGUILayout.ToggleLeft("Active animation " + i, isActive.boolValue);
                        GUILayout.FlexibleSpace();
                        position.floatValue = EditorGUILayout.FloatField(position.floatValue);
                    }
                }

                // Writes all row edits back to the plugin in one apply.
                serializedObject.ApplyModifiedProperties();
            }
        }
    }
}
