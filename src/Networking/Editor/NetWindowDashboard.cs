/*
 * Supplies the Dashboard page. On editor load it seeds any missing Net configuration keys with
 * default scene names and paths, and Draw lays out buttons that build a development server or
 * three kinds of release server for Windows or Linux. Each release panel takes its scene from a
 * configured list and remembers the chosen index in PlayerPrefs. Both build methods ask for an
 * output folder and remember it, then temporarily override player settings and scripting define
 * symbols. They run the build, log either success or every error and warning per step, and then
 * put the saved settings back.
 */
using UnityEngine;
using UnityEditor;

namespace EVLETEC.Wonderland
{
	// contains build options and configuration for build tasks
	public class NetWindowDashboard : INetWindowContent
	{
		/// <summary>
		/// Runs on each editor script load; a key is written only when it is missing, so values
		/// changed elsewhere are kept.
		/// </summary>
		[InitializeOnLoadMethod]
		public static void ConfigsInitializer()
		{
			if (!ConfigurationWindow.ValueExists("Net", "PathReleaseScenes"))
			{
				ConfigurationWindow.SetValue("Net", "PathReleaseScenes", "Assets/Wonderland/Net/SimpleNet/ServerRel/");
			}
			if (!ConfigurationWindow.ValueExists("Net", "ReleaseScenes"))
			{
				ConfigurationWindow.SetValue("Net", "ReleaseScenes", new string[] { "Server", "ServerWithConfigFile", "ServerWithConfigCmd", "ServerMultiple" });
			}
			if (!ConfigurationWindow.ValueExists("Net", "DataReleaseScenes"))
			{
				ConfigurationWindow.SetValue("Net", "DataReleaseScenes", new string[] { "ServerDataFile" });
			}
			if (!ConfigurationWindow.ValueExists("Net", "MasterReleaseScenes"))
			{
				ConfigurationWindow.SetValue("Net", "MasterReleaseScenes", new string[] { "MasterServer" });
			}
			if (!ConfigurationWindow.ValueExists("Net", "ServerDevScene"))
			{
				ConfigurationWindow.SetValue("Net", "ServerDevScene", "Assets/Wonderland/Net/SimpleNet/ServerDev/ServerDev.unity");
			}
		}
		
		public string Icon { get { return "Net_Unknown"; } }
		public string Title { get { return "Dashboard"; } }
		/// <summary>
		/// Always true, so this tab is never tinted in the tab strip.
		/// </summary>
		public bool IsActive { get { return true; } }

		private Texture2D _minIcon = null;
		public Texture2D MinIcon
		{
			get
			{
				// Built on first request and cached in the field, so later passes reuse the same
				// texture.
				if(_minIcon == null) _minIcon = Style.CreateTabIcon(TextureUtility.GetEmbeddedIcon(Icon));
				return _minIcon;
			}
		}
		
		public void Open() { }

		public void Reset() { }
		
		/// <summary>
		/// Called by the window on every GUI pass, so the layout is rebuilt and the PlayerPrefs
		/// values are read again each time.
		/// </summary>
		public void Draw()
		{
			// buils panel
			DrawBuilds();
		}

