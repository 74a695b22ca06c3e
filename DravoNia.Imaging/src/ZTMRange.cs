/*
 * Extends the Z/T range with a third axis, M, and applies emptiness, infinity, validity, count,
 * equality and offset across all three axes. GetRange builds a range from a list of fields, with M
 * spanning one index per field, or from a FourDimensional. Instances have no setters and every
 * field is readonly.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

using DravoNia.Utility;

namespace DravoNia.Imaging
{
    [Serializable]
    [Immutable]
    public class ZTMRange : ZTRange
    {
        #region Read-only fields/properties

        /// <summary>
        /// Shared sentinels: every axis empty, or every axis infinite.
        /// </summary>
        public static readonly ZTMRange Empty = new ZTMRange(Utility.Range.Empty, Utility.Range.Empty, Utility.Range.Empty);
        public static readonly ZTMRange Infinite = new ZTMRange(Utility.Range.Infinite, Utility.Range.Infinite, Utility.Range.Infinite);

        protected readonly Range mr;

        #endregion

        public override bool IsEmpty
        {
            // A single empty axis makes the whole range empty; IsInfinite and IsInvalid below also
            // need only one axis.
            get { return zr.IsEmpty || tr.IsEmpty || mr.IsEmpty; }
        }

        public override bool IsInfinite
        {
            get { return zr.IsInfinite || tr.IsInfinite || mr.IsInfinite; }
        }

        public override bool IsAllInfinite
        {
            get { return zr.IsInfinite && tr.IsInfinite && mr.IsInfinite; }
        }

        public override bool IsInvalid
        {
            get { return zr.IsInvalid || tr.IsInvalid || mr.IsInvalid; }
        }

        public Range M
        {
            [DebuggerStepThrough]
            get { return mr; }
        }

        public override int Count
        {
            // Total points across the three axes: Z of 3, T of 4 and M of 2 give 24.
            get { return zr.Count * tr.Count * mr.Count; }
        }

        #region Constructors
        public ZTMRange()
        {
            this.mr = Range.FirstIndex;
        }

        public ZTMRange(int zMin, int tMin, int mMin, int zMax, int tMax, int mMax, int zStep, int tStep, int mStep)
            : base(zMin, tMin, zMax, tMax, zStep, tStep)
        {
            this.mr = new Range(mMin, mMax, mStep, true);
        }

        /// <summary>
        /// A null M range becomes FirstIndex, and an invalid range on any axis throws
        /// ArgumentException.
        /// </summary>
        public ZTMRange(Range zRange, Range tRange, Range mRange)
            : base(zRange, tRange)
        {
            this.mr = mRange ?? Range.FirstIndex;

            if (zr.IsInvalid || tr.IsInvalid || mr.IsInvalid)
                throw new ArgumentException("Invalid ranges.");
        }
        #endregion

        #region ImageRange extractions

        public static ZTMRange GetRange(List<Field> flist)
        {
            // A null or empty list gives FirstIndex on every axis, not Empty.
            if (ArrayUtil.IsNullOrEmpty(flist))
                return new ZTMRange(Utility.Range.FirstIndex, Utility.Range.FirstIndex, Utility.Range.FirstIndex);

            Field f = flist[0];

            // Only the first field is checked: zero depth or span there gives Empty even if later
            // fields have data.
            if (f.BaseDepth <= 0 || f.BaseSpan <= 0)
                return Empty;

            if (flist.Count > 1)
            {
                int maxZ = 0;
                int maxT = 0;
                // M has one index per field. Z and T take the largest extent over all fields:
                // depths 5 and 3 with spans 10 and 12 give Z 0..4, T 0..11 and M 0..1.
                int maxM = flist.Count - 1;

                for (int i = 0; i < flist.Count; i++)
                {
                    maxZ = Math.Max(maxZ, flist[i].BaseDepth - 1);
                    maxT = Math.Max(maxT, flist[i].BaseSpan - 1);
                }

                return new ZTMRange(0, 0, 0, maxZ, maxT, maxM, 1, 1, 1);
            }
            else
                return new ZTMRange(0, 0, 0, f.BaseDepth - 1, f.BaseSpan - 1, flist.Count - 1, 1, 1, 1);
        }

        public static ZTMRange GetRange(FourDimensional fourd)
        {
            if (fourd == null)
                return Empty;

            // A fixed axis becomes Infinite; otherwise it runs from the start through start plus
            // length minus one, so Z 2 with Depth 4 gives 2..5. M is always FirstIndex.
            return new ZTMRange(fourd.IsFixedZ ? Utility.Range.Infinite : new Range(fourd.Z, fourd.Z + fourd.Depth - 1),
                                fourd.IsFixedT ? Utility.Range.Infinite : new Range(fourd.T, fourd.T + fourd.Span - 1),
                                Utility.Range.FirstIndex);
        }

        public static ZTMRange GetPointRange(int z, int t, int m)
        {
            return new ZTMRange(Range.GetPointRange(z), Range.GetPointRange(t), Range.GetPointRange(m));
        }
        #endregion

        #region IEquatable<ImageRange> Members

        #region Object override
        public override string ToString()
        {
            return string.Format("Z [{0}] T [{1}] M [{2}]", zr, tr, mr);
        }

        public override int GetHashCode()
        {
            // XOR of the three axis hashes; equal ranges always hash equally, as Equals compares
            // the same three axes.
            return zr.GetHashCode() ^ tr.GetHashCode() ^ mr.GetHashCode();
        }

        public bool Equals(ZTMRange other)
        {
            if (ReferenceEquals(other, null))
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return other.zr.Equals(zr) && other.tr.Equals(tr) && other.mr.Equals(mr);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (obj is ZTMRange == false)
                return false;

            ZTMRange other = (ZTMRange)obj;
            return other.zr.Equals(zr) && other.tr.Equals(tr) && other.mr.Equals(mr);
        }

        public static bool operator ==(ZTMRange left, ZTMRange right)
        {
            // Two null operands are equal; a null left operand never equals a non-null right one.
            if (ReferenceEquals(left, null))
                return ReferenceEquals(right, null);

            return left.Equals(right);
        }

        public static bool operator !=(ZTMRange left, ZTMRange right)
        {
            if (ReferenceEquals(left, null))
                return !ReferenceEquals(right, null);

            return !left.Equals(right);
        }
        #endregion

        #endregion

        #region Static methods
        public static bool IsNullOrEmpty(ZTMRange range)
        {
            return range == null || range.IsEmpty;
        }

        public static ZTMRange Offset(ZTMRange range, int z, int t, int m)
        {
            // Invalid ranges are rejected before any arithmetic.
            if (range.IsInvalid)
                throw new InvalidOperationException();

            // Infinite or empty axes are left unshifted so their Min and Max keep their meaning. A
            // finite Z of 2..5 offset by 3 becomes 5..8, and each axis keeps its interval.
            if (range.zr.IsInfinite || range.zr.IsEmpty)
                z = 0;
            if (range.tr.IsInfinite || range.tr.IsEmpty)
                t = 0;
            if (range.mr.IsInfinite || range.mr.IsEmpty)
                m = 0;

            return new ZTMRange(range.zr.Min + z, range.tr.Min + t, range.mr.Min + m,
                                range.zr.Max + z, range.tr.Max + t, range.mr.Max + m,
                                range.zr.Interval, range.tr.Interval, range.mr.Interval);
        }
        #endregion
    }
}
