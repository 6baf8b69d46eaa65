namespace Priratix
{
    /// <summary>
    /// 装飾のない文字列を表すトークンです.
    /// </summary>
    public class PlainTextToken : Token
    {
        public PlainTextToken(string text)
        {
            this.text = text;
        }

        private string text;

        /// <summary>
        /// 文字列を取得します.
        /// </summary>
        public string Text
        {
            get { return this.text; }
        }
    }
}
