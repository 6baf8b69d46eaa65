using System;

namespace Priratix
{
    /// <summary>
    /// デバッグ画面で専用のエディタにより編集するメンバを示す.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class DebugEditableAttribute : Attribute {
        /// <summary>エディタのクラス.</summary>
        public Type Class { get; set; }

        /// <summary>状態を持たないなら真.</summary>
        public bool NonState { get; set; }
    }
}
