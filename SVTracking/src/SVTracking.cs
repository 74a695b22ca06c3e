/*
 * Makes tracking available as a module. It registers tracking recipes, their channel and
 * sub-recipe parts, contact features and state label templates with the object manager, and
 * supplies their views, toolbars, applicators and file loading. A tracking run goes Apply, then
 * ApplyRecipe, then each channel sub-recipe, which is handed to soft, motility or 3D motility
 * tracking by type; PostApply then sets up the frames' overlays on the UI thread. The constructor
 * must run first: it sets the static instance, keeps the last selected recipe in step with tree
 * selection and object removal, and creates the toggle state that shows or hides the floating
 * display options window. Static helpers build manual features and contact features and walk a
 * trajectory's descendants, and a test routine compares hand-computed neighbor distances with a
 * native routine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Xml.Linq;

using Syncfusion.Windows.Forms.Grid;

using DevComponents.DotNetBar;
using Zone = DevComponents.DotNetBar.Zone;

using DravoNia;
using DravoNia.Recipe;
using DravoNia.Recipe.Interface;
using SVCell;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.Controls.GridData;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.Views;
using ValbeVio.Presentation.ViewModels;
using SVCell.CyriRex;
using ValbeVio.SVMeasurement;
using ValbeVio.SVMeasurement.Recipes;
using ValbeVio.SVTracking.Controls;
using ValbeVio.SVTracking.MotilityTracking;
using ValbeVio.SVTracking.MotilityTracking_Cell3D;
using ValbeVio.SVTracking.Recipes;
using ValbeVio.SVTracking.SoftTracking;
using ValbeVio.SVTracking.TrackEditing;
using ValbeVio.SVTracking.ViewModels;
using ValbeVio.SVTracking.Views;
using ValbeVio.SVTracking.ViewModels.TrackChart;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using Label = System.Windows.Forms.Label;
using TextBox = System.Windows.Forms.TextBox;
using RadioButton = System.Windows.Forms.RadioButton;
using Point = System.Drawing.Point;
using TrackDisplayOptions = ValbeVio.SVAnalysis.Controls.TrackDisplayOptions;

namespace ValbeVio.SVTracking
{
    /// <summary>
    /// Instance returns whatever object the constructor stored last, so the module behaves as a
    /// single shared object.
    /// </summary>
    [Module("Tracking")]
    public class SVTracking : SVModule
    {
        /// <summary>
        /// Shared logger for this class; for example, SelectTrackingChannelSubRecipe reports a
        /// failed sub-recipe creation through it.
        /// </summary>
        internal static LogMessenger Msg = new LogMessenger("SVTracking");

        #region data members
        /// <summary>
        /// Set by the constructor and exposed by Instance; it stays null until a module has been
        /// built.
        /// </summary>
        protected static SVTracking instance = null;
        /// <summary>
        /// Created once in the constructor, one per module object.
        /// </summary>
        protected SoftTracking.SoftTracking stModule;

        /// <summary>
        /// Specifies the minimum number of frames required for the operator to see track data.
        /// </summary>
        public static int MIN_NUM_TRACK_FRAMES = 1;

        /// <summary>
        /// Message to display to the operator when a single frame is tracked.
        /// </summary>
        public static string ONE_FRAME_WARNING = "Tracking has only been applied to one frame.";

        #endregion // data members

        /// <summary>
        /// Key used to pick the folder, recipe and template icons out of the MainForm image lists
        /// in RegisterTypes.
        /// </summary>
        protected string treeViewIconsName = "Red";
        public override string TreeViewIconsName
        {
            get { return treeViewIconsName; }
        }

        /// <summary>
        /// Backing field for LastSelectedRecipe. HandleSelectionChanged, HandleObjectsRemoved and
        /// SelectTrackingRecipe all write it through the property, so subscribers get the change
        /// event.
        /// </summary>
        protected TrackingRecipe lastSelectedRecipe = null;
        public TrackingRecipe LastSelectedRecipe
        {
            get { return lastSelectedRecipe; }
            // The setter raises RecipeSelectionChanged on every assignment, even when the value is
            // unchanged or null. The new recipe is passed as the sender and the event args are
            // null.
            set
            {
                lastSelectedRecipe = value;
                if (RecipeSelectionChanged != null)
                    RecipeSelectionChanged(lastSelectedRecipe, null);
            }
        }

        /// <summary>
        /// Subscribers read the selected recipe from the sender argument; it is null when the
        /// selected recipe was removed.
        /// </summary>
        public event EventHandler RecipeSelectionChanged;

        public static SVTracking Instance
        {
            get
            {
                return instance;
            }
        }

        #region construction
        /// <summary>
        /// Sets the static instance before any subscription, so handlers fired later can reach it
        /// through Instance. Then it hooks recipe tree selection, object removal, regulation tree
        /// application and the pre-apply hook. Last it creates the display toggle state, which
        /// RegisterToolBars needs when it binds the toolbar button.
        /// </summary>
        public SVTracking() : base()
        {
            instance = this;
            stModule = new SoftTracking.SoftTracking();
            MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.SelectionChanged += new SelectionChangedHandler(HandleSelectionChanged);
            ObjectManager.Instance.ObjectsRemoved += new EventHandler<ObjectsEventArgs>(HandleObjectsRemoved);
            // Any exception from subscribing to the CyriRex event is swallowed, so the module
            // still constructs and simply never recomputes state summaries.
            try
            {
                SVCell.CyriRex.CyriRex.RegulationTreeApplied += new EventHandler(CyriRex_RegulationTreeApplied);
            }
            catch
            {
                // No CyriRex?
            }
            // Lets SVModule_BeforeApplyProcedureToField record the recipe on the active frame
            // before any procedure runs on fields.
            BeforeApplyProcedureToField += new BeforeProcedureApplyHandler(SVModule_BeforeApplyProcedureToField);

            // Toggling this state on or off drives trackDisplay_IsCheckedChanged, which shows,
            // hides or creates the floating display options window.
            trackSettingsState = new GlobalToggleState();
            trackSettingsState.Toggled += new EventHandler<GlobalToggleStateChangedEventArgs>(trackDisplay_IsCheckedChanged);
        }

        /// <summary>
        /// Before a procedure is applied, stores it on the active recognition frame as the last
        /// procedure ran. It also stores the IDs of the measurement wizard and tracking sub-recipes
        /// found inside it; when one of them is absent, the frame keeps its earlier GUID for that
        /// slot.
        /// </summary>
        void SVModule_BeforeApplyProcedureToField(IRecipe recipe, Field[] fields)
        {
            var rf = MainForm.Instance.ActiveRecognitionFrame;
            // With no active frame nothing is recorded, and the apply continues unaffected.
            if (rf == null)
                return;
            rf.LastProcedureRan = recipe;
            var mask = FieldManagement.GetSubRecipe<SVMeasurement.WizardRecipes.WizardMeasurementRecipe>(rf.LastProcedureRan);
            if (mask != null)
                rf.MaskProcedureGuid = mask.ID;
            var tracking = FieldManagement.GetSubRecipe<TrackingRecipe>(rf.LastProcedureRan);
            if (tracking != null)
                rf.TrackingProcedureGuid = tracking.ID;
        }

        #endregion // construction

        /// <summary>
        /// The tracking recipe gets icons and a place in the recipes tree. Channel recipes and
        /// sub-recipes are registered without icons or a tree, and contact features go to the
        /// Others tree.
        /// </summary>
        protected override void RegisterTypes()
        {
            ObjectManager.Instance.Register(
                typeof(TrackingRecipe), this, MainForm.Instance.FolderIconsList.Images[treeViewIconsName],
                MainForm.Instance.RecipeIconsList.Images[treeViewIconsName], MainForm.Instance.SVCellObjectExplorer.RecipesTreeView);
            ObjectManager.Instance.Register(typeof(TrackingChannelRecipe), this);
            ObjectManager.Instance.Register(typeof(TrackingChannelSubRecipe), this);
            ObjectManager.Instance.Register(typeof(ContactFeature), this, null, null, MainForm.Instance.SVCellObjectExplorer.OthersTreeView);
            
            // State label templates are registered, with icons in the templates tree, only when
            // support is licensed.
            if (Settings.IsSupportLicensed)
                ObjectManager.Instance.Register(
                    typeof(TrackingStateLabelTemplate), this, MainForm.Instance.FolderIconsList.Images[treeViewIconsName],
                    MainForm.Instance.TemplateIconsList.Images[treeViewIconsName], MainForm.Instance.SVCellObjectExplorer.TemplatesTreeView);
        }

        [Spec(1576)]
        public override void RegisterRecipeViewModels(IRecipeViewModelFactory viewModelFactory)
        {
            // The factory lambda casts without checking, which relies on the factory calling it
            // only for TrackingRecipe objects.
            viewModelFactory.RegisterType<TrackingRecipe>(
                (toWrap, factory) => new TrackingRecipeViewModel((TrackingRecipe)toWrap));
        }

        [Spec(1576)]
        public override void RegisterRecipeViews(RecipeViewFactory viewFactory)
        {
            // Builds a WPF DataTemplate whose visual tree is a TrackingRecipeView, so any wrapped
            // TrackingRecipeViewModel is displayed with that view.
            DataTemplate template = new DataTemplate { VisualTree = new FrameworkElementFactory(typeof(TrackingRecipeView)) };
            viewFactory.RegisterTemplate<TrackingRecipeViewModel>(template);
        }

        [Spec(1588)]
        [Spec(1590)]
        public override void RegisterToolBars(ToolBarSetViewModel viewer)
        {
            // Base toolbars are registered first; the tracking toolbar is then added after them.
            base.RegisterToolBars(viewer);

            // One toolbar holds both the display settings toggle and the track edit tool, and is
            // shown in all view modes.
            ToolBarViewModel tool = new ToolBarViewModel(UIItemID.TrackingToolBar, UIItemEnabledState.AllViewModes, false);

            // display settings
            var ts = new GlobalToggleState.GlobalToggleButtonViewModel(
                UIItemID.TrackSettings, Properties.Resources.TrackEditSettings, trackSettingsState, UIItemEnabledState.AllViewModes, false)
            {
                Name = "Track Display Options", ToolTip = "Modify how the tracks are displayed",
            };
            // The toggle button shares trackSettingsState, so clicking it raises that state's
            // Toggled event and ends up in trackDisplay_IsCheckedChanged.
            tool.Add(ts);

            // Track edit tool
            ToolViewModel tet = new ToolViewModel(new TrackComposeTool(), UIItemID.TrackEditTool, Properties.Resources.TrackEditTool,
                UIItemEnabledState.NonVolume, false)
            {
                Name= "Track Edit Tool", ToolTip = "Edit and create tracks",
                PopUp = trackEditToolPopup,
            };
            // The edit tool is enabled only for non-volume views, and its popup comes from
            // trackEditToolPopup.
            tool.Add(tet);

            viewer.AddBar(tool);
        }

        public override void RegisterApplicators(IRecipeApplicator applicator)
        {
            base.RegisterApplicators(applicator);
            // Each applicator call handles one field. Because of the as cast, a recipe of another
            // type arrives as null and ApplyRecipe throws ArgumentNullException for it.
            applicator.RegisterApplicator<TrackingRecipe>((recipe, args) => 
                ApplyRecipe(recipe as TrackingRecipe, new Field[] { args.Field }, args.ApplyRange, args.JobController));
        }

        /// <summary>
        /// Builds the edit tool popup as a measurement update panel for the viewer's recognition
        /// frame. It returns null, meaning no popup, when the viewer is not in a recognition frame
        /// or the frame has no gallery.
        /// </summary>
        private UIElement trackEditToolPopup(UIItemViewModel element)
        {
            RecognitionFrame frame = element.Viewer.ParentForm as RecognitionFrame;
            if ((frame == null) || (frame.Gallery == null)) { return null; }

            UpdateMeasurementsPanelWPF upWpf = new UpdateMeasurementsPanelWPF(new TrackMeasurementUpdateViewModel(frame));
            return upWpf;
        }

        [Spec(69)]
        void trackDisplay_IsCheckedChanged(object sender, GlobalToggleStateChangedEventArgs e)
        {
            IFloatingWindow fw = null;
            Form window = null;

            if (e.Source != null)
            {
                Form frame = ((UIItemViewModel)e.Source).Viewer.ParentForm;
                fw = MainForm.getFloatingWindow(typeof(TrackDisplayOptions));
                window = fw as Form;
            }

            // An existing, undisposed window is reused, so the toggle only changes its visibility.
            if ((fw != null) && (window != null) && (!window.IsDisposed))
            {
                if (e.ToggledState.IsToggled)
                    fw.Show();
                else
                    fw.Hide();

                return;
            }


            // The floating window doesn't exist, so create it:
            if (e.ToggledState.IsToggled)
            {
                ElementHost host = null;
                TrackDisplayOptions editor = null;
                UserControl main = null;
                // The WPF editor sits in an ElementHost that fills a WinForms UserControl, and
                // that control becomes the content of the floating window.
                host = new ElementHost();
                editor = new TrackDisplayOptions();
                host.Child = editor;
                main = (main != null) ? main : new UserControl();

                main.Name = "Track Display Options";
                main.BringToFront();
                main.AutoSize = true;
                main.Dock = DockStyle.Fill;
                main.Controls.Add(host);
                host.Location = main.Location;
                host.Dock = DockStyle.Fill;

                // Registered under the TrackDisplayOptions type, so later toggles find this same
                // window through getFloatingWindow.
                FloatingWindowWinForm window1 = MainForm.addFloatingWindowWinForm(editor, main, typeof(TrackDisplayOptions)) as FloatingWindowWinForm;
                // Fixed size and a fixed tool window border; a manual start position is needed for
                // the computed Location to take effect.
                window1.Size = new System.Drawing.Size(236, 358);
                window1.FormBorderStyle = FormBorderStyle.FixedToolWindow;
                window1.StartPosition = FormStartPosition.Manual;

                // Put the floating window in the lower right corner of the main form, just a little offset from the
                //  edges.
                Point location = Point.Empty;
                // Example: a main form at (100, 50), sized 1200 by 800, with this 236 by 358
                // window gives X = 100 + 1200 - 45 - 236 = 1019 and Y = 50 + 800 - 45 - 358 = 447.
                int borderDist = 45;
                Point mainLoc = MainForm.Instance.AppForm.Location;
                location.X = mainLoc.X + MainForm.Instance.AppForm.Width - borderDist - window1.Width;
                location.Y = MainForm.Instance.AppForm.Location.Y + MainForm.Instance.AppForm.Height - borderDist - window1.Height;
                window1.Location = location;
                                
                window1.Show();
                // The window turns opaque while the mouse is over the editor grid and transparent
                // again when it leaves.
                editor.BaseGrid.MouseEnter += (o, eve) =>
                {
                    window1.SetTransparent(false);
                    window1.MouseIsOverChildControl = true;
                };
                editor.BaseGrid.MouseLeave += (o, eve) =>
                {
                    window1.SetTransparent(true);
                    window1.MouseIsOverChildControl = false;
                };

                // Closing hides the window and forces the toggle off, so the toolbar button shows
                // unchecked. If the window ends up disposed, the IsDisposed check above makes the
                // next toggle build a new one.
                window1.FormClosing += (o, eve) =>
                {
                    window1.Hide();
                    e.ToggledState.ForceOff();
                };
            }
        }

        /// <summary>
        /// A TrackingRecipe gets a new TrackingRecipeFrame on every call. A state label template
        /// reuses its top existing StateLabelMgrForm, or creates one as an MDI child and shows it.
        /// Other models, or views of other types, go to the base class.
        /// </summary>
        public override IView GetObjectView(IModel m, Type viewType)
        {
            if (m is TrackingRecipe)
            {
                // View types are matched by type name, not by type identity.
                if (viewType == null || viewType.Name == typeof(TrackingRecipeFrame).Name)
                {
                    TrackingRecipeFrame frame = new TrackingRecipeFrame(m as TrackingRecipe);
                    return frame;
                }
            }
            else if (m is TrackingStateLabelTemplate)
            {
                if (viewType == null || viewType.Name == typeof(StateLabelMgrForm).Name)
                {
                    StateLabelMgrForm frame = ViewManager.Instance.GetTopView(m) as StateLabelMgrForm;
                    if (frame == null)
                    {
                        frame = new StateLabelMgrForm();
                        frame.Model = m;
                        if (frame != null)
                        {
                            frame.MdiParent = MainForm.Instance;
                            frame.Show();
                        }
                    }
                    return frame;
                }
            }
            return base.GetObjectView(m, viewType);
        }

        /// <summary>
        /// Must accept exactly the cases GetObjectView handles itself, using the same name-based
        /// view type check.
        /// </summary>
        public override bool CanGetObjectView(IModel m, Type viewType)
        {
            return m is TrackingRecipe && (viewType == null || viewType.Name == typeof(TrackingRecipeFrame).Name) ||
                m is TrackingStateLabelTemplate && (viewType == null || viewType.Name == typeof(StateLabelMgrForm).Name);
        }

        public override bool IsBuildable(Type type)
        {
            // Only these two types are buildable here; the base class decides for any other type.
            if (type == typeof(TrackingRecipe) || type == typeof(TrackingStateLabelTemplate))
                return true;
            return base.IsBuildable(type);
        }

        /// <summary>
        /// Default names count the objects already registered. For example, with 2 tracking recipes
        /// present the new one is named "Tracking Procedure 3". Types this module does not build
        /// return null.
        /// </summary>
        public override IModel BuildDefault(Type type)
        {
            if (type == typeof(TrackingRecipe))
            {
                TrackingRecipe recipe = new TrackingRecipe();
                int count = ObjectManager.Instance.GetObjectCount(typeof(TrackingRecipe));
                recipe.Name = "Tracking Procedure " + (count + 1);

                // Initialize with a default channel recipe (for now nothing is associated with the channel -
                //  they will be automatically added if you try to track something on a given channel).
                TrackingChannelSubRecipe dummyChannelRecipe = new TrackingChannelSubRecipe();
                // Adds one channel recipe at index 0 holding a single placeholder sub-recipe. That
                // way a default recipe passes ApplyRecipe's check for at least one channel recipe.
                TrackingChannelRecipe firstChannelRecipe = new TrackingChannelRecipe();
                firstChannelRecipe.AddSubRecipe(dummyChannelRecipe, true);
                recipe.AddChannelRecipe(firstChannelRecipe, 0);
                return recipe;
            }
            else if (type == typeof(TrackingStateLabelTemplate))
            {
                TrackingStateLabelTemplate template = new TrackingStateLabelTemplate();
                int count = ObjectManager.Instance.GetObjectCount(typeof(TrackingStateLabelTemplate));
                template.Name = "State Template " + (count + 1);
                return template;
            }
            return null;
        }

        /// <summary>
        /// Only state label templates have a save extension, xml; every other type gets null.
        /// </summary>
        public override string[] GetSaveFileExts(Type type)
        {
            if (type == typeof(TrackingStateLabelTemplate))
                return new string[] { "xml" };
            return null;
        }

        public override IList GetPlugins(Type pluginType)
        {
            // Only the IGalleryTool plugin type is answered, with a new TrackComposeTool on each
            // call; other plugin types get an empty array.
            if (pluginType == typeof(IGalleryTool))
            {
                IGalleryTool[] plugins =
                {
                    new TrackComposeTool(),
                };
                return plugins;
            }
            else return new object[] { };
        }

		/// <summary>
		/// Selects the active tracking recipe or creates one if it doesn't exist, depending on @p create.
		/// </summary>
        [Spec(1576)]
        public TrackingRecipe SelectTrackingRecipe(bool create)
        {
            // Returns the last selected recipe unchanged when there is one. When there is none and
            // create is true, it makes a recipe, imports it, makes it the last selected and
            // selects it in the recipes tree. That name is always "Tracking Procedure 1", whatever
            // count already exists.
            if (LastSelectedRecipe == null)
            {
                if (create)
                {
                    TrackingRecipe recipe = new TrackingRecipe();
                    recipe.Name = "Tracking Procedure 1";
                    ObjectManager.Instance.Import(recipe);
                    LastSelectedRecipe = recipe;
                    MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.SelectedObject = recipe;
                }
            }
            return LastSelectedRecipe;
        }

		/// <summary>
		/// Selects the tracking subrecipe for the recipe and the active mask or creates it if it doesn't exist.
		/// Note that this now assumes a 1-to-1 correspondence between ChannelRecipes (derived from TrackingRecipe) and
		/// SubRecipes (derived from TrackingChannelRecipe).
		/// </summary>
        public TrackingChannelSubRecipe SelectTrackingChannelSubRecipe(RecognitionFrame frame, bool create)
        {
            // The dummy ref values only satisfy the full overload; the index and tag flag it
            // reports are thrown away.
            int dummyIndex = 0;
            bool dummyTagged = false;
            return SelectTrackingChannelSubRecipe(frame, ref dummyIndex, create, ref dummyTagged);
        }

        /// <summary>
        /// The active channel picks the channel recipe, and the viewer's active mask index becomes
        /// the sub-recipe index. The same mask index is what ApplyRecipe later passes to the
        /// trackers as i. taggedRecipe is always reset to false here.
        /// </summary>
        public TrackingChannelSubRecipe SelectTrackingChannelSubRecipe(RecognitionFrame frame, ref int activeSubRecipeIndex, bool create, ref bool taggedRecipe)
        {
            taggedRecipe = false;
            TrackingRecipe process = SelectTrackingRecipe(create);
            if (process == null)
                return null;
            // frame must be non-null. The recipe is configured for the frame's active field before
            // the channel index is set.
            process.ConfigureBasedOn(frame.ActiveFov);
            process.ActiveChannelRecipeIndex = frame.Viewer.ActiveChannelIndex;
            TrackingChannelRecipe channelRecipe = process.ActiveChannelRecipe;
            if (channelRecipe == null)
                return null;

            activeSubRecipeIndex = frame.Viewer.ActiveMaskIndex;
            // With no mask, and create set, a mask is added to the active field on the active
            // channel. The tabs are refreshed so that ActiveMaskIndex reports the new mask.
            if (activeSubRecipeIndex < 0)
            {
                if (create)
                {
                    ImagingUtility.AddMask(frame.ActiveFov, frame.Viewer.ActiveChannelIndex);
                    frame.Viewer.UpdateTabs();
                    activeSubRecipeIndex = frame.Viewer.ActiveMaskIndex;
                }
            }
            // With no mask and create false, or when adding a mask still left no active mask,
            // nothing is returned.
            if (activeSubRecipeIndex < 0)
                return null;

            TrackingChannelSubRecipe subrecipe = channelRecipe.GetSubRecipe(activeSubRecipeIndex, create);
            if (subrecipe == null)
            {
                if (create)
                {
                    // A missing sub-recipe is logged as an error only when creation was requested;
                    // without create, null is returned silently.
                    Msg.Error("Internal error: Failed to create subRecipe.");
                    return null;
                }
            }
            return subrecipe;
        }

		/// <summary>
		/// Selects all operator-selected fields in the active selection mode and performs object tracking based on the 
		/// settings contained in recipe.
		/// </summary>
		public override void Apply(IRecipe model, Field[] inputs, bool asyncMode, IJobController jobController, System.ComponentModel.CancelEventArgs cea)
        {
            // A null model is ignored, a non-tracking recipe throws, and an empty field list
            // throws a message meant for the operator.
            if (model == null)
                return;
            TrackingRecipe recipe = model as TrackingRecipe;
            if (recipe == null)
                throw new Exception(
                    String.Format("Recipe type {0} not supported by {1}.", model.GetType().Name, this.Name));
            if (inputs.Length == 0)
                throw new ApplicationException("Please select the field(s) to be processed.");

            // The range comes from the recipe's "Recipe Apply Range" tag. If that tag is missing
            // or is not a ZTRange, null is passed, and ApplyRecipe then skips its one-frame
            // warning.
            ZTRange zt = recipe.Tags["Recipe Apply Range"] as ZTRange;

            ApplyRecipe(recipe, inputs, zt, jobController);

            // Repaint the fields.
            // First, create a list of the views associated with these fields.
            ArrayList views = new ArrayList();
            foreach (Field field in inputs)
            {
                RecognitionFrame frame = ViewManager.Instance.GetTopView(field) as RecognitionFrame;
                if (frame != null) views.Add(frame);
            }
            // Then, update these fields.
            foreach (IView view in views)
                if (view != null)
                    view.UpdateView();
        }

		///-------------------------------------------------------------------------------------------------
		///
		/// <summary>
		/// Computes the minimum and maximum distance to all points
		/// </summary>
		///
		/// <param name="xPoints">x coordinates of the points</param>
		/// <param name="yPoints">y coordinates of the points</param>
		/// <param name="minDistances">The x out float[] to process.</param>
		/// <param name="maxDistances">The x out float[] to process.</param>
		///-------------------------------------------------------------------------------------------------

		private void ComputeNeighborDistances(float[] xPoints, float[] yPoints, out float[] minDistances, out float[] maxDistances)
		{
			// Only the first pointCount points get results, where pointCount is the shorter of the
			// two coordinate arrays.
			int pointCount = Math.Min(xPoints.Length, yPoints.Length);
			float[] minimumDistances = new float[pointCount];
			float[] maximumDistances = new float[pointCount];
			// Each iteration writes only its own slot i, so the parallel iterations never write
			// the same element. Each call scans every other point, so the total work grows with
			// the square of the point count.
			Parallel.For(0, pointCount, i =>
			{
				float minimum, maximum;
				ComputeNeighborDistance(i, xPoints, yPoints, out minimum, out maximum);
				minimumDistances[i] = minimum;
				maximumDistances[i] = maximum;
			});

			minDistances = minimumDistances;
			maxDistances = maximumDistances;
		}

		///-------------------------------------------------------------------------------------------------
		///
		/// <summary>
		/// Computes the minimum and maximum distance to all points besides the given point.  
		/// Use Parallel.For() to iterate through each pointIndex calling this method.
		/// </summary>
		///
		/// <param name="pointIndex">  Zero-based index of the point to find the distance to</param>
		/// <param name="xPoints">    x coordinates of the points</param>
		/// <param name="yPoints">    y coordinates of the points</param>
		/// <param name="minDistance">Distance to the  closest point</param>
		/// <param name="maxDistance">Distance to the furthest point</param>
		///-------------------------------------------------------------------------------------------------

		private void ComputeNeighborDistance(int pointIndex, float[] xPoints, float[] yPoints, out float minDistance, out float maxDistance)
		{
			// Squared lengths are compared, and the square root is taken only once at the end.
			// With a single point both loops are empty, so the minimum becomes the square root of
			// float.MaxValue and the maximum becomes NaN, the root of a negative number.
			float minLengthFound = float.MaxValue;
			float maxLengthFound = float.MinValue;
			float pointX = xPoints[pointIndex];
			float pointY = yPoints[pointIndex];
			// For each point with index less than this point
			for (int i = 0; i < pointIndex; i++)
			{
				float deltaX = xPoints[i] - pointX;
				float deltaY = yPoints[i] - pointY;
				float lengthSquared = deltaX * deltaX + deltaY * deltaY;
				if (lengthSquared < minLengthFound) minLengthFound = lengthSquared;
				if (lengthSquared > maxLengthFound) maxLengthFound = lengthSquared;
			}
			// For each point with index greater than this point
			for (int i = pointIndex + 1; i < xPoints.Length; i++)
			{
				float deltaX = xPoints[i] - pointX;
				float deltaY = yPoints[i] - pointY;
				float lengthSquared = deltaX * deltaX + deltaY * deltaY;
				if (lengthSquared < minLengthFound) minLengthFound = lengthSquared;
				if (lengthSquared > maxLengthFound) maxLengthFound = lengthSquared;
			}
			minDistance = (float)Math.Sqrt(minLengthFound);
			maxDistance = (float)Math.Sqrt(maxLengthFound);
		}

		/// <summary>
		/// Uses each trajectory tail's X and Y as the point set and times the hand-computed min/max
		/// distances against the native closest neighbor routine. It records both sets of results
		/// and both timings as statistics for each trajectory.
		/// </summary>
		private void TestClosestDistance(Field testField)
		{
			Feature[] trajectories = testField.GetTrajectoriesArray();
			float[] xPositions = new float[trajectories.Length];
			float[] yPositions = new float[trajectories.Length];
			int[] minClosestNeighborIndices = new int[trajectories.Length];
			int[] maxClosestNeighborIndices = new int[trajectories.Length];
			float[] minimumDistanceRatios = new float[trajectories.Length];

			for (int i = 0; i < trajectories.Length; i++)
			{
				xPositions[i] = trajectories[i].TrajectoryTail.X;
				yPositions[i] = trajectories[i].TrajectoryTail.Y;
			}

			DateTime startHand = DateTime.Now;
			float[] minDistances, maxDistances;
			ComputeNeighborDistances(xPositions, yPositions, out minDistances, out maxDistances);
			TimeSpan handTime = DateTime.Now - startHand;
			startHand = DateTime.Now;

			// The three result arrays are allocated above with one slot per trajectory and passed
			// in with the point count, and they are read back by index in the loop below.
			AlgInterface_m.SVCellAlgInterfaceWrapper.ComputeClosestNeighbor(xPositions, yPositions, xPositions.Length,
				minClosestNeighborIndices, maxClosestNeighborIndices, minimumDistanceRatios);
			TimeSpan algorithmTime = DateTime.Now - startHand;

			for (int i = 0; i < trajectories.Length; i++)
			{
				// Do one simple check - "perform" the tracking just based on shortest distance:
				int iD = DataManager.Instance.GetSampleID(trajectories[i].TrajectoryHead);  // so we can plot vs frame number
				DataManager.Instance.AddStat("Test: Closest Neighbor Image", iD, minClosestNeighborIndices[i]);
				DataManager.Instance.AddStat("Test: Closest Neighbor Point", iD, minDistances[i]);
				DataManager.Instance.AddStat("Test: Furthest Neighbor Image", iD, maxClosestNeighborIndices[i]);
				DataManager.Instance.AddStat("Test: Ratio Image", iD, minimumDistanceRatios[i]);
				DataManager.Instance.AddStat("Test: Furthest Neighbor Point", iD, maxDistances[i]);
				DataManager.Instance.AddStat("Test: Closest Neighbor Error", iD, Math.Abs(minClosestNeighborIndices[i] - minDistances[i]));
				DataManager.Instance.AddStat("Test: Closest Neighbor Time", iD, algorithmTime.Milliseconds);
				DataManager.Instance.AddStat("Test: MinMax Time", iD, handTime.Milliseconds);
			}
		}

		/// <summary>
		/// Applies tracking recipe to the fields, in the order in which they appear in the array.
		/// </summary>
        protected void ApplyRecipe(TrackingRecipe recipe, Field[] fields, ZTRange applyRange, IJobController controller)
        {
            // Only fields still known to the object manager are processed. If none remain, the
            // method returns before any warning, job or view update.
            if (recipe == null || fields == null)
                throw new ArgumentNullException(recipe == null ? "recipe" : "fields");

            fields = fields.Where(importedField => ObjectManager.Instance.Contains(importedField)).ToArray();
            if (fields.Length == 0)
                return;

            if (recipe.ChannelRecipes.Length == 0)
                throw new ApplicationException(String.Format("There're no channel recipes defined for {0}.", recipe.Name));

            try
            {
                // The warning is queued when a range with a T part is given and either the first
                // field spans at most one time point, or a finite range covers at most
                // MIN_NUM_TRACK_FRAMES time points. Example: a finite range with T.Count of 1
                // warns, while one of 2 on a multi-frame field does not. BioCT incremental mode
                // suppresses the warning, and tracking proceeds either way.
                if ((applyRange != null) && (applyRange.T != null) &&
                    ((fields[0].BaseSpan <= 1) || (!applyRange.IsInfinite && applyRange.T.Count <= MIN_NUM_TRACK_FRAMES)) && (!ApplicationStateModel.IsBioCTIncrementalMode))
                {
                    MainForm.QueueDialogMessage(ONE_FRAME_WARNING, "Tracking", Level.Warning, true, null);
                }

                // The nested job is sized to the number of channel recipes, and the trackers
                // receive the outer controller.
                using (var ji = controller.StartNestedJob(recipe.ChannelRecipes.Length, String.Format("Processing {0} ...", recipe.Name)))
                {
                    int index = 0;
                    foreach (TrackingChannelRecipe channelRecipe in recipe.ChannelRecipes)
                    {
                        if (channelRecipe == null)
                            continue;
                        ++index;
                        if (channelRecipe.SubRecipes.Length == 0)
                            continue;

                        // The sub-recipe position i is passed to the tracker as the mask index,
                        // matching how SelectTrackingChannelSubRecipe maps masks to sub-recipes.
                        for (int i = 0; i < channelRecipe.SubRecipes.Length; ++i)
                        {
                            TrackingChannelSubRecipe subrecipe = channelRecipe.SubRecipes[i];
                            if (subrecipe == null)
                                continue;
                            ITrackingSubRecipe trackingRecipe = subrecipe.TrackingRecipe;
                            // The tracker is chosen by the sub-recipe type. One that is not ready
                            // shows an error and the loop moves on to the next sub-recipe;
                            // sub-recipes of other types are skipped.
                            if (trackingRecipe is SoftTrackingSubRecipe)
                            {
                                if (!trackingRecipe.Ready)
                                    MainForm.Error("Object tracking procedure is not ready.");
                                else
                                    SoftTracking.SoftTracking.ApplyRecipe(fields, (int)channelRecipe.ChannelID, i, trackingRecipe, applyRange, controller);
                            }
                            else if (trackingRecipe is MotilityTrackingSubRecipe)
                            {
                                if (!trackingRecipe.Ready)
                                    MainForm.Error("Motility tracking procedure is not ready.");
                                else
                                    MotilityTracking.MotilityTracking.ApplyRecipe(fields, (int)channelRecipe.ChannelID, i, trackingRecipe, applyRange, controller);
                            }
                            else if (trackingRecipe is MotilityTracking_Cell3D_SubRecipe)
                            {
                                if (!trackingRecipe.Ready)
                                    MainForm.Error("3D Fluorescent Motility Tracking is not ready.");
                                else
                                    MotilityTracking_Cell3D.MotilityTracking_Cell3D.ApplyRecipe(fields, (int)channelRecipe.ChannelID, i, trackingRecipe, applyRange, controller);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Update the views of the fields.
                foreach (Field field in fields)
                    if (field != null)
                        MainForm.Instance.UpdateModel(field);

                // Initialize objects if necessary.
                RecognitionFrame frame = MainForm.Instance.ActiveMdiChild as RecognitionFrame;
                if (frame != null && ArrayUtil.ContainsOnce(fields, frame.ActiveFov))
                    frame.InitObjects();

                MainForm.Instance.SetStatusPanelText(MainForm.Instance.LeftStatusPanel, String.Format("Tracking procedure {0} completed.", recipe.Name));
            }
        }

        private void HandleApplyRecipeStart(object sender, DoWorkEventArgs e)
        {
        }

        private void HandleApplyRecipeDone(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Writes fixed search range, size and intensity values into the learned parameters of the
        /// first sub-recipe of the active channel, when that is a soft tracking recipe. It returns
        /// false when the channel, sub-recipe or soft tracking recipe is missing.
        /// </summary>
        private bool ModifySoftTrackingRecipe(TrackingRecipe recipe)
        {
            TrackingChannelRecipe firstChannel = recipe.ActiveChannelRecipe;
            if (firstChannel == null)
                return false;
            TrackingChannelSubRecipe subRecipe = firstChannel.SubRecipes[0];
            if (subRecipe == null)
                return false;
            SoftTrackingSubRecipe learner = subRecipe.TrackingRecipe as SoftTrackingSubRecipe;
            if (learner == null)
                return false;

            learner.LearnedParams.XSearchRange = (int) 9;
            learner.LearnedParams.YSearchRange = (int) 9;
            learner.LearnedParams.MaxSize = (int) 11;
            learner.LearnedParams.MinMeanIntensity = (float) 20;
            learner.LearnedParams.setUseGlobalNewObjectsFlag(true);
            learner.MinMeanIntensity = 20;
            return true;
        }

        /// <summary>
        /// Acts only after an Ok apply of a TrackingRecipe, and returns true only in that case.
        /// </summary>
        public override bool PostApply(IRecipe recipe, Field[] inputs, RecipeApplyStatus recipeApplyStatus)
        {
            if (recipe == null || recipeApplyStatus != RecipeApplyStatus.Ok)
                return false;
            if (recipe is TrackingRecipe)
            {
                var mdiForm = MainForm.Instance;
                // Called from a worker thread, it re-runs itself on the main form's thread through
                // Invoke and returns that result.
                if (mdiForm.InvokeRequired)
                    return (bool)mdiForm.Invoke(new Func<IRecipe, Field[], RecipeApplyStatus, bool>(PostApply), recipe, inputs, recipeApplyStatus);

                // INITIALIZE ANY NEW OBJECTS:
                foreach (Field field in inputs)
                {
                    RecognitionFrame frame = ViewManager.Instance.GetTopView(field) as RecognitionFrame;
                    if (frame != null)
                    {
                        // For each field shown in a recognition frame, objects are re-initialized
                        // and the Mask tab and View corner control are made visible.
                        frame.InitObjects();

                        // These lines of code are to set the tabs as such.
                        frame.VisibleMainTab = RecognitionFrame.MainTab.Mask;
                        frame.VisibleCornerControl = RecognitionFrame.CornerControl.View;
                        
                        // Prepare the View for all the selected fields to see the tracking result, if the
                        //    user forgot in order to get the best results.
                        bool detectedObjectsExist = (field.Objects.Count > 0);
                        var overlayButton = tbamm.GetActiveContainerItem("ToggleOverlay") as ButtonItem;
                        if ((overlayButton != null) && (!overlayButton.Checked))
                            tbamm.SetItemCheckedState(overlayButton, true, false);
                        var boundarySObj = tbamm.GetActiveContainerItem("ToggleSelectedObjectBoundary") as ButtonItem;
                        if (boundarySObj != null)
                            tbamm.SetItemCheckedState(boundarySObj, detectedObjectsExist, false);
                        var boundaryAObj = tbamm.GetActiveContainerItem("ToggleAllObjectBoundary") as ButtonItem;
                        if (boundaryAObj != null)
                            tbamm.SetItemCheckedState(boundaryAObj, detectedObjectsExist, false);
                        var viewOverlay = tbamm.GetActiveContainerItem("ViewOverlay") as ButtonItem;
                        if ((viewOverlay != null) && (!viewOverlay.Checked))
                            tbamm.SetItemCheckedState(viewOverlay, true, false);
                    }
                }
                return true;
            }
            return false;
        }

        public override bool SaveByOwner(IModel m, string path)
        {
            // Only state label templates are saved by this module, written as XML to path; any
            // other model returns false so that another owner can handle it.
            if (m is TrackingStateLabelTemplate)
            {
                (m as TrackingStateLabelTemplate).SaveTemplateAsXML(path);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Load the contents at @path, try different formats until successfully, return NULL if all options exhausted.
        /// </summary>
        /// Now just support *.xml.
        public override IModel LoadByOwner(string path, IJobController controller, out bool trustMeDontBother)
        {
            // trustMeDontBother is always false. Only a lower-cased "xml" extension is tried. A
            // template that loads and is valid is named after the file, imported and returned;
            // otherwise null is returned.
            trustMeDontBother = false;
            var fileExt = FileUtil.GetLastExtensionLower(path);
            if (fileExt == "xml")
            {
                TrackingStateLabelTemplate template = new TrackingStateLabelTemplate();
                if (template.LoadTemplateFromXMLFile(path) && template.IsValidLabelTemplate)
                {
                    template.Name = System.IO.Path.GetFileNameWithoutExtension(path);
                    ObjectManager.Instance.Import(template);
                    return template;
                }
            }
            return null;
        }

        public override void OnPopupContainerLoad(BaseItem item)
        {
            // Only the TrackEditor button gets a custom popup: a tracking measurements panel for
            // the active frame, with its procedure choices filled in. Other items go to the base
            // class.
            ButtonItem child = item as ButtonItem;
            if (child == null)
                return;
            Control popupHost = null;
            string itemName = ToolBarAndMenuManager.Instance.GetItemBaseName(child.Name);
            if (itemName == "TrackEditor")
            {
                var frame = MainForm.Instance.ActiveRecognitionFrame;
                // With no active frame the popup is left empty, and the base class is not called
                // either.
                if (frame == null)
                    return;
                var upc = new UpdateTrackingMeasurementsPanel(frame);
                upc.PopulateProcedureSelections();
                popupHost = upc;
            }
            if (popupHost == null)
            {
                base.OnPopupContainerLoad(item);
                return;
            }
            // The panel is placed at the container's client origin, and the container is resized
            // to fit the panel.
            PopupContainerControl container = child.PopupContainerControl;
            container.Controls.Add(popupHost);
            popupHost.Location = container.ClientRectangle.Location;
            container.ClientSize = popupHost.Size;
        }
    
		/// <summary>
		/// Create a feature at specified location
		/// </summary>
		public static Feature createFeatureAt( Field fov, double x, double y, int z, int t )
		{
			// Makes a 3 by 3 box around the rounded point. For example, x = 10.6 rounds to 11, so
			// the box starts at 10 and covers 10 to 12. The new feature is marked as manual and
			// given the X, Y, Z and T coordinates.
			RectangleF bounds = new RectangleF( (int)Math.Round(x) - 1, (int)Math.Round(y) - 1, 3, 3 );
			Feature newFeature = new Feature( null, null, bounds );
			newFeature.Field = fov;
			newFeature.Type = FeatureType.MANUAL;
			newFeature.Location = FourCoord.FromXY( x, y, newFeature.Location );
			newFeature.Location = FourCoord.FromZT( z, t, newFeature.Location );
			fov.Objects.Add( newFeature );  // This way the feature knows it's Field
			return newFeature;
		}
		/// <summary>
		/// Same as the overload above, but z is a double, so fractional Z positions are kept.
		/// </summary>
		public static Feature createFeatureAt( Field fov, double x, double y, double z, int t )
		{
			RectangleF bounds = new RectangleF( (int) Math.Round( x ) - 1, (int) Math.Round( y ) - 1, 3, 3 );
			Feature newFeature = new Feature( null, null, bounds );
			newFeature.Field = fov;
			newFeature.Type = FeatureType.MANUAL;
			newFeature.Location = FourCoord.FromXY( x, y, newFeature.Location );
			newFeature.Location = FourCoord.FromZT( z, t, newFeature.Location );
			fov.Objects.Add( newFeature );  // This way the feature knows it's Field
			return newFeature;
		}

		/// <summary>
		/// The contact's location is the sum of its coordinates divided by FrameCount. Z is clamped
		/// to the field's depth range; for example, with BaseDepth 5 an average of 6.2 becomes 4
		/// and an average of -0.3 becomes 0. X and Y are not clamped.
		/// </summary>
		public static ContactFeature createContactFeature( Field fov, Feature firstTrajectory, Feature secondTrajectory, MotilityTracking_m.ContactTrajectory trajectory )
		{
			double averageX = trajectory.SumVx / trajectory.FrameCount;
			double averageY = trajectory.SumVy / trajectory.FrameCount;
			double averageZ = trajectory.SumVz / trajectory.FrameCount;

			// Check bounds for average Z values
			if ( averageZ < 0.0 )
			{
				averageZ = 0.0;
			}
			if ( averageZ > fov.BaseDepth - 1 )
			{
				averageZ = fov.BaseDepth - 1;
			}

			// The bounds are 3 by 3 by 1 across FrameCount frames, anchored at the trajectory's
			// start frame.
			FourSpace bounds = new FourSpace( 3.0, 3.0, 1.0, trajectory.FrameCount );
			FourCoord averageLocation = new FourCoord( averageX, averageY, averageZ, trajectory.StartFrame );
			List<DravoNia.Imaging.ContactPoint> contactArea = new List<DravoNia.Imaging.ContactPoint> () ;
			// For each frame in this contact area
			for ( int i = 0; i < trajectory.FrameCount; i++ )
			{
				int [] pixels = trajectory.get_ContactPixels(i);
				List<DravoNia.Utility.Point3F> ptsForFrame = new List<Point3F>();
				// Each frame's contact pixels come as a flat array of consecutive x, y, z values,
				// so j steps by 3 to build one point from each group of three.
				for ( int j=0; j< pixels.Length; j+=3 )
				{
					ptsForFrame.Add ( new Point3F ( (float)pixels[j], (float)pixels[j+1], (float)pixels[j+2] ) );
				}
				contactArea.Add ( new DravoNia.Imaging.ContactPoint ( ptsForFrame ) ) ;
			}

			// Create the contact feature and add it to the Field's feature list at the Field
			ContactFeature feature = new ContactFeature ( fov, firstTrajectory.Label, secondTrajectory.Label, 
				(int)firstTrajectory.Tags["TrackID"] , (int)secondTrajectory.Tags["TrackID"],
				bounds, averageLocation, contactArea, null );
			fov.Objects.Add ( feature ) ;
			return feature;
		}
		
		/// <summary>
		/// Gets and returns each of the descendants, recursively, of the traj feature in an array (excluding itself).
		/// </summary>
		/// <param name="traj">The root of the tree to enumerate.</param>
		/// <returns>An array containing all of the features that descend from traj, at all levels below it.</returns>
		public static Feature[] GetAllDescendants(Feature traj)
		{
			// A null input returns an empty array, which also ends the recursion. The walk starts
			// from the trajectory head, so any segment of a track gives the same result.
			if (traj == null)
				return new Feature[0];
			List<Feature> children = new List<Feature>();
			traj = traj.TrajectoryHead;
			if (traj.Child1 != null)
				children.Add(traj.Child1);
			if (traj.Child2 != null)
				children.Add(traj.Child2);
			// A node's direct children come first, then each child's subtree. Example: head A with
			// children B and C, where B has child D, gives [B, C, D].
			children.AddRange(GetAllDescendants(traj.Child1));
			children.AddRange(GetAllDescendants(traj.Child2));
			return children.ToArray();
		}

		/// <summary>
		/// When a removed object is the last selected recipe, the selection is cleared through the
		/// property, so RecipeSelectionChanged fires with null. The loop stops at the first match.
		/// </summary>
		private void HandleObjectsRemoved(object sender, EventArgs e)
		{
			ObjectsEventArgs ea = e as ObjectsEventArgs;
			if (e == null)
				return;
			for (int i = 0; i < ea.Objects.Length; i++)
				if (ea.Objects[i] is TrackingRecipe)
				{
					TrackingRecipe recipe = (TrackingRecipe)ea.Objects[i];
					if (recipe == lastSelectedRecipe)
					{
						LastSelectedRecipe = null;
						return; // We've found it, no need for us to keep iterating.
					}
				}
		}

		/// <summary>
		/// Only the first selected item is looked at. Selecting something that is not a tracking
		/// recipe, or deselecting, leaves the last selection unchanged.
		/// </summary>
		private void HandleSelectionChanged(ObjectTreeView sender, IModel[] selected, IModel[] deselected)
		{
			if ((selected != null) && (selected.Length > 0) && (selected[0] is TrackingRecipe))
				LastSelectedRecipe = selected[0] as TrackingRecipe;
		}

		/// <summary>
		/// After a regulation tree is applied, state summary features are recomputed for every
		/// trajectory of every applied field. The template is passed with an as cast, so a template
		/// of another type arrives as null.
		/// </summary>
		private void CyriRex_RegulationTreeApplied(object sender, EventArgs e)
		{
			DataEventArgs dea = e as DataEventArgs;
			if (dea == null)
				return;
			RTreeAppliedData data = dea.Data as RTreeAppliedData;
			if (data == null)
				return;
			if (data.AppliedObjects == null || data.AppliedTemplate == null)
				return;
			Field fov = null;
			Feature[] trajectories;
			foreach (IModel fieldData in data.AppliedObjects)
			{
				fov = fieldData as Field;
				if (fov != null)
				{
					trajectories = fov.GetTrajectoriesArray();
					if (trajectories != null)
						foreach (Feature trajectory in trajectories)
							TrackingMeasurementCalculator.computeStateSummaryFeatures(trajectory, data.AppliedTemplate as LabelTemplateEx);
				}
			}
		}

        /// <summary>
        /// Created in the constructor and shared with the toolbar toggle button built in
        /// RegisterToolBars.
        /// </summary>
        private GlobalToggleState trackSettingsState = null;       
	}
}
