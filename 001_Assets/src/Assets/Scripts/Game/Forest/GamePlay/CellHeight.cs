using System;

namespace Forest
{
    /// <summary>
    /// セル内の高さ. Full は地上と低空の両方. どちらも持たないものは空中.
    /// </summary>
    [Flags]
    public enum CellHeight
    {
        None = 0,
        Ground = 1 << 0,
        Low = 1 << 1,
        Full = Ground | Low,
    }
}
