/*
 * Draws TextureField and its subclasses with AssetFieldEditor, using a fixed height of 87 when
 * WithBundle is set and 72 otherwise.
 */
using UnityEditor;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [CustomPropertyDrawer(typeof(TextureField), true)]
    public class TextureFieldEditor : AssetFieldEditor
    {
        public override float GetPropertyHeight(SerializedProperty property, GUIContent label)
        {
            if (WithBundle)
                return 87;

            return 72;
        }
    }
}
