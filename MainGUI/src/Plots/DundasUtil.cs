using Dundas.Charting.WinControl;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

using DravoNia.Utility;

namespace ValbeVio.MainGUI.Plots {
    public static class DundasUtil {
        /// <summary>
        /// Saves a copy of the current chart image to memory and returns it as a Bitmap.
        /// </summary>
        public static Bitmap SaveAsImage(this Chart chart) {
            // The stream is not disposed because a GDI+ Bitmap needs its source stream open for as
            // long as the Bitmap lives.
            MemoryStream ms = new MemoryStream();
            chart.SaveAsImage(ms, ImageFormat.Bmp);
            return new Bitmap(ms);
        }

        /// <summary>
        /// Clears anything drawn on a chart
        /// </summary>
        /// <param name="chart"></param>
        /// <param name="preserveSeries">true: clear points but leave empty series. false: remove all series.</param>
        public static void ClearData(Chart chart, bool preserveSeries){
            // A null chart does nothing.
            if (chart == null) return;
            if (preserveSeries){
                for (int i = 0; i < chart.Series.Count; i++)
                    chart.Series[i].Points.Clear();
            }
            else
                chart.Series.Clear();
        }

        #region Comparable values
        public static Point ToPoint(this DataPoint point) {
            return new Point((int)Math.Round(point.XValue), (int)Math.Round(point.YValues[0]));
        }

        public static Point ToPixel(this DataPoint point, ChartArea area) {
            return new Point((int)Math.Round(area.AxisX.ValueToPixelPosition(point.XValue))
                , (int)Math.Round(area.AxisY.ValueToPixelPosition(point.YValues[0])));
        }

        public static PointF[] MapToChartSpace(PointF[] pixels, ChartArea area) {
            PointF[] points = new PointF[pixels.Length];
            for (int i = 0; i < pixels.Length; i++) {
                points[i] = new PointF( (float)area.AxisX.PixelPositionToValue(pixels[i].X)
                                      , (float)area.AxisY.PixelPositionToValue(pixels[i].Y));
            }
            return points;
        }

        public static RectangleF MapToChartSpace(RectangleF pixelRect, ChartArea area) {
            return DrawUtil.Frame(new PointF((float)area.AxisX.PixelPositionToValue(pixelRect.X)
                                           , (float)area.AxisY.PixelPositionToValue(pixelRect.Y))
                                , new PointF((float)area.AxisX.PixelPositionToValue(pixelRect.Right)
                                           , (float)area.AxisY.PixelPositionToValue(pixelRect.Bottom)), 0f);
        }
        #endregion

        public static void RoundAxis(Axis axis) {
            RoundAxis(axis, 0, 0, false);
        }

        /// <summary>
        /// Increases the magnitude of the axis values to have a certain decimal precision
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="p">Precision in decimal points (-1: get to nearest tenth, 2: get to nearest hundredth)</param>
        public static void RoundAxis(Axis axis, int p) {
            RoundAxis(axis, p, 0, false);
        }

        public static void RoundAxis(Axis axis, int p, double d, bool center) {
            double min = axis.Minimum;
            double max = axis.Maximum;
            //convert d to absolute
            d *= (max - min);

            // Round the minimum down and the maximum up, so the range only grows, except where
            // Round leaves a value as it is.
            double OUT = Round(false, axis.Minimum, p, d);
            double OUT2 = Round(true, axis.Maximum, p, d);
            // With center set, when one end stays put, it is pushed out by as much as the other
            // end grew, so the data stays centred. Example: 1..9 with the max rounded up to 10 and
            // the min left at 1 gives 0..10.
            axis.Minimum = (OUT < min || !center) ? OUT : min - (OUT2-max);
            axis.Maximum = (OUT2 > max || !center) ? OUT2 : max + (min-OUT);
        }

