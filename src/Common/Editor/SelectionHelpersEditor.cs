using System.Reflection;
using UnityEditor;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    public static class SelectionHelpersEditor
    {
        // This function is called when the scripting runtime gets loaded
        [InitializeOnLoadMethod]
        static void Init()
        {
            // The binding flags match only a private static member, so the name must match
            // SelectionHelpers exactly.
            WonderlandEditor.Inject(typeof(SelectionHelpers), "_getSelectedGameObjects", ()=>
            {
                return Selection.gameObjects;
            }, BindingFlags.Static | BindingFlags.NonPublic);
        }
    }
}
