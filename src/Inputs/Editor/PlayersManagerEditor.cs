/*
 * Draws a custom inspector for PlayersManager<ActionType>: a banner image across the top, the
 * default fields, then read-only lists of the manager's controller names and links, each showing
 * '----' when empty. ActionType is limited to structs implementing IComparable and IFormattable,
 * which enum types satisfy.
 */
using UnityEditor;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    public class PlayersManagerEditor<ActionType> : Editor where ActionType : struct, System.IComparable, System.IFormattable
    {
        PlayersManager<ActionType> Target => target as PlayersManager<ActionType>;
        public override void OnInspectorGUI()
        {
            // Reserves a thin 6-pixel strip whose y position anchors the banner.
            Rect rect = GUILayoutUtility.GetRect(256f, 6f);

            // Banner height keeps a 256:74 ratio to the screen width; a 512-pixel width gives a
            // 148-pixel-high banner.
            GUI.DrawTexture(new Rect(0, rect.y, Screen.width, Screen.width * 74 / 256), TextureUtility.GetEmbeddedIcon("Wonderland_bg"), ScaleMode.ScaleToFit, true);
            using (new SimpleScope())
            {
                DrawDefaultInspector();
                EditorGUILayout.Separator();
                EditorGUILayout.LabelField("Controllers", EditorStyles.centeredGreyMiniLabel);

                string[] ls = Target.GetControllerNameList(false);
                if (ls.Length > 0)
                {
                    for (int i = 0; i < ls.Length; i++)
                    {
                        EditorGUILayout.LabelField(ls[i]);
                    }
                }
                else
                {
                    EditorGUILayout.LabelField("----");
                }

                EditorGUILayout.Separator();
                EditorGUILayout.LabelField("Links", EditorStyles.centeredGreyMiniLabel);

                ls = Target.GetStringLinks();
                if (ls.Length > 0)
                {
                    for (int i = 0; i < ls.Length; i++)
                    {
                        EditorGUILayout.LabelField(ls[i]);
                    }
                }
                else
                {
                    EditorGUILayout.LabelField("----");
                }
            }

            GUILayout.Space(14f);
        }
    }
}
