using System;

namespace Forest
{
    /// <summary>
    /// ユニットの陣営.
    /// </summary>
    [Flags]
    public enum UnitCategoryMask
    {
        None = 0,
        Ally = 1 << 0,
        Enemy = 1 << 1,
    }
}
