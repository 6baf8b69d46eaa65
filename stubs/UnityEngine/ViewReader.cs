// Stand-in for the Unity engine's prefab (view) assets. A view here is a JSON tree (.prefab):
//   { "name": "...", "active": true, "layer": 5, "tag": "...",
//     "components": [ { "type": "Forest.HomeMenu", "fields": { "field": value, ... } }, ... ],
//     "children": [ <view>, ... ] }
// "active", "layer", "tag", "components", "children" and "fields" may be left out. A component type is its
// full name or, when that is unique, its short name. Field values (fields of any visibility, or settable
// properties) by the field's type:
//   bool, numbers, strings; an enum by name ("A, B" for flags) or number; Color "#RRGGBB" or "#RRGGBBAA";
//   Vector2/Vector3/Rect as [x, y, ...]; Quaternion as Euler angles [x, y, z];
//   a UnityEngine.Object as a path inside the view ("." is the root, "a/b" a descendant of the root): that
//   GameObject, or its component of the field's type; else the name of an asset beside the view (same
//   bundle or Resources folder); lists and arrays as JSON arrays; any other class as an object of its fields.
// The tree is an asset: it enters the scene (Awake, OnEnable) only when instantiated, with every field set.
// A data asset (.asset: a ScriptableObject, an AudioMixer ...) is { "type": "...", "fields": { ... } } with the
// same field values; its references name assets beside it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    internal static class ViewReader
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

        /// <param name="assets">Finds an asset beside the view by name and type.</param>
        public static GameObject Read(byte[] json, string name, Func<string, Type, Object> assets)
        {
            using (var doc = JsonDocument.Parse(json))
            {
                var pending = new List<Action>();
                var root = Build(doc.RootElement, null, pending);
                root.name = name;
                var outer = s_context;
                s_context = new Context { Root = root, Assets = assets };
                try
                {
                    foreach (var set in pending) { set(); }
                }
                finally
                {
                    s_context = outer;
                }
                return root;
            }
        }

        /// <summary>A data asset: an object of the named type with its fields set.</summary>
        public static Object ReadAsset(byte[] json, string name, Func<string, Type, Object> assets)
        {
            using (var doc = JsonDocument.Parse(json))
            {
                var asset = (Object)Activator.CreateInstance(FindType(Str(doc.RootElement, "type"), typeof(Object)), true);
                asset.name = name;
                JsonElement fields;
                var outer = s_context;
                s_context = new Context { Root = new GameObject(name, true), Assets = assets };
                try
                {
                    if (doc.RootElement.TryGetProperty("fields", out fields)) { SetFields(asset, fields); }
                }
                finally
                {
                    s_context = outer;
                }
                return asset;
            }
        }

        class Context
        {
            public GameObject Root;
            public Func<string, Type, Object> Assets;
        }

        [ThreadStatic] static Context s_context;

        static GameObject Build(JsonElement node, GameObject parent, List<Action> pending)
        {
            var go = new GameObject(Str(node, "name") ?? "GameObject", true);
            JsonElement e;
            if (node.TryGetProperty("active", out e)) { go.SetActive(e.GetBoolean()); }
            if (node.TryGetProperty("layer", out e)) { go.layer = e.GetInt32(); }
            if (node.TryGetProperty("tag", out e)) { go.tag = e.GetString(); }
            if (parent != null) { go.transform.SetParentRaw(parent.transform); }
            if (node.TryGetProperty("components", out e))
            {
                foreach (var spec in e.EnumerateArray())
                {
                    var type = FindType(Str(spec, "type"));
                    var component = go.AddComponent(type);
                    JsonElement fields;
                    if (spec.TryGetProperty("fields", out fields))
                    {
                        var target = component;
                        var values = fields;
                        pending.Add(() => SetFields(target, values));
                    }
                }
            }
            if (node.TryGetProperty("children", out e))
            {
                foreach (var child in e.EnumerateArray()) { Build(child, go, pending); }
            }
            return go;
        }

        static string Str(JsonElement node, string key)
        {
            JsonElement e;
            return node.TryGetProperty(key, out e) ? e.GetString() : null;
        }

        /// <summary>A component (or asset) type by full name, or by short name when only one such type has it.</summary>
        internal static Type FindType(string name, Type baseType = null)
        {
            baseType = baseType ?? typeof(Component);
            Type type;
            if (s_types.TryGetValue(name, out type)) { return type; }
            try { Assembly.Load("Assembly-CSharp"); } catch (Exception) { }
            var all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
            {
                try { return a.GetTypes(); } catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null).ToArray(); }
            }).Where(t => baseType.IsAssignableFrom(t)).ToArray();
            var matches = all.Where(t => t.FullName == name).ToArray();
            if (matches.Length == 0) { matches = all.Where(t => t.Name == name).ToArray(); }
            if (matches.Length != 1) { throw new InvalidOperationException("View: component type '" + name + "' " + (matches.Length == 0 ? "not found" : "is ambiguous")); }
            s_types[name] = matches[0];
            return matches[0];
        }

        static void SetFields(object target, JsonElement fields)
        {
            foreach (var p in fields.EnumerateObject())
            {
                var type = target.GetType();
                FieldInfo f = null;
                PropertyInfo prop = null;
                for (var t = type; t != null && f == null && prop == null; t = t.BaseType)
                {
                    f = t.GetField(p.Name, Members | BindingFlags.DeclaredOnly);
                    if (f == null) { prop = t.GetProperty(p.Name, Members | BindingFlags.DeclaredOnly); }
                }
                if (f != null) { f.SetValue(target, Convert(p.Value, f.FieldType)); }
                else if (prop != null && prop.CanWrite) { prop.SetValue(target, Convert(p.Value, prop.PropertyType)); }
                else { throw new InvalidOperationException("View: " + type.Name + " has no field '" + p.Name + "'"); }
            }
        }

        static float F(JsonElement a, int i) { return a.GetArrayLength() > i ? a[i].GetSingle() : 0f; }

        static object Convert(JsonElement v, Type type)
        {
            if (v.ValueKind == JsonValueKind.Null) { return type.IsValueType ? Activator.CreateInstance(type) : null; }
            if (type == typeof(string)) { return v.GetString(); }
            if (type == typeof(bool)) { return v.GetBoolean(); }
            if (type.IsEnum) { return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString()) : Enum.ToObject(type, v.GetInt64()); }
            if (type.IsPrimitive) { return System.Convert.ChangeType(v.GetDouble(), type, CultureInfo.InvariantCulture); }
            if (type == typeof(Color) || type == typeof(Color32))
            {
                var hex = v.GetString().TrimStart('#');
                var value = uint.Parse(hex.Length == 6 ? hex + "ff" : hex, NumberStyles.HexNumber);
                var c = new Color((value >> 24) / 255f, ((value >> 16) & 0xff) / 255f, ((value >> 8) & 0xff) / 255f, (value & 0xff) / 255f);
                return type == typeof(Color) ? (object)c : (Color32)c;
            }
            if (type == typeof(Vector2)) { return new Vector2(F(v, 0), F(v, 1)); }
            if (type == typeof(Vector3)) { return new Vector3(F(v, 0), F(v, 1), F(v, 2)); }
            if (type == typeof(Rect)) { return new Rect(F(v, 0), F(v, 1), F(v, 2), F(v, 3)); }
            if (type == typeof(Quaternion)) { return Quaternion.Euler(F(v, 0), F(v, 1), F(v, 2)); }
            if (typeof(Object).IsAssignableFrom(type)) { return Reference(v.GetString(), type); }
            if (type.IsArray)
            {
                var items = v.EnumerateArray().Select(x => Convert(x, type.GetElementType())).ToArray();
                var array = Array.CreateInstance(type.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; ++i) { array.SetValue(items[i], i); }
                return array;
            }
            if (typeof(IList).IsAssignableFrom(type) && type.IsGenericType)
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var x in v.EnumerateArray()) { list.Add(Convert(x, type.GetGenericArguments()[0])); }
                return list;
            }
            var obj = Activator.CreateInstance(type, true);
            SetFields(obj, v);
            return obj;
        }

        /// <summary>A path inside the view, else an asset beside it.</summary>
        static Object Reference(string path, Type type)
        {
            var context = s_context;
            var t = path == "." ? context.Root.transform : context.Root.transform.Find(path);
            if (t != null)
            {
                if (type == typeof(GameObject)) { return t.gameObject; }
                var c = t.gameObject.GetComponent(type);
                if (c == null) { throw new InvalidOperationException("View: '" + path + "' has no " + type.Name); }
                return c;
            }
            var asset = context.Assets(path, type);
            if (asset == null) { throw new InvalidOperationException("View: '" + path + "' is neither a path in the view nor an asset"); }
            return asset;
        }
    }
}
