// Stand-in for Unity's build settings: the active build target is the standalone player of the machine's system.
// Player builds are the engine's.
using System;

namespace UnityEditor
{
    public enum BuildTarget { StandaloneOSX = 2, StandaloneWindows = 5, iOS = 9, Android = 13, StandaloneWindows64 = 19, WebGL = 20, StandaloneLinux64 = 24 }

    public static class EditorUserBuildSettings
    {
        public static BuildTarget activeBuildTarget =>
            Environment.OSVersion.Platform == PlatformID.Win32NT ? BuildTarget.StandaloneWindows64
            : System.IO.Directory.Exists("/System/Library/CoreServices") ? BuildTarget.StandaloneOSX : BuildTarget.StandaloneLinux64;
    }
}
