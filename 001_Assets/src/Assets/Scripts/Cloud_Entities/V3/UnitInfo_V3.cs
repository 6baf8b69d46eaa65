/*
 * Represents one owned unit. Its stored state is the symbol, experience and awakening count, while
 * level and stats are a cache that SetExp rebuilds. Every path that changes experience, level or
 * awakening (constructors, Deserialize, the Exp, Level and Awakeness setters, and Refresh) ends in
 * SetExp, which caps the experience at what MaxLevel needs, derives the level, and recomputes
 * stats from the unit's generation at that level. Extension methods pick display colors from
 * rarity and from whether the level is at its maximum.
 */
using System;

using Priratix;

namespace Forest
{
public class UnitInfo
{
    #region 定数

    public const int AwakeLimit = 5;
    /// <summary>
    /// MaxLevel is DefaultMaxLevel plus LevelPerAwake for each awakening, so 5 awakenings give 50 +
    /// 50 = 100.
    /// </summary>
    public const int DefaultMaxLevel = 50;
    public const int LevelPerAwake = 10;
    public const int LevelLimit = 100;

    #endregion

    #region フィールド

    [UnityEngine.SerializeField]
    private string symbol;

    [UnityEngine.SerializeField]
    private int exp;

    [UnityEngine.SerializeField]
    private int awakeness;

    /// <summary>
    /// This is filled only by SetExp, and the stat getters read it without recalculating.
    /// </summary>
    struct StatusCache
    {
        public int level;
        public int maxHp;
        public int atk;
        public int def;
        public int mdef;
    }

    StatusCache status = new StatusCache();

    #endregion

    #region 生成終了

    public UnitInfo(string symbol)
            : this(symbol, 1)
    {
    }

    // Constructor
    public UnitInfo(string symbol, int level)
    {
        this.symbol = symbol;
        // Awakening is set first so that MaxLevel admits the requested level. For example, level
        // 50 gives 0, level 51 gives 0 / 10 + 1 = 1, and level 61 gives 10 / 10 + 1 = 2.
        this.awakeness = level <= DefaultMaxLevel ? 0 : (level - DefaultMaxLevel - 1) / LevelPerAwake + 1;
        // The symbol must already be set, because SetLevel and SetExp do nothing when it is null.
        this.Level = level;
    }

    public UnitInfo(UnitInfo_V3 data)
    {
        this.symbol = data.symbol;
        this.awakeness = data.awakeness;
        this.SetExp(data.exp);
    }

    public UnitInfo(UnitInfo src)
    {
        this.symbol = src.symbol;
        this.awakeness = src.awakeness;
        this.SetExp(src.exp);
    }

    public void Deserialize(SerializedUnitInfo data)
    {
        this.symbol = data.symbol;
        this.awakeness = data.awakeness;
        this.SetExp(data.exp);
    }

    #endregion


    #region デバッグ用プロパティ

    /// <summary>
    /// シンボル名
    /// </summary>
    [DebugEntity(Caption = "シンボル名", Order = 100)]
    public string Symbol
    {
        get
        {
            return this.symbol;
        }
    }

    /// <summary>
    /// プロパティ
    /// </summary>
    [DebugEntity(Caption = "プロパティ", Order = 200)]
    public UnitProperty Property
    {
        get
        {
            return PropertyManager.Instance.UnitPropertySheet.Records[symbol];
        }
    }

    /// <summary>
    /// 進化段階情報
    /// </summary>
    [DebugEntity(Caption = "進化段階情報", Order = 210)]
    public UnitGeneration Generation
    {
        get
        {
            // The generation depends on the cached level, so stats switch tables when the level
            // crosses a generation boundary.
            return this.Property.GetUnitGeneration(this.Level);
        }
    }

    /// <summary>
    /// 所持経験値
    /// </summary>
    [DebugEntity(Caption = "経験値", Order = 300, Separate = true)]
    public int Exp
    {
        get
        {
            return this.exp;
        }

        set
        {
            this.SetExp(value);
        }
    }

    /// <summary>
    /// 覚醒度
    /// </summary>
    [DebugEntity(Caption = "覚醒度", Order = 400)]
    public int Awakeness
    {
        get
        {
            return this.awakeness;
        }

        set
        {
            // The value is clamped to the range 0 to 5, then the existing experience is fed back
            // through SetExp so the cap and stats follow the new MaxLevel. Lowering awakening can
            // reduce the stored experience.
            this.awakeness = Utility.Clamp(value, 0, AwakeLimit);
            this.Exp = this.exp;
        }
    }

