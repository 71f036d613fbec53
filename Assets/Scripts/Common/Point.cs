/*
 * A board cell as an immutable column and row pair, compared by value through Equals, the
 * operators and GetHashCode.
 */
using System;

namespace Assets.Scripts.Common {
    /// <summary>
    /// A board cell by column X and row Y; Invalid stands for no cell.
    /// </summary>
    public struct Point : IEquatable<Point> {
        public static readonly Point Invalid = new Point(-1, -1);

        public readonly int X;
        public readonly int Y;

        public Point(int x, int y) {
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// Any negative coordinate counts as no cell, not only Invalid's (-1, -1).
        /// </summary>
        public bool IsValid {
            get { return this.X >= 0 && this.Y >= 0; }
        }

        public bool Equals(Point other) {
            return this.X == other.X && this.Y == other.Y;
        }

        public override bool Equals(object obj) {
            return obj is Point && this.Equals((Point)obj);
        }

        public override int GetHashCode() {
            // Multiplication binds before XOR, so (1, 2) hashes to (1 * 397) ^ 2 = 399.
            return this.X * 397 ^ this.Y;
        }

        public static bool operator ==(Point a, Point b) {
            return a.Equals(b);
        }

        public static bool operator !=(Point a, Point b) {
            return !a.Equals(b);
        }
    }
}
