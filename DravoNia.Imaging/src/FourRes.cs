using System;
using System.Globalization;
using DravoNia.Utility;
using System.Linq;
using DravoNia.Modeling;

namespace DravoNia.Imaging
{
    /// <summary>
    /// Spatial, axial and temporal resolution of a four-dimensional image,
    /// together with the units in which each is expressed.
    /// </summary>
    /// <remarks>
    /// The x and y scale factors share one distance unit, the z scale factor
    /// has its own distance unit and the t scale factor has a time unit.
    /// The class also offers conversions between distance, time and 
    /// rotation units.
    /// </remarks>
    [Serializable]
    [ModelValue(Name = "Resolution")]
    [Immutable]
    public class FourRes : IEquatable<FourRes>
    {
        [ModelProperty]
        public double XRes { get { return xRes; } }
        [ModelProperty]
        public double YRes { get { return yRes; } }
        [ModelProperty]
        public double ZRes { get { return zRes; } }
        [ModelProperty]
        public double TRes { get { return tRes; } }
        [ModelProperty]
        public DistanceUnit XYUnit { get { return xyUnit; } }
        [ModelProperty]
        public DistanceUnit ZUnit { get { return zUnit; } }
        [ModelProperty]
        public TimeUnit TUnit { get { return tUnit; } }

        public static readonly FourRes Default = new FourRes(1, 1, 1, 1);

        private readonly double xRes, yRes, zRes, tRes;
        private readonly DistanceUnit xyUnit, zUnit;
        private readonly TimeUnit tUnit;

        /// <summary>
        /// Gets a value indicating whether this instance contains 
        /// the default scaling factor.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is default; 
        /// otherwise, <c>false</c>.
        /// </value>
        public bool IsDefault
        {
            get
            {
                // Compares units and values exactly, so a resolution such as 1.0000001 is not
                // treated as default.
                return xyUnit == DistanceUnit.Default && zUnit == DistanceUnit.Default && tUnit == TimeUnit.Default &&
                    xRes == 1 && yRes == 1 && zRes == 1 && tRes == 1;
            }
        }

        /// <overloads>
        /// Initializes a new instance of the <see cref="DravoNia.Imaging.FourRes"/> class.
        /// </overloads>
        /// <summary>
        /// Initializes a new instance of the <see cref="DravoNia.Imaging.FourRes"/> class
        /// with all scale factors set to zero and default units.
        /// </summary>
        public FourRes() { }

