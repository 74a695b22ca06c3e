/*
 * Keeps the calibration and time-frame overlay settings of a gallery preview and applies them to
 * one overlay model per previewed frame. Setting TimeFramesToPreview rebuilds the models through
 * setupModels. setupModels asks DataLinkingService for time-lapsed models, wraps each one, and
 * lets setupModel copy every current setting onto it. After that, each setting's setter writes its
 * new value straight to all existing models, so the fields and the models stay in step. Refresh
 * draws every model through drawModel, which renders its bitmap with VisualService and records the
 * source image resolution.
 */
using GalaSoft.MvvmLight;
using ValbeVio.MainGUI.Enums.GalleryViewer;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using ValbeVio.MainGUI.Model.GalleryViewer;
using ValbeVio.MainGUI.Utility.WPF;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;

namespace ValbeVio.MainGUI.ViewModels.GalleryViewer
{
    /// <summary>
    /// Settings are held in fields here as well as on the models, because setupModel reads these
    /// fields whenever the models are rebuilt.
    /// </summary>
    public class CalibrationOverlayedVM : PreviewVM
    {
        public CalibrationOverlayedVM(IGVVisualService visualService, IGVFrameService frameService, IGVDataLinkingService dataLinkingService) : base(visualService, frameService, dataLinkingService) { }

        #region P:CalibrationMarginLeft
        public const string CalibrationMarginLeftPropertyName = "CalibrationMarginLeft";

        /// <summary>
        /// The margin sides are stored even while there are no models, so setupModel can apply them
        /// to models built later. Each change rebuilds the whole Thickness from all four stored
        /// sides.
        /// </summary>
        private double _calibrationMarginLeft = 0;
        public double CalibrationMarginLeft
        {
            get
            {
                return _calibrationMarginLeft;
            }
            set
            {
                _calibrationMarginLeft = value;
                RaisePropertyChanged(CalibrationMarginLeftPropertyName);

                // There is no equality check here, so every assignment, even of the same value,
                // replaces CalibrationMargin on every model.
                updateModelCalibrationMargins();
            }
        }
        #endregion
        #region P:CalibrationMarginTop
        public const string CalibrationMarginTopPropertyName = "CalibrationMarginTop";

        private double _calibrationMarginTop = 0;
        public double CalibrationMarginTop
        {
            get
            {
                return _calibrationMarginTop;
            }
            set
            {
                _calibrationMarginTop = value;
                RaisePropertyChanged(CalibrationMarginTopPropertyName);

                updateModelCalibrationMargins();
            }
        }
        #endregion
        #region P:CalibrationMarginRight
        public const string CalibrationMarginRightPropertyName = "CalibrationMarginRight";

        private double _calibrationMarginRight = 0;
        public double CalibrationMarginRight
        {
            get
            {
                return _calibrationMarginRight;
            }
            set
            {
                _calibrationMarginRight = value;
                RaisePropertyChanged(CalibrationMarginRightPropertyName);

                updateModelCalibrationMargins();
            }
        }
        #endregion
        #region P:CalibrationMarginBottom
        public const string CalibrationMarginBottomPropertyName = "CalibrationMarginBottom";

        private double _calibrationMarginBottom = 0;
        public double CalibrationMarginBottom
        {
            get
            {
                return _calibrationMarginBottom;
            }
            set
            {
                _calibrationMarginBottom = value;
                RaisePropertyChanged(CalibrationMarginBottomPropertyName);

                updateModelCalibrationMargins();
            }
        }
        #endregion

        #region P:TimeMarginLeft
        public const string TimeMarginLeftPropertyName = "TimeMarginLeft";

        /// <summary>
        /// The time margins work the same way as the calibration margins. The four sides are stored
        /// separately and combined into TimeMargin by updateModelTimeMargins and setupModel.
        /// </summary>
        private double _timeMarginLeft = 0;
        public double TimeMarginLeft
        {
            get
            {
                return _timeMarginLeft;
            }
            set
            {
                _timeMarginLeft = value;
                RaisePropertyChanged(TimeMarginLeftPropertyName);

                updateModelTimeMargins();
            }
        }
        #endregion
        #region P:TimeMarginTop
        public const string TimeMarginTopPropertyName = "TimeMarginTop";