        /// <summary>
        /// Rounds x to a specified decimal precision, copying bounds.
        /// </summary>
        /// <param name="UP">Crop to outside or inside</param>
        /// <param name="x">the value to round</param>
        /// <param name="p">precision in number of decimal places: -1 = 0.1, 2 = 0.01</param>
        /// <param name="limit">if x between -limit and limit, return 0.</param>
        /// <returns></returns>
        private static double Round(bool UP, double x, int p, double limit) {
            // A value within limit of zero, on the side that rounding moves towards zero, snaps to
            // 0 itself.
            if (Math.Abs(x) <= limit && (UP ? x <= 0 : x >= 0))
                return 0;
            // precision is 10^p. With p = 2, x = 3.14159 rounded down gives floor(314.159) / 100 =
            // 3.14.
            double precision = Math.Pow(10, p);
            double multiple = x * precision;
            double x2 = UP ? Math.Ceiling(multiple) : Math.Floor(multiple);
            // With a nonzero limit, rounding applies only if it moves x by less than limit;
            // otherwise x comes back unrounded.
            if (limit == 0 || Math.Abs(x2 - multiple) < (limit * precision))
                return x2 / precision;
            return x;
        }

        /// <summary>
        /// Derives a "nice" number of intervals to be used on an axis to keep the text from overlapping and make the axis more readable.
        /// </summary>
        /// <param name="maxCount">The maximum number of intervals allowed. If there is overlap and this is too large, it will be reduced internally.</param>
        /// <param name="maxVal"></param>
        /// <param name="minVal"></param>
        /// <returns></returns>
        public static int GetIntervals(int maxCount, int maxVal, int minVal = 0) {
            // Integer division, so a range that the interval does not divide evenly drops its
            // partial last interval.
            return (maxVal - minVal) / GetInterval(maxCount, maxVal, minVal);
        }

        /// <summary>
        /// Derives a "nice" value to be used as an interval between grid lines drawn on a chart.
        /// </summary>
        /// <param name="maxCount">The maximum number of intervals allowed. If there is overlap and this is too large, it will be reduced internally.</param>
        /// <param name="maxVal"></param>
        /// <param name="minVal"></param>
        /// <returns>The interval; 1 if (min - max) is less than maxCount</returns>
        public static int GetInterval(int maxCount, int maxVal, int minVal = 0) {
            return GetInterval(maxCount, 0, maxVal, minVal);
        }

        /// <param name="maxCount">The maximum number of intervals allowed. If there is overlap and this is too large, it will be reduced internally.</param>
        /// <param name="tolerance">Threshold for allowable remainder of interval margin (max value % interval), as fraction of interval. 0 = no leftover space allowed.</param>
        /// <param name="maxVal"></param>
        /// <param name="minVal"></param>
        /// <returns></returns>
        public static int GetInterval(int maxCount, float tolerance, int maxVal, int minVal = 0) {
            int delta = maxVal - minVal;
            int count = Math.Min(maxCount, delta);
            // Throws when the range is zero or negative, or maxCount is below 1; count is capped
            // at delta so every interval is at least 1 wide.
            if (count < 1 || delta < 1) throw new ArgumentException("Max count and range must be greater than zero");
            // Tries the most intervals first and returns the first size whose overshoot (size *
            // count - delta), as a fraction of size, is within tolerance. Example: delta 10,
            // maxCount 4, tolerance 0: count 4 gives size 3, overshoot 2; count 3 gives size 4,
            // overshoot 2; count 2 gives size 5, overshoot 0, so 5 is returned.
            while (count > 1) {
                int size = (delta + count - 1) / count;
                int mod = size * count - delta;
                if (mod == 0 || (float)mod / (float)size <= tolerance) return size;
                count--;
            }
            // No count above 1 fits, so the whole range becomes one interval.
            return delta;
        }

        /// <summary>
        /// Can be set to:
        /// <br/>1. Minimum
        /// <br/>2. Maximum
        /// <br/>3. Both
        /// </summary>
        /// <param name="axis">The axis to be rounded.</param>
        /// <param name="ends">Axis ends to hook onto the origin.</param>
        /// <param name="tolerance">The threshold of distance between the axis ends and zero within which snapping will occur, as a fraction of the total range.</param>
        /// <returns></returns>
        public static bool SnapToOrigin(Axis axis, Ends ends, double tolerance) {
            bool ret = false;
            double min = axis.Minimum;
            double max = axis.Maximum;
            double threshold = tolerance * (max - min);
            // Only a positive minimum within threshold of zero is lowered to 0; a maximum is
            // raised only when it is negative. Snapping therefore always widens the range.
            if ((ends & Ends.Minimum) != 0 && (min > 0 && Math.Abs(min) <= threshold)) {
                axis.Minimum = 0;
                ret = true;
            }
            if ((ends & Ends.Maximum) != 0 && (max < 0 && Math.Abs(max) <= threshold)) {
                axis.Maximum = 0;
                ret = true;
            }
            return ret;
        }

