/*
 * Adds a menu command that captures the game view to a path built from the Common/ScreenshotPath
 * setting, and seeds that setting with a default when the editor loads. After starting a capture,
 * it hooks an editor update callback that polls until the file appears or a counter runs out, then
 * logs the result and unhooks. A non-empty _requestedPath marks a pending request and blocks new
 * ones.
 */
using System.IO;
using UnityEditor;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    public class ScreenshotTool
    {
        /// <summary>
        /// Runs on editor load and seeds the setting only when it is absent, so edited paths
        /// survive reloads.
        /// </summary>
        [InitializeOnLoadMethod]
        public static void ConfigsInitializer()
        {
            if (!ConfigurationWindow.ValueExists("Common", "ScreenshotPath"))
            {
                ConfigurationWindow.SetValue("Common", "ScreenshotPath", "Screenshots/[s]_[t].png");
            }
        }

        /// <summary>
        /// Empty means no capture is pending.
        /// </summary>
        private static string _requestedPath = "";
        private static int _requestedFrame = 0;

        [MenuItem("Wonderland/Screenshot")]
        public static void SimpleScreenshot()
        {
            var screenshotPath = GetScreenshotPath();
            // A relative path is resolved against the process's current directory before the
            // folder is checked and created.
            string dir = Path.GetDirectoryName(Path.GetFullPath(screenshotPath));
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            if (Directory.Exists(dir))
            {
                string path = Path.GetFullPath(screenshotPath);
                ScreenCapture.CaptureScreenshot(path);

                RequestScreenshot(path);
            }
            else
            {
                Debug.LogError(dir + " not writable");
            }
        }

        /// <summary>
        /// All available keywords:
        ///  [s] -> Current resolution
        ///  [t] -> Tenths of a second since editor start
        /// </summary>
        private static string GetScreenshotPath()
        {
            var screenshotPath = ConfigurationWindow.GetString("Common", "ScreenshotPath");

            screenshotPath = screenshotPath.Replace("[s]", UnityEditor.UnityStats.screenRes);
            // Example for [t]: 12.34 seconds since startup becomes round(123.4) = 123.
            screenshotPath = screenshotPath.Replace("[t]", Mathf.RoundToInt((float)EditorApplication.timeSinceStartup * 10f).ToString());

            return screenshotPath;
        }

        private static void RequestScreenshot(string path)
        {
            if (_requestedPath.Length > 0)
            {
                Debug.LogWarning("A screenshot has already been requested");
            }
            else
            {
                if (!Application.isPlaying)
                {
                    Debug.Log("Hovering the game window to take the screenshot");
                }
                _requestedPath = path;
                _requestedFrame = 0;
                UnityEditor.EditorApplication.update += RequestScreenshotRoutine;
            }
        }

        private static void RequestScreenshotRoutine()
        {
            if (File.Exists(_requestedPath))
            {
                Debug.Log(_requestedPath);
                UnityEditor.EditorApplication.update -= RequestScreenshotRoutine;
                _requestedPath = "";
            }
            else
            {
                // Counts update callbacks, not rendered frames. After 20000 polls without the
                // file, the request is dropped and a new one may start.
                if (++_requestedFrame > 20000)
                {
                    Debug.LogError(_requestedPath + " timeout");
                    UnityEditor.EditorApplication.update -= RequestScreenshotRoutine;
                    _requestedPath = "";
                }
            }
        }
    }
}
