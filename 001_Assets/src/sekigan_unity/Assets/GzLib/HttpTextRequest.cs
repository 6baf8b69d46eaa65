namespace Priratix
{
    /// <summary>
    /// テキストを取得する HTTP 通信. 状態を問い合わせるたびに進行を確認する.
    /// </summary>
    public class HttpTextRequest : IAction {
        /// <summary>通信.</summary>
        private HttpRequest request;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="uri">URI.</param>
        /// <param name="timeout">タイムアウト秒数 (0 以下ならタイムアウトしない).</param>
        public HttpTextRequest(string uri, float timeout) {
            this.Uri = uri;
            this.request = new HttpRequest(uri, null, null, timeout);
        }

        /// <summary>
        /// 取得先の URI.
        /// </summary>
        public string Uri { get; private set; }

        /// <summary>
        /// 完了したかどうかを取得する.
        /// </summary>
        public bool IsFinished { get { return request.IsFinished; } }

        /// <summary>
        /// 結果を取得する.
        /// </summary>
        public HttpResult Result { get { return request.Result; } }

        /// <summary>
        /// 取得したテキスト. 成功していなければ null.
        /// </summary>
        public string Text { get { return Result == HttpResult.Success ? request.WWW.text : null; } }
    }
}
