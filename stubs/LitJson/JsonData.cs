// Stand-in for LitJson (JsonData, JsonMapper): the members the game calls, written from its callers.
// Parsing is handed to System.Text.Json; JsonData is LitJson's loosely typed tree, JsonMapper.ToObject<T>
// fills public settable properties and public fields by their names, JsonMapper.ToJson writes them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace LitJson
{
    public enum JsonType { None, Object, Array, String, Int, Long, Double, Boolean }

    public class JsonData : IOrderedDictionary, IEnumerable
    {
        readonly JsonType m_type;
        readonly object m_value;
        readonly OrderedDictionary m_object;
        readonly List<JsonData> m_array;

        public JsonData(bool value) { m_type = JsonType.Boolean; m_value = value; }
        public JsonData(int value) { m_type = JsonType.Int; m_value = value; }
        public JsonData(long value) { m_type = JsonType.Long; m_value = value; }
        public JsonData(double value) { m_type = JsonType.Double; m_value = value; }
        public JsonData(string value) { m_type = JsonType.String; m_value = value; }

        JsonData(JsonType type)
        {
            m_type = type;
            if (type == JsonType.Object) { m_object = new OrderedDictionary(); }
            if (type == JsonType.Array) { m_array = new List<JsonData>(); }
        }

        public bool IsObject { get { return m_type == JsonType.Object; } }
        public bool IsArray { get { return m_type == JsonType.Array; } }
        public bool IsString { get { return m_type == JsonType.String; } }
        public bool IsInt { get { return m_type == JsonType.Int; } }
        public bool IsLong { get { return m_type == JsonType.Long; } }
        public bool IsDouble { get { return m_type == JsonType.Double; } }
        public bool IsBoolean { get { return m_type == JsonType.Boolean; } }

        public int Count { get { return IsObject ? m_object.Count : IsArray ? m_array.Count : 0; } }

        public ICollection<string> Keys { get { return IsObject ? m_object.Keys.Cast<string>().ToList() : new List<string>(); } }

        /// <summary>A missing key throws KeyNotFoundException; a JSON null reads as null.</summary>
        public JsonData this[string key]
        {
            get
            {
                Expect(JsonType.Object);
                if (!m_object.Contains(key)) { throw new KeyNotFoundException("The given key '" + key + "' was not present in the JsonData."); }
                return (JsonData)m_object[key];
            }
            set { Expect(JsonType.Object); m_object[key] = value; }
        }

        public JsonData this[int index]
        {
            get { return IsArray ? m_array[index] : (JsonData)m_object[index]; }
            set { if (IsArray) { m_array[index] = value; } else { m_object[index] = value; } }
        }

        public bool ContainsKey(string key) { return IsObject && m_object.Contains(key); }

        public int Add(object value)
        {
            Expect(JsonType.Array);
            m_array.Add(value as JsonData ?? Wrap(value));
            return m_array.Count - 1;
        }

        public static explicit operator bool(JsonData data) { data.Expect(JsonType.Boolean); return (bool)data.m_value; }
        public static explicit operator int(JsonData data) { data.Expect(JsonType.Int); return (int)data.m_value; }
        public static explicit operator long(JsonData data)
        {
            if (data.IsInt) { return (int)data.m_value; }
            data.Expect(JsonType.Long);
            return (long)data.m_value;
        }
        public static explicit operator double(JsonData data) { data.Expect(JsonType.Double); return (double)data.m_value; }
        public static explicit operator string(JsonData data) { data.Expect(JsonType.String); return (string)data.m_value; }

        public static implicit operator JsonData(bool v) { return new JsonData(v); }
        public static implicit operator JsonData(int v) { return new JsonData(v); }
        public static implicit operator JsonData(long v) { return new JsonData(v); }
        public static implicit operator JsonData(double v) { return new JsonData(v); }
        public static implicit operator JsonData(string v) { return new JsonData(v); }

        void Expect(JsonType type)
        {
            if (m_type != type) { throw new InvalidCastException("Instance of JsonData is not a " + type + " (it is " + m_type + ")"); }
        }

        static JsonData Wrap(object value)
        {
            if (value == null) { return null; }
            if (value is bool) { return new JsonData((bool)value); }
            if (value is int) { return new JsonData((int)value); }
            if (value is long) { return new JsonData((long)value); }
            if (value is float || value is double) { return new JsonData(Convert.ToDouble(value)); }
            return new JsonData(value.ToString());
        }

        internal static JsonData FromElement(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var obj = new JsonData(JsonType.Object);
                    foreach (var p in e.EnumerateObject()) { obj.m_object[p.Name] = FromElement(p.Value); }
                    return obj;
                case JsonValueKind.Array:
                    var arr = new JsonData(JsonType.Array);
                    foreach (var item in e.EnumerateArray()) { arr.m_array.Add(FromElement(item)); }
                    return arr;
                case JsonValueKind.String: return new JsonData(e.GetString());
                case JsonValueKind.True: return new JsonData(true);
                case JsonValueKind.False: return new JsonData(false);
                case JsonValueKind.Number:
                    int i;
                    long l;
                    if (e.TryGetInt32(out i)) { return new JsonData(i); }
                    if (e.TryGetInt64(out l)) { return new JsonData(l); }
                    return new JsonData(e.GetDouble());
                default: return null;
            }
        }

        public string ToJson()
        {
            var sb = new StringBuilder();
            Write(sb, this);
            return sb.ToString();
        }

        static void Write(StringBuilder sb, JsonData d)
        {
            if (d == null) { sb.Append("null"); return; }
            switch (d.m_type)
            {
                case JsonType.Object:
                    sb.Append('{');
                    bool first = true;
                    foreach (DictionaryEntry p in d.m_object)
                    {
                        if (!first) { sb.Append(','); }
                        first = false;
                        sb.Append(JsonSerializer.Serialize((string)p.Key)).Append(':');
                        Write(sb, (JsonData)p.Value);
                    }
                    sb.Append('}');
                    break;
                case JsonType.Array:
                    sb.Append('[');
                    for (int i = 0; i < d.m_array.Count; ++i)
                    {
                        if (i > 0) { sb.Append(','); }
                        Write(sb, d.m_array[i]);
                    }
                    sb.Append(']');
                    break;
                case JsonType.String: sb.Append(JsonSerializer.Serialize((string)d.m_value)); break;
                case JsonType.Boolean: sb.Append((bool)d.m_value ? "true" : "false"); break;
                case JsonType.Double: sb.Append(((double)d.m_value).ToString("R", CultureInfo.InvariantCulture)); break;
                default: sb.Append(Convert.ToString(d.m_value, CultureInfo.InvariantCulture)); break;
            }
        }

        /// <summary>Objects and arrays as JSON text; a scalar as its value, as LitJson does.</summary>
        public override string ToString()
        {
            if (IsObject || IsArray) { return ToJson(); }
            return Convert.ToString(m_value, CultureInfo.InvariantCulture);
        }

        public IEnumerator GetEnumerator()
        {
            if (IsArray) { return m_array.GetEnumerator(); }
            if (IsObject) { return m_object.GetEnumerator(); }
            return Enumerable.Empty<JsonData>().GetEnumerator();
        }

        IDictionaryEnumerator IOrderedDictionary.GetEnumerator() { Expect(JsonType.Object); return m_object.GetEnumerator(); }
        IDictionaryEnumerator IDictionary.GetEnumerator() { Expect(JsonType.Object); return m_object.GetEnumerator(); }
        object IOrderedDictionary.this[int index] { get { return this[index]; } set { this[index] = (JsonData)value; } }
        void IOrderedDictionary.Insert(int index, object key, object value) { m_object.Insert(index, key, value); }
        void IOrderedDictionary.RemoveAt(int index) { m_object.RemoveAt(index); }
        object IDictionary.this[object key] { get { return this[(string)key]; } set { this[(string)key] = (JsonData)value; } }
        ICollection IDictionary.Keys { get { return m_object.Keys; } }
        ICollection IDictionary.Values { get { return m_object.Values; } }
        bool IDictionary.IsFixedSize { get { return false; } }
        bool IDictionary.IsReadOnly { get { return false; } }
        void IDictionary.Add(object key, object value) { this[(string)key] = (JsonData)value; }
        void IDictionary.Clear() { m_object.Clear(); }
        bool IDictionary.Contains(object key) { return ContainsKey((string)key); }
        void IDictionary.Remove(object key) { m_object.Remove(key); }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)m_object).CopyTo(array, index); }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return this; } }
    }

    public static class JsonMapper
    {
        public static JsonData ToObject(string json)
        {
            using (var doc = JsonDocument.Parse(json))
            {
                return JsonData.FromElement(doc.RootElement);
            }
        }

        /// <summary>Public fields and properties by their names; the writing is handed to System.Text.Json.</summary>
        public static string ToJson(object obj) { return JsonSerializer.Serialize(obj, obj == null ? typeof(object) : obj.GetType(), new JsonSerializerOptions { IncludeFields = true }); }

        public static T ToObject<T>(string json) { return (T)Convert(ToObject(json), typeof(T)); }

        public static object ToObject(string json, Type type) { return Convert(ToObject(json), type); }

        internal static object Convert(JsonData data, Type type)
        {
            var nullable = Nullable.GetUnderlyingType(type);
            if (data == null) { return type.IsValueType && nullable == null ? Activator.CreateInstance(type) : null; }
            if (nullable != null) { type = nullable; }
            if (type == typeof(JsonData) || type == typeof(object)) { return data; }
            if (type == typeof(string)) { return data.IsString ? (string)data : data.ToString(); }
            if (type.IsEnum) { return data.IsString ? Enum.Parse(type, (string)data) : Enum.ToObject(type, System.Convert.ToInt64(Scalar(data), CultureInfo.InvariantCulture)); }
            if (type == typeof(DateTime)) { return DateTime.Parse((string)data, CultureInfo.InvariantCulture); }
            if (type.IsPrimitive || type == typeof(decimal)) { return System.Convert.ChangeType(Scalar(data), type, CultureInfo.InvariantCulture); }
            if (type.IsArray)
            {
                var element = type.GetElementType();
                var array = Array.CreateInstance(element, data.Count);
                for (int i = 0; i < data.Count; ++i) { array.SetValue(Convert(data[i], element), i); }
                return array;
            }
            var target = Activator.CreateInstance(type, true);
            if (target is IDictionary)
            {
                var valueType = type.IsGenericType ? type.GetGenericArguments()[1] : typeof(object);
                foreach (var key in data.Keys) { ((IDictionary)target)[key] = Convert(data[key], valueType); }
                return target;
            }
            if (target is IList)
            {
                var element = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
                foreach (JsonData item in data) { ((IList)target).Add(Convert(item, element)); }
                return target;
            }
            foreach (var key in data.Keys)
            {
                var p = type.GetProperty(key, BindingFlags.Instance | BindingFlags.Public);
                if (p != null && p.CanWrite) { p.SetValue(target, Convert(data[key], p.PropertyType)); continue; }
                var f = type.GetField(key, BindingFlags.Instance | BindingFlags.Public);
                if (f != null) { f.SetValue(target, Convert(data[key], f.FieldType)); }
            }
            return target;
        }

        static object Scalar(JsonData data)
        {
            if (data.IsInt) { return (int)data; }
            if (data.IsLong) { return (long)data; }
            if (data.IsDouble) { return (double)data; }
            if (data.IsBoolean) { return (bool)data; }
            return (string)data;
        }
    }
}
