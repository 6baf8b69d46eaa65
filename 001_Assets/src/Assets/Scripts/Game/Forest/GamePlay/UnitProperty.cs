using System;
using UnityEngine;
using Priratix;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Linq;

namespace Forest
{
    /// <summary>
    /// ユニットプロパティ.
    /// </summary>
#if DEBUG
    [DebugWindow(Caption = "ユニット・プロパティ", Order = 10800, Open = true, Close = true, Suspend = true, Resume = true)]
#endif
    public class UnitProperty
    {
        public UnitProperty() { }

        /// <summary>
        /// シンボル名.
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "シンボル名", Order = 100),
         DebugEditableTrashBoxString(LineCount = 1)]
#endif
        public string symbol { get; set; }

#if DEBUG
        [DebugEntity(Caption = "短縮名", Order = 101),
         DebugEditableTrashBoxString(LineCount = 1)]
#endif
        public string shortName { get; set; }

        /// <summary>
        /// 名前.
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "名前", Order = 110, Separate = true),
         DebugEditableTextString(LineCount = 1)]
#endif
        public string name { get
            {
                if (MessageManager.Instance.Messages.ContainsLabel(symbol))
                {
                    return MessageManager.Instance.Messages[symbol].Texts[0].ToString();
                }
                else
                {
                    return null; 
                }
            }
        }

#if DEBUG
        [DebugEntity(Caption = "漢字を含む名前か", Order = 111),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Bool, Editable = false)]
#endif
        public bool IsKanjiName
        {
            get
            {
                return this.name != null && Regex.IsMatch(this.name, @"[\p{IsCJKUnifiedIdeographs}\p{IsCJKCompatibilityIdeographs}\p{IsCJKUnifiedIdeographsExtensionA}]|[\uD840-\uD869][\uDC00-\uDFFF]|\uD869[\uDC00-\uDEDF]");
            }
        }

        /// <summary>
        /// ユニット紹介.
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "ユニット紹介", Order = 112),
         DebugEditableTextString(LineCount = 5)]
#endif
        public string introduction { get { 
            if (MessageManager.Instance.Messages.ContainsLabel(symbol))
            {
                return MessageManager.Instance.Messages[symbol].Texts[1].ToString(); 
            }
            else
            {
                return null; 
            }
        } }

        /// <summary>
        /// 特殊情報を返す.
        ///   MessageData の Japanese2, Japanese3 ... に対応し、0, 1, 2 ... を返します.
        ///   MessageData が null だったら null を返します.
        /// </summary>
        public string specialInfo(int level)
        {
            if (!MessageManager.Instance.Messages.ContainsLabel(symbol))
            {
                return null;
            }
            var unitGeneration = this.GetUnitGeneration(level);
            var index = 0;
            var OFFSET_INDEX = 2;

            foreach (var generation in generations)
            {
                if (unitGeneration.level == generation.level)
                {
                    return MessageManager.Instance.Messages[symbol].Texts[index + OFFSET_INDEX].Tokens.ToPlainText();
                }
                index += 1;
            }

            return string.Empty;
        }

        /// <summary>
        /// Lv15 以上で強化が解除される
        /// </summary>
        public string PowerupText(int level)
        {
            if (!MessageManager.Instance.Messages.ContainsLabel(symbol))
            {
                return null;
            }

            if (75 <= level) { return MessageManager.Instance.Messages[symbol].Texts[8].ToString(); }
            else if (45 <= level) { return MessageManager.Instance.Messages[symbol].Texts[7].ToString(); }
            else if (15 <= level) { return MessageManager.Instance.Messages[symbol].Texts[6].ToString(); }
            else { return null; }
        }

        /// <summary>
        /// クラス.
        /// </summary>
        public ClassProperty Class
        {
            get
            {
                if (string.IsNullOrEmpty(@class))
                {
                    return null;
                }
                var sheet = PropertyManager.Instance.ClassPropertySheet;
                return sheet.Records[this.@class];
            }
        }

