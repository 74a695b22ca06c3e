/*
 * Drives the teaching step of a pixel-classifier wizard and keeps a list of teaching-sample view
 * models in step with the recipe's sample list. The constructor registers three drawing tools on
 * the field viewer and rebuilds view models for existing samples. It also appends a new sample for
 * the active field. Tool events turn each drawn shape into a TeachingRegion, filed under the
 * active sample and the selected want type, the index of a region set. They also edit or delete
 * regions and open a region context menu. Lookups walk every sample and set to map a drawing back
 * to its region view model. activeTeachingSample indexes both teachingSets and recipe.Samples, so
 * every add or remove touches both lists together.
 */
using DevComponents.DotNetBar.SuperGrid;
using DRAREMEX;
using PixelClassifierWrapper = DRAREMEX.PixelClassifierWrapper;
using DravoNia.Imaging;
using DravoNia.Imaging.Objects;
using DravoNia.Utility;
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Forms;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using Message = Microsoft.Windows.Controls.MessageBox;
using ValbeVio.SVRecognition.PixelClassifier;
using ValbeVio.SVRecognition.Wizards.PixelClassifier;
using Microsoft.Windows.Controls;

namespace ValbeVio.SVRecognition.Wizards
{
    public class PixelClassifierTeachingPanelViewModel : ViewModelBase, IWizardActions
    {
        private const int CONFIDENCE_INDEX = 1;
        private const int INTENSENITY_INDEX = 0;

        private MainGUI.Views.Imaging.FieldViewer viewer;
        private PixelClassifierRecipe recipe;
        private ObservableCollection<PixelClassifierTeachingSampleViewModel> teachingSets;
        private LineRegionTool lineRegionTool;
        private MainGUI.ViewModels.UIViewModels.ToolViewModel lineRegionToolViewModel;
        /// <summary>
        /// Holds the indices of the active sample's region sets, 0 through n-1, as offered to the
        /// user. It is rebuilt by UpdateActiveFovIndex and grown by AddAndSelectWantType.
        /// </summary>
        private ObservableCollection<int> wantTypes;
        private int selectedWantType;
        private FreehandRegionTool freeHandRegionTool;
        private MainGUI.ViewModels.UIViewModels.ToolViewModel freeHandRegionToolViewModel;
        private FreehandLineRegionTool freeHandLineTool;
        private MainGUI.ViewModels.UIViewModels.ToolViewModel freeHandLineToolViewModel;
        /// <summary>
        /// Indexes both teachingSets and recipe.Samples. Region creation and initWantType write
        /// through it, so it must be in range whenever a region is drawn.
        /// </summary>
        private int activeTeachingSample;
        public bool IsShown
        {
            get { return isShown; }
            set
            {
                if (isShown != value)
                {
                    isShown = value;
                    OnPropertyChanged("IsShown");
                }
            }
        }
        public ObservableCollection<int> WantTypes
        {
            get
            {
                return wantTypes;
            }
        }
        /// <summary>
        /// Both notifications are raised on every assignment, even when the value is unchanged, so
        /// bound colour displays refresh each time.
        /// </summary>
        public int SelectedWantType
        {
            get { return selectedWantType; }
            set
            {
                if (selectedWantType != value)
                {
                    selectedWantType = value;
                }
                this.OnPropertyChanged("SelectedWantType", "CurrentDashColor");
            }
        }
        /// <summary>
        /// ObservableCollection changes do not raise this name, so each method that adds or removes
        /// samples raises "EnableControl" itself.
        /// </summary>
        public bool EnableControl
        {
            get
            {
                return TeachingSets.Count > 0;
            }
        }
        /// <summary>
        /// A pass-through to the recipe that raises no change notification.
        /// </summary>
        public bool IsColorSoftmatching
        {
            get { return recipe.IsColor; }
            set
            {
                recipe.IsColor = value;
            }
        }


        public bool OutputProbabilityImages
        {
            get { return recipe.OutputProbabilityImages; }
            set
            {
                recipe.OutputProbabilityImages = value;
            }
        }

