using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using ValbeVio.MainGUI.Configurations;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Utility.WPF;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Views.GalleryViewer;
using ValbeVio.MainGUI.Model.GalleryViewer;
using ValbeVio.MainGUI.Enums.GalleryViewer;
using DravoNia.Utility;
using ValbeVio.MainGUI.Enums;
using ValbeVio.MainGUI.Helper.GalleryViewer;

namespace ValbeVio.MainGUI.ViewModels.GalleryViewer
{
    public class FilmStripVM : PreviewVM, IRequestCloseViewModel
    {
        #region Constants

        /// <summary>
        /// The number of models to track around 
        /// the model currently displayed in the view.
        /// </summary>
        public static int BufferRange = 25;

        /// <summary> The name of <see cref="FilmStripModels"/> property. </summary>
        public const string FilmStripModelsPropertyName = "FilmStripModels";

        /// <summary> The name of <see cref="DefaultMinTrackSize"/> property. </summary>
        public const string DefaultMinTrackSizePropertyName = "DefaultMinTrackSize";

        /// <summary> The name of <see cref="PreviewTimeInterval"/> property. </summary>
        public const string PreviewTimeIntervalPropertyName = "PreviewTimeInterval";

        /// <summary> The name of <see cref="SelectedIndex"/> property. </summary>
        public const string SelectedTimeFramePropertyName = "SelectedIndex";

        /// <summary> The name of <see cref="PreviewPaddingLeft"/> property. </summary>
        public const string PreviewPaddingLeftPropertyName = "PreviewPaddingLeft";

        /// <summary> The name of <see cref="PreviewPaddingRight"/> property. </summary>
        public const string PreviewPaddingRightPropertyName = "PreviewPaddingRight";

        /// <summary>
        /// Name of the option window.
        /// </summary>
        public const string FilmstripOptionsName = "Filmstrip Options";

        /// <summary> The name of <see cref="IsSrcGVDataNull"/> property. </summary>
        public const string IsSrcGVDataNullPropertyName = "IsSrcGVDataNull";

        /// <summary> The name of <see cref="SrcGVData"/> property. </summary>
        public const string SrcGVDataPropertyName = "SrcGVData";
        #endregion

        #region Fields
        private int _previewPaddingLeft, _previewPaddingRight;
        private Window _optionWindow;
        private FilmStripOption _optionContent;
        private Window _modifyLblWindow;
        private Window _annotationWindow;
        private Window _collageSaveWindow;
        private CollageSaving _collageSavingContent;
        private Window _aviSaveWindow;
        private AVISaving _aviSavingContent;
        private ObservableCollection<IGVBasicModel> _filmStirpModels;
        private int _previewTimeInterval = 1;
        private int _defaultMinTrackSize = 1;
        private int _selectedIndex;
        private bool _isSrcGVDataNull = true;
        #endregion
        public event EventHandler RequestClosed;

        /// <exclude />
        public FilmStripVM(IGVVisualService visualService,
            IGVFrameService frameService,
            IGVMeasurementService measurementService,
            IGVDataLinkingService dataLinkingService)
                : base(visualService, frameService, dataLinkingService)
        {
            if (measurementService == null)
            {
                throw new ArgumentNullException("measurementService");
            }
            setupDataLinkingServiceEvts();
            setupFrameServiceEvts();
            MeasurementService = measurementService;
            setupCommands();
        }
        #region Properties

        /// <summary>
        /// Gets the AVI view model.
        /// </summary>
        /// <value>The AVI view model.</value>
        public AviVM AviVM { get; private set; }

        /// <summary>
        /// Gets the collage view model.
        /// </summary>
        /// <value>The collage view model.</value>
        public CollageVM CollageVM { get; private set; }

        /// <summary>
        /// Gets the measurement service.
        /// </summary>
        /// <value>The measurement service.</value>
        public IGVMeasurementService MeasurementService { get; private set; }

        /// <summary>
        /// Gets/sets the default minimum film strip time track size.
        /// </summary>
        /// <value>The default minimum film strip time track size.</value>
        public int DefaultMinTrackSize
        {
            get
            {
                return _defaultMinTrackSize;
            }
            set
            {
                // A track size below 1 is raised to 1. A new size only changes the paddings when
                // it exceeds the object's own frame span.
                _defaultMinTrackSize = Math.Max(1, value);
                adjustPreviewPaddings();
            }
        }

