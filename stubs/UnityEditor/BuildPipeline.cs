// Stand-in for Unity's build settings and player build: the active build target is the standalone player of the
// machine's system. A player build is the engine's work, so BuildPipeline.BuildPlayer writes the output file it was
// given (its target, options, scenes and the Standalone define symbols, one a line) and reports success.
// PlayerSettings are plain settings kept in memory; shader stripping callbacks are never called.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public enum BuildTarget { StandaloneOSX = 2, StandaloneWindows = 5, iOS = 9, Android = 13, StandaloneWindows64 = 19, WebGL = 20, StandaloneLinux64 = 24 }

    public static class EditorUserBuildSettings
    {
        /// <summary>
        /// Here the target follows the host system (Windows, then macOS by its CoreServices folder,
        /// else Linux), while Unity gives the target picked in the build settings.
        /// </summary>
        public static BuildTarget activeBuildTarget =>
            Environment.OSVersion.Platform == PlatformID.Win32NT ? BuildTarget.StandaloneWindows64
            : System.IO.Directory.Exists("/System/Library/CoreServices") ? BuildTarget.StandaloneOSX : BuildTarget.StandaloneLinux64;
    }

    public enum BuildTargetGroup { Standalone = 1 }

    [Flags]
    public enum BuildOptions { None = 0, Development = 1, ConnectWithProfiler = 256, AllowDebugging = 512, EnableHeadlessMode = 16384 }

    public enum ManagedStrippingLevel { Disabled = 0, Low = 1, Medium = 2, High = 3 }

    public enum ScriptingImplementation { Mono2x = 0, IL2CPP = 1 }

    public struct BuildPlayerOptions
    {
        public string[] scenes { get; set; }
        public string locationPathName { get; set; }
        public BuildTarget target { get; set; }
        public BuildOptions options { get; set; }
    }

    public static class BuildPipeline
    {
        public static bool isBuildingPlayer { get; private set; }

        /// <summary>
        /// No player is built in this stub. A file that fails to write throws instead of giving a
        /// Failed report, and the report holds no steps, unlike Unity's, which lists the build's
        /// steps and their messages.
        /// </summary>
        public static Build.Reporting.BuildReport BuildPlayer(BuildPlayerOptions buildPlayerOptions)
        {
            isBuildingPlayer = true;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(buildPlayerOptions.locationPathName)));
                File.WriteAllLines(buildPlayerOptions.locationPathName, new[] { buildPlayerOptions.target.ToString(), buildPlayerOptions.options.ToString() }
                    .Concat(buildPlayerOptions.scenes ?? new string[0]).Concat(new[] { PlayerSettings.GetScriptingDefineSymbolsForGroup(BuildTargetGroup.Standalone) }));
            }
            finally { isBuildingPlayer = false; }
            return new Build.Reporting.BuildReport();
        }
    }

    public static class PlayerSettings
    {
        static readonly Dictionary<BuildTargetGroup, string> s_defines = new Dictionary<BuildTargetGroup, string>();
        static readonly Dictionary<BuildTargetGroup, ManagedStrippingLevel> s_stripping = new Dictionary<BuildTargetGroup, ManagedStrippingLevel>();
        static readonly Dictionary<BuildTargetGroup, ScriptingImplementation> s_backends = new Dictionary<BuildTargetGroup, ScriptingImplementation>();
        static Object[] s_preloaded = new Object[0];

        public static string productName { get => Application.productName; set => Application.productName = value; }
        public static bool runInBackground { get; set; }
        public static int defaultScreenWidth { get; set; } = 1024;
        public static int defaultScreenHeight { get; set; } = 768;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static bool resizableWindow { get; set; }
        public static bool forceSingleInstance { get; set; }
        public static bool allowFullscreenSwitch { get; set; } = true;
        public static bool stripUnusedMeshComponents { get; set; }

        public static string GetScriptingDefineSymbolsForGroup(BuildTargetGroup group) => s_defines.TryGetValue(group, out var d) ? d : "";
        public static void SetScriptingDefineSymbolsForGroup(BuildTargetGroup group, string defines) => s_defines[group] = defines;
        public static ManagedStrippingLevel GetManagedStrippingLevel(BuildTargetGroup group) => s_stripping.TryGetValue(group, out var l) ? l : ManagedStrippingLevel.Disabled;
        public static void SetManagedStrippingLevel(BuildTargetGroup group, ManagedStrippingLevel level) => s_stripping[group] = level;
        public static ScriptingImplementation GetScriptingBackend(BuildTargetGroup group) => s_backends.TryGetValue(group, out var b) ? b : ScriptingImplementation.Mono2x;
        public static void SetScriptingBackend(BuildTargetGroup group, ScriptingImplementation backend) => s_backends[group] = backend;
        public static Object[] GetPreloadedAssets() => s_preloaded;
        public static void SetPreloadedAssets(Object[] assets) => s_preloaded = assets;
    }
}

namespace UnityEditor.Build
{
    public interface IPreprocessShaders
    {
        int callbackOrder { get; }
        void OnProcessShader(Shader shader, Rendering.ShaderSnippetData snippet, IList<Rendering.ShaderCompilerData> data);
    }
}

namespace UnityEditor.Build.Reporting
{
    public enum BuildResult { Unknown = 0, Succeeded = 1, Failed = 2, Cancelled = 3 }

    public struct BuildSummary
    {
        public BuildResult result { get; internal set; }
    }

    public struct BuildStepMessage
    {
        public LogType type { get; }
        public string content { get; }
    }

    public struct BuildStep
    {
        public string name { get; }
        public BuildStepMessage[] messages { get; }
    }

    public sealed class BuildReport
    {
        public BuildSummary summary { get; } = new BuildSummary { result = BuildResult.Succeeded };
        public BuildStep[] steps { get; } = new BuildStep[0];
    }
}

namespace UnityEditor.Rendering
{
    public struct ShaderSnippetData { }

    public struct ShaderCompilerData { }
}