        /// <summary>
        /// The standard list is the first four entries of LineFeaturesList, and the speed list is
        /// its first two.
        /// </summary>
        public static DRAREMEX.PixelClassifierWrapper.FeatureTypes[] StandardFeaturesList = new DRAREMEX.PixelClassifierWrapper.FeatureTypes[]
        {
            DRAREMEX.PixelClassifierWrapper.FeatureTypes.Intensity,
            DRAREMEX.PixelClassifierWrapper.FeatureTypes.StructureMedian,
            DRAREMEX.PixelClassifierWrapper.FeatureTypes.StructureCanny,
            DRAREMEX.PixelClassifierWrapper.FeatureTypes.Sobel,
        };

        public static DRAREMEX.PixelClassifierWrapper.FeatureTypes[] SpeedFeaturesList = new DRAREMEX.PixelClassifierWrapper.FeatureTypes[]
        {
            DRAREMEX.PixelClassifierWrapper.FeatureTypes.Intensity,
            DRAREMEX.PixelClassifierWrapper.FeatureTypes.StructureMedian,
        };

        public static DRAREMEX.PixelClassifierWrapper.FeatureTypes[] LineFeaturesList = new DRAREMEX.PixelClassifierWrapper.FeatureTypes[]
        {
            DRAREMEX.PixelClassifierWrapper.FeatureTypes.Intensity,
            DRAREMEX.PixelClassifierWrapper.FeatureTypes.StructureMedian,
            DRAREMEX.PixelClassifierWrapper.FeatureTypes.StructureCanny,
            DRAREMEX.PixelClassifierWrapper.FeatureTypes.Sobel,
            DRAREMEX.PixelClassifierWrapper.FeatureTypes.StructureMinEigenValue
        };

        /// <summary>
        /// Built once on first read, with one item per FeatureTypes value except None. Later reads
        /// return the same instance, so IsSelected flags persist.
        /// </summary>
        private ObservableCollection<FeatureListBoxItem> availableFeatures = null;
        public ObservableCollection<FeatureListBoxItem> AvailableFeaturesList
        {
            get
            {
                if (availableFeatures == null)
                {
                    availableFeatures = new ObservableCollection<FeatureListBoxItem>();
                    foreach (DRAREMEX.PixelClassifierWrapper.FeatureTypes ftype in Enum.GetValues(typeof(DRAREMEX.PixelClassifierWrapper.FeatureTypes)))
                    {
                        if (ftype == DRAREMEX.PixelClassifierWrapper.FeatureTypes.None)
                        {
                            continue;
                        }
                        availableFeatures.Add(new FeatureListBoxItem(ftype));
                    }
                }
                return availableFeatures;
            }
        }

