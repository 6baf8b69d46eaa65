#if DEBUG
namespace Forest
{
    /// <summary>
    /// デバッグ画面で攻撃範囲を表すセルの位置.
    /// </summary>
    public struct Point
    {
        public int X { get; set; }
        public int Y { get; set; }
    }
}
#endif