		private void DrawBuilds()
		{
			// separator
			EditorGUILayout.LabelField("Builds", EditorStyles.boldLabel);
			int hor = 5;
			int colcount = 2;
			// Two columns share the screen width minus a 32 pixel margin, less 8 per column; e.g.
			// Screen.width 800 gives floor(768 * 0.5 - 8) = 376.
			int colwidth = Mathf.FloorToInt((Screen.width-32) * (1f/colcount) - (hor + 3));
			using (new GUILayout.HorizontalScope())
			{
				GUILayout.Space(5);
				using (new SimpleScope(GUILayout.Width(colwidth)))
				{
					EditorGUILayout.LabelField("Server dev", new GUIStyle("IN BigTitle"), GUILayout.Height(30));
					GUILayout.Space(5);
					if(GUILayout.Button("Windows"))
					{
						BuildDevSer(BuildTarget.StandaloneWindows64);
					}
					GUILayout.Space(5);
					if(GUILayout.Button("Linux"))
					{
						BuildDevSer(BuildTarget.StandaloneLinux64);
					}
				}
				GUILayout.FlexibleSpace();
				using (new SimpleScope(GUILayout.Width(colwidth)))
				{
					EditorGUILayout.LabelField("Server release", new GUIStyle("IN BigTitle"), GUILayout.Height(30));
					GUILayout.Space(5);
					EditorGUI.BeginChangeCheck();
					string[] configStrings = ConfigurationWindow.GetStrings("Net", "ReleaseScenes");
					// The default index 1 selects the second scene, ServerWithConfigFile with the
					// seeded list; a stored index past the end of a shorter list is clamped to the
					// last entry.
					int indexScene = PlayerPrefs.GetInt("Wonderland_Net_WS_type", 1);
					if(indexScene >= configStrings.Length) indexScene = configStrings.Length-1;
					indexScene = EditorGUILayout.Popup("Type", indexScene, configStrings);
					// The index is saved only when the user changes the popup, so a clamped value
					// is not written back.
					if(EditorGUI.EndChangeCheck())
					{
						PlayerPrefs.SetInt("Wonderland_Net_WS_type", indexScene);
						PlayerPrefs.Save();
					}
					GUILayout.Space(5);
					if(GUILayout.Button("Windows"))
					{
						// The suffix WS names both the remembered folder key and the output file.
						BuildRelSer(BuildTarget.StandaloneWindows64, configStrings[indexScene], "WS");
					}
					GUILayout.Space(5);
					if(GUILayout.Button("Linux"))
					{
						BuildRelSer(BuildTarget.StandaloneLinux64, configStrings[indexScene], "WS");
					}
				}
				GUILayout.Space(5);
			}
			// separator
			GUILayout.Space(5);
			using (new GUILayout.HorizontalScope())
			{
				// The leading flexible space pushes this single column to the right side of the
				// row.
				GUILayout.FlexibleSpace();
				using (new SimpleScope(GUILayout.Width(colwidth)))
				{
					EditorGUILayout.LabelField("Data Server release", new GUIStyle("IN BigTitle"), GUILayout.Height(30));
					GUILayout.Space(5);
					EditorGUI.BeginChangeCheck();
					string[] configStrings = ConfigurationWindow.GetStrings("Net", "DataReleaseScenes");
					// Each release panel uses its own PlayerPrefs key, so the three popups
					// remember separate choices.
					int indexScene = PlayerPrefs.GetInt("Wonderland_Net_WS_Data_type", 0);
					if(indexScene >= configStrings.Length) indexScene = configStrings.Length-1;
					indexScene = EditorGUILayout.Popup("Type", indexScene, configStrings);
					if(EditorGUI.EndChangeCheck())
					{
						PlayerPrefs.SetInt("Wonderland_Net_WS_Data_type", indexScene);
						PlayerPrefs.Save();
					}
					GUILayout.Space(5);
					if(GUILayout.Button("Windows"))
					{
						BuildRelSer(BuildTarget.StandaloneWindows64, configStrings[indexScene], "Data");
					}
					GUILayout.Space(5);
					if(GUILayout.Button("Linux"))
					{
						BuildRelSer(BuildTarget.StandaloneLinux64, configStrings[indexScene], "Data");
					}
				}
				GUILayout.Space(5);
			}
			// separator
			GUILayout.Space(5);
			using (new GUILayout.HorizontalScope())
			{
				GUILayout.FlexibleSpace();
				using (new SimpleScope(GUILayout.Width(colwidth)))
				{
					EditorGUILayout.LabelField("Master Server release", new GUIStyle("IN BigTitle"), GUILayout.Height(30));
					GUILayout.Space(5);
					EditorGUI.BeginChangeCheck();
					string[] configStrings = ConfigurationWindow.GetStrings("Net", "MasterReleaseScenes");
					int indexScene = PlayerPrefs.GetInt("Wonderland_Net_WS_Master_type", 0);
					if(indexScene >= configStrings.Length) indexScene = configStrings.Length-1;
					indexScene = EditorGUILayout.Popup("Type", indexScene, configStrings);
					if(EditorGUI.EndChangeCheck())
					{
						PlayerPrefs.SetInt("Wonderland_Net_WS_Master_type", indexScene);
						PlayerPrefs.Save();
					}
					GUILayout.Space(5);
					if(GUILayout.Button("Windows"))
					{
						BuildRelSer(BuildTarget.StandaloneWindows64, configStrings[indexScene], "Master");
					}
					GUILayout.Space(5);
					if(GUILayout.Button("Linux"))
					{
						BuildRelSer(BuildTarget.StandaloneLinux64, configStrings[indexScene], "Master");
					}
				}
				GUILayout.Space(5);
			}
		}