        public FourRes(double xRes, double yRes) : this(xRes, yRes, 1, 1) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="DravoNia.Imaging.FourRes"/> class.
        /// </summary>
        /// <param name="xRes">The x resolution.</param>
        /// <param name="yRes">The y resolution.</param>
        /// <param name="zRes">The z resolution.</param>
        /// <param name="tRes">The t resolution.</param>
        public FourRes(double xRes, double yRes, double zRes, double tRes)
        {
            this.xRes = xRes;
            this.yRes = yRes;
            this.zRes = zRes;
            this.tRes = tRes;
            xyUnit = DistanceUnit.Default;
            zUnit = DistanceUnit.Default;
            tUnit = TimeUnit.Default;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DravoNia.Imaging.FourRes"/> class.
        /// </summary>
        /// <param name="xRes">The x resolution.</param>
        /// <param name="yRes">The y resolution.</param>
        /// <param name="zRes">The z resolution.</param>
        /// <param name="tRes">The t resolution.</param>
        /// <param name="xyUnit">The spatial unit.</param>
        /// <param name="zUnit">The axial unit.</param>
        /// <param name="tUnit">The temporal unit.</param>
        public FourRes(double xRes, double yRes, double zRes, double tRes, DistanceUnit xyUnit, DistanceUnit zUnit, TimeUnit tUnit)
        {
            this.xRes = xRes;
            this.yRes = yRes;
            this.zRes = zRes;
            this.tRes = tRes;
            this.xyUnit = xyUnit;
            this.zUnit = zUnit;
            this.tUnit = tUnit;
        }

        /// <summary>
        /// Gets the resolution for the specified <see cref="Axis"/>.
        /// </summary>
        /// <param name="axis">The axis to get.</param>
        /// <returns>The resolution</returns>
        public double GetResolution(Axis axis)
        {
            // Axes other than X, Y, Z and T return 0 rather than throwing.
            double res = 0;
            switch (axis)
            {
                case Axis.X:
                    res = XRes;
                    break;
                case Axis.Y:
                    res = YRes;
                    break;
                case Axis.Z:
                    res = ZRes;
                    break;
                case Axis.T:
                    res = TRes;
                    break;
            }
            return res;
        }

        /// <summary>
        /// Gets the abbreviated unit for the specified <see cref="Axis"/>.
        /// </summary>
        /// <param name="axis">The axis to get.</param>
        /// <returns>The abbreviated unit.</returns>
        public string AbbreviatedUnit(Axis axis)
        {
            // Axes other than X, Y, Z and T return null.
            string unit = null;
            switch (axis)
            {
                case Axis.X:
                    unit = Abbreviate(XYUnit);
                    break;
                case Axis.Y:
                    unit = Abbreviate(XYUnit);
                    break;
                case Axis.Z:
                    unit = Abbreviate(ZUnit);
                    break;
                case Axis.T:
                    unit = Abbreviate(TUnit);
                    break;
            }
            return unit;
        }

        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        /// <returns>A new <see cref="DravoNia.Imaging.FourRes"/> instance.</returns>
        public FourRes Clone()
        {
            return new FourRes(xRes, yRes, zRes, tRes, xyUnit, zUnit, tUnit);
        }

        /// <summary>
        /// Determines whether the specified <see cref="DravoNia.Imaging.FourRes"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="DravoNia.Imaging.FourRes"/> to compare to this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="DravoNia.Imaging.FourRes"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(FourRes other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            return
                other.xRes.Equals(xRes) &&
                other.yRes.Equals(yRes) &&
                other.zRes.Equals(zRes) &&
                other.tRes.Equals(tRes) &&
                other.xyUnit == xyUnit &&
                other.zUnit == zUnit &&
                other.tUnit == tUnit;
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is 
        /// equal to this instance.
        /// </summary>
        /// <param name="obj">
        /// The <see cref="System.Object"/> to compare to this instance.
        /// </param>
        /// <returns>
        /// <c>true</c> if the specified object is equal to this instance; 
        /// otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (!(obj is FourRes)) return false;
            var other = (FourRes)obj;
            return
                other.xRes.Equals(xRes) &&
                other.yRes.Equals(yRes) &&
                other.zRes.Equals(zRes) &&
                other.tRes.Equals(tRes) &&
                other.xyUnit == xyUnit &&
                other.zUnit == zUnit &&
                other.tUnit == tUnit;

        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            // The units are combined with XOR, so two instances whose units are permuted produce
            // the same unit part of the hash.
            var iu = (int)xyUnit ^ (int)zUnit ^ (int)tUnit;
            // This short-cut tests z twice and never tests t. Instances that are equal still hash
            // the same, because the branch depends only on fields that Equals compares.
            if (xRes * yRes * zRes * zRes == 1) {
                return iu;
            }
            unchecked
            {
                // Each resolution is truncated to an integer before mixing, so fractional
                // resolutions such as 0.1 and 0.2 contribute 0. Shifting the mixed value left by
                // 32 and casting to int keeps only the low 32 bits, which are zero, so this part
                // adds nothing and iu alone decides the hash.
                return iu ^ (int)(((ulong)xRes ^ 
                    (((ulong)yRes << 27) | ((ulong)yRes >> 37)) ^ 
                    (((ulong)zRes << 53) | ((ulong)zRes >> 13)) ^ 
                    (((ulong)tRes << 15) | ((ulong)tRes >> 49))) << 32);
            }
        }

        /// <summary>
        /// Checks whether two resolution instances are equal.
        /// </summary>
        /// <param name="left">The left resolution.</param>
        /// <param name="right">The right resolution.</param>
        /// <returns><c>true</c>
        /// if the objects are equal; otherwise, <c>false</c>.
        /// </returns>
        public static bool operator ==(FourRes left, FourRes right)
        {
            if (ReferenceEquals(left, null))
                return ReferenceEquals(right, null);
            return left.Equals(right);
        }

