using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace EVLETEC.Wonderland
{
    /// <summary>
    /// <para>Built bundles from the Assets/AssetBundles folder.</para>
    /// <para>Use Init to connect to a CDN url (an example WebGL GCP CDN url: https://storage.googleapis.com/YOUR-BUCKET/AssetBundles/WebGL/)</para>
    /// <para>When in editor, set the Simulate flag to simulate assets loads from Assets project folder instead</para>
    /// </summary>
    public static class AssetBundles
    {
        private static float _bundleAccessDuration = 5; // In seconds

        /// <summary>
        /// Simulation hooks; each is invoked without a null check whenever Simulate is true.
        /// </summary>
        private static Func<Type, string, string, Object> _loadAssetSimulate = null;
        private static Func<Type, string, Object[]> _loadAllAssetsSimulate = null;
        private static Func<bool> _getSimulateInEditor = null;
        private static Func<string, string, LoadSceneMode, Task> _loadScene = null;

        /// <summary>
        /// Keyed by bundle name; an entry exists from the start of its load, with Bundle null until
        /// that load completes.
        /// </summary>
        private static Dictionary<string, LoadedBundle> _loadedBundles = new Dictionary<string, LoadedBundle>();
        private static CancellationTokenSource _unloadBundlesBGTaskToken = null;

        private static AssetBundleManifest _manifest = null;

        /// <summary>
        /// Clear the whole Unity asset bundle cache
        /// </summary>
        public static void ClearCache()
        {
            Caching.ClearCache();
        }

        /// <summary>
        /// Returns true if bundles are outdated (you need to call Patch() to update them)
        /// </summary>
        /// <param name="bundles">Check specific bundles (and all their dependencies) or null to check every bundle</param>
        public static bool CheckIfBundlesOutdated(string[] bundles = null)
        {
            if (Simulate) return false;
            if (!Initialized) throw new Exception("[AssetBundles] Not initialized.");
            // Checks the named bundles plus all their dependencies, or every bundle when none are
            // given; one missing cache entry for the manifest hash is enough.
            return (bundles == null || bundles.Length == 0 ? _manifest.GetAllAssetBundles() : bundles.SelectMany(n => _manifest.GetAllDependencies(n)).Concat(bundles).Distinct().ToArray())
                   .FirstOrDefault(b => !Caching.IsVersionCached(new CachedAssetBundle(b, _manifest.GetAssetBundleHash(b)))) != null;
        }

        /// <summary>
        /// Estimate the bundle size without downloading it
        /// </summary>
        /// <param name="bundleName"></param>
        private static async Task<long> GetRemoteBundleSize(string bundleName)
        {
            var url = Path.Combine(SourceURL, bundleName).Replace('\\', '/');
            var request = UnityWebRequest.Head(url);
            // For file: urls no request is sent; the size is read from disk.
            if (request.url.StartsWith("file:")) return new FileInfo(new Uri(request.url).LocalPath).Length;
            await request.SendWebRequest();
            if (!string.IsNullOrEmpty(request.error)) throw new Exception(string.Format("[AssetBundles] GetRemoteBundleSize error ({0}) {1}", request.url, request.error));
            int size;
            // Content-Length is parsed as int, so a size above int.MaxValue fails to parse and
            // throws.
            if (!int.TryParse(request.GetResponseHeader("Content-Length"), out size)) throw new Exception(string.Format("[AssetBundles] GetRemoteBundleSize error ({0}). Could not parse the size.", request.url));
            return size;
        }

        /// <summary>
        /// Download latest version of assetbundles
        /// </summary>
        /// <param name="bundleNames">Bundle names (only used bundles you downloaded), take care, provide dependencies explicitly. Null also works (you may need to add files manually).</param>
        /// <param name="startCallback">Notify when download starts (and provide the memory cost)</param>
        /// <param name="advancementCallback">Report advancement of download</param>
        public static async Task Patch(string[] bundleNames = null, Action<long> startCallback = null, Action<float> advancementCallback = null)
        {
            if (Simulate)
            {
                // In simulation the patch reports 100,000,000 bytes and advances from 0 to 1 over
                // 5 seconds in 50 ms steps.
                await Task.Delay(1000);
                if (startCallback != null) startCallback(100000000);
                var startTime = Time.unscaledTime;
                const int patchDuration = 5;
                do
                {
                    await Task.Delay(50);
                    if (advancementCallback != null) advancementCallback(Mathf.Clamp01((Time.unscaledTime - startTime) / patchDuration));
                } while (startTime + patchDuration > Time.unscaledTime);
                return;
            }

            string[] bundlesToDownload;

            // Get all dependencies for all bundles to patch
            if (bundleNames == null || bundleNames.Length == 0)
            {
                bundlesToDownload = _manifest.GetAllAssetBundles();
                Debug.LogFormat("[AssetBundles] Patch all bundles [{0}]", string.Join(", ", bundlesToDownload));
            }
            else
            {
                // Dependencies aren't included in bundleNames so we add them to the bundlesToDownload array
                bundlesToDownload = bundleNames.SelectMany(n => _manifest.GetAllDependencies(n)).Where(n => !bundleNames.Contains(n)).Distinct().ToArray();
                Debug.LogFormat("[AssetBundles] Patching bundles <b>[{0}]</b> with dependencies [{1}]", string.Join(", ", bundleNames), string.Join(", ", bundlesToDownload));
                Debug.LogFormat("[AssetBundles] After dependencies calculations, will download [{0}]", string.Join(", ", bundlesToDownload));

                // Add bundles in argument to the download list and remove duplicates in one batch
                bundlesToDownload = bundlesToDownload.Concat(bundleNames).Distinct().ToArray();
            }

            // Remove already downloaded files from bundlesToDownload
            bundlesToDownload = bundlesToDownload.Where(bundleName => !Caching.IsVersionCached(new CachedAssetBundle(bundleName, _manifest.GetAssetBundleHash(bundleName)))).ToArray();

            // Estimate bundles sizes to be able to give a reliable advancement
            var bundlesSizes = await Task.WhenAll(bundlesToDownload.Select(n => GetRemoteBundleSize(n)));
            var totalDownloadedOctets = bundlesSizes.Sum();
            var downloadedOctets = 0L;

            Debug.LogFormat("[AssetBundles] Total download size is {0} octets", totalDownloadedOctets);
            Debug.Log("[AssetBundles] Starting download...");

            if (startCallback != null) startCallback(totalDownloadedOctets);

            // Download bundles and unload them immediately (keeps them in cache if the CDN tells us there is a version in cache)
            for (var i = 0; i < bundlesToDownload.Length; i++)
            {
                var bundleSize = bundlesSizes[i];
                (await LoadBundleInternal(bundlesToDownload[i], stepAdvancement =>
                {
                    // Overall fraction by bytes: sizes 100, 200 and 300 give 600; halfway through
                    // the second bundle that is (100 + 100) / 600, about 0.33.
                    if (advancementCallback != null) advancementCallback(Mathf.Clamp01((downloadedOctets + bundleSize * stepAdvancement) / totalDownloadedOctets));
                })).Unload(false);
                downloadedOctets += bundleSize;
                Debug.LogFormat("[AssetBundles]         {0} {1} octets downloaded ({2}%)", bundlesToDownload[i], bundleSize, Mathf.CeilToInt((float)downloadedOctets / totalDownloadedOctets * 100));
            }
        }

        /// <summary>
        /// Waits for a UnityWebRequest and allows for the splitting of asset progress.
        /// </summary>
        /// <param name="request">The web request to fetch the assets.</param>
        /// <param name="advancementCallback">Progress of the download between 0 and 1</param>
        private static async Task<UnityWebRequest> ExecuteWebRequest(UnityWebRequest request, Action<float> advancementCallback = null)
        {
            if (advancementCallback == null) advancementCallback = a => { };
            advancementCallback(0);
            // An encoded backslash "%5C" in the url is turned into a path separator.
            request.url = request.url.Replace("%5C", "/");
            var requestAsyncOperation = request.SendWebRequest();
            var responseHeadersAcquaired = false;
            var contentLength = 0;
            while (!requestAsyncOperation.isDone && (responseHeadersAcquaired = request.GetResponseHeaders() != null) == false) await Awaiters.NextFrame;
            int.TryParse(request.GetResponseHeader("Content-Length"), out contentLength);
            while (!requestAsyncOperation.isDone)
            {
                await Awaiters.NextFrame;
                // For example 1,250,000 of 5,000,000 bytes reports 0.25; without a length Unity's
                // downloadProgress is used.
                advancementCallback(contentLength == 0 ? request.downloadProgress : (float)request.downloadedBytes / contentLength);
            }
            if (!string.IsNullOrEmpty(request.error)) throw new Exception(string.Format("[AssetBundles] WebRequest error ({0}): {1} - URL: {2}", request.responseCode, request.error, request.url));
            advancementCallback(1);
            return request;
        }

        /// <summary>
        /// Exectute a WebRequest. Throwns an exception when the requested content is not an AssetBundle.
        /// </summary>
        /// <param name="request">The web request to fetch the assets.</param>
        /// <param name="advancementCallback">Progress of the download between 0 and 1</param>
        /// <returns></returns>
        public static async Task<AssetBundle> ExecuteBundleWebRequest(UnityWebRequest request, Action<float> advancementCallback = null)
        {
            var response = await ExecuteWebRequest(request, advancementCallback);
            var bundle = DownloadHandlerAssetBundle.GetContent(response);
            if (bundle == null) throw new Exception("Could not load AssetBundle at url: " + request.url);
            return bundle;
        }

        /// <summary>
        /// Bundle access time before they are removed from memory when not used.
        /// </summary>
        public static float BundleAccessDuration
        {
            get { return _bundleAccessDuration; }
            // Negative values are stored as 0, making idle bundles eligible at the next sweep.
            set { _bundleAccessDuration = Mathf.Max(0, value); }
        }

        /// <summary>
        /// Load a bundle and in the meantime the bundles it depends on.
        /// </summary>
        /// <param name="name">Name of the bundle to load</param>
        /// <param name="advancementCallback">Progress of the download between 0 and 1</param>
        private static async Task<AssetBundle> LoadBundleInternal(string name, Action<float> advancementCallback = null)
        {
            var url = Path.Combine(SourceURL, name).Replace('\\', '/');
            var cachedBundle = new CachedAssetBundle(name, _manifest.GetAssetBundleHash(name));
            // Unity serves the bundle from cache when a version with this hash is present and
            // downloads it otherwise; crc 0 skips the CRC check.
            var result = await ExecuteBundleWebRequest(UnityWebRequestAssetBundle.GetAssetBundle(url, cachedBundle, 0), advancementCallback);
            // Keeps only the version just loaded for this name in the cache.
            Caching.ClearOtherCachedVersions(cachedBundle.name, cachedBundle.hash);
            return result;
        }

        /// <summary>
        /// Load the assetbundle to the memory
        /// </summary>
        public static async Task LoadBundle(string bundleName)
        {
            if (Simulate) return;

            if (!Initialized) throw new Exception("[AssetBundles] Not initialized !");

            if (!_loadedBundles.ContainsKey(bundleName))
            {
                var dependencies = _manifest.GetAllDependencies(bundleName);

                // LoadedBundle objects are added to the dictionary and the Bundle member will be defined at the end.
                //   LoadedBundle.RefCount is increased every time the LoadBundle() method is called (+1 for the main asset and +1 for all dependencies).
                //   LoadedBundle.IsWaitingForDependencies is used to tell if LoadBundle() has been called and is still running.
                var bundlesToLoad = new[] { bundleName }.Concat(dependencies.Where(m => !_loadedBundles.ContainsKey(m))).ToList();
                // Placeholder entries go in before the first await, so a concurrent call for the
                // same bundle takes the waiting branch instead of loading it twice.
                bundlesToLoad.ForEach(b => _loadedBundles.Add(b, new LoadedBundle()));
                // +1 for the requested bundle and +1 for each direct dependency of every bundle
                // loaded here. With A needing B and B needing C, nothing loaded, A, B and C each
                // get 1; if B and C are already loaded, only A and B gain 1, since C is held
                // through B.
                new[] { bundleName }.Concat(bundlesToLoad.SelectMany(b => _manifest.GetDirectDependencies(b))).ToList().ForEach(b => _loadedBundles[b].RefCount++);

                Debug.LogFormat("[AssetManager] Loading bundle: <b>{0}</b>", bundleName);
                Debug.LogFormat("[AssetManager] All dependencies: [{0}]", string.Join(", ", dependencies));
                Debug.LogFormat("[AssetManager] Bundle that will be loaded: <b>[{0}]</b>", string.Join(", ", bundlesToLoad));
                try
                {
                    foreach (var bundle in bundlesToLoad)
                    {
                        var result = await LoadBundleInternal(bundle);

                        // The LoadedBundle was created in this method before calling the LoadBundleInternal method.
                        //   We must set its reference for all other concurrent calls already waiting for this bundle to be loaded
                        _loadedBundles[bundle].Bundle = result;

                        // Now we check if all dependencies of the bundles we have loaded have also been loaded
                        foreach (var loadedBundle in bundlesToLoad)
                            _loadedBundles[loadedBundle].IsWaitingForDependencies = !string.IsNullOrEmpty(_manifest.GetAllDependencies(bundleName).FirstOrDefault(b => _loadedBundles[b].Bundle == null));
                    }

                    // Dependencies that concurrent calls are still loading
                    while (dependencies.Any(b => _loadedBundles[b].Bundle == null)) await Awaiters.NextFrame;
                    bundlesToLoad.ForEach(b => _loadedBundles[b].IsWaitingForDependencies = false);
                }
                catch
                {
                    Debug.LogFormat("[AssetBundles] Error while loading bundle <b>{0}</b>.", bundleName);
                    // Removes the entries this call created and releases their direct
                    // dependencies; callers waiting on them throw at the ContainsValue check.
                    bundlesToLoad.ForEach(b => UnloadBundleInternal(b));
                    throw;
                }
            }
            else
            {
                LoadedBundle lb;
                _loadedBundles.TryGetValue(bundleName, out lb);
                if (lb == null) throw new Exception("Error while waiting for bundle " + bundleName + " to load.");
                while (lb.IsWaitingForDependencies)
                {
                    await Awaiters.NextFrame;
                    // The entry is compared by reference, so a removed and recreated entry for the
                    // same name also ends the wait with an exception.
                    if (!_loadedBundles.ContainsValue(lb)) throw new Exception("Error while waiting for bundle " + bundleName + " to load.");
                }
                // Only the named bundle is counted; its dependencies are already held through its
                // own load.
                lb.RefCount++;
            }
        }

        private static void StartUnloadBundlesBGTask()
        {
            _unloadBundlesBGTaskToken = new CancellationTokenSource();
            UnloadUnusedBundles(_unloadBundlesBGTaskToken.Token).WrapErrors();
        }

        private static void StopUnloadBundlesBGTask()
        {
            if (_unloadBundlesBGTaskToken == null) return;
            _unloadBundlesBGTaskToken.Cancel();
            _unloadBundlesBGTaskToken.Dispose();
            _unloadBundlesBGTaskToken = null;
        }

        private static async Task UnloadUnusedBundles(CancellationToken ct)
        {
            var bundlesToUnload = new List<string>();
            while (true)
            {
                bundlesToUnload.Clear();
                // With a 5 s duration, a bundle whose count reached 0 at t = 10 becomes eligible
                // at t = 15 and goes at the next sweep, within about a second.
                foreach (var item in _loadedBundles) if (item.Value.RefCount == 0 && item.Value.LastUsedTime + BundleAccessDuration <= Time.unscaledTime) bundlesToUnload.Add(item.Key);
                // Names are collected first because UnloadBundleInternal removes entries, and the
                // dictionary cannot change while it is enumerated.
                bundlesToUnload.ForEach(b => UnloadBundleInternal(b));
                // Checked after each sweep, so the task ends within about a second of Cancel.
                if (ct.IsCancellationRequested) break;
                await Task.Delay(1000);
            }
        }

        /// <summary>
        /// <para>Unload all bundles that are necessary to load this bundle.</para>
        /// <para>Bundles that are no longer used stays in memory for a max time of BundleAccessTime in seconds before being unloaded.</para>
        /// </summary>
        /// <param name="name">Name of the bundle to unload</param>
        public static void UnloadBundle(string name)
        {
            LoadedBundle b;
            // Only releases a reference; the background sweep unloads the bundle later. Unknown
            // names are ignored.
            if (_loadedBundles.TryGetValue(name, out b)) b.RefCount -= 1;
        }

        /// <summary>
        /// Unload a bundle and all its dependencies
        /// </summary>
        /// <param name="name"></param>
        public static void UnloadBundleInternal(string name)
        {
            LoadedBundle b;
            if (_loadedBundles.TryGetValue(name, out b))
            {
                // Unload(false) keeps objects already loaded from the bundle alive.
                if (b.Bundle != null) b.Bundle.Unload(false);
                Debug.Log("Unload bundle " + name + " at " + Time.unscaledTime);
                _loadedBundles.Remove(name);
                // Dependencies are released, not unloaded, so each goes only once its own count
                // reaches 0 and the idle time passes.
                foreach (var dependency in _manifest.GetDirectDependencies(name)) UnloadBundle(dependency);
            }
        }

        /// <summary>
        /// Unload all bundles whatever their reference count is
        /// </summary>
        public static void ForceUnloadAllBundles(bool unloadLoadedObjects)
        {
            // Reference counts are ignored and no dependency is released one by one.
            foreach (var lb in _loadedBundles) if (lb.Value.Bundle != null) lb.Value.Bundle.Unload(unloadLoadedObjects);
            _loadedBundles.Clear();
        }

        /// <summary>
        /// Load an asset from a previously loaded bundle. Will automatically load the asset if necessary. Be sure to call UnloadBundle when you don't need it anymore.
        /// </summary>
        /// <typeparam name="T">Type of the asset to load</typeparam>
        /// <param name="asset">Bundled asset to load</param>
        /// <returns>Null if asset is not found</returns>
        public static Task<T> LoadAsset<T>(BundledAsset asset) where T : Object
        {
            return LoadAsset<T>(asset.Bundle, asset.Asset);
        }

        /// <summary>
        /// Load an asset from a previously loaded bundle. Will automatically load the asset if necessary. Be sure to call UnloadBundle when you don't need it anymore.
        /// </summary>
        /// <typeparam name="T">Type of the asset to load</typeparam>
        /// <param name="bundleName">Bundle that contains this asset</param>
        /// <param name="assetName">Asset name</param>
        /// <returns>Null if asset is not found</returns>
        public static async Task<T> LoadAsset<T>(string bundleName, string assetName) where T : Object
        {
            try
            {
                if (Simulate) return _loadAssetSimulate(typeof(T), bundleName, assetName) as T;

                await LoadBundle(bundleName);
                // The bundle is pinned by LoadBundle; the finally gives that count back even when
                // loading throws.
                var asset = await _loadedBundles[bundleName].Bundle.LoadAssetAsync<T>(assetName) as T;
                if (asset == null) throw new Exception(string.Format("Failed to load asset <b>{0}</b> of type <b>{1}</b> from bundle <b>{2}</b>", assetName, typeof(T).Name, bundleName));
                return asset;
            }
            finally
            {
                UnloadBundle(bundleName);
            }
        }

        /// <summary>
        /// Load all assets of this type from a previously loaded bundle. Will automatically load the asset if necessary. Be sure to call UnloadBundle when you don't need it anymore.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="bundleName"></param>
        public static async Task<T[]> LoadAllAssets<T>(string bundleName) where T : Object
        {
            if (Simulate) return _loadAllAssetsSimulate(typeof(T), bundleName).Cast<T>().ToArray();

            try
            {
                await LoadBundle(bundleName);
                var result = _loadedBundles[bundleName].Bundle.LoadAllAssetsAsync<T>();
                await result;
                if (result.allAssets == null) throw new Exception(string.Format("Failed to load all assets of type <b>{0}</b> from bundle <b>{1}</b>", typeof(T).Name, bundleName));
                return result.allAssets.Cast<T>().ToArray();
            }
            finally
            {
                UnloadBundle(bundleName);
            }
        }

        /// <summary>
        /// Load a scene from an asset bundle
        /// </summary>
        /// <param name="asset">Asset to load in the bundle</param>
        /// <param name="additive">Load the scene additively</param>
        public static Task LoadScene(BundledAsset asset, bool additive = false)
        {
            return LoadScene(asset.Bundle, asset.Asset, additive);
        }

        /// <summary>
        /// Load a scene from an asset bundle
        /// </summary>
        /// <param name="bundle">Bundle that contains the scene</param>
        /// <param name="scene">Scene asset name</param>
        /// <param name="additive">Load the scene additively</param>
        public static async Task LoadScene(string bundle, string scene, bool additive = false)
        {
            var mode = additive ? LoadSceneMode.Additive : LoadSceneMode.Single;
            if (Simulate) await AssetBundles._loadScene(bundle, scene, mode);
            else
            {
                await LoadBundle(bundle);
                var result = await SceneManager.LoadSceneAsync(scene, mode);
                // The bundle is released once the scene has loaded and then follows the idle
                // sweep.
                UnloadBundle(bundle);
                if (!result.isDone) throw new Exception(string.Format("[AssetBundles] Failed to load scene {0} from AssetBundle {1}", scene, bundle));
            }
        }

        /// <summary>
        /// Unload a scene
        /// </summary>
        public static Task UnloadScene(BundledAsset scene)
        {
            return UnloadScene(scene.Asset);
        }

        /// <summary>
        /// Unload a scene
        /// </summary>
        public static async Task UnloadScene(string scene)
        {
            var result = await SceneManager.UnloadSceneAsync(scene);
            if (!result.isDone) throw new Exception(string.Format("[AssetBundles] Failed to unload scene {0}", scene));
        }

        /// <summary>
        /// Indicate if AssetBundles connection has been init
        /// </summary>
        public static bool Initialized
        {
            get;
            private set;
        }

        /// <summary>
        /// Server URL
        /// </summary>
        public static string SourceURL
        {
            get;
            private set;
        }

        /// <summary>
        /// Emulate the loading of AssetBundles from the Assets folder. Editor only.
        /// </summary>
        public static bool Simulate
        {
            // Always false outside the editor; in the editor it calls _getSimulateInEditor, which
            // must be assigned first.
            get { return Application.isEditor ? _getSimulateInEditor() : false; }
        }

        /// <summary>
        /// Connect to the server hosting the bundles and load the manifest
        /// </summary>
        /// <param name="sourceUrl">Root url of the bundles (the platform folder is appended)</param>
        /// <param name="manifestVersion">Version of the manifest bundle to use from cache, 0 to always download it</param>
        /// <param name="forceDownloadManifest">Clear the cached manifest before downloading it</param>
        public static async Task Init(string sourceUrl, uint manifestVersion = 0, bool forceDownloadManifest = false)
        {
            if (Initialized)
            {
                Debug.LogWarning("[AssetBundles] Already initialized. You might want to call Reset() if you are trying to initialize for another url");
                return;
            }

            if (Simulate)
            {
                Initialized = true;
                Debug.Log("[AssetBundles] Init - Simulation");
                return;
            }

            // SourceURL is sourceUrl with the platform folder appended; an empty sourceUrl leaves
            // it "".
            SourceURL = string.IsNullOrEmpty(sourceUrl) ? "" : Path.Combine(sourceUrl, AssetBundlesUtility.PlatformName).Replace('\\', '/');
            Debug.LogFormat("[AssetBundles] Init - Server [{0}]", sourceUrl);

            while (!Caching.ready) await Task.Delay(25);

            if (forceDownloadManifest) Caching.ClearAllCachedVersions(AssetBundlesUtility.PlatformName);

            // The manifest bundle is named after the platform, so its url ends in
            // <platform>/<platform>.
            var platformBundleUrl = Path.Combine(SourceURL, AssetBundlesUtility.PlatformName);
            // Version 0 requests the manifest without the cache; any other version is cached under
            // that number.
            var manifestBundle = await ExecuteBundleWebRequest(manifestVersion == 0 ? UnityWebRequestAssetBundle.GetAssetBundle(platformBundleUrl) : UnityWebRequestAssetBundle.GetAssetBundle(platformBundleUrl, manifestVersion, 0));
            _manifest = manifestBundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
            // Unload(false) keeps _manifest alive after its bundle is released.
            manifestBundle.Unload(false);
            if (_manifest == null) throw new Exception("[AssetBundles] Failed to load AssetBundleManifest from bundle " + platformBundleUrl);

            // Set only once the manifest has loaded; an exception above leaves Init callable
            // again.
            Initialized = true;
            StartUnloadBundlesBGTask();
        }

        /// <summary>
        /// Unload every bundle and forget the current server so that Init can be called again
        /// </summary>
        /// <param name="unloadLoadedObjects">Also unload the objects loaded from the bundles</param>
        public static void Reset(bool unloadLoadedObjects = false)
        {
            // The sweep is stopped first so it cannot unload entries while they are being cleared.
            StopUnloadBundlesBGTask();
            ForceUnloadAllBundles(unloadLoadedObjects);
            _manifest = null;
            SourceURL = null;
            Initialized = false;
        }

        private class LoadedBundle
        {
            public AssetBundle Bundle;
            private int _refCount = 0;

            public float LastUsedTime { get; protected set; }
            public int RefCount
            {
                get { return _refCount; }
                set
                {
                    _refCount = value;
                    // Every count change, up or down, restarts the idle timer used by the sweep.
                    LastUsedTime = Time.unscaledTime;
                }
            }
            /// <summary>
            /// True until the loading call clears it, so callers that find the entry wait for that
            /// load.
            /// </summary>
            public bool IsWaitingForDependencies = true;
        }
    }
}
