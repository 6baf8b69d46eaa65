namespace Forest
{
    /// <summary>
    /// サーバーから送られてくるユニットの情報.
    /// </summary>
    public class SerializedUnitInfo
    {
        public string symbol;
        public int exp;
        public int awakeness;
    }
}