        private double _timeMarginTop = 0;
        public double TimeMarginTop
        {
            get
            {
                return _timeMarginTop;
            }
            set
            {
                _timeMarginTop = value;
                RaisePropertyChanged(TimeMarginTopPropertyName);

                updateModelTimeMargins();
            }
        }
        #endregion
        #region P:TimeMarginRight
        public const string TimeMarginRightPropertyName = "TimeMarginRight";

        private double _timeMarginRight = 0;
        public double TimeMarginRight
        {
            get
            {
                return _timeMarginRight;
            }
            set
            {
                _timeMarginRight = value;
                RaisePropertyChanged(TimeMarginRightPropertyName);

                updateModelTimeMargins();
            }
        }
        #endregion
        #region P:TimeMarginBottom
        public const string TimeMarginBottomPropertyName = "TimeMarginBottom";

        private double _timeMarginBottom = 0;
        public double TimeMarginBottom
        {
            get
            {
                return _timeMarginBottom;
            }
            set
            {
                _timeMarginBottom = value;
                RaisePropertyChanged(TimeMarginBottomPropertyName);

                updateModelTimeMargins();
            }
        }
        #endregion

        public const string DisplayTimeframeOverlayPropertyName = "DisplayTimeframeOverlay";
        /// <summary>
        /// Defaults to All, so until it is changed every model built by setupModel gets
        /// TimeVisibility Visible.
        /// </summary>
        private DisplayOverlayFrames _displayTimeframeOverlay = DisplayOverlayFrames.All;
        public DisplayOverlayFrames DisplayTimeframeOverlay
        {
            get
            {
                return _displayTimeframeOverlay;
            }
            set
            {
                // With no models the new value is dropped and the old one stays. A choice made
                // before the models exist is therefore lost; setupModel gives new models their
                // visibility from this setting.
                if (CalibrationOverlayedModels == null || CalibrationOverlayedModels.Count == 0) return;
                // The equality check comes after the model check, so assigning the current value
                // does nothing and raises no notification.
                if (_displayTimeframeOverlay == value) return;

                _displayTimeframeOverlay = value;

                // Visibility is reassigned for every model, not only for those whose state
                // changes. In WPF, Hidden (unlike Collapsed) keeps a hidden overlay's layout
                // space.
                switch (DisplayTimeframeOverlay)
                {
                    case DisplayOverlayFrames.All:
                        foreach (var item in CalibrationOverlayedModels)
                        {
                            item.TimeVisibility = Visibility.Visible;
                        }
                        break;
                    case DisplayOverlayFrames.First:
                        CalibrationOverlayedModels.First().TimeVisibility = Visibility.Visible;
                        for (int index = 1; index < CalibrationOverlayedModels.Count; index++)
                        {
                            CalibrationOverlayedModels[index].TimeVisibility = Visibility.Hidden;
                        }
                        break;
                    // With one model, First and Last are the same item and the loop is empty. With
                    // four models, items 0 and 3 stay visible and items 1 and 2 are hidden.
                    case DisplayOverlayFrames.FirstAndLast:
                        CalibrationOverlayedModels.First().TimeVisibility = Visibility.Visible;
                        CalibrationOverlayedModels.Last().TimeVisibility = Visibility.Visible;
                        for (int index = 1; index < CalibrationOverlayedModels.Count - 1; index++)
                        {
                            CalibrationOverlayedModels[index].TimeVisibility = Visibility.Hidden;
                        }
                        break;
                    // The loop stops before the last index. For example, with three models,
                    // indices 0 and 1 are hidden and index 2 is visible.
                    case DisplayOverlayFrames.Last:
                        CalibrationOverlayedModels.Last().TimeVisibility = Visibility.Visible;
                        for (int index = 0; index < CalibrationOverlayedModels.Count - 1; index++)
                        {
                            CalibrationOverlayedModels[index].TimeVisibility = Visibility.Hidden;
                        }
                        break;
                    case DisplayOverlayFrames.None:
                        foreach (var item in CalibrationOverlayedModels)
                        {
                            item.TimeVisibility = Visibility.Hidden;
                        }
                        break;
                    // Any other value stores the setting but leaves every model's visibility as it
                    // was.
                    default:
                        break;
                }

                RaisePropertyChanged(DisplayTimeframeOverlayPropertyName);
            }
        }