#if DEBUG
        [DebugEntity(Caption = "クラス", Order = 200, Separate = true),
         DebugEditable(Class = typeof(UnitClassListForUnitPropertyEditor), NonState = true)]
#endif
        string @class { get; set; }

        /// <summary>
        /// 性別
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "性別", Order = 250),
         DebugEditableValue(ValueType = DebugEditableValueTypes.SelectionOfEnum)]
#endif
        public Gender gender { get; set; }

        /// <summary>
        /// ボスかどうか.
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "ボス", Order = 300, Separate = true),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Bool)]
#endif
        public bool boss { get; set; }

#if DEBUG
        [DebugEntity(Caption = "ガチャレアリティ", Order = 350),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Integer)]
#endif
        public int rarity { get; set; }

#if DEBUG
        [DebugEntity(Caption = "最初のガチャで出るかどうか", Order = 355),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Bool)]
#endif
        public bool firstGacha { get; set; }

        /// <summary>
        /// 捕獲した場合のユニット
        /// </summary>
        public UnitProperty CaptureAs
        {
            get
            {
                if (string.IsNullOrEmpty(capture))
                {
                    return null;
                }
                var sheet = PropertyManager.Instance.UnitPropertySheet;
                return sheet.Records[this.capture];
            }
        }

#if DEBUG
        [DebugEntity(Caption = "捕獲", Order = 360),
         DebugEditable(Class = typeof(UnitListForUnitPropertyEditor), NonState = true)]
#endif
        string capture { get; set; }

        /// <summary>
        /// アセット名
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "アセット名", Order = 410, Separate = true),
         DebugEditableTrashBoxString(LineCount = 1)]
#endif
        public string model { get; set; }

        /// <summary>
        /// アニメコントローラ名。 "player", "monster", または ""
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "アニメコントローラ名", Order = 510),
         DebugEditableTrashBoxString(LineCount = 1)]
#endif
        public string animCtrl { get; set; }

        /// <summary>
        /// プレビュー用アセット名
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "プレビュー用モデルアセット名", Order = 550),
         DebugEditableTrashBoxString(LineCount = 1)]
#endif
        public string previewModel { get; set; }

        /// <summary>
        /// 向きを固定するかどうか
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "向きを固定", Order = 600, Separate = true),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Bool)]
#endif
        public bool fixDir { get; set; }

        /// <summary>
        /// 身長
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "身長", Order = 700, Separate = true),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Float)]
#endif
        public float height { get; set; }

        /// <summary>
        /// サイズ
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "サイズ", Order = 710),
         DebugEditableValue(ValueType = DebugEditableValueTypes.SelectionOfEnum)]
#endif
        public UnitSize size { get; set; }

        /// <summary>
        /// 進化段階
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "進化段階", Order = 1000),
         DebugEditable(Class = typeof(UnitGenerationListForUnitPropertyEditor), NonState = true)]
#endif
        public List<UnitGeneration> generations { get; set; }

        /// <summary>
        /// 現在のレベルに対するUnitGenerationを返す.
        /// </summary>
        /// <param name="level">Level.</param>
        public UnitGeneration GetUnitGeneration(int level)
        {
            UnitGeneration result = null;
            foreach (var generation in this.generations)
            {
                if (level < generation.level)
                {
                    break;
                }
                result = generation;
            }
            if (result == null)
            {
                throw new ArgumentException("Lv." + level + " のユニット情報が得られません.", "level");
            }
            return result;
        }


        /// <summary>
        /// デバッグ用.
        /// </summary>
        public override string ToString()
        {
            return base.GetType().Name + ": " + this.symbol;
        }
    }

#if DEBUG
    [DebugWindow(Caption = "ユニット・プロパティ進化段階プロパティ", Order = 10850, Open = true, Close = true, Suspend = true, Resume = true)]
