// Stand-in for the game's cloud file host, which serves the asset bundles. On 127.0.0.1, for any version V:
//   /<V>/cloud_file_android.json  each file name -> its URL on this server (manifest.json and every bundle)
//   /<V>/manifest.json            { Version, AssetBundles: [ { Name, HasVariant, Hash, Crc, Dependencies, Assets } ] }
//   /<V>/<bundle path>.unity3d    the bundle: a zip of the files of its folder
// and 404 for anything else. A bundle is every folder under the bundle root that holds files; its name is
// its path ("ui/menu"). dependencies.json in the bundle root, if present, lists each bundle's dependencies:
// { "ui/menu": [ "gz/shaders" ] }.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Forest.AssetServer
{
    public sealed class AssetServer : IDisposable
    {
        const string LookupTable = "cloud_file_android.json";
        static readonly DateTimeOffset EntryTime = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);

        readonly HttpListener m_listener = new HttpListener();

        public AssetServer(string bundleRoot, int port)
        {
            BundleRoot = Path.GetFullPath(bundleRoot);
            Port = port;
            m_listener.Prefixes.Add(BaseUri);
        }

        public string BundleRoot { get; private set; }

        public int Port { get; private set; }

        public string BaseUri { get { return "http://127.0.0.1:" + Port + "/"; } }

        /// <summary>Requests served, by path (for the tests to see what was downloaded).</summary>
        public List<string> Served { get; } = new List<string>();

        public void Start()
        {
            m_listener.Start();
            m_listener.BeginGetContext(OnRequest, null);
        }

        public void Dispose()
        {
            if (m_listener.IsListening) { m_listener.Stop(); }
            m_listener.Close();
        }

        void OnRequest(IAsyncResult ar)
        {
            HttpListenerContext ctx;
            try
            {
                ctx = m_listener.EndGetContext(ar);
                m_listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception)
            {
                return; // stopped
            }
            try
            {
                var body = Answer(ctx.Request.Url.AbsolutePath);
                ctx.Response.StatusCode = body == null ? 404 : 200;
                body = body ?? Encoding.UTF8.GetBytes("Not Found");
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception ex)
            {
                ctx.Response.StatusCode = 500;
                Console.Error.WriteLine(ex);
            }
            finally
            {
                ctx.Response.Close();
            }
        }

        byte[] Answer(string path)
        {
            var m = Regex.Match(Uri.UnescapeDataString(path), @"^/(\d+)/(.+)$");
            if (!m.Success) { return null; }
            lock (Served) { Served.Add(m.Groups[2].Value); }
            var version = int.Parse(m.Groups[1].Value);
            var file = m.Groups[2].Value;
            var bundles = Bundles();
            if (file == LookupTable)
            {
                var table = new SortedDictionary<string, string>(StringComparer.Ordinal);
                table["manifest.json"] = BaseUri + version + "/manifest.json";
                foreach (var b in bundles) { table[b + ".unity3d"] = BaseUri + version + "/" + b + ".unity3d"; }
                return JsonSerializer.SerializeToUtf8Bytes(table);
            }
            if (file == "manifest.json") { return Manifest(version, bundles); }
            if (file.EndsWith(".unity3d") && bundles.Contains(file.Substring(0, file.Length - ".unity3d".Length)))
            {
                return Zip(file.Substring(0, file.Length - ".unity3d".Length));
            }
            return null;
        }

        /// <summary>Every folder that holds files, as a bundle path with '/'.</summary>
        List<string> Bundles()
        {
            return Directory.GetDirectories(BundleRoot, "*", SearchOption.AllDirectories)
                .Where(d => Directory.GetFiles(d).Length > 0)
                .Select(d => Path.GetRelativePath(BundleRoot, d).Replace(Path.DirectorySeparatorChar, '/'))
                .OrderBy(b => b, StringComparer.Ordinal)
                .ToList();
        }

        byte[] Manifest(int version, List<string> bundles)
        {
            var deps = new Dictionary<string, string[]>();
            var depsFile = Path.Combine(BundleRoot, "dependencies.json");
            if (File.Exists(depsFile)) { deps = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(depsFile)); }
            var list = bundles.Select(b => new
            {
                Name = b + ".unity3d",
                HasVariant = false,
                Hash = Convert.ToHexString(MD5.HashData(Zip(b))).ToLowerInvariant(),
                Crc = 0u,
                Dependencies = (deps.ContainsKey(b) ? deps[b] : new string[0]).Select(d => d + ".unity3d").ToArray(),
                Assets = Files(b).Select(Path.GetFileName).ToArray(),
            });
            return JsonSerializer.SerializeToUtf8Bytes(new { Version = version, AssetBundles = list });
        }

        string[] Files(string bundle)
        {
            return Directory.GetFiles(Path.Combine(BundleRoot, bundle)).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        /// <summary>The same files always give the same bytes (and so the same hash).</summary>
        byte[] Zip(string bundle)
        {
            var buffer = new MemoryStream();
            using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, true))
            {
                foreach (var f in Files(bundle))
                {
                    var entry = zip.CreateEntry(Path.GetFileName(f), CompressionLevel.Optimal);
                    entry.LastWriteTime = EntryTime;
                    using (var s = entry.Open())
                    {
                        var data = File.ReadAllBytes(f);
                        s.Write(data, 0, data.Length);
                    }
                }
            }
            return buffer.ToArray();
        }
    }
}
