/*
 * Serves as the shared base for gallery measurement tools, keeping one list of every annotation
 * view model it has made across frames and one current view model being composed. PrepRegion picks
 * or creates the current view model for a feature, frame and measurement model, and subclasses
 * fill in its points from mouse events. AddRegion and removeRegionHelper keep each field view
 * model's annotation list in step with the tool's list and raise RegionAdded or RegionRemoved.
 * RemoveRegion deletes matching annotations, and ExtendRegion copies one frame's annotation
 * forward onto later frames. DrawLocal paints the annotation being composed plus every field's
 * stored annotations.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using ValbeVio.SVMeasurement.ViewModels;
using DravoNia.Imaging;
using DravoNia.Imaging.Enums;
using DravoNia.Imaging.Interfaces;
using DravoNia.Utility;
using ValbeVio.MainGUI.Interfaces;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Utility.WPF;
using ValbeVio.SVMeasurement.Objects;

namespace ValbeVio.SVMeasurement.Tools
{
	class GVMeasurementTool : MeasurementTool, IGVGalleryTool
	{
        #region Member Variables

        public const string GVAreaToolName = "GVArea";
        public const string GVLengthToolName = "GVLength";
        public const string GVAngleToolName = "GVAngle";

        #endregion

        #region Constructor

        /// <summary>
        /// Registering with the group happens in the constructor, so each tool instance is known to
        /// its group as soon as it exists.
        /// </summary>
        public GVMeasurementTool(MeasurementToolGroup group)
        {
            group.AddTool(this);
        }

        #endregion

        #region Data Members

        /// <summary>
        /// Index of the gallery view under the pointer as returned by GetView, where -1 means no
        /// view.
        /// </summary>
        protected int downLocale;
        /// <summary>
        /// The view model currently being composed, chosen by PrepRegion and read by the
        /// subclasses' mouse handlers.
        /// </summary>
        protected IAnnotationViewModel _annotationViewModel;
        /// <summary>
        /// Every view model this tool has created or adopted, across all frames; field lists only
        /// receive an entry through AddRegion.
        /// </summary>
        protected ObservableCollection<IAnnotationViewModel> _annotationViewModels;

        CompositionState _currentState = CompositionState.FinishedComposing;
        public CompositionState currentState
        {
            get { return _currentState; }
            // Assigning the value it already holds does nothing.
            protected set
            {
                if (_currentState.Equals(value))
                    return;

                _currentState = value;
            }
        }
        #endregion

        #region Methods

        public override bool Active
        {
            get
            {
                return base.Active;
            }
            // Activating sets a cross cursor, and deactivating leaves the cursor as it is.
            set
            {
                base.Active = value;
                if (Active)
                    gallery.Cursor = Cursors.Cross;
            }
        }

        public override void Init()
        {
            gallery.ActiveTool = this;
            init();
        }

        /// <summary>
        /// Runs its setup only while initialized is false, so the collection handlers are not wired
        /// twice.
        /// </summary>
        void init()
        {
            if (this.initialized)
                return;

            this.InitializeMeasurementTools();

            _annotationViewModels = new ObservableCollection<IAnnotationViewModel>();
            _annotationViewModels.CollectionChanged += _annotationViewModels_CollectionChanged;

            collectionChanged = new NotifyCollectionChangedEventHandler(Annotationas_Changed);
            setupHandlers(gallery, true);
        }

        void _annotationViewModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            System.Console.WriteLine("=====Annotation View Model Collection Changed.==========");
            // The cast throws if an item's annotation is not an IMeasurementAnnotationRegion.
            foreach (var item in _annotationViewModels.OrderBy(x => x.TFrame))
            {
                System.Console.WriteLine("Name: {0}, Time: {1}",
                    ((IMeasurementAnnotationRegion)item.Annotation).MeasurementAnnotationName, item.TFrame);
            }
            System.Console.WriteLine("========================================================");
        }


        protected override bool DrawLocal(int locale, Graphics g, RectangleF clip, int z, int t, float scale)
        {
            // An inactive tool draws nothing and returns true.
            if (!Active)
                return true;

            // The in-progress annotation is drawn separately because a subclass removes it from
            // its field's list while it is being edited.
            if (_annotationViewModel != null && currentState != CompositionState.FinishedComposing)
            {
                DrawSingleAnnotation(_annotationViewModel, locale, g, clip, z, t, scale);
            }

            bool needMoreUpdate = false;

            foreach (var fieldViewModel in ToolGroup.ViewModel.Fields)
            {
                var field = (FieldViewModel) fieldViewModel;
                for (int i = 0; i < field.MeasurementAnnotations.Count; i++)
                {
                    // The results are ORed, so one annotation asking for more redrawing makes the
                    // whole call return true.
                    needMoreUpdate |= field.MeasurementAnnotations[i].Draw(g, clip, z, t, locale, scale);
                }
            }

            return needMoreUpdate;
        }

        
        public event EventHandler<EventArg<IMeasurementAnnotationRegion>> RegionRemoved;
        /// <summary>
        /// Reuses an existing view model only when name, frame time, feature, type and fill colour
        /// all match. Otherwise it creates a new one, which goes into the tool's list but not into
        /// any field until AddRegion is called. The base CreateAnnotationViewModel returns null, so
        /// the create path needs a subclass override.
        /// </summary>
        public void PrepRegion(IGVData gvModel, int time, IGVMeasurementTimelessModel model)
        {
            if (gvModel == null || model == null)
                return;

            foreach (var annotation in _annotationViewModels)
            {
                var measurementRegion = annotation.Annotation as IMeasurementAnnotationRegion;
                if (measurementRegion != null && measurementRegion.MeasurementAnnotationName.Equals(model.MeasurementName))
                {
                    if (measurementRegion.T.Equals(time) && 
                        measurementRegion.AssoicatedFeatureName.Equals(gvModel.Name) &&
                        measurementRegion.MeasurementType.Equals(model.MeasurementType))
                    {
                        if (measurementRegion.FillColor.Equals(model.FillColor))
                        {
                            _annotationViewModel = annotation;
                            return;
                        }
                    }
                }
            }

            var annotationViewModel = CreateAnnotationViewModel(time, gvModel.Name, model.MeasurementType, model.FillColor);
            ((IMeasurementAnnotationRegion)annotationViewModel.Annotation).MeasurementAnnotationName = model.MeasurementName;

             _annotationViewModels.Add(annotationViewModel);

            _annotationViewModel = annotationViewModel;
        }

        /// <summary>
        /// Takes the current annotation out of its field's list, matching by annotation equality,
        /// so it can be edited again without a second copy being drawn. It throws if there is no
        /// current view model, if the annotation has the wrong type, or if the field entry is not a
        /// FieldViewModel. It returns quietly if the field has no match.
        /// </summary>
        protected void removeMatchingAnnotation()
        {
            if (_annotationViewModel == null)
                throw new NullReferenceException("Annotation VM shouldn't be null at this point. ");

            var measurementRegion = _annotationViewModel.Annotation as IMeasurementAnnotationRegion;
            if (measurementRegion == null)
                throw new InvalidOperationException("Region is not IMeasurementAnnotationRegion");

            var fieldVM = ToolGroup.ViewModel.Fields[_annotationViewModel.Locale] as FieldViewModel;

            if (fieldVM == null)
                throw new NullReferenceException("FieldViewModel shouldn't be null");

            var currentAnnotation = fieldVM.MeasurementAnnotations.Annotations
                .FirstOrDefault(x => x.Annotation.Equals(_annotationViewModel.Annotation));
            if (currentAnnotation == null)
                return;

            fieldVM.MeasurementAnnotations.Remove(currentAnnotation);

            Console.WriteLine("========FieldViewModel Measurement Annotation Removed.========");
            foreach (var annotation in fieldVM.MeasurementAnnotations.Annotations)
                Console.WriteLine(annotation);

            Console.WriteLine("==============================================================");

            gallery.Refresh();
        }

        /// <summary>
        /// Adds the view model only to the field at its Locale and not to _annotationViewModels; a
        /// non-FieldViewModel field makes it return before the event or refresh.
        /// </summary>
        protected override void AddRegion(IAnnotationViewModel region)
        {
            var field = ToolGroup.ViewModel.Fields[region.Locale] as FieldViewModel;
            if (field == null)
                return;

            field.MeasurementAnnotations.Add(region);

            Console.WriteLine("========FieldViewModel Measurement Annotation Added.========");
            foreach (var annotation in field.MeasurementAnnotations.Annotations)
                Console.WriteLine(annotation);

            Console.WriteLine("==============================================================");

            if (RegionAdded != null)
                RegionAdded(this, new EventArg<IMeasurementAnnotationRegion>(region.Annotation as IMeasurementAnnotationRegion));

            gallery.Refresh();
        }

        /// <summary>
        /// Matches on name, drawing type and measurement type only, so annotations on every frame
        /// and for every feature with that model are removed.
        /// </summary>
        public void RemoveRegion(IGVData gvModel, IGVMeasurementTimelessModel toolModel)
        {
            if (gvModel == null || toolModel == null ||
                _annotationViewModels.IsNullOrEmpty())
                return;

            // Matches are collected first because removeRegionHelper removes from
            // _annotationViewModels, and removing during the foreach would throw.
            var annotationToRemove = new List<IAnnotationViewModel>();

            foreach (var annotationViewModel in _annotationViewModels)
            {
                var measurementRegion = annotationViewModel.Annotation as IMeasurementAnnotationRegion;
                if (measurementRegion != null &&
                    measurementRegion.MeasurementAnnotationName.Equals(toolModel.MeasurementName) &&
                    measurementRegion.MeasurementDrawingType.Equals(toolModel.MeasurementDrawingType) &&
                    measurementRegion.MeasurementType.Equals(toolModel.MeasurementType))
                {
                    annotationToRemove.Add(annotationViewModel);
                }
            }

            foreach (var annotation in annotationToRemove)
            {
                removeRegionHelper(annotation);
            }
        }

        /// <summary>
        /// An entry that is not in its field's list is left in the tool's list too, and no
        /// RegionRemoved is raised for it.
        /// </summary>
        void removeRegionHelper(IAnnotationViewModel annotationViewModel)
        {
            if (annotationViewModel == null)
                return;

            var field = ToolGroup.ViewModel.Fields[annotationViewModel.Locale] as FieldViewModel;
            if (field == null)
                return;


            if (!field.MeasurementAnnotations.Annotations.Contains(annotationViewModel))
                return;

            field.MeasurementAnnotations.Remove(annotationViewModel);
            _annotationViewModels.Remove(annotationViewModel);

            if (RegionRemoved != null)
                RegionRemoved(this, new EventArg<IMeasurementAnnotationRegion>(annotationViewModel.Annotation as IMeasurementAnnotationRegion));
        }

        /// <summary>
        /// Copies the annotation at modelToExtend.T onto the following frames, replacing any
        /// matching annotation already there. For example, with T = 3 and framesToExtend = 2 the
        /// loop covers frames 4 and 5. Finally the current view model is reset to the gallery
        /// model's own frame. The casts in the filter throw if any annotation is not an
        /// IMeasurementAnnotationRegion.
        /// </summary>
        public virtual void ExtendRegion(IGVData gvModel, IGVMeasurementModel modelToExtend, int framesToExtend)
        {
            Console.WriteLine("|||||||||Start Extending Region.|||||||");

            if (gvModel == null || modelToExtend == null || framesToExtend < 1 ||
                _annotationViewModels.IsNullOrEmpty())
                return;

            var applicableViewModels = _annotationViewModels.Where(x => 
                ((IMeasurementAnnotationRegion)x.Annotation).MeasurementAnnotationName.Equals(modelToExtend.MeasurementName) &&
                ((IMeasurementAnnotationRegion)x.Annotation).AssoicatedFeatureName.Equals(gvModel.Name) &&
                ((IMeasurementAnnotationRegion)x.Annotation).MeasurementType.Equals(modelToExtend.MeasurementType) &&
                ((IMeasurementAnnotationRegion)x.Annotation).FillColor.Equals(modelToExtend.FillColor));

            // ToDictionary throws if two matching annotations share a TFrame, so each frame may
            // hold at most one annotation per measurement, feature, type and colour.
            var timeToVM = applicableViewModels.ToDictionary(x => x.TFrame, x => x);

            if (timeToVM.IsNullOrEmpty())
                return;

            // The source frame must already have a matching annotation, otherwise the call throws.
            if (!timeToVM.ContainsKey(modelToExtend.T))
                throw new InvalidOperationException("There is no AnnoationVM that matches modelToExtend.");

            var viewModelToExtend = timeToVM[modelToExtend.T];

            var newTimeFrom = modelToExtend.T + 1;
            var newTimeTo = newTimeFrom + framesToExtend;

            for (int time = newTimeFrom; time < newTimeTo; time++)
            {
                // Each frame gets its own clone so later edits on one frame do not change another.
                IAnnotationRegion newAnnoRegion = viewModelToExtend.Annotation.Clone();
                newAnnoRegion.T = time;

                if (timeToVM.ContainsKey(time))
                {
                    //update local
                    var existingViewModel = timeToVM[time];

                    var measurementRegion = existingViewModel.Annotation as IMeasurementAnnotationRegion;
                    if (measurementRegion == null)
                        throw new NullReferenceException("measurementRegion");

                    //extend this one to existing one
                    if (measurementRegion.MeasurementDrawingType != modelToExtend.MeasurementDrawingType ||
                        measurementRegion.MeasurementType != modelToExtend.MeasurementType)
                        throw new InvalidOperationException("MeasurementDrawingType and MeasurementType should be equal.");

                    // The view model is removed from the field and from the tool's list, then
                    // added back to the field and to _annotationViewModels.
                    removeRegionHelper(existingViewModel);

                    // The same view model object is kept, so anything holding it sees the new
                    // annotation.
                    existingViewModel.Annotation = newAnnoRegion;
                    AddRegion(existingViewModel);
                    // Re-adds it if it was not in the tool's list, because removeRegionHelper
                    // skips everything when the field did not contain it.
                    if (!_annotationViewModels.Contains(existingViewModel))
                        _annotationViewModels.Add(existingViewModel);
                }
                else //no matching at that time
                {
                    // PrepRegion finds no match at this time, creates a view model and makes it
                    // current, so the clone below replaces its blank annotation.
                    PrepRegion(gvModel, time, modelToExtend);
                    _annotationViewModel.Annotation = newAnnoRegion;
                    AddRegion(_annotationViewModel);
        }
            }

            //reset to current time
            PrepRegion(gvModel, gvModel.T, modelToExtend);

            Console.WriteLine("|||||||||End Extending Region.|||||||");
        }

        public event EventHandler<EventArg<IMeasurementAnnotationRegion>> RegionAdded;

        /// <summary>
        /// Returns null here; subclasses override it to build their own annotation view model.
        /// </summary>
        protected virtual IAnnotationViewModel CreateAnnotationViewModel(int t, string featureName, MeasurementType measurementType, Color fillColor)
        {
            return null;
        }

        public override string Name
        {
            get { return "GVMeasurement Tool"; }
        }

        protected override System.Windows.Forms.ContextMenu ToolContextMenu
        {
            get { return null; }
        }

        protected override void reset()
        {
        }

        #endregion
	}
}
