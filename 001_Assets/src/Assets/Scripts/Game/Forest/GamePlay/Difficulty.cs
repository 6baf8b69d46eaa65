namespace Forest
{
    /// <summary>
    /// クエストの難易度. 値はリストの添字. Monster は Hard の表示名.
    /// </summary>
    public enum Difficulty
    {
        Normal = 0,
        Hard = 1,
        Hell = 2,
        Monster = Hard,
    }
}
