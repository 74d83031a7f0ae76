/*
 * Keeps a copy of asset bundles under the streaming assets folder in step with a remote server,
 * then hands the chosen location to AssetBundles.Init. The static Init resets the error log,
 * unloads all bundles, builds a manager and runs its instance Init, then maps Ready to an EStatus.
 * The instance Init waits for Unity's cache and reads bundle hashes from the local manifest
 * (InitLocal) and the remote one (InitNet). It then picks a route: with both it compares hashes
 * and runs Update when they differ; otherwise it uses local only, downloads or loads online, or
 * fails. Every step moves one shared static progress value, reported through Events together with
 * an EEvent stage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    public class ABStandardManager
    {
        /// <summary>
        /// Starts as a no-op lambda so Progress and SetProgress can invoke it without a null check;
        /// it receives the cumulative progress value, not the increment.
        /// </summary>
        public static Action<float, EEvent> Events = (float _, EEvent __) => { };

        private string _path;
        public bool Initialized { get; protected set; }
        public bool Uptodate { get; protected set; }
        public bool Ready { get; protected set; }
        public bool Fatal { get; protected set; }
        private string _url = "";

        /// <summary>
        /// Set by GetStatus after each static Init, so it reflects only the latest run.
        /// </summary>
        public static bool Ok { get; protected set; }
        /// <summary>
        /// Null unless Init was called with enableErrLogs, in which case Log appends; every static
        /// Init replaces the list, dropping earlier entries.
        /// </summary>
        public static List<KeyValuePair<EErr, String>> ErrLogs { get; protected set; }

        /// <summary>
        /// Adds to the shared value, while SetProgress overwrites it; Init mixes both, so
        /// increments land on top of whatever the last SetProgress fixed.
        /// </summary>
        private static void Progress(float add, EEvent ev)
        {
            ProgressValue += add;
            Events(ProgressValue, ev);
        }
        private static void SetProgress(float v, EEvent ev)
        {
            ProgressValue = v;
            Events(ProgressValue, ev);
        }
        public static float ProgressValue { get; protected set; }
        /// <summary>
        /// Rounds the 0..1 progress to a whole percent, e.g. 0.3 gives 30.
        /// </summary>
        public static int ProgressPercent { get { return Mathf.RoundToInt(ProgressValue * 100.0f); } }

        public static async Task<EStatus> Init(string path, bool enableErrLogs = false)
        {
            if (enableErrLogs)
                ErrLogs = new List<KeyValuePair<EErr, string>>();
            else
                ErrLogs = null;

            // Unloading with true also destroys objects already loaded from those bundles, so
            // nothing from an earlier session stays in memory.
            AssetBundle.UnloadAllAssetBundles(true);
            var abm = new ABStandardManager(path);
            await abm.Init();
            return GetStatus(abm);
        }
        public static async Task<EStatus> Init(string path, string url, bool enableErrLogs = false)
        {
            if (enableErrLogs)
                ErrLogs = new List<KeyValuePair<EErr, string>>();
            else
                ErrLogs = null;

            AssetBundle.UnloadAllAssetBundles(true);
            var abm = new ABStandardManager(path, url);
            await abm.Init();
            return GetStatus(abm);
        }
        private static void Log(EErr code, string desc)
        {
            if (ErrLogs == null)
                return;
            ErrLogs.Add(new KeyValuePair<EErr, string>(code, desc));
        }
        /// <summary>
        /// Only Ready decides the result; the Fatal flag is not read here.
        /// </summary>
        private static EStatus GetStatus(ABStandardManager abm)
        {
            if (abm.Ready)
            {
                Ok = true;
                return EStatus.Ok;
            }
            else
            {
                Ok = false;
                return EStatus.Error;
            }
        }
        /// <summary>
        /// Init enters at 0.32, the steps before the download add 0.08 to reach 0.40, the manifest
        /// download maps onto the next 0.1, and the bundles share 0.39. With 10 bundles each adds
        /// 0.039; skipped bundles add nothing, so the final SetProgress jumps to the full 0.39.
        /// </summary>
        private async Task Update()
        {
            Progress(0.01f, EEvent.CacheClearing);
            Caching.ClearCache();
            Progress(0.01f, EEvent.CacheCleared);

            if (!Directory.Exists(Path))
                Directory.CreateDirectory(Path);

            Progress(0.05f, EEvent.LocalCleared);
            Progress(0.01f, EEvent.Downloading);

            {
                // Captured once so the callback maps the request's 0..1 progress onto a fixed 0.1
                // range instead of piling up repeated additions.
                var preprogress = ProgressValue;
                void progress(float pr)
                {
                    SetProgress(preprogress + 0.1f * pr, EEvent.Downloading);
                }

                // The manifest bundle is loaded to list bundles and their names; its raw bytes are
                // fetched again below so they can be written to disk as the local manifest.
                var bundle = await AssetBundles.ExecuteBundleWebRequest(UnityEngine.Networking.UnityWebRequestAssetBundle.GetAssetBundle(System.IO.Path.Combine(Url, AssetBundlesUtility.PlatformName)), progress);
                var manifest = bundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
                Progress(0.0f, EEvent.Downloading);

                UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Get(System.IO.Path.Combine(Url, AssetBundlesUtility.PlatformName).Replace("\\", "/"));
                await www.SendWebRequest();
                byte[] manifestData;
                // An empty body counts as failure too; on every early return the manifest bundle
                // is unloaded first.
                if (www.result == UnityEngine.Networking.UnityWebRequest.Result.Success && www.downloadHandler.data.Length > 0)
                    manifestData = www.downloadHandler.data;
                else
                {
                    Fatal = true;
                    bundle.Unload(true);
                    return;
                }

                Progress(0.01f, EEvent.Downloading);
                var preprogress2 = ProgressValue;
                // With zero bundles the float division gives infinity, but then the loop body
                // never runs and the value is not used.
                var progressPerBundle = 0.39f / manifest.GetAllAssetBundles().Length;
                foreach (var bundleName in manifest.GetAllAssetBundles())
                {
                    // Rejects a bundle name that resolves outside Path, for instance one
                    // containing "..", and aborts the whole update as fatal.
                    if (!IsInsideFolder(Path, System.IO.Path.Combine(Path, bundleName)))
                    {
                        Fatal = true;
                        bundle.Unload(true);
                        return;
                    }

                    // Bundle names can hold subfolders, e.g. "ui/menu" gives "ui", which is
                    // created under Path before the file is written.
                    var dir = System.IO.Path.GetDirectoryName(bundleName);
                    var newdir = System.IO.Path.Combine(Path, dir);
                    if (!String.IsNullOrEmpty(dir) && !Directory.Exists(newdir))
                        Directory.CreateDirectory(newdir);

                    // Compares against the hashes read by InitLocal and InitNet, so only new or
                    // changed bundles are downloaded.
                    if (!BundleVersionEquals(bundleName))
                    {

                        www = UnityEngine.Networking.UnityWebRequest.Get(System.IO.Path.Combine(Url, bundleName).Replace("\\", "/"));
                        await www.SendWebRequest();
                        if (www.result == UnityEngine.Networking.UnityWebRequest.Result.Success && www.downloadHandler.data.Length > 0)
                        {
                            Debug.Log("Removing " + System.IO.Path.Combine(this.Path, bundleName));
                            // File.Delete does not throw when the file is absent, so a first
                            // download passes through here.
                            File.Delete(System.IO.Path.Combine(this.Path, bundleName));
                            System.IO.File.WriteAllBytes(System.IO.Path.Combine(this.Path, bundleName), www.downloadHandler.data);
                        }
                        else
                        {
                            Fatal = true;
                            bundle.Unload(true);
                            return;
                        }

                        Progress(progressPerBundle, EEvent.Downloading);
                    }
                }

                // The manifest is saved once every bundle it lists is, so that an update cut short is made again
                System.IO.File.WriteAllBytes(System.IO.Path.Combine(this.Path, AssetBundlesUtility.PlatformName), manifestData);
                SetProgress(preprogress2 + 0.39f, EEvent.Downloaded);
                bundle.Unload(true);
                // Set only after every bundle and the manifest are written.
                Uptodate = true;
            }
        }

        public ABStandardManager(string path)
        {
            // Stores the relative folder; the Path getter adds streamingAssetsPath and the
            // platform name.
            Path = path;
        }
        public ABStandardManager(string path, string url) : this(path)
        {
            Url = url;
        }
        public async Task Init()
        {
            // Resetting the four flags lets Init be run again on the same instance without stale
            // results.
            SetProgress(0.0f, EEvent.Initializing);

            Initialized = false;
            Uptodate = false;
            Ready = false;
            Fatal = false;

            // In simulation no files or network are touched; AssetBundles.Init gets an empty path.
            if (AssetBundles.Simulate)
            {
                await AssetBundles.Init("", 0);
                Initialized = true;
                Ready = true;
                SetProgress(0.90f, EEvent.SimulationSelected);
                SetProgress(1.0f, EEvent.Ready);
                return;
            }

            SetProgress(0.01f, EEvent.WaitForCaching);
            // Caching must be ready before InitLocal and InitNet; their small increments build on
            // 0.01 before the fixed jump to 0.3.
            await WaitForCaching();
            await InitLocal();
            await InitNet();
            Initialized = true;
            SetProgress(0.3f, EEvent.Initialized);

            // Removing before adding keeps a single handler registered when Init runs more than
            // once.
            if (Local)
            {
                UnityEngine.Application.quitting -= ApplicationQuitting;
                UnityEngine.Application.quitting += ApplicationQuitting;
            }

            if (Online && Local) //check for update
            {
                SetProgress(0.3f, EEvent.VersionChecking);
                // Both hash tables are set here, as Online and Local are both true, which
                // OnlineEqualsLocal requires.
                Uptodate = OnlineEqualsLocal();
                if (!Uptodate)
                {
                    SetProgress(0.32f, EEvent.Updating);
                    await Update();
                    if (Fatal)
                    {
                        Log(EErr.UpdateFailed, "The update could not be downloaded.");
                        SetProgress(1.0f, EEvent.FatalError);
                        return;
                    }
                    SetProgress(0.9f, EEvent.Updated);
                }
                try
                {
                    SetProgress(0.9f, EEvent.Caching);
                    // Given streamingAssetsPath plus _path, the folder above Path, which also
                    // carries the platform name.
                    await AssetBundles.Init(System.IO.Path.Combine(Application.streamingAssetsPath, _path), 0);
                    Ready = true;
                    SetProgress(1.0f, EEvent.Ready);
                }
                catch (Exception e)
                {
                    Fatal = true;
                    Log(EErr.UpdateFailed, e.ToString());
                    SetProgress(1.0f, EEvent.FatalError);
                }
            }
            else if (Local)
            {
                try
                {
                    SetProgress(0.9f, EEvent.Caching);
                    await AssetBundles.Init(System.IO.Path.Combine(Application.streamingAssetsPath, _path), 0);
                    Ready = true;
                    SetProgress(1.0f, EEvent.Ready);
                }
                catch (Exception e)
                {
                    Fatal = true;
                    Log(EErr.LocalAccess, e.ToString());
                    SetProgress(1.0f, EEvent.FatalError);
                }
            }
            else if (Online)
            {
                // With no local manifest LocalHash is null, so BundleVersionEquals fails for every
                // name and Update downloads the full set. If AssetBundles.Init on that folder
                // throws, the error is logged and the code falls through to loading straight from
                // _url.
                if (_path != null) //download
                {
                    SetProgress(0.32f, EEvent.Updating);
                    await Update();
                    SetProgress(0.9f, EEvent.Updated);
                    try
                    {
                        SetProgress(0.9f, EEvent.Caching);
                        await AssetBundles.Init(System.IO.Path.Combine(Application.streamingAssetsPath, _path), 0);
                        Ready = true;
                        SetProgress(1.0f, EEvent.Ready);
                        return;
                    }
                    catch (Exception e)
                    {
                        Log(EErr.UpdateFailed, e.ToString());
                    }
                }

                try
                {
                    SetProgress(0.6f, EEvent.Caching);
                    // Uses the raw _url, without the platform name that the Url getter appends.
                    await AssetBundles.Init(_url, 0);
                    Ready = true;
                    SetProgress(1.0f, EEvent.Ready);
                    return;
                }
                catch (Exception e)
                {
                    Log(EErr.OnlineAccess, e.ToString());
                }

                // Reached only when both the local-folder route and the direct URL route failed.
                Fatal = true;
                Log(EErr.NoAccess, "No access to online or Local data.");
                SetProgress(1.0f, EEvent.FatalError);
            }
            else
            {
                Fatal = true;
                Log(EErr.NoAccess, "No access to online or Local data.");
                SetProgress(1.0f, EEvent.FatalError);
            }
        }

        public async static Task WaitForCaching()
        {
            // Polls every 25 ms; there is no timeout, so it waits as long as the cache stays not
            // ready.
            while (!Caching.ready)
                await Task.Delay(25);
        }
        /// <summary>
        /// Registered only when a local copy exists; clears Unity's bundle cache on quit and
        /// reports progress 0 then 1.
        /// </summary>
        public static void ApplicationQuitting()
        {
            SetProgress(0.0f, EEvent.CacheClearing);
            Caching.ClearCache();
            SetProgress(1.0f, EEvent.CacheCleared);
        }

        public string Url
        {
            get
            {
                // Null for an empty or null _url, which InitNet treats as no server.
                if (String.IsNullOrEmpty(_url))
                    return null;

                // Appends the platform name and turns backslashes into slashes, e.g. "server/ab"
                // with platform "X" gives "server/ab/X"; callers add the platform name once more
                // for the manifest bundle.
                return System.IO.Path.Combine(_url, AssetBundlesUtility.PlatformName).Replace('\\', '/');
            }
            set { _url = value; }
        }
        public Dictionary<string, Hash128> OnlineHash { get; protected set; }
        public bool Online { get; protected set; }
        /// <summary>
        /// Success leaves Online true with every bundle hash from the remote manifest; no URL
        /// (+0.02), a thrown request or a null bundle (+0.04 each) leave Online false and
        /// OnlineHash null.
        /// </summary>
        public async Task InitNet()
        {
            if (Url == null)
            {
                Progress(0.02f, EEvent.AbortOnline);
                Online = false;
                OnlineHash = null;
                return;
            }

            AssetBundle bundle = null;
            try
            {
                bundle = await AssetBundles.ExecuteBundleWebRequest(UnityEngine.Networking.UnityWebRequestAssetBundle.GetAssetBundle(System.IO.Path.Combine(Url, AssetBundlesUtility.PlatformName)), null);
            }
            catch
            {
                Progress(0.04f, EEvent.AbortOnline);
                Online = false;
                OnlineHash = null;
                return;
            }

            if (bundle == null)
            {
                Progress(0.04f, EEvent.AbortOnline);
                Online = false;
                OnlineHash = null;
                return;
            }

            Progress(0.1f, EEvent.InitializeOnline);
            var manifest = bundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
            OnlineHash = GetHashList(manifest);
            // Unloading with false releases the bundle while keeping the manifest object already
            // read.
            bundle.Unload(false);
            Online = true;
            Progress(0.05f, EEvent.OnlineInitialized);
        }

        public string Path
        {
            get
            {
                if (_path == null)
                    return null;

                // Yields streamingAssetsPath/_path/platform, the folder Update fills.
                return System.IO.Path.Combine(Application.streamingAssetsPath, _path, AssetBundlesUtility.PlatformName);
            }
            set { _path = value; }
        }
        public Dictionary<string, Hash128> LocalHash { get; protected set; }
        public bool Local { get; protected set; }
        /// <summary>
        /// Reads the manifest at Path plus the platform name, the same file Update writes last, so
        /// its absence after an interrupted update counts as no local copy.
        /// </summary>
        public async Task InitLocal()
        {
            if (Path == null)
            {
                Progress(0.02f, EEvent.AbortLocal);
                Local = false;
                LocalHash = null;
                return;
            }

            var abPath = System.IO.Path.Combine(Path, AssetBundlesUtility.PlatformName);
            if (!File.Exists(abPath))
            {
                Progress(0.04f, EEvent.AbortLocal);
                Local = false;
                LocalHash = null;
                return;
            }
            var bundle = await AssetBundle.LoadFromFileAsync(abPath);

            if (bundle == null)
            {
                Progress(0.04f, EEvent.AbortLocal);
                Local = false;
                LocalHash = null;
                return;
            }

            Progress(0.1f, EEvent.InitializeLocal);
            var manifest = bundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
            LocalHash = GetHashList(manifest);
            // The hashes are already copied into LocalHash, so the bundle and its objects are
            // fully unloaded.
            bundle.Unload(true);
            Local = true;
            Progress(0.05f, EEvent.LocalInitialized);
        }

        /// <summary>
        /// The count check catches bundles removed online, which the per-key loop over OnlineHash
        /// alone would miss.
        /// </summary>
        public bool OnlineEqualsLocal()
        {
            if (OnlineHash.Count != LocalHash.Count)
                return false;

            foreach (var h in OnlineHash)
            {
                if (!BundleVersionEquals(h.Key))
                    return false;
            }

            return true;
        }
        private bool BundleVersionEquals(string key)
        {
            // The LocalHash null check lets Update compare names when no local manifest was
            // loaded.
            return LocalHash != null && LocalHash.ContainsKey(key) && OnlineHash.ContainsKey(key) && OnlineHash[key] == LocalHash[key];
        }
        /// <summary>
        /// A trailing separator is added to the root so "/a/bc" is not accepted under "/a/b"; the
        /// ordinal comparison is case-sensitive.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string candidate)
        {
            var root = System.IO.Path.GetFullPath(baseFolder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            var full = System.IO.Path.GetFullPath(candidate);
            return full.StartsWith(root, StringComparison.Ordinal);
        }
        /// <summary>
        /// Maps each bundle name in the manifest to its hash; these tables are what
        /// OnlineEqualsLocal and BundleVersionEquals compare.
        /// </summary>
        private Dictionary<string, Hash128> GetHashList(AssetBundleManifest manifest)
        {
            var result = new Dictionary<string, Hash128>();

            foreach (var bundleName in manifest.GetAllAssetBundles())
                result[bundleName] = manifest.GetAssetBundleHash(bundleName);

            return result;
        }

        public enum EErr
        {
            Unknown, UpdateFailed, LocalAccess, OnlineAccess, NoAccess
        }
        /// <summary>
        /// GetStatus returns only Error or Ok.
        /// </summary>
        public enum EStatus
        {
            None, Error, Ok
        }
        public enum EEvent
        {
            Initializing, SimulationSelected, WaitForCaching, VersionChecking, Initialized, Cleaning, Downloading, Downloaded, Updating, Updated, Ready, FatalError, Caching, CacheClearing, CacheCleared, LocalClearing, LocalCleared, LocalFilesDeleting, LocalFilesDeleted, LocalFilesNotFound, AbortLocal, AbortOnline, InitializeOnline, InitializeLocal, OnlineInitialized, LocalInitialized
        }
    }
}
