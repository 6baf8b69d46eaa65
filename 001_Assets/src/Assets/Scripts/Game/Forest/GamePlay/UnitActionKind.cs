namespace Forest
{
    /// <summary>
    /// ユニットの行動.
    /// </summary>
    public enum UnitActionKind
    {
        Attack,
        CounterOneThird,
        CounterHalf,
        CounterOne,
    }
}
