namespace Priratix
{
    /// <summary>
    /// テキストの垂直方向の配置.
    /// </summary>
    public enum TextVAlign
    {
        Top,
        Middle,
        Bottom,
    }
}
