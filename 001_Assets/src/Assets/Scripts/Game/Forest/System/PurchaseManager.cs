using System;
using Priratix;
using UnityEngine;
using Forest;
using UnityEngine.UI;

namespace Forest
{
#if DEBUG
    [DebugWindow(Caption = "ショップアイテム・プロパティ", Order = 11750, Open = true, Close = true, Suspend = true, Resume = true)]
#endif
    public class ShopItemProperty
    {
        public ShopItemProperty() { }

        /// <summary>
        /// 識別シンボル.
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "シンボル", Order = 100),
         DebugEditableTrashBoxString(LineCount = 1)]
#endif
        public string symbol { get; set; }

        /// <summary>
        /// 割引なしの数.
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "割引なしの数", Order = 200),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Integer)]
#endif
        public int count { get; set; }

        /// <summary>
        /// おまけの数.
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "おまけの数", Order = 300),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Integer)]
#endif
        public int omake { get; set; }

        /// <summary>
        /// コストの数
        /// </summary>
        public int TotalCount { get { return this.count + this.omake; } }

        /// <summary>
        /// 販売価格
        /// </summary>
        private int iOS_price { get; set; }
#if DEBUG
        [DebugEntity(Caption = "販売価格/円", Order = 500),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Integer),
         KeyPath(".iOS.販売価格/円", ReplacementString = ".iOS.販売価格/円")]
#endif
        private int android_price { get; set; }
        /// <summary>
        /// 販売価格
        /// </summary>
        public int Price { get { return this.android_price; } }

        private string iOS_productID { get; set; }
#if DEBUG
        [DebugEntity(Caption = "PID", Order = 700),
         DebugEditableTrashBoxString(LineCount = 1),
         KeyPath(".iOS.PID", ReplacementString = ".iOS.PID")]
#endif
        private string android_productID { get; set; }
        /// <summary>
        /// 商品ID
        /// </summary>
        public string ProductID { get { return this.android_productID; } }
    }
}
