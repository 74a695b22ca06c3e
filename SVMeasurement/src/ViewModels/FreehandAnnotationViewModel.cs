/*
 * Edits and draws a freehand region annotation, where a Polygon mirrors the points of a
 * FreehandAnnotation. While drawing, AddPoint appends each point to both, and Finish closes the
 * polygon and writes its points back to the model. A change in selection swaps the fill brush.
 * Draw renders the polygon plus a label centred on its bounding box, and the label appears only
 * once editing has ended. The brush and pen factories are virtual, so subclasses choose the
 * colours.
 */
using System.Windows;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.ViewModels;
using System.Drawing;
using System.Drawing.Drawing2D;
using ValbeVio.SVMeasurement.Objects;
using DravoNia.Imaging.Enums;
using DravoNia.Imaging.Interfaces;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using DravoNia.Imaging;

namespace ValbeVio.SVMeasurement.ViewModels {
    public class FreehandAnnotationViewModel : AnnotationViewModelBase {
        #region fields

        private const float FILL_OPACITY = 0.5f;

        #endregion fields

        #region private stuffs for designding annotation polygon
        protected virtual Pen getBorderColor() {
            return new Pen(Brushes.SkyBlue, 1f) { LineJoin = LineJoin.Round, StartCap = LineCap.Round, EndCap = LineCap.Round };
        }
        protected virtual SolidBrush getFillColor() {
            return new SolidBrush(Color.Blue);
        }
        protected virtual SolidBrush getHighlightedFillColor() {
            return new SolidBrush(Color.LightBlue);
        }

        protected Polygon region;
        protected FreehandAnnotation freeAnnotation;
        #endregion

        #region properties

        public double Measurement {
            get { return freeAnnotation.Measurement; }
        }

        public override System.Drawing.RectangleF BoundingBox {
            get { return region.GetBounds(); }
        }

        public override IAnnotationRegion Annotation {
            get {
                return freeAnnotation;
            }
            set {
                freeAnnotation = value as FreehandAnnotation;
                // A value that is not a FreehandAnnotation leaves the field null, and an empty
                // point list leaves the polygon as it was. Only a non-empty list replaces the
                // polygon's points, closes it and sets the normal fill.
                if (freeAnnotation == null) return;
                if (freeAnnotation.Points.Length <= 0) return;
                region.Points = freeAnnotation.Points;
                region.Closed = true;
                region.Fill = getFillColor();
            }
        }

        public override PointF Center {
            get {
                RectangleF box = this.BoundingBox;
                return new PointF((box.Left + box.Right) / 2f, (box.Top + box.Bottom) / 2f);
            }
        }

        public override bool IsSelected {
            get {
                return base.IsSelected;
            }
            set {
                // Returning early on an unchanged value avoids replacing the fill brush on every
                // assignment.
                if (base.IsSelected == value) return;
                base.IsSelected = value;
                region.Fill = IsSelected ? getHighlightedFillColor() : getFillColor();
            }
        }

        #endregion

        #region public methods
        public FreehandAnnotationViewModel() : this(new FreehandAnnotation()) {

        }
        /// <summary>
        /// The polygon starts open with the highlighted fill. Only an annotation that already has
        /// points is closed and given the normal fill, so a shape still being drawn shows the
        /// highlighted colour.
        /// </summary>
        public FreehandAnnotationViewModel(FreehandAnnotation annotation) {
            freeAnnotation = annotation;
            region = createDrawnPolygon();
            if (annotation.Points.Length <= 0) return;
            region.Points = annotation.Points;
            region.Closed = true;
            region.Fill = getFillColor();
        }

        #endregion

        #region private methods
        protected Polygon createDrawnPolygon() {
            Polygon ply = new Polygon() { Closed = false, Pen = getBorderColor(), Fill = getHighlightedFillColor(), FillOpacity = FILL_OPACITY };
            return ply;
        }
        #endregion

        #region Annotation region interface stuffs

        public override bool Draw(
            System.Drawing.Graphics g,
            System.Drawing.RectangleF clip,
            int z,
            int t,
            int localeInt,
            float scale) {

            // Annotations outside the frame are skipped but still report true.
            if (!IsInFrame(t, z, localeInt))
                return true;

            region.Draw(g, clip, z, t, scale);
            drawAnnotation(g, scale);
            return true;
        }

        [Spec(2601)]
        private void drawAnnotation(Graphics g, float scale) {
            if (IsEditing) return;
            string annotationText = AnnotationText + MeasurementUnit;
            SizeF textSize = g.MeasureString(annotationText, MEASUREMENT_LABEL_FONT);

            Matrix mtxt = AnnotationUtil.TransformForText(g, 1f / scale, Center, textSize);
            AnnotationUtil.DrawText(this, MEASUREMENT_LABEL_FONT, g, annotationText, textSize);

            g.Transform = mtxt;
        }

        public void AddPoint(PointF point) {
            region.Add(point);
            freeAnnotation.AddPoint(point);
        }

        /// <summary>
        /// Empties both point lists and reopens the polygon; the fill brush is left as it is.
        /// </summary>
        public void RemoveAllPoints() {
            region.Points = new PointF[0];
            freeAnnotation.Points = new PointF[0];
            region.Closed = false;
        }

        /// <summary>
        /// The model receives the polygon's points, so any point added only to the model is
        /// replaced here.
        /// </summary>
        public void Finish() {
            region.Closed = true;
            IsEditing = false;
            freeAnnotation.SetPoints(region.Points);
        }



        #endregion
    }
}
