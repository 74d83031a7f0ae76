/*
 * Adds a Wonderland/Prebuild/Run editor command that resolves a configured folder under Assets and
 * hands it to Prebuild.Start, then prepares and writes each returned script in turn before
 * refreshing the asset database.
 */
using System.Collections.Generic;
using System.IO;
using UnityEditor;
using UnityEngine;

namespace EVLETEC.Wonderland
{
	public class PrebuildEditorMenuItem
	{
		private const int _menuPriority = 90;

		#region Methods

		[InitializeOnLoadMethod]
		public static void ConfigsInitializer()
		{
			// Writes the default only when no value exists, so a chosen path survives every editor
			// reload.
			if (!ConfigurationWindow.ValueExists("Prebuild", "Path"))
			{
				ConfigurationWindow.SetValue("Prebuild", "Path", "Game");
			}
		}

		public static string PrebuildPath
		{
			get => Path.Combine(Application.dataPath, ConfigurationWindow.GetString("Prebuild", "Path", "Game"));
		}

		[MenuItem("Wonderland/Prebuild/Run", false, _menuPriority)]
		public static void DoPrebuild()
		{
			// Logs an error and stops rather than passing a missing folder to Prebuild.Start.
			if (!Directory.Exists(PrebuildPath))
			{
				Debug.LogError("Prebuild : " + PrebuildPath + " directory not found");

				return;
			}

			List<ScriptInfos> scriptInfos = Prebuild.Start(PrebuildPath);
			foreach (var scriptInfo in scriptInfos)
			{
				Prebuild.PrepareContent(scriptInfo);
				Prebuild.WriteContent(scriptInfo);
			}
			var timestamp = TimeUtils.GetTimestamp();
			Debug.Log("[" + timestamp.Hours + ":" + timestamp.Minutes + ":" + timestamp.Seconds + "] Prebuild Done => " + PrebuildPath);

			//Reload project
			AssetDatabase.Refresh();
		}

		#endregion
	}
}
