/*
 * Holds an immutable point with four double components x, y, z and t. Each arithmetic operator
 * works one component at a time. Equality compares the four values. Ordering puts t first, then z,
 * y and x. Format strings pick which axes to print and in what order. The sample methods turn a
 * component into an integer index: they divide by a resolution, round to three decimals, then
 * floor. The constructor taking a FourRes goes the other way, and Convert and Translate build new
 * coordinates from units or offset vectors.
 */
using System;
using System.Text;
using DravoNia.Utility;
using DravoNia.Modeling;
using SW = System.Windows;
using SD = System.Drawing;
using DravoNia.Utility.Interfaces;

namespace DravoNia.Imaging
{
    [Serializable]
    [ImmutableAttribute]
    [ModelValue(Name="Coordinate")]
    public sealed class FourCoord : IEquatable<FourCoord>, IComparable, IFormattable, IFourCoord
    {
        //
        // Static members
        //
        #region

        public static readonly FourCoord Origin = new FourCoord(0, 0, 0, 0);
        /// <summary>
        /// All four components are NaN. Equals uses double.Equals, which treats NaN as equal to
        /// NaN, so any two all-NaN coordinates compare equal.
        /// </summary>
        public static readonly FourCoord Undefined = new FourCoord(Double.NaN, Double.NaN, Double.NaN, Double.NaN);

        /// <summary>
        /// Adds each component to its partner, as do the other three operators. Both operands must
        /// be non-null.
        /// </summary>
        public static FourCoord operator +(FourCoord left, FourCoord right)
        {
            return new FourCoord(left.x + right.x, left.y + right.y, left.z + right.z, left.t + right.t);
        }
        public static FourCoord operator -(FourCoord left, FourCoord right)
        {
            return new FourCoord(left.x - right.x, left.y - right.y, left.z - right.z, left.t - right.t);
        }
        /// <summary>
        /// This is component-wise multiplication, not a dot product. For example, (1,2,3,4) *
        /// (2,2,2,2) gives (2,4,6,8).
        /// </summary>
        public static FourCoord operator *(FourCoord left, FourCoord right)
        {
            return new FourCoord(left.x * right.x, left.y * right.y, left.z * right.z, left.t * right.t);
        }
        /// <summary>
        /// Follows IEEE division per component. A zero divisor gives infinity, or NaN for 0/0, and
        /// a NaN result makes IsUndefined true.
        /// </summary>
        public static FourCoord operator /(FourCoord left, FourCoord right)
        {
            return new FourCoord(left.x / right.x, left.y / right.y, left.z / right.z, left.t / right.t);
        }

        #endregion

        //
        // Fields
        //
        #region

        private readonly double x;
        private readonly double y;
        private readonly double z;
        private readonly double t;

        #endregion

        //
        // Properties
        //
        #region

