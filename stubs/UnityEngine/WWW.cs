// Stand-in for the Unity engine's WWW and Hash128: a real HTTP GET/POST (or a file:// read) that runs in
// the background and is polled through isDone, as the game's request classes do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient s_client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
        readonly Task m_task;
        byte[] m_bytes;
        string m_error;
        long m_received;
        long m_length = -1;
        AssetBundle m_assetBundle;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                m_task = Task.Run(() => ReadFile(new Uri(url).LocalPath));
            }
            else
            {
                m_task = Task.Run(() => Download(url, postData, headers));
            }
        }

        /// <summary>Unity keeps its own cache here; the game keeps its own, so this is a plain download.</summary>
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc) { return new WWW(url); }

        public string url { get; private set; }

        public bool isDone { get { return m_task.IsCompleted; } }

        public float progress
        {
            get
            {
                if (isDone) { return 1f; }
                var length = Interlocked.Read(ref m_length);
                return length > 0 ? Math.Min(1f, (float)Interlocked.Read(ref m_received) / length) : 0f;
            }
        }

        public string error { get { return isDone ? m_error : null; } }

        public byte[] bytes { get { return isDone && m_error == null ? m_bytes : null; } }

        public string text
        {
            get
            {
                var b = bytes;
                if (b == null) { return null; }
                return new UTF8Encoding(false).GetString(b).TrimStart('\uFEFF');
            }
        }

        /// <summary>The downloaded bytes opened as an asset bundle, or null when they are not one.</summary>
        public AssetBundle assetBundle
        {
            get
            {
                if (m_assetBundle == null && bytes != null) { m_assetBundle = AssetBundle.LoadFromMemory(bytes); }
                return m_assetBundle;
            }
        }

        public void Dispose()
        {
            if (!m_task.IsCompleted) { m_cancel.Cancel(); }
        }

        void ReadFile(string path)
        {
            try
            {
                m_bytes = File.ReadAllBytes(path);
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
            }
        }

        async Task Download(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
                if (postData != null) { request.Content = new ByteArrayContent(postData); }
                if (headers != null)
                {
                    foreach (var h in headers)
                    {
                        if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                        {
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                }
                using (var response = await s_client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, m_cancel.Token))
                {
                    Interlocked.Exchange(ref m_length, response.Content.Headers.ContentLength ?? -1);
                    var buffer = new MemoryStream();
                    using (var stream = await response.Content.ReadAsStreamAsync(m_cancel.Token))
                    {
                        var chunk = new byte[16384];
                        int n;
                        while ((n = await stream.ReadAsync(chunk, 0, chunk.Length, m_cancel.Token)) > 0)
                        {
                            buffer.Write(chunk, 0, n);
                            Interlocked.Add(ref m_received, n);
                        }
                    }
                    if (!response.IsSuccessStatusCode)
                    {
                        m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                    m_bytes = buffer.ToArray();
                }
            }
            catch (OperationCanceledException)
            {
                m_error = "Aborted";
            }
            catch (Exception ex)
            {
                m_error = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
            }
        }
    }

    [Serializable]
    public struct Hash128
    {
        readonly string m_hex;

        Hash128(string hex) { m_hex = hex; }

        public static Hash128 Parse(string hashString) { return new Hash128((hashString ?? string.Empty).ToLowerInvariant()); }

        public override string ToString() { return m_hex ?? new string('0', 32); }

        public override bool Equals(object obj) { return obj is Hash128 && ToString() == obj.ToString(); }

        public override int GetHashCode() { return ToString().GetHashCode(); }

        public static bool operator ==(Hash128 a, Hash128 b) { return a.Equals(b); }

        public static bool operator !=(Hash128 a, Hash128 b) { return !a.Equals(b); }
    }
}
