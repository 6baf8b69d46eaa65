// Stand-in for the Unity engine's Resources: assets from the game's Resources folders, which the build copies
// into a Resources folder next to the program. Asset kinds as in AssetBundle (AssetFiles).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

        static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type type)
        {
            var key = path + "|" + type.FullName;
            Object asset;
            if (s_loaded.TryGetValue(key, out asset) && asset) { return asset; }
            var dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? string.Empty);
            var file = Directory.Exists(dir)
                ? Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path))
                : null;
            if (file == null) { return null; }
            asset = AssetFiles.Create(file, File.ReadAllBytes(file), type, Load, true);
            if (asset != null) { s_loaded[key] = asset; }
            return asset;
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

        /// <summary>A new player reads the folder again.</summary>
        internal static void Clear() { s_loaded.Clear(); }
    }
}