        [ModelProperty]
        public double X
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return x; }
        }

        [ModelProperty]
        public double Y
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return y; }
        }

        [ModelProperty]
        public double Z
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return z; }
        }

        [ModelProperty]
        public double T
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return t; }
        }

        public bool IsOrigin
        {
            // Uses an exact comparison, so -0.0 counts as zero. Any NaN component makes this
            // false.
            get { return x == 0 && y == 0 && z == 0 && t == 0; }
        }

        public bool IsUndefined
        {
            // A NaN in any component spreads through the product. The product is also NaN when one
            // component is 0 and another is infinite, so (0, ∞, 1, 1) reports undefined.
            get { return Double.IsNaN(x * y * z * t); }
        }

        #endregion

        //
        // Constructor
        //
        #region

        public FourCoord()
        {
            this.x = 0;
            this.y = 0;
            this.z = 0;
            this.t = 0;
        }

        /// <summary>
        /// Creates a planar point with z and t set to 0.
        /// </summary>
        public FourCoord(double x, double y) : this(x, y, 0, 0) { }

        public FourCoord(double x, double y, double z, double t)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.t = t;
        }

        /// <summary>
        /// Scales integer sample indices by the per-axis resolutions of res, which must be
        /// non-null. For example, x = 10 with XRes 0.5 gives 5.0, and GetXSample(0.5) maps 5.0 back
        /// to 10.
        /// </summary>
        public FourCoord(int x, int y, int z, int t, FourRes res)
        {
            this.x = (double)x * res.XRes;
            this.y = (double)y * res.YRes;
            this.z = (double)z * res.ZRes;
            this.t = (double)t * res.TRes;
        }

        #endregion

        //
        // IEquatable<FourCoord>
        //
        #region

        public bool Equals(FourCoord other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            // double.Equals is used instead of ==, so NaN components match each other, unlike the
            // == operator on doubles.
            return other.x.Equals(x)
                && other.y.Equals(y)
                && other.z.Equals(z)
                && other.t.Equals(t);
        }
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The class is sealed, so this test accepts only exact FourCoord instances.
            if (!(obj is FourCoord)) return false;

            FourCoord oc = (FourCoord)obj;
            return oc.x.Equals(x)
                && oc.y.Equals(y)
                && oc.z.Equals(z)
                && oc.t.Equals(t);
        }
        public override int GetHashCode()
        {
            return (int)(((ulong)x
                ^ ((ulong)y << 27 | (ulong)y >> 37)
                ^ ((ulong)z << 53 | (ulong)z >> 13)
                ^ ((ulong)t << 15 | (ulong)t >> 49)) << 32);
        }

        /// <summary>
        /// Two null references are equal; a null and a non-null reference are not. Otherwise the
        /// test falls through to the component-wise Equals.
        /// </summary>
        public static bool operator ==(FourCoord left, FourCoord right)
        {
            if (ReferenceEquals(left, null))
                return ReferenceEquals(right, null);
            else
                return left.Equals(right);
        }
        public static bool operator !=(FourCoord left, FourCoord right)
        {
            if (ReferenceEquals(left, null))
                return !ReferenceEquals(right, null);
            else
                return !left.Equals(right);
        }
        #endregion

        //
        // IComparable
        //
        #region

        // default compare: t, z, y, x
        public int CompareTo(object obj)
        {
            // A null argument, or one that is not a FourCoord, throws ArgumentException instead of
            // sorting first.
            FourCoord other = obj as FourCoord;
            if (other == null)
                throw new ArgumentException("Cannot compare FourCoord to " + (obj == null ? "null" : obj.GetType().Name + "."), "obj");

            // Compares t first, and an axis decides the order only when the earlier axes are
            // equal. For example, (1,0,0,2) against (5,0,0,1) is positive because t 2 > 1, even
            // though x is smaller.
            if (!t.Equals(other.t)) return t.CompareTo(other.t);
            if (!z.Equals(other.z)) return z.CompareTo(other.z);
            if (!y.Equals(other.y)) return y.CompareTo(other.y);
            if (!x.Equals(other.x)) return x.CompareTo(other.x);

            return 0;
        }

        #endregion

        //
        // IFormattable
        //
        #region

        public override string ToString()
        {
            // Passing a null format and provider selects the "g" case, which prints x,y,z,t.
            return ToString(null, null);
        }

        public string ToString(string format, IFormatProvider fp)
        {
            if (fp != null)
            {
                // A provider that supplies an ICustomFormatter for FourCoord takes over entirely.
                // This happens before the undefined check and before the format string is
                // validated.
                var formatter = fp.GetFormat(typeof(FourCoord)) as ICustomFormatter;
                if (formatter != null)
                    return formatter.Format(format, this, fp);
            }

            // This comes before format validation, so an undefined coordinate returns "undefined"
            // even for a format string that would otherwise throw.
            if (IsUndefined)
                return "undefined";

            if (format == null)
                format = "g";

            // Lowercasing makes "XY" and "xy" the same. Each value uses "0.#", so at most one
            // decimal is printed: 2.46 prints as "2.5" and 3.0 as "3".
            switch (format.ToLower())
            {
                // Simple formats
            case "x": return x.ToString("0.#");
            case "y": return y.ToString("0.#");
            case "z": return z.ToString("0.#");
            case "t": return t.ToString("0.#");

            // Double formats (2)
            case "xy": return string.Format("{0:0.#},{1:0.#}", x, y);
            case "yx": return string.Format("{0:0.#},{1:0.#}", y, x);

            case "xz": return string.Format("{0:0.#},{1:0.#}", x, z);
            case "zx": return string.Format("{0:0.#},{1:0.#}", z, x);

            case "xt": return string.Format("{0:0.#},{1:0.#}", x, t);
            case "tx": return string.Format("{0:0.#},{1:0.#}", t, x);

            case "yz": return string.Format("{0:0.#},{1:0.#}", y, z);
            case "zy": return string.Format("{0:0.#},{1:0.#}", z, y);

            case "yt": return string.Format("{0:0.#},{1:0.#}", y, t);
            case "ty": return string.Format("{0:0.#},{1:0.#}", t, y);

            case "zt": return string.Format("{0:0.#},{1:0.#}", z, t);
            case "tz": return string.Format("{0:0.#},{1:0.#}", t, z);

            // Triple formats (3)
            case "xyz": return string.Format("{0:0.#},{1:0.#},{2:0.#}", x, y, z);
            // The three-axis cases accept only the rotations of xyz, xyt, xzt and yzt. The same
            // rule holds for four axes with xyzt.
            case "yzx": return string.Format("{0:0.#},{1:0.#},{2:0.#}", y, z, x);
            case "zxy": return string.Format("{0:0.#},{1:0.#},{2:0.#}", z, x, y);

            case "xyt": return string.Format("{0:0.#},{1:0.#},{2:0.#}", x, y, t);
            case "ytx": return string.Format("{0:0.#},{1:0.#},{2:0.#}", y, t, x);
            case "txy": return string.Format("{0:0.#},{1:0.#},{2:0.#}", t, x, y);

            case "xzt": return string.Format("{0:0.#},{1:0.#},{2:0.#}", x, z, t);
            case "ztx": return string.Format("{0:0.#},{1:0.#},{2:0.#}", z, t, x);
            case "txz": return string.Format("{0:0.#},{1:0.#},{2:0.#}", t, x, z);

            case "yzt": return string.Format("{0:0.#},{1:0.#},{2:0.#}", y, z, t);
            case "zty": return string.Format("{0:0.#},{1:0.#},{2:0.#}", z, t, y);
            case "tyz": return string.Format("{0:0.#},{1:0.#},{2:0.#}", t, y, z);

            // Quad formats (4)
            case "xyzt": return string.Format("{0:0.#},{1:0.#},{2:0.#},{3:0.#}", x, y, z, t);
            case "yztx": return string.Format("{0:0.#},{1:0.#},{2:0.#},{3:0.#}", y, z, t, x);
            case "ztxy": return string.Format("{0:0.#},{1:0.#},{2:0.#},{3:0.#}", z, t, x, y);
            case "txyz": return string.Format("{0:0.#},{1:0.#},{2:0.#},{3:0.#}", t, x, y, z);

            // Natural format
            case "g": return string.Format("{0:0.#},{1:0.#},{2:0.#},{3:0.#}", x, y, z, t);

            // Any string not listed above ends up here, including "zyx" or an empty string, and
            // throws.
            default: throw new FormatException("Invalid FourCoord format.  Expecting some combination of the characters x, y, z, and t.");
            }
        }

        #endregion

        //
        // IFourCoord
        //
        #region

        [System.Diagnostics.DebuggerStepThrough]
        public SD.Point GetXYSample()
        {
            // Rounding to three decimals before flooring absorbs floating-point error. For
            // example, 4.9996 rounds to 5.0 and yields 5, but 4.9994 rounds to 4.999 and yields 4.
            // Negative values floor downward, so -0.2 gives -1.
            return new System.Drawing.Point((int)Math.Floor(Math.Round(x, 3)), (int)Math.Floor(Math.Round(y, 3)));
        }

        [System.Diagnostics.DebuggerStepThrough]
        public SD.Point GetXYSample(double xres, double yres)
        {
            // Each component is divided by its resolution before rounding and flooring. For
            // example, x = 10 with xres 0.5 gives sample 20.
            return new System.Drawing.Point((int)Math.Floor(Math.Round(x / xres, 3)), (int)Math.Floor(Math.Round(y / yres, 3)));
        }

        [System.Diagnostics.DebuggerStepThrough]
        public int GetXSample()
        {
            return (int)Math.Floor(Math.Round(x, 3));
        }

        [System.Diagnostics.DebuggerStepThrough]
        public int GetXSample(double res)
        {
            // Works like the XY overload for x alone. The resolution is in coordinate units per
            // sample.
            return (int)Math.Floor(Math.Round(x / res, 3));
        }

        [System.Diagnostics.DebuggerStepThrough]
        public int GetYSample()
        {
            return (int)Math.Floor(Math.Round(y, 3));
        }

        [System.Diagnostics.DebuggerStepThrough]
        public int GetYSample(double res)
        {
            return (int)Math.Floor(Math.Round(y / res, 3));
        }

        [System.Diagnostics.DebuggerStepThrough]
        public int GetZSample()
        {
            return (int)Math.Floor(Math.Round(z, 3));
        }

        [System.Diagnostics.DebuggerStepThrough]
        public int GetZSample(double res)
        {
            return (int)Math.Floor(Math.Round(z / res, 3));
        }

        [System.Diagnostics.DebuggerStepThrough]
        public int GetTSample()
        {
            return (int)Math.Floor(Math.Round(t, 3));
        }

        [System.Diagnostics.DebuggerStepThrough]
        public int GetTSample(double res)
        {
            // Works the same way on t. The parameterless versions behave as if the resolution were
            // 1.
            return (int)Math.Floor(Math.Round(t / res, 3));
        }

        #endregion

        public FourCoord Convert(FourRes src, FourRes dst)
        {
            // x and y both convert with the XY unit, while z and t use their own units. Only the
            // units of src and dst take part here, not their resolutions.
            return new FourCoord(FourRes.Convert(x, src.XYUnit, dst.XYUnit), FourRes.Convert(y, src.XYUnit, dst.XYUnit), FourRes.Convert(z, src.ZUnit, dst.ZUnit), FourRes.Convert(t, src.TUnit, dst.TUnit));
        }

        //
        // Methods
        //
        #region

        public FourCoord Translate(FourSpace vector)
        {
            // An empty vector returns this same instance. An undefined vector returns Undefined.
            // Otherwise Width, Height, Depth and Span are added to x, y, z and t in turn.
            if (vector.IsEmpty) return this;
            if (vector.IsUndefined) return Undefined;
            return new FourCoord(x + vector.Width, y + vector.Height, z + vector.Depth, t + vector.Span);
        }

        public FourCoord FlipZT()
        {
            // Swaps the z and t values. Calling it twice gives back the original values.
            return new FourCoord(x, y, t, z);
        }

        public double DistanceXYZ(FourCoord other)
        {
            // A null argument gives a distance of 0.
            if (other == null)
            {
                return 0;
            }
            // Uses Euclidean distance over x, y and z only, so t is ignored. For example,
            // (0,0,0,9) to (3,4,0,0) is 5.
            return Math.Sqrt(Math.Pow(X - other.X, 2) + Math.Pow(Y - other.Y, 2) + Math.Pow(Z - other.Z, 2));
        }

        /// <summary>
        /// Copies baseCoord, which must be non-null, and replaces only x. The other From methods
        /// replace their named components the same way.
        /// </summary>
        public static FourCoord FromX(double x, FourCoord baseCoord)
        {
            return new FourCoord(x, baseCoord.y, baseCoord.z, baseCoord.t);
        }

        public static FourCoord FromY(double y, FourCoord baseCoord)
        {
            return new FourCoord(baseCoord.x, y, baseCoord.z, baseCoord.t);
        }

        public static FourCoord FromZ(double z, FourCoord baseCoord)
        {
            return new FourCoord(baseCoord.x, baseCoord.y, z, baseCoord.t);
        }

        public static FourCoord FromT(double t, FourCoord baseCoord)
        {
            return new FourCoord(baseCoord.x, baseCoord.y, baseCoord.z, t);
        }

        public static FourCoord FromXY(double x, double y, FourCoord baseCoord)
        {
            return new FourCoord(x, y, baseCoord.z, baseCoord.t);
        }

        public static FourCoord FromZT(double z, double t, FourCoord baseCoord)
        {
            return new FourCoord(baseCoord.x, baseCoord.y, z, t);
        }

        #endregion
    }
}
