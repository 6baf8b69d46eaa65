using System;

namespace Priratix
{
    /// <summary>
    /// プロパティシートでの列のキーパスを示す.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class KeyPathAttribute : Attribute {
        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="path">キーパス.</param>
        public KeyPathAttribute(string path) {
            Path = path;
        }

        /// <summary>キーパス.</summary>
        public string Path { get; private set; }

        /// <summary>置き換える文字列.</summary>
        public string ReplacementString { get; set; }
    }
}
