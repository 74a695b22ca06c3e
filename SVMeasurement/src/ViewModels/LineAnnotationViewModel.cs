using System.Drawing;
using System.Drawing.Drawing2D;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.SVMeasurement.Objects;
using DravoNia.Imaging.Enums;
using DravoNia.Imaging.Interfaces;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;

namespace ValbeVio.SVMeasurement.ViewModels
{
    /// <summary>
    /// View model for a LineAnnotation. It keeps its own Polygon for drawing, so every change to
    /// Start, End or Annotation must rebuild the polygon's points to keep the two in step.
    /// </summary>
    public class LineAnnotationViewModel : AnnotationViewModelBase
    {
        protected LineAnnotation lineAnnotation;
        protected Polygon lineSegment;
        public const string StartPropertyName = "Start", EndPropertyName = "End";

        /// <summary>
        /// A new Pen is returned on each call. This is also called from the constructor through
        /// createDrawnSegment, after lineAnnotation is assigned, so overrides may read
        /// lineAnnotation.
        /// </summary>
        protected virtual Pen getNormalColor()
        {
            return new Pen(Color.Green, 1) { LineJoin = LineJoin.Round, StartCap = LineCap.Round, EndCap = LineCap.Round };
        }

        protected virtual Pen getHighlightedColor()
        {
            return new Pen(Color.LimeGreen, 3) { LineJoin = LineJoin.Round, StartCap = LineCap.Round, EndCap = LineCap.Round };
        }

        public override bool IsSelected
        {
            get { return base.IsSelected; }
            set
            {
                // An unchanged value returns early, so the pen is replaced only on a real
                // selection change.
                if (IsSelected == value)
                    return;
                base.IsSelected = value;
                lineSegment.Pen = IsSelected ? getHighlightedColor() : getNormalColor();
            }
        }

        public override RectangleF BoundingBox
        {
            get
            {
                return lineSegment.GetBounds();
            }
        }

        public override PointF Center
        {
            get
            {
                var bounds = BoundingBox;
                // Midpoint of the bounding box: a line from (0,0) to (10,4) gives (5,2).
                return new PointF((bounds.Left + bounds.Right) / 2, (bounds.Top + bounds.Bottom) / 2);
            }
        }

        /// <summary>
        /// Initial position of <see cref="LineAnnotationViewModel"/>
        /// </summary>
        public PointF Start
        {
            get { return lineAnnotation.Start; }
            set
            {
                // Equal values return before the model changes and before PropertyChanged is
                // raised. Otherwise lineSegment.Points must be rebuilt, or the drawn line keeps
                // the old end.
                if (Start == value)
                    return;
                lineAnnotation.Start = value;
                lineSegment.Points = this.getSegmentPoints();
                OnPropertyChanged(StartPropertyName);
            }
        }

        /// <summary>
        /// Ending position of <see cref="LineAnnotationViewModel"/>
        /// </summary>
        public PointF End
        {
            get { return lineAnnotation.End; }
            set
            {
                if (End == value)
                    return;
                lineAnnotation.End = value;
                lineSegment.Points = this.getSegmentPoints();
                OnPropertyChanged(EndPropertyName);
            }
        }

        /// <summary>
        /// N/A
        /// </summary>
        public override int Identifier { get; set; }

        /// <summary>
        /// Get the reference of annotation (model) associate with the <see cref="LineAnnotationViewModel"/>
        /// </summary>
        public override IAnnotationRegion Annotation
        {
            get { return lineAnnotation; }
            set
            {
                // The polygon points are rebuilt from the new model so the drawing follows the
                // replaced annotation.
                lineAnnotation = value as LineAnnotation;
                lineSegment.Points = this.getSegmentPoints();
            }
        }

        public LineAnnotationViewModel()
            : this(new LineAnnotation())
        {
        }

        public LineAnnotationViewModel(LineAnnotation annotation)
        {
            this.lineAnnotation = annotation;
            // lineAnnotation must be assigned first, because createDrawnSegment reads Start and
            // End through it.
            lineSegment = createDrawnSegment();
        }

        /// <summary>
        /// Draw <see cref="LineAnnotationViewModel"/>'s line segment and annotation text
        /// </summary>
        /// <param name="g">Graphics object</param>
        /// <param name="clip">Viewing port area</param>
        /// <param name="z">Z depth</param>
        /// <param name="t">Time slice</param>
        /// <param name="localeInt">The index of the ROI to display.</param>
        /// <param name="scale">Pixel resolution of fov associated with the response instance</param>
        /// <returns></returns>
        public override bool Draw(Graphics g, RectangleF clip, int z, int t, int localeInt, float scale)
        {
            // A NaN Start marks a line with no position. Nothing is drawn and false is returned.
            // Only Start is checked for NaN, not End.
            if (!this.IsInFrame(t, z, localeInt) ||
                float.IsNaN(lineAnnotation.Start.X) || float.IsNaN(lineAnnotation.Start.Y))
                return false;

            lineSegment.MinimumAnchorCover = lineSegment.MinimumLineCover = float.NaN;
            lineSegment.UpdateFromPoints();
            lineSegment.Draw(g, clip, scale);

            // The label is drawn after the segment, so it appears on top of the line.
            drawAnnotation(g, scale);

            return true;
        }

        /// <summary>
        /// Create <see cref="Polygon"/> component
        /// </summary>
        /// <returns></returns>
        private Polygon createDrawnSegment()
        {
            var drawnSegment = new Polygon
            {
                Closed = false,
                Pen = getNormalColor(),
                Points =
                    this.getSegmentPoints()
            };
            return drawnSegment;
        }

        /// <summary>
        /// Get start and end points
        /// </summary>
        /// <returns>Array with start point and end points</returns>
        private PointF[] getSegmentPoints()
        {
            // Order matters: index 0 is Start and index 1 is End.
            return new[] { this.Start, End };
        }

        /// <summary>
        /// Draw <see cref="LineAnnotationViewModel"/>'s annotation text
        /// </summary>
        /// <param name="g">Graphics object</param>
        /// <param name="scale">Drawing scale</param>
        [Spec(2601)]
        private void drawAnnotation(Graphics g, float scale)
        {
            //Create annotation text
            string annotationText = AnnotationText + MeasurementUnit;

            // Determine text size
            SizeF size = g.MeasureString(annotationText, MEASUREMENT_LABEL_FONT);

            // The matrix returned here is assigned back to g.Transform after DrawText. Anything
            // that leaves between these two calls would leave the label transform on g.
            Matrix xfTemp = AnnotationUtil.TransformForText(g, 1.0f / scale,
              Start,
                End, size);

            // Draw text and restore graphics transform
            AnnotationUtil.DrawText(this, MEASUREMENT_LABEL_FONT, g, annotationText, size);

            g.Transform = xfTemp;
        }
    }
}