        public PixelClassifierTeachingPanelViewModel(
            MainGUI.Views.Imaging.FieldViewer fieldViewer,
            PixelClassifierRecipe segRecipe,
            bool firstTime = false)
        {
            // firstTime is stored before the visibility notification so that
            // IsSupportOrFirstTimeVisibility reads the new value.
            this.firstTime = firstTime;
            OnPropertyChanged("IsSupportOrFirstTimeVisibility");
            viewer = fieldViewer;
            recipe = segRecipe;

            MainGUI.ViewModels.UIViewModels.ToolBarViewModel segmentationToolBar = new MainGUI.ViewModels.UIViewModels.ToolBarViewModel(
                MainGUI.ViewModels.UIViewModels.UIItemID.PixelClassifierPanelToolBar,
                MainGUI.ViewModels.UIViewModels.UIItemEnabledState.BeforeSelectionOrNoDefect,
                false);

            // All three tools share the creation, edit and click handlers, so a region is filed
            // the same way whichever tool drew it. The two RegionsDeleted handlers have identical
            // bodies.
            lineRegionTool = new LineRegionTool();
            lineRegionToolViewModel = new MainGUI.ViewModels.UIViewModels.ToolViewModel(
                lineRegionTool, MainGUI.ViewModels.UIViewModels.UIItemID.PixelClassifierTrainingRegionLine,
                MainGUI.ViewModels.UIViewModels.UIItemEnabledState.BeforeSelectionOrNoDefect, false);
            lineRegionTool.RegionCreated += lineRegionTool_RegionCreated;
            lineRegionTool.RegionsDeleted += lineRegionTool_RegionsDeleted;
            lineRegionTool.PolygonEdited += HandlePolygonModified;
            lineRegionTool.DrawingClick += lineRegionTool_DrawingClick;
            segmentationToolBar.Add(lineRegionToolViewModel);

            freeHandLineTool = new FreehandLineRegionTool();
            freeHandLineToolViewModel = new MainGUI.ViewModels.UIViewModels.ToolViewModel(
                freeHandLineTool, MainGUI.ViewModels.UIViewModels.UIItemID.PixelClassifierTrainingRegionFreehandLine,
            MainGUI.ViewModels.UIViewModels.UIItemEnabledState.BeforeSelectionOrNoDefect, false);
            freeHandLineTool.RegionCreated += lineRegionTool_RegionCreated;
            freeHandLineTool.RegionsDeleted += freeHandRegionTool_RegionsDeleted;
            freeHandLineTool.PolygonEdited += HandlePolygonModified;
            freeHandLineTool.DrawingClick += lineRegionTool_DrawingClick;
            segmentationToolBar.Add(freeHandLineToolViewModel);

            freeHandRegionTool = new FreehandRegionTool();
            freeHandRegionToolViewModel = new MainGUI.ViewModels.UIViewModels.ToolViewModel(
                freeHandRegionTool, MainGUI.ViewModels.UIViewModels.UIItemID.PixelClassifierTrainingRegionFreehand,
                MainGUI.ViewModels.UIViewModels.UIItemEnabledState.BeforeSelectionOrNoDefect, false);
            freeHandRegionTool.RegionCreated += lineRegionTool_RegionCreated;
            freeHandRegionTool.RegionsDeleted += freeHandRegionTool_RegionsDeleted;
            freeHandRegionTool.PolygonEdited += HandlePolygonModified;
            freeHandRegionTool.DrawingClick += lineRegionTool_DrawingClick;
            segmentationToolBar.Add(freeHandRegionToolViewModel);

            teachingSets = new ObservableCollection<PixelClassifierTeachingSampleViewModel>();
            wantTypes = new ObservableCollection<int>();

            // A sample with no image takes the viewer's active field. A sample with an image gets
            // a FieldGroup on all three tools. If that image has no regions yet, each stored
            // region is coloured by its set index and added, so set i shows the same colour as
            // want type i.
            foreach (PixelClassifierTeachingSample ac in segRecipe.Samples)
            {
                PixelClassifierTeachingSampleViewModel vm = new PixelClassifierTeachingSampleViewModel(ac);
                teachingSets.Add(vm);

                if (ac.TeachingImage == null)
                {
                    ac.TeachingImage = fieldViewer.ActiveFov;
                }
                else
                {
                    RegionTool.FieldGroup fGroup = new RegionTool.FieldGroup(ac.TeachingImage);
                    freeHandLineTool.Add(fGroup);
                    lineRegionTool.Add(fGroup);
                    freeHandRegionTool.Add(fGroup);

                    System.Collections.ArrayList regionsInFov = DravoNia.Imaging.ImagingUtility.GetRegions(ac.TeachingImage, true, true);
                    if (regionsInFov.Count == 0)
                    {
                        for (int i = 0; i < vm.Sets.Length; ++i)
                        {
                            PixelClassifierRegionSetViewModel rsVm = vm.Sets[i];
                            foreach (PixelClassifierRegionViewModel region in rsVm.Regions)
                            {
                                region.RegionDrawing.DashColor = GetRegionDashColor(i);
                                regionsInFov.Add(region.RegionDrawing);
                            }
                        }
                    }
                }
            }

            // The active field gets a fresh sample. It is appended to both the view-model list and
            // the recipe, then made active, which rebuilds wantTypes from its set count.
            if (viewer.ActiveFov != null)
            {
                PixelClassifierTeachingSample ac = new PixelClassifierTeachingSample(viewer.ActiveFov);
                PixelClassifierTeachingSampleViewModel vm = new PixelClassifierTeachingSampleViewModel(ac);
                teachingSets.Add(vm);

                recipe.AddSample(ac);

                UpdateActiveFovIndex(teachingSets.Count - 1);
                OnPropertyChanged("EnableControl");
            }

            IsColorSoftmatching = recipe.IsColor;
            OutputProbabilityImages = recipe.OutputProbabilityImages;

            // When trained data exists, the feature checkboxes mirror exactly the features it
            // used. Otherwise they keep their initial state.
            if (recipe.LearnedData != null)
            {
                DRAREMEX.PixelClassifierWrapper.FeatureTypes[] usedFeatures = recipe.LearnedData.FeatureTypesUsed();
                foreach (FeatureListBoxItem featureListBoxItem in AvailableFeaturesList)
                {
                    featureListBoxItem.IsSelected = usedFeatures.Contains(featureListBoxItem.FeatureType);
                }
            }

            viewer.ToolBar.AddBar(segmentationToolBar);
            viewer.ToolBar.DefaultTool = MainGUI.ViewModels.UIViewModels.UIItemID.PixelClassifierTrainingRegionFreehandLine;
            freeHandRegionToolViewModel.IsActive = true;
        }

