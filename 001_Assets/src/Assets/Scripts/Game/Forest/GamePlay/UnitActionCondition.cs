namespace Forest
{
    /// <summary>
    /// ユニットの行動のきっかけ.
    /// </summary>
    public enum UnitActionCondition
    {
        AnyDamage,
        PhysicalDamage,
        MagicalDamage,
        TouchDamage,
    }
}
