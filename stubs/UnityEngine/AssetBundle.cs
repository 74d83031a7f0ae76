// Stand-in for Unity's asset bundles, their manifest, the bundle cache and Hash128. Unity's binary bundle format is
// the engine's: a bundle here is a JSON text file (read through JsonUtility), loadable from disk and by download:
//   {"name": "env", "assets": [{"name": "Rock", "type": "GameObject"}, {"name": "Sky", "type": "Texture2D"}]}
// "name" is the bundle's name (the file name when left out); an asset "type" is a UnityEngine type name or an
// assembly-qualified one. Loading an asset gives an object of that type named after it (one per bundle and asset;
// Unload(true) destroys them). Two bundles of one name cannot be loaded at once, as in Unity. The manifest bundle
// lists {"name": "AssetBundleManifest", "type": "AssetBundleManifest"} and the bundles, with their hash (32 hex digits)
// and direct dependencies: "bundles": [{"name": "env", "hash": "...", "dependencies": ["common"]}].
// The cache keeps downloaded bundles in <persistentDataPath>/UnityCache/<bundle>/<hash>/__data; its space limit is
// the disk's free space.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    [Serializable]
    internal class AssetBundleData
    {
        [Serializable] public class Asset { public string name, type; }
        [Serializable] public class Bundle { public string name, hash; public List<string> dependencies; }
        public string name;
        public List<Asset> assets;
        public List<Bundle> bundles;
    }

    public sealed class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_loaded = new List<AssetBundle>();
        AssetBundleData m_data;
        readonly Dictionary<string, Object> m_objects = new Dictionary<string, Object>();

        // A bundle's text, or null when the bytes are not a bundle.
        internal static AssetBundleData Read(byte[] bytes, string fileName)
        {
            try
            {
                var data = JsonUtility.FromJson<AssetBundleData>(Encoding.UTF8.GetString(bytes));
                if (data != null && data.name == "") data.name = fileName;
                return data;
            }
            catch (Exception) { return null; }
        }

        internal static AssetBundle Open(AssetBundleData data)
        {
            lock (s_loaded)
            {
                if (s_loaded.Any(b => b.name == data.name))
                {
                    Debug.LogError($"The AssetBundle '{data.name}' can't be loaded because another AssetBundle with the same files is already loaded.");
                    return null;
                }
                var bundle = new AssetBundle { name = data.name, m_data = data };
                s_loaded.Add(bundle);
                return bundle;
            }
        }

        /// <summary>
        /// The file is read and the bundle opened before this returns, with any error logged at
        /// once. Only isDone and completed wait for the next frame, whereas Unity loads the archive
        /// in the background.
        /// </summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var data = File.Exists(path) ? Read(File.ReadAllBytes(path), Path.GetFileName(path)) : null;
            if (data == null) Debug.LogError("Unable to open archive file: " + path);
            var request = new AssetBundleCreateRequest { assetBundle = data == null ? null : Open(data) };
            request.Finish();
            return request;
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            AssetBundle[] all;
            lock (s_loaded) all = s_loaded.ToArray();
            foreach (var b in all) b.Unload(unloadAllObjects);
        }

        public Object LoadAsset(string name, Type type)
        {
            var entry = m_data.assets.FirstOrDefault(a => string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase) && type.IsAssignableFrom(TypeOf(a)));
            return entry == null ? null : Instance(entry);
        }

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));

        /// <summary>
        /// The asset is created before this returns and only isDone is deferred to the next frame,
        /// unlike Unity's background load.
        /// </summary>
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            var request = new AssetBundleRequest { asset = LoadAsset(name, typeof(T)) };
            request.allAssets = request.asset == null ? new Object[0] : new[] { request.asset };
            request.Finish();
            return request;
        }

        public AssetBundleRequest LoadAllAssetsAsync<T>() where T : Object
        {
            var assets = m_data.assets.Where(a => typeof(T).IsAssignableFrom(TypeOf(a))).Select(Instance).ToArray();
            var request = new AssetBundleRequest { allAssets = assets, asset = assets.FirstOrDefault() };
            request.Finish();
            return request;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            lock (s_loaded) s_loaded.Remove(this);
            if (unloadAllLoadedObjects) foreach (var o in m_objects.Values) DestroyImmediate(o);
            DestroyImmediate(this);
        }

        static Type TypeOf(AssetBundleData.Asset a) => Type.GetType(a.type) ?? typeof(Object).Assembly.GetType("UnityEngine." + a.type) ?? typeof(void);

        Object Instance(AssetBundleData.Asset a)
        {
            if (m_objects.TryGetValue(a.name, out var o) && o) return o;
            o = NewAsset(TypeOf(a), a.name);
            if (o is AssetBundleManifest m) m.m_bundles = m_data.bundles;
            return m_objects[a.name] = o;
        }

        // An asset of that type and name (through its shortest constructor, with default arguments; a GameObject in no scene).
        internal static Object NewAsset(Type type, string name)
        {
            var ctor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(c => c.GetParameters().Length).First();
            var o = (Object)ctor.Invoke(ctor.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
            o.name = name;
            if (o is GameObject go) go.m_scene = null;
            return o;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
        public Object[] allAssets { get; internal set; }
    }

    public class AssetBundleManifest : Object
    {
        internal List<AssetBundleData.Bundle> m_bundles = new List<AssetBundleData.Bundle>();

        AssetBundleData.Bundle Find(string name) => m_bundles.FirstOrDefault(b => b.name == name);

        public string[] GetAllAssetBundles() => m_bundles.Select(b => b.name).ToArray();

        public Hash128 GetAssetBundleHash(string assetBundleName) => Hash128.Parse(Find(assetBundleName)?.hash ?? "");

        public string[] GetDirectDependencies(string assetBundleName) => Find(assetBundleName)?.dependencies?.ToArray() ?? new string[0];

        public string[] GetAllDependencies(string assetBundleName)
        {
            var all = new List<string>();
            var next = new Queue<string>(GetDirectDependencies(assetBundleName));
            while (next.Count > 0)
            {
                var d = next.Dequeue();
                if (d == assetBundleName || all.Contains(d)) continue;
                all.Add(d);
                foreach (var x in GetDirectDependencies(d)) next.Enqueue(x);
            }
            return all.ToArray();
        }
    }

    [Serializable]
    public struct Hash128 : IEquatable<Hash128>
    {
        uint m_u32_0, m_u32_1, m_u32_2, m_u32_3;

        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3)
        {
            m_u32_0 = u32_0;
            m_u32_1 = u32_1;
            m_u32_2 = u32_2;
            m_u32_3 = u32_3;
        }

        public bool isValid => (m_u32_0 | m_u32_1 | m_u32_2 | m_u32_3) != 0;

        // 32 hex digits, the bytes of the four parts in order (a shorter string is padded with zeros).
        public static Hash128 Parse(string hashString)
        {
            var b = new byte[16];
            var s = hashString.PadRight(32, '0');
            for (int i = 0; i < 16; i++) b[i] = Convert.ToByte(s.Substring(2 * i, 2), 16);
            return new Hash128(BitConverter.ToUInt32(b, 0), BitConverter.ToUInt32(b, 4), BitConverter.ToUInt32(b, 8), BitConverter.ToUInt32(b, 12));
        }

        public override string ToString() =>
            string.Concat(new[] { m_u32_0, m_u32_1, m_u32_2, m_u32_3 }.SelectMany(BitConverter.GetBytes).Select(x => x.ToString("x2")));

        public bool Equals(Hash128 other) => m_u32_0 == other.m_u32_0 && m_u32_1 == other.m_u32_1 && m_u32_2 == other.m_u32_2 && m_u32_3 == other.m_u32_3;
        public override bool Equals(object obj) => obj is Hash128 h && Equals(h);
        public override int GetHashCode() => (int)(m_u32_0 ^ m_u32_1 ^ m_u32_2 ^ m_u32_3);
        public static bool operator ==(Hash128 a, Hash128 b) => a.Equals(b);
        public static bool operator !=(Hash128 a, Hash128 b) => !a.Equals(b);
    }

    public struct CachedAssetBundle
    {
        public string name { get; set; }
        public Hash128 hash { get; set; }

        public CachedAssetBundle(string name, Hash128 hash)
        {
            this.name = name;
            this.hash = hash;
        }
    }

    public struct Cache
    {
        public string path => Caching.Root;
        /// <summary>
        /// This is read-only here and fixed at 150 days, counted in seconds. Unity's Cache lets
        /// expirationDelay be set and uses it to expire unused bundles.
        /// </summary>
        public int expirationDelay => 150 * 24 * 3600;
        public long spaceOccupied => Directory.Exists(path) ? new DirectoryInfo(path).GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length) : 0;
        public long maximumAvailableStorageSpace => new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))).AvailableFreeSpace + spaceOccupied;
        public long spaceFree => maximumAvailableStorageSpace - spaceOccupied;
    }

    public static class Caching
    {
        internal static string Root => Application.persistentDataPath + "/UnityCache";

        /// <summary>
        /// These are fixed values here: cacheCount is always 1, whereas in Unity it counts the
        /// caches that have been added.
        /// </summary>
        public static bool ready => true;
        public static bool compressionEnabled { get; set; } = true;
        public static int cacheCount => 1;
        public static Cache defaultCache => new Cache();

        internal static string DataPath(CachedAssetBundle b) => Path.Combine(Root, b.name, b.hash.ToString(), "__data");

        static IEnumerable<string> Versions(string name)
        {
            var dir = Path.Combine(Root, name);
            return Directory.Exists(dir) ? Directory.GetDirectories(dir).Where(d => File.Exists(Path.Combine(d, "__data"))) : new string[0];
        }

        /// <summary>
        /// This always gives true once the folder is gone, and an I/O error throws. Unity returns
        /// false when a cached bundle is in use.
        /// </summary>
        public static bool ClearCache()
        {
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
            return true;
        }

        public static bool ClearAllCachedVersions(string assetBundleName)
        {
            foreach (var d in Versions(assetBundleName)) Directory.Delete(d, true);
            return true;
        }

        public static bool ClearOtherCachedVersions(string assetBundleName, Hash128 hash)
        {
            foreach (var d in Versions(assetBundleName).Where(d => Path.GetFileName(d) != hash.ToString())) Directory.Delete(d, true);
            return true;
        }

        public static bool IsVersionCached(CachedAssetBundle cachedBundle) => File.Exists(DataPath(cachedBundle));

        public static void GetCachedVersions(string assetBundleName, List<Hash128> outCachedVersions)
        {
            outCachedVersions.Clear();
            outCachedVersions.AddRange(Versions(assetBundleName).Select(d => Hash128.Parse(Path.GetFileName(d))));
        }
    }
}
