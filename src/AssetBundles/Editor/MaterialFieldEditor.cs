/*
 * Draws MaterialField and its subclasses with AssetFieldEditor's inherited drawing.
 */
using UnityEditor;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [CustomPropertyDrawer(typeof(MaterialField), true)]
    public class MaterialFieldEditor : AssetFieldEditor
    {

    }
}