        /// <summary>
        /// Checks whether two resolution instances are not equal.
        /// </summary>
        /// <param name="left">The left resolution.</param>
        /// <param name="right">The right resolution.</param>
        /// <returns><c>true</c>
        /// if the objects are not equal; otherwise, <c>false</c>.
        /// </returns>
        public static bool operator !=(FourRes left, FourRes right)
        {
            if (ReferenceEquals(left, null))
                return !ReferenceEquals(right, null);
            return !left.Equals(right);
        }

        /// <summary>
        /// Returns a string that represents the current resolution instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents the current 
        /// resolution instance.
        /// </returns>
        public override string ToString()
        {
            // The x and y values are both written with the xy unit ({4}), giving four "value unit"
            // pairs separated by commas. FromString expects exactly this shape.
            return string.Format(CultureInfo.InvariantCulture, "{0} {4}, {1} {4}, {2} {5}, {3} {6}", 
                xRes, yRes, zRes, tRes, xyUnit, zUnit, tUnit);
        }

        /// <summary>
        /// Returns a resolution instance constructed from a string consistent 
        /// with <see cref="ToString"/>.
        /// </summary>
        /// <param name="text">The string to parse.</param>
        /// <returns>
        /// A <see cref="DravoNia.Imaging.FourRes"/> instance parsed from the 
        /// specified string.
        /// </returns>
        public static FourRes FromString(string text)
        {
            try
            {
                char[] delim1 = new char[] { ',' }, delim2 = new char[] { ' ' };
                // Numbers are written and parsed with the invariant culture, so a decimal comma
                // never adds extra parts.
                string[] parts = text.Split(delim1, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 4) {
                    throw new Exception("Invalid string.");
                }
                string[] bits;
                int i = 0;
                bits = parts[i++].Split(delim2, StringSplitOptions.RemoveEmptyEntries);
                if (bits.Length != 2) {
                    throw new Exception("Invalid string.");
                }
                double xRes = double.Parse(bits[0], CultureInfo.InvariantCulture);
                // Only x carries the xy unit. The unit after y is checked for presence but never
                // parsed.
                var xyUnit = (DistanceUnit)Enum.Parse(typeof(DistanceUnit), bits[1], true);

                bits = parts[i++].Split(delim2, StringSplitOptions.RemoveEmptyEntries);
                if (bits.Length != 2) {
                    throw new Exception("Invalid string.");
                }
                double yRes = double.Parse(bits[0], CultureInfo.InvariantCulture);
                bits = parts[i++].Split(delim2, StringSplitOptions.RemoveEmptyEntries);
                if (bits.Length != 2) {
                    throw new Exception("Invalid string.");
                }
                double zRes = double.Parse(bits[0], CultureInfo.InvariantCulture);
                var zUnit = (DistanceUnit)Enum.Parse(typeof(DistanceUnit), bits[1], true);

                bits = parts[i++].Split(delim2, StringSplitOptions.RemoveEmptyEntries);
                if (bits.Length != 2) {
                    throw new Exception("Invalid string.");
                }
                double tRes = double.Parse(bits[0], CultureInfo.InvariantCulture);
                var tUnit = (TimeUnit)Enum.Parse(typeof(TimeUnit), bits[1], true);
                var p = new FourRes(xRes, yRes, zRes, tRes, xyUnit, zUnit, tUnit);
                return p;
            }
            catch (Exception ex)
            {
                // Errors that are already FormatException pass through unchanged. Every other
                // failure, including a null text or a bad enum name, is wrapped so that callers
                // only need to catch FormatException.
                if (ex is FormatException) throw;
                throw new FormatException("Invalid format", ex);
            }
        }

