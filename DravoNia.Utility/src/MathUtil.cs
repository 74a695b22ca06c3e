/*
 * Static extension helpers for integer and floating-point arithmetic: division that rounds up,
 * clamping, running min/max tracking, medians, GCD, rounding to intervals, tolerance comparisons,
 * interpolation and range remapping. Most methods stand alone, but several build on one another:
 * Remap chains GetLerp, Clamp and Lerp; IsRounded relies on AlmostEquals; MinMaxInit and the
 * AlmostEquals pair use IsNumeric to reject NaN and infinities. The class holds no state, and
 * methods change only their ref and out parameters. The MinMax overloads expect their min and max
 * to be seeded first by a MinMaxInit overload.
 */
using System.Linq;

namespace DravoNia.Utility {
	/// <summary>
	/// Useful <c>static</c> methods for the <see cref="System.Math"/> class.
	/// </summary>
	public static class MathUtil {
		/// <summary>double.IsNaN as an extension.</summary>
		public static bool IsNaN(this double value) {
			return double.IsNaN(value);
		}

		/// <summary>Bytes in a megabyte (10^6) and in a mebibyte (2^20).</summary>
		public const long C_mb = 1000 * 1000, C_mib = 1 << 20;

		/// <summary>
		/// Similar to integer division (x / divisor) with the exception that it truncates upwards. Unchecked for speed.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough]
		public static int DivUpUnchecked( this int dividend, int divisor ) {
			// Adding divisor - 1 before the truncating division turns it into a ceiling for
			// positive operands: 7 and 3 give 9 / 3 = 3. The sum can wrap for dividends near
			// int.MaxValue.
			return ( dividend + divisor - 1 ) / divisor;
		}

		/// <summary>
		/// Similar to integer division (x / divisor) with the exception that it truncates upwards.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough]
		public static int DivUp( this int dividend, int divisor ) {
			// Zero or negative dividends return 0. Otherwise, subtracting one before dividing and
			// adding one after gives the ceiling without adding the divisor, so it cannot
			// overflow. For example, 7 and 3 give 6 / 3 + 1 = 3, and 6 and 3 give 5 / 3 + 1 = 2.
			if ( dividend <= 0 ) 
				return 0;
			return ( ( dividend - 1 ) / divisor ) + 1;
		}

		/// <summary>
		/// Similar to integer division (x / divisor) with the exception that it truncates upwards.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough]
		public static long DivUp( this long dividend, long divisor ) {
			if ( dividend <= 0L ) 
				return 0L;
			return ( ( dividend - 1 ) / divisor ) + 1L;
		}

