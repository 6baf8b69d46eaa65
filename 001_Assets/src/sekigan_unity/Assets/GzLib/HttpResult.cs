namespace Priratix
{
    /// <summary>
    /// 通信の結果.
    /// </summary>
    public enum HttpResult {
        /// <summary>未完了.</summary>
        None,
        /// <summary>通信中.</summary>
        Pending,
        /// <summary>成功.</summary>
        Success,
        /// <summary>サーバが応答したが対象を返せなかった (HTTP のエラー状態).</summary>
        NotAvailable,
        /// <summary>時間切れ.</summary>
        TimedOut,
        /// <summary>接続できなかったなどの失敗.</summary>
        Error,
        /// <summary>キャンセルされた.</summary>
        Canceled,
    }
}
