namespace Priratix
{
    /// <summary>
    /// 文字列の関数群.
    /// </summary>
    public static class StringUtility {
        /// <summary>
        /// 行数を数える. 空なら 0.
        /// </summary>
        public static int CountLines(string text) {
            return string.IsNullOrEmpty(text) ? 0 : text.Split('\n').Length;
        }
    }
}
