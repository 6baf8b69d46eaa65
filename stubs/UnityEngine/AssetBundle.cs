// Stand-in for the Unity engine's AssetBundle and TextAsset. A bundle here is a zip of asset files; an
// asset's name is its file name without the extension. .json/.txt/.bytes files are TextAssets; an asset
// of any other kind is missing art and loads as a blank object of the asked type.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_bytes;

        public TextAsset() : this(new byte[0]) { }

        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text ?? string.Empty)) { }

        internal TextAsset(byte[] bytes) { m_bytes = bytes; }

        public string text { get { return new UTF8Encoding(false).GetString(m_bytes).TrimStart('\uFEFF'); } }

        public byte[] bytes { get { return m_bytes; } }

        public override string ToString() { return text; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object asset) { this.asset = asset; }

        public Object asset { get; private set; }

        public Object[] allAssets { get { return asset == null ? new Object[0] : new[] { asset }; } }
    }

    public class AssetBundle : Object
    {
        static readonly string[] TextExtensions = { ".json", ".txt", ".bytes" };

        /// <summary>Asset file path in the zip → its bytes.</summary>
        readonly Dictionary<string, byte[]> m_files;
        readonly Dictionary<string, Object> m_loaded = new Dictionary<string, Object>();

        AssetBundle(Dictionary<string, byte[]> files) { m_files = files; }

        /// <summary>Opens a zip of asset files; null when the bytes are not one.</summary>
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            try
            {
                var files = new Dictionary<string, byte[]>();
                using (var zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
                {
                    foreach (var entry in zip.Entries.Where(e => !e.FullName.EndsWith("/")))
                    {
                        using (var s = entry.Open())
                        {
                            var m = new MemoryStream();
                            s.CopyTo(m);
                            files[entry.FullName] = m.ToArray();
                        }
                    }
                }
                return new AssetBundle(files);
            }
            catch (InvalidDataException)
            {
                return null;
            }
        }

        public static AssetBundle LoadFromFile(string path) { return LoadFromMemory(File.ReadAllBytes(path)); }

        public string[] GetAllAssetNames() { return m_files.Keys.Select(k => k.ToLowerInvariant()).ToArray(); }

        public bool Contains(string name) { return FindPath(name) != null; }

        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }

        public Object LoadAsset(string name, Type type)
        {
            var path = FindPath(name);
            return path == null ? null : Load(path, type);
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object { return new AssetBundleRequest(LoadAsset(name, typeof(T))); }

        public AssetBundleRequest LoadAssetAsync(string name, Type type) { return new AssetBundleRequest(LoadAsset(name, type)); }

        public T[] LoadAllAssets<T>() where T : Object { return LoadAllAssets(typeof(T)).Cast<T>().ToArray(); }

        public Object[] LoadAllAssets(Type type)
        {
            return m_files.Keys.Select(p => Load(p, type)).Where(a => a != null).ToArray();
        }

        public Object[] LoadAllAssets() { return LoadAllAssets(typeof(Object)); }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (var asset in m_loaded.Values) { DestroyImmediate(asset); }
            }
            m_loaded.Clear();
            m_destroyed = true;
        }

        string FindPath(string name)
        {
            return m_files.Keys.FirstOrDefault(p => string.Equals(p, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(Path.GetFileNameWithoutExtension(p), name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(Path.GetFileName(p), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Loads one asset as the asked type; null when the file is not of that kind.</summary>
        Object Load(string path, Type type)
        {
            var key = path + "|" + type.FullName;
            Object asset;
            if (m_loaded.TryGetValue(key, out asset)) { return asset; }
            var ext = Path.GetExtension(path).ToLowerInvariant();
            if (TextExtensions.Contains(ext))
            {
                if (!type.IsAssignableFrom(typeof(TextAsset))) { return null; }
                asset = new TextAsset(m_files[path]);
            }
            else
            {
                asset = CreateAsset(ext, m_files[path], type);
                if (asset == null) { return null; }
            }
            asset.name = Path.GetFileNameWithoutExtension(path);
            m_loaded[key] = asset;
            return asset;
        }

        /// <summary>Missing art: an empty file gives a blank object of the asked type.</summary>
        static Object CreateAsset(string ext, byte[] data, Type type)
        {
            if (type == typeof(Object) || type.IsAbstract || typeof(Component).IsAssignableFrom(type)) { return null; }
            if (type == typeof(GameObject)) { return new GameObject(string.Empty, true); }
            return (Object)Activator.CreateInstance(type, true);
        }
    }
}
