using System;
using System.Windows;
using System.Windows.Media;
using ValbeVio.MainGUI.Enums.GalleryViewer;
using ValbeVio.MainGUI.Helpers;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using DravoNia.Imaging;

namespace ValbeVio.MainGUI.Model.GalleryViewer
{
    /// <summary>
    ///     View model for the scale bar displayed below a ZirconImage's image display area.
    /// </summary>
    /// <seealso cref="GalleryViewer.ImageZ.CalibrationControl" />
    public class GVCalibrationOverlayedModel : GVModelBase, IGVCalibrationOverlayModel
    {
        //Defaults
        #region DEFAULTS

        /// <summary>
        /// Height of calibration bar
        /// </summary>
        protected double _calibrationSize = 36;

        /// <summary>
        /// Grid Row of Time Frame Model
        /// </summary>
        protected int _timeGridRow = 1;

        /// <summary>
        /// Grid Row of Calibration Model
        /// </summary>
        protected int _cGridRow = 1;

        #endregion DEFAULTS

        //Properties
        #region PROPERTIES

        /// <summary>
        /// zoom level used for displaying image. Image are displayed pretty confusingly. Drawing is actually done
        /// in CalibrationContainer. This CalibrationContainer is done so that the Calibration Overlayed displayed
        /// are consistent with the Gallery View's default zoom level of 1. Changes in CalibrationContainer's zoom
        /// level would not update the values of Calibration overlayed.
        /// </summary>
        private double _zoomLv = 1;

        /// <summary>
        /// should be the same as the value in GalleryViewerContainerModel
        /// </summary>
        public override double ZoomLv
        {
            get => _zoomLv;
            set
            {
                // Every value is stored and redrawn, even when unchanged; UnitsInCalibrationBar is
                // re-announced although its formula does not read ZoomLv, so bound labels simply
                // re-read the same value.
                _zoomLv = value;
                OnRequestDrawEvt();
                NotifyPropertyChanged(UnitsInCalibrationBarPropertyName);
            }
        }

        /// <summary>
        /// Size of image used for displaying gallery viewer in WPF
        /// </summary>
        public static int DisplayImgSize = 100;

        /// <summary>
        ///     Gets or sets the DoubleFrame's timeMargin property.
        /// </summary>
        public Thickness TimeMargin
        {
            get {
                return _timeMargin;
            }
            set {
                _timeMargin = value;
                NotifyPropertyChanged(TimeMarginPropertyName);
            }
        }

        /// <summary>
        ///     Gets or sets the DoubleFrame's calibrationMargin property.
        /// </summary>
        public Thickness CalibrationMargin
        {
            get  {
                return _calibrationMargin;
            } 
            set {
                _calibrationMargin = value;
                NotifyPropertyChanged(CalibrationMarginPropertyName);
            }
        }

        /// <summary>
        ///     This Model's GridRow value
        /// </summary>
        public int TimeGridRow
        {
            get {
                return _timeGridRow;
            }
            set
            {
                // Equal values return early so no change notice is raised for a no-op set.
                if (_timeGridRow == value)
                    return;

                _timeGridRow = value;
                NotifyPropertyChanged(TimeGridRowPropertyName);
            }
        }

        public int CalibrationGridRow
        {
            get {
                return _cGridRow;
            }
            set
            {
                // Same early return as TimeGridRow: an unchanged row raises no notice.
                if (_cGridRow == value)
                    return;

                _cGridRow = value;
                NotifyPropertyChanged(CalibrationGridRowPropertyName);
            }
        }

        /// <summary>
        ///     This Model's GridColumn value
        /// </summary>
        public int TGridCol
        {
            get
            {
                // arrangement of overlays is NOT robust in case of all overlays are top left corner
                var tLoc = TimeLocation;
                // Always column 1 whatever TimeLocation holds; only the alignment properties vary
                // with location, so overlays sharing a corner overlap.
                return 1;
            }
        }

        /// <summary>
        ///     This Model's HorizontalAlignment value
        /// </summary>
        public HorizontalAlignment TimeHorizontalAlignment
        {
            get => GetHorizontalAlignment(TimeLocation);
        }

        /// <summary>
        ///     This Model's VerticalAlignment value
        /// </summary>
        public VerticalAlignment TVerticalAlignment
        {
            get => GetVerticalAlignment(TimeLocation);
        }

        /// <summary>
        ///     This Model's HorizontalAlignment value
        /// </summary>
        public HorizontalAlignment CalibrationHorizontalAlignment
        {
            get => GetHorizontalAlignment(CalibrationLocation);
        }

        /// <summary>
        ///     This Model's VerticalAlignment value
        /// </summary>
        public VerticalAlignment CalibrationVerticalAlignment
        {
            get => GetVerticalAlignment(CalibrationLocation);
        }

