using System;

namespace Priratix
{
    /// <summary>
    /// デバッグ画面の整数エディタの設定.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class DebugIntEditorSettingsAttribute : Attribute {
        /// <summary>16 進数で表示するなら真.</summary>
        public bool Base16 { get; set; }
    }
}
