using UnityEditor;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [CustomPropertyDrawer(typeof(SceneField), true)]
    public class SceneFieldEditor : AssetFieldEditor
    {

    }

    [CustomPropertyDrawer(typeof(AudioField), true)]
    public class AudioFieldEditor : AssetFieldEditor
    {

    }

    [CustomPropertyDrawer(typeof(MaterialField), true)]
    public class MaterialFieldEditor : AssetFieldEditor
    {

    }

    [CustomPropertyDrawer(typeof(GameObjectField), true)]
    public class GameObjectFieldEditor : AssetFieldEditor
    {

    }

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
