using System;

namespace Priratix
{
    /// <summary>
    /// 盤面上の位置.
    /// </summary>
    public struct Location : IEquatable<Location> {
        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public Location(int x, int y) : this() {
            X = x;
            Y = y;
        }

        /// <summary>横の位置.</summary>
        public int X { get; set; }

        /// <summary>縦の位置.</summary>
        public int Y { get; set; }

        /// <summary>
        /// 指定した向きに 1 つ進んだ位置を返す.
        /// </summary>
        public static Location AddDirection(Location location, Direction direction) {
            location.AddDirection(direction);
            return location;
        }

        /// <summary>
        /// 指定した向きに 1 つ進む.
        /// </summary>
        public void AddDirection(Direction direction) {
            switch (direction) {
            case Direction.Left: X -= 1; break;
            case Direction.Up: Y -= 1; break;
            case Direction.Right: X += 1; break;
            case Direction.Down: Y += 1; break;
            }
        }

        public bool Equals(Location other) {
            return X == other.X && Y == other.Y;
        }

        public override bool Equals(object obj) {
            return obj is Location && Equals((Location)obj);
        }

        public override int GetHashCode() {
            return (X * 397) ^ Y;
        }

        public static bool operator ==(Location a, Location b) {
            return a.Equals(b);
        }

        public static bool operator !=(Location a, Location b) {
            return !a.Equals(b);
        }

        public override string ToString() {
            return "(" + X + ", " + Y + ")";
        }
    }
}
