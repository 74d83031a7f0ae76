/*
 * Draws the inspector for ColorMatrixThemePlugin: two popups choose among the ColorMatrixElement
 * components on the same object and a slider sets Position from 0 to 1. Edits go through
 * serializedObject, and Target.Init() runs only when something changed.
 */
using System.Linq;
using UnityEditor;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [CustomEditor(typeof(ColorMatrixThemePlugin))]
    public class ColorMatrixThemePluginEditor : Editor
    {
        private ColorMatrixThemePlugin Target => target as ColorMatrixThemePlugin;

        public override void OnInspectorGUI()
        {
            var undefinedNameCounter = 0;
            // Labels follow Index order, and the popup's integer is a position in this sorted
            // list. Elements with an empty NameInInspector get EditorTitle plus a running number,
            // so two unnamed elements read title1 and title2.
            var themes = Target.GetComponents<ColorMatrixElement>().OrderBy(e => e.Index).Select(e => e.NameInInspector.Length > 0 ? e.NameInInspector : e.EditorTitle + ++undefinedNameCounter).ToList();
            if (themes.Count > 1)
            {
                EditorGUI.BeginChangeCheck();

                // Update pulls the current values before the popups read them.
                serializedObject.Update();
                using (new GUILayout.HorizontalScope())
                {
                    var theme1Prop = serializedObject.FindProperty("Theme1");
                    var theme2Prop = serializedObject.FindProperty("Theme2");

                    theme1Prop.intValue = EditorGUILayout.Popup(theme1Prop.intValue, themes.ToArray());

                    GUILayout.FlexibleSpace();

                    theme2Prop.intValue = EditorGUILayout.Popup(theme2Prop.intValue, themes.ToArray());
                }
                var positionProp = serializedObject.FindProperty("Position");
                positionProp.floatValue = EditorGUILayout.Slider(positionProp.floatValue, 0, 1);
                serializedObject.ApplyModifiedProperties();
                
                // Init runs after ApplyModifiedProperties, so it sees the new values.
                if(EditorGUI.EndChangeCheck())
                {
                    Target.Init();
                }
            }
            else
            {
                GUILayout.Label("Waiting for a minimum of 2 matrices...");
            }
        }
    }
}
