 /*
  * Holds an immutable min/max/interval triple for numeric value types and derives an extent and a
  * step count from it in the constructor. GetExtent treats integral types as inclusive, adding one
  * so a range like 3..5 has extent 3, while floating and decimal types use the plain difference.
  * The With methods and the static factories all go through the three-argument constructor, so
  * extent and count are always recomputed for new instances. Equality and hashing use only min,
  * max and interval. Conversions link it to the non-generic Range type in both directions.
  */
 using System;
using System.Diagnostics;
using System.Linq;
using DravoNia.Utility;

namespace DravoNia.Utility
{
    /// <summary>
    /// Immutable range implementation. Supports integral and floating point types. Consider that floating point types might be subject to round-off and other errors.
    /// </summary>
    [System.Serializable, Immutable]
    public class Range<T> : IEquatable<Range<T>> where T : struct, IComparable<T>, IConvertible
    {
        public T Min
        {
            [DebuggerStepThrough]
            get { return min; }
        }
        readonly T min;

        public T Max
        {
            [DebuggerStepThrough]
            get { return max; }
        }
        readonly T max;

        public T Interval
        {
            [DebuggerStepThrough]
            get { return interval; }
        }
        readonly T interval;

        public T Extent
        {
            [DebuggerStepThrough]
            get { return extent; }
        }

        /// <summary>
        /// Derived from min and max in the constructor, so it is not part of the serialized state.
        /// </summary>
        [NonSerialized]
        T extent;

        public int Count
        {
            [DebuggerStepThrough]
            get { return count; }
        }

        /// <summary>
        /// Number of interval-sized steps covering the extent, rounded up; derived like extent and
        /// not serialized.
        /// </summary>
        [NonSerialized]
        int count;

        public bool IsPoint
        { [DebuggerStepThrough]get { return min.CompareTo(max) == 0; } }

        /// <summary>
        /// Max equal to min still counts as valid, so a point range is valid.
        /// </summary>
        public bool IsValid
        { [DebuggerStepThrough]get { return max.CompareTo(min) >= 0; } }

        public bool IsInvalid
        { [DebuggerStepThrough]get { return !IsValid; } }

        /// <summary>
        /// Zero and one are produced with Convert.ChangeType because a generic T has no numeric
        /// literals; for int this gives 0..0 with interval 1, extent 1 and count 1.
        /// </summary>
        [DebuggerStepThrough]
        public Range() : this((T)Convert.ChangeType(0, typeof(T)), (T)Convert.ChangeType(0, typeof(T)), (T)Convert.ChangeType(1, typeof(T))) { }
        [DebuggerStepThrough]
        public Range(T max) : this((T)Convert.ChangeType(0, typeof(T)), max, (T)Convert.ChangeType(1, typeof(T))) { }
        [DebuggerStepThrough]
        public Range(T min, T max) : this(min, max, (T)Convert.ChangeType(1, typeof(T))) { }
        [DebuggerStepThrough]
        public Range(T min, T max, T interval)
        {
            this.min = min;
            this.max = max;
            this.interval = interval;
            this.extent = GetExtent();
            // Division is done in double and then ceiled, e.g. Range<double>(0, 1, 0.3) has extent
            // 1.0, 1/0.3 ≈ 3.33, so Count is 4; Range<int>(0, 9) has extent 10 and interval 1, so
            // Count is 10.
            this.count = (int)Math.Ceiling(Convert.ToDouble(this.extent) / Convert.ToDouble(this.interval));
        }

        /// <summary>
        /// Gets extent of range. (that is, difference between max and min).
        /// Note: WE ADD ONE to this number for integral types, so the minimal extent is one, not zero.
        /// </summary>
        T GetExtent()
        {
            // Each branch boxes min and max to object so they can be unboxed to the concrete type,
            // subtracted, and boxed back to T; the first matching type wins.
            if ((object)min is Int32)        return (T)(object)((Int32)((object)max) - (Int32)((object)min) + 1);
            if ((object)min is Int64)        return (T)(object)((Int64)((object)max) - (Int64)((object)min) + 1);
            if ((object)min is UInt32)       return (T)(object)((UInt32)((object)max) - (UInt32)((object)min) + 1);
            if ((object)min is UInt64)       return (T)(object)((UInt64)((object)max) - (UInt64)((object)min) + 1);
            if ((object)min is Double)       return (T)(object)((Double)((object)max) - (Double)((object)min));
            if ((object)min is Single)       return (T)(object)((Single)((object)max) - (Single)((object)min));
            if ((object)min is Decimal)      return (T)(object)((Decimal)((object)max) - (Decimal)((object)min));
            // The 16- and 8-bit types are promoted to int by the subtraction, so the result is
            // cast back to the narrow type before boxing.
            if ((object)min is Int16)        return (T)(object)(Int16)((Int16)((object)max) - (Int16)((object)min) + 1);
            if ((object)min is UInt16)       return (T)(object)(UInt16)((UInt16)((object)max) - (UInt16)((object)min) + 1);
            if ((object)min is Byte)         return (T)(object)(Byte)((Byte)((object)max) - (Byte)((object)min) + 1);
            if ((object)min is SByte)        return (T)(object)(SByte)((SByte)((object)max) - (SByte)((object)min) + 1);

            // Any T not listed above, such as Char, reaches here and makes the constructor throw.
            throw new InvalidOperationException();
        }

