namespace Forest
{
    /// <summary>
    /// コンティニュー選択の結果.
    /// </summary>
    public enum ContinueResult
    {
        Continue,
        Retire,
        AppRestart,
    }
}