        public static Range<double> GetPaddedBounds(Range<double> r, double pad, double snap, Range<double> mru = null) {
            if (r.IsInvalidOrInf()) return r;
            // A zero-width range is widened to reach zero: 0 gives -1..1, 5 gives 0..10 and -5
            // gives -10..0.
            if (r.Min.AlmostEqualsRelative(r.Max)) {
                if (r.Min == 0)
                    return new Range<double>(-1, 1);
                return r.Min > 0 ? new Range<double>(0, r.Min*2) : new Range<double>(r.Min*2, 0);
            }
            Range<double> o = r;
            var tiny = double.NaN;
            var log = double.NaN;
            // pad and snap are fractions of the range; values below 0.01 turn that step off.
            if (pad >= 0.01) {
                pad *= r.Extent;
                tiny = pad.RoundDnTens();
                log = Math.Floor(pad / tiny);
                // Step is 1, 2 or 5 times tiny, whichever fits under pad. Example: a pad of 37
                // with tiny 10 gives floor 3 and so a step of 20.
                log = tiny * (log >= 4 ? 5 : log >= 2 ? 2 : 1);
                pad /= 2;
                // The range is inflated by half the pad and rounded to the step. An end left with
                // less than half a pad of room is pushed out one more step.
                o = r.Inflate(pad).RoundIn(log);
                if (r.Min - o.Min < pad)
                    o = o.WithMin(o.Min - log);
                if (o.Max - r.Max < pad)
                    o = o.WithMax(o.Max + log);
            }
            if (snap >= 0.01) {
                snap *= r.Extent;
                // Snap targets are applied in order, so a later match overrides an earlier one.
                // Decade-rounded ends win over the previous bounds in mru, and zero is the target
                // when no pad was computed.
                SnapL(ref o, r, snap, mru.MinOrNaN());
                SnapR(ref o, r, snap, mru.MaxOrNaN());
                SnapL(ref o, r, snap, tiny.IsNumeric() ? r.Min.RoundDn(tiny*10) : 0);
                SnapR(ref o, r, snap, tiny.IsNumeric() ? r.Max.RoundUp(tiny*10) : 0);
            }
            return o;
        }

        private static void SnapL(ref Range<double> u, Range<double> r, double p, double s) {
            // Snaps only when the data minimum lies within p above s, so the data stays inside.
            if (r.Min.Between(s, s + p)) u = u.WithMin(s);
        }

        private static void SnapR(ref Range<double> u, Range<double> r, double p, double s) {
            // Same rule mirrored for the maximum, which must lie within p below s.
            if (r.Max.Between(s - p, s)) u = u.WithMax(s);
        }

        /// <summary>
        /// Resets the scales and tick positions of an axis so that it can be freshly rendered to the chart.
        /// </summary>
        /// <param name="axis"></param>
        public static void ResetIntervals(Axis axis) {
            // NaN bounds and intervals hand scaling back to the chart's automatic choice.
            axis.CustomLabels.Clear();
            axis.Crossing = double.NaN;
            axis.Minimum = double.NaN;
            axis.Maximum = double.NaN;
            axis.IntervalOffset = 0;
            axis.Interval = 0;
            axis.MajorGrid.IntervalOffset = double.NaN;
            axis.MajorGrid.Interval = double.NaN;
            axis.MinorGrid.IntervalOffset = double.NaN;
            axis.MinorGrid.Interval = double.NaN;
            axis.MajorTickMark.IntervalOffset = double.NaN;
            axis.MajorTickMark.Interval = double.NaN;
            axis.MinorTickMark.IntervalOffset = double.NaN;
            axis.MinorTickMark.Interval = double.NaN;
            axis.LabelStyle.IntervalOffset = double.NaN;
            axis.LabelStyle.Interval = double.NaN;
        }

        public static void AddCustomLabel(Axis a, double val) {
            // The label spans one label interval centred on val, so it is drawn at val.
            a.CustomLabels.Add(new CustomLabel(val - a.LabelStyle.Interval/2, val + a.LabelStyle.Interval/2, val.ToString(a.LabelStyle.Format), 0, LabelMark.None));
        }

