namespace Priratix
{
    /// <summary>
    /// アプリケーション固有の処理. <see cref="Application"/> と同じ GameObject に置く.
    /// </summary>
    public interface IApplication {
        /// <summary>
        /// ルートシーンを生成する.
        /// </summary>
        Scene CreateRootScene();
    }
}
