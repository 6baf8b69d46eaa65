namespace Priratix
{
    /// <summary>
    /// 盤面上の向き. 時計回りに Left, Up, Right, Down.
    /// </summary>
    public enum Direction {
        /// <summary>X - 1.</summary>
        Left = 0,
        /// <summary>Y - 1.</summary>
        Up = 1,
        /// <summary>X + 1.</summary>
        Right = 2,
        /// <summary>Y + 1.</summary>
        Down = 3,
    }
}