        /// <summary>
        /// Gets/sets the film strip models.
        /// </summary>
        /// <value>The film stirp models.</value>
        public ObservableCollection<IGVBasicModel> FilmStripModels
        {
            get
            {
                return _filmStirpModels;
            }
            set
            {
                if (_filmStirpModels == value)
                {
                    return;
                }
                _filmStirpModels = value;
                RaisePropertyChanged(FilmStripModelsPropertyName);
            }
        }

        /// <summary>
        /// Sets and gets the is source gv data null.
        /// </summary>
        /// <value>The is source gv data null.</value>
        public bool IsSrcGVDataNull
        {
            get
            {
                return _isSrcGVDataNull;
            }
            set
            {
                if (_isSrcGVDataNull == value)
                {
                    return;
                }
                _isSrcGVDataNull = value;
                RaisePropertyChanged(IsSrcGVDataNullPropertyName);
            }
        }

        /// <summary>
        /// Sets and gets the source gv data.
        /// </summary>
        /// <value>The source gv data.</value>
        public override IGVData SrcGVData
        {
            get
            {
                return base.SrcGVData;
            }
            set
            {
                base.SrcGVData = value;
                // The base value is read back rather than using value, in case the base setter
                // adjusts what it stores.
                IsSrcGVDataNull = SrcGVData == null;
                if (SrcGVData == null)
                {
                    // Clearing here leaves FilmStripModels as the same instance, so no change
                    // notification is raised for the property itself.
                    if (!FilmStripModels.IsNullOrEmpty())
                    {
                        FilmStripModels.Clear();
                    }

                    if (TimeFramesToPreview != null)
                    {
                        TimeFramesToPreview.Clear();
                    }
                }
                else
                {
                    // Rebuilding the frames also rebuilds the models and restores the selection,
                    // through the TimeFramesToPreview setter.
                    updateTimeFramesToPrivew();
                }

                if (CollageVM != null)
                {
                    CollageVM.SrcGVData = SrcGVData;
                }

                if (AviVM != null)
                {
                    AviVM.SrcGVData = SrcGVData;
                }
                RaisePropertyChanged(SrcGVDataPropertyName);
            }
        }

        /// <summary>
        /// Sets and gets the scale mode.
        /// </summary>
        /// <value>The scale mode.</value>
        public override ScaleMode ScaleMode
        {
            get
            {
                return base.ScaleMode;
            }
            set
            {
                base.ScaleMode = value;
                if (CollageVM != null)
                {
                    CollageVM.ScaleMode = ScaleMode;
                }

                if (AviVM != null)
                {
                    AviVM.ScaleMode = ScaleMode;
                }
            }
        }

        /// <summary>
        /// Sets and gets the padding.
        /// </summary>
        /// <value>The padding.</value>
        public override int Padding
        {
            get
            {
                return base.Padding;
            }
            set
            {
                base.Padding = value;
                if (CollageVM != null)
                {
                    CollageVM.Padding = Padding;
                }

                if (AviVM != null)
                {
                    AviVM.Padding = Padding;
                }
            }
        }

        /// <summary>
        /// Sets and gets the time frames to preview.
        /// </summary>
        /// <value>The time frames to preview.</value>
        public override IList<int> TimeFramesToPreview
        {
            get
            {
                return base.TimeFramesToPreview;
            }
            set
            {
                base.TimeFramesToPreview = value;
                // Models must be rebuilt before the selection is restored, because
                // setSelectedIndex returns early while FilmStripModels is empty.
                setupModels();
                // The backing field is written directly to skip adjustPreviewPaddings. Otherwise
                // this setter would re-enter updateTimeFramesToPrivew and recurse. The track size
                // then follows the count of frames actually shown.
                _defaultMinTrackSize = base.TimeFramesToPreview.Count;
                RaisePropertyChanged(DefaultMinTrackSizePropertyName);
                setSelectedIndex(FrameService.CurrentTFrame);
                // Syncfusion film strip doesn't seems to handle re-creating movers very well.
                // Manually set the position of the movers as workaround.
                if (!TimeFramesToPreview.IsNullOrEmpty())
                {
                    // Moves the time bar range to match the first and last previewed frames.
                    FrameService.SelectTBarRange(TimeFramesToPreview.First(), TimeFramesToPreview.Last());
                }

                if (CollageVM != null)
                {
                    // The child view models get the same list instance, not a copy.
                    CollageVM.TimeFramesToPreview = value;
                }

                if (AviVM != null)
                {
                    AviVM.TimeFramesToPreview = value;
                }
            }
        }

