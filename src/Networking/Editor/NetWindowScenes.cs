/*
 * Adds a Scenes tab to the net window listing the dev server scene and the release scene lists
 * read from configuration, each as a toggle that opens that scene.
 */
using UnityEngine;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine.SceneManagement;

namespace EVLETEC.Wonderland
{
	// lists the net scenes registered by the dashboard (the open one checked) and opens them
	public class NetWindowScenes : INetWindowContent
	{
		/// <summary>
		/// Runs on each editor script load, adding one instance to the window's injected contents.
		/// </summary>
		[InitializeOnLoadMethod]
		public static void ContentInitializer()
		{
			NetWindow.ContentInjection.Add(new NetWindowScenes());
		}

		public string Icon { get { return "Net_ServerLocal"; } }
		public string Title { get { return "Scenes"; } }
		public bool IsActive { get { return true; } }

		private Texture2D _minIcon = null;
		public Texture2D MinIcon
		{
			get
			{
				// Built once from the embedded icon, then cached.
				if(_minIcon == null) _minIcon = Style.CreateTabIcon(TextureUtility.GetEmbeddedIcon(Icon));
				return _minIcon;
			}
		}

		public void Open() { }

		public void Reset() { }

		public void Draw()
		{
			EditorGUILayout.LabelField("Server dev", EditorStyles.boldLabel);
			DrawScene(ConfigurationWindow.GetString("Net", "ServerDevScene"));
			DrawScenes("Server release", "ReleaseScenes");
			DrawScenes("Data Server release", "DataReleaseScenes");
			DrawScenes("Master Server release", "MasterReleaseScenes");
		}

		private void DrawScenes(string title, string configName)
		{
			GUILayout.Space(5);
			EditorGUILayout.LabelField(title, EditorStyles.boldLabel);
			foreach(string scene in ConfigurationWindow.GetStrings("Net", configName))
			{
				// Release entries are bare names, so each is combined with the configured release
				// folder and given the .unity extension.
				DrawScene(System.IO.Path.Combine(ConfigurationWindow.GetString("Net", "PathReleaseScenes"), scene+".unity"));
			}
		}

		private void DrawScene(string path)
		{
			using (new GUILayout.HorizontalScope())
			{
				bool open = SceneManager.GetActiveScene().path == path;
				// Short-circuit order means the save prompt appears only when an unopened scene's
				// toggle is clicked, and the scene opens only if the user does not cancel.
				if(GUILayout.Toggle(open, System.IO.Path.GetFileNameWithoutExtension(path), NetWindow.Link) && !open && EditorSceneManager.SaveCurrentModifiedScenesIfUserWantsTo())
				{
					EditorSceneManager.OpenScene(path);
				}
				GUILayout.Label(path, NetWindow.GreyLabel);
			}
		}
	}
}
