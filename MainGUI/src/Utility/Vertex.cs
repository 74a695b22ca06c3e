/*
 * Draws a point marker as a square, circle or diamond path built once around the origin, with side
 * or diameter dia. Drawing, hit testing and region building then scale that path by GetSizeScaling
 * and move it to (x, y). Bounds are cached for one scale at a time; changes to position, size,
 * outline or selection reset cachedBoundsScale to -1 so the next GetBounds recomputes them.
 * UpdateGraphicsPath must run after the anchor style, width or visibility changes, and it drops
 * the path while the vertex is invisible. Cleanup disposes the path and Resurrect rebuilds it.
 */
using System;

using Point2D = System.Drawing.Point;
using PointF2D = System.Drawing.PointF;
using SizeF2D = System.Drawing.SizeF;
using RectF2D = System.Drawing.RectangleF;
using Rectangle2D = System.Drawing.Rectangle;
using Color2D = System.Drawing.Color;
using Pen2D = System.Drawing.Pen;
using Brush2D = System.Drawing.Brush;
using SolidBrush2D = System.Drawing.SolidBrush;
using LinearGradientBrush2D = System.Drawing.Drawing2D.LinearGradientBrush;
using GraphicsPath2D = System.Drawing.Drawing2D.GraphicsPath;
using Graphics2D = System.Drawing.Graphics;

namespace ValbeVio.MainGUI.Utility
{
    public class Vertex : DrawingBase
    {
        /// <summary>
        /// One default serves as both outline color and fill color.
        /// </summary>
        protected static readonly Color2D DefaultColor = Color2D.Blue;

        //================================================================================
        #region Constructors / Cleanup
        //--------------------------------------------------------------------------------

        public Vertex()
        {
        }

        public Vertex(float x, float y)
        {
            this.x = x;
            this.y = y;
            UpdateGraphicsPath();
        }

        public Vertex(Point2D location) :
            this(location.X, location.Y)
        {
        }

        public Vertex(PointF2D location) :
            this(location.X, location.Y)
        {
        }

        public Vertex(float x, float y, AnchorStyle anchorStyle)
        {
            this.x = x;
            this.y = y;
            this.anchorStyle = anchorStyle;
            UpdateGraphicsPath();
        }

        public Vertex(PointF2D location, AnchorStyle anchorStyle) :
            this(location.X, location.Y, anchorStyle)
        {
        }

        public Vertex(float x, float y, AnchorStyle anchorStyle, int width)
        {
            this.x = x;
            this.y = y;
            this.anchorStyle = anchorStyle;
            this.dia = width;
            UpdateGraphicsPath();
        }

        public Vertex(PointF2D location, AnchorStyle anchorStyle, int width) :
            this(location.X, location.Y, anchorStyle, width)
        {
        }

        public Vertex(float x, float y, AnchorStyle anchorStyle, int width, Color2D color)
        {
            this.x = x;
            this.y = y;
            this.anchorStyle = anchorStyle;
            this.dia = width;
            this.color = color;
            UpdateGraphicsPath();
        }

        public Vertex(float x, float y, AnchorStyle anchorStyle, int width, Color2D color, bool fill)
        {
            this.x = x;
            this.y = y;
            this.anchorStyle = anchorStyle;
            this.dia = width;
            this.color = color;
            this.Fill = fill;
            UpdateGraphicsPath();
        }

        public Vertex(PointF2D location, AnchorStyle anchorStyle, int width, Color2D color) :
            this(location.X, location.Y, anchorStyle, width, color)
        {
        }

        public Vertex(PointF2D location, AnchorStyle anchorStyle, int width, Color2D color, bool fill) :
            this(location.X, location.Y, anchorStyle, width, color, fill)
        {
        }

        /// <summary>
        /// Takes the position from location and every style field from style. A null style keeps
        /// the defaults.
        /// </summary>
        public Vertex(PointF2D location, Vertex style)
        {
            this.x = location.X;
            this.y = location.Y;
            CopyStyle(style);
            UpdateGraphicsPath();
        }

        public Vertex(Vertex source) :
            this()
        {
            // A null source leaves x and y at NaN, which keeps Visible false, so no path is built.
            if (source == null)
                return;
            this.x = source.x;
            this.y = source.y;
            CopyStyle(source);
            UpdateGraphicsPath();
        }

