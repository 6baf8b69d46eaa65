using System;
using System.Globalization;
using System.Reflection;
using LitJson;

namespace Priratix
{
    /// <summary>
    /// <see cref="JsonData"/> をオブジェクトに展開するユーティリティ型です.
    /// </summary>
    public static class JsonDataDeserializer
    {
        /// <summary>
        /// JSON オブジェクトのキーと同名の公開プロパティに値を設定したオブジェクトを生成します.
        /// 未知のキーは無視し, 現れないプロパティは既定値のままにします.
        /// </summary>
        /// <param name="json">JSON オブジェクト. null なら既定値のオブジェクトを返します.</param>
        /// <param name="type">生成する型.</param>
        public static object Deserialize(JsonData json, Type type)
        {
            object result = Activator.CreateInstance(type);
            if (json == null) {
                return result;
            }

            foreach (string key in json.Keys) {
                PropertyInfo property = type.GetProperty(key, BindingFlags.Instance | BindingFlags.Public);
                if (property == null || !property.CanWrite) {
                    continue;
                }
                property.SetValue(result, ConvertValue(json[key], property.PropertyType), null);
            }
            return result;
        }

        private static object ConvertValue(JsonData value, Type type)
        {
            if (value == null) {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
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
            if (value.IsDouble) {
                return Convert.ChangeType((double) value, type, CultureInfo.InvariantCulture);
            }
            if (value.IsInt || value.IsLong) {
                return Convert.ChangeType((long) value, type, CultureInfo.InvariantCulture);
            }
            throw new InvalidOperationException(
                value.ToString() + " を " + type.Name + " として読み取れません."
                );
        }
    }
}