        /// <summary>
        /// Returns a new <see cref="DravoNia.Imaging.FourRes"/> instance with 
        /// the z and t scaling factors swapped from this instance.
        /// </summary>
        /// <returns>
        /// The new <see cref="DravoNia.Imaging.FourRes"/> instance.
        /// </returns>
        public FourRes FlipZT() { return new FourRes(xRes, yRes, tRes, zRes); }

        private static readonly double[] times = null, dists = null, spins = null;
        /// <summary>
        /// Each table is a flattened N-by-N matrix of factors, indexed as src * N + dst, so Convert
        /// multiplies a value in unit src by entry [src, dst] to get it in unit dst. Entry [r, col]
        /// is ratios[r] / ratios[col], where each ratio is the size of a unit in a common base.
        /// </summary>
        static FourRes() {
            Func<double[], double[]> ef = ratios => {
                int N = ratios.Length;
                var c = new double[N * N];
                for (int r = 0; r < N; r++) {
                    for (int col = 0; col < N; col++) {
                        // Row 0, column 0 and the diagonal are forced to 1, so converting to or
                        // from the unit at index 0 leaves the value unchanged rather than scaling
                        // it. For the time table, entry [Hours, Seconds] is 3600 / 1 = 3600, while
                        // [0, Hours] is 1.
                        c[r * N + col] =
                            (r == col || r == 0 || col == 0) ?
                            1 : ratios[r] / ratios[col];
                    }
                }
                return c;
            };
            // Six ratios, matching the stride of 6 used in the time overloads of Convert. The
            // order of the entries must match the TimeUnit enum values, since the enum is cast to
            // int to index the table.
            times = ef(new double[] { 1, 1E-6, 1E-3, 1, 
                60, 3600,
            });
            // Eleven ratios, matching the stride of 11 used in the distance overloads. Adding a
            // DistanceUnit means adding a ratio here at the same position and updating every
            // stride of 11.
            dists = ef(new double[] { 1, 1E-9, 1E-6, 1E-3, 1E-2, 
                1, 1000, 1.49598E11, 9.4605284E15, 3.08568025E16, 0.0254 
            });
            // Three ratios, matching the stride of 3 used in the rotation overloads. Entry [1, 2]
            // is 57.29577951308232 / 1, so converting 1 in unit 1 to unit 2 gives about 57.3.
            spins = ef(new double[] { 1, 57.29577951308232, 1 });
        }
        /// <overloads>
        /// Perform a conversion of a value in a source unit to an equivalent 
        /// value in a destination unit.
        /// </overloads>
        /// <summary>
        /// Converts the specified value between two temporal units.
        /// </summary>
        /// <param name="val">The value.</param>
        /// <param name="src">The initial unit.</param>
        /// <param name="dst">The result unit.</param>
        /// <returns>The value converted to another unit.</returns>
        public static double Convert(double val, TimeUnit src, TimeUnit dst) {
            // An enum value outside the table's range gives an index past the array and throws
            // IndexOutOfRangeException.
            var r = val* times[(int)src * 6 + (int)dst];
            return r;
        }

        /// <summary>
        /// Converts the specified value between two temporal units.
        /// </summary>
        /// <param name="val">The value.</param>
        /// <param name="src">The initial unit.</param>
        /// <param name="srcScale">The scale factor of the initial unit.</param>
        /// <param name="dst">The result unit.</param>
        /// <param name="dstScale">The scale factor of the result unit.</param>
        /// <returns>The value converted to another unit.</returns>
        public static double Convert(double val, 
            TimeUnit src, double srcScale, TimeUnit dst, double dstScale)
        {
            // A scale factor expresses a value in multiples of a unit. Converting 2 at scale 10
            // seconds to scale 1 minute gives 2 * (1/60) * (10 / 1) ≈ 0.333. A dstScale of zero
            // gives Infinity or NaN rather than an exception.
            return val * times[(int)src * 6 + (int)dst] * (srcScale / dstScale);
        }


