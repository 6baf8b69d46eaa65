namespace Forest
{
/// <summary>
/// イベントフラグ (UserBasicInfo の 64 ビット). 0 から章ごとのシナリオのフラグ (章 - 1).
/// </summary>
public enum EventFlags
{
    Chapter1 = 0,
    Chapter2,
    Chapter3,
    Chapter4,
    Chapter5,
    Chapter6,
    Chapter7,
    Chapter8,
    Chapter9,
    Chapter10,
    MainScenarioEnding = 32,
    Tutorial_Dead,
    Tutorial_Pinch,
    Tutorial_BossEnemy,
    Tutorial_AP,
    Tutorial_Gacha,
    Tutorial_StageOpen,
    Tutorial_Difficlty,
    Tutorial_TeamEdit,
}
}  // end of namespace
