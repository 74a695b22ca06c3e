// File: CircleDrawing.cs
//
// Drawing of cricle
//
using ValbeVio.MainGUI.Utility;
using DravoNia.Utility;
using System.Drawing;

namespace ValbeVio.SVRecognition
{
    /// <summary>
    /// Models a circle given by a center point and a point on its edge, and draws it through a
    /// private Polygon whose points are rebuilt each time either point is set. The constructors and
    /// the point setters go through UpdatePoly, which creates the blue 3-pixel polygon on first
    /// use, brings it back if it was disposed, and fills its points only once the center is
    /// non-empty. Drawing, hit testing, bounds and region queries are passed to the polygon, but
    /// return false or an empty result while the drawing is not Visible. The polygon's opacity is
    /// alpha times 1 when enabled and 0.6 when disabled.
    /// </summary>
    public sealed class CircleDrawing : DrawingBase
    {
        const float CIRCLE_WIDTH = 3f;
        static readonly Color CIRCLE_COLOR = Color.Blue;

        PointF centerPoint, radialPoint;
        Polygon poly;
        bool enabled;

        public PointF CenterPoint {
            get { return centerPoint; }
            set { 
                centerPoint = value;
                UpdatePoly();
            }
        }

        public PointF RadialPoint {
            get { return radialPoint; }
            set
            {
                radialPoint = value;
                UpdatePoly();
            }
        }
        /// <summary>
        /// Not stored: each read recomputes the distance between the center and radial points, so
        /// it follows either point as soon as that point is set.
        /// </summary>
        public float Radius
        {
            get {
                return (float)DrawUtil.GetDist(centerPoint, radialPoint); 
            }
        }            

        public bool Enabled {
            get { return enabled; }
            set {
                if (value!=enabled) {
                    enabled=value;   
                    // A disabled circle is drawn at 60% of alpha, so alpha 1 gives 0.6. While
                    // updating is above zero, this also sets the invalidated flag.
                    poly.Opacity = alpha * (enabled ? 1f : 0.6f);
                    if (updating > 0)
                        invalidated = true;
                }
            }
        }

        public override float Opacity
        {
            get { return alpha; }
            set {
                if (value!=poly.Opacity) {
                    alpha = value;
                    poly.Opacity = alpha * (enabled?1f:0.6f);
                    if (updating > 0)
                        invalidated = true;
                }
            }
        }

        public System.Drawing.Rectangle BoundingBox
        {
            get
            {
                float d=Radius;
                // The coordinates are truncated to integers. For a center of (10,10) and a radius
                // of 2.5, the box is (7,7,5,5).
                return new Rectangle((int)(centerPoint.X-d),(int)(centerPoint.Y-d),(int)(d*2f),(int)(d*2f));
            }
        }

        public bool IsEmpty
        {
            // Only the center is checked. UpdatePoly uses the same test and leaves the polygon's
            // points unset while the center is empty.
            get { return centerPoint.IsEmpty; }
        }

        /// <summary>
        /// With both points empty, the polygon gets no points until CenterPoint is assigned.
        /// </summary>
        public CircleDrawing(bool enabled)
            : this(PointF.Empty, PointF.Empty, enabled)
        { }

        public CircleDrawing(PointF centerPoint, PointF radialPoint, bool enabled)
        {
            this.enabled = enabled;
            this.centerPoint = centerPoint;
            this.radialPoint = radialPoint;
            UpdatePoly();
        }

        /// <summary>
        /// Copies the two points and the enabled flag, and builds a separate Polygon, because poly
        /// starts out null here.
        /// </summary>
        public CircleDrawing(CircleDrawing toCopy)
        {
            this.enabled = toCopy.enabled;
            this.centerPoint = toCopy.centerPoint;
            this.radialPoint = toCopy.radialPoint;
            UpdatePoly();
        }    


        private void UpdatePoly()
        {
            if (poly == null) {
                poly = new Polygon();
                poly.Pen = new Pen(CIRCLE_COLOR, CIRCLE_WIDTH);
            } else if (poly.IsDisposed)
                poly.Resurrect();
            if (!centerPoint.IsEmpty)
                poly.Points = getCircle();
        }         

        PointF[] getCircle()
        {
            return DrawUtil.CreateUnitCircle(
                centerPoint,
                radialPoint,
                Radius);
        }

        protected override void Cleanup()
        {
            // The finally block makes sure base cleanup still runs if disposing the polygon
            // throws.
            try
            {
                if (poly != null)
                    poly.Dispose();
            }
            finally
            {
                base.Cleanup();
            }
        }

        public override void  Resurrect()
        {
            // Does nothing unless disposed. The base is resurrected first, and then UpdatePoly
            // resurrects the polygon and regenerates its points.
            if (!IsDisposed)
                return;
            base.Resurrect();
            UpdatePoly();
        }

        static PointF[] CIRCLE_POINTS;

        public override RectangleF GetBounds(int z, int t, float scale)
        {
            if (!Visible)
                return DrawUtil.NaRect;
            return poly.GetBounds(z, t, scale);
        }

        public override Region GetRegion(int z, int t, float scale)
        {
            if (!Visible)
            {
                // A new Region covers unlimited space, so MakeEmpty is needed for a hidden circle
                // to cover no area.
                Region empty = new Region();
                empty.MakeEmpty();
                return empty;
            }
            // Only scale is passed to the polygon here, so z and t have no effect on the region.
            return poly.GetRegion(scale, true);
        } 

        public override bool HitTest(PointF pt, int z, int t, float scale, float minTarget)
        {
            if (!Visible)
                return false;
            return poly.HitTest(pt, z, t, scale, minTarget);
        }

        public override bool Draw(Graphics g, RectangleF clip, int z, int t, float scale)
        {
            if (!Visible)
                return false;
            return poly.Draw(g, clip, z, t, scale);
        }        
    }      
}
