using System;

namespace Priratix
{
    /// <summary>
    /// シーンの実行中に発生した例外.
    /// </summary>
    public class SceneException : Exception {
        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="scene">例外の発生したシーン.</param>
        /// <param name="inner">発生した例外.</param>
        public SceneException(Scene scene, Exception inner)
            : base(scene.Name + " で例外が発生しました.", inner) {
        }
    }
}
