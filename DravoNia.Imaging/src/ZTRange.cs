using System;
using System.Diagnostics;
using DravoNia.Utility;
#if FENDEVO
using FENDEVO;
#endif

namespace DravoNia.Imaging
{
    /// <summary>
    /// Represents an image Z or T range.
    /// </summary>
    [Serializable, Immutable]
    public class ZTRange : IEquatable<ZTRange>
    {      
        #region Protected Fields

        protected readonly Range zr, tr;

        #endregion

        #region Public Static Fields

        /// <summary>
        /// The <see langword="null"/> or empty range.
        /// </summary>
        public static readonly ZTRange Empty = new ZTRange(Range.Empty, Range.Empty);
        /// <summary>
        /// The index range [0].
        /// </summary>
        public static readonly ZTRange FirstIndex = new ZTRange();
        /// <summary>
        /// The 16-bit image plane range [(0,0):(65535,65535)].
        /// </summary>
        public static readonly ZTRange All65K = new ZTRange(0, 0, 65535, 65535, 1, 1);
        /// <summary>
        /// The fully infinite range.
        /// </summary>
        public static readonly ZTRange Infinite = new ZTRange(Range.Infinite, Range.Infinite);

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets whether this range is null, empty, or infinite, or contains invalid ranges.
        /// </summary>
        public virtual bool IsEmpty
        {
            get { return zr.IsEmpty || tr.IsEmpty; }
        }

        /// <summary>
        /// Gets whether this range is infinite (not empty).
        /// </summary>
        public virtual bool IsInfinite
        {
            get { return zr.IsInfinite || tr.IsInfinite; }
        }

        /// <summary>
        /// Gets whether every range is infinite (not empty).
        /// </summary>
        public virtual bool IsAllInfinite
        {
            get { return zr.IsInfinite && tr.IsInfinite; }
        }

        /// <summary>
        /// Gets whether this range is invalid.
        /// </summary>
        /// <seealso cref="Range.IsInvalid"/>
        public virtual bool IsInvalid
        {
            get { return zr.IsInvalid || tr.IsInvalid; }
        }

        /// <summary>
        /// Gets the Z range.
        /// </summary>
        public Range Z
        {
            [DebuggerStepThrough]
            get { return zr; }
        }

        /// <summary>
        /// Gets the T (time) range.
        /// </summary>
        public Range T
        {
            [DebuggerStepThrough]
            get { return tr; }
        }

