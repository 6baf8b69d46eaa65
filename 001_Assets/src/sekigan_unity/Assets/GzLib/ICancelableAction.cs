namespace Priratix
{
    /// <summary>
    /// キャンセルできる行動.
    /// </summary>
    public interface ICancelableAction : IAction {
        /// <summary>
        /// 実行をキャンセルする. 後の問い合わせで完了となる.
        /// </summary>
        void Cancel();
    }
}