        /// <summary>
        /// Height of the displayed Calibration bar, same as <paramref name="DisplaySize"/>
        /// </summary>
        public double CalibrationSize {
            get {
                return _calibrationSize;
            }
            set
            {
                // Differences within double.Epsilon count as equal, so setting the same height
                // again raises no change and no recalculation of UnitsInCalibrationBar.
                if (Math.Abs(value - _calibrationSize) <= double.Epsilon)
                    return;

                _calibrationSize = value;
                NotifyPropertyChanged(CalibrationSizePropertyName);
                // UnitsInCalibrationBar is computed, so each of its inputs (CalibrationSize,
                // DisplaySize, XYRes, OriginalImageRes) must raise this notification itself or
                // bound labels keep the stale number.
                NotifyPropertyChanged(UnitsInCalibrationBarPropertyName);
            }
        }

        /// <summary>
        ///     Number of units of measurement corresponding to the width of the Scalebar.
        /// </summary>
        public double UnitsInCalibrationBar
        {
            //Display Height is the same as Display size....
            get => Math.Round(CalibrationSize / DisplaySize * (XYRes * OriginalImageRes.Width), 1);
        }

        /// <summary>
        ///     Gets or sets the location where this Calibration scalebar will be rendered.
        /// </summary>
        public DisplayOverlayLocation CalibrationLocation {
            get {
                return _calibrationLocation;
            }
            set {
                // No equality check here; every set raises all three notices. The alignment
                // properties are derived from this field, so they must be announced with it.
                _calibrationLocation = value;
                NotifyPropertyChanged(CalibrationLocationPropertyName);
                NotifyPropertyChanged(CalibrationHorizontalAlignmentPropertyName);
                NotifyPropertyChanged(CalibrationVerticalAlignmentPropertyName);
            }
        }

        /// <summary>
        ///     Gets or sets the location where this TimeFrame View will be rendered.
        /// </summary>
        public DisplayOverlayLocation TimeLocation
        {
            get {
                return _timeLocation;
            } 
            set {
                // Grid row and column are announced too so bindings re-read them after a move,
                // though neither getter reads the location's value.
                _timeLocation = value;
                NotifyPropertyChanged(TimeLocationPropertyName);
                NotifyPropertyChanged(TimeHorizontalAlignmentPropertyName);
                NotifyPropertyChanged(TimeVerticalAlignmentPropertyName);
                NotifyPropertyChanged(TimeGridRowPropertyName);
                NotifyPropertyChanged(TimeGridColPropertyName);
            }
        }

        /// <summary>
        ///     Gets or sets the visibility of the CalibrationControl. When hidden, the Calibration Control is not rendered.
        /// </summary>
        public Visibility CalibrationVisibility
        {
            get => _calibrationVisibility;
            set
            {
                _calibrationVisibility = value;
                NotifyPropertyChanged(CalibrationVisibilityPropertyName);
            }
        }

        /// <summary>
        ///     Number of pixels that a view of this image will be scaled down to.
        /// </summary>
        public override double DisplaySize
        {
            get => base.DisplaySize;
            set
            {
                // Storage lives in the base class; this override adds only the notice for the
                // derived unit count.
                base.DisplaySize = value;
                NotifyPropertyChanged(UnitsInCalibrationBarPropertyName);
            }
        }

        #region TIME FRAMEVISIBILITY

        public virtual Color TimeFrameColor {
            get {
                return _timeFrameColor;
            }
            set
            {
                _timeFrameColor = value;
                // The brush is rebuilt on every colour set, so TimeFrameBrush always matches
                // TimeFrameColor; both notices follow.
                _timeFrameBrush = new SolidColorBrush(value);

                NotifyPropertyChanged(TimeFrameColorPropertyName);
                NotifyPropertyChanged(TimeFrameBrushPropertyName);
            }
        }

        public virtual Brush TimeFrameBrush => _timeFrameBrush;

        /// <summary>
        /// Get; set for property Size of Image of ZStack. Original images are stored as raw 16bit data and as such
        /// need to use its original resolution, rather than the view port image, which is resized.
        /// </summary>
        public virtual Size OriginalImageRes {
            get {
                return _originalImageRes;
            }
            set
            {
                // Notices fire only when the size really changes, since Size compares by value.
                if (_originalImageRes != value)
                {
                    _originalImageRes = value;
                    NotifyPropertyChanged(OriginalImageResPropertyName);
                    NotifyPropertyChanged(UnitsInCalibrationBarPropertyName);
                }
            }
        }

        public Visibility TimeVisibility
        {
            get => _timeVisibility;
            set
            {
                _timeVisibility = value;
                NotifyPropertyChanged(TimeVisibilityPropertyName);
            }
        }

        #endregion

        /// <summary>
        ///     Colour used to render the Calibration Control.
        /// </summary>
        public virtual Color CalibrationColor
        {
            get => _calibrationColor;
            set
            {
                _calibrationColor = value;

                NotifyPropertyChanged(CalibrationColorPropertyName);
            }
        }

        /// <summary>
        ///     Resolution of Z-Stack Image in micrometres per pixel for X and Y dimensions.
        /// </summary>
        public override double XYRes
        {
            get => base.XYRes;
            set
            {
                // XYRes feeds UnitsInCalibrationBar, so its notice must follow the base set.
                base.XYRes = value;
                NotifyPropertyChanged(UnitsInCalibrationBarPropertyName);
            }
        }

