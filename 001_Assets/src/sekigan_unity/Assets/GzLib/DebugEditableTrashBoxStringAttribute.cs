using System;

namespace Priratix
{
    /// <summary>
    /// デバッグ画面で削除できる文字列として編集するメンバを示す.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class DebugEditableTrashBoxStringAttribute : Attribute {
        /// <summary>行数.</summary>
        public int LineCount { get; set; }
    }
}
