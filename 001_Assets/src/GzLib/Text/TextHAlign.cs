namespace Priratix
{
    /// <summary>
    /// テキストの水平方向の配置.
    /// </summary>
    public enum TextHAlign
    {
        Left,
        Center,
        Right,
    }
}