		// build a development server
		private void BuildDevSer(BuildTarget bt)
		{
			// The dialog starts in the last folder used for dev builds; cancelling returns an
			// empty string and leaves before any setting is touched.
			string finalPath = EditorUtility.SaveFolderPanel("Choose Location of Built Dev Server", PlayerPrefs.GetString("Wonderland_Net_WSD", ""), "");
			if (string.IsNullOrEmpty(finalPath)) return;
			PlayerPrefs.SetString("Wonderland_Net_WSD", finalPath);
			PlayerPrefs.Save();
			BuildPlayerOptions buildPlayerOptions = new BuildPlayerOptions();
			// The output is productName_WSD.exe inside the chosen folder, whatever the target
			// platform.
			buildPlayerOptions.locationPathName = finalPath+"/"+PlayerSettings.productName+"_WSD.exe";
			buildPlayerOptions.target = bt;
			buildPlayerOptions.options = BuildOptions.Development | BuildOptions.ConnectWithProfiler | BuildOptions.AllowDebugging;	// we allow profiling and debugging
			buildPlayerOptions.scenes = new string[] { ConfigurationWindow.GetString("Net", "ServerDevScene") };	// only server development scene
			string oldDefine = PlayerSettings.GetScriptingDefineSymbolsForGroup(BuildTargetGroup.Standalone);	// backup define symbols
			// The leading space keeps the appended symbols apart from the existing list; the saved
			// string is set back after the build.
			PlayerSettings.SetScriptingDefineSymbolsForGroup(BuildTargetGroup.Standalone, oldDefine+" WONDERLAND_SERVER WONDERLAND_SOCKETSTATS");	// enable headless flag and socket debug stats (need WONDERLAND_SOCKETSTATS flag)
			// Options cf https://docs.unity3d.com/ScriptReference/PlayerSettings.html
			bool oldRunInBackground = PlayerSettings.runInBackground;
			// Each override below follows one pattern: save the current value in a local, set the
			// build value, and write the saved value back after the try/catch.
			PlayerSettings.runInBackground = true;
			Vector2Int oldScreenSize = new Vector2Int(PlayerSettings.defaultScreenWidth, PlayerSettings.defaultScreenHeight);
			// The built player starts in an 800 by 800 window that cannot be resized or switched
			// to fullscreen, with only one instance allowed.
			PlayerSettings.defaultScreenWidth = 800;
			PlayerSettings.defaultScreenHeight = 800;
			FullScreenMode oldFullScreenMode = PlayerSettings.fullScreenMode;
			PlayerSettings.fullScreenMode = FullScreenMode.Windowed;
			bool oldResizableWindow = PlayerSettings.resizableWindow;
			PlayerSettings.resizableWindow = false;
			bool oldForceSingleInstance = PlayerSettings.forceSingleInstance;
			PlayerSettings.forceSingleInstance = true;
			bool oldAllowFullscreenSwitch = PlayerSettings.allowFullscreenSwitch;
			PlayerSettings.allowFullscreenSwitch = false;
			ManagedStrippingLevel oldManagedStrippingLevel = PlayerSettings.GetManagedStrippingLevel(BuildTargetGroup.Standalone);
			PlayerSettings.SetManagedStrippingLevel(BuildTargetGroup.Standalone, ManagedStrippingLevel.Low);
			// Any exception is swallowed by the catch below, so control always reaches the restore
			// code after it.
			try
			{
				UnityEditor.Build.Reporting.BuildReport report = BuildPipeline.BuildPlayer(buildPlayerOptions);
				// Success is judged from the report summary; any other result leads to the
				// detailed per-step log.
				if (report.summary.result == UnityEditor.Build.Reporting.BuildResult.Succeeded)
				{
					Debug.Log("Build succeeded");
					// Opens the file browser on the built executable.
					EditorUtility.RevealInFinder(buildPlayerOptions.locationPathName);
				}
				else
				{
					Debug.LogError("Build failed");
					Debug.Log("-------------------------------"+
						"\n------------ Errors -----------"+
						"\n-------------------------------");
					// Errors and warnings are printed in two separate passes over all steps; each
					// step name is logged in both passes, even when it has no message of that
					// type.
					foreach(UnityEditor.Build.Reporting.BuildStep bs in report.steps)
					{
						Debug.Log(" -> "+bs.name+" <-");
						foreach(UnityEditor.Build.Reporting.BuildStepMessage msg in bs.messages)
						{
							if(msg.type == LogType.Error) Debug.LogError(msg.content);
						}
					}
					Debug.Log("-------------------------------"+
						"\n----------- Warnings ----------"+
						"\n-------------------------------");
					foreach(UnityEditor.Build.Reporting.BuildStep bs in report.steps)
					{
						Debug.Log(" -> "+bs.name+" <-");
						foreach(UnityEditor.Build.Reporting.BuildStepMessage msg in bs.messages)
						{
							if(msg.type == LogType.Warning) Debug.LogWarning(msg.content);
						}
					}
				}
			}
			catch { }	// only to restore Player settings
			// putback player settings
			PlayerSettings.SetScriptingDefineSymbolsForGroup(BuildTargetGroup.Standalone, oldDefine);
			PlayerSettings.runInBackground = oldRunInBackground;
			PlayerSettings.defaultScreenWidth = oldScreenSize.x;
			PlayerSettings.defaultScreenHeight = oldScreenSize.y;
			PlayerSettings.fullScreenMode = oldFullScreenMode;
			PlayerSettings.resizableWindow = oldResizableWindow;
			PlayerSettings.forceSingleInstance = oldForceSingleInstance;
			PlayerSettings.allowFullscreenSwitch = oldAllowFullscreenSwitch;
			PlayerSettings.SetManagedStrippingLevel(BuildTargetGroup.Standalone, oldManagedStrippingLevel);
		}