        public const string DisplayTimeLocationPropertyName = "DisplayTimeLocation";
        private DisplayOverlayLocation _displayTimeLocation = DisplayOverlayLocation.Bottom;
        public DisplayOverlayLocation DisplayTimeLocation
        {
            get
            {
                return _displayTimeLocation;
            }
            set
            {
                // Only a null collection drops the value. An empty collection still stores it, and
                // setupModel applies it to models created later.
                if (CalibrationOverlayedModels == null) return;
                if (_displayTimeLocation == value) return;

                _displayTimeLocation = value;
                foreach (var model in CalibrationOverlayedModels)
                {
                    model.TimeLocation = DisplayTimeLocation;
                }

                // The row is recomputed because, with Outside placement, it depends on whether the
                // location is at the top.
                int gridRow = getCorrectGridRow(DisplayTimeLocation, TimePlacement);
                foreach (var model in CalibrationOverlayedModels)
                {
                    model.TimeGridRow = gridRow;
                }

                RaisePropertyChanged(DisplayTimeLocationPropertyName);
            }
        }

        public const string DisplayCalibrationOverlayPropertyName = "DisplayCalibrationOverlay";
        private DisplayOverlayFrames _displayCalibrationOverlay = DisplayOverlayFrames.All;
        public DisplayOverlayFrames DisplayCalibrationOverlay
        {
            get
            {
                return _displayCalibrationOverlay;
            }
            set
            {
                // Follows the same rules as DisplayTimeframeOverlay, but sets
                // CalibrationVisibility. A value assigned while there are no models is dropped
                // here as well.
                if (CalibrationOverlayedModels == null || CalibrationOverlayedModels.Count == 0) return;
                if (_displayCalibrationOverlay == value) return;

                _displayCalibrationOverlay = value;

                switch (DisplayCalibrationOverlay)
                {
                    case DisplayOverlayFrames.All:
                        foreach (var item in CalibrationOverlayedModels)
                        {
                            item.CalibrationVisibility = Visibility.Visible;
                        }
                        break;
                    case DisplayOverlayFrames.First:
                        CalibrationOverlayedModels.First().CalibrationVisibility = Visibility.Visible;
                        for (int index = 1; index < CalibrationOverlayedModels.Count; index++)
                        {
                            CalibrationOverlayedModels[index].CalibrationVisibility = Visibility.Hidden;
                        }
                        break;
                    case DisplayOverlayFrames.FirstAndLast:
                        CalibrationOverlayedModels.First().CalibrationVisibility = Visibility.Visible;
                        CalibrationOverlayedModels.Last().CalibrationVisibility = Visibility.Visible;
                        for (int index = 1; index < CalibrationOverlayedModels.Count - 1; index++)
                        {
                            CalibrationOverlayedModels[index].CalibrationVisibility = Visibility.Hidden;
                        }
                        break;
                    case DisplayOverlayFrames.Last:
                        CalibrationOverlayedModels.Last().CalibrationVisibility = Visibility.Visible;
                        for (int index = 0; index < CalibrationOverlayedModels.Count - 1; index++)
                        {
                            CalibrationOverlayedModels[index].CalibrationVisibility = Visibility.Hidden;
                        }
                        break;
                    case DisplayOverlayFrames.None:
                        foreach (var item in CalibrationOverlayedModels)
                        {
                            item.CalibrationVisibility = Visibility.Hidden;
                        }
                        break;
                    default:
                        break;
                }

                RaisePropertyChanged(DisplayCalibrationOverlayPropertyName);
            }
        }

