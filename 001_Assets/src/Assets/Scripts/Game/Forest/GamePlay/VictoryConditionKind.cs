namespace Forest
{
    /// <summary>
    /// クエストの星の条件. None 以外は同名の勝利条件クラス (Forest.VictoryConditions) を表す.
    /// </summary>
    public enum VictoryConditionKind
    {
        None,
        AffectBadCondition,
        AttackAny,
        AttackToBoss,
        AvoidUnitCondition,
        BuildTrap,
        ContainsAll,
        ContainsPartyMember,
        ContainsPrincessAndSword,
        Defeat,
        DefeatAll,
        DefeatAny,
        DefeatAnyByEffectiveElement,
        DefeatAnyBySingle,
        DefeatAnyByUnitGroup,
        DefeatAnyOnPlayerField,
        DefeatByCounter,
        DefeatByFemale,
        DefeatByMale,
        DefeatBySlipDamage,
        DefeatBySpecialAttack,
        DefeatByUnitGroup,
        DefeatOnPlayerField,
        DefeatSwordByMage,
        NoBadConditions,
        NoContinueNoDeath,
        NoEntryAllToPlayerField,
        NoEntryToPlayerField,
        OnlyGoldUnits,
        OnlyNormalUnits,
        OnlySilverUnits,
        PartyMemberLimit,
        UnuseBomb,
        UseBomb,
        WithoutHuman,
        WithoutKanjiUnits,
    }
}
