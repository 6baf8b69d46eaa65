// Stand-in for MiniJSON as the VeldaNix plugin bundles it (namespace VeldaNixMiniJSON): written from its callers,
// parsing and writing handed to System.Text.Json. Deserialize gives objects as Dictionary<string, object>, arrays as
// List<object>, integers as long, other numbers as double, strings, bools and null; malformed text gives null.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace VeldaNixMiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) { return null; }
            try
            {
                using (var doc = JsonDocument.Parse(json)) { return Read(doc.RootElement); }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object Read(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => Read(p.Value));
                case JsonValueKind.Array: return e.EnumerateArray().Select(Read).ToList();
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Number:
                    long l;
                    return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
                default: return null;
            }
        }

        /// <summary>Dictionaries as objects, other collections as arrays, numbers, strings, bools and null.</summary>
        public static string Serialize(object obj)
        {
            return JsonSerializer.Serialize(Plain(obj));
        }

        static object Plain(object obj)
        {
            if (obj == null || obj is string || obj is bool) { return obj; }
            var dictionary = obj as IDictionary;
            if (dictionary != null)
            {
                var result = new Dictionary<string, object>();
                foreach (DictionaryEntry entry in dictionary) { result[entry.Key.ToString()] = Plain(entry.Value); }
                return result;
            }
            var list = obj as IEnumerable;
            if (list != null) { return list.Cast<object>().Select(Plain).ToList(); }
            if (obj is char) { return obj.ToString(); }
            if (obj is float || obj is double || obj is decimal) { return System.Convert.ToDouble(obj, CultureInfo.InvariantCulture); }
            if (obj.GetType().IsPrimitive || obj.GetType().IsEnum) { return System.Convert.ToInt64(obj, CultureInfo.InvariantCulture); }
            return obj.ToString();
        }
    }
}
