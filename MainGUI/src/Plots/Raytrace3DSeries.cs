/*
 * Holds the inputs and computed state for a 3D plot: series points and colours, axis bounds,
 * aspect values, rule lines with their offsets, and drawing sizes, plus extension helpers for
 * Rect3D and Point3D. CpBoundsInput turns data statistics into an axis range, taking each end
 * either from padded, snapped statistics or from a fixed value. IntervalOffset places a value
 * relative to the data, the padded bounds or the vessel, then rounds it to a step. CpRule walks
 * its Range and turns each offset into a 3D point through CpDim.Select and ToPolar.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Media.Media3D;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Plots
{
    public sealed class CpSeries
    {
        /// <summary>
        /// Each Default property in this file builds a new instance on every call, so callers can
        /// change the result without affecting other users.
        /// </summary>
        public static CpSeries Default
            => new CpSeries();

        public CpSeriesInput Input = new CpSeriesInput();

        public Point3D[] Coords = new Point3D[0];

        public System.Windows.Media.Color[] Colors = new System.Windows.Media.Color[0];
    }

    public sealed class CpBoundsInput
    {
        /// <summary>
        /// Both values are percentages divided by 100 in GetX, GetY and GetZ, so 25 becomes a pad
        /// of 0.25 and 100 a snap of 1.0; they are used for all three axes.
        /// </summary>
        public int XzPadding = 25;
        public int XzSnapping = 100;
        public double XMin = 0;
        public double XMax = 0;
        public double YMin = 0;
        public double YMax = 0;
        public double ZMin = 0;
        public double ZMax = 0;

        /// <summary>
        /// When a flag is true, that end of the range comes from the computed bounds and the
        /// matching XMin..ZMax field is ignored.
        /// </summary>
        public bool IsXMinAuto = true;
        public bool IsXMaxAuto = true;
        public bool IsYMinAuto = true;
        public bool IsYMaxAuto = true;
        public bool IsZMinAuto = true;
        public bool IsZMaxAuto = true;

        public static CpBoundsInput Default => new CpBoundsInput();

        public Range<double> GetX(Range<double> stats, bool unitSnap)
            => GetRange(new Range<double>(XMin, XMax), stats, IsXMinAuto, IsXMaxAuto, XzPadding / 100d, XzSnapping / 100d, unitSnap);

        public Range<double> GetY(Range<double> stats, bool unitSnap)
            => GetRange(new Range<double>(YMin, YMax), stats, IsYMinAuto, IsYMaxAuto, XzPadding / 100d, XzSnapping / 100d, unitSnap);

        public Range<double> GetZ(Range<double> stats, bool unitSnap)
            => GetRange(new Range<double>(ZMin, ZMax), stats, IsZMinAuto, IsZMaxAuto, XzPadding / 100d, XzSnapping / 100d, unitSnap);

        /// <summary>
        /// Statistics lying within 0..1 (with a 0.000001 tolerance) keep the unit range when
        /// unitSnap is set; otherwise the range is padded and snapped from the statistics. Example:
        /// with minAuto true, maxAuto false and input.Max 5, the result runs from s.Min to 5.
        /// </summary>
        private static Range<double> GetRange(Range<double> input, Range<double> stats, bool minAuto, bool maxAuto, double pad, double snap, bool unitSnap)
        {
            var s = Range<double>.GetUnitRange();
            if (!unitSnap || stats.Min < -0.000001 || stats.Max > 1.000001)
            {
                s = DundasUtil.GetPaddedBounds(stats, pad, snap);
            }
            // Null is returned here only when at least one end is auto; with both ends fixed an
            // unusable s is ignored and only the final range is checked.
            if (s.IsInvalidOrInf() && (minAuto || maxAuto))
            {
                return null;
            }

            var r = new Range<double>(minAuto ? s.Min : input.Min, maxAuto ? s.Max : input.Max);
            return !r.IsInvalidOrInf() ? r : null;
        }
    }

    public sealed class CpAspectInput
    {
        public bool IsDataAuto = true;
        public double Calibration = 0.0d;
        public double Data = 0.0d;

        public bool IsViewAuto = true;
        public double View = 0.0d;

        public CpAspectInput() { }

        /// <summary>
        /// Each argument that MathUtil.IsNumeric accepts turns off the matching auto flag and is
        /// stored; any other argument leaves auto on and the value at 0.
        /// </summary>
        public CpAspectInput(double data, double view)
        {
            if (MathUtil.IsNumeric(data))
            {
                IsDataAuto = false;
                Data = data;
            }

            if (MathUtil.IsNumeric(view))
            {
                IsViewAuto = false;
                View = view;
            }
        }

        public static CpAspectInput Default { get => new CpAspectInput(); }
    }

    public sealed class CpAspect
    {
        public static CpAspect Default
            => new CpAspect();

        public CpAspectInput Input = CpAspectInput.Default;

        /// <summary>
        /// GetUnit keeps the location of Rect3D.Empty and only sets the three sizes to 1.
        /// </summary>
        public Rect3D Bounds = Rect3D.Empty.GetUnit();

        public Rect3D Vessel = Rect3D.Empty.GetUnit();

        public double DataZ = 1.0;

        public double DataX = 1.0;

        public double ViewZ = 1.0;
    }

    public sealed class CpRuleInput
    {
        public string Name = "Unnamed";
        public IntervalOffset X = new IntervalOffset();
        public IntervalOffset Y = new IntervalOffset();
        public IntervalOffset Z = new IntervalOffset();
        public IntervalOffset End = new IntervalOffset();
        public bool IsStepAuto = true;
        public int StepCount = 1;
        public double Step = 1.0d;

        /// <summary>
        /// Chooses which coordinate of GetPoint receives the offset; U and V fill the other two.
        /// </summary>
        public CpDim Dimension;

        /// <summary>
        /// These four properties read and write flags in Parts, so setting one to false clears only
        /// its own flag; IsEnabled is a separate field outside Parts.
        /// </summary>
        public bool IsSegmentEnabled { get => Parts.HasFlag(CpRuleParts.Segment); set { if (value) { this.Parts |= CpRuleParts.Segment; } else { this.Parts &= ~CpRuleParts.Segment; } } }
        public bool IsMarkEnabled { get => Parts.HasFlag(CpRuleParts.Marks); set { if (value) { this.Parts |= CpRuleParts.Marks; } else { this.Parts &= ~CpRuleParts.Marks; } } }
        public bool IsLabelEnabled { get => Parts.HasFlag(CpRuleParts.Labels); set { if (value) { this.Parts |= CpRuleParts.Labels; } else { this.Parts &= ~CpRuleParts.Labels; } } }
        public bool IsCrossingEnabled { get => Parts.HasFlag(CpRuleParts.Crossings); set { if (value) { this.Parts |= CpRuleParts.Crossings; } else { this.Parts &= ~CpRuleParts.Crossings; } } }
        public bool IsEnabled;

        public CpRuleParts Parts;

        public System.Windows.Media.Color SegmentColor = System.Windows.Media.Colors.LightGray;
        public System.Windows.Media.Color MarkColor = System.Windows.Media.Colors.LightGray;
        public System.Windows.Media.Color LabelColor = System.Windows.Media.Colors.LightGray;
        public System.Windows.Media.Color CrossingColor = System.Windows.Media.Colors.LightGray;

        public CpDim CrossingDimension;

        public static CpRuleInput Default => new CpRuleInput();
    }

    public sealed class CpRule
    {
        public static CpRule Default => new CpRule();

        /// <summary>
        /// Example: with Dimension Y, offset 0.25, U 2 and V 3 the point is (3, 0.25, 2), which
        /// ToPolar turns into about (0, -3, 2).
        /// </summary>
        public Point3D GetPoint(double offset)
            => Input.Dimension.Select(new Point3D(offset, U, V), new Point3D(V, offset, U), new Point3D(U, V, offset)).ToPolar();

        public CpRuleInput Input = CpRuleInput.Default;

        /// <summary>
        /// Starts invalid, so Range must be assigned before GetPoints yields anything useful.
        /// </summary>
        public Range<double> Range = Range<double>.GetInvalid();

        /// <summary>
        /// Steps from Min by Interval and includes Max within a 0.000001 tolerance to absorb
        /// floating-point drift; Min 0, Max 1, Interval 0.25 yields five points, 0 through 1.
        /// </summary>
        public IEnumerable<Point3D> GetPoints()
        {
            for (var x = Range.Min; x < Range.Max + 0.000001; x += Range.Interval)
            {
                yield return GetPoint(x);
            }
        }

        public double U;
        public double V;
    }

   
    public sealed class IntervalOffset
    {
        public double Value = 0d;
        public bool IsRelative = false;
        public IntervalAlignment Alignment = IntervalAlignment.PaddedMin;
        public IntervalRounding Rounding;

        /// <summary>
        /// Percent view of Value: setting 25 stores 0.25, and a Value of 0.256 reads back as 26
        /// through Math.Round.
        /// </summary>
        public int ValuePct
        {
            get { return (int)Math.Round(Value * 100.0d); }
            set { Value = value / 100.0d; }
        }

        /// <summary>
        /// When IsRelative, Value is a fraction scaled by an extent chosen by the enum order of
        /// Alignment: values below PaddedMin use the data spread, values below VesselMin the bounds
        /// extent, the rest the vessel extent. Example: Value 0.5, PaddedMid, bounds 0..10 gives 5,
        /// aligned to 10.
        /// </summary>
        public double Calc(Statistics vals, Range<double> bounds, Range<double> vessel, double step = double.NaN)
        {
            double off = Value;
            if (IsRelative)
            {
                if (Alignment < IntervalAlignment.PaddedMin)
                {
                    off *= vals.Max - vals.Min;
                }
                else if (Alignment < IntervalAlignment.VesselMin)
                {
                    off *= bounds.Extent;
                }
                else
                {
                    off *= vessel.Extent;
                }
            }

            off = Align(off, Alignment, vals, bounds, vessel);
            return Round(off, Rounding, step);
        }

        /// <summary>
        /// The padding parameter receives the bounds range from Calc; an alignment without a case
        /// throws NotImplementedException.
        /// </summary>
        private static double Align(double offset, IntervalAlignment a, Statistics vals, Range<double> padding, Range<double> vessel)
        {
            switch (a)
            {
                case IntervalAlignment.DataOrigin:
                    return offset;
                case IntervalAlignment.DataMin:
                    return offset + vals.Min;
                case IntervalAlignment.DataMax:
                    return offset + vals.Max;
                case IntervalAlignment.DataMid:
                    return offset + vals.Min + ((vals.Max - vals.Min) / 2);
                case IntervalAlignment.DataMean:
                    return offset + vals.Mean;
                case IntervalAlignment.PaddedMin:
                    return offset + padding.Min;
                case IntervalAlignment.PaddedMax:
                    return offset + padding.Max;
                case IntervalAlignment.PaddedMid:
                    return offset + padding.Min + ((padding.Max - padding.Min) / 2);
                case IntervalAlignment.VesselMin:
                    return offset + vessel.Min;
                case IntervalAlignment.VesselMax:
                    return offset + vessel.Max;
                case IntervalAlignment.VesselMid:
                    return offset + vessel.Min + ((vessel.Max - vessel.Min) / 2);
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// With no numeric step (NaN by default) the value itself becomes the step. Inward uses
        /// RoundDn for positive values and RoundUp otherwise; Outward uses RoundDn for negative
        /// values and RoundUp otherwise.
        /// </summary>
        private static double Round(double val, IntervalRounding r, double step)
        {
            if (!MathUtil.IsNumeric(step)) { step = val; }

            switch (r)
            {
                case IntervalRounding.None:
                    return val;
                case IntervalRounding.Downward:
                    return MathUtil.RoundDn(val, step);
                case IntervalRounding.Upward:
                    return MathUtil.RoundUp(val, step);
                case IntervalRounding.Inward:
                    return (val > 0) ? MathUtil.RoundDn(val, step) : MathUtil.RoundUp(val, step);
                case IntervalRounding.Outward:
                    return (val < 0) ? MathUtil.RoundDn(val, step) : MathUtil.RoundUp(val, step);
                default:
                    throw new NotImplementedException();
            }
        }

        public static IntervalOffset Default => new IntervalOffset();
    }

    public sealed class CpSizes
    {
        public int Points = 4;
        public int Lines = 2;
        public int Markers = 4;
        public int Font;

        /// <summary>
        /// Points scaled by 1/200, so the default 4 gives 0.02.
        /// </summary>
        public double PointsAbs { get => Points / 200.0d; }

        public static CpSizes Default => new CpSizes();
    }

    /// <summary>
    /// GetX, GetY and GetZ turn a box into per-axis ranges running from its location to location
    /// plus size.
    /// </summary>
    public static class Media3DExtensions
    {
        [DebuggerStepThrough]
        public static Range<double> GetX(this Rect3D r)
            => new Range<double>(r.X, r.X + r.SizeX);

        [DebuggerStepThrough]
        public static Range<double> GetY(this Rect3D r)
            => new Range<double>(r.Y, r.Y + r.SizeY);

        [DebuggerStepThrough]
        public static Range<double> GetZ(this Rect3D r)
            => new Range<double>(r.Z, r.Z + r.SizeZ);

        [DebuggerStepThrough]
        public static Point3D GetMax(this Rect3D r) => new Point3D(r.X + r.SizeX, r.Y + r.SizeY, r.Z + r.SizeZ);

        [DebuggerStepThrough]
        public static Rect3D GetUnit(this Rect3D r) => new Rect3D(r.X, r.Y, r.Z, 1, 1, 1);

        [DebuggerStepThrough]
        public static Point3D Normalize(this Point3D p, Rect3D map)
            => Normalize(p, map.Location, map.GetMax());

        [DebuggerStepThrough]
        public static Rect3D Normalize(this Rect3D r, Rect3D map)
            => Normalize(r, map.Location, map.GetMax());

        /// <summary>
        /// Each coordinate goes through GetLerp against the minimum and maximum of its own axis.
        /// </summary>
        [DebuggerStepThrough]
        public static Point3D Normalize(this Point3D p, Point3D min, Point3D max)
            => new Point3D(
                p.X.GetLerp(min.X, max.X),
                p.Y.GetLerp(min.Y, max.Y),
                p.Z.GetLerp(min.Z, max.Z));

        /// <summary>
        /// Both corners are normalized separately and the sizes rebuilt as their differences, so
        /// the result stays consistent with the point overload.
        /// </summary>
        [DebuggerStepThrough]
        public static Rect3D Normalize(this Rect3D r, Point3D min, Point3D max)
        {
            var a = r.Location.Normalize(min, max);
            var b = r.GetMax().Normalize(min, max);

            return new Rect3D(a.X, a.Y, a.Z, b.X - a.X, b.Y - a.Y, b.Z - a.Z);
        }

        /// <summary>
        /// X is the radius and Y a fraction of a full turn, so 1.0 is 2π; the negated sine turns
        /// increasing Y the opposite way from the standard angle. Example: (2, 0.25, 5) gives about
        /// (0, -2, 5), with Z passed through.
        /// </summary>
        [DebuggerStepThrough]
        public static Point3D ToPolar(this Point3D p)
        {
            var t = System.Math.PI * 2.0 * p.Y;
            return new Point3D(p.X * Math.Cos(t), p.X * -Math.Sin(t), p.Z);
        }

        [DebuggerStepThrough]
        public static System.Drawing.PointF ToPointF(this System.Windows.Point p)
            => new System.Drawing.PointF((float)p.X, (float)p.Y);

        /// <summary>
        /// Cycles X to Y to Z and back to X; any other value also yields X.
        /// </summary>
        [DebuggerStepThrough]
        public static CpDim Next(this CpDim d)
        {
            switch (d)
            {
                case CpDim.X: return CpDim.Y;
                case CpDim.Y: return CpDim.Z;
            }
            return CpDim.X;
        }

        /// <summary>
        /// X returns x, Y returns y, and every other value returns z.
        /// </summary>
        [DebuggerStepThrough]
        public static T Select<T>(this CpDim d, T x, T y, T z)
        {
            switch (d)
            {
                case CpDim.X: return x;
                case CpDim.Y: return y;
                default: return z;
            }
        }
    }
}
