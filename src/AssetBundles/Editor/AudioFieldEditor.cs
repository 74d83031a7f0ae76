/*
 * Draws AudioField and its subclasses with AssetFieldEditor's inherited drawing.
 */
using UnityEditor;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [CustomPropertyDrawer(typeof(AudioField), true)]
    public class AudioFieldEditor : AssetFieldEditor
    {

    }
}
