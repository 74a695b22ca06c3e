/*
 * Describes the power of a unit, such as square or inverse cube, as a degree kind plus an inverse
 * flag, and converts between that form and a signed integer exponent. FromExponent returns shared
 * static instances for powers zero to three and new instances otherwise, keeping powers above four
 * in highExpAbs. Exponent and ExponentAbs turn an instance back into a number. Equality and
 * hashing use the degree kind, the inverse flag and highExpAbs.
 */
using System;

namespace DravoNia.Utility
{
	[Immutable]
	public class DegreeInfo
	{
		private DegreeInfo()
		{
		}

		public DegreeInfo(Degree degree, bool inverse = false)
		{
			DegreeType = degree;
			InverseUnit = inverse;

			// For High, Poly, Other and any kind not listed in ExponentOfDegree this stores
			// int.MinValue; High instances read their power from highExpAbs instead.
			exponent = ExponentOfDegree(degree);
		}

		public Degree DegreeType { get; set; }

		public bool InverseUnit { get; set; }

		public int Exponent
		{
			get
			{
				var u = ExponentAbs;
				// int.MinValue marks a kind with no integer power and is never negated, since its
				// negation does not fit in an int. Example: FromExponent(-5) gives High with
				// highExpAbs 5, so this returns -5.
				if (InverseUnit && u != int.MinValue)
					return -u;

				return u;
			}
			set { this.exponent = value; }
		}

		public int ExponentAbs
		{
			get
			{
				if (DegreeType != Degree.High)
					return exponent;

				return this.highExpAbs;
			}
		}


		public bool IsNone
		{
			get
			{
				return DegreeType == Degree.None;
			}
		}

		public bool IsScalar
		{
			get
			{
				return DegreeType == Degree.Scalar;
			}
		}

		public bool IsSquare
		{
			get
			{
				return DegreeType == Degree.Square;
			}
		}

		public bool IsCube
		{
			get
			{
				return DegreeType == Degree.Cube;
			}
		}

		public bool IsDefined
		{
			get
			{
				switch (this.DegreeType)
				{
					case Degree.Poly:
					case Degree.Other:
						return false;

					case Degree.High:
						// A High instance built by the public constructor keeps highExpAbs at 0
						// and so counts as undefined; only FromExponent sets it.
						return this.highExpAbs != 0;

					default:
						return true;
				}
			}
		}

		public bool IsExponent
		{
			get
			{
				return this.ExponentAbs != int.MinValue;
			}
		}

		int exponent = 1;
		private int highExpAbs;

		public static readonly DegreeInfo None = new DegreeInfo(Degree.None);
		public static readonly DegreeInfo Scalar = new DegreeInfo(Degree.Scalar);
		public static readonly DegreeInfo Square = new DegreeInfo(Degree.Square);
		public static readonly DegreeInfo Cube = new DegreeInfo(Degree.Cube);

		public static readonly DegreeInfo InverseScalar = new DegreeInfo(Degree.Scalar, inverse: true);
		public static readonly DegreeInfo InverseSquare = new DegreeInfo(Degree.Square, inverse: true);
		public static readonly DegreeInfo InverseCube = new DegreeInfo(Degree.Cube, inverse: true);
		
		public static DegreeInfo FromExponent(int exponent)
		{
			// Checked first because Math.Abs(int.MinValue) throws OverflowException.
			if (exponent == int.MinValue)
				return new DegreeInfo(Degree.Other);

			var isInverse = exponent < 0;
			var absExp = Math.Abs(exponent);

			switch (absExp)
			{
				case 0: return DegreeInfo.None;
				// Shared static instances come back here, so a change through a public setter
				// affects every holder.
				case 1: return isInverse ? InverseScalar : Scalar;
				case 2: return isInverse ? InverseSquare : Square;
				case 3: return isInverse ? InverseCube : Cube;
				case 4: return new DegreeInfo(Degree.Fourth, isInverse);

				default:
					// Example: 7 gives High with highExpAbs 7; -7 also sets InverseUnit, and
					// ToString renders it as 1/E7.
					return new DegreeInfo(Degree.High, isInverse) { highExpAbs = absExp };
			}
		}

		public DegreeInfo Invert()
		{
			return new DegreeInfo
			{
				DegreeType = DegreeType,
				exponent = this.exponent,
				highExpAbs = this.highExpAbs,
				InverseUnit = !InverseUnit
			};
		}

		public override string ToString()
		{
			return String.Format("{0}{1}",
				InverseUnit ? "1/" : "",
				DegreeType == Degree.High ? "E" + highExpAbs : DegreeType.ToString());
		}

		public override bool Equals(object obj)
		{
			if (Object.ReferenceEquals(obj, null)) return false;
			if (Object.ReferenceEquals(this, obj)) return true;
			if (!(obj is DegreeInfo)) return false;

			var rhs = (DegreeInfo)obj;

			// The exponent field is not compared, so a value changed only through the Exponent
			// setter still equals the original.
			if (rhs.DegreeType.Equals(this.DegreeType) &&
				rhs.InverseUnit.Equals(this.InverseUnit) &&
				rhs.highExpAbs.Equals(this.highExpAbs))
				return true;

			return false;
		}

		public override int GetHashCode()
		{
			// Bit 0 holds the inverse flag, the degree kind starts at bit 1 and highExpAbs at bit
			// 6, covering the three fields Equals compares.
			return (this.InverseUnit ? 0x01 : 0) ^
				((int)this.DegreeType << 1) ^
				(this.highExpAbs << 6);
		}

		public static bool operator ==(DegreeInfo left, DegreeInfo right)
		{
			if (Object.ReferenceEquals(left, null))
				return Object.ReferenceEquals(right, null);

			return left.Equals(right);
		}

		public static bool operator !=(DegreeInfo left, DegreeInfo right)
		{
			if (Object.ReferenceEquals(left, null))
				return !Object.ReferenceEquals(right, null);

			return !left.Equals(right);
		}

		/// <summary>
		/// Not including sign.
		/// </summary>
		public static int ExponentOfDegree(Degree degree)
		{
			switch (degree)
			{
				case Degree.None: return 0;
				case Degree.Scalar: return 1;
				case Degree.Square: return 2;
				case Degree.Cube: return 3;
				case Degree.Fourth: return 4;
				default: return int.MinValue;
			}
		}

		public static Degree DegreeOfExponent(int exponent)
		{
			if (exponent == int.MinValue)
				return DravoNia.Utility.Degree.Other;

			switch (Math.Abs(exponent))
			{
				case 0: return Degree.None;
				case 1: return Degree.Scalar;
				case 2: return Degree.Square;
				case 3: return Degree.Cube;
				case 4: return Degree.Fourth;
				default: return Degree.High;
			}
		}
	}
}
