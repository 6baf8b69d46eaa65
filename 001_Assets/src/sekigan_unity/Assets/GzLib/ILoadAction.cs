namespace Priratix
{
    /// <summary>
    /// 通信による読み込みの行動.
    /// </summary>
    public interface ILoadAction<out T> : IAction<HttpResult>, ICancelableAction {
        /// <summary>読み込み元.</summary>
        string Uri { get; }

        /// <summary>進捗 (0 から 1).</summary>
        float Progress { get; }

        /// <summary>失敗時のエラーメッセージ.</summary>
        string ErrorMessage { get; }

        /// <summary>読み込んだデータ.</summary>
        T Data { get; }

        /// <summary>読み込みにかかった秒数.</summary>
        float Time { get; }
    }
}