        /// <summary>
        /// Converts the specified value between two temporal units.
        /// </summary>
        /// <param name="val">The value.</param>
        /// <param name="src">The initial unit.</param>
        /// <param name="srcScale">The scale factor of the initial unit.</param>
        /// <param name="dst">The result unit.</param>
        /// <param name="dstScale">The scale factor of the result unit.</param>
        /// <returns>The value converted to another unit.</returns>
        public static double Convert(double val,
            TimeUnit src, double srcScale, TimeUnit dst, double dstScale, DegreeInfo degree)
        {
            return ScaleConverter.Scale(val, times[(int)src * 6 + (int)dst] * (srcScale / dstScale), degree, false);
        }


        /// <summary>
        /// Converts the specified value between two dimensional units.
        /// </summary>
        /// <param name="val">The value.</param>
        /// <param name="src">The initial unit.</param>
        /// <param name="dst">The result unit.</param>
        /// <returns>The value converted to another unit.</returns>
        public static double Convert(double val, DistanceUnit src, DistanceUnit dst)
        {
            // Values in the unit at index 0 pass through unchanged in either direction, because
            // row 0 and column 0 of the table are 1.
            return val * dists[(int)src * 11 + (int)dst];
        }

        /// <summary>
        /// Converts the specified value between two dimensional units.
        /// </summary>
        /// <param name="val">The value.</param>
        /// <param name="src">The initial unit.</param>
        /// <param name="srcScale">The scale factor of the initial unit.</param>
        /// <param name="dst">The result unit.</param>
        /// <param name="dstScale">The scale factor of the result unit.</param>
        /// <returns>The value converted to another unit.</returns>
        public static double Convert(double val,
            DistanceUnit src, double srcScale, DistanceUnit dst, double dstScale)
        {
            return val * dists[(int)src * 11 + (int)dst] * (srcScale / dstScale);
        }



        public static double Convert(double val,
            DistanceUnit src, double srcDScale, DistanceUnit dst, double dstDScale,
                TimeUnit tsrc, double srcTScale, TimeUnit tdst, double dstTScale,
            DegreeCombo degree)
        {
            // The distance factor and the time factor are passed separately, so ScaleConverter can
            // apply each one according to the degree combination.
            return ScaleConverter.Scale(val,
                dists[(int)src * 11 + (int)dst] * (srcDScale / dstDScale),
                times[(int)tsrc * 6 + (int)tdst] * (srcTScale / dstTScale), degree, false);
        }
        /// <summary>
        /// Converts the specified value between two dimensional units.
        /// </summary>
        /// <param name="val">The value.</param>
        /// <param name="src">The initial unit.</param>
        /// <param name="srcScale">The scale factor of the initial unit.</param>
        /// <param name="dst">The result unit.</param>
        /// <param name="dstScale">The scale factor of the result unit.</param>
        /// <returns>The value converted to another unit.</returns>
        public static double Convert(double val,
            DistanceUnit src, double srcScale, DistanceUnit dst, double dstScale, DegreeInfo degree)
        {
            return ScaleConverter.Scale(val, dists[(int)src * 11 + (int)dst] * (srcScale / dstScale), degree, false);
        }

        /// <summary>
        /// Converts the specified value between two angular units.
        /// </summary>
        /// <param name="val">The value.</param>
        /// <param name="src">The initial unit.</param>
        /// <param name="dst">The result unit.</param>
        /// <returns>The value converted to another unit.</returns>
        public static double Convert(double val, RotationUnit src, RotationUnit dst)
        {
            return val * spins[(int)src * 3 + (int)dst];
        }

        /// <summary>
        /// Converts the specified value between two angular units.
        /// </summary>
        /// <param name="val">The value.</param>
        /// <param name="src">The initial unit.</param>
        /// <param name="srcScale">The scale factor of the initial unit.</param>
        /// <param name="dst">The result unit.</param>
        /// <param name="dstScale">The scale factor of the result unit.</param>
        /// <returns>The value converted to another unit.</returns>
        public static double Convert(double val,
            RotationUnit src, double srcScale, RotationUnit dst, double dstScale)
        {
            return val * spins[(int)src * 3 + (int)dst] * (srcScale / dstScale);
        }

