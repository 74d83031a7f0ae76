/*
 * Tracks play mode transitions in two flags, both overwritten on every playModeStateChanged event,
 * where leaving edit mode sets the entering flag. The entering flag lives in EditorPrefs so it
 * outlasts a domain reload, while the exiting flag is a plain static.
 */
using UnityEditor;

namespace EVLETEC.Wonderland
{	
	[InitializeOnLoad]
	public static class PlayModeDetector
	{
		const string kIsEnteringPlayMode = "EVLETEC.Wonderland." + nameof(PlayModeDetector) + "." + "IsEnteringPlayMode";

		public static bool	IsEnteringPlayMode {
			get { 
				return EditorPrefs.GetBool(kIsEnteringPlayMode);
			}

			private set { 
				EditorPrefs.SetBool(kIsEnteringPlayMode, value);
			}
		}

		public static bool	IsExitingPlayMode { get; private set; }

		static PlayModeDetector()
		{
			EditorApplication.playModeStateChanged += OnPlayModeChanged;
		}

		static void OnPlayModeChanged(PlayModeStateChange obj)
		{
			PlayModeDetector.IsExitingPlayMode = obj == PlayModeStateChange.ExitingPlayMode;
			PlayModeDetector.IsEnteringPlayMode = obj == PlayModeStateChange.ExitingEditMode;
		}
	}
}
