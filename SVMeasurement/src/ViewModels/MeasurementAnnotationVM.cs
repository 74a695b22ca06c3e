/*
 * Ties the gallery's measurement tools to the data item being examined and the current time frame.
 * The constructor subscribes to the visual, data-linking and frame services, loads the tool models
 * and hooks the region events of the gallery tool for every drawing type. When the examined data,
 * the time or the selected tool changes, updateGVMeasurementTool activates the matching gallery
 * tool and prepares a region for it. Regions drawn with the tool come back through
 * UpdateMeasurement into the measurement service and the examined data, and that data's added and
 * deleted events rebuild the model list. MeasurementModels shows only the models whose T matches
 * Time.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using ValbeVio.MainGUI.Model.GalleryViewer;
using DravoNia.Utility;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Utility.WPF;
using DravoNia.Imaging.Enums;
using DravoNia.Imaging;
using DravoNia.Imaging.Interfaces;
using ValbeVio.SVMeasurement.Tools;

namespace ValbeVio.SVMeasurement.ViewModels
{
    public class MeasurementAnnotationVM : ViewModelBase
    {
        #region [=====Constructors=====]
        /// <summary>
        /// All four services are required, and they are checked in the order data-linking, visual,
        /// frame, measurement. Subscriptions are made before initToolModels, because assigning
        /// ToolModels there is what attaches the CollectionChanged handler.
        /// </summary>
        public MeasurementAnnotationVM(IGVVisualService visualService
            , IGVFrameService frameService
            , IGVDataLinkingService dataLinkingService
            , IGVMeasurementService measurementService)
        {
            if (dataLinkingService == null)
            {
                throw new ArgumentNullException("dataLinkingService");
            }

            if (visualService == null)
            {
                throw new ArgumentNullException("visualService");
            }

            if (frameService == null)
            {
                throw new ArgumentNullException("frameService");
            }

            if (measurementService == null)
            {
                throw new ArgumentNullException("measurementService");
            }

            // Starts as an empty list, so MeasurementModels and regenerateMeasurementModels have
            // something to read before any data is examined.
            _allMeasurementModels = new List<IGVMeasurementModel>();
            VisualService = visualService;
            visualService.GalleryToolChanged += HandleVsualServiceGalleryToolChanged;

            DataLinkingService = dataLinkingService;
            DataLinkingService.GVExmainedChanged += HandleDataLinkingServiceExmainedChanged;

            FrameService = frameService;
            FrameService.FramePositionChanged += HandleFrameServiceFramePositionChanged;

            MeasurementService = measurementService;

            initToolModels();
            setupAllToolEvts();
        }
        #endregion [=====Constructors=====]

        #region _____IsEnabled_____
        public const string IsEnabledPropertyName = "IsEnabled";
        private bool _isEnabled;
        /// <summary>
        /// Set only by the ExmainedData setter: true while data is examined, false otherwise.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled == value)
                {
                    return;
                }

                _isEnabled = value;
                OnPropertyChanged(IsEnabledPropertyName);
            }
        }
        #endregion _____IsEnabled_____

        #region _____SelectedTool_____
        public const string SelectedToolModelPropertyName = "SelectedToolModel";
        private IGVMeasurementTimelessModel _selectedToolModel;
        public IGVMeasurementTimelessModel SelectedToolModel
        {
            get { return _selectedToolModel; }
            // Compared by reference. A tool that is in ToolModels has its index remembered and its
            // gallery tool prepared for the current data and time. Null, or a model not in the
            // collection, switches the gallery to the pointer tool instead. That switch can raise
            // GalleryToolChanged, which sets null again, and the reference check stops the loop.
            set
            {
                if (object.ReferenceEquals(_selectedToolModel, value))
                {
                    return;
                }

                _selectedToolModel = value;
                if (SelectedToolModel != null && ToolModels.Contains(_selectedToolModel))
                {
                    _lastSelectedToolModelIndex = ToolModels.IndexOf(SelectedToolModel);
                    updateGVMeasurementTool(ExmainedData, Time, SelectedToolModel);
                }
                else
                {
                    VisualService.SetGalleryTool(UIItemID.GalleryPointerTool);
                }
                OnPropertyChanged(SelectedToolModelPropertyName);
            }
        }
        #endregion _____SelectedTool_____

        /// <summary>
        /// Only the three annotation-region shapes map to gallery tool IDs. Any other value throws,
        /// and getGalleryToolFromDrawingType uses the same mapping.
        /// </summary>
        public static UIItemID ConvertMeasurementTypeToUIItemID(MeasurementDrawingType type)
        {
            switch (type)
            {
                case MeasurementDrawingType.RectangleAnnotationRegion:
                    return UIItemID.MeasurementTool_Rectangle;
                case MeasurementDrawingType.LineAnnotationRegion:
                    return UIItemID.MeasurementTool_Line;
                case MeasurementDrawingType.CircleAnnotationRegion:
                    return UIItemID.MeasurementTool_Circle;
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        #region _____ToolModels_____
        public const string ToolModelsPropertyName = "ToolModels";
        private ObservableCollection<IGVMeasurementTimelessModel> _toolModels;
        public ObservableCollection<IGVMeasurementTimelessModel> ToolModels 
        {
            get
            {
                // Created on first read, so the property never returns null. A collection created
                // here has no CollectionChanged handler, because only the setter attaches it.
                return _toolModels ?? (_toolModels = new ObservableCollection<IGVMeasurementTimelessModel>());
            }
            // The handler moves from the old collection to the new one, so only the current
            // collection's adds and removes drive selection and cleanup.
            set 
            {
                if (ToolModels != null)
                {
                    ToolModels.CollectionChanged -= HandleToolModelsCollectionChanged;
                }

                _toolModels = value;

                if (ToolModels != null)
                {
                    ToolModels.CollectionChanged += HandleToolModelsCollectionChanged;
                }

                OnPropertyChanged(ToolModelsPropertyName);
            }
        }
        #endregion _____ToolModels_____

        #region _____VisualService_____
        public IGVVisualService VisualService { get; private set; }
        #endregion _____VisualService_____

        #region _____FrameService_____
        public IGVFrameService FrameService { get; private set; }
        #endregion _____FrameService_____

        #region _____MeasurementService_____
        public IGVMeasurementService MeasurementService { get; private set; }
        #endregion _____MeasurementService_____

        #region _____DataLinkingService_____
        public IGVDataLinkingService DataLinkingService { get; private set; }
        #endregion _____DataLinkingService_____

        #region _____Time_____

        private int _time;

        public int Time
        {
            get { return _time; }
            // The tool is re-prepared for the new frame, and MeasurementModels is re-announced
            // because its filter depends on Time.
            set
            {
                if (_time == value)
                {
                    return;
                }

                _time = value;
                updateGVMeasurementTool(ExmainedData, Time, SelectedToolModel);
                OnPropertyChanged(MeasurementModelsPropertyName);
            }
        } 
        #endregion _____Time_____

        #region _____MeasurementModels_____
        public const string MeasurementModelsPropertyName = "MeasurementModels";
        IList<IGVMeasurementModel> _allMeasurementModels;
        public IList<IGVMeasurementModel> MeasurementModels
        {
            // Returns a new list on each read. For example, with models at T = 0, 1 and 1 and Time
            // = 1, it returns the two models at frame 1. A null or empty store gives an empty
            // list.
            get
            {
                if (_allMeasurementModels.IsNullOrEmpty())
                {
                    return new List<IGVMeasurementModel>();
                }

                return _allMeasurementModels.Where(x => x.T.Equals(Time)).ToList();
            }
        }
        #endregion _____MeasurementModels_____

        #region _____ExmainedData_____
        
        public const string ExmainedModelropertyName = "ExmainedModel";
        IGVData _examinedData;

        public IGVData ExmainedData
        {
            get { return _examinedData; }
            // There is no equality check, so assigning the same object again re-runs everything.
            // Handlers are removed from the old object before they are added to the new one, so
            // they are never attached twice. The order is: notify, enable, prepare the tool (a
            // no-op for null), then either clear the selection and models, or subscribe, rebuild
            // and restore the last selection.
            set
            {
                if (_examinedData != null)
                {
                    ExmainedData.MeasurementModelsAdded -= HandleExmainedDataMeasurementModelsAdded;
                    ExmainedData.MeasurementModelsDeleted -= HandleExmainedDataMeasurementModelsDeleted;
                }
                _examinedData = value;
                OnPropertyChanged(ExmainedModelropertyName);
                IsEnabled = ExmainedData != null;
                updateGVMeasurementTool(ExmainedData, Time, SelectedToolModel);

                if (ExmainedData == null)
                {
                    SelectedToolModel = null;
                    regenerateMeasurementModels(null);
                    return;
                }

                ExmainedData.MeasurementModelsAdded += HandleExmainedDataMeasurementModelsAdded;
                ExmainedData.MeasurementModelsDeleted += HandleExmainedDataMeasurementModelsDeleted;
                regenerateMeasurementModels(ExmainedData.MeasurementModels);

                // The remembered index is reused only while it is in range. For example, index 2
                // with two tools leaves the selection as it was. The index starts at 0, so the
                // first tool is picked the first time data arrives.
                if (ToolModels != null && ToolModels.Count > _lastSelectedToolModelIndex)
                {
                    SelectedToolModel = ToolModels[_lastSelectedToolModelIndex];
                }
            }
        } 
        #endregion _____ExmainedData_____

        #region [=====Regions=====]
        /// <summary>
        /// Iterates every MeasurementDrawingType value, so each value must map in
        /// ConvertMeasurementTypeToUIItemID or the constructor throws. Missing tools and tools
        /// whose Tool is not an IGVGalleryTool are skipped.
        /// </summary>
        private void setupAllToolEvts()
        {
            var measurementTypes = Enum.GetValues(typeof(MeasurementDrawingType)).Cast<MeasurementDrawingType>();

            foreach (var tool in from measurementType in measurementTypes
                                 let tool = VisualService.GetGalleryTool(ConvertMeasurementTypeToUIItemID(measurementType))
                                 select tool)
            {
                if (tool == null)
                {
                    continue;
                }

                var galleryTool = tool.Tool as IGVGalleryTool;

                if (galleryTool == null)
                {
                    continue;
                }

                galleryTool.RegionAdded += HandleMeasurmentToolRegionAdded;
                galleryTool.RegionRemoved += HandleMeasurmentToolRegionRemoved;
            }
        }       

        /// <summary>
        /// Position of the last tool selected from ToolModels. The ExmainedData setter uses it to
        /// re-select the same position for new data.
        /// </summary>
        private int _lastSelectedToolModelIndex;
        private void initToolModels()
        {
            // A null result leaves ToolModels as the lazily created empty collection.
            var toolModels = DataLinkingService.GetMeasurementToolModels();

            if (toolModels == null)
            {
                return;
            }

            ToolModels = new ObservableCollection<IGVMeasurementTimelessModel>(toolModels);
        }
        
        /// <summary>
        /// Does nothing without both data and a tool model, or when the gallery tool lookup fails.
        /// Otherwise it marks the gallery tool active and has it prepare a region for this data,
        /// frame and tool model.
        /// </summary>
        private void updateGVMeasurementTool(IGVData gvData, int time, IGVMeasurementTimelessModel model)
        {
            if (gvData == null || model == null)
            {
                return;
            }

            var tool = VisualService.GetGalleryTool(ConvertMeasurementTypeToUIItemID(model.MeasurementDrawingType));

            if (tool == null)
            {
                return;
            }

            var galleryTool = tool.Tool as IGVGalleryTool;

            if (galleryTool == null)
            {
                return;
            }

            tool.IsActive = true;
            galleryTool.PrepRegion(gvData, time, model);
        }

        /// <summary>
        /// RequestExtention is detached from the old list before being attached to the new one, so
        /// a model in both lists is subscribed only once. Each incoming model is recalculated with
        /// UpdateMeasurement. A null or empty input is stored as given, which MeasurementModels
        /// handles. Listeners are notified in every case.
        /// </summary>
        private void regenerateMeasurementModels(IList<IGVMeasurementModel> measurementModels)
        {
            if (!_allMeasurementModels.IsNullOrEmpty())
            {
                foreach (var measureModel in _allMeasurementModels)
                {
                    measureModel.RequestExtention -= HandleMeasurementModelRequestExtention;
                }
            }

            if (measurementModels.IsNullOrEmpty())
            {
                _allMeasurementModels = measurementModels;
                OnPropertyChanged(MeasurementModelsPropertyName);
                return;
            }

            foreach (var measurementModel in measurementModels)
            {
                measurementModel.UpdateMeasurement();
                measurementModel.RequestExtention += HandleMeasurementModelRequestExtention;
            }

            _allMeasurementModels = measurementModels;
            OnPropertyChanged(MeasurementModelsPropertyName);
        }
        #endregion [:::::Regions:::::]

        #region EventHandler
        /// <summary>
        /// e.Value is the extension amount, and values below 1 are ignored. The gallery tool for
        /// the model's drawing type extends the region in the examined data. The list is then
        /// rebuilt from ExmainedData so the extended models are recalculated and re-announced.
        /// </summary>
        public void HandleMeasurementModelRequestExtention(object sender, EventArg<int> e)
        {
            if (e == null || ExmainedData == null || 
                e.Value < 1)
            {
                return;
            }

            var model = sender as IGVMeasurementModel;

            if (model == null)
            {
                return;
            }

            var tool = getGalleryToolFromDrawingType(model.MeasurementDrawingType)
                as IGVGalleryTool;

            if (tool == null)
            {
                return;
            }
            tool.ExtendRegion(ExmainedData, model, e.Value);
            // update measurment model
            regenerateMeasurementModels(ExmainedData.MeasurementModels);
        }

        /// <summary>
        /// Needs examined data, an annotation and a selected tool. A DegreeCombo is built only for
        /// DistributionDensity and Custom tools. For an Area tool, for example, it stays null. The
        /// value is stored under the selected tool's MeasurementName for the annotation's frame,
        /// and then the annotation is added to the data.
        /// </summary>
        public void UpdateMeasurement(IMeasurementAnnotationRegion annotation)
        {
            if (ExmainedData == null || annotation == null ||
                SelectedToolModel == null)
            {
                return;
            }

            DegreeCombo degree = null;

            if (SelectedToolModel.MeasurementType.Equals(MeasurementType.DistributionDensity)
                || SelectedToolModel.MeasurementType.Equals(MeasurementType.Custom))
            {
                degree = new DegreeCombo(annotation.Degree, null);
            }

            MeasurementService.SetMeasurement(SelectedToolModel.MeasurementName, ExmainedData,
                annotation.T, annotation.Measurement, degree);
            ExmainedData.AddMeasurementAnnotation(
                new List<IMeasurementAnnotationRegion>(){annotation});
        }

        /// <summary>
        /// Duplicates are detected with Equals and ignored. A real add raises CollectionChanged,
        /// which selects the new tool.
        /// </summary>
        public void AddNewToolModel(GVMeasurementTimelessModel model)
        {
            if (ToolModels == null)
            {
                return;
            }

            bool alreadyExists = ToolModels.Any(toolModel => toolModel.Equals(model));

            if (!alreadyExists)
            {
                ToolModels.Add(model);
            }
        }

        #region EventHandler Implementation
        /// <summary>
        /// Any active tool that is not a GVMeasurementTool, or none at all, clears the selection.
        /// This in turn asks for the pointer tool.
        /// </summary>
        public void HandleVsualServiceGalleryToolChanged(object sender, EventArgs e)
        {
            IGVVisualService visualService = sender as IGVVisualService;

            if (visualService == null)
            {
                return;
            }

            if (visualService.ActiveToolVm == null ||
                !(visualService.ActiveToolVm.Tool is GVMeasurementTool))
            {
                SelectedToolModel = null;
            }
        }

        public void HandleDataLinkingServiceExmainedChanged(object sender, EventArgs e)
        {
            IGVDataLinkingService dataLinkingService = sender as IGVDataLinkingService;

            if (dataLinkingService == null)
            {
                return;
            }

            ExmainedData = dataLinkingService.ExmainedData;
        }

        public void HandleFrameServiceFramePositionChanged(object sender, EventArgs e)
        {
            IGVFrameService frameService = sender as IGVFrameService;

            if (frameService == null)
            {
                return;
            }

            // Assigning Time re-prepares the tool and refreshes the per-frame model list.
            Time = frameService.CurrentTFrame;
        }

        /// <summary>
        /// Only the first entry of NewItems or OldItems is handled. Replace, Move and Reset actions
        /// fall through and do nothing.
        /// </summary>
        public void HandleToolModelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (ToolModels == null)
            {
                return;
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems == null)
                    {
                        return;
                    }

                    var addedToolModel = e.NewItems[0] as IGVMeasurementTimelessModel;
                    
                    if (addedToolModel != null)
                    {
                        SelectedToolModel = addedToolModel;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems == null)
                    {
                        return;
                    }

                    var removedToolModel = e.OldItems[0] as IGVMeasurementTimelessModel;

                    if (removedToolModel == null)
                    {
                        return;
                    }

                    // If the removed tool was the selected one, the selection moves to the first
                    // remaining tool. With no tools left, the stale selection stays.
                    if (ToolModels.Count > 0 && Object.Equals(SelectedToolModel,
                            removedToolModel))
                    {
                        SelectedToolModel = ToolModels[0];
                    }
                    // Measurements are keyed by MeasurementName, the same key UpdateMeasurement
                    // stores them under.
                    MeasurementService.RemoveMeasurement(removedToolModel.MeasurementName);
                    removeMeasurementAnnotations(removedToolModel);
                    break;
            }

        }

        /// <summary>
        /// The region the tool reports as removed is deleted from the examined data. Nothing
        /// happens when no data is examined.
        /// </summary>
        public void HandleMeasurmentToolRegionRemoved(object sender, EventArg<IMeasurementAnnotationRegion> e)
        {
            if (e == null || e.Value == null || ExmainedData == null)
            {
                return;
            }

            ExmainedData.DeleteMeasurementAnnotation(new List<IMeasurementAnnotationRegion>()
            {
                e.Value 
            });
        }

        /// <summary>
        /// Uses the same shape-to-ID mapping as ConvertMeasurementTypeToUIItemID and returns the
        /// Tool held by the gallery entry.
        /// </summary>
        private IGalleryTool getGalleryToolFromDrawingType(MeasurementDrawingType drawingType)
        {
            UIItemID id;

            switch (drawingType)
            {
                case MeasurementDrawingType.RectangleAnnotationRegion:
                    id = UIItemID.MeasurementTool_Rectangle;
                    break;
                case MeasurementDrawingType.LineAnnotationRegion:
                    id = UIItemID.MeasurementTool_Line;
                    break;
                case MeasurementDrawingType.CircleAnnotationRegion:
                    id = UIItemID.MeasurementTool_Circle;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return VisualService.GetGalleryTool(id).Tool;
        }

        /// <summary>
        /// Only a GVMeasurementTool can drop the regions that belong to the removed tool model in
        /// the examined data.
        /// </summary>
        private void removeMeasurementAnnotations(IGVMeasurementTimelessModel removedTool)
        {
            GVMeasurementTool tool = getGalleryToolFromDrawingType(removedTool.MeasurementDrawingType) 
                as GVMeasurementTool;

            if (tool == null)
            {
                return;
            }

            tool.RemoveRegion(ExmainedData, removedTool);
        }

        /// <summary>
        /// A null e.Value is handled by UpdateMeasurement's own guard.
        /// </summary>
        public void HandleMeasurmentToolRegionAdded(object sender, EventArg<IMeasurementAnnotationRegion> e)
        {
            if (e == null)
            {
                return;
            }

            UpdateMeasurement(e.Value);
        }

        /// <summary>
        /// The list is rebuilt from the sender rather than from ExmainedData. Only the current
        /// ExmainedData is subscribed, so the two are normally the same object.
        /// </summary>
        public void HandleExmainedDataMeasurementModelsDeleted(object sender, EventArgs e)
        {
            IGVData gvData = sender as IGVData;

            if (gvData == null)
            {
                return;
            }

            regenerateMeasurementModels(gvData.MeasurementModels);            
        }

        /// <summary>
        /// Mirrors the deleted handler: every add rebuilds the whole list, re-hooks extension
        /// requests and recalculates each model.
        /// </summary>
        public void HandleExmainedDataMeasurementModelsAdded(object sender, EventArgs e)
        {
            IGVData gvData = sender as IGVData;

            if (gvData == null)
            {
                return;
            }

            regenerateMeasurementModels(gvData.MeasurementModels);
        }
        #endregion EventHandler Implementation
        #endregion EventHandler
    }
}
