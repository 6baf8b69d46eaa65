namespace Priratix
{
    /// <summary>
    /// 完了後も条件を満たすまでタスクマネージャに残るタスク.
    /// </summary>
    public interface IResidentialTask
    {
        /// <summary>
        /// タスクマネージャから取り除けるかどうかを取得します.
        /// </summary>
        bool IsRemovable { get; }
    }
}
