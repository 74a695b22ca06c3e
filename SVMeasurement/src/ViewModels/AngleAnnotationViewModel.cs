/*
 * Edits and draws an angle annotation made of a start point, a vertex (MidPoint) and an end point,
 * all stored in an AngleAnnotation. Each point setter rebuilds an open polygon through the points
 * placed so far. Draw renders that polyline, and once all three points are present it also draws a
 * text label and an arc at the vertex. Segment records which point is being placed and cycles
 * through NextPoint. The pen factories are virtual so that subclasses can recolour the arms and
 * the arc.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.ViewModels;
using System.Drawing;
using System.Drawing.Drawing2D;
using DravoNia.Imaging.Interfaces;
using DravoNia.Imaging.Enums;
using DravoNia.Utility;
using ValbeVio.SVMeasurement.Objects;

namespace ValbeVio.SVMeasurement.ViewModels {
    class AngleAnnotationViewModel : AnnotationViewModelBase {
        #region fields
        protected Polygon segmentPolygon;

        protected AngleAnnotation angleAnnotation;
        #endregion

        #region protected Draw stuffs
        protected virtual Pen getSegmentPen() {
            return new Pen(Color.Yellow, 1f) { LineJoin = LineJoin.Round, StartCap = LineCap.Round, EndCap = LineCap.Round };
        }

        protected virtual Pen getHighlightedSegmentPen() {
            return new Pen(Color.LightYellow, 3f) { LineJoin = LineJoin.Round, StartCap = LineCap.Round, EndCap = LineCap.Round };
        }
        #endregion

        #region properties
        /// <summary>
        /// -1 means no point is being placed. NextPoint steps it from -1 to 0 to 1, and the third
        /// call wraps it back to -1, which is what IsFinished reports.
        /// </summary>
        private int segment = -1;
        public int Segment {
            get { return segment; }
            private set {
                segment = value;
            }
        }

        public bool IsFinished {
            get {
                return segment == -1;
            }
        }

        public override RectangleF BoundingBox {
            get { return segmentPolygon.GetBounds(); }
        }

        public override PointF Center {
            get {
                RectangleF box = this.BoundingBox;
                return new PointF((box.Left + box.Right) / 2f, (box.Top + box.Bottom) / 2f);
            }
        }
        #endregion

        #region private methods

        private void ClearRays() {
            angleAnnotation.StartPoint = PointF.Empty;
            angleAnnotation.MidPoint = PointF.Empty;
            angleAnnotation.EndPoint = PointF.Empty;
        }
        #endregion

        #region public methods

        public void NextPoint() {
            Segment++;
            if (Segment > 1) Segment = -1;
        }

        //angle
        public PointF StartPoint {
            get {
                return angleAnnotation.StartPoint;
            }
            // Setting the start point first empties all three points. MidPoint and EndPoint then
            // read as Empty, and the polygon shrinks to the start point alone.
            set {
                //clear rays...
                ClearRays();
                angleAnnotation.StartPoint = value;
                segmentPolygon.Points = getSegmentPoints();
            }
        }

        public PointF MidPoint {
            get {
                return angleAnnotation.MidPoint;
            }
            set {
                angleAnnotation.MidPoint = value;
                segmentPolygon.Points = getSegmentPoints();
            }
        }

        public PointF EndPoint {
            get {
                return angleAnnotation.EndPoint;
            }
            set {
                angleAnnotation.EndPoint = value;
                segmentPolygon.Points = getSegmentPoints();
            }
        }

        public override IAnnotationRegion Annotation {
            get {
                return angleAnnotation;
            }
            set {
                // A value that is not an AngleAnnotation leaves the field null. The polygon then
                // keeps its previous points, because rebuilding them reads through the field.
                angleAnnotation = value as AngleAnnotation;
                if (angleAnnotation != null)
                    segmentPolygon.Points = getSegmentPoints();
            }
        }


        #endregion

        public AngleAnnotationViewModel() : this(new AngleAnnotation()) {

        }

        /// <summary>
        /// The model must be assigned before createSegmentDrawing runs, because getSegmentPoints
        /// and the overridable pen factory both read it.
        /// </summary>
        public AngleAnnotationViewModel(AngleAnnotation dataModel) {
            angleAnnotation = dataModel;
            segmentPolygon = createSegmentDrawing();
        }

        protected Polygon createSegmentDrawing() {
            Polygon ply = new Polygon(getSegmentPoints()) { Closed = false, Pen = getSegmentPen() };
            return ply;
        }

        /// <summary>
        /// Chooses the points by Empty checks, starting with the end. A non-empty end gives all
        /// three points; otherwise a non-empty vertex gives start and vertex; otherwise only the
        /// start is used.
        /// </summary>
        private PointF[] getSegmentPoints() {
            if (EndPoint != PointF.Empty)
                return new PointF[] { StartPoint, MidPoint, EndPoint };
            else if (MidPoint != PointF.Empty)
                return new PointF[] { StartPoint, MidPoint };
            else
                return new PointF[] { StartPoint };
        }
        public override bool Draw(
            System.Drawing.Graphics g,
            System.Drawing.RectangleF clip,
            int z,
            int t,
            int localeInt,
            float scale) {

            // Returns false without drawing when the annotation is outside the t, z and locale
            // frame, or when DrawUtil.IsNaPoint flags the start point.
            if (!base.IsInFrame(t, z, localeInt))
                return false;

            if (DrawUtil.IsNaPoint(StartPoint)) return false;

            segmentPolygon.Draw(g, clip, scale);

            if (!DrawUtil.IsNaPoint(MidPoint) && !DrawUtil.IsNaPoint(EndPoint)) {
                // The label and arc are skipped while the end point is Empty or lies on Y = 0. The
                // polyline has already been drawn at this point, and true is still returned.
                if (0 == EndPoint.Y || EndPoint == PointF.Empty) return true;
                drawAnnotation(g, scale);
                DrawTheta(g, scale);
            }

            return true;
        }

        public override string MeasurementUnit {
            get {
                return "°";
            }
        }

        public override string AnnotationText {
            get {
                string form;
                // Values below 0.01, negatives included, use exponential form, so 0.005 becomes
                // "5.00e-3". Other values get two decimals, so 45.678 becomes "45.68".
                if (angleAnnotation.Measurement < 0.01)
                    form = "{0:0.00e-0}";
                else
                    form = "{0:0.00}";
                string measurement = string.Format(form, angleAnnotation.Measurement);
                return measurement;
            }
        }

        [DravoNia.Modeling.Documentation.Spec(2601)]
        private void drawAnnotation(Graphics g, float scale) {
            var end = EndPoint;
            if (float.IsNaN(end.X) || float.IsNaN(EndPoint.Y) || EndPoint == PointF.Empty) return;

            string annotationText = AnnotationText + MeasurementUnit;
            SizeF textSize = g.MeasureString(annotationText, MEASUREMENT_LABEL_FONT);

            // The matrix returned by TransformForText is written to g.Transform once the text has
            // been drawn.
            Matrix mtxt = AnnotationUtil.TransformForText(g, 1f / scale, MidPoint, EndPoint, textSize);
            AnnotationUtil.DrawText(this, MEASUREMENT_LABEL_FONT, g, annotationText, textSize);

            g.Transform = mtxt;
        }

        #region delinate angle measurements
        public void DrawTheta(System.Drawing.Graphics g, float scale) {
            double distance_M2open = DrawUtil.GetDist(MidPoint, StartPoint);
            double distance_M2close = DrawUtil.GetDist(MidPoint, EndPoint);
            // The arc radius is the shorter arm capped at 12: arms of 30 and 8 give 8, and arms of
            // 50 and 40 give 12. Both arm vectors are then scaled to exactly this length.
            // VectorToRadians needs that, because it divides X by the radius.
            double mi = Math.Min(Math.Min(distance_M2open, distance_M2close), 12d);
            Vector vopen = new Vector(StartPoint.X - MidPoint.X, StartPoint.Y - MidPoint.Y);
            Vector vclose = new Vector(EndPoint.X - MidPoint.X, EndPoint.Y - MidPoint.Y);
            vopen.Normalize(); vclose.Normalize();               //normalize && ready
            vopen = Vector.Multiply(mi, vopen);
            vclose = Vector.Multiply(mi, vclose); //radius

            double thetaopen = VectorToRadians(vopen, mi);
            double thetaclose = VectorToRadians(vclose, mi);
            double measurement = this.angleAnnotation.Measurement * Math.PI / 180d;

            PointF[] points = getCurvePoints(thetaopen, thetaclose, mi, measurement);

            Pen pen = IsSelected ? getHighlightedSegmentPen() : getSegmentPen();
            pen.ScaleTransform(1f / scale, 1f / scale);
            // A curve needs at least two points. A zero or negative measurement yields only the
            // closing point, so nothing is drawn.
            if (points.Length > 1)
                g.DrawCurve(pen, points);
        }

        /// <summary>
        /// Converts a vector of length radius into an angle in [0, 2π), measured clockwise from
        /// screen-up, where negative Y points up. For example, (0, -r) gives 0, (r, 0) gives π/2,
        /// (0, r) gives π and (-r, 0) gives 3π/2. The final modulo maps the 2π reached just left of
        /// straight up back to 0.
        /// </summary>
        private double VectorToRadians(Vector targetVector, double radius) {
            int quadrent;
            bool xPositive = targetVector.X >= 0 ? true : false;
            bool yPositive = targetVector.Y < 0 ? true : false;
            if (xPositive && yPositive == true) quadrent = 1; // I
            else if (xPositive && !yPositive) quadrent = 2;   // II
            else if (!xPositive && !yPositive) quadrent = 3;  // III
            else quadrent = 4;

            double theta = 0;
            switch (quadrent) {
                case 1:
                    theta = Math.Asin(targetVector.X / radius);
                    break;
                case 2:
                    theta = Math.Acos((targetVector.X) / radius);
                    theta += Math.PI / 2;
                    break;
                case 3:
                    theta = Math.Asin((-1) * targetVector.X / radius);
                    theta += Math.PI;
                    break;
                case 4:
                    theta = Math.Acos((-1) * targetVector.X / radius);
                    theta += (Math.PI * 1.5d);
                    break;
            }
            theta = theta % (Math.PI * 2d);
            return theta;
        }

        private PointF[] getCurvePoints(double thetaOpen, double thetaClose, double radius, double measurement) {
            List<Vector> v = new List<Vector>();
            double currentTheta;
            bool inverse = false;
            // Inverse is true when the clockwise turn from the open ray to the close ray is less
            // than half a turn. The arc then sweeps clockwise from the open ray; otherwise it
            // sweeps from the close ray. With open at 0 (up) and close at π/2 (right), the turn is
            // π/2 < π, so the arc starts pointing up.
            if (((Math.PI * 2d) + (thetaClose - thetaOpen)) % (Math.PI * 2d) < Math.PI)
                inverse = true;

            // Samples the sweep every 0.3 rad. Adding π before taking -sin and cos puts each point
            // on the ray with that clockwise angle, so an angle of π/2 maps to (r, 0). A 90° sweep
            // gives six samples, at offsets 0 to 1.5.
            for (double offSetTheta = 0; offSetTheta < measurement; offSetTheta += 0.3) {
                if (inverse)
                    currentTheta = offSetTheta + thetaOpen + Math.PI;
                else
                    currentTheta = offSetTheta + thetaClose + Math.PI;

                currentTheta = currentTheta % (Math.PI * 2d);

                double x = radius * -1d * Math.Sin(currentTheta);
                double y = radius * Math.Cos(currentTheta);
                Vector vec = new Vector(x, y);
                v.Add(vec);
            }
            // The closing point lands exactly at the full sweep, so the arc reaches the second ray
            // even when the sweep is not a multiple of 0.3. In the 90° case it adds a seventh
            // point at about 1.571.
            if (inverse)
                currentTheta = thetaOpen + measurement + Math.PI;
            else
                currentTheta = thetaClose + measurement + Math.PI;
            currentTheta = currentTheta % (Math.PI * 2d);
            double xx = radius * -1d * Math.Sin(currentTheta);
            double yy = radius * Math.Cos(currentTheta);
            Vector vv = new Vector(xx, yy);
            v.Add(vv);

            List<PointF> pfs = new List<PointF>();
            v.ForEach(delegate(Vector vvv) {
                pfs.Add(new PointF((float)(MidPoint.X + vvv.X), (float)(MidPoint.Y + vvv.Y)));
            });

            return pfs.ToArray();
        }
        #endregion
    }
}
