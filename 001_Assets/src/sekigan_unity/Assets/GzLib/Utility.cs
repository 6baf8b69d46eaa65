using System.Collections.Generic;
using System.Linq;

namespace Priratix
{
    /// <summary>
    /// 汎用の関数群.
    /// </summary>
    public static class Utility {
        /// <summary>
        /// 値を範囲内に収める.
        /// </summary>
        public static int Clamp(int value, int min, int max) {
            return value < min ? min : value > max ? max : value;
        }

        /// <summary>
        /// 値を範囲内に収める.
        /// </summary>
        public static float Clamp(float value, float min, float max) {
            return value < min ? min : value > max ? max : value;
        }

        /// <summary>
        /// 空の列挙を返す.
        /// </summary>
        public static IEnumerable<T> Empty<T>() {
            return Enumerable.Empty<T>();
        }

        /// <summary>
        /// 列挙が空かどうかを返す.
        /// </summary>
        public static bool IsEmpty<T>(this IEnumerable<T> self) {
            return !self.Any();
        }
    }
}
