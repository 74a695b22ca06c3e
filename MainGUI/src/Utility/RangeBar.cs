/*
 * Holds two values inside a total range and keeps totalMinimum ≤ rangeMinimum ≤ rangeMaximum ≤
 * totalMaximum through its setters and Clamp. ToPixel and ToValue convert between values and
 * pixels along the bar, leaving Margin0 pixels at each end. OnPaint uses them to draw the bar in
 * three coloured segments with the two marks and ticks. A mouse press picks the nearer mark, and
 * moves with the left button drag it through MoveMark, which snaps to StepSize and is the only
 * place RangeChanging is raised.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// A bar over a total range [TotalMinimum, TotalMaximum] with two marks that select a sub range
    /// [RangeMinimum, RangeMaximum]. Dragging a mark moves it in steps of StepSize and raises
    /// RangeChanging; tick marks divide the bar into TickMarkIntervals parts.
    /// </summary>
    public class RangeBar : UserControl
    {
        /// <summary>
        /// Defaults: total range 0..10, selecting all of it, step 1. dragging is None unless a
        /// mouse press is in progress.
        /// </summary>
        private double totalMinimum = 0, totalMaximum = 10, rangeMinimum = 0, rangeMaximum = 10, stepSize = 1;
        private ActiveMarkType dragging = ActiveMarkType.None;

        public event EventHandler RangeChanging;

        public RangeBar()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            HeightOfBar = 6;
            HeightOfMark = 20;
            HeightOfTick = 2;
            TickMarkIntervals = 5;
            InnerColor = Color.Black;
            LowerColor = Color.Gray;
            UpperColor = Color.Gray;
        }

        [DefaultValue(0D)]
        public double TotalMinimum
        {
            get { return totalMinimum; }
            // The other total bound is pushed along so the total range never inverts, and Clamp
            // then pulls the selection back inside.
            set { totalMinimum = value; if (totalMaximum < value) totalMaximum = value; Clamp(); Invalidate(); }
        }

        [DefaultValue(10D)]
        public double TotalMaximum
        {
            get { return totalMaximum; }
            set { totalMaximum = value; if (totalMinimum > value) totalMinimum = value; Clamp(); Invalidate(); }
        }

        public double RangeMinimum
        {
            get { return rangeMinimum; }
            // The value is clamped into the total range, and the upper mark is pushed up if
            // needed. With total 0..10 and range 2..4, setting 15 gives 10..10.
            set { rangeMinimum = Math.Max(totalMinimum, Math.Min(value, totalMaximum)); if (rangeMaximum < rangeMinimum) rangeMaximum = rangeMinimum; Invalidate(); }
        }

        public double RangeMaximum
        {
            get { return rangeMaximum; }
            set { rangeMaximum = Math.Max(totalMinimum, Math.Min(value, totalMaximum)); if (rangeMinimum > rangeMaximum) rangeMinimum = rangeMaximum; Invalidate(); }
        }

        /// <summary>
        /// The marks move in multiples of this from TotalMinimum; 0 or less moves them freely.
        /// </summary>
        public double StepSize
        {
            get { return stepSize; }
            // Snapping applies only to mouse dragging in ToValue. Values set through the
            // properties are not rounded to the step.
            set { stepSize = value; }
        }

        public RangeBarOrientation Orientation { get; set; }
        public TopBottomOrientation ScaleOrientation { get; set; }
        public int HeightOfBar { get; set; }
        public int HeightOfMark { get; set; }
        public int HeightOfTick { get; set; }
        public int TickMarkIntervals { get; set; }
        public int TickOffset { get; set; }
        public bool ShowValue { get; set; }
        public Color InnerColor { get; set; }
        public Color LowerColor { get; set; }
        public Color UpperColor { get; set; }

        /// <summary>
        /// Selects [lower, upper] without raising RangeChanging.
        /// </summary>
        public void SelectRange(int lower, int upper)
        {
            // Either argument order works. Because this goes through the setters, values are
            // clamped, and no RangeChanging is raised.
            RangeMinimum = Math.Min(lower, upper);
            RangeMaximum = Math.Max(lower, upper);
        }

        private void Clamp()
        {
            // Clamping the lower mark first lets the upper mark be bounded below by the already
            // clamped lower one.
            rangeMinimum = Math.Max(totalMinimum, Math.Min(rangeMinimum, totalMaximum));
            rangeMaximum = Math.Max(rangeMinimum, Math.Min(rangeMaximum, totalMaximum));
        }

        private bool Vertical { get { return Orientation == RangeBarOrientation.Vertical; } }

        /// <summary>
        /// The usable pixel length, never below 1, so ToValue never divides by zero on a tiny
        /// control.
        /// </summary>
        private int Length { get { return Math.Max(1, (Vertical ? Height : Width) - 2 * Margin0); } }

        private const int Margin0 = 6;

        /// <summary>
        /// With total 0..10 and width 112, Length is 100, so value 2.5 gives 6 + 25 = 31. An empty
        /// total range maps everything to Margin0.
        /// </summary>
        private int ToPixel(double value)
        {
            double span = totalMaximum - totalMinimum;
            double f = span <= 0 ? 0 : (value - totalMinimum) / span;
            return Margin0 + (int)Math.Round(f * Length);
        }

        /// <summary>
        /// The pixel is clamped onto the bar, scaled to a value and rounded to a multiple of
        /// stepSize from totalMinimum. Pixel 34 with Length 100 over 0..10 gives 2.8, which step 1
        /// turns into 3.
        /// </summary>
        private double ToValue(int pixel)
        {
            double f = Math.Max(0, Math.Min(1, (pixel - Margin0) / (double)Length));
            double value = totalMinimum + f * (totalMaximum - totalMinimum);
            if (stepSize > 0)
                value = totalMinimum + Math.Round((value - totalMinimum) / stepSize) * stepSize;
            return Math.Max(totalMinimum, Math.Min(totalMaximum, value));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            // The size across the bar, which depends on orientation, so the bar and marks can be
            // centred in it.
            int across = Vertical ? Width : Height;
            int barTop = (across - HeightOfBar) / 2;
            int lo = ToPixel(rangeMinimum), hi = ToPixel(rangeMaximum);
            using (Brush lower = new SolidBrush(LowerColor))
            using (Brush inner = new SolidBrush(InnerColor))
            using (Brush upper = new SolidBrush(UpperColor))
            using (Pen tick = new Pen(ForeColor))
            {
                // The three segments below, inside and above the selection meet at lo and hi;
                // FillAlong draws nothing for a segment whose end is before its start.
                FillAlong(g, lower, Margin0, lo, barTop, HeightOfBar);
                FillAlong(g, inner, lo, hi, barTop, HeightOfBar);
                FillAlong(g, upper, hi, Margin0 + Length, barTop, HeightOfBar);
                int markTop = (across - HeightOfMark) / 2;
                // Each mark is a 4-pixel-wide strip centred on its value.
                FillAlong(g, Brushes.DimGray, lo - 2, lo + 2, markTop, HeightOfMark);
                FillAlong(g, Brushes.DimGray, hi - 2, hi + 2, markTop, HeightOfMark);
                if (TickMarkIntervals > 0)
                {
                    // Ticks go above the marks for Top and below them otherwise, TickOffset pixels
                    // away.
                    int tickAt = ScaleOrientation == TopBottomOrientation.Top ? markTop - TickOffset - HeightOfTick : markTop + HeightOfMark + TickOffset;
                    for (int i = 0; i <= TickMarkIntervals; i++)
                    {
                        // TickMarkIntervals + 1 evenly spaced ticks span the bar. Length 100 with
                        // 5 intervals puts them at 6, 26, 46, 66, 86, 106.
                        int p = Margin0 + Length * i / TickMarkIntervals;
                        if (Vertical)
                            g.DrawLine(tick, tickAt, p, tickAt + HeightOfTick, p);
                        else
                            g.DrawLine(tick, p, tickAt, p, tickAt + HeightOfTick);
                    }
                }
            }
            if (ShowValue)
                TextRenderer.DrawText(g, string.Format("{0} - {1}", rangeMinimum, rangeMaximum), Font, ClientRectangle, ForeColor, TextFormatFlags.Right | TextFormatFlags.Top);
        }

        /// <summary>
        /// from and to run along the bar and top and thickness across it; a vertical bar swaps the
        /// x and y roles.
        /// </summary>
        private void FillAlong(Graphics g, Brush b, int from, int to, int top, int thickness)
        {
            if (to < from)
                return;
            if (Vertical)
                g.FillRectangle(b, top, from, thickness, to - from);
            else
                g.FillRectangle(b, from, top, to - from, thickness);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            int p = Vertical ? e.Y : e.X;
            // Ties go to the lower mark, so when both marks sit together a press moves the lower
            // one. The chosen mark jumps to the pressed point at once.
            dragging = Math.Abs(p - ToPixel(rangeMinimum)) <= Math.Abs(p - ToPixel(rangeMaximum)) ? ActiveMarkType.Left : ActiveMarkType.Right;
            MoveMark(p);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Only moves with the left button held continue the drag.
            if (dragging != ActiveMarkType.None && e.Button == MouseButtons.Left)
                MoveMark(Vertical ? e.Y : e.X);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            dragging = ActiveMarkType.None;
        }

        private void MoveMark(int pixel)
        {
            // Each mark stops at the other, so dragging the lower mark past the upper one leaves
            // them equal instead of swapping.
            double value = ToValue(pixel);
            if (dragging == ActiveMarkType.Left)
                rangeMinimum = Math.Min(value, rangeMaximum);
            else if (dragging == ActiveMarkType.Right)
                rangeMaximum = Math.Max(value, rangeMinimum);
            else
                return;
            Invalidate();
            if (RangeChanging != null)
                RangeChanging(this, EventArgs.Empty);
        }
    }
}