        /// <summary>
        /// Gets the number of values in this range.
        /// </summary>
        public virtual int Count
        {
            get { return zr.Count * tr.Count; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="ZTRange"/>.
        /// </summary>
        /// <remarks>
        /// The new instance is <see cref="FirstIndex"/> [0].
        /// </remarks>
        protected ZTRange()
        {
            zr = Range.FirstIndex;
            tr = Range.FirstIndex;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ZTRange"/>.
        /// </summary>
        /// <param name="tmax">The maximum T index.</param>
        /// <exception cref="ArgumentException"><paramref name="tmax"/> is &lt; 0.</exception>
        public ZTRange(int tmax)
        {
            zr = Range.FirstIndex;
            tr = new Range(tmax);
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ZTRange"/>.
        /// </summary>
        /// <param name="tmin">The minimum T index.</param>
        /// <param name="tmax">The maximum T index.</param>
        /// <exception cref="ArgumentException"><paramref name="tmin"/> is &lt; 0.</exception>
        /// <exception cref="ArgumentException"><paramref name="tmin"/> is &gt; <paramref name="tmax"/>.</exception>
        public ZTRange(int tmin, int tmax)
        {
            zr = Range.FirstIndex;
            tr = new Range(tmin, tmax);
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ZTRange"/>.
        /// </summary>
        /// <param name="tmin">The minimum T index.</param>
        /// <param name="tmax">The maximum T index.</param>
        /// <param name="tstep">The T index step count.</param>
        /// <exception cref="ArgumentException"><paramref name="tmin"/> is out of range.</exception>
        /// <exception cref="ArgumentException"><paramref name="tmin"/> is &gt; <paramref name="tmax"/>.</exception>
        /// <exception cref="ArgumentException"><paramref name="tmin"/> is &gt; 1 and the <paramref name="tstep"/> results in too few or too many indexes (&gt; 2ⁿ-1).</exception>
        public ZTRange(int tmin, int tmax, int tstep)
        {
            zr = Range.FirstIndex;
            tr = new Range(tmin, tmax, tstep, true);
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ZTRange"/>.
        /// </summary>
        /// <param name="zMin">The minimum Z index.</param>
        /// <param name="tMin">The minimum T index.</param>
        /// <param name="zMax">The maximum Z index.</param>
        /// <param name="tMax">The maximum T index.</param>
        /// <param name="zStep">The Z index step count.</param>
        /// <param name="tStep">The T index step count.</param>
        /// <exception cref="ArgumentException"><paramref name="zMin"/> is out of range.</exception>
        /// <exception cref="ArgumentException"><paramref name="tMin"/> is out of range.</exception>
        /// <exception cref="ArgumentException"><paramref name="zMin"/> is &gt; <paramref name="zMax"/>.</exception>
        /// <exception cref="ArgumentException"><paramref name="tMin"/> is &gt; <paramref name="tMax"/>.</exception>
        public ZTRange(int zMin, int tMin, int zMax, int tMax, int zStep, int tStep)
        {
            zr = new Range(zMin, zMax, zStep, true);
            tr = new Range(tMin, tMax, tStep, true);
        }

        public ZTRange(int zMin, int tMin, int zMax, int tMax) : this(zMin, tMin, zMax, tMax, 1, 1) { }

        /// <summary>
        /// Initializes a new instance of <see cref="ZTRange"/>.
        /// </summary>
        /// <param name="zRange">The Z range.</param>
        /// <param name="tRange">The T range.</param>
        /// <exception cref="ArgumentException"><paramref name="zRange"/> or <paramref name="tRange"/> is invalid.</exception>
        public ZTRange(Range zRange, Range tRange)
        {
            zr = zRange ?? Range.FirstIndex;
            tr = tRange ?? Range.FirstIndex;
            if (zr.IsInvalid || tr.IsInvalid)
            {
                throw new ArgumentException("Invalid ranges.");
            }
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ZTRange"/>.
        /// </summary>
        /// <param name="tRange">The T range.</param>
        /// <exception cref="ArgumentException"><paramref name="tRange"/> is invalid.</exception>
        public ZTRange(Range tRange)
        {
            zr = Range.FirstIndex;
            tr = tRange ?? Range.FirstIndex;
            if (tr.IsInvalid)
            {
                throw new ArgumentException("Invalid ranges.");
            }
        }

        #endregion

        #region Protected Methods

        private ZTRange GetInstance(ZTRange other, Range zz, Range tt)
        {
            if (zz == zr && tt == tr)
            {
                return this;
            }
            else if (zz == other.zr && tt == other.tr)
            {
                return other;
            }

            return new ZTRange(zz, tt);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets whether the specified index is contained by this range.
        /// </summary>
        public bool Overlaps(int z, int t)
        {
            return zr.Overlaps(z) && tr.Overlaps(t);
        }
        
        /// <summary>
        /// Gets whether the specified index forms a valid sub-range of this range.
        /// </summary>
        public bool Intersects(int z, int t)
        {
            return zr.Intersects(z) && tr.Intersects(t);
        }
        
        /// <summary>
        /// Gets the range offset of the specified index.
        /// </summary>
        /// <remarks>
        /// This method returns the ordinal offset in this range of the specified indexes.
        /// </remarks>
        public int GetOffset(int z, int t)
        {
            z = zr.GetOffset(z, true);
            if (z == -1)
            {
                return -1;
            }

            t = tr.GetOffset(t, true);
            if (t == -1)
            {
                return -1;
            }

            return t * zr.Count + z;
        }

        /// <summary>
        /// Gets whether the specified range is contained by this range.
        /// </summary>
        public bool Overlaps(ZTRange other)
        {
            return other != null && zr.Overlaps(other.zr) && tr.Overlaps(other.tr);
        }

        /// <summary>
        /// Gets the shared range between this range and the specified range.
        /// </summary>
        public ZTRange GetIntersection(ZTRange other)
        {
            if (other == null)
            {
                return Empty;
            }

            Range zz = zr.GetIntersection(other.zr);
            if (zz.IsEmpty)
            {
                return Empty;
            }

            Range tt = tr.GetIntersection(other.tr);
            if (tt.IsEmpty)
            {
                return Empty;
            }

            return GetInstance(other, zz, tt);
        }

        /// <summary>
        /// Gets whether the specified range forms a valid sub-range of this range.
        /// </summary>
        public bool Intersects(ZTRange other)
        {
            return other != null && zr.Intersects(other.zr) && tr.Intersects(other.tr);
        }
        
        /// <summary>
        /// Gets the combined range of this range and the specified range.
        /// </summary>
        public ZTRange GetUnion(ZTRange other)
        {
            if (other == null)
            {
                return Empty;
            }

            Range zz = zr.GetUnion(other.zr);
            if (zz.IsEmpty)
            {
                return Empty;
            }

            Range tt = tr.GetUnion(other.tr);
            if (tt.IsEmpty)
            {
                return Empty;
            }

            return GetInstance(other, zz, tt);
        }
        
        /// <summary>
        /// Converts a C2-volumetric image data array of type <typeparamref name="T"/>-to-type <typeparamref name="
        /// T"/> using the specified source and destination <see cref="ZTRange"/>. The source and destination <i>n
        /// </i>-dimensional array lengths MUST match their respective ranges. It is assumed that any destination 
        /// indexes outside the source index range have a default value of default(<typeparamref name="T"/>).
        /// </summary>
        /// <remarks>
        /// <i>Implementation: </i> This method is identical to <see cref="Merge"/> except that the destination
        /// container is completely overwritten with new data, and default(<typeparamref name="T"/>) is used to 
        /// fill unmapped locations, therefore constituting a resampling (upsampling or downsampling) by means of
        /// copy or "nearest neighbor" interpolation, <i>not linear interpolation.</i>
        /// </remarks>
        public static T[] Resample<T>(T[] srcData, ZTRange src, ZTRange dst)
        {
            return Merge(srcData, src, null, dst, default(T));
        }

        /// <summary>
        /// Converts a C2-volumetric image data array of type <typeparamref name="T"/> using the specified source
        /// and destination <see cref="ZTRange"/>. The source and destination <i>n</i>-dimensional array lengths
        /// MUST match their respective ranges. It is assumed that any destination indexes outside the source index
        /// range have the value '<paramref name="missingValue"/>'.
        /// </summary>
        /// <remarks>
        /// <i>Implementation: </i> This method is identical to <see cref="Merge"/> except that the destination
        /// container is automatically allocated and completely overwritten with new data rather than modified, 
        /// therefore constituting a resampling (upsampling or downsampling) by means of copy or "nearest 
        /// neighbor" interpolation, <i>not linear interpolation.</i>
        /// </remarks>
        public static T[] Resample<T>(T[] srcData, ZTRange src, ZTRange dst, T missingValue)
        {
            return Merge(srcData, src, null, dst, missingValue);
        }

        /// <summary>
        /// Converts a C2-volumetric image data array of type <typeparamref name="T"/> using the specified source
        /// and destination <see cref="ZTRange"/>. The source and destination <i>n</i>-dimensional array lengths
        /// MUST match their respective ranges.
        /// </summary>
        /// <remarks>
        /// No dimensional downsampling (3D merge) is performed. For destination indexes outside the source index
        /// range, whose contents already have the value default(<typeparamref name="T"/>), the destination array
        /// contents are undefined.
        /// </remarks>
        public static T[] Merge<T>(T[] srcData, ZTRange src, T[] dstData, ZTRange dst)
        {
            return Merge(srcData, src, dstData, dst, default(T));
        }

        /// <summary>
        /// Converts a C2-volumetric image data array of type <typeparamref name="T"/> using the specified source
        /// and destination <see cref="ZTRange"/>. The source and destination <i>n</i>-dimensional array lengths
        /// MUST match their respective ranges. For destination indexes outside the source index range, or for 
        /// which the corresponding source indexes are also out of range, the destination array contents are 
        /// replaced with the value '<paramref name="missingValue"/>'.
        /// </summary>
        /// <remarks>
        /// No dimensional downsampling (3D merge) is performed.
        /// </remarks>
        public static T[] Merge<T>(T[] srcData, ZTRange src, T[] dstData, ZTRange dst, T missingValue)
        {
            if (srcData == null)
            {
                throw new ArgumentNullException("srcData");
            } 

            if (src == null)
            {
                src = new ZTRange(srcData.Length - 1);
            }
            else if (srcData.Length != src.Count)
            {
                throw new ArgumentException(string.Format(
                    "Source array length ({0}) does not match range count ({1}).", srcData.Length, src.Count));
            }

            if (dst == null)
            {
                if (dstData == null)
                {
                    throw new ArgumentNullException("dst");
                }
                dst = new ZTRange(dstData.Length - 1);
            }
            else if (dstData != null && dstData.Length != dst.Count)
            {
                throw new ArgumentException(string.Format(
                    "Destination array length ({0}) does not match range count ({1}).", dstData.Length, dst.Count));
            }

            if (src == dst && dstData == null)
            {
                return (T[])srcData.Clone();
            }

            T[] retData = null;
            Range itr, izr; 
            int si, ti, did, tid, rid, rsl, ided, tb, zb, rb;

            if (src.Z.IsInfinite)
            {
                if (src.T.IsInfinite)
                {
                    return InitArray(dst.Count, srcData[0]);
                }

                if (dst.T.IsInfinite)
                {
                    throw new InvalidOperationException("Cannot resample from finite to infinite ranges.");
                }

                if (dst.Z.IsInfinite)
                {
                    retData = dstData ?? InitArray(dst.Count, missingValue);

                    itr = Range.GetIntersection(src.T, dst.T);
                    if (itr.IsEmpty)
                    {
                        return retData;
                    }

                    si = (itr.Min - src.T.Min) / src.T.Interval;
                    ti = itr.Interval / src.T.Interval;

                    did = (itr.Min - dst.T.Min) / dst.T.Interval;
                    tid = itr.Interval / dst.T.Interval;
                    rb = did + itr.Count * tid;

                    while (did < rb)
                    {
                        retData[did] = srcData[si];
                        si += ti;
                        did += tid;
                    }
                }
                else
                {
                    retData = dstData ?? InitArray(dst.Count, missingValue);

                    itr = Range.GetIntersection(src.T, dst.T);
                    if (itr.IsEmpty)
                    {
                        return retData;
                    }

                    si = (itr.Min - src.T.Min) / src.T.Interval;
                    ti = itr.Interval / src.T.Interval;

                    did = ((itr.Min - dst.T.Min) / dst.T.Interval) * dst.Z.Count;
                    tid = (itr.Interval / dst.T.Interval) * dst.Z.Count;
                    rb = did + itr.Count * tid;
                    tb = did + dst.Z.Count;

                    while (did < rb)
                    {
                        rid = did;
                        while (rid < tb)
                        {
                            retData[rid++] = srcData[si];
                        }

                        si += ti;
                        did += tid;
                        tb += tid;
                    }
                }
            }
            else if (src.T.IsInfinite)
            {
                if (dst.Z.IsInfinite)
                {
                    throw new InvalidOperationException("Cannot resample from finite to infinite ranges.");
                }

                if (dst.T.IsInfinite)
                {
                    retData = dstData ?? InitArray(dst.Count, missingValue);

                    izr = Range.GetIntersection(src.Z, dst.Z);
                    if (izr.IsEmpty)
                    {
                        return retData;
                    }

                    ided = (izr.Min - src.Z.Min) / src.Z.Interval;
                    rsl = izr.Interval / src.Z.Interval;

                    rid = (izr.Min - dst.Z.Min) / dst.Z.Interval;
                    rb = izr.Interval / dst.Z.Interval;
                    tb = rid + izr.Count * rb;

                    while (rid < tb)
                    {
                        retData[rid] = srcData[ided];
                        ided += rsl;
                        rid += rb;
                    }
                }
                else
                {
                    retData = dstData ?? InitArray(dst.Count, missingValue);

                    izr = Range.GetIntersection(src.Z, dst.Z);
                    if (izr.IsEmpty)
                    {
                        return retData;
                    }

                    ided = (izr.Min - src.Z.Min) / src.Z.Interval;
                    rsl = izr.Interval / src.Z.Interval;

                    rid = (izr.Min - dst.Z.Min) / dst.Z.Interval;
                    rb = izr.Interval / dst.Z.Interval;
                    tb = rid + izr.Count * rb;
                    
                    did = dst.Z.Count;
                    ti = rid + dst.T.Count * did;
                    while (rid < tb)
                    {
                        tid = rid;
                        while (tid < ti)
                        {
                            retData[tid] = srcData[ided];
                            tid += did;
                        }

                        ided += rsl;
                        rid += rb;
                        ti += rb;
                    }
                }
            } 
            else 
            {
                if (dst.Z.IsInfinite || dst.T.IsInfinite)
                {
                    throw new InvalidOperationException("Cannot resample from finite to infinite ranges.");
                }

                retData = dstData ?? InitArray(dst.Count, missingValue);

                izr = Range.GetIntersection(src.Z, dst.Z);
                if (izr.IsEmpty)
                {
                    return retData;
                }

                itr = Range.GetIntersection(src.T, dst.T);
                if (itr.IsEmpty)
                {
                    return retData;
                }

                ided = (izr.Min - src.Z.Min) / src.Z.Interval;
                rsl = izr.Interval / src.Z.Interval;

                rid = (izr.Min - dst.Z.Min) / dst.Z.Interval;
                rb = izr.Interval / dst.Z.Interval;
                tb = rid + izr.Count * rb;
                
                si = ((itr.Min - src.T.Min) / src.T.Interval) * src.Z.Count;
                ti = (itr.Interval / src.T.Interval) * src.Z.Count;

                did = ((itr.Min - dst.T.Min) / dst.T.Interval) * dst.Z.Count;
                tid = (itr.Interval / dst.T.Interval) * dst.Z.Count;
                zb = did + itr.Count * tid;
                
                tb += did;
                while (did < zb)
                {
                    int six = si + ided, did_rid = did + rid;
                    while (did_rid < tb)
                    {
                        retData[did_rid] = srcData[six];
                        six += rsl;
                        did_rid += rb;
                    }

                    si += ti;
                    did += tid;
                    tb += tid;
                }
            }

            return retData;
        }

        protected static T[] InitArray<T>(int len, T init)
        {
            T[] t = new T[len];

            // Fill only if needed (init differs from default(T)).
            bool initIsNull = ReferenceEquals(init, null);
            if (initIsNull != ReferenceEquals(default(T), null) || (!initIsNull && !init.Equals(default(T))))
            {
                for (int ii = 0; ii < t.Length; ii++)
                {
                    t[ii] = init;
                }
            }

            return t;
        }

        /// <summary>
        /// Gets the intersection range of this instance and the specified field of view.
        /// </summary>
        [DebuggerStepThrough]
        public ZTRange GetIntersection(Field fov)
        {
            return GetIntersection(GetRange(fov));
        }

        /// <summary>
        /// Gets the intersection range of this instance and the specified 4-dimensional set.
        /// </summary>
        [DebuggerStepThrough]
        public ZTRange GetIntersection(FourDimensional fourd)
        {
            return GetIntersection(GetRange(fourd));
        }

        /// <summary>
        /// Gets the union range of this instance and the specified field of view.
        /// </summary>
        [DebuggerStepThrough]
        public ZTRange GetUnion(Field fov)
        {
            return GetUnion(GetRange(fov));
        }

        /// <summary>
        /// Gets the union range of this instance and the specified 4-dimensional set.
        /// </summary>
        [DebuggerStepThrough]
        public ZTRange GetUnion(FourDimensional fourd)
        {
            return GetUnion(GetRange(fourd));
        }

        /// <summary>
        /// Gets the Z/T ranges of the specified view.
        /// </summary>
        /// <remarks>
        /// Fields of view start from a zero index, <see cref="Range.GetPointRange(int)"/> is used for single item
        /// ranges in favor of <see cref="Range.FirstIndex"/> or <see cref="Range.Empty"/>.
        /// </remarks>
        [DebuggerStepThrough]
        public static ZTRange GetRange(Field fov)
        {
            if (fov == null)
            {
                return Empty;
            }

            return GetRange(0, fov.BaseDepth, 0, fov.BaseSpan);
        }

        /// <summary>
        /// Gets the Z/T ranges of the specified 4-dimensional set.
        /// </summary>
        /// <remarks>
        /// <see cref="Range.GetPointRange(int)"/> is used for single item ranges in favor of 
        /// <see cref="Range.FirstIndex"/> or <see cref="Range.Empty"/>.
        /// </remarks>
        [DebuggerStepThrough]
        public static ZTRange GetRange(FourDimensional fourd)
        {
            if (fourd == null)
            {
                return Empty;
            }

            return GetRange(fourd.Z, fourd.Depth, fourd.T, fourd.Span);
        }

        /// <summary>
        /// Gets the Z/T ranges of the specified values.
        /// </summary>
        /// <remarks>
        /// <see cref="Range.GetPointRange(int)"/> is used for single item ranges in favor of 
        /// <see cref="Range.FirstIndex"/> or <see cref="Range.Empty"/>.
        /// </remarks>
        [DebuggerStepThrough]
        public static ZTRange GetRange(int z, int depth, int t, int span)
        {
            if (depth <= 0 || span <= 0)
            {
                return Empty;
            }

            Range zr = depth == 1 ? Range.GetPointRange(z) : new Range(z, z + depth - 1);
            Range tr = span == 1 ? Range.GetPointRange(t) : new Range(t, t + span - 1);
            return new ZTRange(zr, tr);
        }

        /// <summary>
        /// Gets the Z=<paramref name="z"/>, T=<paramref name="t"/> range instance.
        /// </summary>
        [DebuggerStepThrough]
        public static ZTRange GetPointRange(int z, int t)
        {
            return new ZTRange(Range.GetPointRange(z), Range.GetPointRange(t));
        }

        /// <summary>
        /// Parses the specified text as a Z/T range.
        /// </summary>
        public static ZTRange Parse(string text)
        {
            text.ThrowIfNull("text");

            if (text.StartsWith("ZT: "))
            {
                int tm = text.IndexOf(",");
                if (tm == -1)
                {
                    throw new FormatException();
                }

                return GetPointRange(
                    int.Parse(text.Slice("ZT: ".Length, tm)),
                    int.Parse(text.Slice(tm + 1)));
            }

            int m = text.IndexOf("] T [");
            if (m == -1)
            {
                throw new FormatException();
            }

            return new ZTRange(
                Range.Parse(text.Slice("Z [".Length, m), null),
                Range.Parse(text.Slice(m + "] T [".Length, -1), null));
        }

        /// <summary>
        /// Generates a string used for debugging output.
        /// </summary>
        /// <returns><see cref="ToString"/></returns> 
        public string Format()
        {
            return ToString();
        }

        /// <summary>
        /// Returns a string that represents this instance.
        /// </summary>
        public override string ToString()
        {
            if (zr.IsIndex && tr.IsIndex)
            {
                return string.Format("ZT: {0},{1}", zr.Min, tr.Min);
            }

            return string.Format("Z [{0}] T [{1}]", zr, tr);
        }

        public override int GetHashCode()
        {
            return zr.GetHashCode() ^ tr.GetHashCode();
        }

        public bool Equals(ZTRange other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return other.zr.Equals(zr) && other.tr.Equals(tr);
        }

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

            if (!(obj is ZTRange))
            {
                return false;
            }

            ZTRange other = (ZTRange)obj;
            return other.zr.Equals(zr) && other.tr.Equals(tr);
        }

        public static bool operator ==(ZTRange left, ZTRange right)
        {
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }
            else
            {
                return left.Equals(right);
            }
        }

        public static bool operator !=(ZTRange left, ZTRange right)
        {
            if (ReferenceEquals(left, null))
            {
                return !ReferenceEquals(right, null);
            }
            else
            {
                return !left.Equals(right);
            }
        }

        public static bool IsNullOrEmpty(ZTRange range)
        {
            return range == null || range.IsEmpty;
        }

        /// <summary>
        /// Offsets the specified range by a constant.
        /// </summary>
        /// <param name="range">The ZTRange to offset.</param>
        /// <param name="z">The z offset.</param>
        /// <param name="t">The t offset.</param>
        /// <returns>A new ZTRange with an appropriate step and offset, if possible.</returns>
        public static ZTRange Offset(ZTRange range, int z, int t)
        {
            if (range.IsInvalid)
            {
                throw new InvalidOperationException();
            }

            // infinite or empty ranges are not offset
            if (range.zr.IsInfinite || range.zr.IsEmpty)
            {
                z = 0;
            }

            if (range.tr.IsInfinite || range.tr.IsEmpty)
            {
                t = 0;
            }

            return new ZTRange(range.zr.Min + z, range.tr.Min + t, range.zr.Max + z, range.tr.Max + t, 
                range.zr.Interval, range.tr.Interval);
        }

        #endregion
    }
}
