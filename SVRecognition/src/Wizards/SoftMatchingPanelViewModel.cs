/*
 * Drives the soft-matching wizard panel. It adds three drawing tools to the viewer toolbar, turns
 * each drawn shape into a teaching region in the active sample's set for the selected want type,
 * and removes regions when their drawings are deleted. teachingSets holds one view model per
 * recipe sample, built to match recipe.Samples index for index, and activeTeachingSample indexes
 * into both lists. The constructor, AddTeachingIndex and RemoveTeachingIndex keep the two lists in
 * step. ApplyRecipe trains on demand through TeachSoftMatching, which checks every set, builds
 * learned data and writes a confidence channel into each teaching image, and then applies the
 * recipe to the selected images.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Forms;
using Microsoft.Windows.Controls;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.SVRecognition.DataModels;
using ValbeVio.SVRecognition.SoftMatching;
using ValbeVio.SVRecognition.Wizards.SoftMatching;
using DravoNia.Imaging;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using ContextMenu = System.Windows.Controls.ContextMenu;
using Field = DravoNia.Imaging.Field;
using Image = System.Drawing.Image;
using MessageBox = Microsoft.Windows.Controls.MessageBox;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using Point = System.Drawing.Point;
using SoftMatchingRegionType = ValbeVio.SVRecognition.DataModels.SoftMatchingRegionType;


namespace ValbeVio.SVRecognition.Wizards
{
    public class SoftMatchingPanelViewModel : ViewModelBase, IWizardActions
    {
        /// <summary>
        /// Set only by the constructor; without a support license it decides whether
        /// IsSupportOrFirstTimeVisibility hides its controls.
        /// </summary>
        private bool firstTime;

		/// <summary>
		/// Remove the Selected Region (which could be from various Samples and SampleRegions)
		/// </summary>
		public bool RemoveSelectedRegion(SoftMatchingTeachingRegion regionToRemove)
        {
            // Remove the region from each viewmodel ListBox, and the model

			return RemoveSelectedRegionFromViewModel (regionToRemove);
        }

		/// <summary>
		/// Searches samples, then their sets, then their regions, comparing the model region by
		/// reference. Only the first match is removed, through the owning set view model's
		/// RemoveRegion, and the search stops there. Returns false when no set holds the region.
		/// </summary>
		public bool RemoveSelectedRegionFromViewModel(SoftMatchingTeachingRegion regionToRemove)
		{
			foreach (SoftMatchingTeachingSampleViewModel currentTeachingSample in teachingSets)
			{
				foreach (SoftMatchingRegionSetViewModel currentTeachingSampleSet in currentTeachingSample.Sets)
				{
					SoftMatchingTeachingRegionViewModel viewModelToRemove = null;

					foreach (SoftMatchingTeachingRegionViewModel region in currentTeachingSampleSet.Regions)
					{
						if (region.Region == regionToRemove)
						{
							viewModelToRemove = region;
							break;
						}
					}

					if (viewModelToRemove != null)
					{
						currentTeachingSampleSet.RemoveRegion(viewModelToRemove);

						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Uses the same nested search, keyed on the drawing object itself, and returns the first
		/// region view model whose RegionDrawing is that exact instance, or null. The cost grows
		/// with the total number of regions across all samples.
		/// </summary>
		public SoftMatchingTeachingRegionViewModel FindDrawing(IDrawing drawing)
		{
			foreach (SoftMatchingTeachingSampleViewModel currentTeachingSample in teachingSets)
			{
				foreach (SoftMatchingRegionSetViewModel currentTeachingSampleSet in currentTeachingSample.Sets)
				{
					foreach (SoftMatchingTeachingRegionViewModel region in currentTeachingSampleSet.Regions)
					{
						if (region.RegionDrawing == drawing)
						{
							return region;
						}
					}
				}
			}

			return null;
		}

		public bool RemoveDrawingFromViewModel(IDrawing drawing)
		{
			// FindDrawing returns null for a drawing this panel never registered, and there is
			// nothing to remove.
			SoftMatchingTeachingRegionViewModel viewModelToRemove = this.FindDrawing(drawing);
			if (viewModelToRemove == null)
				return false;

			// Removal is keyed on the model region, so the nested search runs a second time to
			// find the owning set.
			return this.RemoveSelectedRegion(viewModelToRemove.Region);
		}

        /// <summary>
        /// Channel positions in a teaching image: channel 0 is read as intensity, and channel 1
        /// receives the confidence image in TeachSoftMatching.
        /// </summary>
        const int CONFIDENCE_INDEX = 1;
        const int INTENSENITY_INDEX = 0;

        #region Overriden DependencyPropertyChanged
        /// <summary>
        /// Starts true and follows DoSoftMatching whenever that property changes through its
        /// setter.
        /// </summary>
        bool isShown = true;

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

        #endregion

		/// <summary>
		/// The caller must pass a position within teachingSets, because drawing and want-type code
		/// later indexes teachingSets and recipe.Samples with it.
		/// </summary>
		public void UpdateActiveFovIndex(int index)
		{
			activeTeachingSample = index;
		}

		/// <summary>
		/// The active index moves down when the removed entry is at or before it. With active 2,
		/// removing 1 or 2 gives 1, and removing 3 leaves 2; an active index of 0 stays 0.
		/// </summary>
		public void RemoveTeachingIndex(int index)
		{
			if (index <= activeTeachingSample && activeTeachingSample != 0)
				activeTeachingSample--;

			// The recipe sample goes with its view model, so both lists keep the same indices.
			if (teachingSets.Count > 0)
			{
				// index must be a valid position; the Count check only guards against an empty
				// list.
				recipe.RemoveSample(teachingSets[index].TeachingSample);
				teachingSets.RemoveAt(index);
			}

			this.OnPropertyChanged("EnableControl");
		}
		/// <summary>
		/// Appends a sample for the image to both the recipe and teachingSets and makes it active,
		/// so new drawings go to it.
		/// </summary>
		public void AddTeachingIndex(Field fov)
		{
			SoftMatchingTeachingSample training = new SoftMatchingTeachingSample(fov);
			recipe.AddSample(training);

			teachingSets.Add(new SoftMatchingTeachingSampleViewModel(training));
			activeTeachingSample = teachingSets.Count() - 1;
			
			this.OnPropertyChanged("EnableControl");
		}

		public void WizardFinished()
		{
			// When soft matching is off at the end of the wizard, the learned data is dropped, so
			// the recipe keeps none.
			if (!recipe.DoSoftMatching)
				recipe.LearnedData = null;
		}

		public void RefreshViewer()
		{
            viewer.Refresh();
		}

        /// <summary>
        /// Supplies the active image, the selected images, the toolbar, the field list and the
        /// refresh.
        /// </summary>
        FieldViewer viewer;
        SegmentationRecipe recipe;
        /// <summary>
        /// Position in teachingSets and recipe.Samples of the sample that receives new regions and
        /// want-type sets; it defaults to 0.
        /// </summary>
        int activeTeachingSample;


        /// <summary>
        /// Existing recipe samples are wrapped first. A new sample for the viewer's active image is
        /// then always appended and becomes the active one, so drawings on that image go to it.
        /// </summary>
        public SoftMatchingPanelViewModel(FieldViewer fieldViewer, SegmentationRecipe segRecipe, bool firstTime = false)
        {
            this.firstTime = firstTime;
            OnPropertyChanged("IsSupportOrFirstTimeVisibility");
            this.viewer = fieldViewer;
            this.recipe = segRecipe;

            // Holds the three drawing tools; it is handed to the viewer only at the end of the
            // constructor.
            ToolBarViewModel toolBar = new ToolBarViewModel(UIItemID.Recognition,
                UIItemEnabledState.SVPlus | UIItemEnabledState.Professional | UIItemEnabledState.Basic | UIItemEnabledState.Reviewer, false);

            // All three tools share one creation handler and route edits and clicks here.
            // Deletions go to two handlers that do the same work.
            lineRegionTool = new LineRegionTool();

            lineRegionToolViewModel = new ToolViewModel(lineRegionTool, UIItemID.LineRegion, UIItemEnabledState.SVPlus | UIItemEnabledState.Professional | UIItemEnabledState.Basic | UIItemEnabledState.Reviewer, false);
            lineRegionTool.RegionCreated += new EventHandler<DrawingEventArgs>(lineRegionTool_RegionCreated);
            lineRegionTool.RegionsDeleted += new EventHandler<DrawingEventArgs>(lineRegionTool_RegionsDeleted);
            lineRegionTool.PolygonEdited += this.HandlePolygonModified;
            lineRegionTool.DrawingClick += this.lineRegionTool_DrawingClick;
            toolBar.Add(lineRegionToolViewModel);

            freeHandLineTool = new FreehandLineRegionTool();
            freeHandLineToolViewModel = new ToolViewModel(freeHandLineTool, UIItemID.FreeHandLineRegion, UIItemEnabledState.SVPlus | UIItemEnabledState.Professional | UIItemEnabledState.Basic | UIItemEnabledState.Reviewer, false);
            freeHandLineTool.RegionCreated += new EventHandler<DrawingEventArgs>(lineRegionTool_RegionCreated);
            freeHandLineTool.RegionsDeleted += new EventHandler<DrawingEventArgs>(freeHandRegionTool_RegionsDeleted);
            freeHandLineTool.PolygonEdited += this.HandlePolygonModified;
            freeHandLineTool.DrawingClick += lineRegionTool_DrawingClick;
            toolBar.Add(freeHandLineToolViewModel);

            freeHandRegionTool = new FreehandRegionTool();
            freeHandRegionToolViewModel = new ToolViewModel(freeHandRegionTool, UIItemID.FreeHandRegion, UIItemEnabledState.SVPlus | UIItemEnabledState.Professional | UIItemEnabledState.Basic | UIItemEnabledState.Reviewer, false);
            freeHandRegionTool.RegionCreated += new EventHandler<DrawingEventArgs>(lineRegionTool_RegionCreated);
            freeHandRegionTool.RegionsDeleted += new EventHandler<DrawingEventArgs>(freeHandRegionTool_RegionsDeleted);
            freeHandRegionTool.PolygonEdited += this.HandlePolygonModified;
            freeHandRegionTool.DrawingClick += lineRegionTool_DrawingClick;
            toolBar.Add(freeHandRegionToolViewModel);

            teachingSets = new ObservableCollection<SoftMatchingTeachingSampleViewModel>();
            wantTypes = new ObservableCollection<int>();

            // Existing samples are wrapped in list order. Only samples that already have an image
            // get a field group, and that group is registered with the line and freehand line
            // tools; the freehand region tool gets none here.
            foreach (SoftMatchingTeachingSample set in recipe.Samples)
            {
                SoftMatchingTeachingSampleViewModel viewModel = new SoftMatchingTeachingSampleViewModel(set);
                teachingSets.Add(viewModel);

                if (set.TeachingImage == null)
                {
                    // evidently a problem with Soft Matching did not have the TeachingImage set to 
                    // anything the first time.
                    set.TeachingImage = viewer.ActiveFov;
                }
                else
                {
                    // The same field group object is given to both tools.
                    RegionTool.FieldGroup fieldGroup = new RegionTool.FieldGroup(set.TeachingImage);
                    freeHandLineTool.Add(fieldGroup);
                    lineRegionTool.Add(fieldGroup);
                }
            }

            // With no active image, no sample is appended and activeTeachingSample stays at 0, the
            // first wrapped sample.
            if (viewer.ActiveFov != null)
            {
                SoftMatchingTeachingSample training = new SoftMatchingTeachingSample(viewer.ActiveFov);
                SoftMatchingTeachingSampleViewModel viewModel = new SoftMatchingTeachingSampleViewModel(training);

                teachingSets.Add(viewModel);
                recipe.AddSample(training);
                activeTeachingSample = teachingSets.Count() - 1;

                this.OnPropertyChanged("EnableControl");
            }

            // Want type 0 always exists. selectedWantType is already 0, so this assignment raises
            // no change notice.
            wantTypes.Add(0);
            SelectedWantType = wantTypes[0];

            viewer.ToolBar.AddBar(toolBar);
            // The freehand line tool is the toolbar default, while the freehand region tool's view
            // model is the one marked active.
            viewer.ToolBar.DefaultTool = UIItemID.FreeHandLineRegion;
            freeHandRegionToolViewModel.IsActive = true;
		}
		
		private void lineRegionTool_DrawingClick(object sender, PointerEventArgs e)
        {
            // Only right clicks on a region drawing in a field group, wrapped by a region view
            // model, open the menu. Other clicks are ignored.
            if (e.Button == MouseButtons.Right)
            {
                var fieldGroup = sender as RegionTool.FieldGroup;
                if (fieldGroup == null)
                {
                    return;
                }

                // LastHit is the drawing the group reports under the click; a hit on any other
                // kind of drawing is ignored.
                var drawing = fieldGroup.LastHit as RegionDrawing;
                if (drawing == null)
                {
                    return;
                }

                SoftMatchingTeachingRegionViewModel selectedModel = this.FindDrawing(drawing);
                if (selectedModel == null)
                {
                    return;
                }

                // The menu gets the region and this panel, so its actions can reach the panel's
                // methods.
                var menu = new SoftMatchingRegionContextMenu(selectedModel, this);
                menu.Placement = PlacementMode.MousePoint;
                menu.IsOpen = true;
            }
        }

        /// <summary>
        /// For each edited shape that is a RegionDrawing, its ShapeChanged delegate is invoked
        /// directly with this panel as sender; other drawing kinds are skipped.
        /// </summary>
        public void HandlePolygonModified(object sender, EditPolyDrawingEventArgs args)
        {
            foreach (EditPolyDrawing editPolyDrawing in args.PolyDrawings)
            {
                var drawing = editPolyDrawing.drawing as RegionDrawing;
                if (drawing != null)
                {
                    drawing.ShapeChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private ToolViewModel freeHandLineToolViewModel;
        public ToolViewModel FreeHandLineToolViewModel { get { return freeHandLineToolViewModel; } }

        private ToolViewModel freeHandRegionToolViewModel;
        public ToolViewModel FreeHandRegionToolViewModel { get { return freeHandRegionToolViewModel; } }

        private ToolViewModel lineRegionToolViewModel;
        public ToolViewModel LineRegionToolViewModel { get { return lineRegionToolViewModel; } }

        private FreehandLineRegionTool freeHandLineTool;
        public FreehandLineRegionTool FreeHandLineTool { get { return freeHandLineTool; } }

        private FreehandRegionTool freeHandRegionTool;
        public FreehandRegionTool FreeHandRegionTool { get { return freeHandRegionTool; } }

        private LineRegionTool lineRegionTool;
        public LineRegionTool LineRegionTool { get { return lineRegionTool; } }

        public bool DoSoftMatching
        {
            // Reads and writes the recipe flag directly. A change also refreshes StatusText and
            // makes IsShown follow the new value.
            get { return recipe.DoSoftMatching; }
            [Spec(519)]
            set
            {
                if (recipe.DoSoftMatching != value)
                {
                    recipe.DoSoftMatching = value;
                    OnPropertyChanged("DoSoftMatching");
                    OnPropertyChanged("StatusText");
                    IsShown = DoSoftMatching;

                }
            }
        }

        public System.Windows.Visibility VisibleState
        {
            get
            {
				// Collapsed only when there is no support license and soft matching is off;
				// visible in every other case.
				if (Settings.IsSupportLicensed == false)
				{
					if (DoSoftMatching == false)
						return System.Windows.Visibility.Collapsed;
                }

                return System.Windows.Visibility.Visible;
            }
        }
        public System.Windows.Visibility IsSupportOrFirstTimeVisibility
        {
            get
            {
                // Hidden, which still takes up layout space, only when there is no support license
                // and the panel was not created as first time.
                if (Settings.IsSupportLicensed == false)
                {
                    if (this.firstTime == false)
                    {
                        return System.Windows.Visibility.Hidden;
                    }
                }
                return System.Windows.Visibility.Visible;
            }
        }
        public bool AllowNewType
        {
            get
            {
                // True while fewer than four want types exist, the same limit that
                // AddAndSelectWantType enforces.
                return wantTypes.Count < 4;
            }
        }


        public string StatusText
        {
            get
            {
                return DoSoftMatching ? "On" : "Off";
            }
        }

        /// <summary>
        /// Region type stamped on every new region; it also picks the pen color of new drawings.
        /// </summary>
        SoftMatchingRegionType selectedRegionType;
        public SoftMatchingRegionType SelectedRegionType
        {
            get { return selectedRegionType; }
            [Spec(521)]
            set
            {
                if (selectedRegionType != value)
                {
                    selectedRegionType = value;
                    OnPropertyChanged("SelectedRegionType");
                }
            }
        }

        void lineRegionTool_RegionCreated(object sender, DrawingEventArgs e)
        {
            RegionDrawing drawing = (RegionDrawing)e.Drawing;

            // The pen color shows the region type and the dash color shows the want index, so one
            // drawing carries both.
            drawing.Color = GetRegionPenColor(selectedRegionType);

            drawing.DashColor = GetRegionDashColor(selectedWantType);

			// we need This regionTpe so that we can add it to the 
			// view model and thereafter to the Recipe.
			SoftMatchingTeachingRegion region = new SoftMatchingTeachingRegion();

			// Pool the constituent Points
			region.Points = drawing.Poly.Points;

			region.RegionType = this.SelectedRegionType;

			// Only the freehand region tool produces closed regions; regions from the two line
			// tools are not marked closed here.
			if (sender is FreehandRegionTool)
			{
				region.IsClosed = true;
			}

            // The region goes into the active sample's set for the selected want type. Want types
            // are added to one sample only, so a sample that lacks sets up to this want index gets
            // empty ones first, in both the view model and the recipe sample.
            while (teachingSets[activeTeachingSample].Sets.Count <= selectedWantType)
            {
                var emptySet = new SoftMatchingRegionSetViewModel(new SoftMatchingRegionSet());
                teachingSets[activeTeachingSample].AddRegionSet(emptySet);
                teachingSets[activeTeachingSample].TeachingSample.AddSet(emptySet.RegionSet);
            }
            // Example: with want type 2 selected and an active sample holding one set, the loop
            // adds sets 1 and 2, and the region then goes into set 2.
            teachingSets[activeTeachingSample].Sets[selectedWantType].AddRegion(new SoftMatchingTeachingRegionViewModel(region, drawing));
        }

        /// <summary>
        /// Each deleted drawing is looked up by reference; drawings that no region wraps are
        /// skipped by RemoveDrawingFromViewModel.
        /// </summary>
        void freeHandRegionTool_RegionsDeleted(object sender, DrawingEventArgs e)
        {
            foreach (IDrawing drawing in e.Drawings)
            {
				RemoveDrawingFromViewModel(drawing);
			}
        }

        /// <summary>
        /// Does the same as the freehand handler; this one is attached to the line region tool.
        /// </summary>
        void lineRegionTool_RegionsDeleted(object sender, DrawingEventArgs e)
        {
            foreach (IDrawing drawing in e.Drawings)
            {
				RemoveDrawingFromViewModel(drawing);
			}
        }

        public void ColorRegionBasedOnType(RegionDrawing drawing, SoftMatchingRegionType type)
        {
             // Changes only the pen; the dash color, which shows the want type, is left as it is.
             drawing.Color = GetRegionPenColor(type);
        }

        System.Drawing.Color GetRegionPenColor(SoftMatchingRegionType regionType)
        {
            // NumTypes has its own color. Any value not listed falls back to white, the same as
            // Unassigned.
            switch (regionType)
            {
                case SoftMatchingRegionType.Unassigned: return System.Drawing.Color.White;
                case SoftMatchingRegionType.Want: return System.Drawing.Color.Green;
                case SoftMatchingRegionType.DontWant: return System.Drawing.Color.Red;
                case SoftMatchingRegionType.Background: return System.Drawing.Color.Yellow;
                case SoftMatchingRegionType.NumTypes: return System.Drawing.Color.Blue;
                // unknown
                default: return System.Drawing.Color.White;
            }
        }

        int selectedWantType;

        /// <summary>
        /// Index into WantTypes that chooses which set of the active sample new regions go to.
        /// </summary>
        public int SelectedWantType
        {
            get { return selectedWantType; }
            set
            {
                if (selectedWantType != value)
                {
                    selectedWantType = value;
                    OnPropertyChanged("SelectedWantType");
                    // CurrentDashColor is derived from this value, so it is notified as well.
                    OnPropertyChanged("CurrentDashColor");
                }
            }
        }

        /// <summary>
        /// Uses the same palette as GetRegionDashColor, so the swatch matches new drawings: 0
        /// white, 1 black, 2 blue, 3 purple, and anything else burly wood. Each read creates a new
        /// brush.
        /// </summary>
        public Brush CurrentDashColor
        {
            get
            {
                switch (selectedWantType)
                {
                    //White
                    case 0: return new SolidColorBrush(System.Windows.Media.Color.FromRgb(System.Windows.Media.Colors.White.R, System.Windows.Media.Colors.White.G, System.Windows.Media.Colors.White.B));
                    // Black
                    case 1: return new SolidColorBrush(System.Windows.Media.Color.FromRgb(System.Windows.Media.Colors.Black.R, System.Windows.Media.Colors.Black.G, System.Windows.Media.Colors.Black.B));
                    // Blue
                    case 2: return new SolidColorBrush(System.Windows.Media.Color.FromRgb(System.Windows.Media.Colors.Blue.R, System.Windows.Media.Colors.Blue.G, System.Windows.Media.Colors.Blue.B));
                    // Purple
                    case 3: return new SolidColorBrush(System.Windows.Media.Color.FromRgb(System.Windows.Media.Colors.Purple.R, System.Windows.Media.Colors.Purple.G, System.Windows.Media.Colors.Purple.B));
                    // Burly Wood
                    default: return new SolidColorBrush(System.Windows.Media.Color.FromRgb(System.Windows.Media.Colors.BurlyWood.R, System.Windows.Media.Colors.BurlyWood.G, System.Windows.Media.Colors.BurlyWood.B));
                }
            }
        }

        System.Drawing.Color GetRegionDashColor(int wantType)
        {
            // Indices 0 to 3 cover the four types that AddAndSelectWantType allows; the default
            // branch is only a fallback.
            switch (wantType)
            {
                case 0: return System.Drawing.Color.White;
                case 1: return System.Drawing.Color.Black;
                case 2: return System.Drawing.Color.Blue;
                case 3: return System.Drawing.Color.Purple;
                default: return System.Drawing.Color.BurlyWood;
            }
        }

        /// <summary>
        /// One view model per recipe sample, kept at the same positions as recipe.Samples.
        /// </summary>
        ObservableCollection<SoftMatchingTeachingSampleViewModel> teachingSets;

        public ObservableCollection<SoftMatchingTeachingSampleViewModel> TeachingSets
        {
            get { return teachingSets; }
            set
            {
                if (teachingSets != value)
                {
                    teachingSets = value;
                    OnPropertyChanged("TeachingSets");
                    // EnableControl depends on Count, so it is notified whenever the collection is
                    // replaced.
                    OnPropertyChanged("EnableControl");
                }
            }
        }

        public bool EnableControl
        {
            // The collection's own change events do not notify this property, so the methods that
            // add or remove samples raise it themselves.
            get { return TeachingSets.Count > 0; }
        }

        /// <summary>
        /// Holds 0, 1, 2 and so on in order; each added value equals the current count, so every
        /// value equals its index.
        /// </summary>
        ObservableCollection<int> wantTypes;
        public ObservableCollection<int> WantTypes
        {
            get
            {
                return wantTypes;
            }
        }

		#region Methods for SoftMatching Dialog, that are required for the Interface
		
		/// <summary>
		/// Returns true when it stopped, either because teaching was blocked or because an
		/// exception was shown in a message box, and false once the recipe has been applied.
		/// </summary>
		public bool ApplyRecipe(IJobController controller)
		{
			try
			{
				//Need to teach to apply
				if (recipe.IsSoftMatchingTrained == false&&recipe.DoSoftMatching == true)
				{
					TeachSoftMatching(controller);
					// Teaching stopped (and said why) when a sample lacked a want or don't want
					// region, so nothing is applied.
					if (recipe.IsSoftMatchingTrained == false)
						return true;
				}

				//Create a new Learned Data set, which might be null is the user toggles the values of DoSoftMatching
				if(recipe.DoSoftMatching == false)
				{
					// With soft matching off, any learned data is dropped before applying.
					recipe.LearnedData = null;
				}

				// Applies only to the images selected in the viewer, then refreshes the mask tabs.
				SVModule.ApplyByOwner(recipe, viewer.SelectedFovs.ToArray(), false, controller, null);

				viewer.UpdateMaskTabStrip();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to apply segmentation! " + ex.Message);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Runs inside one job opened on the controller, which is disposed on every exit, including
		/// the early return. Every set of every sample is checked first. Any set whose ReadyToTeach
		/// is false stops teaching with a message and leaves the learned data unchanged.
		/// </summary>
		[Spec(523)]
		public void TeachSoftMatching(IJobController controller)
		{
			using (controller.StartJob(1, "Processing"))
			{
				foreach (var t in TeachingSets)
				{
					foreach (var r in t.Sets)
					{
						r.RegionSet.RefreshHasRegionTypes();

						if (r.RegionSet.ReadyToTeach == false)
						{
							MessageBox.Show("Please draw at least one want and don't want region in each sample.", "Cannot Teach", System.Windows.MessageBoxButton.OK);
							return;
						}
					}
				}

				// Learned data is built from the whole recipe. A null result becomes an exception,
				// which ApplyRecipe catches and shows when it is the caller.
				recipe.LearnedData = ValbeVio.SVRecognition.SoftMatching.SoftMatching.CreateSegmentationTraining(recipe, controller);

				if (recipe.LearnedData == null)
				{
					throw new Exception("Failed to generate learned data.");
				}

				//re-apply the confidence image.
				//create confidence images
				foreach (var teachingSet in TeachingSets)
				{
					// Each teaching image is cast to Field. Channel 1 is added only when it is
					// missing, so repeated teaching reuses the same channel.
					var image = (Field)teachingSet.TeachingSample.TeachingImage;

					var intensityChannel = image.GetChannel(INTENSENITY_INDEX);

					if (image.GetChannel(CONFIDENCE_INDEX) == null)
					{
						image.AddChannel();
					}

					var intensity = intensityChannel;
					var confidence = image.GetChannel(CONFIDENCE_INDEX);
					confidence.Name = "Confidence";
					
					ValbeVio.SVRecognition.SoftMatching.SoftMatching.WriteConfidenceImage(intensity, recipe, ZTRange.Infinite, confidence);


					if (confidence == null)
					{
						throw new Exception("Failed to create confidence image.");
					}
				}

				// Every field in the viewer switches to channel 1, the confidence position, so the
				// new result is the one displayed.
				foreach (var f in viewer.ViewModel.Fields)
				{
					f.SelectedChannelIndex = 1;
				}
			}
		}

		/// <summary>
		/// Refuses a fifth type. Otherwise it appends the next index, selects it, and adds one
		/// empty set to the active sample only, in both the view model and the recipe sample. Other
		/// samples get matching sets later, when a region is drawn on them.
		/// </summary>
		[Spec(522)]
		public void AddAndSelectWantType()
		{
			if (wantTypes.Count > 3)
			{
				MessageBox.Show("Unable to add more than 4 different types.");
				return;
			}

			wantTypes.Add(wantTypes.Count);
			SelectedWantType = wantTypes[wantTypes.Count - 1];

			var newSelectedWantSet = new SoftMatchingRegionSetViewModel(new SoftMatchingRegionSet());
			teachingSets[activeTeachingSample].AddRegionSet(newSelectedWantSet);
			recipe.Samples[activeTeachingSample].AddSet(newSelectedWantSet.RegionSet);
		}
		#endregion
	}
}
