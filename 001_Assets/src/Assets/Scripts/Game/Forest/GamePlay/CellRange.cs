namespace Forest
{
    /// <summary>
    /// 攻撃範囲.
    /// </summary>
    public enum CellRange
    {
        SameCell,
        Front,
        Front2,
        Front2P,
        Front3,
        Front3P,
        Front4,
        Front4P,
        FrontWide,
        FrontAndBack,
        FrontAndSide,
        Front2Wide,
        Around,
        X3_Front,
        X3_RandomFront,
        X3_FnB,
        X3_FnS,
        X3_Around,
        All,
    }
}
