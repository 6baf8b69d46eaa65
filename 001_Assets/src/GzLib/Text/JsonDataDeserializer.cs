using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using LitJson;
using UnityEngine;

namespace Priratix
{
    /// <summary>
    /// <see cref="JsonData"/> をオブジェクトに展開するユーティリティ型です.
    /// </summary>
    public static class JsonDataDeserializer
    {
        /// <summary>
        /// JSON オブジェクトのキーと同名 (大文字小文字を区別) の書き込めるプロパティ (非公開も含む) に値を設定した
        /// オブジェクトを生成します. 未知のキーは無視し, 現れないプロパティは既定値のままにします.
        /// 値は型に従って読みます: 列挙型は名前 ("A, B" でフラグの組) か数値, Color は "#RRGGBB" か "#RRGGBBAA",
        /// List と配列は JSON 配列, その他のクラスは JSON オブジェクト.
        /// </summary>
        /// <param name="json">JSON オブジェクト. null なら既定値のオブジェクトを返します.</param>
        /// <param name="type">生成する型.</param>
        public static object Deserialize(JsonData json, Type type)
        {
            object result = Activator.CreateInstance(type, true);
            if (json == null) {
                return result;
            }

            foreach (string key in json.Keys) {
                PropertyInfo property = FindProperty(type, key);
                if (property == null) {
                    continue;
                }
                property.SetValue(result, ConvertValue(json[key], property.PropertyType), null);
            }
            return result;
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType) {
                PropertyInfo property = t.GetProperty(
                    name,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly
                    );
                if (property != null) {
                    return property.CanWrite ? property : null;
                }
            }
            return null;
        }

        private static object ConvertValue(JsonData value, Type type)
        {
            Type nullable = Nullable.GetUnderlyingType(type);
            if (value == null) {
                return type.IsValueType && nullable == null ? Activator.CreateInstance(type) : null;
            }
            if (nullable != null) {
                type = nullable;
            }
            if (type.IsEnum) {
                if (value.IsString) {
                    return Enum.Parse(type, (string) value);
                }
                return Enum.ToObject(type, (long) value);
            }
            if (type == typeof(string)) {
                return value.IsString ? (string) value : value.ToString();
            }
            if (type == typeof(bool)) {
                return (bool) value;
            }
            if (type == typeof(Color)) {
                return ColorUtility.ParseHexString(((string) value).TrimStart('#'));
            }
            if (value.IsDouble) {
                return Convert.ChangeType((double) value, type, CultureInfo.InvariantCulture);
            }
            if (value.IsInt || value.IsLong) {
                return Convert.ChangeType((long) value, type, CultureInfo.InvariantCulture);
            }
            if (value.IsArray) {
                Type elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = new List<object>();
                foreach (JsonData item in (IEnumerable) value) {
                    items.Add(ConvertValue(item, elementType));
                }
                if (type.IsArray) {
                    Array array = Array.CreateInstance(elementType, items.Count);
                    for (int i = 0; i < items.Count; ++i) {
                        array.SetValue(items[i], i);
                    }
                    return array;
                }
                var list = (IList) Activator.CreateInstance(type);
                foreach (object item in items) {
                    list.Add(item);
                }
                return list;
            }
            if (value.IsObject) {
                return Deserialize(value, type);
            }
            throw new InvalidOperationException(
                value.ToString() + " を " + type.Name + " として読み取れません."
                );
        }
    }
}
