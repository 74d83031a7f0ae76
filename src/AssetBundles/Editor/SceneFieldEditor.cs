/*
 * Draws SceneField and its subclasses with AssetFieldEditor's inherited drawing.
 */
using UnityEditor;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [CustomPropertyDrawer(typeof(SceneField), true)]
    public class SceneFieldEditor : AssetFieldEditor
    {

    }
}
