/*
 * Displays a freehand annotation filled with the model's FillColor and labels measurements that
 * are not intensity with a bare number. The normal and highlighted fills use the same colour, so
 * selection does not change the fill. The model must implement IMeasurementAnnotationRegion for
 * the casts to succeed.
 */
using System;
using System.Drawing;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.ViewModels;
using System.Drawing.Drawing2D;
using ValbeVio.SVMeasurement.Objects;
using DravoNia.Imaging.Interfaces;
using DravoNia.Imaging.Enums;

namespace ValbeVio.SVMeasurement.ViewModels {
    public class GVFreehandAnnotationViewModel : FreehandAnnotationViewModel {

        #region private stuffs for desiging annotation polygon

        protected override Pen getBorderColor() {
            return new Pen(Brushes.SkyBlue, 1f) { LineJoin = LineJoin.Round, StartCap = LineCap.Round, EndCap = LineCap.Round };
        }
        protected override SolidBrush getFillColor() {
            // Called from the base constructor after the model has been assigned, so the model's
            // colour is used from the start.
            if (freeAnnotation != null)
                return new SolidBrush(((IMeasurementAnnotationRegion)freeAnnotation).FillColor);
            return base.getFillColor();
        }
        protected override SolidBrush getHighlightedFillColor() {
            if (freeAnnotation != null)
                return new SolidBrush(((IMeasurementAnnotationRegion)freeAnnotation).FillColor);
            return base.getHighlightedFillColor();
        }
        #endregion

        #region public methods

        public GVFreehandAnnotationViewModel(FreehandAnnotation annotation) : base(annotation) {

        }
        #endregion

        #region properties

        public override string MeasurementUnit {
            get {
                // Only intensity measurements keep the base unit; every other type gets an empty
                // unit.
                if (!((IMeasurementAnnotationRegion)freeAnnotation).MeasurementType.Equals(MeasurementType.Intensity))
                    return string.Empty;
                return base.MeasurementUnit;
            }
        }

        public override String AnnotationText {
            get {
                IMeasurementAnnotationRegion mroi = (IMeasurementAnnotationRegion)freeAnnotation;
                if (mroi.MeasurementType.Equals(MeasurementType.Intensity))
                    return base.AnnotationText;

                // Values that are not intensity and are below 0.01 use exponential form, so 0.005
                // gives "5.00e-3". Other values get two decimals.
                string form = mroi.Measurement < 0.01 ? "{0:0.00e-0}" : "{0:0.00}";
                return String.Format(form, mroi.Measurement);
            }
        }

        #endregion
    }
}
