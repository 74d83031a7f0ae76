using System;

using UnityEngine;

namespace EVLETEC.Wonderland
{
    public static class SafeDestroyExtension
    {
        /// <summary>
        /// Filled by the editor (SafeDestroyExtensionEditor): destroys outside of play mode
        /// </summary>
        private static Action< UnityEngine.Object , bool > _safeDestroyEditor;

        /// <summary>
        /// Destroy an object in play mode, or through the editor (optionally with undo) in edit mode
        /// </summary>
        public static void SafeDestroy( this UnityEngine.Object obj , bool withUndo = false )
        {
            // In edit mode the editor callback destroys the object. Without a callback Destroy is
            // used in either mode, and withUndo has no effect.
            if ( !Application.isPlaying && _safeDestroyEditor != null )
                _safeDestroyEditor( obj , withUndo );
            else
                UnityEngine.Object.Destroy( obj );
        }
    }
}
