/*
 * Draws GameObjectField and its subclasses with AssetFieldEditor's inherited drawing.
 */
using UnityEditor;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [CustomPropertyDrawer(typeof(GameObjectField), true)]
    public class GameObjectFieldEditor : AssetFieldEditor
    {

    }
}
