using Priratix;
using System;
using System.Collections.Generic;

namespace Forest
{
#if DEBUG
    [DebugWindow(Caption = "スキル・プロパティ", Order = 10900, Open = true, Close = true, Suspend = true, Resume = true)]
#endif
    public class SkillProperty
    {
        public SkillProperty() { }

#if DEBUG
        [DebugEntity(Caption = "シンボル名", Order = 100),
         DebugEditableTrashBoxString(LineCount = 1)]
#endif
        public string symbol { get; set; }

#if DEBUG
        [DebugEntity(Caption = "名前", Order = 200),
         DebugEditableTrashBoxString(LineCount = 1)]
#endif
        public string name { get; set; }

#if DEBUG
        [DebugEntity(Caption = "攻撃種別参照先", Order = 500),
         DebugEditable(Class = typeof(AttackTypeListForSkillPropertyEditor), NonState = true)]
#endif
        string attackType { get; set; }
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
        [DebugEntity(Caption = "回復効果", Order = 600),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Integer)]
#endif
        public int healRate { get; set; }

#if DEBUG
        [DebugEntity(Caption = "追加効果", Order = 700),
         DebugEditable(Class = typeof(AttackAdditionalEffectListForSkillPropertyEditor), NonState = true)]
#endif
        public List<AttackAdditionalEffect> additional { get; set; }

#if DEBUG
        [DebugEntity(Caption = "チャージ量", Order = 800),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Integer)]
#endif
        public List<int> addCharge { get; set; }

        /// <summary>
        /// デバッグ用.
        /// </summary>
        public override string ToString()
        {
            return base.GetType().Name + ": " + this.symbol;
        }
    }
}
