/*
 * Small serializable value types for 3-D geometry: sample sizes, integer points and axis-aligned
 * ellipsoids. Size3 and Point3I compare all three components and hash them the same way, so equal
 * values also hash equally and can serve as dictionary or set keys.
 */
using System;
using DravoNia.Utility;

namespace DravoNia.Imaging
{
    /// <summary>Width, height and depth in samples.</summary>
    [Serializable]
    public struct Size3 : IEquatable<Size3>
    {
        /// <summary>
        /// Every component is zero, so IsEmpty is true for this value.
        /// </summary>
        public static readonly Size3 Empty = new Size3();

        public int Width { get; set; }
        public int Height { get; set; }
        public int Depth { get; set; }

        public Size3(int width, int height, int depth) { Width = width; Height = height; Depth = depth; }

        /// <summary>
        /// All three components must be zero; a 0x5x5 size is not empty.
        /// </summary>
        public bool IsEmpty => Width == 0 && Height == 0 && Depth == 0;

        public bool Equals(Size3 o) => Width == o.Width && Height == o.Height && Depth == o.Depth;
        public override bool Equals(object obj) => obj is Size3 && Equals((Size3)obj);
        /// <summary>
        /// The components are mixed by multiply-and-xor; for Size3(1, 2, 3): 1*397 = 397, 397 ^ 2 =
        /// 399, 399*397 = 158403, 158403 ^ 3 = 158400.
        /// </summary>
        public override int GetHashCode() => (Width * 397 ^ Height) * 397 ^ Depth;
        public static bool operator ==(Size3 a, Size3 b) => a.Equals(b);
        public static bool operator !=(Size3 a, Size3 b) => !a.Equals(b);
        /// <summary>
        /// Prints a size as width, height and depth, for example 4x3x2.
        /// </summary>
        public override string ToString() => string.Format("{0}x{1}x{2}", Width, Height, Depth);
    }

    /// <summary>An integer triple, compared by value.</summary>
    [Serializable]
    public struct Point3I : IEquatable<Point3I>
    {
        public int X, Y, Z;

        public Point3I(int x, int y, int z) { X = x; Y = y; Z = z; }

        public bool Equals(Point3I o) => X == o.X && Y == o.Y && Z == o.Z;
        public override bool Equals(object obj) => obj is Point3I && Equals((Point3I)obj);
        public override int GetHashCode() => (X * 397 ^ Y) * 397 ^ Z;
        public override string ToString() => string.Format("({0},{1},{2})", X, Y, Z);
    }

    /// <summary>An axis-aligned ellipsoid: centre and radii.</summary>
    [Serializable]
    public struct Ellipse3F
    {
        public Point3F Position { get; set; }
        public Point3F Scale { get; set; }

        public Ellipse3F(Point3F position, Point3F scale) { Position = position; Scale = scale; }
    }
}
