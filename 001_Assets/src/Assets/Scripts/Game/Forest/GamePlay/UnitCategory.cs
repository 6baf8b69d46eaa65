namespace Forest
{
    /// <summary>
    /// ユニットの陣営.
    /// </summary>
    public enum UnitCategory
    {
        Ally,
        Enemy,
    }
}