        /// <summary>
        /// Overriden should also notify units in calibration bar . Similar
        /// to setting XYRes
        /// </summary>
        public override void UpdateXYTResAndUnits()
        {
            // The base update runs first so the notice below reports the refreshed resolution.
            base.UpdateXYTResAndUnits();
            NotifyPropertyChanged(UnitsInCalibrationBarPropertyName);
        }

        #endregion PROPERTIES

        #region FIELDS

        #region TIME FRAME

        public const string TimeMarginPropertyName = "TimeMargin";
        public const string CalibrationMarginPropertyName = "CalibrationMargin";
        protected Color _timeFrameColor;
        protected Brush _timeFrameBrush;
        protected DisplayOverlayLocation _timeLocation;
        public const string TimeFrameColorPropertyName = "TimeFrameColor";
        public const string TimeLocationPropertyName = "TimeLocation";
        public const string TimeHorizontalAlignmentPropertyName = "TimeHorizontalAlignment";
        public const string TimeVerticalAlignmentPropertyName = "TVerticalAlignment";
        public const string TimeVisibilityPropertyName = "TimeVisibility";
        public const string TimeGridRowPropertyName = "TimeGridRow";
        public const string TimeGridColPropertyName = "TGridCol";

        protected Visibility _timeVisibility;

        #endregion TIME FRAME

        #region Calibration Bar

        protected Color _calibrationColor;
        protected DisplayOverlayLocation _calibrationLocation;
        protected Visibility _calibrationVisibility;
        protected Thickness _timeMargin;
        protected Thickness _calibrationMargin;

        public const string TimeFrameBrushPropertyName = "TimeFrameBrush";
        public const string CalibrationColorPropertyName = "CalibrationColor";
        public const string CalibrationLocationPropertyName = "CalibrationLocation";
        public const string CalibrationHorizontalAlignmentPropertyName = "CalibrationHorizontalAlignment";
        public const string CalibrationVerticalAlignmentPropertyName = "CalibrationVerticalAlignment";
        public const string CalibrationSizePropertyName = "CalibrationSize";
        public const string CalibrationVisibilityPropertyName = "CalibrationVisibility";
        public const string CalibrationGridRowPropertyName = "CalibrationGridRow";

        public const string OriginalImageResPropertyName = "OriginalImageRes";
        public const string UnitsInCalibrationBarPropertyName = "UnitsInCalibrationBar";

        #endregion Calibration Bar

        #endregion FIELDS

        /// <summary>
        ///     Default constructor. Initialises fields corresponding to model properties.
        /// </summary>
        /// <param name="obj"> Z-Stack object used to contain this Model. </param>
        /// <param name="t"> int containing Time dimension at which the gallery viewer is supposed to be overlaying at.  </param>
        public GVCalibrationOverlayedModel(int t, IGVData obj) : base(obj)
        {
            // A negative time index is rejected before the base state is touched by TFrame; zero
            // is allowed.
            if (t < 0)
                throw new ArgumentException("Dimension can't be < 0.");

            TFrame = t;
        }

        #region METHODS

        /// <summary>
        /// private method to get horizontal aligment based on <paramref name="tLoc"/>
        /// </summary>
        /// <param name="tLoc"></param>
        /// <returns></returns>
        private HorizontalAlignment GetHorizontalAlignment(DisplayOverlayLocation tLoc)
        {
            // Top and Bottom centre horizontally; values not listed also centre.
            switch (tLoc)
            {
                case DisplayOverlayLocation.Top:
                case DisplayOverlayLocation.Bottom:
                    return HorizontalAlignment.Center;
                case DisplayOverlayLocation.TopLeft:
                case DisplayOverlayLocation.BottomLeft:
                    return HorizontalAlignment.Left;
                case DisplayOverlayLocation.TopRight:
                case DisplayOverlayLocation.BottomRight:
                    return HorizontalAlignment.Right;
                default:
                    return HorizontalAlignment.Center;
            }
        }

        /// <summary>
        /// private method to get VerticalAlignment based on <paramref name="tLoc"/>
        /// </summary>
        /// <param name="tLoc"></param>
        /// <returns></returns>
        private VerticalAlignment GetVerticalAlignment(DisplayOverlayLocation tLoc)
        {
            // Unlisted locations fall back to Bottom, matching Bottom, BottomLeft and BottomRight.
            switch (tLoc)
            {
                case DisplayOverlayLocation.Top:
                case DisplayOverlayLocation.TopLeft:
                case DisplayOverlayLocation.TopRight:
                    return VerticalAlignment.Top;

                case DisplayOverlayLocation.Bottom:
                case DisplayOverlayLocation.BottomLeft:
                case DisplayOverlayLocation.BottomRight:
                    return VerticalAlignment.Bottom;
                default:
                    return VerticalAlignment.Bottom;
            }
        }

        #endregion METHODS
    }
}