		// build a release server
		private void BuildRelSer(BuildTarget bt, string scene, string suffix)
		{
			// The folder key is Wonderland_Net_ plus the suffix (WS, Data or Master), so each kind
			// of release remembers its own folder, apart from the dev key.
			string finalPath = EditorUtility.SaveFolderPanel("Choose Location of Built Server", PlayerPrefs.GetString("Wonderland_Net_"+suffix, ""), "");
			if (string.IsNullOrEmpty(finalPath)) return;
			PlayerPrefs.SetString("Wonderland_Net_"+suffix, finalPath);
			PlayerPrefs.Save();
			BuildPlayerOptions buildPlayerOptions = new BuildPlayerOptions();
			// e.g. the suffix Data gives productName_Data.exe, whatever the target platform.
			buildPlayerOptions.locationPathName = finalPath+"/"+PlayerSettings.productName+"_"+suffix+".exe";
			buildPlayerOptions.target = bt;
			buildPlayerOptions.options = BuildOptions.EnableHeadlessMode;	// headless build
			// With the seeded path, which already ends in a slash, scene Server resolves to
			// Assets/Wonderland/Net/SimpleNet/ServerRel/Server.unity.
			buildPlayerOptions.scenes = new string[] { System.IO.Path.Combine(ConfigurationWindow.GetString("Net", "PathReleaseScenes"),scene+".unity") };	// only server scene
			string oldDefine = PlayerSettings.GetScriptingDefineSymbolsForGroup(BuildTargetGroup.Standalone);	// backup define symbols
			// Same append-and-restore pattern as the dev build, with a different pair of symbols.
			PlayerSettings.SetScriptingDefineSymbolsForGroup(BuildTargetGroup.Standalone, oldDefine+" WONDERLAND_SERVER UNITY_SERVER");	// enable headless flag
			bool oldRunInBackground = PlayerSettings.runInBackground;
			PlayerSettings.runInBackground = true;
			// The release build forces the Mono backend, medium stripping and stripped mesh
			// components; each previous value is saved first and restored after the build.
			ScriptingImplementation oldScriptingBackend = PlayerSettings.GetScriptingBackend(BuildTargetGroup.Standalone);
			PlayerSettings.SetScriptingBackend (BuildTargetGroup.Standalone, ScriptingImplementation.Mono2x);
			ManagedStrippingLevel oldManagedStrippingLevel = PlayerSettings.GetManagedStrippingLevel(BuildTargetGroup.Standalone);
			PlayerSettings.SetManagedStrippingLevel(BuildTargetGroup.Standalone, ManagedStrippingLevel.Medium);
			bool oldStripUnusedMeshComponents = PlayerSettings.stripUnusedMeshComponents;
            PlayerSettings.stripUnusedMeshComponents = true;
            Object[] oldPreloadedAssets = PlayerSettings.GetPreloadedAssets();
            // An empty array keeps every preloaded asset out of the build; the saved array is set
            // back at the end.
            PlayerSettings.SetPreloadedAssets(new Object[0]);
			// Switched on only for the duration of this build, and switched off again right after
			// the try/catch.
			ShaderHeadlessModeBuildProcessor.Enabled = true;
			// Exceptions are logged by the catch below rather than rethrown, so the restore steps
			// after it always run.
			try
			{
				UnityEditor.Build.Reporting.BuildReport report = BuildPipeline.BuildPlayer(buildPlayerOptions);
				if (report.summary.result == UnityEditor.Build.Reporting.BuildResult.Succeeded)
				{
					Debug.Log("Build succeeded");
					EditorUtility.RevealInFinder(buildPlayerOptions.locationPathName);
				}
				else
				{
					Debug.LogError("Build failed");
					Debug.Log("-------------------------------");
					Debug.Log("------------ Errors -----------");
					Debug.Log("-------------------------------");
					foreach(UnityEditor.Build.Reporting.BuildStep bs in report.steps)
					{
						Debug.Log(" -> "+bs.name+" <-");
						foreach(UnityEditor.Build.Reporting.BuildStepMessage msg in bs.messages)
						{
							if(msg.type == LogType.Error) Debug.LogError(msg.content);
						}
					}
					Debug.Log("-------------------------------");
					Debug.Log("----------- Warnings ----------");
					Debug.Log("-------------------------------");
					foreach(UnityEditor.Build.Reporting.BuildStep bs in report.steps)
					{
						Debug.Log(" -> "+bs.name+" <-");
						foreach(UnityEditor.Build.Reporting.BuildStepMessage msg in bs.messages)
						{
							if(msg.type == LogType.Warning) Debug.LogWarning(msg.content);
						}
					}
				}
			}
			catch (System.Exception ex) { Debug.LogError("Error\n"+ex); }	// only to restore Player settings
			ShaderHeadlessModeBuildProcessor.Enabled = false;
			// putback player settings
			PlayerSettings.SetScriptingDefineSymbolsForGroup(BuildTargetGroup.Standalone, oldDefine);
			PlayerSettings.runInBackground = oldRunInBackground;
			PlayerSettings.SetScriptingBackend (BuildTargetGroup.Standalone, oldScriptingBackend);
			PlayerSettings.SetManagedStrippingLevel(BuildTargetGroup.Standalone, oldManagedStrippingLevel);
			PlayerSettings.stripUnusedMeshComponents = oldStripUnusedMeshComponents;
            PlayerSettings.SetPreloadedAssets(oldPreloadedAssets);
		}
	}
}
