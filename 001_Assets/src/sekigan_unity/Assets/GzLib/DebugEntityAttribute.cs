using System;

namespace Priratix
{
    /// <summary>
    /// デバッグ画面に表示するメンバを示す.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class DebugEntityAttribute : Attribute {
        /// <summary>表示名.</summary>
        public string Caption { get; set; }

        /// <summary>表示順.</summary>
        public int Order { get; set; }

        /// <summary>前に区切りを入れるなら真.</summary>
        public bool Separate { get; set; }

        /// <summary>編集できないなら真.</summary>
        public bool ReadOnly { get; set; }

        /// <summary>編集に使う型.</summary>
        public Type EditType { get; set; }

        /// <summary>編集画面での表示順.</summary>
        public int EditOrder { get; set; }
    }
}
