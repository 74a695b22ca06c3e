namespace DravoNia.Utility
{
   using System;
   using System.Diagnostics;
   using System.Diagnostics.CodeAnalysis;

   /// <summary> Represents a Range of integers in a combination of C/#|Matlab-style bounds and intervals </summary>
   /// <remarks>
   /// The reader and writer have been overloaded to permit BinaryWriter/Reader serialization.
   /// </remarks>
   [Serializable]
   [Immutable]
   public class Range : IEquatable<Range>, IComparable<Range>, IComparable<int>
   {
      #region Fields

      private readonly int min;
      private readonly int max;
      private readonly int interval;
      /// <summary>
      /// The count is stored, not derived from the bounds, so the shared instances can carry their
      /// own counts (Infinite has 1, Empty has 0).
      /// </summary>
      private readonly int count;
      #endregion

      #region Construction

      /// <summary> Specialized constructor. </summary>
      /// <param name="min">Min value of range (inclusive).</param>
      /// <param name="max">Max value of range (inclusive), or -1 if infinite.</param>
      /// <param name="interval">Interval between values in the range, negative if invalid.</param>
      /// <param name="count">Total number of points in the range or -1 if infinite.</param>
      private Range(int min, int max, int interval, int count)
      {
         this.min = min;
         this.max = max;
         this.interval = interval;
         this.count = count;
      }

      /// <summary> Constructor for serialization. </summary>
      private Range()
      {
         this.min = 0;
         this.max = -1;
         this.interval = 1;
         this.count = 0;
      }

      /// <summary> Constructor for the most common unit-interval case. </summary>
      /// <param name="max">The desired max value of the Range, with a zero-based index.</param>
      /// <exception cref="System.ArgumentException">max is out of bounds.</exception>
      public Range(int max)
      {
         // Throws for negative max, so the single-argument form always starts at 0 and holds max +
         // 1 points.
         if (max < 0)
         {
            throw new ArgumentException("Max must be greater than or equal to Min.");
         }

         this.min = 0;
         this.max = max;
         this.interval = 1;
         this.count = max + 1;
      }

      /// <summary> Constructor for a common general-interval case. </summary>
      /// <param name="min">Minimum value of the range</param>
      /// <param name="max">Maximum value of the range</param>
      /// <exception cref="System.ArgumentException">max is out of bounds.</exception>
      public Range(int min, int max)
      {
         if (max < min)
         {
            throw new ArgumentException("Max must be greater than or equal to Min.");
         }

         this.min = min;
         this.max = max;
         this.interval = 1;
         this.count = max - min + 1;
      }

      /// <summary> Constructor. </summary>
      /// <param name="min">Min value (inclusive).</param>
      /// <param name="max">Max value (inclusive).</param>
      /// <param name="interval">Interval between values.</param>
      /// <param name="trimToInterval">Flag to indicate whether or not to trim the range end points to the interval.</param>
      public Range(int min, int max, int interval, bool trimToInterval = true)
      {
         if (max < min)
         {
            throw new ArgumentException(string.Format("Max ({0}) must be greater than or equal to Min ({1}).", max, min), "max");
         }

         if (interval < 1)
         {
            throw new ArgumentException("Interval must be greater than zero.", "interval");
         }

         this.min = min;
         if (trimToInterval)
         {
            // Trimming pulls max down onto the last grid point, for example 0..10 step 4 becomes
            // 0..8.
            this.max = max - ((max - min) % interval);
         }
         else
         {
            this.max = max;
         }

         this.interval = interval;
         // The count is taken from the max as passed, before trimming; with trimming the two
         // agree. Example: 0..10 step 3 gives max 9 and count ceil(11/3) = 4 (0, 3, 6, 9).
         this.count = (int)Math.Ceiling((double)(max - min + 1) / interval);
      }

      /// <summary>
      /// Binary serialization constructor, for pairing with BinaryWriter
      /// </summary>
      /// <param name="rangeSerializeStruct"></param>
      private Range(RangeSerializeStruct rangeSerializeStruct) :
         this(rangeSerializeStruct.min, rangeSerializeStruct.max, rangeSerializeStruct.interval, false)
      {
      }

      /// <summary> Returns this Range or the other one if either already has the given bounds, else a new Range. </summary>
      /// <param name="other">The other candidate Range.</param>
      /// <param name="min">Min value (inclusive).</param>
      /// <param name="max">Max value (inclusive).</param>
      /// <param name="interval">Interval between values.</param>
      /// <returns>A Range with the given bounds.</returns>
      private Range GetInstance(Range other, int min, int max, int interval)
      {
         if (min == this.min && max == this.max && interval == this.interval)
         {
            return this;
         }

         if (min == other.min && max == other.max && interval == other.interval)
         {
            return other;
         }

         return new Range(min, max, interval);
      }

      /// <summary> Creates a Range like this one with another min value. </summary>
      /// <param name="min">The new min value.</param>
      /// <returns>New Range.</returns>
      public Range WithMin(int min)
      {
         return new Range(min, this.Max, this.Interval);
      }

      /// <summary> Creates a Range like this one with another max value. </summary>
      /// <param name="max">The new max value.</param>
      /// <returns>New Range.</returns>
      public Range WithMax(int max)
      {
         return new Range(this.Min, max, this.Interval);
      }

      #endregion

      #region Instances

      /// <summary>
      /// Static range instance of an invalid range (defaults to / uses something that will fail silently when misused)
      /// </summary>
      public static readonly Range Invalid = new Range(0, -1, -1, -1);
      /// <summary>
      /// Default "full range" of 0 to infinite/no max, with interval of 1
      /// </summary>
      public static readonly Range Infinite = new Range(0, -1, 0, 1);
      /// <summary>
      /// Default "Empty" range denoting no sampling points present and also failing silently if used
      /// </summary>
      public static readonly Range Empty = new Range(0, -1, 1, 0);
      /// <summary>
      /// One element zero-based list
      /// </summary>
      public static readonly Range FirstIndex = new Range(0, 0, 1, 1);
      /// <summary>Point-wise class implementation.</summary>
      private static Range[] PointRanges = new Range[1024];

      /// <summary> Fills the cached point ranges. </summary>
      static Range()
      {
         for (int i = 0; i < PointRanges.Length; i++)
         {
            PointRanges[i] = new Range(i, i);
         }

         // FirstIndex is replaced with the cached point 0, so it is the same object
         // GetPointRange(0) returns.
         FirstIndex = PointRanges[0];
      }
      #endregion

      #region Properties

      /// <summary>Gets a value indicating whether the Range is bounded.</summary>
      public bool IsBounded { [DebuggerStepThrough] get { return this.min <= this.max; } }

      /// <summary>Gets a value indicating whether the Range is unbounded.</summary>
      public bool IsNotBounded { [DebuggerStepThrough] get { return this.min > this.max; } }

      /// <summary>Gets a value indicating whether the Range is invalid.</summary>
      public bool IsInvalid { [DebuggerStepThrough] get { return this.min > this.max && this.interval < 0; } }

      /// <summary>Gets a value indicating whether the Range is infinite.</summary>
      public bool IsInfinite { [DebuggerStepThrough] get { return this.min > this.max && this.interval == 0; } }

      /// <summary>Gets a value indicating whether Range is empty.</summary>
      public bool IsEmpty { [DebuggerStepThrough] get { return this.min > this.max && this.interval > 0; } }

      /// <summary>Gets a value indicating whether the Range is a single point value.</summary>
      public bool IsIndex { [DebuggerStepThrough] get { return this.min == this.max && this.interval == 1; } }

      /// <summary>Gets a value indicating whether the range is the first point.</summary>
      public bool IsFirstIndex { [DebuggerStepThrough] get { return this.min == 0 && this.IsIndex; } }

      /// <summary>Gets min value of the Range.</summary>
      public int Min { [DebuggerStepThrough] get { return this.min; } }

      /// <summary>Gets max value of the Range.</summary>
      public int Max { [DebuggerStepThrough] get { return this.max; } }

      /// <summary>Gets interval between values in the Range.</summary>
      public int Interval { [DebuggerStepThrough] get { return this.interval; } }

      /// <summary>Gets the extent of the Range (i.e. max - min + 1).</summary>
      public int Extent { [DebuggerStepThrough] get { return this.max - this.min + 1; } }

      /// <summary>Gets total number of points in the Range.</summary>
      public int Count { [DebuggerStepThrough] get { return this.count; } }

      /// <summary>Gets a continuous form of this range. This is just a helper for code that still needs to work with continuous ranges.</summary>
      public Range AsContinuous { [DebuggerStepThrough] get { return this.IsNotBounded ? this : new Range(this.min, this.max, 1); } }

      #endregion

      #region Methods: Accumulation (Transform, Combine, Intersection, Union)

      /// <summary> Algebraic CLAMP operation. </summary>
      /// <param name="hi">Clamp upper bound.</param>
      /// <exception cref="System.InvalidOperationException">Cannot clamp an invalid range.</exception>
      /// <returns>New Range.</returns>
      public Range Clamp(int hi)
      {
         // The lower bound is the range's own min, so only the upper end is cut.
         return this.Clamp(this.min, hi);
      }

      /// <summary> Algebraic CLAMP operation. </summary>
      /// <param name="lo">Clamp lower bound.</param>
      /// <param name="hi">Clamp upper bound.</param>
      /// <exception cref="System.InvalidOperationException">Cannot clamp an invalid range.</exception>
      /// <returns>New Range.</returns>
      public Range Clamp(int lo, int hi)
      {
         if (this.IsInvalid)
         {
            throw new InvalidOperationException();
         }
         // Clamping Infinite gives the whole window with interval 1; Empty stays Empty.
         if (this.IsInfinite)
         {
            return new Range(lo, hi, 1);
         }
         if (this.IsEmpty)
         {
            return this;
         }

         return this.GetIntersection(lo, hi);
      }

      /// <summary> Algebraic SHIFT operation. </summary>
      /// <param name="amount">Shift amount.</param>
      /// <exception cref="System.InvalidOperationException">Cannot shift an invalid range.</exception>
      /// <returns>New Range.</returns>
      public Range Shift(int amount)
      {
         if (this.IsInvalid)
         {
            throw new InvalidOperationException();
         }
         // Unbounded ranges (Empty, Infinite) have no position, so they come back unchanged.
         if (amount == 0 || this.IsNotBounded)
         {
            return this;
         }
         // A single-point result comes from the point cache when it lies in 0..1023.
         if (this.IsIndex)
         {
            return GetPointRange(this.min + amount);
         }
         return new Range(this.min + amount, this.max + amount, this.interval);
      }

      /// <summary> Algebraic INFLATE operation. </summary>
      /// <param name="amount">Absolute amount to expand the Range, may be negative to contract by the same amount.</param>
      /// <returns>New Range.</returns>
      public Range Inflate(int amount)
      {
         if (this.IsInvalid)
         {
            throw new InvalidOperationException();
         }
         if (amount == 0 || this.IsNotBounded)
         {
            return this;
         }

         // A negative amount contracts both ends; contracting past the middle makes max < min and
         // the constructor throws.
         return new Range(this.min - amount, this.max + amount, this.interval);
      }

      /// <summary> RoundIn the Range (INFLATE). </summary>
      public Range RoundIn(int step, int offset = 0)
      {
         return new Range(
            MathUtil.RoundUp(this.min, step, offset), MathUtil.RoundDn(this.max, step, offset), step);
      }

      /// <summary> RoundOut the Range (DEFLATE). </summary>
      public Range RoundOut(int step, int offset = 0)
      {
         return new Range(
            MathUtil.RoundDn(this.min, step, offset), MathUtil.RoundUp(this.max, step, offset), step);
      }

      #endregion

      #region Methods: Inclusion Tests

      /// <summary> Tests if the specified value falls within the Range ignoring the Interval. </summary>
      /// <param name="value">Value to test.</param>
      /// <exception cref="System.InvalidOperationException">Cannot test an invalid range.</exception>
      /// <returns><c>true</c> if the argument falls within the Range; otherwise, <c>false</c>.</returns>
      public bool Overlaps(int value)
      {
         if (this.IsInvalid)
         {
            throw new InvalidOperationException();
         }
         // Only the bounds are checked, so for 0..10 step 5 the value 3 still overlaps.
         return this.IsInfinite || (value >= this.min && value <= this.max);
      }


      /// <summary> Tests if the specified value is one of the attainable value in the range. </summary>
      /// <param name="value">Value to test.</param>
      /// <exception cref="System.InvalidOperationException">Cannot test an invalid range.</exception>
      /// <returns><c>true</c> if the argument is one of the attainable value in the range; <c>false</c>.</returns>
      public bool Intersects(int value)
      {
         if (this.IsInvalid)
         {
            throw new InvalidOperationException();
         }

         // For 0..10 step 5, 5 intersects but 3 does not. Infinite contains every value.
         return this.IsInfinite || (value >= this.min && value <= this.max && ((value - this.min) % this.interval == 0));
      }

      public bool Intersects(int valueMin, int valueMax)
      {
         if (this.IsInvalid)
         {
            throw new InvalidOperationException();
         }

        if (this.IsNotBounded)
        {
            return this.IsInfinite;
        }

        // Only the bounds are compared and the interval is ignored.
        if (((valueMin >= this.min && valueMin <= this.max) || ((valueMax >= this.min && valueMax <= this.max)) || (this.min >= valueMin && this.min <= valueMax) || (this.max >= valueMin && this.max <= valueMax)))
        {
            return true;
        }
        else
        {
            return false;
        }
      }

      /// <summary> Translates the given value to an offset of the sampling. </summary>
      /// <param name="val">The value to find in the range.</param>
      /// <param name="restricted">When <c>true</c> the offset will not be values outside the sampling if <c>false</c> the offset
      /// will be a value even if it's outside the sampling range.</param>
      /// <returns>The offset, or -1 if the sampling does not contain the input value.</returns>
      /// <exception cref="System.InvalidOperationException">This range is in an invalid state.</exception>
      public int GetOffset(int val, bool restricted = true)
      {
         if (this.IsInvalid)
         {
            throw new InvalidOperationException();
         }

         // An Infinite range maps every value to offset 0, the one stored value.
         if (this.IsInfinite)
         {
            return 0;
         }

         if (restricted)
         {
            if (val < this.min || val > this.max)
            {
               return -1;
            }
         }

         // Example: 10..30 step 5 maps 20 to offset 2 and 22 to -1. Without restriction, values
         // outside the bounds still map, for example 0 gives -2.
         val -= this.min;
         if (val % this.interval != 0)
         {
            return -1;
         }

         return val / this.interval;
      }

      /// <summary> Translates the given offset of the range to a value of the sampling. </summary>
      /// <param name="offset">The offset to go to in the range</param>
      /// <param name="restricted">When true the value will not be values outside the sampling if false the offset
      /// will be a value even if it's outside the sampling range.</param>
      /// <returns>The value, or -1 if the sampling does not contain the input offset.</returns>
      /// <exception cref="System.InvalidOperationException">This range is in an invalid state.</exception>
      public int GetValue(int offset, bool restricted = true)
      {
         if (this.IsInvalid)
         {
            throw new InvalidOperationException();
         }

         // An Infinite range maps offsets straight through unchanged.
         if (this.IsInfinite)
         {
            return offset;
         }

         // A negative offset, or one past the end, yields -1 when restricted; -1 is also a valid
         // value in a range with negative bounds.
         int val = this.min + offset * this.interval;
         if (!restricted || (val >= this.min && val <= this.max))
         {
            return val;
         }

         return -1;
      }

      #endregion // Inclusion Tests

      #region Methods: Intersection Tests

      /// <summary> Test for overlap of this range with another range, ignoring the Interval. </summary>
      /// <param name="other">Second Range.</param>
      /// <exception cref="System.ArgumentNullException">Tried to compare with a null instance.</exception>
      /// <exception cref="System.InvalidOperationException">Cannot compute against an invalid range.</exception>
      /// <returns>True if the ranges are infinite or finite and intersect.</returns>
      public bool Overlaps(Range other)
      {
         if (other == null)
         {
            throw new ArgumentNullException();
         }

         if (other.min > other.max)
         {
            // The other range is unbounded here, so the result depends only on whether it is
            // Infinite (interval 0); an Empty other never overlaps.
            if (other.interval < 0 || this.interval < 0) { throw new InvalidOperationException(); }
            return other.interval == 0;
         }

         // Only this range can be unbounded from here on, and it overlaps only when Infinite.
         if (this.min > this.max)
         {
            if (this.interval < 0) { throw new InvalidOperationException(); }
            return this.interval == 0;
         }

         // Both are finite, so the bounds overlap unless one range lies wholly beyond the other;
         // the interval is ignored.
         return !(other.min > this.max || this.min > other.max);
      }

      #endregion

      #region Methods: Static Algebraic Operations


      /// <summary> Algebraic Range intersection of this Range with another. </summary>
      /// <param name="other">Second Range.</param>
      /// <exception cref="System.ArgumentNullException">The other range is null.</exception>
      /// <exception cref="System.InvalidOperationException">Can't intersect and invalid sampling.</exception>
      /// <returns>Range representing the intersection, or the Empty Range if none.</returns>
      /// <remarks>
      /// <list type="bullet">
      /// <item><b>[1][2][3] ^ [1] = [1]</b>: valid element of <c>b</c> contained in <c>a</c></item>
      /// <item><b>[1][2][3] ^ [1][2][3] = [1][2][3]</b>: valid element of <c>b</c> contained in <c>a</c></item>
      /// <item><b>[1][2][3] ^ [2] = Empty</b>: valid element of <c>b</c> not contained in <c>a</c></item>
      /// <item><b>[1][2][3] ^ [4] = Empty</b>: invalid element of <c>b</c> not contained in <c>a</c></item>
      /// </list>
      /// </remarks>
      public Range GetIntersection(Range other)
      {
         return GetIntersection(this, other);
      }

      /// <summary> Algebraic Range intersection of two Ranges. </summary>
      /// <param name="a">First Range.</param>
      /// <param name="b">Second Range.</param>
      /// <exception cref="System.ArgumentNullException">One of the ranges is null.</exception>
      /// <exception cref="System.InvalidOperationException">Can't intersect and invalid sampling.</exception>
      /// <returns>Range representing the intersection, or the Empty Range if none.</returns>
      /// <remarks>
      /// <list type="bullet">
      /// <item><b>[1][2][3] ^ [1] = [1]</b>: valid element of <c>b</c> contained in <c>a</c></item>
      /// <item><b>[1][2][3] ^ [1][2][3] = [1][2][3]</b>: valid element of <c>b</c> contained in <c>a</c></item>
      /// <item><b>[1][2][3] ^ [2] = Empty</b>: valid element of <c>b</c> not contained in <c>a</c></item>
      /// <item><b>[1][2][3] ^ [4] = Empty</b>: invalid element of <c>b</c> not contained in <c>a</c></item>
      /// </list>
      /// </remarks>
      public static Range GetIntersection(Range a, Range b)
      {
         if (a == null || b == null)
         {
            throw new ArgumentNullException();
         }

         if (a.IsInvalid || b.IsInvalid)
         {
            throw new InvalidOperationException();
         }

         if (a == b)
         {
            return a;
         }

         if (a.IsEmpty || b.IsEmpty)
         {
            return Empty;
         }

         if (a.IsInfinite)
         {
            return b;
         }

         if (b.IsInfinite)
         {
            return a;
         }

         // We want the smallest interval to be in a and the biggest one in b
         if (a.interval > b.interval)
         {
            Range swap = a;
            a = b;
            b = swap;
         }

         // Calculate the absolute intersection boundaries
         b = b.GetIntersection(a.min, a.max);
         if (b.IsEmpty)
         {
            return Empty;
         }

         // Calculate the intersection interval
         // a.min + d1 * interval == b.min + d2 * b.interval
         int d1 = (b.min - a.min) % a.interval;
         int d2;
         if (d1 > 0)
         {
            d2 = (b.min - a.min + b.interval) % a.interval;
            if (d2 == 0)
            {
               d1 = 1;
            }
            else
            {
               d2 -= d1;
               if (d2 > 0)
               {
                  d1 = a.interval - d1;
               }
               else
               {
                  d2 = -d2;
               }
               // A zero change per step means b never reaches a's grid, and an offset that does
               // not divide evenly means no whole number of b steps lands on it; either way the
               // ranges share no point.
               if (d2 == 0 || d1 % d2 != 0)
               {
                  return Empty;
               }
               d1 /= d2;
            }
         }

         int inMin = b.min + (b.interval * d1);
         if (inMin > b.max)
         {
            return Empty;
         }

         // The common values repeat every lcm of the two intervals, and max is pulled down onto
         // that grid. In the example above this gives lcm(2,3) = 6 and max = 19 - (15 % 6) = 16,
         // so the result is 4, 10, 16.
         int inInt = (a.interval * b.interval) / MathUtil.GCD(b.interval, a.interval);
         // GetInstance hands back a or b itself when the result equals one of them, so no new
         // object is allocated in that case.
         return a.GetInstance(b, inMin, b.max - ((b.max - inMin) % inInt), inInt);
      }

      /// <summary> Constrains the range to the defined limits. </summary>
      /// <param name="lo">The low limit of the range.</param>
      /// <param name="hi">The upper limit of the range.</param>
      /// <returns>
      /// The range limited by input limitations, or the Empty Range if none.
      /// </returns>
      private Range GetIntersection(int lo, int hi)
      {
         if (this.min > hi || lo > this.max)
         {
            return Empty;
         }

         lo = Math.Max(this.min, lo);
         hi = Math.Min(this.max, hi);

         // lo is rounded up and hi rounded down onto this range's grid. Example: 0..20 step 5
         // clamped to 3..17 gives lo = 5 and hi = 17 - (12 % 5) = 15, so the result is 5..15 step
         // 5.
         int miniStepPhase = (lo - this.min) % this.interval;
         if (miniStepPhase > 0)
         {
            lo += this.interval - miniStepPhase;
         }

         // Rounding lo up can push it past hi when no grid point lies in the window, for example
         // 0..20 step 5 clamped to 6..9.
         if (lo > hi)
         {
            return Empty;
         }

         hi -= (hi - lo) % this.interval;
         return new Range(lo, hi, this.interval);
      }

      /// <summary> Test if this Range intersects another Range (overlaps including Interval). </summary>
      /// <param name="other">Second Range.</param>
      /// <returns>True if this range intersects the other</returns>
      public bool Intersects(Range other)
      {
         return Intersects(this, other);
      }

      /// <summary> Test if two Ranges intersect (overlaps including Interval). </summary>
      /// <param name="a">First Range.</param>
      /// <param name="b">Second Range.</param>
      /// <exception cref="System.ArgumentNullException">Tried to compare with a null instance.</exception>
      /// <exception cref="System.InvalidOperationException">Cannot evaluate an invalid range.</exception>
      /// <returns>True if the two ranges intersect.</returns>
      private static bool Intersects(Range a, Range b)
      {
         if (b == null)
         {
            throw new ArgumentNullException();
         }

         // The unbounded cases follow the same rules as Overlaps(Range): only an Infinite range
         // intersects, and an Invalid one throws.
         if (b.min > b.max)
         {
            if (b.interval < 0 || a.interval < 0) { throw new InvalidOperationException(); }
            return b.interval == 0;
         }

         if (a.min > a.max)
         {
            if (a.interval < 0) { throw new InvalidOperationException(); }
            return a.interval == 0;
         }

         // Finite case
         // Step 1: compute the intersection on the range
         if (b.min > a.max || a.min > b.max)
         {
            return false;
         }

         // Step 2: test the intervals
         if (a.interval > b.interval)
         {
            // We want the smallest interval to be in a and the biggest one in b
            Range swap = a;
            a = b;
            b = swap;
         }

         // The names are swapped on purpose: max holds the lower bound of the overlap and min
         // holds its upper bound.
         int max = Math.Max(b.min, a.min);
         int min = Math.Min(b.max, a.max);

         // Everything inside b is multiple of b.Interval, so we realign to fit inside b
         int delta = (max - b.min) % b.interval;
         if (delta > 0)
         {
            max += b.interval - delta;
         }

         if (max > min)
         {
            return false;
         }

         // Realign to fit inside b
         min -= (min - max) % b.interval;

         // Everything inside a is multiple of a.Interval, so we realign the point to fit inside a too
         delta = (max - a.min) % a.interval;
         // The first point of b in the overlap is already on a's grid, so the ranges share that
         // value.
         if (delta == 0)
         {
            return true;
         }

         // We want to find if there is some k such that :
         // max = a.min + k * a.Interval
         // max = b.min + j * b.Interval
         int phase = (max - a.min + b.interval) % a.interval;
         if (phase == 0)
         {
            return max + b.interval <= min;
         }

         // We want to solve also:
         // a + d1 * i1 = b + d2 * i2
         phase -= delta;
         if (phase > 0)
         {
            delta = a.interval - delta;
         }
         else
         {
            phase = -phase;
         }

         // This repeats the step test from GetIntersection: delta / phase steps of b reach a's
         // grid, and that point must still lie within the overlap's upper bound.
         return phase != 0 && delta % phase == 0 && max + (b.interval * delta) / phase <= min;
      }

      #endregion

      #region Methods: Union Operations


      /// <summary> Algebraic union of two Ranges. </summary>
      /// <param name="other">Second Range.</param>
      /// <returns>Range representing the union.</returns>
      /// <remarks>
      /// <list type="bullet">
      /// <item><b>[1][2][3] U [1] = [1]</b>: valid element of <c>b</c> contained in <c>a</c></item>
      /// <item><b>[1][2][3] U [1][2][3] = [1]</b>: pure union</item>
      /// <item><b>[1][2][3] U [2] = [1][2][3]</b>: valid element of <c>b</c> not contained in <c>a</c></item>
      /// <item><b>[1][2][3] U [4] = [1][2][3]</b>: invalid element of <c>b</c> not contained in <c>a</c></item>
      /// <item><b>[1][2][3] U [x] = Empty</b>: invalid element of <c>b</c>, null unity</item>
      /// </list>
      /// </remarks>
      public Range GetUnion(Range other)
      {
         return GetUnion(this, other);
      }

      /// <summary> Algebraic union of two Ranges. </summary>
      /// <param name="a">First Range.</param>
      /// <param name="b">Second Range.</param>
      /// <exception cref="System.ArgumentNullException">One of the ranges is null.</exception>
      /// <exception cref="System.InvalidOperationException">Can't union and invalid sampling.</exception>
      /// <returns>Range representing the union.</returns>
      /// <remarks>
      /// <list type="bullet">
      /// <item><b>[1][2][3] U [1] = [1]</b>: valid element of <c>b</c> contained in <c>a</c></item>
      /// <item><b>[1][2][3] U [1][2][3] = [1]</b>: pure union</item>
      /// <item><b>[1][2][3] U [2] = [1][2][3]</b>: valid element of <c>b</c> not contained in <c>a</c></item>
      /// <item><b>[1][2][3] U [4] = [1][2][3]</b>: invalid element of <c>b</c> not contained in <c>a</c></item>
      /// <item><b>[1][2][3] U [x] = Empty</b>: invalid element of <c>b</c>, null unity</item>
      /// </list>
      /// </remarks>
      public static Range GetUnion(Range a, Range b)
      {
         if (a == null || b == null)
         {
            throw new ArgumentNullException();
         }

         if (a.IsInvalid || b.IsInvalid)
         {
            throw new InvalidOperationException();
         }
         if (a.IsEmpty)
         {
            return b;            
         }
         if (b.IsEmpty)
         {
            return a;            
         }
         if (a.IsInfinite)
         {
            return a;            
         }
         if (b.IsInfinite)
         {
            return b;            
         }

         if (a == b)
         {
            return a;
         }

         // If the intersection equals one operand, that operand lies inside the other, so the
         // other one is already the union. These tests compare values, not references.
         Range intersection = GetIntersection(a, b);
         if (intersection == a)
         {
            return b;
         }

         if (intersection == b)
         {
            return a;
         }

         int min = Math.Min(a.min, b.min);
         int max = Math.Max(a.max, b.max);
         
         // Two distinct single points are joined into a two-point range whose interval is their
         // distance; for example 3 and 7 give 3..7 step 4. Anything else becomes the continuous
         // hull with interval 1.
         if (a.count == 1 && b.count == 1 && max != min)
         {
            return new Range(min, max, max - min);
         }

         // The result is the continuous span from the lower min to the higher max, so values lying
         // between the two ranges are included and both intervals are dropped.
         return new Range(min, max);
      }

      /// <summary> Algebraic union of a Range and an integer index. </summary>
      /// <param name="a">Range to union to.</param>
      /// <param name="i">Integer index to union in.</param>
      /// <exception cref="System.ArgumentNullException">Tried to compare with a null instance.</exception>
      /// <returns>Range representing the union.</returns>
      public static Range GetUnion(Range a, int i)
      {
         return GetUnion(a, GetPointRange(i));
      }

      #endregion

      #region  Methods: Resampling

      /// <summary> Uses a Range as a sampling point and looks up the corresponding data value. </summary>
      /// <typeparam name="T">Data type of array.</typeparam>
      /// <param name="data">Data array to sample.</param>
      /// <param name="sampling">Range sampling of the data we're looking up.</param>
      /// <param name="point">The sampling point we want to look up.</param>
      /// <exception cref="System.ArgumentNullException">data is <c>null</c>.</exception>
      /// <exception cref="System.ArgumentException">data is empty or sampling does not match data length.</exception>
      /// <exception cref="System.ArgumentOutOfRangeException">point is outside the sampling.</exception>
      /// <returns>The data value at the desired point.</returns>
      public static T GetValue<T>(T[] data, Range sampling, int point)
      {
         if (data == null)
         {
            throw new ArgumentNullException("data");
         }
         if (data.Length == 0)
         {
            throw new ArgumentException("data");
         }

         // A null sampling means the data is indexed directly, so the sampling is 0..Length-1.
         if (sampling == null)
         {
            sampling = new Range(data.Length - 1);
         }
         if (sampling.IsInvalid)
         {
            throw new InvalidOperationException();
         }
         if (sampling.IsEmpty)
         {
            throw new ArgumentException("sampling");
         }
         // An Infinite sampling stands for one value at every point, so the point is not checked.
         if (sampling.IsInfinite)
         {
            if (data.Length != 1)
            {
               throw new ArgumentException("If the sampling is infinite then the data must be a single element");
            }
            return data[0];
         }
         // The data must hold exactly one element per sampled point.
         if (data.Length != sampling.count)
         {
            throw new ArgumentException(
               "Input array length (" + data.Length + ") does not match sampling count (" + sampling.count + ").");
         }

         if (point < sampling.min || point > sampling.max)
         {
            throw new ArgumentOutOfRangeException("point");
         }

         // Example: sampling 10..30 step 5 gives point 20 index 2, and point 22 throws because it
         // falls between grid points.
         point -= sampling.min;

         if (point % sampling.interval != 0)
         {
            throw new ArgumentOutOfRangeException("point");
         }

         point /= sampling.interval;
         return data[point];
      }
        /// <summary> Uses a Range as a sampling point and looks up the corresponding data value. </summary>
        /// <typeparam name="T">Data type of array.</typeparam>
        /// <param name="data">Data array to sample.</param>
        /// <param name="sampling">Range sampling of the data we're looking up.</param>
        /// <param name="point">The sampling point we want to look up.</param>
        /// <param name="outOfRangeValue">Value to return if sampling is empty or the point is
        /// outside the sampling range/interval.</param>
        /// <exception cref="System.ArgumentException">sampling does not match data length.</exception>
        /// <exception cref="System.ArgumentNullException">Data must not be null.</exception>
        /// <returns>The data value at the desired point, or outOfRangeValue.</returns>
        public static T GetValue<T>(T[] data, Range sampling, int point, T outOfRangeValue)
      {
         if (data == null)
         {
            throw new ArgumentNullException("data");
         }
         // Unlike the throwing overload, empty data or an Empty sampling gives outOfRangeValue
         // instead of an exception.
         if (data.Length == 0)
         {
            return outOfRangeValue;
         }

         if (sampling == null)
         {
            sampling = new Range(data.Length - 1);
         }
         if (sampling.IsInvalid)
         {
            throw new InvalidOperationException();
         }
         if (sampling.IsEmpty)
         {
            return outOfRangeValue;
         }
         if (sampling.IsInfinite)
         {
            if (data.Length != 1)
            {
               throw new ArgumentException("If the sampling is infinite then the data must be a single element");
            }
            return data[0];
         }
         if (data.Length != sampling.count)
         {
            throw new ArgumentException(
               "Input array length (" + data.Length + ") does not match sampling count (" + sampling.count + ").");
         }

         if (sampling.IsInfinite)
         {
            return data[0];
         }
         if (point < sampling.min || point > sampling.max)
         {
            return outOfRangeValue;
         }

         point -= sampling.min;

         if (point % sampling.interval != 0)
         {
            return outOfRangeValue;
         }

         point /= sampling.interval;
         return data[point];
      }

      /// <summary> Resamples an array. </summary>
      /// <typeparam name="T">Data type of array.</typeparam>
      /// <param name="data">Data array to resample.</param>
      /// <param name="src">Source Range defining the sampling of <c>data</c>.</param>
      /// <param name="dst">Destination Range defining the desired resampling of <c>data</c>.</param>
      /// <exception cref="System.ArgumentNullException">One or more of the input arguments is
      /// or corresponds to a null argument</exception>
      /// <exception cref="System.InvalidOperationException">Can't resample over an invalid range.</exception>
      /// <returns>Resampled array.</returns>
      public static T[] Resample<T>(T[] data, Range src, Range dst)
      {
         return Resample(data, src, dst, default(T));
      }

      /// <summary> Resamples an array. </summary>
      /// <typeparam name="T">Data type of array.</typeparam>
      /// <param name="data">Data array to resample.</param>
      /// <param name="src">Source Range defining the sampling of <c>data</c>.</param>
      /// <param name="dst">Destination Range defining the desired resampling of <c>data</c>.</param>
      /// <param name="missingValue">The value to use for points in the resampling that were not found
      /// in the source.  Null would be a valid value if T were a reference type.</param>
      /// <exception cref="System.ArgumentNullException">One or more of the input arguments is
      /// or corresponds to a null argument</exception>
      /// <exception cref="System.InvalidOperationException">Can't resample over an invalid range.</exception>
      /// <returns>Resampled array.</returns>
      public static T[] Resample<T>(T[] data, Range src, Range dst, T missingValue)
      {
         if (data == null || dst == null)
         {
            throw new ArgumentNullException(data == null ? "data" : "dst");
         }
         if (src == null)
         {
            src = new Range(data.Length - 1);
         }

         if (dst.IsInvalid || src.IsInvalid)
         {
            throw new InvalidOperationException();
         }

         // Equal samplings need no mapping, but the result is still a fresh array, so the caller
         // can change it without touching data.
         if (src == dst)
         {
            return (T[])data.Clone();
         }

         if (dst.IsEmpty)
         {
            return new T[0];
         }

         // An Empty source has no values, so every destination point gets missingValue; an
         // Infinite destination is given one slot.
         if (src.IsEmpty)
         {
            return InitArray(dst.IsInfinite ? 1 : dst.count, missingValue);
         }

         // An Infinite destination holds a single value for all points, so it is only filled from
         // a source of at most one element.
         if (dst.IsInfinite)
         {
            if (data.Length > 1)
            {
               throw new InvalidOperationException("Cannot convert array of more than one value into a fixed value \"infinite\" array.");
            }
            return (T[])data.Clone();
         }

         if (src.IsInfinite)
         {
            if (data.Length != 1)
            {
               throw new ArgumentException("If the input sampling is infinite then the data must be a single element");
            }
            return InitArray(dst.count, data[0]);
         }

         if (data.Length != src.count)
         {
            throw new ArgumentException(
               "Input array length (" + data.Length + ") does not match input sampling count (" + src.count + ").");
         }

         T[] result = InitArray(dst.count, missingValue);

         // Only points on both grids can be copied; every other slot in the result keeps
         // missingValue.
         Range sec = GetIntersection(src, dst);
         if (sec.IsEmpty)
         {
            return result;
         }

         // Offsets are converted into array indexes on each side. Example: src = 0..10 step 2 (6
         // values) and dst = 0..10 step 1 give sec = 0..10 step 2, fromStep 1 and toStep 2, so
         // data[0..5] fills result at 0, 2, ..., 10.
         int from = (sec.min - src.min) / src.interval;
         int fromStep = sec.interval / src.interval;
         int to = (sec.min - dst.min) / dst.interval;
         int toStep = sec.interval / dst.interval;
         // sec.count points are copied, so `to` stops just past the last written slot.
         int end = to + sec.count * toStep;
         while (to < end)
         {
            result[to] = data[from];
            from += fromStep;
            to += toStep;
         }

         return result;
      }

      /// <summary> Fill an array with a given value. </summary>
      /// <typeparam name="T">Data type of array.</typeparam>
      /// <param name="len">Length of array.</param>
      /// <param name="init">The value to fill the array with.</param>
      /// <returns>The intialized array.</returns>
      private static T[] InitArray<T>(int len, T init)
      {
         var arr = new T[len];
         // A new array already holds default(T), so the fill loop runs only when init differs from
         // it. A null init with a reference T sets def and also goes through the loop.
         bool def = init == null && default(T) == null;
         // When T is a value type, init is never null, so this call to Equals always has an object
         // to run on.
         if (def || !init.Equals(default(T)))
         {
            for (int i = 0; i < arr.Length; ++i)
            {
               arr[i] = init;
            }
         }
         return arr;
      }
      #endregion

      #region Methods: Utility

      /// <summary> Create a point Range (e.g. Min == Max). </summary>
      /// <param name="point">Location of the point Range.</param>
      /// <returns>Cached or newly allocated point Range.</returns>
      public static Range GetPointRange(int point)
      {
         // Only points 0..1023 are cached; negative or larger points allocate a new Range every
         // time.
         if (point < 0 || point >= PointRanges.Length)
         {
            return new Range(point, point);
         }
         else
         {
            return PointRanges[point];
         }
      }

      /// <summary> Parse the range. </summary>
      /// <param name="text">String to parse</param>
      /// <param name="sep">Separator string</param>
      /// <returns>A range object</returns>
      /// <exception cref="ArgumentNullException">Passed a null object.</exception>
      /// <exception cref="FormatException">Failed to parse the range.</exception>
      public static Range Parse(string text, string sep = null)
      {
         text.ThrowIfNull("text");

         // Split the string into alphanumeric and non-alphanumeric characters
         CharType[] types;
         string[] parts = StringUtil.SplitByType(text, out types);

         // Find the positions of the first three numbers
         int[] pos = new int[3];
         int posCount = 0;
         for (int i = 0; i < types.Length; ++i)
         {
            if (types[i] == CharType.Digit)
            {
               pos[posCount++] = i;
               if (posCount == 3)
               {
                  break;
               }
            }
         }

         // Create a range from the numbers
         Range range = null;
         switch (posCount)
         {
            case 0:
               // Text with no digits can only be one of the three named states, compared without
               // case and surrounding whitespace; any other word throws FormatException.
               switch (text.Trim().ToLower())
               {
                  case "empty": return Range.Empty;
                  case "infinite": return Range.Infinite;
                  case "invalid": return Range.Invalid;
               }
               break;
            case 1:
               range = Range.GetPointRange(ParseInt(parts, types, pos[0]));
               break;
            case 2:
               // Two numbers go through the checking constructor, so a max below min throws
               // ArgumentException instead of FormatException.
               range = new Range(ParseInt(parts, types, pos[0]), ParseInt(parts, types, pos[1]));
               break;
            case 3:
               // The three-number form trims max onto the interval, so "0-10-3" becomes 0..9 step
               // 3. The sep check below then looks for the trimmed max and fails on such text.
               range = new Range(
                  ParseInt(parts, types, pos[0]), ParseInt(parts, types, pos[1]), ParseInt(parts, types, pos[2]));
               break;
         }
         if (range == null)
         {
            throw new FormatException();
         }

         // Create a substring from the range and see if it's part of the text that we started with
         if (sep != null)
         {
            String compare = "{1}{0}{2}{0}{3}";
            if (posCount < 3)
            {
               // Each missing number removes 6 characters from the end of the template, the length
               // of one "{0}{n}" group.
               compare = StringUtil.Slice(compare, -6 * (3 - posCount));
            }
            compare = String.Format(compare, sep, range.min, range.max, range.interval);
            if (!text.Contains(compare))
            {
               throw new FormatException();
            }
         }

         return range;
      }
      /// <summary> Parses an integer and accounts for dashes as negatives. </summary>
      /// <param name="parts">The parts of the string as returned by StringUtil.SplitByType.</param>
      /// <param name="types">The character types of the string as returned by StringUtil.SplitByType.</param>
      /// <param name="pos">The position of the number in the parts and types arrays.</param>
      /// <returns>The parsed integer.</returns>
      private static int ParseInt(string[] parts, CharType[] types, int pos)
      {
         int val = int.Parse(parts[pos]);
         // A dash right after a number acts as a separator, so "3-5" gives 3..5. It is a sign only
         // when it ends a longer run of symbols, starts the text, or follows a non-digit run. A lone
         // leading "-" at the start of the text is therefore a sign.
         bool neg = pos > 0 && parts[pos - 1].EndsWith("-") &&
                    (parts[pos - 1].Length > 1 || pos == 1 || types[pos - 2] != CharType.Digit);
         return neg ? -val : val;
      }
      /// <summary> Get the range as a formatted string. </summary>
      /// <returns>A readable version of the range.</returns>
      public string Format()
      {
         return this.ToString();
      }

      /// <summary> Convert to string. </summary>
      /// <returns>A readable version of the range.</returns>
      public override string ToString()
      {
         if (this.IsEmpty)
         {
            return "Empty";
         }

         if (this.IsInfinite)
         {
            return "Infinite";
         }

         if (this.IsInvalid)
         {
            return "Invalid";
         }

         if (this.min == this.max)
         {
            return string.Format("Min/Max: {0}", this.min);
         }

         if (this.interval == 1)
         {
            return string.Format("Min: {0}, Max: {1}", this.min, this.max);
         }

         return string.Format("Min: {0}, Max: {1}, Interval: {2}", this.min, this.max, this.interval);
      }

      #endregion

      #region Methods: Equality and Hash

      /// <summary> Custom hash function. </summary>
      /// <returns>Hash value for this object.</returns>
      public override int GetHashCode()
      {
         // max is rotated by 15 bits and interval by 30 before XOR, so ranges that swap min and
         // max rarely collide. Equal ranges hash alike because count is left out, matching Equals.
         int h = this.min;
         h ^= (this.max << 15) | (this.max >> 17);
         h ^= (this.interval << 30) | (this.interval >> 2);
         return h;
      }

      /// <summary>Custom equality method.</summary>
      /// <param name="other">Other Range to compare with.</param>
      /// <returns><c>true</c> if equal, <c>false</c> otherwise.</returns>
      public bool Equals(Range other)
      {
         if (ReferenceEquals(other, null))
         {
            return false;
         }
         if (ReferenceEquals(this, other))
         {
            return true;
         }
         // Equality ignores count, like the hash.
         return other.min.Equals(this.min) && other.max.Equals(this.max) && other.interval.Equals(this.interval);
      }

      /// <summary>Custom equality method.</summary>
      /// <param name="obj">Other object to compare with.</param>
      /// <returns><c>true</c> if equal, <c>false</c> otherwise.</returns>
      public override bool Equals(object obj)
      {
         if (ReferenceEquals(obj, null))
         {
            return false;
         }

         if (ReferenceEquals(this, obj))
         {
            return true;
         }

         if (!(obj is Range))
         {
            return false;
         }

         Range other = (Range)obj;
         return other.min.Equals(this.min) && other.max.Equals(this.max) && other.interval.Equals(this.interval);
      }

      /// <summary>Custom equal operator method.</summary>
      /// <param name="left">Lhs Range.</param>
      /// <param name="right">Rhs Range.</param>
      /// <returns><c>true</c> if same, <c>false</c> otherwise.</returns>
      public static bool operator ==(Range left, Range right)
      {
         // This is value equality: two distinct instances with the same bounds compare equal,
         // which the union and resample shortcuts rely on.
         if (ReferenceEquals(left, null))
         {
            return ReferenceEquals(right, null);
         }

         return left.Equals(right);
      }

      /// <summary>Custom not equal operator method.</summary>
      /// <param name="left">Lhs Range.</param>
      /// <param name="right">Rhs Range.</param>
      /// <returns><c>true</c> if different, <c>false</c> otherwise.</returns>
      public static bool operator !=(Range left, Range right)
      {
         if (ReferenceEquals(left, null))
         {
            return !ReferenceEquals(right, null);
         }

         return !left.Equals(right);
      }

      /// <summary>Converts a dense range to a sparse range.</summary>
      /// <param name="r">The range to convert.</param>
      /// <returns>The corresponding sparse range.</returns>
      public static implicit operator Range(Range<int> r)
      {
         return new Range(r.Min, r.Max, r.Interval);
      }

      #endregion

      #region Methods: Misc

      /// <summary> Tests if a Range is either null or empty. </summary>
      /// <param name="range">Range to test.</param>
      /// <returns><c>true</c> if Range is null or empty, <c>false</c> otherwise.</returns>
      public static bool IsNullOrEmpty(Range range)
      {
         return range == null || range.IsEmpty;
      }

      #endregion

      #region Implementation of IComparable<Range>

      /// <summary>
      /// Ranges are ordered by Extent only, not by position or interval. Invalid, Empty and a null
      /// other rank as 0, and Infinite ranks as int.MaxValue.
      /// </summary>
      public int CompareTo(Range other)
      {
         int a = this.IsInvalid || this.IsEmpty ? 0 : this.IsInfinite ? Int32.MaxValue : this.Extent;
         int b = ReferenceEquals(other, null) || other.IsInvalid || other.IsEmpty ? 0 : other.IsInfinite ? Int32.MaxValue : other.Extent;
         return a.CompareTo(b);
      }

      /// <summary>Implementation of IComparable, compares this range's Extent against another integer.</summary>
      /// <param name="other"></param>
      /// <returns></returns>
      public int CompareTo(int other)
      {
         // The same size measure as CompareTo(Range), compared against a plain integer.
         int a = this.IsInvalid || this.IsEmpty ? 0 : this.IsInfinite ? int.MaxValue : this.Extent;
         return a.CompareTo(other); 
      }

      #endregion Implementation of IComparable<Range>

      #region Implementation of BinarySerializeSupporter

      /// <summary>Size in bytes of one serialized range: 32 bit min, 32 bit max and 32 bit interval</summary>
      public static unsafe int SerializedSize
      {
         // This needs unsafe code because sizeof of a user struct is only allowed there; it gives
         // the 12 bytes set by StructLayout.
         get { return sizeof(RangeSerializeStruct); }
      }

      /// <summary>Copy out of the bytes to restore the range's integer content.</summary>
      /// <param name="src"></param>
      /// <returns></returns>
      public static unsafe Range Deserialize(byte* src)
      {
         // src must point to at least SerializedSize readable bytes.
         RangeSerializeStruct rss = *(RangeSerializeStruct*)src;
         if (rss.min > rss.max)
         {
            return rss.interval < 0 ? Invalid : rss.interval == 0 ? Infinite : Empty;
         }
         return new Range(rss);
      }

      /// <summary>Copy the range's content back into the streamable bytes</summary>
      /// <param name="dest"></param>
      /// <param name="range"></param>
      public static unsafe void Serialize(byte* dest, Range range)
      {
         // dest must have SerializedSize writable bytes.
         RangeSerializeStruct* pss = (RangeSerializeStruct*)dest;
         pss->min = range.min;
         pss->max = range.max;
         pss->interval = range.interval;
      }

      /// <summary>Deserializer for when you would just use a BinaryReader on a new stream,
      /// returns a new array of ranges.
      /// </summary>
      /// <returns>Array of ranges</returns>
      /// <param name="reader">Initialized binary reader that the appropriate head bytes haven't been read from yet</param>
      public static unsafe Range[] Deserialize(System.IO.BinaryReader reader)
      {
         int arrlen = reader.ReadInt32(); //4 bytes
         if (arrlen == -1) //then it was serialized as a null array
         {
            return null;
         }
         // The upper bound keeps arrlen * SerializedSize from overflowing int, and any negative
         // count other than the null marker is rejected.
         if (arrlen < 0 || arrlen > int.MaxValue / Range.SerializedSize)
         {
            throw new System.IO.InvalidDataException("Invalid serialized range count: " + arrlen);
         }
         int byteCount = arrlen * Range.SerializedSize;
         byte[] fetchedBytes = reader.ReadBytes(byteCount);
         // ReadBytes returns fewer bytes at end of stream instead of throwing, so a short read is
         // turned into an exception here.
         if (fetchedBytes.Length != byteCount)
         {
            throw new System.IO.EndOfStreamException();
         }
         Range[] returnRanges = new Range[arrlen];
         fixed (byte* pSource = fetchedBytes)
         {
            byte* deserialBuffer = pSource;
            for (int i = 0; i < arrlen; i++)
            {
               returnRanges[i] = Deserialize(deserialBuffer);
               deserialBuffer += Range.SerializedSize;
            }
         }
         return returnRanges;
      }

      /// <summary> Writes an array of ranges, or -1 for a null array </summary>
      /// <param name="writer"></param>
      /// <param name="ranges"></param>
      public static unsafe void Serialize(System.IO.BinaryWriter writer, Range[] ranges)
      {
         if (ranges == null)
         {
            writer.Write((Int32)(-1));
            return;
         }
         // The layout is a 4-byte count, or -1 for a null array, followed by 12 packed bytes per
         // range; Deserialize(BinaryReader) reads the same layout.
         writer.Write((Int32)ranges.Length); //4 bytes
         byte[] arrBytes = new byte[ranges.Length * Range.SerializedSize];
         fixed (byte* pDestination = arrBytes)
         {
            byte* serialBuffer = pDestination;
            for (int i = 0; i < ranges.Length; i++)
            {
               Serialize(serialBuffer, ranges[i]);
               serialBuffer += Range.SerializedSize;
            }
         }
         writer.Write(arrBytes);
      }
      #endregion
      #region private structs

      /// <summary>
      /// The size is fixed at 12 bytes: min, max and interval in that order. Count is not stored;
      /// it is recomputed when the range is read back.
      /// </summary>
      [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 8 + 4)]
      private struct RangeSerializeStruct
      {
         public int min; //4 bytes
         public int max; //4 bytes
         public int interval; //4 bytes
      }
      #endregion
   }
}
