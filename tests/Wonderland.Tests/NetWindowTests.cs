/*
 * Drives the Net editor window through its menu items and checks what it draws and what it builds.
 * The constructor resets the Net scene lists in the configuration, so each test starts from what
 * ConfigsInitializer registers rather than from values an earlier test set. EditorHost.Screen
 * holds the drawn labels in order. ClickFrame presses a control by label and runs a frame. A label
 * with a "#n" suffix picks the nth control of that label. Each build writes an output file that
 * the asserts read back line by line. Settings takes a snapshot of the player settings a server
 * build touches, so a test can check that they are restored afterwards.
 */
using System;
using System.IO;
using System.Linq;
using EVLETEC.Wonderland;
using EVLETEC.Wonderland.Networking;
using UnityEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Wonderland.Tests
{
    public class NetWindowTests : EngineTest
    {
        static readonly string[] NetConfs = { "PathReleaseScenes", "ReleaseScenes", "DataReleaseScenes", "MasterReleaseScenes", "ServerDevScene" };

        // The editor's start in this project: the Net scene lists are registered again.
        public NetWindowTests()
        {
            // The tests below change these lists with SetValue. Without removing them first, the
            // next test would start from those changed values.
            foreach (var name in NetConfs) ConfigurationWindow.RemoveValue("Net", name);
            NetWindowDashboard.ConfigsInitializer();
        }

        /// <summary>
        /// A tuple compares by value, so two snapshots are Equal only when every listed setting
        /// matches.
        /// </summary>
        static object Settings() => (PlayerSettings.GetScriptingDefineSymbolsForGroup(BuildTargetGroup.Standalone), PlayerSettings.runInBackground,
            PlayerSettings.defaultScreenWidth, PlayerSettings.fullScreenMode, PlayerSettings.resizableWindow, PlayerSettings.forceSingleInstance,
            PlayerSettings.allowFullscreenSwitch, PlayerSettings.GetManagedStrippingLevel(BuildTargetGroup.Standalone),
            PlayerSettings.GetScriptingBackend(BuildTargetGroup.Standalone), PlayerSettings.stripUnusedMeshComponents, ShaderHeadlessModeBuildProcessor.Enabled);

        [Fact]
        public void DashboardBuildsEachServerFromTheConfiguredScenes()
        {
            var conf = File.ReadAllText("Assets/Wonderland.conf");
            // The project's configuration file must name every Net list this class resets.
            Assert.All(NetConfs, name => Assert.Contains(name, conf));
            // A known define symbol lets the expected define lines begin with GAME. The finally
            // block clears it again.
            PlayerSettings.SetScriptingDefineSymbolsForGroup(BuildTargetGroup.Standalone, "GAME");
            var settings = Settings();
            try
            {
                Menu("Wonderland/Net/Dashboard");
                // Skip(3) passes over the three tab labels. Each build section then shows its
                // type, except the dev server, followed by one button per platform.
                Assert.Equal(new[] { "Builds", "Server dev", "[Windows]", "[Linux]", "Server release", "Type: ServerWithConfigFile", "[Windows]", "[Linux]",
                    "Data Server release", "Type: ServerDataFile", "[Windows]", "[Linux]", "Master Server release", "Type: MasterServer", "[Windows]", "[Linux]" },
                    EditorHost.Screen.Skip(3));
                // Picking ServerMultiple changes the release server type that is shown, and it
                // also stores that type's index in PlayerPrefs.
                ClickFrame("ServerMultiple");
                Assert.Contains("Type: ServerMultiple", EditorHost.Screen);
                Assert.Equal(3, PlayerPrefs.GetInt("Wonderland_Net_WS_type"));
                var other = Path.Combine(ProjectDir, "Builds");
                // The master build is sent to a different folder, to show that each build's output
                // path comes from its own preference.
                PlayerPrefs.SetString("Wonderland_Net_Master", other);
                // The suffixes select the dev Windows, release Linux, data Windows and master
                // Linux buttons, in the order they are drawn.
                foreach (var button in new[] { "Windows", "Linux#2", "Windows#3", "Linux#4" }) ClickFrame(button);

                const string rel = "Assets/Wonderland/Net/SimpleNet/ServerRel/";
                // Each output file holds the build target, the options, the scene path and the
                // define symbols, one per line. The dev build keeps the debugging options.
                Assert.Equal(new[] { "StandaloneWindows64", "Development, ConnectWithProfiler, AllowDebugging",
                    "Assets/Wonderland/Net/SimpleNet/ServerDev/ServerDev.unity", "GAME WONDERLAND_SERVER WONDERLAND_SOCKETSTATS" }, File.ReadAllLines("Wonderland_WSD.exe"));
                // The release builds are headless and add UNITY_SERVER. The release scene path is
                // the release folder plus the chosen type and ".unity".
                Assert.Equal(new[] { "StandaloneLinux64", "EnableHeadlessMode", rel + "ServerMultiple.unity", "GAME WONDERLAND_SERVER UNITY_SERVER" }, File.ReadAllLines("Wonderland_WS.exe"));
                Assert.Equal(new[] { "StandaloneWindows64", "EnableHeadlessMode", rel + "ServerDataFile.unity", "GAME WONDERLAND_SERVER UNITY_SERVER" }, File.ReadAllLines("Wonderland_Data.exe"));
                Assert.Equal(rel + "MasterServer.unity", File.ReadAllLines(Path.Combine(other, "Wonderland_Master.exe"))[2]);
                Assert.Equal(4, Logs.Count(l => l == "Build succeeded"));
                // The three builds without a set folder have the project folder stored as their
                // output path afterwards.
                Assert.Equal(new[] { ProjectDir, ProjectDir, ProjectDir }, new[] { "WSD", "WS", "Data" }.Select(ext => PlayerPrefs.GetString("Wonderland_Net_" + ext)));
                // Building four players must leave every snapshotted player setting as it was
                // before.
                Assert.Equal(settings, Settings());
            }
            finally { PlayerSettings.SetScriptingDefineSymbolsForGroup(BuildTargetGroup.Standalone, ""); }
        }

        [Fact]
        public void DashboardKeepsTheTypeInTheListAndRestoresSettingsWhenABuildFails()
        {
            // With a single release scene named Solo, Solo becomes the server type that is shown.
            ConfigurationWindow.SetValue("Net", "ReleaseScenes", new[] { "Solo" });
            File.WriteAllText("Taken", "");
            // The release output is pointed at an existing file, which makes that build fail and
            // log an error.
            PlayerPrefs.SetString("Wonderland_Net_WS", Path.Combine(ProjectDir, "Taken"));
            var settings = Settings();
            Menu("Wonderland/Net/Dashboard");
            Assert.Contains("Type: Solo", EditorHost.Screen);
            ClickFrame("Linux#2");
            Assert.Contains(Logs, l => l.StartsWith("[Error] Error\n"));
            // The settings are restored even though the build failed.
            Assert.Equal(settings, Settings());
        }

        [Fact]
        public void CloudsTabListsTheLiveCloudsOfTheGame()
        {
            // Objects left by earlier tests are finalized first, so the tab's count of two covers
            // only the clouds made here.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Play();
            int port = NetworkingTests.FreePort();
            var (serverCloud, clientCloud, client, remote) = NetworkingTests.Link(port);
            try
            {
                Menu("Wonderland/Net/Clouds");
                var screen = EditorHost.Screen;
                Assert.Equal(new[] { "[ ]  Dashboard", "[x]  Clouds (2)", "[ ]  Scenes", "Networks", "ID : 0" }, screen.Take(5));
                // The offsets below are counted from the Local Server and Clients headings, so
                // each check reads a row of its own section.
                int server = screen.IndexOf("Local Server"), clients = screen.IndexOf("Clients");
                Assert.Equal(new[] { "localhost:" + port, "Connected", "iNb : 1 /s", "localhost:virtual", "Connected" },
                    new[] { 1, 5, 7, 9, 13 }.Select(i => screen[server + i]));
                Assert.Equal(new[] { "Networks", "ID : 0" }, screen.Skip(server + 17).Take(2));
                Assert.Equal(new[] { "127.0.0.1:" + port, "iNb : 1 /s", "127.0.0.1:" + port, "Connected", "iNb : 1 /s" },
                    new[] { 1, 7, 9, 13, 15 }.Select(i => screen[clients + i]));
            }
            finally { NetworkingTests.Close(serverCloud, clientCloud); }
        }

        [Fact]
        public void ScenesTabListsTheConfiguredScenesAndOpensOne()
        {
            // Release scene paths are built from PathReleaseScenes plus each name and ".unity", as
            // the expected labels show.
            ConfigurationWindow.SetValue("Net", "PathReleaseScenes", "Assets/Net/");
            ConfigurationWindow.SetValue("Net", "ReleaseScenes", new[] { "Lobby", "Arena" });
            Menu("Wonderland/Net/Scenes");
            Assert.Equal(new[] { "[x]  Scenes", "Server dev", "[ ] ServerDev", "Assets/Wonderland/Net/SimpleNet/ServerDev/ServerDev.unity",
                "Server release", "[ ] Lobby", "Assets/Net/Lobby.unity", "[ ] Arena", "Assets/Net/Arena.unity" }, EditorHost.Screen.Skip(2).Take(9));
            // Clicking a scene's entry opens it as the active scene. The check mark on that entry
            // only shows after the next frame is drawn.
            ClickFrame("Arena");
            Assert.Equal(("Arena", "Assets/Net/Arena.unity"), (SceneManager.GetActiveScene().name, SceneManager.GetActiveScene().path));
            EditorHost.Frame();
            Assert.Contains("[x] Arena", EditorHost.Screen);
        }
    }
}
