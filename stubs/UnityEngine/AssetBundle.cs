// Stand-in for the Unity engine's AssetBundle and TextAsset. A bundle here is a zip of asset files; an
// asset's name is its file name without the extension. .json/.txt/.bytes files are TextAssets; .prefab files are
// views (ViewReader); .asset and .controller files are data assets (ViewReader.ReadAsset); an asset of any other
// kind is missing art and loads as a blank object of the asked type (an image as a blank Texture2D).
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
    }

    /// <summary>Turns one asset file into an asset of the asked type.</summary>
    internal static class AssetFiles
    {
        static readonly string[] TextExtensions = { ".json", ".txt", ".bytes" };

        /// <summary>Null when the file is not an asset of that type.</summary>
        /// <param name="siblings">Finds the other assets beside this one (for a view's references).</param>
        /// <param name="byName">Asked for by name: missing art then also stands in for a GameObject.</param>
        public static Object Create(string path, byte[] data, Type type, Func<string, Type, Object> siblings, bool byName)
        {
            var ext = Path.GetExtension(path).ToLowerInvariant();
            var name = Path.GetFileNameWithoutExtension(path);
            Object asset;
            if (TextExtensions.Contains(ext))
            {
                if (!type.IsAssignableFrom(typeof(TextAsset))) { return null; }
                asset = new TextAsset(data);
            }
            else if (ext == ".prefab")
            {
                if (!type.IsAssignableFrom(typeof(GameObject)) && !typeof(Component).IsAssignableFrom(type)) { return null; }
                var view = ViewReader.Read(data, name, siblings);
                return type.IsAssignableFrom(typeof(GameObject)) ? view : (Object)view.GetComponent(type);
            }
            else if (ext == ".asset" || ext == ".controller")
            {
                asset = ViewReader.ReadAsset(data, name, siblings);
                if (!type.IsInstanceOfType(asset)) { return null; }
            }
            else if ((ext == ".png" || ext == ".jpg") && type.IsAssignableFrom(typeof(Texture2D)))
            {
                // Missing art: a blank texture.
                asset = new Texture2D();
            }
            else if (type == typeof(GameObject) && byName)
            {
                asset = new GameObject(name, true);
            }
            else
            {
                // Missing art: a blank object of the asked type.
                if (type == typeof(Object) || type.IsAbstract || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) { return null; }
                asset = (Object)Activator.CreateInstance(type, true);
            }
            asset.name = name;
            return asset;
        }
    }

    public class AssetBundle : Object
    {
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

        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }

        public Object LoadAsset(string name, Type type)
        {
            var path = FindPath(name);
            return path == null ? null : Load(path, type, true);
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object { return new AssetBundleRequest(LoadAsset(name, typeof(T))); }

        public T[] LoadAllAssets<T>() where T : Object
        {
            return m_files.Keys.Select(p => Load(p, typeof(T), false)).Where(a => a != null).Cast<T>().ToArray();
        }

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

        Object Load(string path, Type type, bool byName)
        {
            var key = path + "|" + type.FullName;
            Object asset;
            if (!m_loaded.TryGetValue(key, out asset) || !asset)
            {
                asset = AssetFiles.Create(path, m_files[path], type, LoadAsset, byName);
                if (asset != null) { m_loaded[key] = asset; }
            }
            return asset;
        }
    }
}
