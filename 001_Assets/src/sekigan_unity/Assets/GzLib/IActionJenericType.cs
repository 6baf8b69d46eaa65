namespace Priratix
{
    /// <summary>
    /// 結果を返す行動.
    /// </summary>
    public interface IAction<out T> : IAction {
        /// <summary>
        /// 結果を取得する.
        /// </summary>
        T Result { get; }
    }
}
