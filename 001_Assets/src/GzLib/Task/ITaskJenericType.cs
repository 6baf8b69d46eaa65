namespace Priratix
{
    /// <summary>
    /// 結果を返すタスク.
    /// </summary>
    public interface ITask<out T> : ITask, IAction<T>
    {
    }
}
