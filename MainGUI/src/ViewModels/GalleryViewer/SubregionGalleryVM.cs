/*
 * Runs a gallery of thumbnail models built from the data-linking service. It keeps their
 * selection, the one examined model, their displayed time frame and their sort order in step with
 * three shared services: frame, measurement and data linking. Service events come in through the
 * Handle* methods, and per-model events are wired when the models are built. Two flags stop
 * selection changes from echoing back: one for changes made here, one for changes received from
 * the linking service. Sorting works by replacing the GVModels collection, and every replacement
 * pushes the new sample ID order to the linking service. The constructor order matters: services
 * first, then models, then the sortable properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using ValbeVio.MainGUI.Enums.GalleryViewer;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using ValbeVio.MainGUI.Model.GalleryViewer;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Utility.WPF;
using ValbeVio.MainGUI.Views.GalleryViewer;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.ViewModels.GalleryViewer
{
    /// <summary>
    /// View model for one subregion gallery. It adds selection, examination, sorting and dialog
    /// commands on top of the thumbnail drawing base, and raises RequestClosed so its owning view
    /// can close.
    /// </summary>
    public class SubregionGalleryVM : ThumbnailDrawingVM, IRequestCloseViewModel
    {
        #region Properties

        public static readonly double DefaultImgDisplaySize = 100;

        public const string IsSortingOnPropertyName = "IsSortingOn";
        /// <summary>
        /// Sorting starts on; when false, sortModels returns at once and the gallery keeps its
        /// current order.
        /// </summary>
        private bool _isSortingOn = true;

        public const string GroupVModelsPropertyName = "GVModels";

        public const string ComparablPropertiesPropertyName = "ComparablProperties";

        public const string SortingPropertyPropertyName = "SortingProperty";
        private string _sortingProperty = string.Empty;

        public const string SortDirectionPropertyName = "SortDirection";

        public const string FrameSelectionPropertyName = "FrameSelection";

        public const string ModelImgScaleFactorPropertyName = "ModelImgScaleFactor";
        private float _modelImgScaleFactor = 1f;

        /// <summary>
        /// Extra sort key offered alongside the measurement service's lists, so the sortable
        /// property list always has at least one entry.
        /// </summary>
        public const string CustomEventTimeframeMeasurement = "Event Frame Count";

        public const string SelectionModePropertyName = "SelectionMode";

        private IGVModel _examinedGm;

        protected ObservableCollection<IGVModel> _models;

        private string[] _comparablProperties;

        private SelectionMode _selectionMode;

        private ListSortDirection _sortDirection;

        private DisplayObjectTimeType _frameSelection;

        private Window _optionWindow;

        /// <summary>
        /// Set while selection pushed from the linking service is applied. It forces Multiple mode
        /// in GetSelectionMode and stops onGVSelectionChanged from sending the same selection back.
        /// </summary>
        private bool _updateSelectionFromBroadcasting;

        /// <summary>
        /// Set while this class changes IsSelected on several models itself, so
        /// HandleModelPropertyChanged ignores the PropertyChanged events those changes raise.
        /// </summary>
        private bool _updateSelectionFromCode;

        #endregion //Properties

        #region Constructor
        /// <summary>
        /// Each service must be assigned and its events hooked before SetupModels runs, because
        /// SetupModels reads measurements and linked models, and the GVModels setter reports
        /// sorting to DataLinkingService. Visual and frame services are handed to the base class.
        /// </summary>
        public SubregionGalleryVM(IGVMeasurementService measurementService, IGVFrameService frameService,
            IGVVisualService visualService, IGVDataLinkingService dataLinkingService) : base(visualService, frameService)
        {
            if (measurementService == null)
            {
                throw new ArgumentNullException("measurementService");
            }
            if (dataLinkingService == null)
            {
                throw new ArgumentNullException("dataLinkingService");
            }

            MeasurementService = measurementService;
            setupMeasurementServiceEvts();

            DataLinkingService = dataLinkingService;
            setupDataLinkingServiceEvts();

            setupFrameServiceEvts();

            // Models must exist before generateComparableProperties, so that the SortingProperty
            // it picks can compute a sorting value for each model at once.
            SetupModels();

            generateComparableProperties();

            setupCommands();
        }

        private SubregionGalleryOption _optionContent;

        #region Additional properties

        public GalleryViewCollageVM CollageVm { get; private set; }

        public bool IsSortingOn
        {
            get
            {
                return _isSortingOn;
            }
            set
            {
                if (_isSortingOn == value)
                {
                    return;
                }
                _isSortingOn = value;
                RaisePropertyChanged(IsSortingOnPropertyName);
            }
        }

        /// <summary>
        /// Changing the mode recomputes every model's TFrame through setupModelTimeFrame, for
        /// example jumping all thumbnails to their last frame for Last_Frame.
        /// </summary>
        public DisplayObjectTimeType FrameSelection
        {
            get
            {
                return _frameSelection;
            }
            set
            {
                if (_frameSelection == value)
                {
                    return;
                }
                _frameSelection = value;
                foreach (IGVModel model in GVModels)
                {
                    setupModelTimeFrame(model);
                }
                RaisePropertyChanged(FrameSelectionPropertyName);
            }
        }
        #endregion //Additional properties

        #endregion //Constructor

        #region Observer pattern

        /// <summary>
        /// Only one model is examined at a time. Setting a new one un-highlights the previous one,
        /// then zooms to and highlights the new one, and the result is published to the linking
        /// service.
        /// </summary>
        public IGVModel ExaminedGM
        {
            get { return _examinedGm; }
            set
            {
                if (ExaminedGM == value)
                {
                    return;
                }
                if (_examinedGm != null)
                {
                    VisualService.ToggleHighlight(false, _examinedGm.SrcObject);
                    _examinedGm.IsExamined = false;
                }
                _examinedGm = value;
                if (ExaminedGM != null)
                {
                    VisualService.ZoomToModel(ExaminedGM, Padding, Padding);
                    VisualService.ToggleHighlight(true, ExaminedGM.SrcObject);
                    ExaminedGM.IsExamined = true;
                    // In Current_Frame mode the examined model takes the frame service's current
                    // frame. In every other mode the shared frame jumps to the model's own frame
                    // instead.
                    if (FrameSelection == DisplayObjectTimeType.Current_Frame)
                    {
                        ExaminedGM.TFrame = FrameService.CurrentTFrame;
                    }
                    else
                    {
                        FrameService.CurrentTFrame = ExaminedGM.TFrame;
                    }
                }
                // Publishes the examined source object, or null when nothing is examined.
                DataLinkingService.ExmainedData = (ExaminedGM == null) ? null : ExaminedGM.SrcObject;
            }
        }

        public IGVMeasurementService MeasurementService { get; private set; }

        public IGVDataLinkingService DataLinkingService { get; private set; }
        #endregion //Observer pattern

        #region UI logistics

        public SelectionMode SelectionMode
        {
            get
            {
                return _selectionMode;
            }
            set
            {
                if (_selectionMode == value)
                {
                    return;
                }
                _selectionMode = value;
                RaisePropertyChanged(SelectionModePropertyName);
            }
        }

        /// <summary>
        /// Scales every model's DisplaySize from GVModel.DisplayImgSize. Example: setting 0.05 is
        /// clamped to 0.1, so each size becomes 0.1 × DisplayImgSize. Nothing is stored while
        /// GVModels is null.
        /// </summary>
        public float ModelImgScaleFactor
        {
            get
            {
                return _modelImgScaleFactor;
            }
            set
            {
                if (GVModels == null)
                {
                    return;
                }
                value = Math.Max(0.1f, value);
                _modelImgScaleFactor = value;
                foreach (IGVModel m in GVModels)
                {
                    m.DisplaySize = _modelImgScaleFactor*GVModel.DisplayImgSize;
                }
                RaisePropertyChanged(ModelImgScaleFactorPropertyName);
            }
        }

        #endregion //UI logistics

        #region Gallery-viewer linking

        /// <summary>
        /// Returns a deferred query over the models, so the selection is read when the caller
        /// enumerates it, not when the getter runs. An empty list is returned before models exist.
        /// </summary>
        public IEnumerable<IGVData> GatedGVData
        {
            get
            {
                if (GVModels == null)
                {
                    return new List<IGVData>();
                }
                return GVModels.Where(g => g.IsSelected).Select(g => g.SrcObject);
            }
        }
        #endregion //Gallery-viewer linking

        #region Sorting

        public ListSortDirection SortDirection
        {
            get
            {
                return _sortDirection;
            }
            set
            {
                if (_sortDirection == value)
                {
                    return;
                }
                _sortDirection = value;
                sortModels();
                RaisePropertyChanged(SortDirectionPropertyName);
            }
        }

        /// <summary>
        /// A new key goes to the measurement service first. Then each model's SortingValue is
        /// recomputed at that model's own TFrame and ZFrame, and the gallery is re-sorted. The
        /// equality guard stops the change from being handled twice when the same name comes back.
        /// </summary>
        public string SortingProperty
        {
            get
            {
                return _sortingProperty;
            }
            set
            {
                if (_sortingProperty == value)
                {
                    return;
                }
                _sortingProperty = value;
                MeasurementService.SortingProperty = SortingProperty;
                RaisePropertyChanged(SortingPropertyPropertyName);
                if (GVModels.IsNullOrEmpty())
                {
                    return;
                }
                foreach (IGVModel m in GVModels)
                {
                    m.SortingValue = MeasurementService.GetValueAt(SortingProperty, m.SrcObject, m.TFrame, m.ZFrame);
                }
                sortModels();
            }
        }

        public string[] ComparablProperties
        {
            get { return _comparablProperties; }
            private set
            {
                _comparablProperties = value;
                RaisePropertyChanged(ComparablPropertiesPropertyName);
            }
        }

        #endregion //Sorting

        #region Models

        /// <summary>
        /// Null is rejected. Each assignment, including each one made by sortModels, sends the
        /// current sample ID order to the linking service.
        /// </summary>
        public ObservableCollection<IGVModel> GVModels
        {
            get
            {
                return _models;
            }
            set
            {
                if (value == null)
                {
                    throw new NullReferenceException("GVModels shouldn't be null.");
                }
                _models = value;
                RaisePropertyChanged(GroupVModelsPropertyName);
                DataLinkingService.UpdateGVSorting(GVModels.Select(x => x.SampleID).ToList());
            }
        }

        #region Model property changed response
        /// <summary>
        /// Reacts to a user changing one model's IsSelected and expands that change according to
        /// the modifier keys, then broadcasts the resulting selection.
        /// </summary>
        public void HandleModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IGVModel model = sender as IGVModel;
            if (model == null)
            {
                return;
            }
            if (_updateSelectionFromCode)
            {
                return;
            }
            switch (e.PropertyName)
            {
                // The flag is raised before other models are changed, so their own IsSelected
                // events return early instead of recursing.
                case "IsSelected":
                    _updateSelectionFromCode = true;
                    // Multiple mode has no case below, so only the clicked model's own change
                    // stays and the others keep their state.
                    SelectionMode selectionMode = GetSelectionMode();
                    switch (selectionMode)
                    {
                        case SelectionMode.Single:
                            foreach (IGVModel gvModel in GVModels)
                            {
                                gvModel.IsSelected = gvModel == model;
                            }
                            break;
                        // Shift range selection anchors on the first other selected model in list
                        // order and selects the inclusive index range between it and the clicked
                        // model. Example: index 1 selected, shift-click index 4, so indices 1 to 4
                        // become selected and all others are cleared. With no other selection the
                        // range is just the clicked model.
                        case SelectionMode.Extended:
                            List<IGVModel> otherGms = GVModels.Where(x => x != model).ToList();
                            IGVModel firstSelectedGm = otherGms.FirstOrDefault(x => x.IsSelected);
                            int selectedGmIndex = GVModels.IndexOf(model);
                            int firstSelectedGmIndex = firstSelectedGm == null
                                ? selectedGmIndex
                                : GVModels.IndexOf(firstSelectedGm);
                            if (firstSelectedGmIndex > selectedGmIndex)
                            {
                                for (int i = 0; i < GVModels.Count; i++)
                                {
                                    GVModels[i].IsSelected = (i >= selectedGmIndex) && (i <= firstSelectedGmIndex);
                                }
                            }
                            else
                            {
                                for (int i = 0; i < GVModels.Count; i++)
                                {
                                    GVModels[i].IsSelected = (i >= firstSelectedGmIndex) && (i <= selectedGmIndex);
                                }
                            }
                            break;
                    }
                    onGVSelectionChanged();
                    _updateSelectionFromCode = false;
                    break;
            }
        }
        #endregion //Model property changed response

        #region Model event response

        /// <summary>
        /// A model that turns examined becomes ExaminedGM. A model that stops being examined clears
        /// ExaminedGM. The view is then asked to scroll to it.
        /// </summary>
        public void HandleModelExmaineChanged(object sender, EventArgs e)
        {
            IGVModel model = sender as IGVModel;
            if (model == null)
            {
                return;
            }
            ExaminedGM = model.IsExamined ? model : null;
            if (RequestScrollToExamined != null)
            {
                RequestScrollToExamined(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Removes a model at its own request and tells the linking service to drop its source
        /// object.
        /// </summary>
        public void HandleModelDeleted(object sender, EventArgs e)
        {
            IGVModel model = sender as IGVModel;
            if (GVModels == null || model == null)
            {
                return;
            }
            // The examined flag is cleared before removal, so the model does not stay examined
            // after it leaves the gallery.
            if (model.IsExamined)
            {
                model.IsExamined = false;
            }
            model.DeleteRequested -= HandleModelDeleted;
            GVModels.Remove(model);
            // Raised by hand because Remove changes the collection in place without going through
            // the GVModels setter.
            RaisePropertyChanged(GroupVModelsPropertyName);
            DataLinkingService.RemoveGVModel(model.SrcObject);
        }
        #endregion //Model event response

        #endregion //Models        

        #region Frame sevice response

        /// <summary>
        /// When the shared frame moves and a model is examined, only that model follows the frame
        /// and gets a fresh sorting value. Otherwise, in Current_Frame mode, all models follow the
        /// frame.
        /// </summary>
        public void HandleFramePositionChanged(object sender, EventArgs e)
        {
            IGVFrameService fs = sender as IGVFrameService;
            if (fs == null)
            {
                return;
            }
            if (ExaminedGM != null)
            {
                ExaminedGM.TFrame = fs.CurrentTFrame;
                ExaminedGM.SortingValue = MeasurementService.GetValueAt(SortingProperty, ExaminedGM.SrcObject,
                    ExaminedGM.TFrame, ExaminedGM.ZFrame);
                sortModels();
            }
            else if (FrameSelection == DisplayObjectTimeType.Current_Frame)
            {
                // sortModels(true) is needed here because sortModels otherwise returns early in
                // Current_Frame mode.
                foreach (IGVModel gvModel in GVModels)
                {
                    gvModel.TFrame = fs.CurrentTFrame;
                }
                sortModels(true);
            }
        }
        #endregion //Frame sevice response

        #region GalleryData Info Service response

        /// <summary>
        /// Applies a selection broadcast by the linking service. The broadcasting flag makes each
        /// resulting IsSelected event use Multiple mode, which touches no other model, and stops
        /// the selection from being sent back.
        /// </summary>
        public void HandleGVSelectionChanged(object sender, EventArgs e)
        {
            IGVDataLinkingService service = sender as IGVDataLinkingService;
            if (GVModels == null || service == null || service.GVSelectedSamples == null)
            {
                return;
            }
            IList<int> selIds = service.GVSelectedSamples;
            _updateSelectionFromBroadcasting = true;
            foreach (IGVModel gvModel in GVModels)
            {
                gvModel.IsSelected = selIds.Contains(gvModel.SampleID);
            }
            _updateSelectionFromBroadcasting = false;
        }

        /// <summary>
        /// Looks for the first model whose source object equals the linking service's examined
        /// data. If none matches, or the data is null, ExaminedGM is cleared.
        /// </summary>
        public void HandleGVExmainedChanged(object sender, EventArgs e)
        {
            IGVDataLinkingService dataLinkService = sender as IGVDataLinkingService;
            if (GVModels == null || dataLinkService == null)
            {
                return;
            }
            if (dataLinkService.ExmainedData == null)
            {
                ExaminedGM = null;
                return;
            }
            IEnumerable<IGVModel> models =
                GVModels.Where(x => x.SrcObject.Equals(dataLinkService.ExmainedData));
            IGVModel[] igvModels = models as IGVModel[] ?? models.ToArray();
            ExaminedGM = !igvModels.Any() ? null : igvModels.First();
        }
        #endregion //GalleryData Info Service response

        #region Measurement service response

        /// <summary>
        /// Adopts a sorting key chosen elsewhere only if this gallery can sort by it; an unknown
        /// name leaves the current key unchanged.
        /// </summary>
        public void HandleSortingPropertyChanged(object sender, EventArgs e)
        {
            IGVMeasurementService service = sender as IGVMeasurementService;
            if (service == null)
            {
                return;
            }
            if (!ComparablProperties.Contains(service.SortingProperty))
            {
                return;
            }
            SortingProperty = service.SortingProperty;
        }
        #endregion //Measurement service response      

        /// <summary>
        /// The modifier checks use equality, so only Control alone gives Multiple and only Shift
        /// alone gives Extended. Any other combination, such as Ctrl+Shift, gives Single.
        /// </summary>
        private SelectionMode GetSelectionMode()
        {
            if (_updateSelectionFromBroadcasting)
            {
                return SelectionMode.Multiple;
            }
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                return SelectionMode.Multiple;
            }
            return (Keyboard.Modifiers == ModifierKeys.Shift) ? SelectionMode.Extended : SelectionMode.Single;
        }

        /// <summary>
        /// Clears examination first, so highlight and linking state are reset before the models go.
        /// Then it empties the gallery, closes the collage view model if one exists, and raises
        /// RequestClosed.
        /// </summary>
        public override void Cleanup()
        {
            ExaminedGM = null;
            GVModels.Clear();
            if (CollageVm != null)
            {
                CollageVm.RequestClose();
            }
            RequestClose();
        }

        /// <summary>
        /// Redraws every model. Returns false when there are no models or when any draw throws, and
        /// then stops at the failing model.
        /// </summary>
        public override bool Refresh()
        {
            if (GVModels == null)
            {
                return false;
            }
            try
            {
                foreach (IGVModel gm in GVModels)
                {
                    drawModel(gm);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region Command helpers
        /// <summary>
        /// The option view and its window are built once and bound to this view model. Later calls
        /// re-show the same window.
        /// </summary>
        private void launchOptionDialog()
        {
            if (_optionContent == null)
            {
                _optionContent = new SubregionGalleryOption {DataContext = this};
            }
            if (_optionWindow == null)
            {
                _optionWindow = Utility.SetupDialog(_optionContent, "Gallery Option", ResizeMode.NoResize);
            }
            else
            {
                Utility.ReShowWindow(_optionWindow);
            }
        }
        private void setupFrameServiceEvts()
        {
            FrameService.FramePositionChanged += HandleFramePositionChanged;
        }

        private void setupDataLinkingServiceEvts()
        {
            DataLinkingService.SelectionChanged += HandleGVSelectionChanged;
            DataLinkingService.GVExmainedChanged += HandleGVExmainedChanged;
        }

        private void setupMeasurementServiceEvts()
        {
            MeasurementService.SortingPropertyChanged += HandleSortingPropertyChanged;
        }

        private void setupCommands()
        {
            // All models are selected with per-model handling suppressed, then the selection is
            // broadcast once.
            SelectAllCommand = new RelayCommand(() =>
            {
                if (GVModels != null)
                {
                    _updateSelectionFromCode = true;
                    foreach (IGVModel gm in GVModels)
                    {
                        gm.IsSelected = true;
                    }
                    _updateSelectionFromCode = false;
                }
                onGVSelectionChanged();
            });
            OptionsCmd = new RelayCommand(() =>
            {
                launchOptionDialog();
            });
            SaveSubregionGalleryCmd = new RelayCommand(() =>
            {
                launchSaveSubregionWindow();
            });
            SelectionChangedCmd = new RelayCommand(onGVSelectionChanged);
        }

        /// <summary>
        /// Sends the selected sample IDs to the linking service, except while a broadcast from that
        /// service is being applied.
        /// </summary>
        private void onGVSelectionChanged()
        {
            if (_updateSelectionFromBroadcasting)
            {
                return;
            }
            DataLinkingService.UpdateGVSelection(
                GVModels.Where(x => x.IsSelected).Select(x => x.SampleID).ToList());
        }

        /// <summary>
        /// The collage view model is created once. Its models are rebuilt on every call from each
        /// gallery model's current TFrame and source, so the collage reflects the frames shown now.
        /// The dialog is built once and re-shown on later calls.
        /// </summary>
        private void launchSaveSubregionWindow()
        {
            if (GVModels == null)
            {
                return;
            }

            if (CollageVm == null)
            {
                CollageVm = new GalleryViewCollageVM(VisualService, FrameService, DataLinkingService);
            }
            CollageVm.SetModels(GVModels.
                Select(x => new GVCalibrationOverlayedModel(x.TFrame, x.SrcObject)).Cast<IGVCalibrationOverlayModel>().ToList());

            if (_collageSaving == null)
            {
                _collageSaving = new CollageSaving {DataContext = CollageVm};
            }
            if (_saveSubregionWindow == null)
            {
                _saveSubregionWindow = Utility.SetupDialog(_collageSaving, "Save Collage", ResizeMode.NoResize);
            }
            else
            {
                Utility.ReShowWindow(_saveSubregionWindow);
            }
        }

        #endregion //Command helpers

        #region Setup models
        /// <summary>
        /// Set up GVModels from GalleryData.
        /// </summary>
        public void SetupModels()
        {
            // Each model gets its event frames from the "Event Detected" measurement, so that
            // Event_Frame mode can pick its frame. Each model then gets its display frame and its
            // event handlers before being wrapped in the collection.
            IList<IGVModel> gvModels = DataLinkingService.GetGVModels();
            if (gvModels == null)
            {
                throw new NullReferenceException("Models can't be null.");
            }
            foreach (IGVModel model in gvModels)
            {
                model.SrcObject.SetEventFrames(MeasurementService.GetMeasurement("Event Detected", model.SampleID));
                setupModelTimeFrame(model);
                setupModelEvtLinking(model);
            }
            GVModels = new ObservableCollection<IGVModel>(gvModels);
        }

        /// <summary>
        /// Picks the frame a model displays according to FrameSelection. Event_Frame uses the first
        /// event frame and falls back to FirstFrame when there are none.
        /// </summary>
        private void setupModelTimeFrame(IGVBasicModel model)
        {
            if (model == null)
            {
                return;
            }
            switch (FrameSelection)
            {
                case DisplayObjectTimeType.Current_Frame:
                    model.TFrame = FrameService.CurrentTFrame;
                    break;
                case DisplayObjectTimeType.Event_Frame:
                    if (model.SrcObject.EventFrames != null && model.SrcObject.EventFrames.Count > 0)
                    {
                        model.TFrame = model.SrcObject.EventFrames[0];
                    }
                    else
                    {
                        model.TFrame = model.SrcObject.FirstFrame;
                    }
                    break;
                case DisplayObjectTimeType.First_Frame:
                    model.TFrame = model.SrcObject.FirstFrame;
                    break;
                case DisplayObjectTimeType.Last_Frame:
                    model.TFrame = model.SrcObject.LastFrame;
                    break;
                case DisplayObjectTimeType.Middle_Frame:
                    model.TFrame = Utility.GetMiddleFrame(model.SrcObject.FirstFrame, model.SrcObject.LastFrame);
                    break;
            }
        }
        /// <summary>
        /// Subscribes this view model to the model's draw, delete, examine and property-change
        /// events.
        /// </summary>
        private void setupModelEvtLinking(IGVModel model)
        {
            if (model == null)
            {
                return;
            }
            model.RequestDraw += HandleModelRequestDraw;
            model.DeleteRequested += HandleModelDeleted;
            model.IsExamineChanged += HandleModelExmaineChanged;
            model.PropertyChanged += HandleModelPropertyChanged;
        }
        #endregion //Setup models

        #region Sorting
        /// <summary>
        /// Sorts by SortingValue in SortDirection. It does nothing when there are no models or
        /// sorting is off. In Current_Frame mode it also does nothing unless ignoreFrameSelection
        /// is true.
        /// </summary>
        private void sortModels(bool ignoreFrameSelection = false)
        {
            if (GVModels.IsNullOrEmpty() || !IsSortingOn)
            {
                return;
            }
            try
            {
                if (!ignoreFrameSelection && FrameSelection.Equals(DisplayObjectTimeType.Current_Frame))
                {
                    return;
                }
                // Skipping an already ordered list avoids replacing the collection, and with it a
                // reset of the view and a new sort report to the linking service.
                bool sorted = checkGVSorting();
                if (sorted)
                {
                    return;
                }
                // OrderBy and OrderByDescending are stable, so models with equal values keep their
                // relative order.
                if (SortDirection == ListSortDirection.Descending)
                {
                    GVModels = new ObservableCollection<IGVModel>(GVModels.OrderByDescending(p => p.SortingValue));
                }
                else
                {
                    GVModels = new ObservableCollection<IGVModel>(GVModels.OrderBy(p => p.SortingValue));
                }
            }
            catch (Exception ex)
            {
                // Any failure, including an unknown sort direction, is logged as a warning and
                // leaves the current order in place.
                LogMessenger.Default.Warning("Error occured when trying to sort GalleryModels by " + SortingProperty +
                                             " in " + SortDirection + " direction. " + ex.Message);
            }
        }

        /// <summary>
        /// Reports whether the models already follow SortDirection, with equal neighbours allowed.
        /// Example: ascending values 1, 3, 2 fail at the third item because 3 &gt; 2. Fewer than
        /// two models always count as sorted.
        /// </summary>
        private bool checkGVSorting()
        {
            if (GVModels.IsNullOrEmpty() || GVModels.Count < 2)
            {
                return true;
            }
            double current = GVModels[0].SortingValue;
            for (int i = 1; i < GVModels.Count; i++)
            {
                switch (SortDirection)
                {
                    case ListSortDirection.Ascending:
                        if (current > GVModels[i].SortingValue)
                        {
                            return false;
                        }
                        current = GVModels[i].SortingValue;
                        break;
                    case ListSortDirection.Descending:
                        if (current < GVModels[i].SortingValue)
                        {
                            return false;
                        }
                        current = GVModels[i].SortingValue;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            return true;
        }
        #endregion //Sorting

        #region Comparable properties
        /// <summary>
        /// Builds the sortable keys as the de-duplicated union of object, trajectory and confocal
        /// measures plus the custom event key, with missing lists treated as empty. A key no longer
        /// in the list is cleared, and an empty key falls back to the first entry.
        /// </summary>
        private void generateComparableProperties()
        {
            IList<string> objMeasures = MeasurementService.ObjMeasures ?? new List<string>();
            IList<string> trajMeasures = MeasurementService.TrajMeasures ?? new List<string>();
            IList<string> confocalMeasures = MeasurementService.ConfocalMeasures ?? new List<string>();
            ComparablProperties =  objMeasures.Union(trajMeasures).Union(confocalMeasures).Union(new[] { CustomEventTimeframeMeasurement }).ToArray();
            if (!ComparablProperties.Contains(SortingProperty))
            {
                SortingProperty = string.Empty;
            }
            if (string.IsNullOrEmpty(SortingProperty) && ComparablProperties.Length > 0)
            {
                SortingProperty = ComparablProperties.First();
            }
        }
        #endregion //Comparable properties

        #region Implementation of IRequenstCloseViewModel
        public event EventHandler RequestClosed;
        /// <summary>
        /// Raises RequestClosed only when someone is subscribed.
        /// </summary>
        public void RequestClose()
        {
            if (RequestClosed != null)
            {
                RequestClosed(this, EventArgs.Empty);
            }
        }
        #endregion //Implementation of IRequenstCloseViewModel

        #region Command

        /// <summary>
        /// Raised after a model's examined state changes, so the view can scroll to the examined
        /// item.
        /// </summary>
        public event EventHandler RequestScrollToExamined;

        public RelayCommand OptionsCmd { get; private set; }

        public RelayCommand SelectAllCommand { get; private set; }

        public RelayCommand SaveSubregionGalleryCmd { get; private set; }

        //when select gm, pass the selected mIDs to GS and broadcast
        public RelayCommand SelectionChangedCmd { get; private set; }

        //save subregion gallery
        private Window _saveSubregionWindow;
        /// <summary>
        /// The collage save view is created once and bound to CollageVm; its window is kept so
        /// later saves re-show it.
        /// </summary>
        private CollageSaving _collageSaving; 
        #endregion //Command
    }
}