        public const string DisplayCalibrationLocationPropertyName = "DisplayCalibrationLocation";
        /// <summary>
        /// Starts at the enum's default value, since no initializer is given.
        /// </summary>
        private DisplayOverlayLocation _displayCalibrationLocation;
        public DisplayOverlayLocation DisplayCalibrationLocation
        {
            get
            {
                return _displayCalibrationLocation;
            }
            set
            {
                // As with the time location, only a null collection drops the value.
                if (CalibrationOverlayedModels == null) return;
                if (_displayCalibrationLocation == value) return;

                _displayCalibrationLocation = value;
                foreach (var model in CalibrationOverlayedModels)
                {
                    model.CalibrationLocation = DisplayCalibrationLocation;
                }

                int gridRow = getCorrectGridRow(DisplayCalibrationLocation, CalibrationPlacement);
                foreach (var model in CalibrationOverlayedModels)
                {
                    model.CalibrationGridRow = gridRow;
                }

                RaisePropertyChanged(DisplayCalibrationLocationPropertyName);
            }
        }

        /// <summary>
        /// Placement only decides the grid row through getCorrectGridRow; the models never receive
        /// the placement value itself.
        /// </summary>
        private DisplayOverlayPlacement _calibrationPlacement;
        public DisplayOverlayPlacement CalibrationPlacement
        {
            get
            {
                return _calibrationPlacement;
            }
            set
            {
                // There is no equality check, so every assignment recomputes CalibrationGridRow
                // and rewrites it on all models. No property change is raised.
                if (CalibrationOverlayedModels == null) return;

                _calibrationPlacement = value;

                int gridRow = getCorrectGridRow(DisplayCalibrationLocation, CalibrationPlacement);
                foreach (var model in CalibrationOverlayedModels)
                {
                    model.CalibrationGridRow = gridRow;
                }
            }
        }

        private DisplayOverlayPlacement _timePlacement;
        public DisplayOverlayPlacement TimePlacement
        {
            get
            {
                return _timePlacement;
            }
            set
            {
                // Same behaviour as CalibrationPlacement, applied to TimeGridRow together with
                // DisplayTimeLocation.
                if (CalibrationOverlayedModels == null) return;

                _timePlacement = value;

                int gridRow = getCorrectGridRow(DisplayTimeLocation, TimePlacement);
                foreach (var model in CalibrationOverlayedModels)
                {
                    model.TimeGridRow = gridRow;
                }
            }
        }

        public const string TimeframeOverlayColorPropertyName = "TimeframeOverlayColor";
        /// <summary>
        /// White by default; setupModel copies this value to each new model's TimeFrameColor.
        /// </summary>
        private Color _timeframeOverlayColor = Colors.White;
        public Color TimeframeOverlayColor
        {
            get
            {
                return _timeframeOverlayColor;
            }
            set
            {
                // A null collection drops the new colour; an empty one keeps it for setupModel.
                if (CalibrationOverlayedModels == null) return;
                if (_timeframeOverlayColor == value) return;

                _timeframeOverlayColor = value;

                foreach (var model in CalibrationOverlayedModels)
                {
                    model.TimeFrameColor = TimeframeOverlayColor;
                }

                RaisePropertyChanged(TimeframeOverlayColorPropertyName);
            }
        }

        public const string CalibrationOverlayColorPropertyName = "CalibrationOverlayColor";
        private Color _calibrationOverlayColor = Colors.White;
        public Color CalibrationOverlayColor
        {
            get
            {
                return _calibrationOverlayColor;
            }
            set
            {
                if (CalibrationOverlayedModels == null) return;
                if (_calibrationOverlayColor == value) return;

                _calibrationOverlayColor = value;

                foreach (var model in CalibrationOverlayedModels)
                {
                    model.CalibrationColor = CalibrationOverlayColor;
                }

                RaisePropertyChanged(CalibrationOverlayColorPropertyName);
            }
        }

        public const string ExportScalePropertyName = "ExportScale";
        /// <summary>
        /// ExportScale is a percentage. A value of 100 leaves DisplayImgSize as it is, 50 gives
        /// models half of it, and 200 gives twice it.
        /// </summary>
        private double _exportScale = 100;
        public double ExportScale
        {
            get
            {
                return _exportScale;
            }
            set
            {
                // setupModel starts new models at this scale of DisplayImgSize, so the scale
                // carries over when the models are rebuilt.
                if (CalibrationOverlayedModels == null) return;

                // There is no equality check, so every assignment resizes all models and raises a
                // change notification.
                _exportScale = value;

                foreach (var model in CalibrationOverlayedModels)
                {
                    model.DisplaySize = GVCalibrationOverlayedModel.DisplayImgSize * ExportScale / 100;
                }

                RaisePropertyChanged(ExportScalePropertyName);
            }
        }

