// Stand-in for JsonOrg (the org.json port that ships with the Kii Cloud SDK): JsonObject and JsonArray as
// the game calls them. Parsing is handed to System.Text.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace JsonOrg
{
    public class JsonException : Exception
    {
        public JsonException(string message) : base(message) { }
    }

    public class JsonObject
    {
        readonly List<KeyValuePair<string, object>> m_values = new List<KeyValuePair<string, object>>();

        public JsonObject() { }

        public JsonObject(string json) : this(JsonDocument.Parse(json).RootElement) { }

        internal JsonObject(JsonElement e)
        {
            foreach (var p in e.EnumerateObject()) { Put(p.Name, Json.FromElement(p.Value)); }
        }

        public IEnumerable<string> Keys() { return m_values.Select(v => v.Key); }

        public JsonObject Put(string name, object value)
        {
            var i = m_values.FindIndex(v => v.Key == name);
            var pair = new KeyValuePair<string, object>(name, value);
            if (i >= 0) { m_values[i] = pair; } else { m_values.Add(pair); }
            return this;
        }

        public bool Has(string name) { return m_values.Any(v => v.Key == name); }

        /// <summary>True when the key is missing or null.</summary>
        public bool IsNull(string name) { return Opt(name) == null; }

        public object Opt(string name) { return m_values.Where(v => v.Key == name).Select(v => v.Value).FirstOrDefault(); }

        public object Get(string name)
        {
            if (!Has(name)) { throw new JsonException("JSONObject[" + name + "] not found."); }
            return Opt(name);
        }

        public int GetInt(string name) { return Convert.ToInt32(Get(name), CultureInfo.InvariantCulture); }
        public long GetLong(string name) { return Convert.ToInt64(Get(name), CultureInfo.InvariantCulture); }
        public bool GetBoolean(string name) { return (bool)Get(name); }
        public string GetString(string name) { return Convert.ToString(Get(name), CultureInfo.InvariantCulture); }
        public JsonObject GetJsonObject(string name) { return Json.As<JsonObject>(Get(name), name); }
        public JsonArray GetJsonArray(string name) { return Json.As<JsonArray>(Get(name), name); }

        public override string ToString()
        {
            var sb = new StringBuilder("{");
            for (int i = 0; i < m_values.Count; ++i)
            {
                if (i > 0) { sb.Append(','); }
                sb.Append(JsonSerializer.Serialize(m_values[i].Key)).Append(':').Append(Json.Write(m_values[i].Value));
            }
            return sb.Append('}').ToString();
        }
    }

    public class JsonArray
    {
        readonly List<object> m_values = new List<object>();

        public JsonArray() { }

        public JsonArray(string json) : this(JsonDocument.Parse(json).RootElement) { }

        internal JsonArray(JsonElement e)
        {
            foreach (var item in e.EnumerateArray()) { m_values.Add(Json.FromElement(item)); }
        }

        public JsonArray Put(object value) { m_values.Add(value); return this; }

        public int Length() { return m_values.Count; }

        public object Get(int index) { return m_values[index]; }

        public int GetInt(int index) { return Convert.ToInt32(m_values[index], CultureInfo.InvariantCulture); }

        public string GetString(int index) { return Convert.ToString(m_values[index], CultureInfo.InvariantCulture); }

        public JsonObject GetJsonObject(int index) { return Json.As<JsonObject>(m_values[index], index.ToString()); }

        public override string ToString() { return "[" + string.Join(",", m_values.Select(Json.Write)) + "]"; }
    }

    internal static class Json
    {
        public static object FromElement(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object: return new JsonObject(e);
                case JsonValueKind.Array: return new JsonArray(e);
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Number:
                    int i;
                    long l;
                    if (e.TryGetInt32(out i)) { return i; }
                    if (e.TryGetInt64(out l)) { return l; }
                    return e.GetDouble();
                default: return null;
            }
        }

        public static T As<T>(object value, string name) where T : class
        {
            var t = value as T;
            if (t == null) { throw new JsonException("JSONObject[" + name + "] is not a " + typeof(T).Name + "."); }
            return t;
        }

        public static string Write(object value)
        {
            if (value == null) { return "null"; }
            if (value is string) { return JsonSerializer.Serialize((string)value); }
            if (value is bool) { return (bool)value ? "true" : "false"; }
            if (value is JsonObject || value is JsonArray) { return value.ToString(); }
            if (value is double || value is float) { return Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture); }
            if (value is Enum) { return Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture); }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
