using System;

namespace Priratix
{
    /// <summary>
    /// デバッグ画面のウィンドウとなるクラスを示す.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class DebugWindowAttribute : Attribute {
        /// <summary>表示名.</summary>
        public string Caption { get; set; }

        /// <summary>表示順.</summary>
        public int Order { get; set; }

        /// <summary>開くことができるなら真.</summary>
        public bool Open { get; set; }

        /// <summary>閉じることができるなら真.</summary>
        public bool Close { get; set; }

        /// <summary>一時停止できるなら真.</summary>
        public bool Suspend { get; set; }

        /// <summary>再開できるなら真.</summary>
        public bool Resume { get; set; }
    }
}