#endif
    public class UnitGeneration
    {
        public UnitGeneration() { }

        /// <summary>
        /// 進化段階レベル
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "進化レベル", EditType = typeof(int), Order = 100),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Integer)]
#endif
        public int level { get; set; }

        /// <summary>
        /// 最大HP
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "最大HP Lv.1", EditType = typeof(int), Order = 1000, Separate = true),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Integer)]
#endif
        public int hp1 { get; set; }

        /// <summary>
        /// 攻撃
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "攻撃 Lv.1", EditType = typeof(int), Order = 1100),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Integer)]
#endif
        public int atk1 { get; set; }

        /// <summary>
        /// 物理防御
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "物理防御 Lv.1", EditType = typeof(int), Order = 1200),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Integer)]
#endif
        public int def1 { get; set; }

        /// <summary>
        /// 魔法防御
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "魔法防御 Lv.1", EditType = typeof(int), Order = 1300),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Integer)]
#endif
        public int mdf1 { get; set; }

        /// <summary>
        /// 最大HP
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "最大HP Lv.100", EditType = typeof(int), Order = 1400, Separate = true),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Integer)]
#endif
        public int hp100 { get; set; }

        /// <summary>
        /// 攻撃
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "攻撃 Lv.100", EditType = typeof(int), Order = 1500),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Integer)]
#endif
        public int atk100 { get; set; }

        /// <summary>
        /// 物理防御
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "物理防御 Lv.100", EditType = typeof(int), Order = 1600),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Integer)]
#endif
        public int def100 { get; set; }

        /// <summary>
        /// 魔法防御
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "魔法防御 Lv.100", EditType = typeof(int), Order = 1700),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Integer)]
#endif
        public int mdf100 { get; set; }

        /// <summary>
        /// 攻撃間隔.
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "攻撃間隔", EditType = typeof(float), Order = 1800, Separate = true),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Float)]
#endif
        public float atkSpan { get; set; }

        /// <summary>
        /// 移動速度
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "移動速度", EditType = typeof(float), Order = 1900),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Float)]
#endif
        public float speed { get; set; }

        /// <summary>
        /// 攻撃対象
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "攻撃対象", EditType = typeof(ReadOnlyCollection<UnitCategory>), Order = 2000, Separate = true),
         DebugEditableValue(ValueType = DebugEditableValueTypes.SelectionOfEnumFlags)]
#endif
        public UnitCategoryMask target { get; set; }

        /// <summary>
        /// オートアタックするか.
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "オートアタック", EditType = typeof(bool), Order = 2050),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Bool)]
#endif
        public bool autoAttack { get; set; }

        /// <summary>
        /// 攻撃範囲
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "攻撃範囲", EditType = typeof(IEnumerable<Point>), Order = 2100),
         DebugEditableValue(ValueType = DebugEditableValueTypes.SelectionOfEnum, EditType = typeof(CellRange))]
#endif
        public CellRange range { get; set; }

        /// <summary>
        /// 攻撃の高さ
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "攻撃の高さ", EditType = typeof(CellHeight), Order = 2200),
         DebugEditableValue(ValueType = DebugEditableValueTypes.SelectionOfEnumFlags)]
#endif
        public CellHeight atkHeight { get; set; }

        /// <summary>
        /// 攻撃優先度付け方法.
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "攻撃優先度付け方法", EditType = typeof(AttackPrioritizeMethod), Order = 2300),
         DebugEditableValue(ValueType = DebugEditableValueTypes.SelectionOfEnum)]
#endif
        public AttackPrioritizeMethod atkPrioritize { get; set; }

        /// <summary>
        /// 攻撃種別.
        /// </summary>
        public AttackProperty AttackType
        {
            get
            {
                if (string.IsNullOrEmpty(attackType))
                {
                    return null;
                }
                var sheet = PropertyManager.Instance.AttackPropertySheet;
                return sheet.Records[this.attackType];
            }
        }

#if DEBUG
        [DebugEntity(Caption = "攻撃種別", EditType = typeof(AttackProperty), Order = 2400),
         DebugEditable(Class = typeof(AttackTypeListForUnitPropertyEditor), NonState = true)]