        /// <summary>
        /// Reacts to right-clicks only. The sender must be a FieldGroup whose last hit is a
        /// RegionDrawing. Setting IsOpen in the initializer shows the menu at the pointer, bound to
        /// the region's view model, which FindDrawing may return as null.
        /// </summary>
        void lineRegionTool_DrawingClick(object sender, PointerEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Right) return;
            RegionTool.FieldGroup group = sender as RegionTool.FieldGroup;
            if (group == null) return;

            MainGUI.Utility.RegionDrawing region = group.LastHit as MainGUI.Utility.RegionDrawing;
            if (region == null) return;

            PixelClassifierRegionViewModel vm = FindDrawing(region);

            System.Windows.Controls.ContextMenu contextMenu = new PixelClassifierRegionContextMenu(vm, this)
            {
                Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint,
                IsOpen = true,
            };
        }

        /// <summary>
        /// so that the program will know which teachingsample to add
        /// if user has added region b4 changing wanttype (index).
        /// </summary>
        public void AddAndSelectWantType()
        {
            // The new index equals the current count, so with types 0, 1 and 2 it adds and selects
            // 3. An empty region set is then created for the active sample.
            wantTypes.Add(wantTypes.Count);
            SelectedWantType = wantTypes[wantTypes.Count - 1];
            initWantType(SelectedWantType);
        }