        /// <summary>
        /// Sets and gets the preview time interval.
        /// E.g., TimeInterval, 2, could only display those preview images at Timeframe 2, 4, 6 ... etc.
        /// </summary>
        /// <value>The preview time interval.</value>
        public int PreviewTimeInterval
        {
            get
            {
                return _previewTimeInterval;
            }
            set
            {
                // An interval below 1 is raised to 1, since GetFilmTimeRange needs a positive step.
                _previewTimeInterval = Math.Max(1, value);
                updateTimeFramesToPrivew();
                RaisePropertyChanged(PreviewTimeIntervalPropertyName);
            }
        }

        /// <summary>
        /// Sets and gets the index of the selected.
        /// </summary>
        /// <value>The index of the selected.</value>
        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                // This guard also stops a loop between FramePositionChanged and CurrentTFrame:
                // pushing the frame back to the service produces the same index, so nothing is
                // raised a second time.
                if (_selectedIndex == value)
                {
                    return;
                }
                _selectedIndex = value;
                RaisePropertyChanged(SelectedTimeFramePropertyName);

                // An index of -1, set when the current frame is not previewed, leaves
                // FrameService.CurrentTFrame unchanged.
                if (SelectedIndex >= 0 && SelectedIndex < TimeFramesToPreview.Count)
                {
                    FrameService.CurrentTFrame = TimeFramesToPreview[SelectedIndex];
                }
            }
        }

        /// <summary>
        /// Sets and gets the preview padding left.
        /// </summary>
        /// <value>The preview padding left.</value>
        public int PreviewPaddingLeft
        {
            get
            {
                return _previewPaddingLeft;
            }
            set
            {
                // Left padding is clamped so the first previewed frame never goes below 0.
                value = Math.Max(0, value);
                if (SrcGVData != null)
                {
                    value = Math.Min(value, SrcGVData.FirstFrame);
                }
                // Unchanged values return before the frame list is rebuilt.
                if (_previewPaddingLeft == value)
                {
                    return;
                }
                _previewPaddingLeft = value;
                updateTimeFramesToPrivew();
                RaisePropertyChanged(PreviewPaddingLeftPropertyName);
            }
        }

        /// <summary>
        /// Sets and gets the preview padding right.
        /// </summary>
        /// <value>The preview padding right.</value>
        public int PreviewPaddingRight
        {
            get
            {
                return _previewPaddingRight;
            }
            set
            {
                value = Math.Max(0, value);
                if (SrcGVData != null)
                {
                    // Right padding is clamped so the last previewed frame stays within
                    // TotFrameCounts - 1.
                    value = Math.Min(value, FrameService.TotFrameCounts - SrcGVData.LastFrame - 1);
                }
                if (_previewPaddingRight == value)
                {
                    return;
                }
                _previewPaddingRight = value;
                updateTimeFramesToPrivew();
                RaisePropertyChanged(PreviewPaddingRightPropertyName);
            }
        }

        /// <summary>
        /// Gets the first preview frame.
        /// </summary>
        /// <value>The first preview frame.</value>
        public int FirstPreviewFrame
        {
            get
            {
                if (_tFramesToPreview.IsNullOrEmpty())
                {
                    return 0;
                }
                return _tFramesToPreview.First();
            }
        }

        /// <summary>
        /// Gets the last preview frame.
        /// </summary>
        /// <value>The last preview frame.</value>
        public int LastPreviewFrame
        {
            get
            {
                if (_tFramesToPreview.IsNullOrEmpty())
                {
                    return 0;
                }
                return _tFramesToPreview.Last();
            }
        }


        /// <summary>
        /// Gets or sets the save command.
        /// </summary>
        /// <value>The save command.</value>
        public RelayCommand SaveCmd { get; private set; }

        /// <summary>
        /// Gets the save avi command.
        /// </summary>
        /// <value>The save avi command.</value>
        public RelayCommand SaveAviCmd { get; private set; }

        /// <summary>
        /// Gets the filmstrip options command.
        /// </summary>
        /// <value>The filmstrip options command.</value>
        public RelayCommand FilmstripOptionsCmd { get; private set; }

        /// <summary>
        /// Gets the add event command.
        /// </summary>
        /// <value>The add event command.</value>
        public RelayCommand AddEventCmd { get; private set; }

        /// <summary>
        /// Gets the remove event command.
        /// </summary>
        /// <value>The remove event command.</value>
        public RelayCommand RemoveEventCmd { get; private set; }

        /// <summary>
        /// Gets the add label command.
        /// </summary>
        /// <value>The add label command.</value>
        public RelayCommand AddLabelCmd { get; private set; }

        /// <summary>
        /// Gets the remove label command.
        /// </summary>
        /// <value>The remove label command.</value>
        public RelayCommand RemoveLabelCmd { get; private set; }

        /// <summary>
        /// Gets the add annotation.
        /// </summary>
        /// <value>The add annotation.</value>
        public RelayCommand AddAnnotationCmd { get; private set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// This can be used to clean the modules when the module removed
        /// from the viewer manager or the viewer manager closed.
        /// </summary>
        public override void Cleanup()
        {
            // Dialog owners are asked to close before the models are cleared.
            RequestClose();

            if (AviVM != null)
            {
                AviVM.RequestClose();
            }

            if (CollageVM != null)
            {
                CollageVM.RequestClose();
            }

            if (!FilmStripModels.IsNullOrEmpty())
            {
                FilmStripModels.Clear();
            }
        }

        /// <summary>
        /// Requests the close.
        /// </summary>
        public void RequestClose()
        {
            if (RequestClosed != null)
            {
                RequestClosed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Setups the models.
        /// </summary>
        protected virtual void setupModels()
        {
            if (TimeFramesToPreview.IsNullOrEmpty())
            {
                return;
            }

            if (SrcGVData == null)
            {
                return;
            }
            // Returns early above when nothing is previewed, so the old models stay in place in
            // that case.
            IList<IGVBasicModel> filmStripModels = DataLinkingService.GetTimeLapsedModels(SrcGVData, TimeFramesToPreview);
            if (filmStripModels == null)
            {
                FilmStripModels = new ObservableCollection<IGVBasicModel>();
            }
            else
            {
                FilmStripModels = new ObservableCollection<IGVBasicModel>(filmStripModels);
            }
            foreach (IGVBasicModel model in FilmStripModels)
            {
                setupModel(model);
            }

            // Only the first BufferRange models start out marked visible; the rest stay hidden
            // until something else changes their visibility.
            for (int i = 0; i < Math.Min(FilmStripModels.Count, BufferRange); i++)
            {
                FilmStripModels[i].IsViewVisibleToUser = true;
            }
        }

        /// <summary>
        /// Setups the model.
        /// </summary>
        /// <param name="model">The model.</param>
        protected virtual void setupModel(IGVBasicModel model)
        {
            // Each model keeps a handler on this view model. Models are replaced without
            // unsubscribing, so old models can still raise draws here.
            model.RequestDraw += HandleModelRequestDraw;
            model.DisplaySize = GVCalibrationOverlayedModel.DisplayImgSize;
        }

        /// <summary>
        /// Refresh this instance.
        /// </summary>
        public override bool Refresh()
        {
            if (FilmStripModels.IsNullOrEmpty())
            {
                return false;
            }

            // Redraw the image.
            foreach (IGVBasicModel model in FilmStripModels)
            {
                drawModel(model);
                // Flagged models are updated again once the viewer's visibility changes.
                model.ShouldUpdateWhenViewerVisiblityChanged = true;
            }
            return true;
        }

        /// <summary>
        /// Returns a list of time frames needed to be previewed.
        /// </summary>
        /// <param name="gm">The gm.</param>
        /// <param name="totFrameCounts">The tot frame counts.</param>
        /// <param name="previewPaddingLeft">The preview padding left.</param>
        /// <param name="previewPaddingRight">The preview padding right.</param>
        /// <param name="previewInterval">The preview interval.</param>
        /// <returns>IList&lt;System.Int32&gt;.</returns>
        public static IList<int> GetFilmTimeRange(IGVData gm, int totFrameCounts, int previewPaddingLeft, int previewPaddingRight, int previewInterval)
        {
            if (gm == null)
            {
                return new List<int>();
            }

            // Padding widens the object's own frame span but is clamped to frame 0 and the last
            // frame. Example: FirstFrame 3, LastFrame 8, padding 5 and 5, 10 total frames gives
            // 0..9.
            int previewPaddingStartTFrame = Math.Max(0, gm.FirstFrame - previewPaddingLeft); // inclusive
            int previewPaddingEndTFrame = Math.Min(totFrameCounts - 1, gm.LastFrame + previewPaddingRight); // inclusive
            // Empty when the object's frames lie entirely past the end of the sequence, for
            // example when LastFrame + padding is clamped below a FirstFrame that is at or beyond
            // totFrameCounts.
            if (previewPaddingEndTFrame < previewPaddingStartTFrame)
            {
                return new List<int>();
            }

            List<int> list = new List<int>();
            // Stepping starts at the padded start frame, not at frame 0. With start 1 and interval
            // 2 the list is 1, 3, 5... previewInterval must be positive, or the loop never ends.
            for (int i = previewPaddingStartTFrame; i <= previewPaddingEndTFrame; i += previewInterval)
            {
                list.Add(i);
            }
            return list;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Sets the index of the selected.
        /// </summary>
        /// <param name="timeFrame">The time frame.</param>
        private void setSelectedIndex(int timeFrame)
        {
            if (FilmStripModels.IsNullOrEmpty())
            {
                return;
            }

            if (TimeFramesToPreview == null)
            {
                return;
            }

            // -1 means the current frame is not one of the previewed frames, for example when it
            // falls between interval steps.
            int selectedIndex = -1;
            for (int i = 0; i < TimeFramesToPreview.Count; i++)
            {
                if (TimeFramesToPreview[i].Equals(timeFrame))
                {
                    selectedIndex = i;
                    break;
                }
            }
            SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// Adjusts the preview paddings.
        /// </summary>
        private void adjustPreviewPaddings()
        {
            if (SrcGVData == null)
            {
                return;
            }

            // Number of frames the object itself spans, inclusive of both ends. Example: frames
            // 10..14 gives 5.
            int oldTimeFramesRange = SrcGVData.LastFrame - SrcGVData.FirstFrame + 1;
            int diff = DefaultMinTrackSize - oldTimeFramesRange;
            if (diff <= 0)
            {
                return;
            }

            // The missing frames are split between the two sides, with the odd frame going right.
            // Each side is clamped to the frames available. Example: diff 5 gives left 2 and right
            // 3, unless FirstFrame < 2.
            _previewPaddingLeft = Math.Min(SrcGVData.FirstFrame, diff / 2);
            // The right side takes diff minus what the left actually got. When the left is clamped
            // at frame 0, the right side does not pick up the lost frames.
            _previewPaddingRight = Math.Min(FrameService.TotFrameCounts - 1 - SrcGVData.LastFrame, diff - _previewPaddingLeft);

            // The backing fields are written directly so that the padding setters don't each
            // rebuild the frame list. The rebuild happens once here, then both changes are
            // announced.
            updateTimeFramesToPrivew();
            RaisePropertyChanged(PreviewPaddingLeftPropertyName);
            RaisePropertyChanged(PreviewPaddingRightPropertyName);
        }

        /// <summary>
        /// Updates the time frames to privew.
        /// </summary>
        private void updateTimeFramesToPrivew()
        {
            TimeFramesToPreview = GetFilmTimeRange(SrcGVData, FrameService.TotFrameCounts, PreviewPaddingLeft, PreviewPaddingRight, PreviewTimeInterval);
        }

        #region Event Setup
        /// <summary>
        /// Setups the frame service evts.
        /// </summary>
        private void setupFrameServiceEvts()
        {
            FrameService.FramePositionChanged += HandleFramePositionChanged;
        }

        /// <summary>
        /// Setups the data linking service evts.
        /// </summary>
        private void setupDataLinkingServiceEvts()
        {
            DataLinkingService.GVExmainedChanged += HandleGVExmainedChanged;
        }
        #endregion

        #region Command
        /// <summary>
        /// Setups the commands.
        /// </summary>
        private void setupCommands()
        {
            SaveCmd = new RelayCommand(saveToCollage);
            SaveAviCmd = new RelayCommand(saveToAvi);
            FilmstripOptionsCmd = new RelayCommand(filmstripOptions);
            AddEventCmd = new RelayCommand(addEvent);
            RemoveEventCmd = new RelayCommand(removeEvent);
            AddLabelCmd = new RelayCommand(addLabel);
            RemoveLabelCmd = new RelayCommand(removeLabel);
            AddAnnotationCmd = new RelayCommand(addAnnotation);
        }

        /// <summary>
        /// Adds the annotation.
        /// </summary>
        private void addAnnotation()
        {
            AddAnnotationVM vm = new AddAnnotationVM(MeasurementService, SrcGVData);
            AddAnnotationDialog content = new AddAnnotationDialog
            {
                DataContext  = vm
            };
            // Cancel button.
            content.CancelBtn.Click += ((s, e) =>
            {
                _annotationWindow.Close();
            });
            // The annotation window is created once. Later calls replace its content and reshow it.
            if (_annotationWindow == null)
            {
                _annotationWindow = Utility.SetupDialog(content, "Add Annotation", ResizeMode.NoResize);
            }
            else
            {
                _annotationWindow.Content = content;
                Utility.ReShowWindow(_annotationWindow);
            }
        }

        /// <summary>
        /// Adds the label.
        /// </summary>
        private void addLabel()
        {
            AddLabelVM vm = new AddLabelVM(MeasurementService, SrcGVData);
            vm.IsRemoving = false;
            AddLabelDialog content = new AddLabelDialog
            {
                DataContext = vm
            };
            // Cancel button.
            content.CancelBtn.Click += ((s, e) =>
            {
                _modifyLblWindow.Close();
            });
            // Adding and removing labels share one window. On reuse, its title and content are
            // replaced so that it shows the requested mode.
            if (_modifyLblWindow == null)
            {
                _modifyLblWindow = Utility.SetupDialog(content, "Add Label", ResizeMode.NoResize);
            }
            else
            {
                _modifyLblWindow.Title = "Add Label";
                _modifyLblWindow.Content = content;
                Utility.ReShowWindow(_modifyLblWindow);
            }
        }

        /// <summary>
        /// Removes the label.
        /// </summary>
        private void removeLabel()
        {
            AddLabelVM vm = new AddLabelVM(MeasurementService, SrcGVData);
            vm.IsRemoving = true;
            AddLabelDialog content = new AddLabelDialog
            {
                DataContext = vm
            };
            // Cancel button.
            content.CancelBtn.Click += ((s, e) =>
            {
                _modifyLblWindow.Close();
            });
            if (_modifyLblWindow == null)
            {
                _modifyLblWindow = Utility.SetupDialog(content, "Remove Label", ResizeMode.NoResize);
            }
            else
            {
                _modifyLblWindow.Title = "Remove Label";
                _modifyLblWindow.Content = content;
                Utility.ReShowWindow(_modifyLblWindow);
            }
        }

        /// <summary>
        /// Adds the event.
        /// </summary>
        private void addEvent()
        {
            modifyEvent(true);
        }

        /// <summary>
        /// Removes the event.
        /// </summary>
        private void removeEvent()
        {
            modifyEvent(false);
        }

        /// <summary>
        /// Modifies the event.
        /// </summary>
        /// <param name="add">if set to <c>true</c> [add].</param>
        private void modifyEvent(bool add)
        {
            if (SrcGVData == null)
            {
                return;
            }

            // NaN stands for "no event" at this frame, so removing an event writes NaN and adding
            // one writes 1.
            double Event_Detected = add ? 1 : double.NaN;
            int tframe = FrameService.CurrentTFrame;

            MeasurementService.SetMeasurement("Event Detected", SrcGVData, tframe, Event_Detected, null, double.NaN);
        }

        /// <summary>
        /// Saves to collage.
        /// </summary>
        private void saveToCollage()
        {
            // The collage view model is created once, with the data current at that time. Later
            // data changes reach it through the SrcGVData setter.
            if (CollageVM == null)
            {
                CollageVM = new CollageVM(VisualService, FrameService, DataLinkingService, SrcGVData);
            }
            CollageVM.Padding = Padding;
            CollageVM.ScaleMode = ScaleMode;
            CollageVM.TimeFramesToPreview = TimeFramesToPreview;
            if (_collageSavingContent == null)
            {
                _collageSavingContent = new CollageSaving();
            }
            _collageSavingContent.DataContext = CollageVM;

            if (_collageSaveWindow == null)
            {
                _collageSaveWindow = Utility.SetupDialog(_collageSavingContent, "Preview Collage", ResizeMode.NoResize);
            }
            else
            {
                Utility.ReShowWindow(_collageSaveWindow);
            }
        }

        /// <summary>
        /// Saves to avi.
        /// </summary>
        private void saveToAvi()
        {
            // The AVI view model is created once. Padding, scale and frames are pushed on every
            // open so that it matches the strip.
            if (AviVM == null)
            {
                AviVM = new AviVM(VisualService, FrameService, DataLinkingService, SrcGVData);
            }
            AviVM.Padding = Padding;
            AviVM.ScaleMode = ScaleMode;
            AviVM.TimeFramesToPreview = TimeFramesToPreview;
            if (_aviSavingContent == null)
            {
                _aviSavingContent = new AVISaving();
            }
            _aviSavingContent.DataContext = AviVM;

            if (_aviSaveWindow == null)
            {
                _aviSaveWindow = Utility.SetupDialog(_aviSavingContent, "Save Movie", ResizeMode.NoResize);
            }
            else
            {
                Utility.ReShowWindow(_aviSaveWindow);
            }
        }

        /// <summary>
        /// Filmstrips the options.
        /// </summary>
        private void filmstripOptions()
        {
            // The options view binds to this view model, so edits made in it go straight to the
            // padding and interval setters.
            if (_optionContent == null)
            {
                _optionContent = new FilmStripOption
                {
                    DataContext = this
                };
            }

            if (_optionWindow == null)
            {
                _optionWindow = Utility.SetupDialog(_optionContent, "Film Strip Option", ResizeMode.NoResize);
            }
            else
            {
                Utility.ReShowWindow(_optionWindow);
            }
        }
        #endregion
        #endregion

        #region Public Static Helper Functions
        /// <summary>
        /// Gets the time range helper.
        /// </summary>
        /// <param name="tMin">The t min.</param>
        /// <param name="tMax">The t max.</param>
        /// <param name="N">The n.</param>
        /// <param name="input">The input.</param>
        /// <returns>System.Int32[].</returns>
        public static int[] GetTimeRangeHelper(int tMin, int tMax, int N, int input)
        {
            // Builds a window of about N frames centred on input, clamped to [tMin, tMax]. When
            // one side is clipped, the shortfall is moved to the other side. Example: tMin 0, tMax
            // 100, N 10, input 2 gives start 0, stop 7, startDiff 3, so stop grows to 10 and the
            // result is 0..10.
            int start = Math.Max(tMin, input - N / 2);
            int stop = Math.Min(tMax, input + N / 2);
            // startDiff and stopDiff are how many frames each side lost to clamping; zero means
            // that side reached the full N / 2.
            int startDiff = N / 2 - (input - start);
            int stopDiff = N / 2 - (stop - input);
            // The shortfall is moved only when exactly one side was clipped. If both were clipped
            // the range already spans [tMin, tMax].
            if (startDiff > 0 && stopDiff == 0)
            {
                stop = Math.Min(tMax, stop + startDiff);
            }
            else if (stopDiff > 0 && startDiff == 0)
            {
                start = Math.Max(tMin, start - stopDiff);
            }
            // An odd N still yields N + 1 frames when neither side is clipped, because each side
            // takes N / 2 rounded down. Example: N 5 gives input - 2 .. input + 2, which is 5
            // frames, while N 4 also gives 5 frames.
            int[] result = new int[stop - start + 1];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = start + i;
            }
            return result;
        }

        #endregion

        #region Event Handlers

        public void HandleFramePositionChanged(object sender, EventArgs e)
        {
            IGVFrameService frameService = sender as IGVFrameService;
            // Ignored until models exist, so that frame moves before any data is loaded do not
            // touch the selection.
            if (frameService == null || FilmStripModels.IsNullOrEmpty())
            {
                return;
            }

            setSelectedIndex(frameService.CurrentTFrame);
        }

        public void HandleGVExmainedChanged(object sender, EventArgs e)
        {
            IGVDataLinkingService dataLinkingService = sender as IGVDataLinkingService;
            if (dataLinkingService == null)
            {
                return;
            }

            // Setting the data rebuilds the whole strip for the newly examined object, or clears
            // it when the object is null.
            SrcGVData = dataLinkingService.ExmainedData;
        }

        #endregion
    }
}
