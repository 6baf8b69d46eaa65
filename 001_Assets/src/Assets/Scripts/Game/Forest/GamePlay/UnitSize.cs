namespace Forest
{
    /// <summary>
    /// ユニットの大きさ.
    /// </summary>
    public enum UnitSize
    {
        Small,
        Large,
    }
}
