/*
 * Draws an editable region as a Polygon that is stroked twice and then filled: first with a solid
 * pen, then with a dashed pen on top whose offset can be stepped to animate the dashes. Property
 * setters push changes into the pens or the polygon. While an update is in progress (updating
 * above zero), those setters also flag invalidated. Cleanup disposes the polygon and pens, and
 * Resurrect rebuilds them from the stored dash color and offset. IsValid checks that the points
 * form a usable shape for the region type.
 */
using System;
using System.Drawing.Drawing2D;
using System.Drawing;

using DravoNia.Imaging.Processors;
using DravoNia.Imaging;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Utility
{
	public class RegionDrawing : RegionDrawingBase
    {
        const float PEN_WIDTH = 3;
        const DashCap DASH_CAP = DashCap.Round;
        const LineJoin LINE_JOIN = LineJoin.Round;

        private RegionType rt;
        public EventHandler ShapeChanged;

        private Polygon poly = new Polygon();
        private Pen dashPen = new Pen(Color.Black);
        private Pen borderPen = new Pen(Color.Black);
        private Pen linePen = new Pen(Color.White);

        /// <summary>
        /// Kept apart from dashPen so that Resurrect can rebuild the dashed pen in the same color
        /// after Cleanup has disposed it.
        /// </summary>
        private Color dashColor = Color.Black;
        private float regionWeight = 1.0f;

        public float RegionWeight
        { 
            get { return regionWeight; }
            set { regionWeight = value; }
        }

        #region Constructors/Destructor

        /// <summary>
        /// A null point array becomes an empty one. UpdatePoly runs first to give the new pens
        /// their width, caps, joins and dash pattern. The region type then decides whether the
        /// polygon is closed, with the two line types left open, before the points are assigned.
        /// </summary>
        public RegionDrawing(RegionType rt, PointF[] pts)
        {
            if (pts == null) pts = new PointF[0];
            UpdatePoly();
            this.rt = rt;
            switch (rt)
            {
                case RegionType.FreehandLine:
                case RegionType.Line:
                    poly.Closed = false;
                    break;
                default:
                    poly.Closed = true;
                    break;
            }
            poly.Points = pts;
        }

        public RegionDrawing(PointF[] pts) : this(RegionType.Freehand, pts) { }


        /// <summary>
        /// The finally block makes base cleanup run even if disposing the polygon or a pen throws.
        /// </summary>
        protected override void Cleanup()
        {
            try
            {
                if (poly != null) poly.Dispose();
                linePen.Dispose();
                dashPen.Dispose();
            }
            finally
            {
                base.Cleanup();
            }
        }

        /// <summary>
        /// Does nothing unless disposed. Fresh pens replace the disposed ones, and the dashed pen
        /// takes back the stored color and current offset. UpdatePoly then reapplies width, caps,
        /// joins and pattern, which a new Pen lacks.
        /// </summary>
        public override void Resurrect()
        {
			if (!IsDisposed) return;
            base.Resurrect();
            linePen = new Pen(Color.White);
            dashPen = new Pen(dashColor);
            dashPen.DashOffset = dashOffset;
            UpdatePoly();
        }

        /// <summary>
        /// Recreates or resurrects the polygon as needed. The {2, 5} pattern gives dashes two units
        /// long with five-unit gaps, scaled by the pen width.
        /// </summary>
        private void UpdatePoly()
        {
            if (poly == null)
                poly = new Polygon();
            else if (poly.IsDisposed)
                poly.Resurrect();
            poly.Color = Color.White;
            dashPen.Width = PEN_WIDTH;
            dashPen.DashCap = DASH_CAP;
            dashPen.LineJoin = LINE_JOIN;
            dashPen.DashPattern = new float[] {2, 5};
            linePen.Width = PEN_WIDTH;
            linePen.DashCap = DASH_CAP;
            linePen.LineJoin = LINE_JOIN;
        }
		#endregion

        #region Properties

        public RegionType RegionType
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return rt; }
        }

		/// <summary>
		/// Replacing the polygon raises ShapeChanged; the setters below change the existing polygon
		/// and raise nothing of the kind.
		/// </summary>
		public Polygon Poly {
			get { return poly; }
			set {
                poly = value;
                EventHandler eh = ShapeChanged;
                if (eh != null) eh(this, EventArgs.Empty);
			}
		}

        #region State variables

        private bool selected;

        public override bool Selected
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return selected; }
            [System.Diagnostics.DebuggerStepThrough()]
            set
            {
                // Only a real change flags invalidation and notifies HasSelectionChanged
                // subscribers, so assigning the same value again raises nothing.
                if (value != selected)
                {
                    selected = value;
                    if (updating > 0) invalidated = true;
                    if (hasSelectionChanged != null)
                        hasSelectionChanged(this, new EventArgs());
                }
            }
        }

        public bool Closed
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return poly.Closed; }
            [System.Diagnostics.DebuggerStepThrough()]
            set
            {
                if (value != poly.Closed)
                {
                    poly.Closed = value;
                    if (updating > 0) invalidated = true;
                }
            }
		}

        public override float Opacity
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return poly.Opacity; }
            [System.Diagnostics.DebuggerStepThrough()]
            set
            {
                if (value != poly.Opacity)
                {
                    poly.Opacity = value;
                    if (updating > 0) invalidated = true;
                }
            }
		}

        /// <summary>
        /// This is the color of the solid underlying stroke; the dashed overlay has its own
        /// DashColor.
        /// </summary>
        public override Color Color
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return linePen.Color; }
            [System.Diagnostics.DebuggerStepThrough()]
            set
            {
                if (value.Equals(linePen.Color)) return;
                linePen.Color = value;
                if (updating > 0) invalidated = true;
            }
		}

        public SolidBrush Fill
        {
            [System.Diagnostics.DebuggerStepThrough()]
            get { return poly.Fill; }
            [System.Diagnostics.DebuggerStepThrough()]
            set
            {
                if (value.Equals(poly.Fill)) return;
                poly.Fill = value;
                if (updating > 0) invalidated = true;
            }
		}

		public override Color DashColor
        {
            get { return dashColor; }
            set
            {
                if (value.Equals(dashPen.Color)) return;
                dashPen.Color = value;
                dashColor = value;
                if (updating > 0) invalidated = true;
            }
		}

		public override System.Drawing.Drawing2D.DashStyle DashStyle
		{
            [System.Diagnostics.DebuggerStepThrough()]
            get { return dashPen.DashStyle; }
            [System.Diagnostics.DebuggerStepThrough()]
            set
            {
                if (value == DashStyle) return;
                dashPen.DashStyle = value;
                if (updating > 0) invalidated = true;
            }
		}

        public float FillOpacity {
			get { return poly.FillOpacity; }
			set { poly.FillOpacity = value; }
		}

		public Polygon Shape {
			[System.Diagnostics.DebuggerStepThrough()]
			get { return poly; }
		}

		/// <summary>
		/// Freehand and Filled need at least three lines, and FreehandLine needs two. Line needs
		/// exactly two points, and the rectangle types need exactly four, with DrawUtil.GetDist
		/// between the first point and pts[2] above 2. Any other type throws
		/// NotImplementedException.
		/// </summary>
		public bool IsValid {
			get {
				switch (rt) {
					case RegionType.Freehand:
					case RegionType.Filled:
						return poly.LineCount >= 3;
					case RegionType.Line:
						PointF[] pts = poly.Points;
						return pts.Length == 2 && DrawUtil.GetDist(pts[0], pts[1]) > 2;
					case RegionType.FreehandLine:
						return poly.LineCount >= 2;
					case RegionType.Rectangle:
					case RegionType.RectangleFilled:
						pts = poly.Points;
						return pts.Length == 4 && DrawUtil.GetDist(pts[0], pts[2]) > 2;
					default:
						throw new NotImplementedException();
				}
			}
		}
        #endregion

		#region Events

		private EventHandler hasSelectionChanged;
		public override EventHandler HasSelectionChanged
		{
			get { return hasSelectionChanged; }
			set { hasSelectionChanged = value; }
		}
		#endregion

		#endregion

		#region Methods
		/// <summary>
		/// An invisible region reports DrawUtil.NaRectF instead of the polygon's bounds.
		/// </summary>
		public override RectangleF GetBounds(int z, int t, float scale)
		{
			return Visible ? poly.GetBounds(z, t, scale) : DrawUtil.NaRectF;
		}

		/// <summary>
		/// An invisible region yields a new empty Region.
		/// </summary>
		public override Region GetRegion(int z, int t, float scale)
		{
			if (Visible)
				return poly.GetRegion(scale, true);
			Region r = new Region();
			r.MakeEmpty();
			return r;
		}

		public override bool HitTest(PointF pt, int z, int t, float scale, float minTarget)
		{
			return poly.HitTest(pt, z, t, scale, minTarget);
		}

		public override bool Draw(Graphics g, RectangleF clip, int z, int t, float scale)
		{
			return Draw(g, clip, z, t, scale, clip);
		}

		/// <summary>
		/// Returns false without drawing when clip misses the bounds. Otherwise it draws in three
		/// passes: with fill opacity forced to zero, the line pen is drawn and then the dashed pen.
		/// The saved fill opacity is then restored and the polygon is drawn again within fillClip,
		/// still holding the dashed pen. The result is true only if all three draws return true.
		/// </summary>
		public bool Draw(Graphics g, RectangleF clip, int z, int t, float scale, RectangleF fillClip)
		{
		    if (!clip.IntersectsWith(GetBounds(z, t, scale))) return false;
            float fillOpacity = poly.FillOpacity;
            poly.FillOpacity = 0;
            poly.Pen = (Pen)linePen.Clone();
            bool retval = poly.Draw(g, clip, z, t, scale);
            poly.Pen = (Pen)dashPen.Clone();
            retval &= poly.Draw(g, clip, z, t, scale);
            poly.FillOpacity = fillOpacity;
            retval &= poly.Draw(g, fillClip, z, t, scale);
		    return retval;
		}

        private int dashOffset = 0;

		/// <summary>
		/// Cycles the offset 0 to 6 and back to 0, 7 being the total length of the {2, 5} pattern,
		/// so repeated calls walk the dashes along the outline.
		/// </summary>
		public override void AdvanceDashes()
		{
            dashOffset = (dashOffset + 1) % 7;
            dashPen.DashOffset = dashOffset;
            if (updating > 0) invalidated = true;
        }
		#endregion
	}
}
