/*
 * Describes a measurement's dimension as a pair of distance and time degrees, with named instances
 * for common kinds such as length, area and velocity. FromExponent turns integer exponents into
 * those shared instances through a lookup table when one fits, and otherwise builds a new pair.
 * Equality compares the two degrees, so a separately built pair equal to a named one still reports
 * as that kind and prints its name.
 */
using System;

namespace DravoNia.Utility {
  #region degrees-specified measurement

	// These allow spatial values without a dimension to be resolved dimensionally by users (or applications, if they don't allow units).

  [Immutable]
	public class DegreeCombo {
		public readonly static DegreeCombo Empty = new DegreeCombo(DegreeInfo.None, DegreeInfo.None);
		public readonly static DegreeCombo Length = new DegreeCombo(DegreeInfo.Scalar, DegreeInfo.None);
		public readonly static DegreeCombo Area = new DegreeCombo(DegreeInfo.Square, DegreeInfo.None);
		public readonly static DegreeCombo Volume = new DegreeCombo(DegreeInfo.Cube, DegreeInfo.None);
		public readonly static DegreeCombo SurfaceArea = new DegreeCombo(DegreeInfo.Square, DegreeInfo.Square);
		public readonly static DegreeCombo Duration = new DegreeCombo(DegreeInfo.None, DegreeInfo.Scalar);
		public readonly static DegreeCombo Velocity = new DegreeCombo(DegreeInfo.Scalar, DegreeInfo.InverseScalar);
    public readonly static DegreeCombo Acceleration = new DegreeCombo(DegreeInfo.Scalar, DegreeInfo.InverseSquare);

		/// <summary>
		/// Rows are distance exponents 0 to 3 and columns are time exponent plus 2, so the columns
		/// stand for time -2, -1, 0 and 1; distance 1, time -1 gives row 1, column 1, Velocity.
		/// Null cells fall through to a new instance, and SurfaceArea is not reachable from this
		/// table.
		/// </summary>
		static readonly DegreeCombo[,] InternMap = new DegreeCombo[,] {
			{null,                 null,             Empty,        Duration },
			{Acceleration,         Velocity,         Length,       null     },
			{null,                 null,             Area,         null     },
			{null,                 null,             Volume,       null     },
		};

		public DegreeInfo Distance { get; private set; }
    public DegreeInfo Time { get; private set; }

		/// <summary>
		/// Each Is property compares by value, not reference, so equivalent combos built outside
		/// FromExponent still match.
		/// </summary>
		public bool IsEmpty { get { return Equals(Empty); } }
		public bool IsLength { get { return Equals(Length); } }
		public bool IsArea { get { return Equals(Area); } }
    public bool IsSurfaceArea { get { return Equals(SurfaceArea); } }
    public bool IsVolume { get { return Equals(Volume); } }
		public bool IsDuration { get { return Equals(Duration); } }
		public bool IsVelocity { get { return Equals(Velocity); } }
		public bool IsAcceleration { get { return Equals(Acceleration); } }

		DegreeCombo() { }
		/// <summary>
		/// Null degrees become DegreeInfo.None, so Distance and Time are never null and Equals can
		/// call them directly.
		/// </summary>
		public DegreeCombo(DegreeInfo distance, DegreeInfo time = null) { Distance = distance ?? DegreeInfo.None; Time = time ?? DegreeInfo.None; }

		public static DegreeCombo FromExponent(int distanceExponent, int timeExponent = 0) {
      if (MathUtil.Between(distanceExponent, 0, 3) && MathUtil.Between(timeExponent, -2, 1)) {
        // The time exponent is shifted by 2 so that -2 lands in column 0.
        DegreeCombo combo = InternMap[distanceExponent, timeExponent + 2];
        if (combo != null) return combo;
      }
      return new DegreeCombo(DegreeInfo.FromExponent(distanceExponent), DegreeInfo.FromExponent(timeExponent)); 
    }

		public override string ToString() {
			// Named kinds are checked first; otherwise only the part that is not None is printed,
			// or both as D:x T:y.
			if (IsEmpty) return "Empty";
      if (IsLength) return "Length";
			if (IsArea) return "Area";
			if (IsVolume) return "Volume";
			if (IsDuration) return "Duration";
			if (IsVelocity) return "Velocity";
			if (IsAcceleration) return "Acceleration";
			if (Time.IsNone) return "D:" + Distance;
			if (Distance.IsNone) return "T:" + Time;
			return string.Format("D:{0} T:{1}", Distance, Time);
		}

		public override bool Equals(object obj) {
			if (ReferenceEquals(obj, null)) return false;
      if (ReferenceEquals(this, obj)) return true;
			if (!(obj is DegreeCombo)) return false;
			// primary fields only need to be tested (non-primitives rolled into common instances)
			DegreeCombo c = (DegreeCombo)obj;
			return c.Distance.Equals(Distance) && c.Time.Equals(Time);
		}

		/// <summary>
		/// Built only from the two degrees that Equals compares, so equal combos get equal hashes.
		/// </summary>
		public override int GetHashCode() { return Distance.GetHashCode() + Time.GetHashCode() * 17; }

		/// <summary>
		/// Two nulls are equal and a null never equals a combo; otherwise Equals decides, in both
		/// operators.
		/// </summary>
		public static bool operator ==(DegreeCombo left, DegreeCombo right) { return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right); }
		public static bool operator !=(DegreeCombo left, DegreeCombo right) { return ReferenceEquals(left, null) ? !ReferenceEquals(right, null) : !left.Equals(right); }
	}
  #endregion
}
