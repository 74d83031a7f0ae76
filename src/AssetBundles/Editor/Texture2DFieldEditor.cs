/*
 * Draws Texture2DField and its subclasses with AssetFieldEditor, using a fixed height of 87 when
 * WithBundle is set and 72 otherwise.
 */
using UnityEditor;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [CustomPropertyDrawer(typeof(Texture2DField), true)]
    public class Texture2DFieldEditor : AssetFieldEditor
    {
        public override float GetPropertyHeight(SerializedProperty property, GUIContent label)
        {
            if (WithBundle)
                return 87;

            return 72;
        }
    }
}
