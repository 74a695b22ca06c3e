/*
 * Adapts the line view model to measurement lines. Pen colour comes from the model's FillColor.
 * The label text and unit depend on whether the line measures AngularDistance. The base
 * drawAnnotation joins AnnotationText and MeasurementUnit, so these overrides together decide the
 * label drawn beside the line.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.SVMeasurement.Objects;
using DravoNia.Imaging.Enums;
using DravoNia.Imaging.Interfaces;
using DravoNia.Utility;

namespace ValbeVio.SVMeasurement.ViewModels
{
    public class GVLineAnnotationViewModel : LineAnnotationViewModel
    {
        /// <summary>
        /// The pen uses the model's FillColor, so the line takes its feature's colour, and the
        /// green base pen is used only when lineAnnotation is not a measurement region. The highlighted pen differs
        /// only in width, 3 instead of 1.
        /// </summary>
        protected override Pen getNormalColor()
        {
            // A new Pen is built on each call; the base class asks for one when creating the
            // segment and again each time IsSelected changes.
            return lineAnnotation is IMeasurementAnnotationRegion
                ? new Pen(((IMeasurementAnnotationRegion)lineAnnotation).FillColor, 1) { LineJoin = LineJoin.Round, StartCap = LineCap.Round, EndCap = LineCap.Round }
                : base.getNormalColor();
        }

        protected override Pen getHighlightedColor()
        {
            return lineAnnotation is IMeasurementAnnotationRegion
                ? new Pen(((IMeasurementAnnotationRegion)lineAnnotation).FillColor, 3) { LineJoin = LineJoin.Round, StartCap = LineCap.Round, EndCap = LineCap.Round }
                : base.getHighlightedColor();
        }

        public GVLineAnnotationViewModel()
        {
        }

        public GVLineAnnotationViewModel(LineAnnotation annotation) : base(annotation)
        {
        }

        public override string MeasurementUnit
        {
            get
            {
                // Requires the model to be a GVLineAnnotation, or the cast throws. Any type other
                // than AngularDistance gets an empty unit, so its label is the bare number.
                return !((GVLineAnnotation) lineAnnotation).MeasurementType.Equals(MeasurementType.AngularDistance)
                    ? String.Empty
                    : base.MeasurementUnit;
            }
        }

        public override string AnnotationText
        {
            get
            {
                // Requires the model to implement IMeasurementAnnotationRegion, or the cast
                // throws.
                IMeasurementAnnotationRegion annotation = (IMeasurementAnnotationRegion)lineAnnotation;
                if (annotation.MeasurementType.Equals(MeasurementType.AngularDistance))
                    return base.AnnotationText;
                
                // Values below 0.01, including negatives, switch to exponent notation: 0.005
                // prints as "5.00e-3", while 12.345 prints as "12.35".
                var format = annotation.Measurement < 0.01 ? "{0:0.00e-0}" : "{0:0.00}";
                return string.Format(format, annotation.Measurement);
            }
        }
    }
}
