/*
 * At editor load, stores an editor destroy routine in SafeDestroyExtension's private static field
 * through reflection. The routine defers destruction to the next delayCall.
 */
using System;
using System.Collections.Concurrent;
using UnityEditor;
using UnityEngine;

namespace EVLETEC.Wonderland
{
	public static class SafeDestroyExtensionEditor
	{
		[InitializeOnLoadMethod]
        private static void Init()
        {
			WonderlandEditor.Inject
			(
				typeof(SafeDestroyExtension),
				"_safeDestroyEditor",
				(Action<UnityEngine.Object, bool>) SafeDestroy
			);
		}

		private static void SafeDestroy(UnityEngine.Object obj, bool withUndo = false)
		{
			EditorApplication.delayCall += () =>
			{
				// Unity's overloaded == also treats an object destroyed since the call was queued
				// as null, so it is skipped.
				if (obj == null) return;

				if (withUndo)
				{
					Undo.DestroyObjectImmediate(obj);
				}
				else
				{
					// The second argument allows destroying assets, not only scene objects.
					UnityEngine.Object.DestroyImmediate(obj, true);
				}
			};
		}
	}
}
