// Stand-in for Unity's web requests (UnityEngine.Networking): real transfers through .NET on a worker thread, http(s)
// with HttpWebRequest, file:// URLs from disk (a plain absolute path becomes a file:// URL, as in Unity); the operation
// is done on the main thread at the frame after the transfer. An asset bundle request with a version or a
// CachedAssetBundle is served from Caching when cached there, and stored there after a download.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        string m_url;
        long m_length = -1, m_received;
        volatile bool m_done;
        volatile Dictionary<string, string> m_headers;
        internal CachedAssetBundle? m_cache;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string method { get; set; }
        public string url
        {
            get => m_url;
            set => m_url = Path.IsPathRooted(value) ? new Uri(value).AbsoluteUri : value;
        }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public ulong downloadedBytes => (ulong)Interlocked.Read(ref m_received);
        public float downloadProgress => m_done ? 1f : m_length > 0 ? (float)downloadedBytes / m_length : 0f;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, "HEAD");

        public string GetResponseHeader(string name) => m_headers != null && m_headers.TryGetValue(name, out var v) ? v : null;
        public Dictionary<string, string> GetResponseHeaders() => m_headers;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            Task.Run(() =>
            {
                Transfer();
                m_done = true;
                op.Finish();
            });
            return op;
        }

        void Transfer()
        {
            try
            {
                byte[] data;
                if (m_cache.HasValue && Caching.IsVersionCached(m_cache.Value)) data = File.ReadAllBytes(Caching.DataPath(m_cache.Value));
                else if (url.StartsWith("file:")) data = ReadFile(new Uri(url).LocalPath);
                else data = Download();
                result = Result.Success;
                error = downloadHandler?.Receive(data);
                if (error != null) result = Result.DataProcessingError;
                else if (m_cache.HasValue && !Caching.IsVersionCached(m_cache.Value))
                {
                    var file = Caching.DataPath(m_cache.Value);
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllBytes(file, data);
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse r)
            {
                responseCode = (long)r.StatusCode;
                result = Result.ProtocolError;
                error = $"HTTP/1.1 {responseCode} {r.StatusDescription}";
                r.Close();
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
        }

        byte[] ReadFile(string path)
        {
            m_length = new FileInfo(path).Length;
            var data = method == "HEAD" ? new byte[0] : File.ReadAllBytes(path);
            responseCode = 200;
            return data;
        }

        byte[] Download()
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.KeepAlive = false;
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var stream = response.GetResponseStream())
            {
                responseCode = (long)response.StatusCode;
                m_length = response.ContentLength;
                m_headers = response.Headers.AllKeys.ToDictionary(k => k, k => response.Headers[k], StringComparer.OrdinalIgnoreCase);
                var data = new MemoryStream();
                var buffer = new byte[16384];
                for (int n; (n = stream.Read(buffer, 0, buffer.Length)) > 0; Interlocked.Add(ref m_received, n)) data.Write(buffer, 0, n);
                return data.ToArray();
            }
        }
    }

    public class DownloadHandler
    {
        public byte[] data { get; private set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);

        // Takes the received bytes; returns an error, or null.
        internal virtual string Receive(byte[] bytes)
        {
            data = bytes;
            return null;
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        internal string m_name;
        AssetBundleData m_data;
        AssetBundle m_bundle;

        /// <summary>
        /// Only the bundle is kept, so data and text stay null for this handler, unlike Unity,
        /// which throws NotSupportedException for raw access to an asset bundle handler.
        /// </summary>
        internal override string Receive(byte[] bytes)
        {
            m_data = AssetBundle.Read(bytes, m_name);
            return m_data == null ? "Failed to decompress data for the AssetBundle '" + m_name + "'." : null;
        }

        public AssetBundle assetBundle => m_bundle != null || m_data == null ? m_bundle : m_bundle = AssetBundle.Open(m_data);

        /// <summary>
        /// A request whose handler is not a DownloadHandlerAssetBundle gives null here, unlike
        /// Unity, which throws for an incompatible download handler.
        /// </summary>
        public static AssetBundle GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) => GetAssetBundle(uri, 0, 0);

        // A version other than 0 caches the bundle under the URL's file name.
        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc) =>
            Make(uri, version == 0 ? (CachedAssetBundle?)null : new CachedAssetBundle(Name(uri), new Hash128(0, 0, 0, version)));

        /// <summary>
        /// The crc argument is ignored here and in the overload above, so no check is made, unlike
        /// Unity, which fails the request when a non-zero CRC does not match the bundle.
        /// </summary>
        public static UnityWebRequest GetAssetBundle(string uri, CachedAssetBundle cachedAssetBundle, uint crc) => Make(uri, cachedAssetBundle);

        static string Name(string uri) => Path.GetFileName(Uri.UnescapeDataString(uri.Split('?')[0]));

        static UnityWebRequest Make(string uri, CachedAssetBundle? cache) =>
            new UnityWebRequest(uri, "GET") { m_cache = cache, downloadHandler = new DownloadHandlerAssetBundle { m_name = Name(uri) } };
    }
}
