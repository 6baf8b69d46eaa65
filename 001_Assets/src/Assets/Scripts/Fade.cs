using UnityEngine;

namespace Priratix
{
    /// <summary>
    /// 画面フェード. シーンに置かれた 1 つの <see cref="CustomFade"/> を使う.
    /// </summary>
    public static class Fade
    {
        /// <summary>
        /// 既定のフェード時間.
        /// </summary>
        public const float DefaultDuration = 0.3f;

        private static CustomFade instance;

        /// <summary>
        /// シーンのフェードを取得する.
        /// </summary>
        public static CustomFade Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = Object.FindObjectOfType<CustomFade>();
                }
                return instance;
            }
        }

        /// <summary>
        /// 現在の色から透明へフェードインする.
        /// </summary>
        public static IAction In(float duration = DefaultDuration)
        {
            return Instance.In(duration);
        }

        /// <summary>
        /// 指定した色へフェードアウトする.
        /// </summary>
        public static IAction Out(Color color, float duration = DefaultDuration)
        {
            return Instance.Out(color, duration);
        }
    }
}
