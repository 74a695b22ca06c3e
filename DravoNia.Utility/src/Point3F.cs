/*
 * A mutable 3-D point with float coordinates, exact componentwise equality, a hash, addition,
 * subtraction and division by a scalar.
 */
using System;

namespace DravoNia.Utility
{
	/// <summary>
	/// A point in 3-D with float coordinates.
	/// </summary>
	[Serializable]
	public struct Point3F : IEquatable<Point3F>
	{
		public static readonly Point3F Empty = new Point3F();

		public Point3F(float x, float y, float z) : this() { X = x; Y = y; Z = z; }

		public float X { get; set; }
		public float Y { get; set; }
		public float Z { get; set; }
		public bool IsEmpty { get { return X == 0 && Y == 0 && Z == 0; } }

		/// <summary>
		/// Exact float comparison: a point with a NaN coordinate is not equal even to itself.
		/// </summary>
		public bool Equals(Point3F other) { return X == other.X && Y == other.Y && Z == other.Z; }
		public override bool Equals(object obj) { return obj is Point3F && Equals((Point3F)obj); }
		/// <summary>
		/// The shifts mix the axes, so that (1,2,3) and (3,2,1) usually hash differently.
		/// </summary>
		public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() << 7) ^ (Z.GetHashCode() << 14); }
		public static bool operator ==(Point3F a, Point3F b) { return a.Equals(b); }
		public static bool operator !=(Point3F a, Point3F b) { return !a.Equals(b); }
		public static Point3F operator +(Point3F a, Point3F b) { return new Point3F(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
		public static Point3F operator -(Point3F a, Point3F b) { return new Point3F(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
		/// <summary>
		/// Dividing by 0 gives infinities, or NaN for a zero coordinate; it throws no exception.
		/// </summary>
		public static Point3F operator /(Point3F a, float d) { return new Point3F(a.X / d, a.Y / d, a.Z / d); }
		public override string ToString() { return string.Format("{{X={0}, Y={1}, Z={2}}}", X, Y, Z); }
	}
}
