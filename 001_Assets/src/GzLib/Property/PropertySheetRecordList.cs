using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Priratix
{
    /// <summary>
    /// プロパティシートのレコードの一覧です. ファイルの順に列挙し, キーで引けます.
    /// </summary>
    public class PropertySheetRecordList<TKey, TRecord> : IEnumerable<TRecord>
    {
        /// <summary>
        /// <see cref="PropertySheetRecordList{TKey, TRecord}"/> オブジェクトを生成します.
        /// </summary>
        /// <param name="records">キーとレコードの対 (ファイルの順).</param>
        public PropertySheetRecordList(IEnumerable<KeyValuePair<TKey, TRecord>> records)
        {
            this.order = records.Select(r => r.Value).ToList();
            this.dict = records.ToDictionary(r => r.Key, r => r.Value);
        }

        private List<TRecord> order;
        private Dictionary<TKey, TRecord> dict;

        /// <summary>
        /// キーでレコードを取得します. ないキーには KeyNotFoundException が発生します.
        /// </summary>
        public TRecord this[TKey key]
        {
            get
            {
                TRecord record;
                if (!this.dict.TryGetValue(key, out record)) {
                    throw new KeyNotFoundException("キー " + key + " のレコードはありません.");
                }
                return record;
            }
        }

        /// <summary>
        /// レコード数を取得します.
        /// </summary>
        public int Count
        {
            get { return this.order.Count; }
        }

        public IEnumerator<TRecord> GetEnumerator()
        {
            return this.order.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.order.GetEnumerator();
        }
    }
}
