/*
 * Recolours the angle annotation's arms and arc with the model's FillColor. The model must
 * implement IMeasurementAnnotationRegion, otherwise the explicit cast throws InvalidCastException.
 * The parameterless constructor builds a GVAngleAnnotation.
 */
using ValbeVio.MainGUI.Utility;
using System.Drawing;
using System.Drawing.Drawing2D;
using ValbeVio.SVMeasurement.Objects;
using DravoNia.Imaging.Interfaces;

namespace ValbeVio.SVMeasurement.ViewModels {
    class GVAngleAnnotationViewModel : AngleAnnotationViewModel {

        #region protected Draw stuffs
        /// <summary>
        /// Runs inside the base constructor after the model has been assigned, so the non-null
        /// branch is taken there. The yellow fallback has no rounded caps or joins.
        /// </summary>
        protected override Pen getSegmentPen() {
            if (angleAnnotation != null)
                return new Pen(((IMeasurementAnnotationRegion)angleAnnotation).FillColor, 1f) { LineJoin = LineJoin.Round, StartCap = LineCap.Round, EndCap = LineCap.Round };
            return new Pen(Color.Yellow, 1f);
        }
        protected override Pen getHighlightedSegmentPen() {
            if (angleAnnotation != null)
                return new Pen(((IMeasurementAnnotationRegion)angleAnnotation).FillColor, 3f) { LineJoin = LineJoin.Round, StartCap = LineCap.Round, EndCap = LineCap.Round };
            return new Pen(Color.Yellow, 3f);
        }
        #endregion

        public GVAngleAnnotationViewModel() : this(new GVAngleAnnotation()) {

        }

        public GVAngleAnnotationViewModel(AngleAnnotation dataModel)
            : base(dataModel) {
        }
    }
}
