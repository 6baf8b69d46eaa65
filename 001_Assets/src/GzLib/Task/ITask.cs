namespace Priratix
{
    /// <summary>
    /// <see cref="TaskManager"/> が毎フレーム更新するタスク.
    /// </summary>
    public interface ITask : ICancelableAction
    {
        /// <summary>
        /// 毎フレーム呼ばれます.
        /// </summary>
        void Update();
    }
}