#endif
        string attackType { get; set; }

        /// <summary>
        /// コリジョン
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "コリジョン", EditType = typeof(CellHeight), Order = 3000, Separate = true),
         DebugEditableValue(ValueType = DebugEditableValueTypes.SelectionOfEnumFlags)]
#endif
        public CellHeight collision { get; set; }

        /// <summary>
        /// 属性.
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "属性", EditType = typeof(Element), Order = 4000, Separate = true),
         DebugEditableValue(ValueType = DebugEditableValueTypes.SelectionOfEnum)]
#endif
        public Element element { get; set; }

        /// <summary>
        /// グループ
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "グループ", EditType = typeof(ReadOnlyCollection<int>), Order = 4100),
         DebugEditableValue(ValueType = DebugEditableValueTypes.SelectionOfEnumFlags),
         DebugIntEditorSettings(Base16 = true)]
#endif
        public UnitGroupMask group { get; set; }

        /// <summary>
        /// ST耐性
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "ST耐性", EditType = typeof(ReadOnlyCollection<int>), Order = 4200),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Integer, Editable = false)]
#endif
        public int[] Resistance { get { return resistance; } }

        int[] resistance { get; set; }

#if DEBUG
        [DebugEntity(Caption = "スキル", Order = 5000, Separate = true),
         DebugEditable(Class = typeof(SkillListForUnitPropertyEditor), NonState = true)]
#endif
        string skill { get; set; }
        /// <summary>
        /// スキル.
        /// </summary>
        public SkillProperty Skill
        {
            get
            {
                if (string.IsNullOrEmpty(skill))
                {
                    return null;
                }
                var sheet = PropertyManager.Instance.SkillPropertySheet;
                return sheet.Records[this.skill];
            }
        }

        /// <summary>
        /// トラップ.
        /// </summary>
        public TrapProperty Trap
        {
            get
            {
                if (string.IsNullOrEmpty(trap))
                {
                    return null;
                }
                var sheet = PropertyManager.Instance.TrapPropertySheet;
                return sheet.Records[this.trap];
            }
        }

#if DEBUG
        [DebugEntity(Caption = "トラップ", Order = 5100),
         DebugEditable(Class = typeof(TrapListForUnitPropertyEditor), NonState = true)]
#endif
        string trap { get; set; }

        /// <summary>
        /// アクションの集合.
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "アクションの集合", EditType = typeof(List<UnitAction>), Order = 6000),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Children, NeedsConfirmationOnClose = true, HasOwnWindow = true)]
#endif
        public List<UnitAction> actions { get; set; }

        /// <summary>
        /// デバッグ用.
        /// </summary>
        public override string ToString()
        {
            return "Lv." + level + " ～";
        }
    }

    /// <summary>
    /// アクション.
    /// </summary>
    public class UnitAction
    {
        public UnitAction() { }

        /// <summary>
        /// 条件.
        /// </summary>
        public UnitActionCondition condition { get; set; }

        /// <summary>
        /// 行動.
        /// </summary>
        public UnitActionKind action { get; set; }

        /// <summary>
        /// クッキー名.
        /// </summary>
        public string cookie { get; set; }
    }

    /// <summary>
    /// UnitPropertySheet の拡張.
    /// </summary>
    public static class UnitPropertySheetExtension
    {
        private static Dictionary<string, UnitProperty> shortNameDict;
        private static PropertySheet<string, UnitProperty> shortNameSheet;

        /// <summary>
        /// ShortName で検索
        /// </summary>
        public static UnitProperty FindByShortName(this PropertySheet<string, UnitProperty> self, string shortName)
        {
            if (shortNameDict == null || shortNameSheet != self)
            {
                shortNameDict = self.Records.ToDictionary(u => u.shortName);
                shortNameSheet = self;
            }

            UnitProperty ret = null;
            if (shortNameDict.TryGetValue(shortName, out ret))
            {
                return ret;
            }
            else
            {
                throw new KeyNotFoundException("ショートネーム: " + shortName + " に対応するユニットは見つかりません.");
            }
        }
    }
}
