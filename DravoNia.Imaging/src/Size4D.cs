/*
 * Holds an immutable integer extent made of width, height, depth and span. Area, plane count and
 * volume are derived from these, and a size counts as empty exactly when its volume is zero.
 * Equality compares the components, but ordering uses volume alone. Other members give
 * component-wise min, max and arithmetic, swap Z and T, copy a size with one axis replaced, and
 * build a ZTRange over the depth and span.
 */
using System;
using System.Linq;
using System.Drawing;
using DravoNia.Utility;

namespace DravoNia.Imaging
{
    [Serializable]
    [Immutable]
    public sealed class Size4D : IEquatable<Size4D>, IComparable
    {
        //
        // Static members
        //
        #region

        public static readonly Size4D Empty = new Size4D();

        #endregion

        //
        // Fields
        //
        #region

        private readonly int width;
        private readonly int height;
        private readonly int depth;
        private readonly int span;

        #endregion

        //
        // Properties
        //
        #region

        public int Width
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return width; }
        }

        public int Height
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return height; }
        }

        public int Depth
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return depth; }
        }

        public int Span
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return span; }
        }

        public Size SizeXY
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return new Size(width, height); }
        }

        public long Area
        {
            // The long casts stop overflow. For example, 50000 × 50000 = 2.5e9, which is larger
            // than int.MaxValue.
            [System.Diagnostics.DebuggerStepThrough]
            get { return ((long)width) * ((long)height); }
        }

        public int Planes
        {
            // Multiplies depth by span in int arithmetic.
            [System.Diagnostics.DebuggerStepThrough]
            get { return ((int)depth) * ((int)span); }
        }

        public long Volume
        {
            // Any zero component makes the volume 0. Negative components can make it negative:
            // (-1,1,1,1) has volume -1 and is not empty.
            [System.Diagnostics.DebuggerStepThrough]
            get { return ((long)width) * ((long)height) * ((long)depth) * ((long)span); }
        }

        public bool IsEmpty
        {
            // The parameterless constructor leaves all fields at 0, so new instances and Empty are
            // empty.
            [System.Diagnostics.DebuggerStepThrough]
            get { return Volume == 0; }
        }

        #endregion

        //
        // Constructors
        //
        #region

        public Size4D()
        {
        }

        /// <summary>
        /// source must be non-null.
        /// </summary>
        public Size4D(Size4D source)
        {
            this.width = source.width;
            this.height = source.height;
            this.depth = source.depth;
            this.span = source.span;
        }

        public Size4D(int width, int height, int depth, int span)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.span = span;
        }

        /// <summary>
        /// Depth and span default to 1, so a 2D size is not empty. For example, (640,480) has
        /// volume 307200.
        /// </summary>
        public Size4D(int width, int height)
            : this(width, height, 1, 1)
        {
        }

        #endregion

        //
        // IEquatable<Size4D>
        //
        #region

        public bool Equals(Size4D other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            return other.width.Equals(width)
                && other.height.Equals(height)
                && other.depth.Equals(depth)
                && other.span.Equals(span);
        }
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (!(obj is Size4D)) return false;

            Size4D oc = (Size4D)obj;
            return oc.width.Equals(width)
                && oc.height.Equals(height)
                && oc.depth.Equals(depth)
                && oc.span.Equals(span);
        }
        public override int GetHashCode()
        {
            // Rotates depth, height and span by different bit counts before XOR, so swapped
            // components usually hash apart. For example, (1,2,1,1) and (2,1,1,1) give different
            // hashes.
            return width
                ^ ((int)depth << 22 | depth >> 10)
                ^ ((int)height << 16 | height >> 16)
                ^ ((int)span << 6 | span >> 26);
        }

        #endregion

        //
        // IComparable
        //
        #region

        public int CompareTo(object obj)
        {
            Size4D other = obj as Size4D;
            if (other == null)
                throw new ArgumentException("Cannot compare Size4D to " + (obj == null ? "null" : obj.GetType().Name + "."), "obj");

            // Only volume is compared. (2,3,1,1) and (3,2,1,1) compare as 0 while Equals returns
            // false.
            return Volume.CompareTo(other.Volume);
        }

        #endregion

        //
        // object.ToString()
        //
        #region

        public override string ToString()
        {
            // Joins the components with the multiplication sign, for example "640×480×1×1".
            return String.Format("{0}×{1}×{2}×{3}", width, height, depth, span);
        }

        #endregion

        //
        // Methods
        //
        #region

        public ZTRange ToRange()
        {
            if (!IsEmpty)
            {
                // For depth 5 and span 3 the arguments are 0, 0, 4, 2, 1, 1, where the third and
                // fourth are one less than the counts. An empty size returns ZTRange.Empty
                // instead.
                return new ZTRange(0, 0, depth - 1, span - 1, 1, 1);
            }
            return ZTRange.Empty;
        }

        /// <summary>
        /// return a Size4D object, in which Z denote Span, T denote Depth.
        /// </summary>
        public Size4D FlipZT()
        {
            // Calling this twice gives back the original values.
            return new Size4D(width, height, span, depth);
        }

        public Size4D GetMin(Size4D other)
        {
            // A null or empty argument gives Empty, whatever this instance holds. Otherwise each
            // axis takes the smaller value: (10,20,3,1) against (15,5,2,4) gives (10,5,2,1).
            if (IsNullOrEmpty(other))
                return Empty;
            else
                return new Size4D(
                    Math.Min(width, other.width),
                    Math.Min(height, other.height),
                    Math.Min(depth, other.depth),
                    Math.Min(span, other.span)
                    );
        }

        public Size4D GetMax(Size4D other)
        {
            // Unlike GetMin, a null or empty argument returns this instance itself, so an empty
            // size does not shrink the maximum.
            if (IsNullOrEmpty(other))
                return this;
            else
                return new Size4D(
                    Math.Max(width, other.width),
                    Math.Max(height, other.height),
                    Math.Max(depth, other.depth),
                    Math.Max(span, other.span)
                    );
        }

        #endregion

        //
        // Operator Overloads
        //
        #region

        public static bool operator ==(Size4D left, Size4D right)
        {
            // Two nulls are equal; otherwise the comparison defers to the component-wise Equals.
            if (ReferenceEquals(left, null))
                return ReferenceEquals(right, null);
            else
                return left.Equals(right);
        }
        public static bool operator !=(Size4D left, Size4D right)
        {
            if (ReferenceEquals(left, null))
                return !ReferenceEquals(right, null);
            else
                return !left.Equals(right);
        }

        /// <summary>
        /// Copies baseExtent, which must be non-null, and replaces only the width. The other From
        /// methods follow the same pattern for their axes.
        /// </summary>
        public static Size4D FromX(int width, Size4D baseExtent)
        {
            return new Size4D(width, baseExtent.Height, baseExtent.Depth, baseExtent.Span);
        }

        public static Size4D FromY(int height, Size4D baseExtent)
        {
            return new Size4D(baseExtent.Width, height, baseExtent.Depth, baseExtent.Span);
        }

        public static Size4D FromZ(int depth, Size4D baseExtent)
        {
            return new Size4D(baseExtent.Width, baseExtent.Height, depth, baseExtent.Span);
        }

        public static Size4D FromT(int span, Size4D baseExtent)
        {
            return new Size4D(baseExtent.Width, baseExtent.Height, baseExtent.Depth, span);
        }

        public static Size4D FromXY(int width, int height, Size4D baseExtent)
        {
            return new Size4D(width, height, baseExtent.Depth, baseExtent.Span);
        }

        /// <summary>
        /// Takes the width and height from a System.Drawing.Size and keeps the depth and span of
        /// baseExtent.
        /// </summary>
        public static Size4D FromXY(Size size, Size4D baseExtent)
        {
            return new Size4D(size.Width, size.Height, baseExtent.Depth, baseExtent.Span);
        }

        public static Size4D FromZT(int depth, int span, Size4D baseExtent)
        {
            return new Size4D(baseExtent.Width, baseExtent.Height, depth, span);
        }

        #endregion

        //
        // Arithmetic
        //
        #region

        public static Size4D operator +(Size4D left, Size4D right)
        {
            // Works per component in int arithmetic. In an unchecked context, sums past
            // int.MaxValue wrap around.
            return new Size4D(left.width + right.width, left.height + right.height, left.depth + right.depth, left.span + right.span);
        }
        public static Size4D operator -(Size4D left, Size4D right)
        {
            return new Size4D(left.width - right.width, left.height - right.height, left.depth - right.depth, left.span - right.span);
        }
        public static Size4D operator *(Size4D left, Size4D right)
        {
            // Multiplies component by component, so (2,3,1,1) * (4,5,2,1) gives (8,15,2,1).
            return new Size4D(left.width * right.width, left.height * right.height, left.depth * right.depth, left.span * right.span);
        }
        public static Size4D operator /(Size4D left, Size4D right)
        {
            // Integer division truncates toward zero: (10,7,3,1) / (3,2,1,1) gives (3,3,3,1). A
            // zero component in right throws DivideByZeroException.
            return new Size4D(left.width / right.width, left.height / right.height, left.depth / right.depth, left.span / right.span);
        }

        #endregion

        //
        // Other
        //

        public static bool IsNullOrEmpty(Size4D sz)
        {
            // The overloaded == first checks for a null reference, so a null argument never
            // reaches IsEmpty.
            return (sz == null || sz.IsEmpty);
        }

    }
}
