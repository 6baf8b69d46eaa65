using System;

namespace Priratix
{
    /// <summary>
    /// デバッグ画面で値として編集するメンバを示す.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class DebugEditableValueAttribute : Attribute {
        /// <summary>値の種類.</summary>
        public DebugEditableValueTypes ValueType { get; set; }

        /// <summary>編集できるなら真.</summary>
        public bool Editable { get; set; }

        /// <summary>編集に使う型.</summary>
        public Type EditType { get; set; }

        /// <summary>専用のウィンドウを持つなら真.</summary>
        public bool HasOwnWindow { get; set; }

        /// <summary>閉じるときに確認するなら真.</summary>
        public bool NeedsConfirmationOnClose { get; set; }
    }
}