		/// <summary>
		/// Gets the mathematically correct result of division that takes signage into play. (1/2 = 1, -1/2 = -1) [-1/2 = 0, 1/2 = 0 for integer division]
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough]
		public static int DivUpSigned( this int dividend, int divisor ) {
			// Flipping both signs makes the divisor positive. The dividend is then pushed away
			// from zero by divisor - 1, so truncation rounds away from zero. For example, 1 and 2
			// give 2 / 2 = 1, -1 and 2 give -2 / 2 = -1, and 5 and -2 become -5 and 2, then -6 / 2
			// = -3.
			if ( divisor < 0 ) {
				dividend = -dividend;
				divisor = -divisor;
			}
			int dr = divisor - 1;
			if ( dividend < 0 )
				dividend -= dr;
			else
				dividend += dr;
			return dividend / divisor;
		}
		/// <summary>
		/// Gets the mathematically correct result of division that takes signage into play. (1/2 = 1, -1/2 = -1) [-1/2 = 0, 1/2 = 0 for integer division]
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough]
		public static long DivUpSigned( this long dividend, long divisor ) {
			if ( divisor < 0L ) {
				dividend = -dividend;
				divisor = -divisor;
			}
			long dr = divisor - 1L;
			if ( dividend < 0L )
				dividend -= dr;
			else
				dividend += dr;
			return dividend / divisor;
		}

		/// <summary>
		/// Determines whether <paramref name="val"/> is between and (or is equal to) <paramref name="min"/> and <paramref name="max"/>.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough]
		public static bool Between<T>( this T val, T min, T max ) where T : System.IComparable {
			// Both ends are inclusive. The constraint is the non-generic IComparable, so
			// value-type arguments are boxed for each CompareTo call.
			if ( val.CompareTo( min ) < 0 ) return false;
			if ( val.CompareTo( max ) > 0 ) return false;
			return true;
		}

		#region MinMax
		[System.Diagnostics.DebuggerStepThrough]
		public static int MinMax( this int x, ref int min, ref int max ) {
			// Returns 1 when x becomes the new max, -1 when it becomes the new min, and 0
			// otherwise. Min is also updated in the max branch because after MinMaxInit(out, out)
			// the first value exceeds max = MinValue and would skip the else branch. For example,
			// x = 5 sets min = Math.Min(MaxValue, 5) = 5 and max = 5.
			if ( x > max ) {
				min = System.Math.Min( min, x );
				max = x;
				return 1;
			} else if ( x < min ) {
				min = x;
				return -1;
			}
			return 0;
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static int MinMax( this uint x, ref uint min, ref uint max ) {
			if ( x > max ) {
				min = System.Math.Min( min, x );
				max = x;
				return 1;
			} else if ( x < min ) {
				min = x;
				return -1;
			}
			return 0;
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static int MinMax( this long x, ref long min, ref long max ) {
			if ( x > max ) {
				min = System.Math.Min( min, x );
				max = x;
				return 1;
			} else if ( x < min ) {
				min = x;
				return -1;
			}
			return 0;
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static int MinMax( this float x, ref float min, ref float max ) {
			// A NaN x fails both comparisons, so it leaves min and max unchanged and returns 0.
			if ( x > max ) {
				min = System.Math.Min( min, x );
				max = x;
				return 1;
			} else if ( x < min ) {
				min = x;
				return -1;
			}
			return 0;
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static int MinMax( this double x, ref double min, ref double max ) {
			if ( x > max ) {
				min = System.Math.Min( min, x );
				max = x;
				return 1;
			} else if ( x < min ) {
				min = x;
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// Empty sentinels: any first value passed to MinMax exceeds max and replaces both bounds.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough]
		public static void MinMaxInit( out int min, out int max ) {
			min = int.MaxValue;
			max = int.MinValue;
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static void MinMaxInit( this int x, out int min, out int max ) {
			min = x;
			max = x;
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static void MinMaxInit( out double min, out double max ) {
			min = double.PositiveInfinity;
			max = double.NegativeInfinity;
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static void MinMaxInit( this double x, out double min, out double max ) {
			// A NaN or infinite seed is not used as a bound; the empty sentinels are set instead,
			// so later finite values still define the range.
			if ( x.IsNumeric() ) {
				min = x;
				max = x;
			} else {
				min = double.PositiveInfinity;
				max = double.NegativeInfinity;
			}
		}
		#endregion

		[System.Diagnostics.DebuggerStepThrough]
		public static double Median( ushort[] sourceNumbers ) {
			// For an even count, the two middle sorted values are averaged. For example, {8, 1, 4,
			// 3} sorts to 1, 3, 4, 8, mid = 2, and the result is (4 + 3) / 2 = 3.5. An empty array
			// reaches ElementAt(0) on an empty sequence, which throws ArgumentOutOfRangeException.
			var sortedPNumbers = from number in sourceNumbers
			                   orderby number
			                   select number;
			int size = sortedPNumbers.Count();
			int mid = size / 2;
			return ( size % 2 != 0 ) ? sortedPNumbers.ElementAt( mid )
															  : ( sortedPNumbers.ElementAt( mid ) + sortedPNumbers.ElementAt( mid - 1 ) ) / 2d;
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static double Median( byte[] sourceNumbers ) {
			var sortedPNumbers = from number in sourceNumbers
			                   orderby number
			                   select number;
			int size = sortedPNumbers.Count();
			int mid = size / 2;
			return ( size % 2 != 0 ) ? sortedPNumbers.ElementAt( mid )
															  : ( sortedPNumbers.ElementAt( mid ) + sortedPNumbers.ElementAt( mid - 1 ) ) / 2d;
		}

		#region Clamp
		[System.Diagnostics.DebuggerStepThrough]
		public static int Clamp( this int x, int max ) {
			// The single-bound overload uses 0 as the implicit lower bound, and the max check runs
			// first.
			if ( x > max ) return max;
			if ( x < 0 ) return 0;
			return x;
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static int Clamp( this int x, int min, int max ) {
			if ( x > max ) return max;
			if ( x < min ) return min;
			return x;
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static long Clamp( this long x, long max ) {
			if ( x > max ) return max;
			if ( x < 0L ) return 0L;
			return x;
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static long Clamp( this long x, long min, long max ) {
			if ( x > max ) return max;
			if ( x < min ) return min;
			return x;
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static float Clamp( this float x ) {
			// The result lies in [0, 1], which Remap relies on. NaN fails both comparisons and is
			// returned unchanged.
			if ( x > 1f ) return 1f;
			if ( x < 0f ) return 0f;
			return x;
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static float Clamp( this float x, float max ) {
			if ( x > max ) return max;
			if ( x < 0f ) return 0f;
			return x;
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static float Clamp( this float x, float min, float max ) {
			if ( x > max ) return max;
			if ( x < min ) return min;
			return x;
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static double Clamp( this double x ) {
			if ( x > 1d ) return 1d;
			if ( x < 0d ) return 0d;
			return x;
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static double Clamp( this double x, double max ) {
			if ( x > max ) return max;
			if ( x < 0d ) return 0d;
			return x;
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static double Clamp( this double x, double min, double max ) {
			if ( x > max ) return max;
			if ( x < min ) return min;
			return x;
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static T Clamp<T>( this T x, T min, T max ) where T : System.IComparable<T> {
			// Min is applied before max, so if min exceeds max the result is max.
			x = ( x.CompareTo( min ) < 0 ) ? min : x;
			x = ( x.CompareTo( max ) > 0 ) ? max : x;
			return x;
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static byte ClampToByte( this int x ) {
			// Out-of-range values saturate, so 300 gives 255 and -4 gives 0.
			if ( x > 255 ) return 255;
			if ( x < 0 ) return 0;
			return ( byte ) x;
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static byte ClampToByte( this float x ) {
			if ( x > 255 ) return 255;
			if ( x < 0 ) return 0;
			// The cast truncates the fraction, so 12.9f gives 12.
			return ( byte ) x;
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static byte ClampToByte( this double x ) {
			if( x > 255d ) return 255;
			if( x < 0d ) return 0;
			return ( byte )x;
		}
		#endregion

		/// <summary>
		/// Gets the greatest common divisor of integers <paramref name="a"/> and <paramref name="b"/>. Uses the Euclidean algorithm.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough]
		public static int GCD( int a, int b ) {
			// Putting the larger value first orders the pair; a zero b returns a directly, so
			// GCD(0, 0) returns 0.
			if ( a < b ) {
				// For example, GCD(12, 18) swaps to a = 18, b = 12, then 18 % 12 = 6, then 12 % 6
				// = 0, and the loop returns 6.
				int t = a;
				a = b;
				b = t;
			}
			if ( b == 0 )
				return a;

			int temp;
			do {
				temp = a % b;
				a = b;
				b = temp;
			} while ( temp != 0 );
			return a;
		}

		/// <summary>
		/// Rounds the given value up to the next power of 2.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough]
		public static int Log2RoundUp( this int x ) {
			// Inputs 0 and 1 both return 1 and are handled before x - 1 is passed to
			// ByteUtil.HighestBit. The exponent is one more than the result for x - 1.
			if( x == 0 ) return 1;
			if( x == 1 ) return 1;
			return 1 << ( ByteUtil.HighestBit( x - 1 ) + 1 );
		}

		/// <summary>
		/// Swaps the given references.
		/// </summary>
		public static void Swap<T>( ref T a, ref T b ) {
			T temp = a;
			a = b;
			b = temp;
		}

		/// <summary>
		/// Performs a .CompareTo comparison on a and b. If a > b, then it swaps the values. If a &lt;= b, then it does nothing. Useful for sorting a and b into ascending order.
		/// </summary>
		public static void Sort<T>( ref T a, ref T b ) where T : System.IComparable<T> {
			// Returns early only when a < b. Equal values are swapped, which leaves them equal
			// under CompareTo.
			if( a.CompareTo( b ) < 0 ) return;
			T temp = a;
			a = b;
			b = temp;
		}

		/// <summary>
		/// Gets all factors of the given number.
		/// </summary>
		public static System.Collections.Generic.IEnumerable<int> GetFactors( this int x ) {
			// Each divisor up to the square root is yielded with its cofactor, so the order is not
			// ascending: 12 gives 1, 12, 2, 6, 3, 4. A square root is yielded once, so 16 gives 1,
			// 16, 2, 8, 4. Zero and negative x yield nothing.
			for ( int factor = 1; factor * factor <= x; ++factor ) {
				if ( x % factor != 0 ) continue;
				yield return factor;
				if ( factor * factor != x )
					yield return x / factor;
			}
		}

		#region AlmostEquals
		[System.Diagnostics.DebuggerStepThrough]
		public static bool AlmostEquals( this double a, double b, double minDiffExpected = 1E-06 ) {
			// The tolerance is absolute. A NaN or infinite difference returns false, so two equal
			// infinities are not almost equal because their difference is NaN.
			double diff = System.Math.Abs( a - b );
			if ( !diff.IsNumeric() )
				return false;
			return diff <= minDiffExpected;
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static bool AlmostEqualsRelative( this double a, double b, int factorDecimals = 6 ) {
			double diff = System.Math.Abs( a - b );
			if ( !diff.IsNumeric() )
				return false;
      // The tolerance is 10^-factorDecimals times the larger magnitude. For example, 1000 and
      // 1000.0005 with 6 decimals gives 0.0005 <= 0.001, which is true. When both values are zero,
      // mag is 0 and the result is true.
      double factor = System.Math.Pow( 10, -factorDecimals );
			double mag = System.Math.Max( System.Math.Abs( a ), System.Math.Abs( b ) );
			if ( mag >= 1d )
				return diff <= mag * factor;
			if ( mag > 0d )
				return diff / mag <= factor;
			return true;
		}
		#endregion

		#region Lerp
		[System.Diagnostics.DebuggerStepThrough]
		public static double Lerp( this double w, double min, double max ) {
			// A weight of 0 yields min and 1 yields max. Weights outside [0, 1] extrapolate. For
			// example, w = 0.25 over [10, 20] gives 5 + 7.5 = 12.5.
			return max * w + min * ( 1d - w );
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static double Lerp( this double w, Range<double> range ) {
			return Lerp( w, range.Min, range.Max );
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static double GetLerp( this double value, double min, double max ) {
			// This is the inverse of Lerp: 12.5 in [10, 20] gives 0.25. When max equals min, the
			// division yields an infinity or NaN.
			return ( value - min ) / ( max - min );
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static double GetLerp( this double value, Range<double> range ) {
			return GetLerp( value, range.Min, range.Max );
		}
		#endregion

		#region Map
		public static double RemapUnchecked( this double value, double min1, double max1, double min2, double max2 ) {
			// No range validation or clamping is done, so values outside range 1 map outside range
			// 2.
			return min2 + ( max2 - min2 ) * ( value - min1 ) / ( max1 - min1 );
		}

		public static double Remap( this double value, double min1, double max1, double min2, double max2 ) {
			// When all four bounds are equal, the value is returned unchanged. Any other empty or
			// reversed range gives NaN. The value is then clamped to range 1, so the result stays
			// inside range 2. For example, 15 over [10, 20] to [0, 100] gives 0.5, then 50, and 25
			// clamps to 1, then 100.
			if ( min1 == max1 && min1 == min2 && min2 == max2 )
				return value;
			if ( min1 >= max1 || min2 >= max2 )
				return double.NaN;
			return value.GetLerp( min1, max1 ).Clamp().Lerp( min2, max2 );
		}

		public static double Remap( this double value, Range<double> range1, Range<double> range2 ) {
			return Remap( value, range1.Min, range1.Max, range2.Min, range2.Max );
		}

		public static double Remap( this double value, double max1, double max2 ) {
			// Both ranges start at 0.
			return Remap( value, 0, max1, 0, max2 );
		}

		public static double Remap( this int value, Range<double> range1, Range<double> range2 ) {
			return Remap( ( double ) value, range1.Min, range1.Max, range2.Min, range2.Max );
		}

		public static double Remap( this int value, double min1, double max1, double min2, double max2 ) {
			return Remap( ( double ) value, min1, max1, min2, max2 );
		}
		#endregion

		#region Round
		public static double RoundUp( this double val, double interval = 1d, double offset = 0d ) {
			// Subtracting 1E-6, measured in intervals, keeps values a hair above a multiple from
			// rounding up a whole interval. For example, 2.0000000001 gives 2, not 3. With offset,
			// 7 with interval 5 and offset 1 gives ceil(1.2 - 1E-6) = 2, so 1 + 10 = 11.
			return offset + interval * System.Math.Ceiling( ( val - offset ) / interval - 1E-6 );
		}

		public static double RoundDn( this double val, double interval = 1d, double offset = 0d ) {
			// Adding 1E-6 likewise keeps 1.9999999 at 2 rather than dropping to 1.
			return offset + interval * System.Math.Floor( ( val - offset ) / interval + 1E-6 );
		}

		public static double Round( this double val, double interval = 1d, double offset = 0d ) {
			// Midpoints round away from zero: 2.5 becomes 3 and -2.5 becomes -3.
			return offset + interval * System.Math.Round( ( val - offset ) / interval, System.MidpointRounding.AwayFromZero );
		}

		public static int RoundUp( this int val, int interval = 1, int offset = 0 ) {
			// For example, 7 with interval 5 gives ceil(1.4) = 2, so the result is 10.
			return offset + interval * ( int ) System.Math.Ceiling( ( val - offset ) / ( double ) interval );
		}

		public static int RoundDn( this int val, int interval = 1, int offset = 0 ) {
			// Integer division truncates toward zero, so for negative val - offset this rounds up:
			// -7 with interval 5 gives -5.
			return offset + interval * ( ( val - offset ) / interval );
		}

		public static int Round( this int val, int interval = 1, int offset = 0 ) {
			return offset + interval * ( int ) System.Math.Round( ( val - offset ) / ( double ) interval, System.MidpointRounding.AwayFromZero );
		}

		public static bool IsRounded( this double val, double interval, double offset = 0d ) {
			// The interval count must be within 1E-6 of a whole number, using the absolute
			// tolerance of AlmostEquals.
			double n = ( val - offset ) / interval;
			return n.AlmostEquals( System.Math.Round( n ) );
		}

		public static bool IsRounded( this int val, int interval, int offset = 0 ) {
			// The remainder takes the dividend's sign, but only zero counts as rounded, so
			// negative values work the same way.
			return ( ( val - offset ) % interval ) == 0;
		}

		public static double RoundUpTens( this double val ) {
			// Returns the power of ten at or above val: 250 gives 10^ceil(2.39) = 1000, and 100
			// stays 100. Zero gives Pow(10, -Infinity) = 0, and negatives give NaN.
			return System.Math.Pow( 10d, System.Math.Ceiling( System.Math.Log10( val ) ) );
		}

		public static double RoundDnTens( this double val ) {
			// 250 gives 100 and 0.03 gives 0.01.
			return System.Math.Pow( 10d, System.Math.Floor( System.Math.Log10( val ) ) );
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static double RoundToZero( this double value ) {
			// Rounds to the nearest integer with exact halves going toward zero: 2.5 gives 2, 2.6
			// gives 3, and -2.6 gives -3. Magnitudes of 1E16 or more are above 2^53 and already
			// whole, so they are returned as is, as is NaN, which fails the comparison.
			double mag = System.Math.Abs( value );
			if ( mag < 1E+16 ) {
				double integerBit = System.Math.Truncate( value );
				double decimalMag = mag - System.Math.Abs( integerBit );
				if ( decimalMag > 0.5 )
					integerBit += System.Math.Sign( value );
				return integerBit;
			}
			return value;
		}
		#endregion

		#region IsNumeric
		[System.Diagnostics.DebuggerStepThrough]
		public static bool IsNumeric( this float value ) {
			// Returns false for NaN and both infinities.
			return !( float.IsNaN( value ) || float.IsInfinity( value ) );
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static bool IsNumeric( this double value ) {
			return !( double.IsNaN( value ) || double.IsInfinity( value ) );
		}
		#endregion

		[System.Diagnostics.DebuggerStepThrough]
		public static Bound Opposite( this Bound b ) {
			// Lower and Upper swap, and Neither maps to Both. The default arm sends Both and any
			// other value to Neither.
			switch( b ) {
				case Bound.Lower: return Bound.Upper;
				case Bound.Upper: return Bound.Lower;
				case Bound.Neither: return Bound.Both;
				default: return Bound.Neither;
			}
		}
	}
}
