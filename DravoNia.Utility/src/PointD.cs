/*
 * A mutable 2-D point with double coordinates, exact equality and a hash.
 */
using System;

namespace DravoNia.Utility
{
	/// <summary>
	/// A point in 2-D with double coordinates.
	/// </summary>
	[Serializable]
	public struct PointD : IEquatable<PointD>
	{
		public static readonly PointD Empty = new PointD();

		public PointD(double x, double y) : this() { X = x; Y = y; }

		public double X { get; set; }
		public double Y { get; set; }
		public bool IsEmpty { get { return X == 0 && Y == 0; } }
		public bool IsNumeric { get { return MathUtil.IsNumeric(X) && MathUtil.IsNumeric(Y); } }

		/// <summary>
		/// Exact comparison: a NaN coordinate makes a point unequal even to itself.
		/// </summary>
		public bool Equals(PointD other) { return X == other.X && Y == other.Y; }
		public override bool Equals(object obj) { return obj is PointD && Equals((PointD)obj); }
		/// <summary>
		/// The shift of 7 makes swapped coordinates such as (1,2) and (2,1) usually hash
		/// differently.
		/// </summary>
		public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() << 7); }
		public static bool operator ==(PointD a, PointD b) { return a.Equals(b); }
		public static bool operator !=(PointD a, PointD b) { return !a.Equals(b); }
		public override string ToString() { return string.Format("{{X={0}, Y={1}}}", X, Y); }
	}
}
