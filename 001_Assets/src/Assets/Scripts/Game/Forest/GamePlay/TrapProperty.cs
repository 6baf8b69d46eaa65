using System;
using Priratix;

#if DEBUG
#endif

namespace Forest
{
#if DEBUG
    [DebugWindow(Caption = "トラップ・プロパティ", Order = 11100, Open = true, Close = true, Suspend = true, Resume = true)]
#endif
    public class TrapProperty
    {
        public TrapProperty() { }

        /// <summary>
        /// 識別シンボル.
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "シンボル名", Order = 100),
         DebugEditableTrashBoxString(LineCount = 1)]
#endif
        public string symbol { get; set; }

        /// <summary>
        /// 名前.
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "名前", Order = 110),
         DebugEditableTrashBoxString(LineCount = 1)]
#endif
        public string name { get; set; }

        /// <summary>
        /// 指定するユニットが働く.
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "ユニット名", Order = 200),
         DebugEditable(Class = typeof(UnitListForTrapPropertyEditor), NonState = true)]
#endif
        string unit { get; set; }
        /// <summary>
        /// 指定するユニットが働く.
        /// </summary>
        public UnitProperty Unit
        {
            get
            {
                if (string.IsNullOrEmpty(unit))
                {
                    return null;
                }
                var sheet = PropertyManager.Instance.UnitPropertySheet;
                return sheet.Records[this.unit];
            }
        }

        /// <summary>
        /// 働く位置に対する距離.
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "働く位置に対する距離", Order = 500),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Integer)]
#endif
        public int distance { get; set; }

        /// <summary>
        /// 一度攻撃したら属性復活を停止するか.
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "一度攻撃したら属性復活を停止するか", Order = 550),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Bool)]
#endif
        public bool atkOnce { get; set; }

        /// <summary>
        /// 指定クッキーで働く.
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "クッキー", Order = 600),
         DebugEditableTrashBoxString(LineCount = 1)]
#endif
        public string cookie { get; set; }

        /// <summary>
        /// 耐久度（クッキー用）.
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "耐久度（クッキー用）", Order = 610),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Integer)]
#endif
        public int durability { get; set; }

        /// <summary>
        /// クッキーの使用コスト.
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "クッキーの使用コスト", Order = 650),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Integer)]
#endif
        public int cost { get; set; }

#if DEBUG
        [DebugEntity(Caption = "スクリプト", Order = 1000),
         DebugEditableTextString(LineCount = 15)]
#endif
        public string script { get; set; }

        /// <summary>
        /// デバッグ用.
        /// </summary>
        public override string ToString()
        {
            return base.GetType().Name + ": " + this.symbol;
        }
    }
}
