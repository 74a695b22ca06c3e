/*
 * Base view model for an image annotation. It wraps an IAnnotationRegion exposed through the
 * virtual Annotation property and turns that region's measurement into display text. TFrame,
 * ZFrame and PixelResolution read and write through Annotation, while unit, scale, locale,
 * selection and editing state live in fields here. Each setter returns early on an unchanged
 * value; otherwise it raises PropertyChanged, and it also raises it for AnnotationText and
 * MeasurementUnit when the change alters them. AnnotationText converts and formats the measurement
 * according to DisplayUnit, and MeasurementUnit builds the matching unit label.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using ValbeVio.MainGUI.Interfaces;
using ValbeVio.Presentation.Support;
using DravoNia.Imaging;
using DravoNia.Imaging.Interfaces;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.ViewModels
{
    public abstract class AnnotationViewModelBase : ViewModelBase, IAnnotationViewModel, INotifyPropertyChanged
    {
        #region Consts

        /// <summary>
        /// AnnotationText prints values below this bound in exponent form, and that includes zero
        /// and negative values.
        /// </summary>
        protected const double SCIENTIFIC_NOTATION_LIMIT = 0.01;
        /// <summary>
        /// These property names are shared by several setters, so one change can notify every
        /// property that depends on it.
        /// </summary>
        public const string DisplayUnitKey = "DisplayUnit";
        public const string DisplayScaleKey = "DisplayScale";
        public const string AnnotationTextKey = "AnnotationText";
        public const string MeasurementUnitKey = "MeasurementUnit";
        #endregion

        #region Fields

        /// <summary>
        /// Static, so one font instance is shared by every annotation view model.
        /// </summary>
        protected static readonly Font MEASUREMENT_LABEL_FONT = new Font(FontFamily.GenericSansSerif, 10f);
        protected bool isSelected = false;
        protected int locale = 0; //SVP_UI_Spec
        protected bool isEditing;
        protected ValbeVio.Presentation.Support.DistanceDisplayUnit displayUnit;
        protected Double displayScale = 1; // i.e. if distance units pixels and scale is 2, result is 2 * distance
        #endregion
        
        #region Properties

        // used in MeasurementsListItem.xaml
        public virtual bool IsEditing
        {
            get { return isEditing; }
            set
            {
                if (isEditing == value)
                    return;
                isEditing = value;
                OnPropertyChanged("IsEditing");
            }
        }

        public String AnnotationName { get; set; }


        public virtual bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected == value)
                    return;
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// The resolution is stored on Annotation, not here. A new resolution changes both the
        /// converted number and the unit label, so both of those notifications follow.
        /// </summary>
        public FourRes PixelResolution
        {
            get { return Annotation.PixelResolution; }
            set
            {
                if (PixelResolution == value)
                    return;
                Annotation.PixelResolution = value;
                OnPropertyChanged("PixelResolution");
                // fire off new name for associated string (name changes 
                // with new pixel resolution)
                OnPropertyChanged(AnnotationTextKey);
                OnPropertyChanged(MeasurementUnitKey);
            }
        }

        public DistanceDisplayUnit DisplayUnit
        {
            get { return displayUnit; }
            set
            {
                if (displayUnit == value)
                    return;
                displayUnit = value;
                // Changing the unit alters both the number and its label, so three names go out in
                // one notification.
                OnPropertyChanged(DisplayUnitKey, AnnotationTextKey, MeasurementUnitKey);
            }
        }

        public Double DisplayScale
        {
            get { return displayScale; }
            set
            {
                // Double.Epsilon is the smallest positive double, so in practice only an identical
                // value counts as unchanged and skips notification.
                if (Math.Abs(displayScale - value) <= Double.Epsilon )
                    return;
                displayScale = value;
                OnPropertyChanged(DisplayScaleKey, AnnotationTextKey);
            }
        }

        public int TFrame
        {
            get { return this.Annotation.T; }
            set
            {
                if (Annotation.T == value)
                    return;
                Annotation.T = value;
                OnPropertyChanged("TFrame");
            }
        }

        public int ZFrame
        {
            get { return this.Annotation.Z; }
            set
            {
                if (Annotation.Z == value)
                    return;
                Annotation.Z = value;
                OnPropertyChanged("ZFrame");
            }
        }

        public int Locale
        {
            get { return locale; }
            set { if (locale == value) { return; } locale = value; OnPropertyChanged("Locale"); }
        }

        public virtual string AnnotationText
        {
            get
            {

                Double measurementValue;
                // For a physical display unit, this passes FourRes.Convert the measurement, the
                // resolution's XYUnit and XRes, the target unit derived from DisplayUnit,
                // DisplayScale and the annotation's Degree.
                if (this.DisplayUnit.IsPhysicalUnit())
                {
                    measurementValue = FourRes.Convert(
                        Annotation.Measurement, // e.g. value 1000
                        PixelResolution.XYUnit, //   e.g. DistanceUnit.Pixel
                        PixelResolution.XRes, // calibration e.g. DistanceUnit.Micron at XyUnit 0.1516664099693298
                        this.DisplayUnit.ToDistanceUnit(),//    e.g. DisplayUnit.Micron

                        this.DisplayScale,
                        Annotation.Degree
                    );
                }
                else if (DisplayUnit == DistanceDisplayUnit.Calibration)
                {
                    // Calibration mode converts from DistanceUnit.None into the resolution's own
                    // XYUnit with a fixed scale of 1, so DisplayScale has no effect here.
                    measurementValue = FourRes.Convert(
                        Annotation.Measurement,
                        DistanceUnit.None,
                        PixelResolution.XRes,// this value is what is changed in GalleryViewer
                        this.PixelResolution.XYUnit, //  this must remain the same else error msg gets shown

                        1d,
                        Annotation.Degree
                    );
                }
                else
                {
                    // Any other display unit shows the stored measurement as is.
                    measurementValue = Annotation.Measurement;
                }

                // Examples: 0.005 gives "5.00e-3" and 12.3456 gives "12.35". Zero is also below
                // the limit, so it gives "0.00e0".
                String formatSpecifier =
                    measurementValue < SCIENTIFIC_NOTATION_LIMIT
                    ? "{0:0.00e-0}" //unsure if 0.00e-0 gives production of 0.0001e0 or 0.0001
                    : "{0:0.00}";

                String value = String.Format(formatSpecifier, measurementValue);
                return value;
            }
        }

        /// <summary>
        /// The base returns an empty rectangle at the origin, and Center below likewise returns the
        /// origin point.
        /// </summary>
        public virtual RectangleF BoundingBox
        {
            get { return new RectangleF(); }
        }

        public virtual PointF Center
        {
            get { return new PointF(); }
        }

        public virtual String MeasurementUnit
        {
            get
            {

                String output;
                // A resolution with no unit is always labelled as pixels, whatever DisplayUnit is
                // selected.
                if (this.PixelResolution.XYUnit == DistanceUnit.None)
                {
                    output = DistanceDisplayUnit.Pixels.Abbreviate();
                }
                else if (DisplayUnit == DistanceDisplayUnit.Calibration)
                {
                    // output 'Microns' instead of 'Pixels'
                    output = FourRes.Abbreviate(this.PixelResolution.XYUnit);
                    // keep 'Pixels' if that's chosen
                    if (output.Equals(""))
                        output = DistanceDisplayUnit.Pixels.Abbreviate();
                }
                else
                {
                    // Otherwise the label is the selected display unit's own abbreviation.
                    output = this.DisplayUnit.Abbreviate();
                }
                // The exponent of Annotation.Degree is formatted and appended to whichever label
                // was chosen above.
                return output + GlobalOperations.FormatExponent(Annotation.Degree.Exponent, true);
            }
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            // Names only the annotation and its time frame; depth and locale are left out.
            return String.Format("Name: {0}, Time: {1}.", AnnotationName, TFrame);
        }

        #region Drawing
        /// <summary>
        /// Draw the annotation.
        /// </summary>
        /// <param name="g">The graphic to draw it on.</param>
        /// <param name="clip">Region being drawn to.</param>
        /// <param name="z">Depth to draw it on.</param>
        /// <param name="t">Time to draw it on.</param>
        /// <param name="localeInt">Locale to draw it on.</param>
        /// <returns>False if it was clipped during draw, true otherwise.</returns>
        public virtual bool Draw(Graphics g, RectangleF clip, int z, int t, int localeInt, float scale)
        {
            // The base draws nothing and reports false.
            return false;
        }
        #endregion

        public Boolean IsInFrame(int timeFrame, int depth, int localeInt)
        {
            // All three coordinates must match exactly. An annotation at the right time but at
            // another depth or locale is not in frame.
            return timeFrame == TFrame && depth == ZFrame && localeInt == Locale;
        }

        public void SetFrame(int timeFrame, int depth, int localeInt)
        {
            // Goes through the properties, so each changed coordinate raises its own notification,
            // and T and Z are written to Annotation.
            TFrame = timeFrame;
            ZFrame = depth;
            Locale = localeInt;
        }
        #endregion

        #region IAnnotationViewModel Members

        public virtual Int32 Identifier { get; set;}
        /// <summary>
        /// Returns null and ignores writes in the base. The properties above that read Annotation
        /// therefore need a derived class that supplies a region.
        /// </summary>
        public virtual IAnnotationRegion Annotation
        {
            get { return null; }
            set { }
        }
        #endregion
    }
}