        protected override void Cleanup()
        {
            // Errors from disposing the path are swallowed so that base cleanup still runs.
            try
            {
                if (graphicsPath != null)
                {
                    graphicsPath.Dispose();
                    graphicsPath = null;
                }
            }
            catch { }
            base.Cleanup();
        }

        public override void Resurrect()
        {
            // Only a disposed vertex is revived; its path is rebuilt because Cleanup set it to
            // null.
            if (!IsDisposed)
                return;
            base.Resurrect();
            UpdateGraphicsPath();
        }

        //--------------------------------------------------------------------------------
        #endregion //Constructors / Cleanup

        //================================================================================
        #region Properties
        //--------------------------------------------------------------------------------

        protected float x = Single.NaN, y = Single.NaN;
        /// <summary>
        /// Coordinates start as NaN, which keeps the vertex invisible until a position is given.
        /// The path is centered on the origin, so moving the vertex only needs the cached bounds
        /// reset.
        /// </summary>
        public float X
        {
            get { return x; }
            set {
                if (value == x)
                    return;
                x = value;
                cachedBoundsScale = -1f;
            }
        }
        public float Y
        {
            get { return y; }
            set
            {
                if (value == y)
                    return;
                y = value;
                cachedBoundsScale = -1f;
            }
        }
        /// <summary>
        /// Unlike X and Y, this rebuilds the path, which also resets the cached bounds. A vertex
        /// moved off NaN coordinates therefore gets a path to draw.
        /// </summary>
        public PointF2D Location
        {
            get { return new PointF2D(x, y); }
            set {
                if (value.X == x && value.Y == y)
                    return;
                x = value.X;
                y = value.Y;
                UpdateGraphicsPath();
            }
        }

        public AnchorStyle AnchorStyle
        {
            get { return anchorStyle; }
            set
            {
                if (value == anchorStyle)
                    return;
                anchorStyle = value;
                UpdateGraphicsPath();
            }
        }

        protected int dia = 6;
        /// <summary>
        /// dia is both the square or diamond span and the circle diameter, in unscaled pixels, and
        /// must be at least 1.
        /// </summary>
        public int Width
        {
            get { return dia; }
            set
            {
                if (value < 1)
                    throw new ArgumentOutOfRangeException("Width", value, "Width must be greather than or equal to 1.");
                if (value == dia)
                    return;
                dia = value;
                UpdateGraphicsPath();
            }
        }

        public System.Drawing.Size Size
        {
            get { return new System.Drawing.Size(dia, dia); }
        }

        protected int lineWidth = 1;
        /// <summary>
        /// Zero is accepted but stored as 1, so the outline is never thinner than one pixel before
        /// constraining.
        /// </summary>
        public int OutlineWidth
        {
            get { return lineWidth; }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("OutlineWidth", value, "OutlineWidth must be greather than or equal to 0.");
                if (value == 0)
                    value = 1;
                if (value == lineWidth)
                    return;
                lineWidth = value;
                cachedBoundsScale = -1f;
            }
        }

        protected float minbg = Single.NaN;
        /// <summary>
        /// minbg is a minimum size in drawing units that the shape covers regardless of zoom; NaN
        /// turns the rule off (see GetSizeScaling).
        /// </summary>
        public float MinimumCover
        {
            get { return minbg; }
            set {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("MinimumCover", value, "MinimumCover must be greather than or equal to 0.");
                if (value == minbg)
                    return;
                minbg = value;
                cachedBoundsScale = -1f;
            }
        }