        public const string CalibrationOverlayedModelsPropertyName = "CalibrationOverlayedModels";
        protected ObservableCollection<IGVCalibrationOverlayModel> _calibrationOverlayedModels;
        /// <summary>
        /// Replacing the collection does not itself set up the models. setupModel copies size,
        /// colours, locations, margins, visibility and grid rows.
        /// </summary>
        public ObservableCollection<IGVCalibrationOverlayModel> CalibrationOverlayedModels
        {
            get
            {
                return _calibrationOverlayedModels;
            }
            set
            {
                _calibrationOverlayedModels = value;

                RaisePropertyChanged(CalibrationOverlayedModelsPropertyName);
            }
        }

        /// <summary>
        /// Every assignment of the frame list, including the same list, rebuilds the overlay models
        /// from scratch.
        /// </summary>
        public override IList<int> TimeFramesToPreview
        {
            get => base.TimeFramesToPreview;
            set
            {
                base.TimeFramesToPreview = value;

                // This runs after base has stored the list, because setupModels reads
                // TimeFramesToPreview.
                setupModels();
            }
        }

        /// <summary>
        /// Leaves the current models in place when there are no frames or no source data. Otherwise
        /// it replaces the whole collection.
        /// </summary>
        protected virtual void setupModels()
        {
            if (TimeFramesToPreview.IsNullOrEmpty()) return;
            if (SrcGVData == null) return;

            var timelapsedModels = DataLinkingService.GetTimeLapsedModels(SrcGVData, TimeFramesToPreview);
            // A null result yields an empty collection, so the setters and Refresh then see Count
            // 0 rather than null. Each linked model's TFrame and SrcObject are wrapped in a new
            // GVCalibrationOverlayedModel.
            CalibrationOverlayedModels = timelapsedModels == null
                                       ? new ObservableCollection<IGVCalibrationOverlayModel>()
                                       : new ObservableCollection<IGVCalibrationOverlayModel>(timelapsedModels.Select(x => new GVCalibrationOverlayedModel(x.TFrame, x.SrcObject)));

            // Models are configured only after the collection is assigned, because setupModel uses
            // each model's index and the count in CalibrationOverlayedModels to decide First and
            // Last visibility.
            foreach (var model in CalibrationOverlayedModels)
            {
                setupModel(model);
            }
        }

        protected virtual void setupModel(IGVCalibrationOverlayModel model)
        {
            if (model == null) return;

            // Routes the model's draw requests to HandleModelRequestDraw. Each call adds one more
            // subscription, so a model passed through here twice gets the handler twice.
            model.RequestDraw += HandleModelRequestDraw;

            model.DisplaySize = GVCalibrationOverlayedModel.DisplayImgSize * ExportScale / 100;
            model.CalibrationColor = CalibrationOverlayColor;
            model.CalibrationLocation = DisplayCalibrationLocation;
            model.CalibrationMargin = new Thickness(CalibrationMarginLeft, CalibrationMarginTop, CalibrationMarginRight, CalibrationMarginBottom);
            model.TimeFrameColor = TimeframeOverlayColor;
            model.TimeLocation = DisplayTimeLocation;
            model.TimeMargin = new Thickness(TimeMarginLeft, TimeMarginTop, TimeMarginRight, TimeMarginBottom);

            // Index -1 and count 0 result when the collection is null. Index -1 also results when
            // the model is not in the collection.
            int index = CalibrationOverlayedModels == null ? -1 : CalibrationOverlayedModels.IndexOf(model);
            int count = CalibrationOverlayedModels == null ? 0 : CalibrationOverlayedModels.Count;
            model.TimeVisibility = getOverlayVisibility(DisplayTimeframeOverlay, index, count);
            model.CalibrationVisibility = getOverlayVisibility(DisplayCalibrationOverlay, index, count);
            model.TimeGridRow = getCorrectGridRow(DisplayTimeLocation, TimePlacement);
            model.CalibrationGridRow = getCorrectGridRow(DisplayCalibrationLocation, CalibrationPlacement);
        }

