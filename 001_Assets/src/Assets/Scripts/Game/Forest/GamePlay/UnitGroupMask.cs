using System;

namespace Forest
{
    /// <summary>
    /// ユニットの種族と属性. 属性 (Fire から Saint) は AttackSpecialEffect の属性と同じ順.
    /// </summary>
    [Flags]
    public enum UnitGroupMask
    {
        Fire = 1 << 0,
        Ice = 1 << 1,
        Thunder = 1 << 2,
        Saint = 1 << 3,
        Human = 1 << 4,
        Beast = 1 << 5,
        Fairy = 1 << 6,
        Undead = 1 << 7,
        Giant = 1 << 8,
        Fish = 1 << 9,
        Insect = 1 << 10,
        Plant = 1 << 11,
        Dragon = 1 << 12,
        Demon = 1 << 13,
        Spirit = 1 << 14,
        Flying = 1 << 15,
        Golem = 1 << 16,
    }
}
