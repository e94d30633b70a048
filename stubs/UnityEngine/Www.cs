// Stands in for the Unity engine: WWW (HTTP through HttpClient), WWWForm and AssetBundle (a zip of plain data files).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    /// <summary>The code posts empty forms only.</summary>
    public sealed class WWWForm { }

    /// <summary>
    /// Starts the request at once on the thread pool; a coroutine that yields it goes on when it is done.
    /// Only the loopback host is reached: any other host ends with an error, as with no network.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient _http = new HttpClient();
        readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        volatile bool _done;
        byte[] _bytes = new byte[0];
        string _error;
        AssetBundle _bundle;

        public WWW(string url) : this(url, false) { }
        public WWW(string url, WWWForm form) : this(url, true) { }
        WWW(string url, bool post)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || !uri.IsLoopback)
            {
                _error = "Cannot connect to destination host (only 127.0.0.1 is reachable): " + url;
                _done = true;
                return;
            }
            var request = new HttpRequestMessage(post ? HttpMethod.Post : HttpMethod.Get, uri);
            if (post) request.Content = new StringContent("", Encoding.UTF8, "application/x-www-form-urlencoded");
            System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    using (var response = await _http.SendAsync(request, _cancel.Token))
                    {
                        _bytes = await response.Content.ReadAsByteArrayAsync();
                        if (!response.IsSuccessStatusCode) _error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
                catch (Exception ex) { _error = ex.Message; }
                finally { _done = true; }
            });
        }

        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

        public bool isDone { get { return _done; } }
        public float progress { get { return _done ? 1 : 0; } }
        public string error { get { return _done ? _error : null; } }
        public string text { get { return _done ? Encoding.UTF8.GetString(_bytes) : ""; } }
        public AssetBundle assetBundle { get { return _bundle ?? (_bundle = _done && _error == null ? AssetBundle.LoadFromMemory(_bytes) : null); } }
        public override bool keepWaiting { get { return !_done; } }
        public void Dispose() { if (!_done) _cancel.Cancel(); }
    }

    /// <summary>A bundle is read as a zip of plain data files, loaded by file name as Resources.Load loads them.</summary>
    public class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        internal static AssetBundle LoadFromMemory(byte[] binary)
        {
            var bundle = new AssetBundle();
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
                    foreach (var e in zip.Entries.Where(e => e.Name.Length > 0))
                        using (var s = e.Open())
                        {
                            var m = new MemoryStream();
                            s.CopyTo(m);
                            bundle._files[Path.GetFileNameWithoutExtension(e.FullName)] = m.ToArray();
                        }
            }
            catch (InvalidDataException) { }
            return bundle;
        }

        public Object LoadAsset(string name, Type type)
        {
            byte[] data;
            return _files.TryGetValue(name, out data) ? Resources.FromData(name, data, type) : null;
        }
        public void Unload(bool unloadAllLoadedObjects) { _files.Clear(); }
    }
}
