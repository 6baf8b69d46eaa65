using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LitJson;

namespace Priratix
{
    /// <summary>
    /// プロパティシートの読み込み.
    /// すべてのシートは同じ形式 (gzprpj) の JSON です:
    /// <code>
    /// { "type": "gzprpj", "version": 1,
    ///   "records": [ { "プロパティ名": 値, ... }, ... ] }
    /// </code>
    /// 各レコードは <see cref="JsonDataDeserializer"/> の規則でレコード型に展開します
    /// (プロパティ名は大文字小文字を区別し, 非公開でも書き込めれば設定する. 未知のキーは無視し,
    /// 現れないプロパティは既定値のまま. 列挙型は名前, フラグは "A, B", Color は "#RRGGBB[AA]",
    /// リストは配列, 入れ子のレコードはオブジェクト).
    /// レコードのキーはレコード型で最初に宣言されたプロパティで, 重複したキーは受け付けません.
    /// レコードはファイルの順に並びます.
    /// </summary>
    public static class PropertySheetReader
    {
        /// <summary>
        /// プロパティファイルの形式名を定義します.
        /// </summary>
        private const string FileType = "gzprpj";

        /// <summary>
        /// 対応するプロパティファイルの形式バージョン番号を定義します.
        /// </summary>
        private const int CurrentVersion = 1;

        /// <summary>
        /// シートを読み込みます.
        /// </summary>
        /// <param name="sheetName">シート名 (エラーメッセージに使う).</param>
        /// <param name="text">シートの JSON.</param>
        public static PropertySheet<TKey, TRecord> Read<TKey, TRecord>(string sheetName, string text)
        {
            JsonData root = JsonMapper.ToObject(text);
            if (!root.ContainsKey("type") || (string) root["type"] != FileType) {
                throw new InvalidOperationException(sheetName + " はプロパティシートではありません.");
            }
            if ((int) root["version"] != CurrentVersion) {
                throw new InvalidOperationException(sheetName + " のバージョン番号が想定と異なります.");
            }

            PropertyInfo keyProperty = typeof(TRecord)
                .GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .OrderBy(p => p.MetadataToken)
                .First();

            var records = new List<KeyValuePair<TKey, TRecord>>();
            var keys = new HashSet<TKey>();
            foreach (JsonData data in (IEnumerable) root["records"]) {
                var record = (TRecord) JsonDataDeserializer.Deserialize(data, typeof(TRecord));
                var key = (TKey) keyProperty.GetValue(record, null);
                if (!keys.Add(key)) {
                    throw new InvalidOperationException(sheetName + ": キー " + key + " が重複しています.");
                }
                records.Add(new KeyValuePair<TKey, TRecord>(key, record));
            }

            return new PropertySheet<TKey, TRecord>(new PropertySheetRecordList<TKey, TRecord>(records));
        }
    }
}