        [DebuggerStepThrough]
        public Range<T> WithMin(T min2)
        {
            // Each With method builds a new instance and leaves this one unchanged, with extent
            // and count recomputed.
            return new Range<T>(min2, this.max, this.interval);
        }

        [DebuggerStepThrough]
        public Range<T> WithMax(T max2)
        {
            return new Range<T>(this.min, max2, this.interval);
        }

        [DebuggerStepThrough]
        public Range<T> WithInterval(T interval)
        {
            return new Range<T>(this.min, this.max, interval);
        }

        [DebuggerStepThrough]
        public bool Contains(T value)
        {
            // Both ends are inclusive: for 0..10, both 0 and 10 are contained.
            return (value.CompareTo(min) >= 0) && !(value.CompareTo(max) > 0);
        }

        [DebuggerStepThrough]
        public Range<T> GetSubrange(Range<T> sub)
        {
            // Both of this range's ends are passed with sub's bounds to MathUtil.Clamp, and this
            // range's interval is kept.
            return new Range<T>(MathUtil.Clamp(this.min, sub.Min, sub.Max), MathUtil.Clamp(this.max, sub.Min, sub.Max), this.interval);
        }

        [DebuggerStepThrough]
        public bool IsAlmostPoint(double absDiff, int relDecimals)
        {
            var mind = Convert.ToDouble(min);
            var maxd = Convert.ToDouble(max);
            // Either the absolute test against absDiff or the relative test at relDecimals is
            // enough to count the ends as close.
            return MathUtil.AlmostEquals(mind, maxd, absDiff) || MathUtil.AlmostEqualsRelative(mind, maxd, relDecimals);
        }

        [DebuggerStepThrough]
        public static Range<T> GetPointRange(T point)
        {
            return new Range<T>(point, point);
        }

        [DebuggerStepThrough]
        public static Range<T> GetUnitRange()
        {
            // Uses the single-argument constructor, so the unit range is 0..1; for int that gives
            // extent 2.
            return new Range<T>((T)Convert.ChangeType(1, typeof(T)));
        }

        [DebuggerStepThrough]
        public static Range<T> GetInvalid()
        {
            // Min 1 above max 0 makes IsValid false; the interval is zero.
            return new Range<T>((T)Convert.ChangeType(1, typeof(T)), (T)Convert.ChangeType(0, typeof(T)), (T)Convert.ChangeType(0, typeof(T)));
        }

        public override string ToString()
        {
            return string.Format("Min: {0}, Max: {1}, Interval: {2}", min, max, interval);
        }

        public string ToCompactString()
        {
            return string.Format("{0}:{1}", min, max);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiply-add wrap on overflow instead of throwing; extent and
            // count are left out because they follow from the three hashed fields.
            unchecked
            {
                int hash = 17;
                int factor = 23;
                hash = hash * factor + min.GetHashCode();
                hash = hash * factor + max.GetHashCode();
                hash = hash * factor + interval.GetHashCode();
                return hash;
            }
        }

        public bool Equals(Range<T> other)
        {
            if (ReferenceEquals(other, null)) return false; //obj is Null
            if (ReferenceEquals(this, other)) return true;  //obj is _this
            return (other.min.Equals(this.min) &&
                    other.max.Equals(this.max) &&
                    other.interval.Equals(this.interval));
        }
        public override bool Equals(Object obj)
        {
            if (ReferenceEquals(obj, null)) return false;       // if obj == Null
            if (ReferenceEquals(this, obj)) return true;        // if obj == _this
            // Only an instance of the same closed type Range<T> can be equal; a Range<int> never
            // equals a Range<long>.
            if (!(obj is Range<T>)) return false;               // if obj.Type != CustomType

            var other = (Range<T>)obj;
            return (other.min.Equals(this.min) &&
                    other.max.Equals(this.max) &&
                    other.interval.Equals(this.interval));
        }
        public static bool operator ==(Range<T> left, Range<T> right)
        {
            // A null left operand is equal only to a null right operand, which avoids calling
            // Equals on null.
            if (ReferenceEquals(left, null)) return ReferenceEquals(right, null);
            return left.Equals(right);
        }
        public static bool operator !=(Range<T> left, Range<T> right)
        {
            if (ReferenceEquals(left, null)) return !ReferenceEquals(right, null);
            return !left.Equals(right);
        }

        public static implicit operator Range<T>(Range r)
        {
            // Each of Min, Max and Interval from the non-generic Range is converted to T with
            // Convert.ChangeType.
            return new Range<T>((T)Convert.ChangeType(r.Min, typeof(T)), (T)Convert.ChangeType(r.Max, typeof(T)), (T)Convert.ChangeType(r.Interval, typeof(T)));
        }

        public Range Round()
        {
            // Each value goes through decimal before Math.Round, whose default rounds midpoints to
            // even (2.5 becomes 2), then is cast to int.
            return new Range((int)Math.Round((decimal)Convert.ChangeType(this.Min, typeof(decimal))), (int)Math.Round((decimal)Convert.ChangeType(this.Max, typeof(decimal))), (int)Math.Round((decimal)Convert.ChangeType(this.Interval, typeof(decimal))), true);
        }

    }
}