        #region Duplicating
        public static Series Duplicate(Series series) {
            Series ret = new Series();
            ret.Name = series.Name;
            ret.ChartType = series.ChartType;
            ret.ToolTip = series.ToolTip;
            ret.CustomAttributes = series.CustomAttributes;
            ret.Color = series.Color;
            ret.MarkerBorderColor = series.MarkerBorderColor;
            ret.MarkerColor = series.MarkerColor;
            ret.MarkerStyle = series.MarkerStyle;
            ret.MarkerSize = series.MarkerSize;
            ret.BorderWidth = series.BorderWidth;
            ret.ShadowColor = series.ShadowColor;
            ret.ShadowOffset = series.ShadowOffset;
            ret.ChartArea = series.ChartArea;
            foreach (DataPoint dp in series.Points) 
                ret.Points.Add(dp);
            return ret;
        }

        public static string EscapeChartElementName(string name) {
            // % is doubled before commas become %2C, so an escaped comma can never be mistaken for
            // a literal %.
            return name.Replace("%", "%%").Replace(",", string.Format("%{0:X2}", Char.ConvertToUtf32(",", 0)));
        }

        public static string UnEscapeChartElementName(string name) {
            // Undo in reverse order of EscapeChartElementName so that a doubled %% followed by 2C
            // turns back into %2C rather than a comma.
            return name.Replace(string.Format("%{0:X2}", Char.ConvertToUtf32(",", 0)), ",").Replace("%%", "%");
        }
        #endregion //Duplicating

        #region Debug
        /// <summary>
        /// For debugging.
        /// </summary>
        public static String ToStringEx(this Axis a) {
            if (a.Enabled == AxisEnabled.False)
                return StringUtil.With("{}{} [Disabled]", a.Name, a.Logarithmic ? " [Log]" : "");
            StringBuilder ret = new StringBuilder(StringUtil.With("{}{}{}\nFrom {} To {}\n", a.Name, a.Logarithmic ? " [Log]" : "", a.Margin ? " [Margins On]" : "", a.Minimum, a.Maximum));
            if (a.MajorGrid.Enabled)
                ret.AppendFormat("Grid: From {0} Step {1}\n", a.MajorGrid.IntervalOffset, a.MajorGrid.Interval);
            if (a.MajorTickMark.Enabled)
                ret.AppendFormat("Ticks: From {0} Step {1}\n", a.MajorTickMark.IntervalOffset, a.MajorTickMark.Interval);
            if (a.LabelStyle.Enabled)
                ret.AppendFormat("Labels: From {0} Step {1}\n", a.LabelStyle.IntervalOffset, a.LabelStyle.Interval);

            return ret.ToString();
        }
        #endregion //Debug

        #region Anonymous usage
        /// <summary>
        /// Provides a quick chart for previewing arbitrary values. Handy for <see cref="System.Diagnostics.Debugger"/>.
        /// </summary>
        /// <param name="xVals"></param>
        /// <param name="yVals"></param>
        /// <param name="seriesName"></param>
        /// <returns></returns>
        public static Chart GetQuickChart(double[] xVals, double[] yVals, string seriesName, bool xMinZero = true, bool yMinZero = true){
            Chart chart = new Chart();
            ChartArea area = new ChartArea();
            chart.ChartAreas.Add(area);
            area.AxisX.Minimum = 0;
            area.AxisX.Maximum = 1;
            area.AxisY.Minimum = 0;
            area.AxisY.Maximum = 1;
            // When the arrays are null, empty or of unequal length, the chart keeps the 0..1 axes
            // and holds no series.
            if(yVals != null && yVals.Length > 0 && xVals != null && xVals.Length == yVals.Length) { 
                System.Windows.Point mins, maxes;
                var series = GetQuickSeries(xVals, yVals, seriesName, out mins, out maxes);
                area.AxisX.Minimum = xMinZero ? 0 : mins.X;
                area.AxisX.Maximum = maxes.X;
                area.AxisY.Minimum = yMinZero ? 0 : mins.Y;
                area.AxisY.Maximum = maxes.Y;
                chart.Series.Add(series);
            }
            return chart;
        }

