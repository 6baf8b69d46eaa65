/*
 * Holds the tokens of one text entry in its own linked list, copied from the given sequence.
 */
using System.Collections.Generic;


namespace Priratix
{
    /// <summary>
    /// 1ページ分のテキスト情報を持つトークン列.
    /// </summary>
    public class Text
    {
        /// <summary>
        /// <see cref="Text"/> オブジェクトを初期化します.
        /// </summary>
        /// <param name="tokens">トークンセット</param>
        public Text(IEnumerable<Token> tokens)
        {
            this.tokens = new LinkedList<Token>(tokens);
        }

        private LinkedList<Token> tokens;

        [DebugEntity(Caption = "トークン列", Order=100)]
        public LinkedList< Token > Tokens
        {
            get { return this.tokens; }
        }

        public override string ToString()
        {
            // No macro values are passed, so each macro token renders as its index in brackets,
            // for example "[0]".
            return this.tokens.ToPlainText();
        }
    }
}
