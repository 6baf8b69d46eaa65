namespace Forest
{
    /// <summary>
    /// 言語. 日本語 (jpn, JP) はアセットバンドルのバリアントを使わない.
    /// </summary>
    public enum Language
    {
        jpn,
        JP = jpn,
    }
}
