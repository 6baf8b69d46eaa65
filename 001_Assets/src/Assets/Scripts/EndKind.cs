namespace Forest
{
    /// <summary>
    /// ウェーブの終わり方. 戦闘中は None.
    /// </summary>
    public enum EndKind
    {
        None,
        Win,
        Lose,
        GiveUp,
    }
}