        /// <summary>
        /// Drawings that are not RegionDrawing are ignored. For the rest, ShapeChanged is invoked
        /// with this panel as sender.
        /// </summary>
        public void HandlePolygonModified(object sender, MainGUI.Views.Imaging.EditPolyDrawingEventArgs args)
        {
            foreach (EditPolyDrawing editPolyDrawing in args.PolyDrawings)
            {
                MainGUI.Utility.RegionDrawing regionDrawing = editPolyDrawing.drawing as MainGUI.Utility.RegionDrawing;
                if (regionDrawing != null)
                {
                    regionDrawing.ShapeChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public MainGUI.ViewModels.UIViewModels.ToolViewModel FreeHandLineToolViewModel
        {
            get { return freeHandLineToolViewModel; }
        }
        public MainGUI.ViewModels.UIViewModels.ToolViewModel FreeHandRegionToolViewModel
        {
            get { return freeHandRegionToolViewModel; }
        }
        public MainGUI.ViewModels.UIViewModels.ToolViewModel LineRegionToolViewModel
        {
            get { return lineRegionToolViewModel; }
        }

        public FreehandLineRegionTool FreeHandLineTool
        {
            get { return freeHandLineTool; }
        }
        public FreehandRegionTool FreeHandRegionTool
        {
            get { return freeHandRegionTool; }
        }
        public LineRegionTool LineRegionTool
        {
            get { return lineRegionTool; }
        }
        bool firstTime;
        public System.Windows.Visibility IsSupportOrFirstTimeVisibility
        {
            get
            {
                // Hidden rather than Collapsed keeps the element's layout space. It is visible
                // when support is licensed or on first use.
                if (!MainGUI.Settings.IsSupportLicensed && !firstTime)
                    return System.Windows.Visibility.Hidden;
                else
                    return System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Allows at most four want types: with 0 through 3 present, this returns false.
        /// </summary>
        public bool AllowNewType
        {
            get
            {
                return wantTypes.Count < 4;
            }
        }

        public string StatusText
        {
            get
            {
                return "On";
            }
        }
        /// <summary>
        /// The drawing takes the colour of the selected want type. Only FreehandRegionTool shapes
        /// are marked closed, while line tools keep the TeachingRegion default. If the active
        /// sample lacks a set for the selected type, initWantType creates it first, so the second
        /// GetRegionSet call finds one.
        /// </summary>
        private void lineRegionTool_RegionCreated(object sender, MainGUI.Utility.DrawingEventArgs e)
        {
            MainGUI.Utility.RegionDrawing drawing = (MainGUI.Utility.RegionDrawing)e.Drawing;

            drawing.DashColor = GetRegionDashColor(selectedWantType);

            DravoNia.Imaging.Objects.TeachingRegion poly = new DravoNia.Imaging.Objects.TeachingRegion();
            poly.Points = drawing.Poly.Points;
            if (sender is FreehandRegionTool)
            {
                poly.IsClosed = true;
            }

            PixelClassifierRegionSetViewModel vSet = teachingSets[activeTeachingSample].GetRegionSet(selectedWantType);
            if (vSet == null)
            {
                initWantType(selectedWantType);
            }

            teachingSets[activeTeachingSample].GetRegionSet(selectedWantType).AddRegion(
                new PixelClassifierRegionViewModel(poly, drawing));
        }

        private void freeHandRegionTool_RegionsDeleted(object sender, MainGUI.Utility.DrawingEventArgs e)
        {
            foreach (IDrawing drawing in e.Drawings)
            {
                RemoveDrawingFromViewModel(drawing);
            }
        }

        private void lineRegionTool_RegionsDeleted(object sender, MainGUI.Utility.DrawingEventArgs e)
        {
            foreach (IDrawing drawing in e.Drawings)
            {
                RemoveDrawingFromViewModel(drawing);
            }
        }

        /// <summary>
        /// This same index-to-colour mapping is used when the constructor redraws stored sets, so a
        /// type's colour matches between drawing and reloading.
        /// </summary>
        private System.Drawing.Color GetRegionDashColor(int wantType)
        {
            return DrawUtil.GetContrastColor(wantType, true);
        }

        public ObservableCollection<PixelClassifierTeachingSampleViewModel> TeachingSets
        {
            get
            {
                return teachingSets;
            }
            set
            {
                if (teachingSets != value)
                {
                    teachingSets = value;
                    this.OnPropertyChanged("TeachingSets");
                    this.OnPropertyChanged("EnableControl");
                }
            }
        }

        /// <summary>
        /// The same PixelClassifierRegionSet object is registered at wantType in both the active
        /// sample view model and the matching recipe sample, so regions added through the view
        /// model reach the recipe's set.
        /// </summary>
        private void initWantType(int wantType)
        {
            PixelClassifierRegionSetViewModel viewModel = new PixelClassifierRegionSetViewModel(
                new PixelClassifierRegionSet());
            teachingSets[activeTeachingSample].AddRegionSet(viewModel, wantType);
            
            recipe.Samples[activeTeachingSample].AddSet(viewModel.RegionSet, wantType);
        }

        /// <summary>
        /// Returns true after showing a message when UpdateMaskTabStrip throws, and false
        /// otherwise.
        /// </summary>
        public bool ApplyRecipe(DravoNia.Utility.IJobController controller)
        {
            try
            {
                viewer.UpdateMaskTabStrip();
            }
            catch (Exception e)
            {
                Message.Show("Failed to apply segmentation! " + e.Message);
                return true;
            }

            return false;
        }

        public bool RemoveSelectedRegion(DravoNia.Imaging.Objects.TeachingRegion regionToRemove)
        {
            return RemoveSelectedRegionFromViewModel(regionToRemove);
        }

        /// <summary>
        /// Scans every sample and set in order, compares regions with ==, removes only the first
        /// match and stops. Returns false when nothing matches.
        /// </summary>
        public bool RemoveSelectedRegionFromViewModel(DravoNia.Imaging.Objects.TeachingRegion regionToRemove)
        {
            foreach (PixelClassifierTeachingSampleViewModel trainingSet in teachingSets)
            {
                foreach (PixelClassifierRegionSetViewModel viewModel in trainingSet.Sets)
                {
                    var searchResult =
                        from regionVm in viewModel.Regions
                        where regionVm.Region == regionToRemove
                        select regionVm;
                    if (searchResult.Count() == 0) continue;

                    viewModel.RemoveRegion(searchResult.First());
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first region view model whose drawing equals the argument, searching samples
        /// then sets in order, or null if none does.
        /// </summary>
        public PixelClassifierRegionViewModel FindDrawing(MainGUI.Utility.IDrawing drawing)
        {
            foreach (PixelClassifierTeachingSampleViewModel trainingSet in teachingSets)
            {
                foreach (PixelClassifierRegionSetViewModel viewModel in trainingSet.Sets)
                {
                    var searchResult =
                        from regionVm in viewModel.Regions
                        where regionVm.RegionDrawing == drawing
                        select regionVm;
                    if (searchResult.Count() == 0) continue;

                    return searchResult.First();
                }
            }
            return null;
        }

        /// <summary>
        /// Maps a drawing to its region and then removes that region. Returns false when the
        /// drawing belongs to no known region.
        /// </summary>
        public bool RemoveDrawingFromViewModel(MainGUI.Utility.IDrawing drawing)
        {
            PixelClassifierRegionViewModel vm = FindDrawing(drawing);
            if (vm == null) return false;
            return RemoveSelectedRegion(vm.Region);
        }

        /// <summary>
        /// With three region sets in the chosen sample, wantTypes becomes 0, 1 and 2, and type 0 is
        /// selected. With none, wantTypes is empty and SelectedWantType keeps its previous value.
        /// </summary>
        public void UpdateActiveFovIndex(int index)
        {
            activeTeachingSample = index;

            wantTypes.Clear();
            for (int i = 0; i < recipe.Samples[activeTeachingSample].Sets.Length; i++)
            {
                wantTypes.Add(i);
            }
            if (wantTypes.Count > 0)
            {
                SelectedWantType = wantTypes[0];
            }
        }

        /// <summary>
        /// Keeps activeTeachingSample pointing at the same sample after a removal at or before it.
        /// An active index of 0 is never lowered, so it cannot drop below zero. The recipe sample is
        /// removed with its view model, so recipe.Samples keeps the same indices.
        /// </summary>
        public void RemoveTeachingIndex(int index)
        {
            // For example, with active index 2, removing index 1 or 2 leaves it at 1, and removing
            // index 3 leaves it at 2.
            if (index <= activeTeachingSample && activeTeachingSample != 0)
            {
                --activeTeachingSample;
            }

            // index must be a valid position in teachingSets whenever the list is non-empty.
            if (teachingSets.Count > 0)
            {
                recipe.RemoveSample(teachingSets[index].TeachingSample);
                teachingSets.RemoveAt(index);
            }

            OnPropertyChanged("EnableControl");
        }

        /// <summary>
        /// The new sample is appended to both lists and becomes the active one. wantTypes is left
        /// unchanged.
        /// </summary>
        public void AddTeachingIndex(Field fov)
        {
            PixelClassifierTeachingSample sample = new PixelClassifierTeachingSample(fov);
            recipe.AddSample(sample);

            this.teachingSets.Add(new PixelClassifierTeachingSampleViewModel(sample));
            this.activeTeachingSample = this.teachingSets.Count() - 1;
            OnPropertyChanged("EnableControl");
        }

        public void RefreshViewer()
        {
            viewer.Refresh();
            OnPropertyChanged("EnableControl");
        }

        public void WizardFinished()
        {

        }

        /// <summary>
        /// When the trainer reports failure, the viewer is untouched. On success, the recipe's
        /// output mask on the active field is coloured by label and switched on, addressed by the
        /// recipe's output channel and mask indices.
        /// </summary>
        public void TrainPixelClassifier(DravoNia.Utility.IJobController controller)
        {
            bool success = ValbeVio.SVRecognition.PixelClassifier.PixelClassifier.TrainPixelClassifier(
                recipe, controller, this);

            if (!success) return;

            if (viewer.ActiveFov != null)
            {
                viewer.Gallery.MaskController.SetMaskColorByLabel(viewer.ActiveFov,
                    recipe.OutputChannelIndex, recipe.OutputMaskindex,
                    true, true);
                viewer.Gallery.MaskController.SetMaskOn(viewer.ActiveFov,
                    recipe.OutputChannelIndex, recipe.OutputMaskindex,
                    true);
            }
        }

        /// <summary>
        /// The panel starts out shown.
        /// </summary>
        private bool isShown = true;
    }
}