        /// <summary>
        /// Applies the setters' visibility rules to a single model. For example, with count 5 and
        /// FirstAndLast, indices 0 and 4 get Visible and 1 to 3 get Hidden. With index -1 and count
        /// 0, Last and FirstAndLast both give Visible, because count - 1 is also -1.
        /// </summary>
        private static Visibility getOverlayVisibility(DisplayOverlayFrames frames, int index, int count)
        {
            switch (frames)
            {
                case DisplayOverlayFrames.First:
                    return index == 0 ? Visibility.Visible : Visibility.Hidden;
                case DisplayOverlayFrames.FirstAndLast:
                    return index == 0 || index == count - 1 ? Visibility.Visible : Visibility.Hidden;
                case DisplayOverlayFrames.Last:
                    return index == count - 1 ? Visibility.Visible : Visibility.Hidden;
                case DisplayOverlayFrames.None:
                    return Visibility.Hidden;
                // All and any other value make the overlay visible. This differs from the setters,
                // whose default branch changes nothing.
                default:
                    return Visibility.Visible;
            }
        }

        /// <summary>
        /// Skips a null or empty collection. The margin fields keep the new value either way, ready
        /// for setupModel.
        /// </summary>
        private void updateModelCalibrationMargins()
        {
            if (CalibrationOverlayedModels.IsNullOrEmpty()) return;
            foreach (var model in CalibrationOverlayedModels)
            {
                model.CalibrationMargin = new Thickness(CalibrationMarginLeft, CalibrationMarginTop, CalibrationMarginRight, CalibrationMarginBottom);
            }
        }

        private void updateModelTimeMargins()
        {
            if (CalibrationOverlayedModels.IsNullOrEmpty()) return;
            foreach (var model in CalibrationOverlayedModels)
            {
                model.TimeMargin = new Thickness(TimeMarginLeft, TimeMarginTop, TimeMarginRight, TimeMarginBottom);
            }
        }

        /// <summary>
        /// Returns false when there is nothing to draw. Otherwise it draws each model in order and
        /// returns true, without reporting whether any single draw produced an image.
        /// </summary>
        public override bool Refresh()
        {
            if (CalibrationOverlayedModels.IsNullOrEmpty()) return false;

            foreach (var model in CalibrationOverlayedModels)
            {
                drawModel(model);
            }

            return true;
        }

        /// <summary>
        /// Maps location and placement to a row from 0 to 2. Inside always uses row 1. Outside uses
        /// row 0 for Top, TopLeft or TopRight and row 2 for every other location; for example,
        /// Bottom with Outside gives 2. Any other placement falls back to row 1.
        /// </summary>
        private static int getCorrectGridRow(DisplayOverlayLocation location, DisplayOverlayPlacement placement)
        {
            switch (placement)
            {
                case DisplayOverlayPlacement.Inside:
                    return 1;

                case DisplayOverlayPlacement.Outside:
                    if (location == DisplayOverlayLocation.Top || location == DisplayOverlayLocation.TopLeft || location == DisplayOverlayLocation.TopRight)
                        return 0;
                    else
                        return 2;

                default:
                    break;
            }
            return 1;
        }

        protected override void drawModel(IGVBasicModel gm)
        {
            // GetBitmapSrc renders with _padding on both axes and the current ScaleMode, and
            // reports the source image size through originalImgSz.
            var src = VisualService.GetBitmapSrc(gm, out System.Drawing.Size originalImgSz, _padding, _padding, ScaleMode);

            // A non-positive width or height returns early, leaving the model's previous ImgSrc
            // and OriginalImageRes untouched.
            if (originalImgSz.Width <= 0 || originalImgSz.Height <= 0) return;

            //draw center circle based on cell and location so it shows real position of cell
            if (_showCenterSphere)
                VisualService.AddCenterCircle(src, gm, _padding, _padding, ScaleMode);

            // A null bitmap from the visual service gives a null ImgSrc. OriginalImageRes is then
            // converted from System.Drawing.Size to the WPF Size, and this is the width that
            // SavableVM.ensureSameScale compares.
            gm.ImgSrc = src?.ToBitmapSource();
            (gm as IGVCalibrationOverlayModel).OriginalImageRes = new Size(originalImgSz.Width, originalImgSz.Height);
        }
    }
}
