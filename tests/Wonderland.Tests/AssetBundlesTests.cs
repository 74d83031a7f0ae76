/*
 * Tests the AssetBundles loader and ABStandardManager end to end against bundle sets written as
 * small JSON files, reached either as a folder path or URL or through a loopback HTTP server that
 * records every request. Most tests write a set with WriteSet, initialize AssetBundles on a
 * source, then patch, load or unload, and wait with Run, Until or Done until the engine has
 * finished the task. AssetBundles and ABStandardManager are static, so Dispose puts back
 * everything a test may change and stops the server; without that, one test's initialization,
 * cache or callbacks would leak into the next. The last tests cover editor simulation from .meta
 * bundle labels, the AssetBundles menu items and the asset field drawers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using EVLETEC.Wonderland;
using UnityEditor;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Wonderland.Tests
{
    /// <summary>
    /// ProjectDir, Logs, Until, Done and Play are inherited from EngineTest; the constructor turns
    /// editor simulation off, so bundles are read from files unless a test turns it back on.
    /// </summary>
    public class AssetBundlesTests : EngineTest
    {
        // Serves a folder on a free loopback port and keeps the requests it got ("GET /Linux/env").
        sealed class Server : IDisposable
        {
            readonly HttpListener _listener = new HttpListener();
            readonly Thread _thread;
            public readonly string Url;
            /// <summary>
            /// Filled on the listener thread, so reads go through a lock on this list, as Got does.
            /// </summary>
            public readonly List<string> Requests = new List<string>();

            public Server(string root)
            {
                // Binding port 0 makes the OS choose a free loopback port; the probe is stopped so
                // HttpListener can take that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
                probe.Stop();
                _listener.Prefixes.Add(Url);
                _listener.Start();
                _thread = new Thread(() =>
                {
                    try
                    {
                        // Closing the listener makes GetContext throw; the empty catch then ends
                        // the thread, which lets Dispose's Join return.
                        while (true)
                        {
                            var c = _listener.GetContext();
                            // Entries look like "GET /Linux/env", which is the form the tests
                            // compare against.
                            lock (Requests) Requests.Add(c.Request.HttpMethod + " " + c.Request.Url.AbsolutePath);
                            // The URL path maps onto the served folder, e.g. "/Linux/env" becomes
                            // root/Linux/env; a missing file answers 404.
                            var file = Path.Combine(root, c.Request.Url.AbsolutePath.TrimStart('/'));
                            if (!File.Exists(file)) c.Response.StatusCode = 404;
                            else
                            {
                                var data = File.ReadAllBytes(file);
                                c.Response.ContentLength64 = data.Length;
                                // A HEAD reply carries only Content-Length, so a client can learn
                                // a bundle's size without downloading it.
                                if (c.Request.HttpMethod == "GET") c.Response.OutputStream.Write(data, 0, data.Length);
                            }
                            c.Response.Close();
                        }
                    }
                    catch (Exception) { }
                });
                _thread.Start();
            }

            /// <summary>
            /// Returns a snapshot taken under the lock, in arrival order, of the requests whose
            /// method matches.
            /// </summary>
            public string[] Got(string method) { lock (Requests) return Requests.Where(r => r.StartsWith(method)).ToArray(); }

            public void Dispose()
            {
                // Close comes first: Join alone would wait forever on a thread blocked in
                // GetContext.
                _listener.Close();
                _thread.Join();
            }
        }

        const string SimulateKey = "EVLETEC.Wonderland.AssetBundles.SimulateInEditor";
        Server _server;
        /// <summary>
        /// The platform folder name used for every path of a set; the simulation test asserts it is
        /// "Linux".
        /// </summary>
        static string P => AssetBundlesUtility.PlatformName;

        public AssetBundlesTests()
        {
            EditorPrefs.SetBool(SimulateKey, false);
        }

        /// <summary>
        /// Reset(true), the access duration back to 5, all loaded bundles unloaded and a no-op
        /// event callback restore the shared static state before the base class cleans up.
        /// </summary>
        public override void Dispose()
        {
            AssetBundles.Reset(true);
            AssetBundles.BundleAccessDuration = 5;
            AssetBundle.UnloadAllAssetBundles(true);
            ABStandardManager.Events = (_, __) => { };
            _server?.Dispose();
            base.Dispose();
        }

        // A bundle set under root/<P>: the manifest, common, env (needs common) and extra.
        static string WriteSet(string root, string envHash = "e1")
        {
            // Everything goes under root/P, so the manifest bundle, named after the platform, sits
            // at root/P/P.
            var dir = Path.Combine(root, P);
            Directory.CreateDirectory(dir);
            // Single quotes are turned into double quotes, which keeps the JSON literals readable
            // in C#.
            void Write(string name, string json) => File.WriteAllText(Path.Combine(dir, name), json.Replace('\'', '"'));
            // envHash lets a test publish a new version of env alone, as the StandardManager tests
            // do with e1 then e2; only env depends on common.
            Write(P, "{'assets': [{'name': 'AssetBundleManifest', 'type': 'AssetBundleManifest'}], 'bundles': [{'name': 'common', 'hash': 'c1'}, " +
                     "{'name': 'env', 'hash': '" + envHash + "', 'dependencies': ['common']}, {'name': 'extra', 'hash': 'a1'}]}");
            Write("common", "{'assets': [{'name': 'Stone', 'type': 'Material'}]}");
            Write("env", "{'assets': [{'name': 'Rock', 'type': 'GameObject'}, {'name': 'Sky', 'type': 'Texture2D'}, {'name': 'Wind', 'type': 'AudioClip'}]}");
            // "{}" is 2 bytes, which is where the "extra 2 octets downloaded" log and the "+ 2" in
            // the size totals come from.
            Write("extra", "{}");
            return root;
        }

        /// <summary>
        /// Each read rewrites the files and returns the same root, so writing Set inside an
        /// expression also restores any file a test changed by hand.
        /// </summary>
        string Set => WriteSet(Path.Combine(ProjectDir, "Set"));

        static long Size(string root, string bundle) => new FileInfo(Path.Combine(root, P, bundle)).Length;

        /// <summary>
        /// Until pumps the engine until the task completes; GetAwaiter().GetResult() then rethrows
        /// the task's own exception instead of an AggregateException, so the message checks see the
        /// loader's text.
        /// </summary>
        void Run(Task task)
        {
            Until(() => task.IsCompleted);
            task.GetAwaiter().GetResult();
        }

        [Fact]
        public void PatchesThenLoadsFromAFolderUrl()
        {
            var root = Set;
            var url = new Uri(root).AbsoluteUri;
            // The streaming folder is given as a file URI under Application.streamingAssetsPath.
            Assert.Equal(new Uri(Path.Combine(Application.streamingAssetsPath, "Set")).AbsoluteUri, AssetBundlesUtility.GetStreamingFolder("Set"));
            Run(AssetBundles.Init(url));
            Assert.True(AssetBundles.Initialized);
            // A folder URI has no trailing slash, so the platform folder is joined with "/".
            Assert.Equal(url + "/" + P, AssetBundles.SourceURL);
            Assert.True(AssetBundles.CheckIfBundlesOutdated(new[] { "env" }));

            long total = 0;
            var progress = new List<float>();
            Run(AssetBundles.Patch(new[] { "env" }, t => total = t, progress.Add));
            // Patching env also downloads its dependency common, so the reported total is both
            // sizes; extra was not requested.
            Assert.Equal(Size(root, "env") + Size(root, "common"), total);
            Assert.Equal(1f, progress.Last());
            Assert.False(AssetBundles.CheckIfBundlesOutdated(new[] { "env" }));
            // With no bundle names the check covers the whole set, and extra is still not cached.
            Assert.True(AssetBundles.CheckIfBundlesOutdated());
            // The cache entry is named after the bundle and its manifest hash, parsed as a
            // Hash128.
            Assert.True(File.Exists($"{Caching.defaultCache.path}/env/{Hash128.Parse("e1")}/__data"));

            // Patched bundles come from the cache.
            File.Delete(Path.Combine(root, P, "env"));
            Assert.Equal("Rock", Done(AssetBundles.LoadAsset<GameObject>("env", "Rock")).name);
            Assert.Equal(new[] { "Sky" }, Done(AssetBundles.LoadAllAssets<Texture2D>("env")).Select(t => t.name));
        }

        [Fact]
        public void PatchesFromAServerAndKeepsTheCache()
        {
            _server = new Server(Set);
            Run(AssetBundles.Init(_server.Url));
            var starts = new List<long>();
            Run(AssetBundles.Patch(null, starts.Add));
            // Patch(null) means every bundle, each sized by a HEAD request; the order of the
            // requests is not fixed, so they are sorted before comparing.
            Assert.Equal(new[] { "HEAD /{0}/common", "HEAD /{0}/env", "HEAD /{0}/extra" }.Select(r => string.Format(r, P)), _server.Got("HEAD").OrderBy(r => r));
            Assert.Contains(Logs, l => l.StartsWith("[AssetBundles]         extra 2 octets downloaded"));

            AssetBundles.Reset();
            Run(AssetBundles.Init(_server.Url));
            Run(AssetBundles.Patch(null, starts.Add));
            Assert.Equal("Rock", Done(AssetBundles.LoadAsset<GameObject>("env", "Rock")).name);
            // The first patch reports common + env + extra (2 bytes) and the second reports 0, as
            // the cache already holds every bundle.
            Assert.Equal(new long[] { Size(Set, "common") + Size(Set, "env") + 2, 0 }, starts);
            // The second Init fetches only the manifest again; no bundle is downloaded twice, and
            // loading env is served from the cache.
            Assert.Equal(new[] { $"GET /{P}/{P}", $"GET /{P}/common", $"GET /{P}/env", $"GET /{P}/extra", $"GET /{P}/{P}" }, _server.Got("GET"));
        }

        [Fact]
        public void LoadedBundlesAreCountedThenUnloadedWhenIdle()
        {
            Run(AssetBundles.Init(Set));
            // A zero access duration lets an unused bundle unload as soon as the loader checks,
            // which makes the unloads below quick to observe.
            AssetBundles.BundleAccessDuration = 0;
            Run(AssetBundles.LoadBundle("env"));
            Assert.Equal("Wind", Done(AssetBundles.LoadAsset<AudioClip>(new BundledAsset("env", "Wind"))).name);
            Assert.Equal("Stone", Done(AssetBundles.LoadAsset<Material>("common", "Stone")).name);
            // Even with that zero duration, env and common loaded through LoadBundle are kept for
            // 1.5 s, because that load still counts as in use.
            EngineHost.RunUntil(() => false, 1.5f);
            Assert.DoesNotContain(Logs, l => l.StartsWith("Unload bundle"));

            // The bundle holds the scene; once released, it goes, then its dependency.
            Run(AssetBundles.LoadScene("env", "Forest", true));
            Assert.True(SceneManager.GetSceneByName("Forest").isLoaded);
            Run(AssetBundles.UnloadScene("Forest"));
            Assert.False(SceneManager.GetSceneByName("Forest").isLoaded);
            AssetBundles.UnloadBundle("env");
            Until(() => Logs.Any(l => l.StartsWith("Unload bundle common")), 4);
            // env must unload before common, the bundle it depends on.
            Assert.True(Logs.FindIndex(l => l.StartsWith("Unload bundle env")) < Logs.FindIndex(l => l.StartsWith("Unload bundle common")));
        }

        [Fact]
        public void LoadsAndReleasesOfIndirectDependenciesBalance()
        {
            var root = Set;
            var manifest = Path.Combine(root, P, P); // extra -> env -> common
            // Matching extra's hash "a1" adds a dependency on env, giving the chain extra, env,
            // common.
            File.WriteAllText(manifest, File.ReadAllText(manifest).Replace("\"a1\"", "\"a1\", \"dependencies\": [\"env\"]"));
            Run(AssetBundles.Init(root));
            AssetBundles.BundleAccessDuration = 0;
            Run(AssetBundles.LoadBundle("env"));
            Run(AssetBundles.LoadBundle("extra"));
            AssetBundles.UnloadBundle("env");
            AssetBundles.UnloadBundle("extra");
            // common is held directly through env and again through extra's dependency on env; it
            // unloads only if every load is matched by a release.
            Until(() => Logs.Any(l => l.StartsWith("Unload bundle common")), 6);
        }

        [Fact]
        public void ConcurrentLoadsWaitForASharedDependency()
        {
            var root = Set;
            var manifest = Path.Combine(root, P, P); // extra -> common, as env
            // extra now depends on common as env does, so two loads started together both wait on
            // the same common.
            File.WriteAllText(manifest, File.ReadAllText(manifest).Replace("\"a1\"", "\"a1\", \"dependencies\": [\"common\"]"));
            Run(AssetBundles.Init(root));
            Run(Task.WhenAll(AssetBundles.LoadBundle("env"), AssetBundles.LoadBundle("extra")));
            // Loading extra a second time, after the shared wait has finished, must still succeed.
            Run(AssetBundles.LoadBundle("extra"));
        }

        [Fact]
        public void AFailedLoadLeavesNothingBehind()
        {
            var root = Set;
            var env = Path.Combine(root, P, "env");
            // With env moved away, any load of it fails with a request error.
            File.Move(env, env + ".away");
            Run(AssetBundles.Init(root));
            var first = AssetBundles.LoadBundle("env");
            // The second call joins the load already in flight and reports the wait error, while
            // the first task itself fails.
            Assert.Contains("Error while waiting for bundle env", Assert.ThrowsAny<Exception>(() => Run(AssetBundles.LoadBundle("env"))).Message);
            Assert.True(first.IsFaulted);
            // Run twice, so each attempt makes a fresh request rather than returning a failure
            // kept from before.
            for (int i = 0; i < 2; i++)
                Assert.Contains("WebRequest error", Assert.ThrowsAny<Exception>(() => Done(AssetBundles.LoadAsset<GameObject>("env", "Rock"))).Message);
            File.Move(env + ".away", env);
            // Once the file is back, the same bundle loads, so nothing from the failed attempts
            // remained.
            Assert.Equal("Rock", Done(AssetBundles.LoadAsset<GameObject>("env", "Rock")).name);
        }

        [Fact]
        public void ErrorsAreReported()
        {
            Assert.Contains("Not initialized", Assert.ThrowsAny<Exception>(() => AssetBundles.CheckIfBundlesOutdated()).Message);
            Assert.Contains("Not initialized", Assert.ThrowsAny<Exception>(() => Run(AssetBundles.LoadBundle("env"))).Message);
            // A source folder that doesn't exist fails at Init, because the manifest can't be
            // read.
            Assert.Contains("WebRequest error", Assert.ThrowsAny<Exception>(() => Run(AssetBundles.Init(Path.Combine(ProjectDir, "None")))).Message);
            _server = new Server(Set);
            // Set rewrites the served folder and then extra is deleted, so the server answers 404
            // for it.
            File.Delete(Path.Combine(Set, P, "extra"));
            Run(AssetBundles.Init(_server.Url));
            Run(AssetBundles.Init(_server.Url));
            Assert.Contains(Logs, l => l.StartsWith("[Warning] [AssetBundles] Already initialized."));
            // Rock exists in env only as a GameObject; the bold markup is stripped before
            // matching.
            Assert.Contains("Failed to load asset Rock of type Material", Assert.ThrowsAny<Exception>(() => Done(AssetBundles.LoadAsset<Material>("env", "Rock"))).Message.Replace("<b>", "").Replace("</b>", ""));
            Assert.Contains("WebRequest error (404)", Assert.ThrowsAny<Exception>(() => Run(AssetBundles.LoadBundle("extra"))).Message);
            Assert.Contains("404 Not Found", Assert.ThrowsAny<Exception>(() => Run(AssetBundles.Patch(new[] { "extra" }))).Message);
            Assert.ThrowsAny<NullReferenceException>(() => Run(AssetBundles.UnloadScene("Nowhere")));
        }

        [Fact]
        public void StandardManagerKeepsALocalCopyUpToDate()
        {
            var remote = Set;
            _server = new Server(remote);
            var events = new List<ABStandardManager.EEvent>();
            ABStandardManager.Events = (p, e) => events.Add(e);
            // With a folder name and a URL, the manager keeps a copy of the remote set in
            // streamingAssets/Bundles and loads from that copy.
            Assert.Equal(ABStandardManager.EStatus.Ok, Done(ABStandardManager.Init("Bundles", _server.Url)));
            var local = Application.streamingAssetsPath + "/Bundles/" + P;
            Assert.Equal(local, AssetBundles.SourceURL);
            Assert.Equal(File.ReadAllText(Path.Combine(remote, P, "env")), File.ReadAllText(Path.Combine(local, "env")));
            var steps = new[] { ABStandardManager.EEvent.Initialized, ABStandardManager.EEvent.Updating, ABStandardManager.EEvent.Downloaded, ABStandardManager.EEvent.Updated, ABStandardManager.EEvent.Ready };
            // Events are filtered to these five and de-duplicated, so repeats don't matter but
            // their order does.
            Assert.Equal(steps, events.Where(steps.Contains).Distinct().ToArray());
            Assert.Equal(100, ABStandardManager.ProgressPercent);

            // Only the changed bundle is fetched again, then nothing while up to date.
            AssetBundles.Reset();
            WriteSet(remote, "e2");
            File.AppendAllText(Path.Combine(remote, P, "env"), " ");
            _server.Requests.Clear();
            Assert.Equal(ABStandardManager.EStatus.Ok, Done(ABStandardManager.Init("Bundles", _server.Url)));
            // Requests were cleared, so this counts only the second start: three manifest requests
            // and env, the one bundle whose hash changed.
            Assert.Equal(new[] { $"GET /{P}/{P}", $"GET /{P}/{P}", $"GET /{P}/{P}", $"GET /{P}/env" }, _server.Got("GET"));
            Assert.Equal(File.ReadAllText(Path.Combine(remote, P, "env")), File.ReadAllText(Path.Combine(local, "env")));
            AssetBundles.Reset();
            events.Clear();
            Assert.Equal(ABStandardManager.EStatus.Ok, Done(ABStandardManager.Init("Bundles", _server.Url)));
            Assert.Contains(ABStandardManager.EEvent.VersionChecking, events);
            Assert.DoesNotContain(ABStandardManager.EEvent.Updating, events);
            // Four requests came from the second start, so 5 means the third start made one
            // request: the manifest, found up to date.
            Assert.Equal(5, _server.Got("GET").Length);
        }

        [Fact]
        public void StandardManagerKeepsTheLocalCopyWhenAnUpdateFails()
        {
            var remote = Set;
            _server = new Server(remote);
            Assert.Equal(ABStandardManager.EStatus.Ok, Done(ABStandardManager.Init("Bundles", _server.Url)));
            var env = Path.Combine(Application.streamingAssetsPath, "Bundles", P, "env");
            var old = File.ReadAllText(env);
            AssetBundles.Reset();

            // The new env is missing on the server: the old one stays, and the next start fetches it.
            WriteSet(remote, "e2");
            File.Delete(Path.Combine(remote, P, "env"));
            // The new manifest names env e2 but the server has no env, so the update fails with
            // Error and the local copy is kept.
            Assert.Equal(ABStandardManager.EStatus.Error, Done(ABStandardManager.Init("Bundles", _server.Url)));
            Assert.Equal(old, File.ReadAllText(env));
            WriteSet(remote, "e2");
            File.AppendAllText(Path.Combine(remote, P, "env"), " ");
            // env is back with one extra space, so the next start replaces the local copy with
            // exactly that change.
            Assert.Equal(ABStandardManager.EStatus.Ok, Done(ABStandardManager.Init("Bundles", _server.Url)));
            Assert.Equal(old + " ", File.ReadAllText(env));
        }

        [Fact]
        public void StandardManagerFallsBackOnWhatItCanReach()
        {
            // There is no source to reach here, which gives a single NoAccess error.
            Assert.Equal(ABStandardManager.EStatus.Error, Done(ABStandardManager.Init("Bundles", true)));
            Assert.Equal(ABStandardManager.EErr.NoAccess, ABStandardManager.ErrLogs.Single().Key);
            Assert.False(ABStandardManager.Ok);

            _server = new Server(Set);
            var url = _server.Url;
            // A null folder name loads straight from the server; Url already ends with "/".
            Assert.Equal(ABStandardManager.EStatus.Ok, Done(ABStandardManager.Init(null, url)));
            Assert.Equal(url + P, AssetBundles.SourceURL);
            AssetBundles.Reset();

            _server.Dispose();
            _server = null;
            WriteSet(Application.streamingAssetsPath + "/Bundles");
            // The server is gone, so the manager falls back to the set written into the local
            // folder.
            Assert.Equal(ABStandardManager.EStatus.Ok, Done(ABStandardManager.Init("Bundles", url)));
            Assert.Equal(Application.streamingAssetsPath + "/Bundles/" + P, AssetBundles.SourceURL);
        }

        [Fact]
        public void AssetFieldsLoadThroughAssetBundles()
        {
            // Before Init the scene loads from its Path; once initialized, the same field loads
            // Forest from bundle env.
            Run(new SceneField { Path = "Assets/Scenes/Intro.unity", Bundle = "env", Asset = "Forest" }.Load(true));
            Assert.True(SceneManager.GetSceneByName("Intro").isLoaded);
            Run(AssetBundles.Init(Set));
            Assert.Equal("Rock", Done(new GameObjectField { Bundle = "env", Asset = "Rock" }.Load()).name);
            Assert.Equal("Sky", Done(new Texture2DField { Bundle = "env", Asset = "Sky" }.Load()).name);
            Run(new SceneField { Path = "Assets/Scenes/Intro.unity", Bundle = "env", Asset = "Forest" }.Load(true));
            Assert.True(SceneManager.GetSceneByName("Forest").isLoaded);
            Run(AssetBundles.UnloadScene("Intro"));
            Run(AssetBundles.UnloadScene("Forest"));
        }

        // Project assets labelled as Unity writes it in their .meta files.
        static void Asset(string path, string bundle)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "");
            // The asset is empty, with a .meta file that only labels it; an empty assetBundleName
            // leaves it out of every bundle.
            File.WriteAllText(path + ".meta", "fileFormatVersion: 2\nguid: 0\nDefaultImporter:\n  assetBundleName: " + bundle + "\n  assetBundleVariant: \n");
        }

        [Fact]
        public void EditorSimulationLoadsFromBundleLabels()
        {
            EditorPrefs.SetBool(SimulateKey, true);
            Asset("Assets/Game/Rock.prefab", "env");
            Asset("Assets/Game/Rock.mat", "env");
            Asset("Assets/Game/Sky.png", "env");
            Asset("Assets/Scenes/Forest.unity", "env");
            Asset("Assets/Game/Free.png", "");
            Assert.Equal("Linux", AssetBundlesUtility.PlatformName);
            // In simulation, Init reads nothing from disk and assets come from the project's
            // labelled files.
            Assert.Equal(ABStandardManager.EStatus.Ok, Done(ABStandardManager.Init("Bundles")));
            Assert.Contains("[AssetBundles] Init - Simulation", Logs);

            Assert.Same(AssetDatabase.LoadAssetAtPath<GameObject>("Assets/Game/Rock.prefab"), Done(AssetBundles.LoadAsset<GameObject>("env", "Rock")));
            // Two assets are labelled "Rock" in env; adding the extension selects the material.
            Assert.Equal("Rock", Done(AssetBundles.LoadAsset<Material>("env", "Rock.mat")).name);
            Assert.Equal(new[] { "Sky" }, Done(AssetBundles.LoadAllAssets<Texture2D>("env")).Select(t => t.name));
            // A plain Object request with the bare name matches both Rock assets.
            Assert.Contains("Too many candidate", Assert.ThrowsAny<Exception>(() => Done(AssetBundles.LoadAsset<UnityEngine.Object>("env", "Rock"))).Message);
            Assert.Contains("castable to type UnityEngine.AudioClip", Assert.ThrowsAny<Exception>(() => Done(AssetBundles.LoadAsset<AudioClip>("env", "Sky"))).Message);
            // Free.png has an empty label, so env doesn't contain it.
            Assert.Contains("no asset with name Free", Assert.ThrowsAny<Exception>(() => Done(AssetBundles.LoadAsset<Texture2D>("env", "Free"))).Message);

            Play();
            Run(AssetBundles.LoadScene("env", "Forest", true));
            // A simulated scene is loaded from the path of the labelled scene file.
            Assert.Equal("Assets/Scenes/Forest.unity", SceneManager.GetSceneByName("Forest").path);
            Run(AssetBundles.UnloadScene("Forest"));
            Assert.Contains("AssetBundle none does not exist", Assert.ThrowsAny<Exception>(() => Run(AssetBundles.LoadScene("none", "Forest"))).Message);
            Assert.Contains("Scene Cave in AssetBundle env does not exist", Assert.ThrowsAny<Exception>(() => Run(AssetBundles.LoadScene("env", "Cave"))).Message);
        }

        [Fact]
        public void AssetBundlesMenus()
        {
            const string menu = "Wonderland/AssetBundles/";
            EditorPrefs.SetBool(SimulateKey, true);
            EditorApplication.ExecuteMenuItem(menu + "Simulation Mode");
            Assert.True(UnityEditor.Menu.GetChecked(menu + "Simulation Mode"));
            Assert.False(AssetBundles.Simulate);

            Run(AssetBundles.Init(Set));
            Run(AssetBundles.Patch(new[] { "common" }));
            EditorApplication.ExecuteMenuItem(menu + "Cache Info");
            var cache = Application.persistentDataPath + "/UnityCache";
            // The expiration delay is in seconds: 12960000 = 150 × 86400, i.e. 150 days.
            Assert.StartsWith($"Number of caches: 1\nCompression enabled: True\nDefault path: {cache}\nExpiration delay: 12960000\n", Logs.Last());
            // Only common was patched, and its size is shown in MB of 1,000,000 bytes with two
            // decimals.
            Assert.Contains($"Default occupied space: {Size(Set, "common") / 1000000f:0.00}MB", Logs.Last());
            EditorApplication.ExecuteMenuItem(menu + "Reveal Default Cache");
            EditorApplication.ExecuteMenuItem(menu + "Reveal Data Path");
            EditorApplication.ExecuteMenuItem(menu + "Reveal Persitent Data Path");
            EditorApplication.ExecuteMenuItem(menu + "Reveal StreamingAssets Path");
            // Each Reveal item logs its folder, in the order the items were run.
            Assert.Equal(new[] { cache, Application.dataPath, Application.persistentDataPath, Application.streamingAssetsPath }.Select(p => "RevealInFinder: " + p), Logs.Skip(Logs.Count - 4));
            EditorApplication.ExecuteMenuItem(menu + "Clear Cache");
            Assert.False(Directory.Exists(cache));
            EditorApplication.ExecuteMenuItem(menu + "Simulation Mode");
            Assert.False(UnityEditor.Menu.GetChecked(menu + "Simulation Mode"));
            Assert.True(AssetBundles.Simulate);
        }

        /// <summary>
        /// A component whose two serialized asset fields the drawer tests edit through the
        /// inspector.
        /// </summary>
        public class Level : MonoBehaviour
        {
            public GameObjectField Prop = new GameObjectField();
            public TextureField Loose = new TextureField();
        }

        [Fact]
        public void AssetFieldDrawersWriteTheBundleOfTheAsset()
        {
            Asset("Assets/Game/Rock.prefab", "env");
            Asset("Assets/Game/Free.png", "");
            var level = new GameObject("Level").AddComponent<Level>();
            var editor = UnityEditor.Editor.CreateEditor(level);
            // Each Type call queues input for the next OnInspectorGUI: first Rock.prefab, which is
            // labelled env, then Free.png, which has no label.
            EditorHost.Type("None", "Assets/Game/Rock.prefab");
            editor.OnInspectorGUI();
            EditorHost.Type("None", "Assets/Game/Free.png");
            editor.OnInspectorGUI();
            UnityEngine.Object.DestroyImmediate(editor);
            Assert.Equal(new[] { "Assets/Game/Rock.prefab", "env", "Rock" }, new[] { level.Prop.Path, level.Prop.Bundle, level.Prop.Asset });
            Assert.Equal("", level.Loose.Bundle);
            // With the AssetBundleBrowser class at the end of this file present, the drawer shows
            // a bundle line: "env/Rock" for the labelled asset, "AssetBundle not found" for the
            // other.
            Assert.Contains("env/Rock", EditorHost.Screen);
            Assert.Contains("AssetBundle not found", EditorHost.Screen);
        }

        [Fact]
        public void OneAssetFieldDrawerKeepsEachFieldsOwnAsset()
        {
            Asset("Assets/Game/Rock.prefab", "env");
            Asset("Assets/Game/Tree.prefab", "env");
            var level = new GameObject("Level").AddComponent<Level>();
            level.Prop.Path = "Assets/Game/Rock.prefab";
            level.Loose.Path = "Assets/Game/Tree.prefab";
            var fields = new SerializedObject(level);
            // One drawer instance draws both properties, so it must not carry one field's asset
            // over to the other.
            var drawer = new AssetFieldEditor(); // one drawer for several fields, as Unity's for the elements of a list
            void Draw(string field) => drawer.OnGUI(new Rect(0, 0, 300, 18), fields.FindProperty(field), new GUIContent(field));
            Draw("Prop");
            Draw("Loose");
            Assert.Equal("Assets/Game/Tree.prefab", level.Loose.Path);

            // A cleared field stays cleared.
            EditorHost.Type("Rock", "");
            Draw("Prop");
            // Drawn twice, so a second pass must not restore the old path from anything the drawer
            // kept.
            Draw("Prop");
            Assert.Equal("", level.Prop.Path);
        }
    }
}

// The Asset Bundle Browser package, whose presence turns the drawers' bundle line on.
namespace AssetBundleBrowser
{
    /// <summary>
    /// An empty class is enough; the drawer tests that expect a bundle line need it compiled into
    /// this test assembly.
    /// </summary>
    class AssetBundleBrowserMain { }
}
