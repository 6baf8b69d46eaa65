namespace Priratix
{
    /// <summary>
    /// 完了を待つことのできる行動.
    /// </summary>
    public interface IAction {
        /// <summary>
        /// 完了したかどうかを取得する.
        /// </summary>
        bool IsFinished { get; }
    }
}
