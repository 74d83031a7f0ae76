/*
 * Static helpers for Unity asset bundles: they list a bundle's cached versions, newest data file
 * first, resolve a platform name from an editor-supplied delegate or the runtime platform, and
 * build a file URL into the streaming assets folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    public static class AssetBundlesUtility
    {
        /// <summary>
        /// Retrieves ordered list of cached versions.
        /// Sorted by date of last modification of the cached data file, newest first.
        /// </summary>
        public static List<Hash128> GetCachedVersions(string bundleName)
        {
            var cachedVersions = new List<Hash128>();
            Caching.GetCachedVersions(bundleName, cachedVersions);
            
            // A version whose data file is missing gets the earliest fallback time from
            // File.GetLastWriteTime, so it sorts last.
            return cachedVersions.OrderByDescending(version => 
            {
                return File.GetLastWriteTime(Path.Combine(
                    Caching.defaultCache.path
                    , $"{bundleName}/{version}/__data"));
            }).ToList();
        }

        private static Func<string> _getCurrentPlatformNameEditor = null; // supplied by editor code

        /// <summary>
        /// The delegate is invoked on every read, so its result is never cached here.
        /// </summary>
        public static string PlatformName => _getCurrentPlatformNameEditor != null
            ? _getCurrentPlatformNameEditor.Invoke() : GetCurrentPlatformName();

        private static string GetCurrentPlatformName()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    return "iOS";
                case RuntimePlatform.WebGLPlayer:
                    return "WebGL";
                case RuntimePlatform.WindowsPlayer:
                    return "Windows";
                case RuntimePlatform.OSXPlayer:
                    return "OSX";
                case RuntimePlatform.LinuxPlayer:
                    return "Linux";
                // Unmapped platforms use the enum name, so RuntimePlatform.Android yields
                // "Android".
                default:
                    return Application.platform.ToString();
            }
        }

        public static string GetStreamingFolder(string pathInStreamingFolder = "")
        {
            // Backslashes become forward slashes so Windows paths form a valid URL, and the
            // default empty argument yields the streaming folder itself.
            return $"file://{Path.Combine(Application.streamingAssetsPath, pathInStreamingFolder)}".Replace("\\", "/");
        }
    }
}
