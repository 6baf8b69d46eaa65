using System;

namespace Priratix
{
    /// <summary>
    /// <see cref="Location"/> の関数群.
    /// </summary>
    public static class LocationUtility {
        /// <summary>
        /// from から to へ向かう向きを返す. 縦横の差が等しいときは候補 (横, 縦) から tieBreak が選ぶ.
        /// 同じ位置なら 4 方向すべてが候補になる.
        /// </summary>
        public static Direction CalcDirection(Location from, Location to, Func<Direction[], Direction> tieBreak) {
            int dx = to.X - from.X;
            int dy = to.Y - from.Y;
            var horizontal = dx < 0 ? Direction.Left : Direction.Right;
            var vertical = dy < 0 ? Direction.Up : Direction.Down;
            if (Math.Abs(dx) > Math.Abs(dy)) {
                return horizontal;
            }
            if (Math.Abs(dy) > Math.Abs(dx)) {
                return vertical;
            }
            if (dx == 0) {
                return tieBreak(new[] { Direction.Left, Direction.Up, Direction.Right, Direction.Down });
            }
            return tieBreak(new[] { horizontal, vertical });
        }
    }
}
