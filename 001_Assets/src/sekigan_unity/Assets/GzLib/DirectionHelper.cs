namespace Priratix
{
    /// <summary>
    /// <see cref="Direction"/> の関数群.
    /// </summary>
    public static class DirectionHelper {
        /// <summary>
        /// 逆向きを返す.
        /// </summary>
        public static Direction Reverse(this Direction self) {
            return (Direction)(((int)self + 2) % 4);
        }

        /// <summary>
        /// 時計回りに 90 度回した向きを返す.
        /// </summary>
        public static Direction RotateCW(this Direction self) {
            return (Direction)(((int)self + 1) % 4);
        }

        /// <summary>
        /// 反時計回りに 90 度回した向きを返す.
        /// </summary>
        public static Direction RotateCCW(this Direction self) {
            return (Direction)(((int)self + 3) % 4);
        }
    }
}
