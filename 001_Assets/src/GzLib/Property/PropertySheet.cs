namespace Priratix
{
    /// <summary>
    /// プロパティシート (キーで引けるレコードの表) を表す型です.
    /// </summary>
    public class PropertySheet<TKey, TRecord>
    {
        /// <summary>
        /// <see cref="PropertySheet{TKey, TRecord}"/> オブジェクトを生成します.
        /// </summary>
        public PropertySheet(PropertySheetRecordList<TKey, TRecord> records)
        {
            this.records = records;
        }

        private PropertySheetRecordList<TKey, TRecord> records;

        /// <summary>
        /// レコードの一覧を取得します.
        /// </summary>
        public PropertySheetRecordList<TKey, TRecord> Records
        {
            get { return this.records; }
        }
    }
}