        /// <summary>
        /// Converts the specified value between two angular units.
        /// </summary>
        /// <param name="val">The value.</param>
        /// <param name="src">The initial unit.</param>
        /// <param name="srcScale">The scale factor of the initial unit.</param>
        /// <param name="dst">The result unit.</param>
        /// <param name="dstScale">The scale factor of the result unit.</param>
        /// <returns>The value converted to another unit.</returns>
        public static double Convert(double val,
            RotationUnit src, double srcScale, RotationUnit dst, double dstScale, DegreeInfo degree)
        {
            return ScaleConverter.Scale(val, spins[(int)src * 3 + (int)dst] * (srcScale / dstScale), degree, false);
        }
        /// <summary>
        /// Returns the unit's abbreviated equivalent.
        /// </summary>
        /// <param name="unit">The unit.</param>
        /// <returns>The unit's abbreviation.</returns>
        public static string Abbreviate(TimeUnit unit)
        {
            switch (unit)
            {
                case TimeUnit.Microseconds: return "µs";
                case TimeUnit.Milliseconds: return "ms";
                case TimeUnit.Seconds: return "s";
                case TimeUnit.Minutes: return "min";
                case TimeUnit.Hours: return "h";
                default: return "";
            }
        }

        /// <summary>
        /// Returns the unit's abbreviated equivalent.
        /// </summary>
        /// <param name="unit">The unit.</param>
        /// <returns>The unit's abbreviation.</returns>
        public static string Abbreviate(DistanceUnit unit)
        {
            switch (unit)
            {
                case DistanceUnit.Nanometers: return "nm";
                case DistanceUnit.Micrometers: return "µm";
                case DistanceUnit.Millimeters: return "mm";
                case DistanceUnit.Centimeters: return "cm";
                case DistanceUnit.Meters: return "m";
                case DistanceUnit.Kilometers: return "km";
                case DistanceUnit.AstronomicalUnits: return "au";
                case DistanceUnit.LightYears: return "ly";
                case DistanceUnit.Parsecs: return "pc";
                case DistanceUnit.Inches: return "in";
                case DistanceUnit.Default: return "px";
                default: return "";
            }
        }
        /// <summary>
        /// Unknown strings map to DistanceUnit.Default, as "px" does, so a typo is never reported.
        /// Both "µm" and "um" are accepted so that ASCII-only input also round-trips.
        /// </summary>
        public static DistanceUnit DistanceUnitFromString(string unit) {
            switch (unit) {
                case "px": return DistanceUnit.Default;
                case "nm": return DistanceUnit.Nanometers;
                case "µm": return DistanceUnit.Micrometers;
                case "um": return DistanceUnit.Micrometers;
                case "mm": return DistanceUnit.Millimeters;
                case "cm": return DistanceUnit.Centimeters;
                case "m": return DistanceUnit.Meters;
                case "km": return DistanceUnit.Kilometers;
                case "au": return DistanceUnit.AstronomicalUnits;
                case "ly": return DistanceUnit.LightYears;
                case "pc": return DistanceUnit.Parsecs;
                case "in": return DistanceUnit.Inches;
                default: return DistanceUnit.Default;
            }
        }
        /// <summary>
        /// Unknown strings, including the empty string that Abbreviate returns for
        /// TimeUnit.Default, map back to TimeUnit.Default.
        /// </summary>
        public static TimeUnit TimeUnitFromString(string unit) {
            switch (unit) {
                case "µs": return TimeUnit.Microseconds;
                case "us": return TimeUnit.Microseconds;
                case "ms": return TimeUnit.Milliseconds;
                case "s": return TimeUnit.Seconds;
                case "min": return TimeUnit.Minutes;
                case "h": return TimeUnit.Hours;
                default: return TimeUnit.Default;
            }
        }

        /// <summary>
        /// Returns the unit's abbreviated equivalent.
        /// </summary>
        /// <param name="unit">The unit.</param>
        /// <returns>The unit's abbreviation.</returns>
        public static string Abbreviate(RotationUnit unit)
        {
            switch (unit)
            {
                case RotationUnit.Radians: return "rad";
                case RotationUnit.Degrees: return "°";
                default: return "";
            }
        }
    }
}