    /// <summary>
    /// 最大レベル
    /// </summary>
    [DebugEntity(Caption = "最大レベル", Order = 10000, Separate = true)]
    public int MaxLevel
    {
        get
        {
            return DefaultMaxLevel + (this.awakeness * LevelPerAwake);
        }
    }

    /// <summary>
    /// レベル
    /// </summary>
    [DebugEntity(Caption = "レベル", Order = 10010)]
    public int Level
    {
        get
        {
            return this.status.level;
        }

        set
        {
            this.SetLevel(value);
        }
    }
    /// <summary>
    /// HP
    /// </summary>
    [DebugEntity(Caption = "最大HP", Order = 10100)]
    public int MaxHP
    {
        get
        {
            return this.status.maxHp;
        }
    }

    /// <summary>
    /// ATK
    /// </summary>
    [DebugEntity(Caption = "ATK", Order = 10200)]
    public int Atk
    {
        get
        {
            return this.status.atk;
        }
    }

    /// <summary>
    /// DEF
    /// </summary>
    [DebugEntity(Caption = "DEF", Order = 10300)]
    public int Def
    {
        get
        {
            return this.status.def;
        }
    }

    /// <summary>
    /// MDEF
    /// </summary>
    [DebugEntity(Caption = "MDEF", Order = 10400)]
    public int MDef
    {
        get
        {
            return this.status.mdef;
        }
    }

    #endregion


    /// <summary>
    /// ステータスのキャッシュを更新する
    /// </summary>
    public void Refresh()
    {
        // This re-derives level and stats from the unchanged experience.
        this.Exp = this.exp;
    }

    // To String
    public override string ToString()
    {
        return this.GetType().Name + ": " + symbol;
    }


    #region ファンクション

    private void SetExp(int exp)
    {
        // A null symbol leaves the experience and stats untouched.
        if (this.symbol == null) return;
        var maxExp = LevelCalculator.CalcNeadedExp(this.MaxLevel);
        // Experience is capped at the amount needed to reach MaxLevel.
        this.exp = Utility.Clamp(exp, 0, maxExp);

        int level = LevelCalculator.CalcLevel(this.exp);
        // The level is cached before Generation is read, because Generation uses Level.
        this.status.level = level;


        UnitGeneration generation = this.Generation;
        this.status.maxHp = StatusCalculator.CalcMaxHp(level, generation.hp1, generation.hp100);
        this.status.atk = StatusCalculator.CalcAtk(level, generation.atk1, generation.atk100);
        this.status.def = StatusCalculator.CalcDef(level, generation.def1, generation.def100);
        this.status.mdef = StatusCalculator.CalcMDef(level, generation.mdf1, generation.mdf100);
    }

    private void SetLevel(int level)
    {
        if (this.symbol == null) return;

        // The level is clamped to the range 1 to MaxLevel and turned into the experience needed
        // for it, so the level cache is then set from that experience by SetExp.
        level = Utility.Clamp(level, 1, this.MaxLevel);
        var calcExp = LevelCalculator.CalcNeadedExp(level);

        this.Exp = calcExp;
    }

    #endregion
}

public static class UnitInfoExtension
{
    #region ファンクション

    /// <summary>
    /// ユニット名の色を設定する
    /// </summary>
    public static UnityEngine.Color NameColor(this UnitInfo self)
    {
        // Rarity 5 or above, 3 to 4, and exactly 0 each get their own color; any other rarity
        // falls through to white.
        if (5 <= self.Property.rarity)
            return new UnityEngine.Color(0.55f, 0.51f, 0f);
        if (3 <= self.Property.rarity)
            return new UnityEngine.Color(0.41f, 0.41f, 0.45f);
        if (self.Property.rarity == 0)
            return new UnityEngine.Color(1f, 0.08f, 0f);
        return UnityEngine.Color.white;
    }

    /// <summary>
    /// ユニット名のアウトラインの色を設定する
    /// </summary>
    public static UnityEngine.Color NameOutlineColor(this UnitInfo self)
    {
        if (5 <= self.Property.rarity)
            return UnityEngine.Color.white;
        if (3 <= self.Property.rarity)
            return UnityEngine.Color.white;
        if (self.Property.rarity == 0)
            return new UnityEngine.Color(0.2f, 0.02f, 0f);
        return new UnityEngine.Color(0.18f, 0.18f, 0.18f);
    }

    /// <summary>
    /// レベルの色を設定する
    /// </summary>
    public static UnityEngine.Color LevelColor(this UnitInfo self)
    {
        // The level is highlighted only when it equals MaxLevel.
        return self.Level == self.MaxLevel ? new UnityEngine.Color(0.39f, 0.9f, 1f) : UnityEngine.Color.white;
    }

    #endregion
}

}  // end of namespace