        public static Series GetQuickSeries(double[] xVals, double[] yVals, string seriesName, out System.Windows.Point mins, out System.Windows.Point maxes) {
            Series series = new Series();
            series.Name = seriesName;
            // Start at the opposite extremes so the first point sets both bounds. With no points
            // they stay inverted.
            mins = new System.Windows.Point(Double.MaxValue, Double.MaxValue);
            maxes = new System.Windows.Point(Double.MinValue, Double.MinValue);
            if (xVals != null && yVals != null && xVals.Length == yVals.Length){
                for (int i = 0; i < yVals.Length; i++){
                    series.Points.AddXY(xVals[i], yVals[i]);
                    mins.X = Math.Min(mins.X, xVals[i]);
                    maxes.X = Math.Max(maxes.X, xVals[i]);
                    mins.Y = Math.Min(mins.Y, yVals[i]);
                    maxes.Y = Math.Max(maxes.Y, yVals[i]);
                }
            }
            return series;
        }

        /// <summary>
        /// A Mickey-Mouse technique for setting the intervals such that they fill half the chart area.
        /// </summary>
        /// <param name="chart"></param>
        /// <param name="chartWidth"></param>
        /// <param name="chartHeight"></param>
        public static void SetNiceChartIntervals(Chart chart, int chartWidth, int chartHeight) {
            if (chart != null && chart.ChartAreas.Count > 0) {
                ChartArea area = chart.ChartAreas[0];
                // A zero-width axis is widened by one so that GetNiceInterval does not divide by
                // zero.
                if (area.AxisY.Maximum == area.AxisY.Minimum)
                    area.AxisY.Maximum++;
                if (area.AxisX.Maximum == area.AxisX.Minimum)
                    area.AxisX.Maximum++;
                area.AxisX.Interval = GetNiceInterval(chartWidth, area.AxisX.Maximum - area.AxisX.Minimum);
                area.AxisY.Interval = GetNiceInterval(chartHeight, area.AxisY.Maximum - area.AxisY.Minimum);
            }
        }
        
        /// <summary>
        /// Derives a nice axis interval based on a graph's pixel dimensions and the axis range.
        /// </summary>
        /// <param name="pixelDist"></param>
        /// <param name="axisDist"></param>
        /// <returns></returns>
        public static double GetNiceInterval(double pixelDist, double axisDist) {
            double nt = axisDist;
            // The first candidate giving more than 30 pixels per interval is taken. Example: 300
            // px over a range of 10 gives 2, since 1 yields exactly 30. When none fits, the whole
            // range is one interval.
            double[] nints = { .001, 0.01, 0.1, 0.5, 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 5000, 10000, 50000, 100000, 1000000 };
            for (int i = 0; i < nints.Length; i++) {
                if ((pixelDist / (axisDist / nints[i])) > 30) {
                    nt = nints[i];
                    break;
                }
            }
            return nt;
        }
        #endregion //Anonymous usage
    }

    public class ChartMouseEventArgs : System.Windows.Forms.MouseEventArgs {
        public readonly HitTestResult HTR;

        /// <param name="plot"></param>
        /// <param name="buttons"></param>
        /// <param name="clicks"></param>
        /// <param name="pt">Mouse position relative to chart control.</param>
        /// <param name="delta"></param>
        [System.Diagnostics.DebuggerStepThrough]
        public ChartMouseEventArgs(Plot plot, System.Windows.Forms.MouseButtons buttons, int clicks, Point pt, int delta)
            : base(buttons, clicks, pt.X, pt.Y, delta) {
            // A failed hit test is logged and stands in as an empty HitTestResult, so building the
            // event never throws.
            try {
                HTR = plot.Chart.HitTest(pt.X, pt.Y);
            } catch (Exception e) {
                MainForm.Debug(e);
                HTR = new HitTestResult();
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        public ChartMouseEventArgs(Plot plot, System.Windows.Forms.MouseEventArgs mouse) 
            : this(plot, mouse.Button, mouse.Clicks, mouse.Location, mouse.Delta){ }

        [System.Diagnostics.DebuggerStepThrough]
        public ChartMouseEventArgs(Plot plot) 
            : this(plot, System.Windows.Forms.MouseButtons.None, 0, plot.Chart.PointToClient(System.Windows.Forms.Control.MousePosition), 0) { }

        public override string ToString() {
            return  String.Format("{0} {1}",base.ToString(),HTR.ToString());
        }
    }
}
