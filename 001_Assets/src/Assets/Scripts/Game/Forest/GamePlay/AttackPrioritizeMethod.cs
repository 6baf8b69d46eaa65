namespace Forest
{
    /// <summary>
    /// 攻撃対象の優先方法.
    /// </summary>
    public enum AttackPrioritizeMethod
    {
        None,
        Front,
        MinHp,
        MaxHp,
        MinHpRate,
        MaxHpRate,
        MinLevel,
        MaxLevel,
        MinAtk,
        MaxAtk,
        MinDef,
        MaxDef,
        MinMDef,
        MaxMDef,
        MinAtkSpan,
        MaxAtkSpan,
        Healer,
    }
}
