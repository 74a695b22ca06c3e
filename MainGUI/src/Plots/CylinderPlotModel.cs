/*
 * Builds a 3D cylinder plot of per-object measurements from the frame's selected fields of view.
 * It gathers the objects, picks three measures (hue, saturation and lightness when HSL mode finds
 * them), and reads one value per object at the guide's current Z and T into PointsInput. The
 * static [Trigger] methods take inputs named after this class's properties and return the types of
 * the read-only Bounds, Points, Aspect and Axis1–3 properties, which only GetValue reads. In
 * Points, X becomes the radius, Y the angle around the axis and Z the height. A selection change
 * in the gallery reloads the objects and measures, and a guide sync reloads the values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using GalaSoft.MvvmLight.Command;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Imaging;
using DravoNia.Utility;
using ValbeVio.Presentation.Support;

namespace ValbeVio.MainGUI.Plots
{
    public sealed class CylinderPlotModel : PropertyReactor, IFrameSynced
    {
        /// <summary>
        /// Tolerance under which CalcAspect treats an aspect value as zero, meaning unknown or
        /// automatic, and over which one aspect counts as larger than another.
        /// </summary>
        internal const double Err = 0.000001;

        public IFrameCursor Guide { get; set; }
        private RecognitionFrame Viewer;
        /// <summary>
        /// Focal plane and time point passed to every value lookup; Sync copies them from the
        /// guide, and until then they are 0.
        /// </summary>
        private int Z, T;
        /// <summary>
        /// Objects to plot, with no two sharing a SampleID; the points keep this order, so index i
        /// of each value array belongs to Objects[i].
        /// </summary>
        private Feature[] Objects = new Feature[0];

        #region XYZ

        public Measure XMeasure { get { return GetValue<Measure>(); } set { SetValue(value); } }
        public Measure YMeasure { get { return GetValue<Measure>(); } set { SetValue(value); } }
        public Measure ZMeasure { get { return GetValue<Measure>(); } set { SetValue(value); } }
        public RelayCommand ShowXMenuCommand { get; set; }
        public RelayCommand ShowYMenuCommand { get; set; }
        public RelayCommand ShowZMenuCommand { get; set; }
        public RelayCommand ResetCameraCommand { get; set; }
        public RelayCommand ResetAxesCommand { get; set; }

        #endregion
        #region Points

        public CpSeriesInput PointsInput
        {
            get { return GetValue<CpSeriesInput>(); }
            set { SetValue(value); }
        }

        public CpSeries Points { get { return GetValue<CpSeries>(); } }

        #endregion
        #region Bounds

        public CpBoundsInput BoundsInput
        {
            get { return GetValue<CpBoundsInput>(); }
            set { SetValue(value); }
        }

        public Rect3D Bounds { get { return GetValue<Rect3D>(); } }

        #endregion
        #region Aspect

        public CpAspectInput AspectInput
        {
            get { return GetValue<CpAspectInput>(); }
            set { SetValue(value); }
        }

        public CpAspect Aspect { get { return GetValue<CpAspect>(); } }

        #endregion
        #region Axes

        public CpRuleInput Axis1Input
        {
            get { return GetValue<CpRuleInput>(); }
            set { SetValue(value); }
        }

        public CpRule Axis1 { get { return GetValue<CpRule>(); } }

        public CpRuleInput Axis2Input
        {
            get { return GetValue<CpRuleInput>(); }
            set { SetValue(value); }
        }

        public CpRule Axis2 { get { return GetValue<CpRule>(); } }

        public CpRuleInput Axis3Input
        {
            get { return GetValue<CpRuleInput>(); }
            set { SetValue(value); }
        }

        public CpRule Axis3 { get { return GetValue<CpRule>(); } }

        #endregion
        #region Misc

        public CpSizes Sizes { get { return GetValue<CpSizes>(); } set { SetValue(value); } }
        public bool IsHslMode { get { return GetValue<bool>(); } set { SetValue(value); } }
        public bool IsHslModeHueOnly { get { return GetValue<bool>(); } set { SetValue(value); } }
        public bool IsOptionsOpen { get { return GetValue<bool>(); } set { SetValue(value); } }

        #endregion

        /// <summary>
        /// Any change to the gallery's FOV selection reloads the objects and re-picks measures
        /// through Reset(true). Measures are chosen after SetObjects, because Find and AutoSelect
        /// search the loaded objects' series.
        /// </summary>
        public CylinderPlotModel(RecognitionFrame rf)
        {
            Viewer = rf;
            Viewer.Gallery.SelectedFovsChanged += (a, b) => { Reset(true); };
            SetObjects();

            using (PropertyChangedScope(true, true))
            {
                IsHslMode = true;
                InitMeasures();

                Sizes = CpSizes.Default;
                Sizes.Points = 8;

                BoundsInput = CpBoundsInput.Default;
                AspectInput = new CpAspectInput(0, 2);
                ResetAxes();

                Viewer.Guide.Add(this);
            }

            // The handler is attached after the setup scope, so the measure assignments in
            // InitMeasures above don't run SetPoints here. Later, any change to one of the three
            // measures reloads the point values.
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyNameMatchesAny(nameof(XMeasure), nameof(YMeasure), nameof(ZMeasure)))
                {
                    SetPoints();
                }
            };
        }

        /// <summary>
        /// Reloads values only for a plain seek with a guide attached. Any other SeekContext leaves
        /// Z, T and the points as they are.
        /// </summary>
        public void Sync(FrameDims dims, SeekContext context)
        {
            if (context != SeekContext.None) return;
            if (Guide == null) return;

            Z = Guide.Z;
            T = Guide.T;

            SetPoints();
        }

        /// <summary>
        /// Empties the object list but keeps the Z and T position; with measures true, the axes are
        /// chosen again before the empty data is loaded.
        /// </summary>
        public void Clear(bool measures = true)
        {
            Objects = new Feature[0];
            if (measures) InitMeasures();
            SetPoints();
        }

        /// <summary>
        /// Reloads objects from the current FOV selection and recomputes points, with notify
        /// deciding whether the scope raises change notifications.
        /// </summary>
        public void Reset(bool measures = false, bool notify = true)
        {
            SetObjects();
            if (measures) InitMeasures();

            using (PropertyChangedScope(notify, true))
            {
                SetPoints();
            }
        }

        /// <summary>
        /// Collects the objects of every selected FOV, falling back to just the active FOV when
        /// nothing is selected. An object whose SampleID was already seen is skipped, so the first
        /// FOV in the selection that holds a sample wins.
        /// </summary>
        private void SetObjects()
        {
            var selFovs = Viewer.SelectedFovs;
            if (selFovs.Count == 0) selFovs = Viewer.ActiveFov.Wrap();
            var list = new List<Feature>();
            // Seeding the set with int.MinValue makes set.Add fail for any object carrying that
            // SampleID, so such objects are never plotted.
            var set = new HashSet<int> { int.MinValue };

            foreach (var fov in selFovs)
            {
                foreach (var obj in fov.Objects)
                {
                    if (set.Add(obj.SampleID))
                    {
                        list.Add(obj);
                    }
                }
            }

            Objects = list.ToArray();
        }

        /// <summary>
        /// Chooses the three axis measures in order X, Y, Z, each later pick excluding earlier ones
        /// by name. For example, if no measure is set and HSL search finds nothing, X takes the
        /// first eligible measure, Y the next one with a different name, and Z a third.
        /// </summary>
        private void InitMeasures()
        {
            // MEASURE_NONE is folded to null so the HSL search and the auto-pick below treat an
            // unset axis the same as a missing one.
            var x = XMeasure == FlowPlot.MEASURE_NONE ? null : XMeasure;
            var y = YMeasure == FlowPlot.MEASURE_NONE ? null : YMeasure;
            var z = ZMeasure == FlowPlot.MEASURE_NONE ? null : ZMeasure;

            if (IsHslMode)
            {
                x = Find("Dominant Saturation", x);
                y = Find("Dominant Hue", y);
                z = Find("Dominant Lightness", z);
            }

            // If HSL Find returned null while the old measure was a real one, AutoSelect hands
            // that old measure back unchanged; only an unset axis triggers a search. Each pick
            // excludes the values the other two axes hold at that moment.
            x = x ?? AutoSelect(XMeasure, y, z);
            y = y ?? AutoSelect(YMeasure, x, z);
            z = z ?? AutoSelect(ZMeasure, x, y);

            XMeasure = x;
            YMeasure = y;
            ZMeasure = z;
        }

        /// <summary>
        /// Case-insensitive substring match: keeps current if its name already contains the key.
        /// Otherwise it returns the first measure name, scanning objects in order, that contains
        /// the key and has registered info. Null when nothing matches or there are no objects.
        /// </summary>
        private Measure Find(string key, Measure current)
        {
            key = key.ToUpper();

            if (current != null && current.Name.ToUpper().Contains(key))
            {
                return current;
            }
            else if (!Objects.IsNullOrEmpty())
            {
                foreach (var obj in Objects)
                {
                    foreach (var name in DataManager.Instance.GetSeriesMeasures(obj.SampleID))
                    {
                        if (name.ToUpper().Contains(key))
                        {
                            var found = DataManager.Instance.GetInfo(name);

                            if (found != null)
                            {
                                return found;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns current untouched unless it is null or MEASURE_NONE. In that case it returns the
        /// first series measure with info that isn't a per-FOV measure and whose name isn't in
        /// exclude, or MEASURE_NONE if none qualifies.
        /// </summary>
        private Measure AutoSelect(Measure current, params Measure[] exclude)
        {
            current = current ?? FlowPlot.MEASURE_NONE;

            if (current == FlowPlot.MEASURE_NONE && !Objects.IsNullOrEmpty())
            {
                var names = exclude.Where(i => i != null).Select(i => i.Name).ToArray();

                foreach (var obj in Objects)
                {
                    foreach (var name in DataManager.Instance.GetSeriesMeasures(obj.SampleID))
                    {
                        var info = DataManager.Instance.GetInfo(name);

                        if (info != null && !info.ForFovs && !name.In(names))
                        {
                            return info;
                        }
                    }
                }
            }
            
            return current;
        }

        /// <summary>
        /// Builds the point input from the three measures; if any axis is unset, or any axis range
        /// is NaN or infinite, the plot gets the empty default input instead.
        /// </summary>
        private void SetPoints()
        {
            AspectInput.Calibration = 0; // reset to Unknown prior to retrieving data
            var ptsX = RetrieveData(XMeasure, Z, T, Objects);
            var ptsY = RetrieveData(YMeasure, Z, T, Objects);
            var ptsZ = RetrieveData(ZMeasure, Z, T, Objects);
            var ptsI = CpSeriesInput.Default;

            if (ptsX != null && ptsY != null && ptsZ != null)
            {
                ptsI = new CpSeriesInput(Colors.Red, Objects, ptsX, ptsY, ptsZ);

                if (ptsI.Stats.IsEmpty) // bounds of NaN/-Inf/+Inf/undefined not allowed
                {
                    ptsI = CpSeriesInput.Default;
                }
            }

            PointsInput = ptsI;
        }

        /// <summary>
        /// One value per object, taken at the given plane and time. Null for an unset measure,
        /// which SetPoints reads as no data.
        /// </summary>
        private static double[] RetrieveData(Measure meas, int z, int t, Feature[] objs)
        {
            if (meas == null || meas == FlowPlot.MEASURE_NONE)
            {
                return null;
            }
            else
            {
                var data = new double[objs.Length];

                for (int i = 0; i < objs.Length; i++)
                {
                    data[i] = DataManager.Instance.GetValueAt(meas.Name, objs[i].SampleID, z, t);
                }

                return data;
            }
        }

        /// <summary>
        /// Restores the three default rules: a plain segment along Y at the X and Z maxima, a
        /// bottom X scale of 3 steps at minimum Z, and a Y scale of 8 steps at maximum X and
        /// minimum Z. Both scales carry marks, labels and crossings.
        /// </summary>
        public void ResetAxes()
        {
            Axis1Input = new CpRuleInput
            {
                Name = "Top",
                IsEnabled = true,
                Dimension = CpDim.Y,
                X = MAX,
                Z = MAX,
                End = MAX,
                Parts = CpRuleParts.Segment,
            };

            Axis2Input = new CpRuleInput
            {
                Name = "Bottom",
                IsEnabled = true,
                Dimension = CpDim.X,
                End = MAX,
                Z = MIN,
                StepCount = 3,
                Parts = CpRuleParts.Marks | CpRuleParts.Labels | CpRuleParts.Crossings,
                CrossingDimension = CpDim.Y,
            };

            Axis3Input = new CpRuleInput
            {
                Name = "Custom",
                IsEnabled = true,
                Dimension = CpDim.Y,
                X = MAX,
                Z = MIN,
                End = MAX,
                StepCount = 8,
                Parts = CpRuleParts.Marks | CpRuleParts.Labels | CpRuleParts.Crossings,
                CrossingDimension = CpDim.X,
            };
        }

        /// <summary>
        /// Offsets pinned to the vessel's minimum and maximum; as static fields they are set before
        /// any instance constructor runs ResetAxes, even though they are declared after it.
        /// </summary>
        private static readonly IntervalOffset MIN = new IntervalOffset { Alignment = IntervalAlignment.VesselMin };
        private static readonly IntervalOffset MAX = new IntervalOffset { Alignment = IntervalAlignment.VesselMax };

        /// <summary>
        /// Each axis range comes from BoundsInput given the data's min–max range and the HSL flag;
        /// when GetX, GetY or GetZ returns null the axis uses Range.GetUnitRange. Rect3D is built
        /// from each range's Min and Extent.
        /// </summary>
        [Trigger]
        private static Rect3D CalcBounds(
            CpBoundsInput BoundsInput, 
            CpSeriesInput PointsInput, 
            bool          IsHslMode)
        {
            var x = BoundsInput.GetX(PointsInput.Stats.XR, IsHslMode) ?? Range<double>.GetUnitRange();
            var y = BoundsInput.GetY(PointsInput.Stats.YR, IsHslMode) ?? Range<double>.GetUnitRange();
            var z = BoundsInput.GetZ(PointsInput.Stats.ZR, IsHslMode) ?? Range<double>.GetUnitRange();
            return new Rect3D(x.Min, y.Min, z.Min, x.Extent, y.Extent, z.Extent);
        }

        /// <summary>
        /// Maps every point into cylinder coordinates: u (normalized X) is the radius and v
        /// (normalized Y) the fraction of a full turn. z (normalized Z) is the height. Example: v =
        /// 0.25 gives h = π/2, so the point lies at (0, −u, z).
        /// </summary>
        [Trigger]
        private static CpSeries CalcPoints(
            CpSeriesInput PointsInput, 
            Rect3D        Bounds, 
            bool          IsHslMode,
            bool          IsHslModeHueOnly)
        {
            var bl   = Bounds.Location;
            var max  = Bounds.GetMax();
            var cpts = new CpSeries { Input = PointsInput };

            cpts.Coords = new Point3D[PointsInput.Count];
            cpts.Colors = new Color[PointsInput.Count];

            for (int i = 0; i < cpts.Coords.Length; i++)
            {
                var u = Normalize(PointsInput.X[i], bl.X, max.X);
                var v = Normalize(PointsInput.Y[i], bl.Y, max.Y);
                var h = v * Math.PI * 2;
                var z = Normalize(PointsInput.Z[i], bl.Z, max.Z);

                cpts.Coords[i] = new Point3D(
                    u * Math.Cos(h),
                    u * -Math.Sin(h),
                    z);
                // In HSL mode the colour uses v as hue, u as saturation and z as lightness.
                // Hue-only mode fixes saturation at 1 and lightness at 0.5. A NaN in any of u, v
                // or z makes the sum non-numeric, so that point keeps the series colour.
                cpts.Colors[i] = IsHslMode && (u + v + z).IsNumeric() ? 
                                 WPFUtil.ColorTranslate(ImageUtil.ConvertHslToRgb(v, IsHslModeHueOnly ? 1 : u, IsHslModeHueOnly ? 0.5 : z)) : 
                                 PointsInput.Color;
            }

            return cpts;
        }

        /// <summary>
        /// Works out the Z-to-X stretch for display. With no known data aspect, the view aspect (1
        /// when automatic) is used and the vessel equals Bounds. Otherwise, for example,
        /// calibration 2 with SizeZ = SizeX and a view of 1 gives dataZ 2 &gt; 1. So dataX = 0.5
        /// and dataZ = 1, and the vessel's X size doubles while Z keeps viewZ / dataZ = 1.
        /// </summary>
        [Trigger]
        private static CpAspect CalcAspect(
            CpAspectInput AspectInput,
            Rect3D        Bounds)
        {
            var viewZ = AspectInput.IsViewAuto ? 0 : AspectInput.View;
            var dataZ = AspectInput.IsDataAuto ? AspectInput.Calibration : AspectInput.Data;
            var dataX = 1.0;

            if (dataZ < Err) // unknown/invalid data aspect
            {
                if (viewZ < Err)
                {
                    viewZ = 1.0;
                }

                dataZ = viewZ;
            }
            else // known data aspect
            {
                // A known data aspect is rescaled by the bounds' Z-to-X size ratio.
                dataZ *= Bounds.SizeZ / Bounds.SizeX;

                if (viewZ < Err)
                {
                    viewZ = dataZ; // view = "Data"
                }
                else if (dataZ > viewZ + Err)
                {
                    dataX = viewZ / dataZ;
                    dataZ = viewZ;
                }
            }

            // Rect3D is a struct, so vessel is a copy and the resizing below leaves Bounds
            // unchanged.
            var vessel = Bounds;

            vessel.SizeX /= dataX;
            vessel.SizeZ *= viewZ / dataZ;

            return new CpAspect
            {
                Input  = AspectInput,
                Bounds = Bounds,
                Vessel = vessel,
                ViewZ  = viewZ,
                DataZ  = dataZ,
                DataX  = dataX,
            };
        }

        [Trigger]
        private static CpRule CalcAxis1(
            CpRuleInput Axis1Input,
            CpSeriesInput PointsInput,
            CpAspect Aspect)
        {
            return CalcRule(Axis1Input, PointsInput.Stats, Aspect);
        }

        [Trigger]
        private static CpRule CalcAxis2(
            CpRuleInput Axis2Input,
            CpSeriesInput PointsInput,
            CpAspect Aspect)
        {
            return CalcRule(Axis2Input, PointsInput.Stats, Aspect);
        }

        [Trigger]
        private static CpRule CalcAxis3(
            CpRuleInput Axis3Input,
            CpSeriesInput PointsInput,
            CpAspect Aspect)
        {
            return CalcRule(Axis3Input, PointsInput.Stats, Aspect);
        }

        /// <summary>
        /// Places a rule: U and V are its normalized positions in the two dimensions after
        /// Dimension, taken from the X, Y, Z offsets. Its start comes from the offset along its own
        /// dimension and its end from End, both normalized to the bounds range. The tick interval
        /// is normalized against 0..extent.
        /// </summary>
        private static CpRule CalcRule(CpRuleInput input, Stats3D stats, CpAspect Aspect)
        {
            var rule = new CpRule { Input = input };

            double x = GetCoord(input.X, stats.X, Aspect.Bounds.GetX(), Aspect.Vessel.GetX());
            double y = GetCoord(input.Y, stats.Y, Aspect.Bounds.GetY(), Aspect.Vessel.GetY());
            double z = GetCoord(input.Z, stats.Z, Aspect.Bounds.GetZ(), Aspect.Vessel.GetZ());
            rule.U = input.Dimension.Next().Select(x, y, z);
            rule.V = input.Dimension.Next().Next().Select(x, y, z);

            var vs = input.Dimension.Select(stats.X, stats.Y, stats.Z);
            var br = input.Dimension.Select(Aspect.Bounds.GetX(), Aspect.Bounds.GetY(), Aspect.Bounds.GetZ());
            var vr = input.Dimension.Select(Aspect.Vessel.GetX(), Aspect.Vessel.GetY(), Aspect.Vessel.GetZ());

            double step = input.Step;

            if (input.IsStepAuto)
            {
                // An automatic step splits the bounds extent into StepCount parts, rounded to a
                // 1-2-5 value when End uses rounding.
                step = Fit(input.StepCount, br.Extent, input.End.Rounding != IntervalRounding.None);
            }

            double min = input.Dimension.Select(input.X, input.Y, input.Z).Calc(vs, br, vr, step);
            double max = input.End.Calc(vs, br, vr, step);

            // A non-positive or NaN step, such as Fit's result for an out-of-range count, gives a
            // range with max = min and an interval of twice the extent.
            var vals = step > 0 ? new Range<double>(min, max, step) : new Range<double>(min, min, br.Extent * 2);
            rule.Range = new Range<double>(Normalize(vals.Min, br), Normalize(vals.Max, br), Normalize(vals.Interval, 0, br.Extent));
            return rule;
        }

        private static double GetCoord(IntervalOffset offset, Statistics stats, Range<double> bounds, Range<double> vessel)
        {
            var v = offset.Calc(stats, bounds, vessel);
            return Normalize(v, bounds);
        }

        /// <summary>
        /// Divides x into steps parts when steps is within Between(1, 100). With rounding, the
        /// quotient of x by tens is floored and snapped to 1, 2 or 5 times tens: a quotient of 3
        /// gives 2 × tens, and 7 gives 5 × tens. Any other step count returns NaN.
        /// </summary>
        private static double Fit(int steps, double x, bool rounded)
        {
            if ((steps).Between(1, 100))
            {
                x /= steps;

                if (rounded)
                {
                    var tens = x.RoundDnTens();
                    x = Math.Floor(x / tens);
                    return tens * (x >= 4 ? 5 : x >= 2 ? 2 : 1);
                }

                return x;
            }

            return double.NaN;
        }

        private static double Normalize(double x, Range<double> bounds)
        {
            return Normalize(x, bounds.Min, bounds.Max);
        }

        /// <summary>
        /// Passes x through MathUtil.GetLerp against min..max, then through MathUtil.Clamp.
        /// </summary>
        private static double Normalize(double x, double min, double max)
        {
            return MathUtil.Clamp(MathUtil.GetLerp(x, min, max));
        }
    }

    /// <summary>
    /// Holds one Statistics per axis; the XR, YR and ZR ranges are rebuilt from their Min and Max
    /// on every read.
    /// </summary>
    public sealed class Stats3D
    {
        public Statistics X, Y, Z;
        public Range<double> XR { get { return new Range<double>(X.Min, X.Max); } }
        public Range<double> YR { get { return new Range<double>(Y.Min, Y.Max); } }
        public Range<double> ZR { get { return new Range<double>(Z.Min, Z.Max); } }
        /// <summary>
        /// True when any one axis range is invalid or infinite, which is how SetPoints rejects
        /// unplottable data.
        /// </summary>
        public bool IsEmpty { get { return XR.IsInvalidOrInf() || YR.IsInvalidOrInf() || ZR.IsInvalidOrInf(); } }

        public Stats3D()
        {
            X = Statistics.Empty;
            Y = Statistics.Empty;
            Z = Statistics.Empty;
        }

        public Stats3D(double[] x, double[] y, double[] z)
        {
            X = new Statistics(x, false);
            Y = new Statistics(y, false);
            Z = new Statistics(z, false);
        }

        /// <summary>
        /// points is enumerated three times, once per axis.
        /// </summary>
        public Stats3D(IEnumerable<Point3D> points)
        {
            X = new Statistics(points.Select(p => p.X), false);
            Y = new Statistics(points.Select(p => p.Y), false);
            Z = new Statistics(points.Select(p => p.Z), false);
        }

        public static Stats3D Empty { get { return new Stats3D(); } }
    }

    /// <summary>
    /// Values for one series: X, Y and Z hold one entry per object in Objects. The default instance
    /// has null arrays, a Count of 0 and empty stats.
    /// </summary>
    public sealed class CpSeriesInput
    {
        public Color Color;
        public Feature[] Objects;
        public double[] X, Y, Z;
        public int Count { get { return X != null ? X.Length : 0; } }
        public Stats3D Stats = Stats3D.Empty;

        public CpSeriesInput() { }

        public CpSeriesInput(Color color, Feature[] objs, double[] x, double[] y, double[] z)
        {
            this.Color = color;
            this.Objects = objs;
            this.X = x;
            this.Y = y;
            this.Z = z;
            // Stats are computed once here from the arrays passed in. The arrays are kept by
            // reference, so changing their contents later leaves Stats out of date.
            this.Stats = new Stats3D(x, y, z);
        }

        public static CpSeriesInput Default { get { return new CpSeriesInput(); } }
    }
}
