using System;

namespace FendeNo.Common
{
    /// <summary>
    /// A rectangle in physical pixels. X and Y may be negative on a desktop whose monitors lie
    /// left of or above the primary one.
    /// </summary>
    public struct ReadOnlyRect
    {
        public int X { get; }
        public int Y { get; }
        public int Width { get; }
        public int Height { get; }

        public ReadOnlyRect(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// The smallest rectangle that holds both.
        /// </summary>
        public ReadOnlyRect Union(ReadOnlyRect other)
        {
            int left = Math.Min(X, other.X);
            int top = Math.Min(Y, other.Y);
            int right = Math.Max(X + Width, other.X + other.Width);
            int bottom = Math.Max(Y + Height, other.Y + other.Height);
            return new ReadOnlyRect(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// The right and bottom edges are outside, so a point lies on one of two monitors that
        /// touch.
        /// </summary>
        public bool Contains(int x, int y)
        {
            return x >= X && x < X + Width && y >= Y && y < Y + Height;
        }

        public static bool operator ==(ReadOnlyRect a, ReadOnlyRect b)
        {
            return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
        }

        public static bool operator !=(ReadOnlyRect a, ReadOnlyRect b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is ReadOnlyRect other && this == other;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(X, Y, Width, Height);
        }
    }
}