        protected float minlnbg = Single.NaN;
        /// <summary>
        /// minlnbg is a lower bound in drawing units for the outline width, passed to GetPenWidth;
        /// NaN means no bound.
        /// </summary>
        public float MinimumLineCover
        {
            get { return minlnbg; }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("MinimumLineCover", value, "MinimumLineCover must be greather than or equal to 0.");
                if (value == minlnbg)
                    return;
                minlnbg = value;
                cachedBoundsScale = -1f;
            }
        }

        protected Color2D color = DefaultColor;
        /// <summary>
        /// Outline color. It also sets the pen used for outline hit tests and regions.
        /// </summary>
        public Color2D Color
        {
            get { return color; }
            set { color = value; }
        }

        public bool Fill = true;
        protected Color2D fillColor = DefaultColor;
        protected float fillAlpha = 1.0f;
        public Color2D FillColor
        {
            get { return fillColor; }
            set { fillColor = value; }
        }
        /// <summary>
        /// The value is multiplied with the base alpha when the fill brush is built in Draw.
        /// </summary>
        public virtual float FillOpacity
        {
            get { return fillAlpha; }
            set
            {
                if (value < 0f || value > 1f)
                    throw new ArgumentOutOfRangeException("FillOpacity", value, "FillOpacity must be between 0 and 1.");
                if (fillAlpha == value)
                    return;
                fillAlpha = value;
                if (updating > 0)
                    invalidated = true;
            }
        }

        /// <summary>
        /// When true, a point inside an unfilled shape still counts as a hit, not just a point on
        /// its outline.
        /// </summary>
        public bool HitTestInside = true;

        /// <summary>
        /// A cachedBoundsScale of -1 marks cachedBounds as stale; any real scale passed to
        /// GetBounds will differ from it.
        /// </summary>
        protected RectF2D cachedBounds = DravoNia.Utility.DrawUtil.NaRectF;
        protected float cachedBoundsScale = -1f;

        protected bool selected = false;
        /// <summary>
        /// Selection adds the pen width to the radius, so the cached bounds must be reset.
        /// </summary>
        public bool Selected
        {
            get { return selected; }
            set {
                if (value == selected)
                    return;
                selected = value;
                cachedBoundsScale = -1f;
            }
        }

        /// <summary>
        /// Drawable only when the base says so, an anchor style other than None is set, and both
        /// coordinates are real numbers. The setter rebuilds or drops the path to match.
        /// </summary>
        public override bool Visible
        {
            get { return base.Visible && anchorStyle != AnchorStyle.None && !Double.IsNaN(x) && !Double.IsNaN(y); }
            set
            {
                base.Visible = value;
                UpdateGraphicsPath();
            }
        }

        //--------------------------------------------------------------------------------
        #endregion //Properties

        //================================================================================
        #region Graphics Path
        //--------------------------------------------------------------------------------

        protected GraphicsPath2D graphicsPath;
        protected AnchorStyle anchorStyle;

        /// <summary>
        /// Copies style only, not position, selection or HitTestInside. It does not rebuild the
        /// path, so callers must run UpdateGraphicsPath afterwards, as both constructors that use
        /// it do.
        /// </summary>
        public void CopyStyle(Vertex style)
        {
            if (style == null)
                return;
            anchorStyle = style.anchorStyle;
            dia = style.dia;
            lineWidth = style.lineWidth;
            minbg = style.minbg;
            minlnbg = style.minlnbg;
            color = style.color;
            Fill = style.Fill;
            fillColor = style.fillColor;
            fillAlpha = style.fillAlpha;
        }

        protected virtual void UpdateGraphicsPath()
        {
            cachedBoundsScale = -1f;
            // An invisible vertex keeps no path; GetRegion returns an empty region for it, and
            // Draw, GetBounds and HitTest are screened by the NaN radius.
            if (!Visible)
            {
                if (graphicsPath != null)
                {
                    graphicsPath.Dispose();
                    graphicsPath = null;
                }
                return;
            }
            if (graphicsPath == null)
                graphicsPath = new GraphicsPath2D();
            else
                graphicsPath.Reset();
            // Example: dia 6 gives r 3, so a square is the rectangle (-3, -3, 6, 6). A diamond's
            // tips sit at (±3, 0) and (0, ±3). Any other anchor style leaves the path empty.
            float d = dia, r = d / 2;
            switch (anchorStyle)
            {
                case AnchorStyle.Square:
                    graphicsPath.AddRectangle(new RectF2D(-r, -r, d, d));
                    break;
                case AnchorStyle.Circle:
                    graphicsPath.AddEllipse(-r, -r, d, d);
                    break;
                case AnchorStyle.Diamond:
                    graphicsPath.AddLine(-r, 0, 0, -r);
                    graphicsPath.AddLine(0, -r, r, 0);
                    graphicsPath.AddLine(r, 0, 0, r);
                    graphicsPath.AddLine(0, r, -r, 0);
                    break;
            }
        }

        //--------------------------------------------------------------------------------
        #endregion //Graphics Path

        //================================================================================
        #region Drawing
        //--------------------------------------------------------------------------------

        protected float GetSizeScaling(float scale)
        {
            // Returns the factor from path units to drawing units. With no minimum, 1/scale keeps
            // the shape dia pixels across at any zoom. Otherwise the on-screen size is max(dia,
            // minbg*scale). Example: dia 6, minbg 12, scale 4 gives max(48/6, 1)/4 = 2, and 6*2*4
            // = 48 pixels, which is 12 drawing units.
            if (Single.IsNaN(minbg))
                return 1.0f / scale;
            return Math.Max(minbg * scale / dia, 1.0f) / scale;
        }

        protected float GetPenWidth(float scale)
        {
            // The constrained pixel width is divided by scale to turn it into drawing units.
            return DravoNia.Utility.DrawUtil.Constrain(lineWidth, minlnbg * scale, Single.NaN) / scale;
        }

        public float GetRadius(float scale)
        {
            // NaN marks an invisible vertex, so GetBounds returns NaRectF for it.
            if (!Visible)
                return Single.NaN;
            float r = GetSizeScaling(scale) * dia;
            // The stroke is drawn only when selected or unfilled, so only then does it widen the
            // radius. Example: dia 6, scale 1, no minimum, pen 1, unfilled gives (6 + 1) / 2 =
            // 3.5.
            if (selected || !Fill)
                r += GetPenWidth(scale);
            return r / 2;
        }

        public override RectF2D GetBounds(int z, int t, float scale)
        {
            // z and t are ignored; a vertex looks the same in every plane and frame.
            return GetBounds(scale);
        }

        public RectF2D GetBounds(float scale)
        {
            if (scale == cachedBoundsScale)
                return cachedBounds;
            cachedBoundsScale = scale;
            float r = GetRadius(scale);
            // A zero or NaN radius yields the not-a-rectangle marker instead of a degenerate
            // square.
            if (Single.IsNaN(r) || r == 0)
                cachedBounds = DravoNia.Utility.DrawUtil.NaRectF;
            else
                cachedBounds = new RectF2D(x - r, y - r, r * 2, r * 2);
            return cachedBounds;
        }

        public RectF2D GetBounds(float scale, float minSize)
        {
            RectF2D b = GetBounds(0, 0, scale);
            // The bounds are square, so checking the width is enough. Example: width 4 and minSize
            // 10 inflate each side by 3, giving 10.
            if (b.Width < minSize)
            {
                minSize = (minSize - b.Width) / 2.0f;
                b.Inflate(minSize, minSize);
            }
            return b;
        }
        
        public override bool HitTest(PointF2D pt, int z, int t, float scale, float minTarget)
        {
            return HitTest(pt, scale, minTarget);
        }

        public bool HitTest(PointF2D pt, float scale, float minTarget)
        {
            // The bounds, grown to minTarget, reject far points cheaply before any path test.
            if (!GetBounds(scale, minTarget).Contains(pt))
                return false;
            bool fill = HitTestInside || Fill || selected;
            // A filled square covers its whole bounds, so passing the bounds test is already a
            // hit.
            if (fill && anchorStyle == AnchorStyle.Square)
                return true;
            float s = GetSizeScaling(scale);
            if (fill)
            {
                // The scale is raised so the shape is at least minTarget across. The point is then
                // mapped into the path's origin-centered units, where the path itself can be
                // tested.
                s = Math.Max(s, minTarget / dia);
                pt = new PointF2D((pt.X - x) / s, (pt.Y - y) / s);
                return graphicsPath.IsVisible(pt);
            }
            pt = new PointF2D((pt.X - x) / s, (pt.Y - y) / s);
            // Outline hits use a pen at least minTarget wide, converted into path units by
            // dividing by s.
            float lw = Math.Max(minTarget, GetPenWidth(scale)) / s;
            using (Pen2D p = new Pen2D(color, lw))
                return graphicsPath.IsOutlineVisible(pt, p);
        }

        public override System.Drawing.Region GetRegion(int z, int t, float scale)
        {
            return GetRegion(scale);
        }

        public System.Drawing.Region GetRegion(float scale)
        {
            System.Drawing.Region ret = null;
            if (!Visible)
            {
                ret = new System.Drawing.Region();
                ret.MakeEmpty();
                return ret;
            }
            float s = GetSizeScaling(scale);
            // The matrix scales by s and moves the path to (x, y). It is applied to a clone so the
            // stored path stays in local units.
            using (System.Drawing.Drawing2D.Matrix m = new System.Drawing.Drawing2D.Matrix(s, 0, 0, s, x, y))
            using (GraphicsPath2D p = (GraphicsPath2D)graphicsPath.Clone())
            using (Pen2D pen = new Pen2D(color, GetPenWidth(scale)))
            {
                p.Transform(m);
                // Filled or selected shapes give a region covering the interior plus the widened
                // outline; unfilled ones give the outline stroke alone.
                if (Fill || selected)
                {
                    ret = new System.Drawing.Region(p);
                    p.Widen(pen);
                    using (System.Drawing.Region r = new System.Drawing.Region(p))
                    {
                        ret.Exclude(r);
                        ret.Union(r);
                    }
                }
                else
                {
                    p.Widen(pen);
                    ret = new System.Drawing.Region(p);
                }
            }
            return ret;
        }

        public override bool Draw(Graphics2D g, RectF2D clip, int z, int t, float scale)
        {
            return Draw(g, clip, scale);
        }
        
        public bool Draw(Graphics2D g, RectF2D clip, float scale)
        {
            // Returns false without drawing when the bounds miss the clip, so the caller learns
            // whether anything was painted.
            if (!clip.IntersectsWith(GetBounds(scale)))
                return false;

            float s = GetSizeScaling(scale);
            System.Drawing.Drawing2D.SmoothingMode smoothing = g.SmoothingMode;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // The transforms are prepended so path coordinates are scaled by s first, then moved
            // to (x, y), and then passed through the caller's existing transform.
            g.TranslateTransform(x, y, System.Drawing.Drawing2D.MatrixOrder.Prepend);
            g.ScaleTransform(s, s, System.Drawing.Drawing2D.MatrixOrder.Prepend);
            if (Fill)
            {
                // Fill opacity multiplies the base alpha; for example, alpha 1 and fillAlpha 0.5
                // give 127.
                using (SolidBrush2D b = new SolidBrush2D(Color2D.FromArgb((int)(255 * alpha * fillAlpha), fillColor)))
                    g.FillPath(b, graphicsPath);
                if (selected)
                    using (Pen2D p = new Pen2D(Color2D.FromArgb((int)(255 * alpha), Color2D.LimeGreen), GetPenWidth(scale) / s))
                        g.DrawPath(p, graphicsPath);
            }
            else
            {
                // A selected unfilled shape gets a half-transparent interior fill in the outline
                // color, and its outline turns lime green.
                if (selected)
                    using (SolidBrush2D b = new SolidBrush2D(Color2D.FromArgb(128, color)))
                        g.FillPath(b, graphicsPath);
                using (Pen2D p = new Pen2D(Color2D.FromArgb((int)(255 * alpha), selected ? Color2D.LimeGreen : color), GetPenWidth(scale) / s))
                    g.DrawPath(p, graphicsPath);
            }
            // The caller's smoothing mode and transform are restored, with the transforms undone
            // in reverse order of application.
            g.SmoothingMode = smoothing;
            float inv = 1 / s;
            g.ScaleTransform(inv, inv, System.Drawing.Drawing2D.MatrixOrder.Prepend);
            g.TranslateTransform(-x, -y, System.Drawing.Drawing2D.MatrixOrder.Prepend);

            return true;
        }

        //--------------------------------------------------------------------------------
        #endregion //Drawing
        

        //================================================================================
        #region Object Overrides
        //--------------------------------------------------------------------------------

        public override string ToString()
        {
            return String.Format("Vertex {0} ({1} {2} {3})", Location, dia, color, anchorStyle);
        }

        //--------------------------------------------------------------------------------
        #endregion //Object Overrides

    }

}
