// Stand-in for Unity's Application: play state, the project's paths (the current directory is the project
// folder, as in Unity's editor), log events and quitting.
using System;
using System.IO;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;

        public static bool isPlaying => Engine.IsPlaying;
        /// <summary>
        /// Fixed here to true and LinuxEditor on every host, whereas Unity reports the editor state
        /// and platform the code actually runs on.
        /// </summary>
        public static bool isEditor => true;
        public static RuntimePlatform platform => RuntimePlatform.LinuxEditor;
        public static string productName { get; set; } = "Wonderland";
        public static string version { get; set; } = "1.0";
        public static bool runInBackground { get; set; }

        public static string dataPath => Path.Combine(Directory.GetCurrentDirectory(), "Assets").Replace('\\', '/');
        public static string streamingAssetsPath => dataPath + "/StreamingAssets";
        public static string persistentDataPath => Path.Combine(Directory.GetCurrentDirectory(), "Library", "PersistentData").Replace('\\', '/');
        public static string temporaryCachePath => Path.Combine(Directory.GetCurrentDirectory(), "Temp").Replace('\\', '/');

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }
}
