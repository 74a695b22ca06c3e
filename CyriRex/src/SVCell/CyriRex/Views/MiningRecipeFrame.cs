/*
 * Edits one decision recipe in a form: it keeps the recipe's fields, restores saved object labels
 * onto live objects, builds or rebuilds a regulation tree from labeled primary objects, applies it
 * to produce one subset per category, and shows the contingency table and parallel plot charts.
 * Tree building follows one path: fields pass through GetDataSampleFromFOV, then GetFOVFeatures,
 * then getMeasurementSelectionInfo and GetObjectMeasurements, into an RTreeDataSet and a new
 * RTree. That RTree replaces recipe.Tree and feeds a new MiningRecipeParamsPanel and the
 * contingency table. The fields recipe, FList and dataLinkingEnabled are shared by every step;
 * when dataLinkingEnabled is false, the sample and feature helpers return nothing. The recipe
 * constructor has to run Initialize before it builds the config panel, because the panel is handed
 * the parallel plot that Initialize creates. The same samples can also train a machine-learning
 * classifier or be written to a CSV table.
 */
using DevComponents.DotNetBar;
using DRAREMEX;
using DRAREMEX.ClassifierToolWrapper;
using DRAREMEX.MachineLearningWrapper;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Properties;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Views.Imaging;
using SVCell.CyriRex.Utility;
using DravoNia;
using DravoNia.Imaging;
using DravoNia.Mining.RTree;
using DravoNia.Mining.RTree.Objects;
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SVCell.CyriRex.Properties;

using MainGUI = ValbeVio.MainGUI;
namespace SVCell.CyriRex.Views
{
    public class MiningRecipeFrame : RecipeFrame
    {
        /// <summary>
        /// A new list is built on every read, so a caller that changes the returned list does not
        /// change what later reads return; the frame opens with the overview map and the charts
        /// corner.
        /// </summary>
        protected override List<RecognitionFrame.CornerControl> defaultCornerControls
        {
            get        
            { 
                return new List<RecognitionFrame.CornerControl>(new[] { RecognitionFrame.CornerControl.OverviewMap, RecognitionFrame.CornerControl.Charts }); 
            }
        }

        // recipe
        private Recipes.DecisionRecipe recipe;
        
        /// <summary>
        /// The getter always returns the typed recipe field, not base.Model. The setter forwards a
        /// value that is not a DecisionRecipe to base.Model, and then sets recipe to null through
        /// the "as" cast, so the frame loses its recipe. A DecisionRecipe goes only to the recipe
        /// field; the base model is set separately by callers.
        /// </summary>
        public override IModel Model
        {
            get
            {
                return recipe;
            }
            set
            {
                if( !(value is Recipes.DecisionRecipe) )
                    base.Model = value;

                // The handler is detached from the old recipe before the field is replaced, so the
                // old recipe no longer triggers UpdateView on this frame. Because the handler is
                // an instance method of this frame, a new delegate to it removes the earlier
                // subscription.
                if (recipe != null)
                    recipe.ObjectUpdated -= new EventHandler(HandleObjectUpdated);
                
                recipe = value as Recipes.DecisionRecipe;
                
                // Init measure configurations
                if (recipe != null)
                {
                    // After this subscription, any ObjectUpdated from the recipe runs
                    // HandleObjectUpdated, which redraws the frame.
                    recipe.ObjectUpdated += new EventHandler(HandleObjectUpdated);
                
                    // FList is rebuilt as a new FieldList around the recipe's FOV list, or set to
                    // null when the recipe has none. When the value is not a recipe, FList keeps
                    // whatever it held before.
                    FList = (recipe.FovList == null) ? null : new FieldList(recipe.FovList);
                }

                // Init runs on every assignment, including null and non-recipe values.
                this.Init();
            }
        }

        /// <summary>
        /// The getter requires ConfigTabControl to be a non-null MiningRecipeParamsPanel. The
        /// setter does nothing while no config panel exists, so the value is not stored for a panel
        /// created later.
        /// </summary>
        public bool SettingsTabVisible
        {
            get
            { 
                return ((MiningRecipeParamsPanel)ConfigTabControl).SettingsTabVisible;
            }
            set
            {
                if (ConfigTabControl != null)
                    ((MiningRecipeParamsPanel)ConfigTabControl).SettingsTabVisible = value;
            }
        }

        // charts
        private RTreeParameterPanel parameterPanel;
        private ContingencyTablePanel contingencyTable;
        private ParallelCoordinatePlotPanel parallelPlot; // currently assumed exist one only

        /// <summary>
        /// The tree plot lives inside the config panel, so it is null until a
        /// MiningRecipeParamsPanel is created. That happens only when the recipe has a tree or when
        /// a tree is built. Every pruning and display command below checks this property for null
        /// first.
        /// </summary>
        private RTreePlotPanel rtreePlotPanel
        {
            get
            {
                if (ConfigTabControl == null)
                    return null;
                else
                {
                    MiningRecipeParamsPanel paramsPanel = (MiningRecipeParamsPanel)ConfigTabControl;
                    return paramsPanel.treePanel;
                }
            }
        }

        /// <summary>
        /// The field is static, so all frames share it. The configurator reads and writes it, and
        /// SaveVisibleToolBars writes it. While it stays empty, InitVisibleToolBars leaves the base
        /// defaults in place.
        /// </summary>
        protected static string[] VisibleMiningRecipeFrameToolBars = new string[0];

        /// <summary>
        /// This flag gates every helper that reads objects or measurements. The recipe constructor
        /// and loadTrainingImage set it to true only when there is at least one FOV. While it is
        /// false, sample gathering, feature lookup and measurement extraction all return empty or
        /// null results.
        /// </summary>
        private bool dataLinkingEnabled;
        public bool DataLinkingEnabled
        {
            get { return dataLinkingEnabled; }
            set { dataLinkingEnabled = value; }
        }

        /// <summary>
        /// SetWizardMode sets this flag; the wizard flow uses the tree build that does not apply
        /// the tree.
        /// </summary>
        protected bool isWizardMode;

        protected bool readOnly;
        /// <summary>
        /// Setting the value stores it and copies it straight to the current config panel, if one
        /// exists.
        /// </summary>
        public bool ReadOnly
        {
            get { return readOnly; }
            set
            {
                readOnly = value;
                if (ConfigTabControl != null)
                    ((MiningRecipeParamsPanel)ConfigTabControl).ReadOnly = readOnly;
            }
        }

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Exposes the static toolbar list as a single key through the Configurator base, which is
        /// constructed under the name "MiningRecipeFrame".
        /// </summary>
        public class MiningRecipeFrameConfigurator : Configurator
        {
            public MiningRecipeFrameConfigurator()
                : base("MiningRecipeFrame")
            {
            }

            public override string[] Keys
            {
                get { return new string[] { "VisibleMiningRecipeFrameToolBars" }; }
            }

            /// <summary>
            /// The getter returns null for unknown keys. The setter ignores unknown keys and casts
            /// the value for the known key to string[], so a value of another type throws
            /// InvalidCastException.
            /// </summary>
            public override object this[string key]
            {
                get
                {
                    switch (key)
                    {
                        case "VisibleMiningRecipeFrameToolBars": return VisibleMiningRecipeFrameToolBars;

                    }
                    return null;
                }
                set
                {
                    switch (key)
                    {
                        case "VisibleMiningRecipeFrameToolBars":
                            VisibleMiningRecipeFrameToolBars = (string[])value;
                            break;
                    }
                }
            }

        }

        /// <summary>
        /// Runs once per process before this type is first used. The configurator instance is not
        /// kept here; the base constructor is the only thing it runs for.
        /// </summary>
        static MiningRecipeFrame()
        {
            new MiningRecipeFrameConfigurator();
        }

        /// <summary>
        /// Without a recipe the frame only builds its chart controls and toolbar list; recipe stays
        /// null until Model is assigned.
        /// </summary>
        public MiningRecipeFrame()
        {
            InitializeComponent();
            Initialize();
            this.AllowDrop = false;
        }

        /// <summary>
        /// The order matters. Assigning Model first hooks the recipe's ObjectUpdated event and
        /// builds FList. Labels are then restored onto the live objects. Only after that are the
        /// label manager and chart controls created, so the label manager sees the restored
        /// assignments. The config panel is built last.
        /// </summary>
        public MiningRecipeFrame(Recipes.DecisionRecipe theRecipe)
        {
            InitializeComponent();
            this.AllowDrop = false;
            // initialize recipe
            Model = theRecipe;
            
            // set training FOV
            ArrayList trainingFOVs;
            // The tree's training source is the recipe's FOV list with null entries skipped. For
            // example, a list of [A, null, B] gives [A, B].
            if (recipe.Tree != null)
            {
                trainingFOVs = new ArrayList();
                foreach (Field aField in recipe.FovList)
                {
                    if (aField != null)
                    {
                        trainingFOVs.Add(aField);     
                    }
                }
                recipe.Tree.TrainingDataSource = trainingFOVs;
            }

            // load fovs to data explorer
            base.Model = new FieldList(recipe.FovList);

            // Check whether data linking will be enabled
            if (recipe.FovList != null && recipe.FovList.Count > 0)
                dataLinkingEnabled = true;
            else
                dataLinkingEnabled = false;

            // restore object labels
            if (dataLinkingEnabled && recipe.Tree != null)
            {
                // For each field, the training samples that belong to it are collected. A sample
                // belongs when its stored FOV GUID is non-empty and equals the field's GUID, or
                // when its stored FOV name equals the field name exactly. Each collected sample is
                // then matched to one live object in that field.
                ArrayList dataSmps;
                foreach (Field aField in recipe.FovList)
                {
                    dataSmps = new ArrayList();
                    Guid aFovGuid;
                    for (int j = 0; j < recipe.Tree.TrainingDataSet.NumSamples; j++)
                    {
                        RTreeDataSample dSample = recipe.Tree.TrainingDataSet[j];

                        bool bTheSameFov = false;                    
                        if ( dSample.FovGuid != Guid.Empty )
                        {                                   
                            // The "DecisionFovOrigID" tag, when present, replaces the field's own
                            // ID for matching. It holds a GUID string, so a field that carries a
                            // different ID still matches samples recorded under the GUID in its
                            // tag.
                            if (aField.Tags.Contains("DecisionFovOrigID"))
                                aFovGuid = new Guid((string)aField.Tags["DecisionFovOrigID"]);
                            else
                                aFovGuid = aField.ID;

                            if (dSample.FovGuid == aFovGuid)
                                bTheSameFov = true;
                        }
                        // Name fallback: a sample with an empty or mismatching GUID still matches
                        // when its FovName equals the field name exactly. RestoreObjLabels below
                        // also accepts a name that contains the other.
                        if (!bTheSameFov)
                        {
                            // use FOV name instead
                            if (dSample.FovName != null && dSample.FovName.Equals(aField.Name))
                                bTheSameFov = true;                    
                        }
                    
                        if (bTheSameFov)
                        {
                            dataSmps.Add(dSample);
                        }
                    }

                    // The label manager gets the recipe's template, so GetLabelByName can resolve
                    // the label names stored in the samples. The template is set even when no
                    // sample matched this field.
                    ObjectLabelManager aLabelMgr = DataManager.Instance.GetDecisionLabelManager(aField);
                    if (aLabelMgr != null)
                    {
                        aLabelMgr.LabelTmpl = theRecipe.Template;
                        if (dataSmps.Count > 0)
                        {
                            IEnumerable<IModel> objs = aField.GetPrimaryObjects();
                            foreach (RTreeDataSample aDataSmp in dataSmps)                                   
                            {
                                foreach (IModel obj in objs)
                                {
                                    Feature aFeature = obj as Feature;
                                    // A sample and an object match when their unit bounds are
                                    // equal. Only the first matching object is used, because of
                                    // the break. The sample's ObjectID is replaced with the live
                                    // feature's ID, so later lookups by ObjectID find the object
                                    // in this session.
                                    if (aDataSmp.ObjectBounds == aFeature.GetUnitBounds())
                                    {
                                        aDataSmp.ObjectID = aFeature.ID;
                                        ObjectLabel objLabel = aLabelMgr.LabelTmpl.GetLabelByName(aDataSmp.LabelName);
                                        aLabelMgr.Assign(aFeature, objLabel);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // set label manager
            MiningLabelMgr mgr = ShowLabelManagerControl(recipe.Template, true);
            
            // For Mining panel only
            mgr.ShowMode = MiningLabelMgr.ShowMode_e.TreeSelectedObjects; //Should trigger rebuild of the raw list, which should set the Done flag properly for each existing label.
            // Saving the label manager's template copies its labels into the recipe's template;
            // mgr_TemplateSaved ignores a null sender or template.
            mgr.TemplateSaved += new EventHandler(mgr_TemplateSaved);

            // The gallery starts drawing with whichever label the label manager selected, so new
            // labels the user paints go to that label.
            gallery.ObjectsController.ActiveLabel = labelMgrControl.SelectedLabel;

            // Initialize creates the parameter panel, the contingency table and the parallel plot.
            // It must run before the MiningRecipeParamsPanel below is built, because that panel
            // receives the parallel plot. It also sets a temporary title, which the recipe name
            // replaces further down.
            Initialize();

            // charts
            if (theRecipe.Tree != null)
            {
                // The overloads that take no depth argument pass maxDecisionTreeDepth. Here that
                // depth is seeded from the loaded tree, so a rebuild keeps the same depth by
                // default.
                this.MaxDecisionTreeDepth = theRecipe.Tree.MaxDepth;
            }
            // Without a tree there is no params panel, so rtreePlotPanel stays null and the tree
            // commands do nothing until CreateRegulationTree succeeds.
            if (recipe.Tree != null)
            {
                // set the RTree parameters
                this.ConfigTabControl = new MiningRecipeParamsPanel(recipe, parallelPlot, dataLinkingEnabled);
                ((MiningRecipeParamsPanel)ConfigTabControl).LoadTrainingImageClick += new EventHandler(MiningRecipeFrame_LoadTrainingImageClick);

                DisplayContingencyTable(recipe.Tree);

                VisibleMainTab = MainTab.Graph;
                SwitchChart(contingencyTable);
            }
            
            // END charts

            this.Text = "Decision Procedure - " + recipe.Name;

            // FList must be non-null here. Because the recipe was assigned above, FList is built
            // whenever the recipe has a FOV list.
            SelectAllFovsInDataControl();
                        
            // The labeling handler is detached before it is attached again, so repeated calls
            // leave exactly one subscription. The context menu handlers are only added here;
            // MiningRecipeFrame_FormClosed removes them.
            AddEventHandlers();
            // Every toolbar item is disabled first, and only the listed mining and analysis items
            // are then enabled and shown, so items from other frames stay off.
            ToolBarViewModel.SetEnabled(false);
            ToolBarViewModel.OnAll(item =>
            {
                item.IsEnabled = true;
                item.IsVisible = true;
            },
                UIItemID.PerformLabeling,
                UIItemID.Measurements, UIItemID.Classification_CyriRex, UIItemID.Tracking, UIItemID.MiningReports, UIItemID.AlgBook,
                UIItemID.FeatureSelection, UIItemID.RTreeDesign, UIItemID.ContingencyTable, UIItemID.ParallelPlot, UIItemID.SiftTable);
                
        }

        /// <summary>
        /// The toolbar button and the context menu come from a manager shared by all frames, which
        /// is why they are looked up by name and null-checked. The context menu sub-items are
        /// indexed by their full key strings, so those keys must match the menu definition exactly.
        /// </summary>
        private void AddEventHandlers()
        {
            ButtonItem performLabeling = MainGUI.DotNetBar.ToolBarAndMenuManager.Instance.GetBarItem("MiningToolBar", "PerformLabeling") as ButtonItem;
            if (performLabeling != null)
            {
                performLabeling.CheckedChanged -= ToggleLabelingModeClick;
                performLabeling.CheckedChanged += ToggleLabelingModeClick;
            }
            // context menu events

            BaseItem decisionContextMenu = MainGUI.DotNetBar.ToolBarAndMenuManager.Instance.GetContextMenu("RTreeContextMenu") as BaseItem;
            if (decisionContextMenu != null)
            {
                decisionContextMenu.SubItems["DisplayContingencyTable#Enable:i#Handle:e{CyriRex}"].Click += OnDisplayContingencyClick;
                decisionContextMenu.SubItems["DisplayNodeSamples#Enable:i#Handle:e{CyriRex}"].Click += OnDisplayParallelPlotClick;
            }

            this.SizeChanged += HandleWindowSizeChanged;
        }

        // Event handler for DisplayContingencyTable
        protected void OnDisplayContingencyClick(object sender, EventArgs e)
        {
            // The command needs a tree; without one it does nothing, rather than show a table for
            // no data.
            if (recipe == null || recipe.Tree == null)
                return;

            DisplayContingencyTable(recipe.Tree);
            SwitchChart(contingencyTable);
        }

        protected void OnDisplayParallelPlotClick(object sender, EventArgs e)
        {
            DisplayParallelCoordinatePlot();
        }

        /// <summary>
        /// On every resize the vertical splitter position is set to the full form height.
        /// </summary>
        private void HandleWindowSizeChanged(object sender, EventArgs e)
        {
            vertSplitter.SplitPosition = this.Height;
        }

        #region events

        /// <summary>
        /// Only leaving labeling mode (button unchecked) refreshes the viewer's images. Entering
        /// labeling mode changes nothing here, and a sender that is not a ButtonItem is ignored.
        /// </summary>
        private void ToggleLabelingModeClick(object sender, EventArgs e)
        {
            ButtonItem tbi = sender as ButtonItem;
            if (tbi == null)
            {
                return;
            }
            if (!tbi.Checked)
            {
                viewer.UpdateImages();
            }
        }

        /// <summary>
        /// Does the same matching as the constructor, over FList.Fields instead of recipe.FovList.
        /// loadTrainingImage calls it after new FOVs are applied. The label manager's template is
        /// reset to recipe.Template for each field.
        /// </summary>
        public void RestoreObjLabels()
        {
            // restore object labels
            if (dataLinkingEnabled && recipe.Tree != null)
            {
                ArrayList dataSmps;
                foreach (Field aField in FList.Fields)
                {
                    dataSmps = new ArrayList();
                    Guid aFovGuid;
                    for (int j = 0; j < recipe.Tree.TrainingDataSet.NumSamples; j++)
                    {
                        RTreeDataSample dSample = recipe.Tree.TrainingDataSet[j];

                        bool bTheSameFov = false;
                        if (dSample.FovGuid != Guid.Empty)
                        {
                            if (aField.Tags.Contains("DecisionFovOrigID"))
                                aFovGuid = new Guid((string)aField.Tags["DecisionFovOrigID"]);
                            else
                                aFovGuid = aField.ID;

                            if (dSample.FovGuid == aFovGuid)
                                bTheSameFov = true;
                        }
                        // Name matching is looser than in the constructor: the names may be equal,
                        // or either may contain the other. For example, a sample FovName of
                        // "Plate1_A01" matches a field named "A01", and a field named "A01_copy"
                        // matches a sample name of "A01".
                        if (!bTheSameFov)
                        {
                            // use FOV name instead
                            if (dSample.FovName != null && (dSample.FovName.Equals(aField.Name) || dSample.FovName.Contains(aField.Name) || aField.Name.Contains(dSample.FovName)))
                                bTheSameFov = true;
                        }

                        if (bTheSameFov)
                        {
                            dataSmps.Add(dSample);
                        }
                    }

                    ObjectLabelManager aLabelMgr = DataManager.Instance.GetDecisionLabelManager(aField);
                    if (aLabelMgr != null)
                    {
                        aLabelMgr.LabelTmpl = recipe.Template;

                        if (dataSmps.Count > 0)
                        {
                            IEnumerable<IModel> objs = aField.GetPrimaryObjects();

                            foreach (RTreeDataSample aDataSmp in dataSmps)
                            {
                                foreach (IModel obj in objs)
                                {
                                    // The direct cast assumes every primary object is a Feature.
                                    // The first object whose unit bounds equal the sample's bounds
                                    // receives the sample's label.
                                    Feature aFeature = (Feature)obj;
                                    if (aDataSmp.ObjectBounds == aFeature.GetUnitBounds())
                                    {
                                        aDataSmp.ObjectID = aFeature.ID;
                                        ObjectLabel objLabel = aLabelMgr.LabelTmpl.GetLabelByName(aDataSmp.LabelName);
                                        aLabelMgr.Assign(aFeature, objLabel);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the files the user picks, merges their fields into the recipe, and applies the
        /// recipe to them. Then dataLinkingEnabled is recomputed, saved labels are restored, the
        /// contingency table is refreshed, and all fields are selected. A cancelled dialog returns
        /// before anything changes.
        /// </summary>
        public void loadTrainingImage()
        {
            if (!CommonFileDialog.OpenFiles())
            {
                return;
            }

            // The job is scoped by using, so it ends even when an error is shown or the method
            // returns early.
            IJobController controller = new DummyJobController();
            using (controller.StartJob("Loading training data..."))
            {
                // Temporarily disable object registration for each FOV name change
                ValbeVio.MainGUI.MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.IgnoreObjectsRegistered = true;

                // Temporarily disable FOV load restrictions
                var wasApplyingRestrictions = MainGUI.ObjectManager.Instance.ApplyLoadRestrictions;
                // The previous value of ApplyLoadRestrictions is kept and put back in finally, so
                // this method leaves the global load setting as it found it.
                MainGUI.ObjectManager.Instance.ApplyLoadRestrictions = false;

                // A return inside this try, such as after a failed required-measurement check,
                // still runs finally. That restores load restrictions and object registration even
                // though the recipe is left unchanged.
                try
                {
                    // load new fovs
                    FieldList fList = new FieldList();
                    // Each path is loaded with a silent error policy. A single Field is added
                    // directly and a FieldList is flattened into its fields; any other result,
                    // including null, is skipped.
                    for (int j = 0; j < CommonFileDialog.OpenFileNames.Length; j++)
                    {
                        string objectFilePath = CommonFileDialog.OpenFileNames[j];
                        IModel theData = MainGUI.ObjectManager.Instance.Load(objectFilePath, DravoNia.Utility.ErrorPolicy.Silent);
                        if (theData is Field)
                            fList.Add((Field)theData);
                        else if (theData is FieldList)
                        {
                            FieldList tmpList = (FieldList)theData;
                            foreach (Field aField in tmpList.Fields)
                                fList.Add(aField);
                        }
                    }

                    // check for required measurements
                    if (!CyriRex.Instance.CheckForRequiredMeasurements(fList, recipe))
                        return;

                    // create data samples
                    ArrayList trainingData = recipe.AddFovs(fList);

                    // This requires recipe.Tree to be non-null. The samples that AddFovs returns
                    // are appended to the tree's existing training source rather than replacing
                    // it.
                    recipe.Tree.TrainingDataSource.AddRange(trainingData);

                    // update object explorer
                    base.Model = new FieldList(recipe.FovList);
                                                                       
                    // Apply the decision recipe
                    CyriRex.Instance.Apply(recipe, FList.Fields.ToArray(), false, new DummyJobController(), new System.ComponentModel.CancelEventArgs());
                    ((IView)this).UpdateView();
                    
                    // The three handlers of the ZoomToAll call invalidate images or labels and cause loading/calc of new
                    //  images (stained images).                    
                    viewer.Gallery.ZoomToAll(true);

                    // Data linking follows the refreshed FList: one field or more enables sample
                    // and measurement gathering; none disables it.
                    if (FList != null && FList.Fields.Count > 0)
                    {
                        dataLinkingEnabled = true;                                        
                    }
                    else
                    {
                        dataLinkingEnabled = false;
                    }

                    // restore object labels
                    RestoreObjLabels();

                    // charts
                    if (recipe.Tree != null)
                    {
                        DisplayContingencyTable(recipe.Tree);

                        VisibleMainTab = MainTab.Graph;
                        SwitchChart(contingencyTable);
                    }

                    // check all training FOVs in DataControl                    
                    SelectAllFovsInDataControl();

                }
                catch (Exception ex)
                {
                    // Any failure in the load, apply or redraw steps becomes a single error
                    // message; nothing is rethrown, and finally still restores the global
                    // settings.
                    Msg.Error("Failed to load training data: " + ex.Message);
                }
                finally
                {
                    // Re-enable FOV load restrictions
                    MainGUI.ObjectManager.Instance.ApplyLoadRestrictions = wasApplyingRestrictions;

                    // Re-enable object registration
                    ValbeVio.MainGUI.MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.IgnoreObjectsRegistered = false;
                }
            }
        }

        /// <summary>The recipe changed: the frame is rebuilt from it.</summary>
        protected void HandleObjectUpdated(object sender, EventArgs e)
        {
            ((IView)this).UpdateView();
        }

        /// <summary>
        /// Loading is offered only when there is a recipe with no FOVs yet. A recipe whose FOV list
        /// already has entries returns without opening the dialog.
        /// </summary>
        private void MiningRecipeFrame_LoadTrainingImageClick(object sender, EventArgs e)
        {
            if (recipe == null || (recipe.FovList != null && recipe.FovList != null && recipe.FovList.Count != 0))
                return;

            // load training images
            loadTrainingImage();
        }

        #endregion

        #region member functions

        /// <summary>
        /// Copies labels from the saved template into the recipe's own template object instead of
        /// replacing the object, so the label managers that hold recipe.Template see the change.
        /// </summary>
        private void mgr_TemplateSaved(object sender, EventArgs e)
        {
            ValbeVio.MainGUI.Views.Imaging.MiningLabelMgr mgr = sender as ValbeVio.MainGUI.Views.Imaging.MiningLabelMgr;
            if (mgr == null || mgr.Template == null)
                return;

            recipe.Template.SetLabelsFrom(mgr.Template);
        }

        /// <summary>
        /// Returns false on a null or empty list. Otherwise the FOVs are added to the recipe and
        /// tagged "dirty~", and the object data control is rebuilt. The tree and its training
        /// source are left as they are; rebuilding the tree is a separate call.
        /// </summary>
        public bool AddFOVs(FieldList fovList)
        {
            if (fovList == null || fovList.Fields == null || fovList.Fields.Count == 0)
                return false;

            // add to the list
            recipe.AddFovs(fovList);

            // mark them dirty
            foreach (Field fov in fovList.Fields)
            {
                fov.Tags["dirty~"] = true;
            }

            // reflect it the object data control
            base.Model = new FieldList(recipe.FovList);

            return true;
        }

        /// <summary>
        /// Returns false on a null or empty list. Otherwise the FOVs are removed from the recipe
        /// and the data control is rebuilt; the tree is not rebuilt.
        /// </summary>
        public bool RemoveFOVs(FieldList fovList)
        {
            if (fovList == null || fovList.Fields == null || fovList.Fields.Count == 0)
                return false;

            // update the recipe
            recipe.RemoveFovs(fovList);
           
            // reflect it the object data control
            base.Model = new FieldList(recipe.FovList);

            return true;
        }

        #endregion

        #region RTree function

        
        /// <summary>
        /// Each call creates new chart panels, so any references to the previous panels, including
        /// one held by an existing config panel, no longer point at what is shown.
        /// </summary>
        private void Initialize()
        {
            // init control space
            InitializeControls();

            Text = "Mining Recipe";

            // icon
            Icon = SVCell.CyriRex.Properties.Resources.DecisionRecipe; 

            // toolBarConfig lists the toolbars this frame uses; UpdateToolBarItems then chooses
            // which items on them are shown.
            toolBarConfig = new string[] { "ExaminationToolBar", "MiningToolBar", "AnalysisToolBar" };
        }

        
        /// <summary>
        /// Passes every field in FList to the data control as the selected groups. An empty FList
        /// leaves the selection as it was. The method always returns true.
        /// </summary>
        private bool SelectAllFovsInDataControl()
        {                        
            if (FList.Fields.Count > 0)
            {
                object[] arrayObj = new object[FList.Fields.Count];
                int i = 0;
                foreach (Field aField in FList.Fields)
                {
                    arrayObj[i++] = aField;
                }

                rdc.SelectedGroups = arrayObj;
            }

            return true;
        }

        /// <summary>
        /// The parameter panel is not added to the charts control; it only supplies values through
        /// GetParameters. The charts control is set up only when the main form exists. Its
        /// controls, titles and icons are parallel arrays, so index 0 is the contingency table and
        /// index 1 is the parallel plot.
        /// </summary>
        private void InitializeControls()
        {
           // charts
            parameterPanel = new RTreeParameterPanel();

            //  contigency table
            contingencyTable = new ContingencyTablePanel();

            // parallel plot
            parallelPlot = new ParallelCoordinatePlotPanel();
            if (MainGUI.MainForm.Instance != null)
            {
                chartsControl.InitializeControls(new Control[]{contingencyTable, parallelPlot},
                            new[]{"Contingency Table", "Parallel Plot"},
                            new[]{Properties.Resources.ContingencyTable, Properties.Resources.ParallelPlot});
                ActiveCornerControl = RecognitionFrame.CornerControl.Charts;
            }
        }

        /// <summary>
        /// The configured list replaces the base defaults only when it holds at least one name; a
        /// null or empty list keeps the defaults.
        /// </summary>
        protected override void InitVisibleToolBars()
        {
            if (VisibleMiningRecipeFrameToolBars != null && VisibleMiningRecipeFrameToolBars.Length > 0)
            {
                base.VisibleToolBars = VisibleMiningRecipeFrameToolBars;
            }
        }

        /// <summary>
        /// Writes the frame's current toolbars back to the shared static list, which the
        /// configurator exposes.
        /// </summary>
        protected override void SaveVisibleToolBars()
        {
            VisibleMiningRecipeFrameToolBars = base.VisibleToolBars;
        }

        /// <summary>
        /// The mining toolbar shows everything except the two recipe-creation items. The
        /// examination and analysis toolbars show only the listed viewing items.
        /// </summary>
        protected override void UpdateToolBarItems()
        {
            base.ShowItems("ExaminationToolBar", "DefaultPointer", "Magnifier", "ZoomTo", "RELayersMasks", "RELayersChannels", "ToggleOverlay");
            base.ShowItemsExcept("MiningToolBar", "CreateDecisionRecipe", "DecisionWizard");
            base.ShowItems("AnalysisToolBar", "ToggleAllObjectBoundary");
        }

        /// <summary>
        /// Uses the stored maxDecisionTreeDepth, which the recipe constructor seeds from a loaded
        /// tree.
        /// </summary>
        public bool CreateRegulationTree(bool doFeatureSelect, bool allowOneSamplePerNode, IJobController controller)
        {
            return CreateRegulationTree(doFeatureSelect, allowOneSamplePerNode, maxDecisionTreeDepth, controller);                        
        }

        /// <summary>
        /// Builds the tree and then applies the recipe to every field in FList with the given job
        /// controller. On a failed build nothing is applied, and the existing tree stays.
        /// </summary>
        public bool CreateRegulationTree(bool doFeatureSelect, bool allowOneSamplePerNode, int maxTreeDepth, IJobController controller)
        {
            if (!CreateRegulationTree(this.FList, maxTreeDepth, doFeatureSelect, allowOneSamplePerNode))
                return false;

            ValbeVio.MainGUI.Modules.SVModule.ApplyByOwner(recipe, this.FList.Fields.ToArray(), true, controller, null);            
            return true;
        }

        /// <summary>
        /// Builds without applying. A failed build clears recipe.Tree, so the wizard never
        /// continues with a tree from an earlier run.
        /// </summary>
        public bool CreateBaseRegulationTreeForWizard(bool doFeatureSelect, bool allowOneSamplePerNode, int maxTreeDepth)
        {
            if (!CreateRegulationTree(this.FList, maxTreeDepth, doFeatureSelect, allowOneSamplePerNode))
            {
                recipe.Tree = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the stored depth, like the two-argument create overload.
        /// </summary>
        public bool UpdateRegulationTree(bool doFeatureSelect, IJobController controller)
        {
            return UpdateRegulationTree(doFeatureSelect, this.maxDecisionTreeDepth, controller);
        }

        /// <summary>
        /// Rebuilds the tree from FList and applies the recipe to every field in FList. A failed
        /// rebuild leaves the tree as it was and applies nothing.
        /// </summary>
        public bool UpdateRegulationTree(bool doFeatureSelect, int maxTreeDepth, IJobController controller)
        {
            if (!UpdateRegulationTree(this.FList, maxTreeDepth, doFeatureSelect))
                return false;

            ValbeVio.MainGUI.Modules.SVModule.ApplyByOwner(recipe, this.FList.Fields.ToArray(), true, controller, null);

            return true;
        }

        /// <summary>
        /// For each labeled feature whose top view is a TrackView, every time point from the
        /// trajectory head to the tail, inclusive, is painted with the label's color. For example,
        /// a head at T=3 and a tail at T=7 paint points 3 through 7, which is five points. Entries
        /// with no track view or no ObjectLabel are skipped, and the method always returns true.
        /// </summary>
        public bool RestoreLabeledTrajectoryColor()
        {
            ObjectLabelManager aLabelMgr;
            
            foreach (Field aField in recipe.FovList)
            {               
                aLabelMgr = DataManager.Instance.GetDecisionLabelManager(aField);
                if (aLabelMgr != null)
                {                    
                    foreach(DictionaryEntry aLabelEntry in aLabelMgr.LabelTable)                    
                    {
                        Feature objectFeature = aLabelEntry.Key as Feature;

                        TrackView trackView = ViewManager.Instance.GetTopView(objectFeature) as TrackView;
                        ObjectLabel aLabel = aLabelEntry.Value as ObjectLabel;
                        
                        if (trackView != null && aLabel != null)
                        {
                            int tHead = (int)objectFeature.TrajectoryHead.Location.T;
                            int tTail = (int)objectFeature.TrajectoryTail.Location.T;

                            for (int i = tHead; i <= tTail; ++i)
                            {
                                trackView.SetTrackPtColor(i, aLabel.Color);
                            }
                        }
                    }
                }
            }
            return true;
        }
        
        /// <summary>
        /// Builds a new tree from scratch. Labeled primary objects become samples, features are
        /// taken from the first field that has any, and a selection mask is built. Samples get
        /// measured, each label is checked for enough samples, and an RTree is built with
        /// thresholding rules and the Gini criterion. Any empty stage shows an error and returns
        /// false, with recipe.Tree left as it was.
        /// </summary>
        public bool CreateRegulationTree(FieldList fovList, int rtreeMaxDepth, bool doFeatureSelect, bool allowOneSamplePerNode)
        {                                    
            bool labeledObjectOnly = true;
            ArrayList dataSamples = new ArrayList();            
            string dataSetName = string.Empty;
            string[] featNames = null;

            foreach (Field aField in fovList.Fields)
            {
                GetDataSampleFromFOV(aField, labeledObjectOnly, ref dataSamples);
            }

            if (dataSamples == null || dataSamples.Count == 0)
            {
                Msg.Error("No labeled data samples for the regulation tree creation.");
                return false;
            }

            // The feature names come only from the first field that has a non-empty list; the
            // other fields are assumed to share it.
            for (int i = 0; i < fovList.Fields.Count; ++i)
            {
                featNames = GetFOVFeatures(fovList.Fields[i]);
                if (featNames != null && featNames.Length > 0)
                    break;
            }

            if (featNames == null || featNames.Length == 0)
            {
                Msg.Error("No features are available for regulation tree creation.");
                return false;
            }

            bool[] selMeasures = getMeasurementSelectionInfo(featNames, doFeatureSelect);
            
            RTreeDataSample[] samples = GetObjectMeasurements(dataSamples, featNames);
            if (samples == null || samples.Length == 0)
            {
                Msg.Error("No labeled data samples are available for regulation tree creation.");
                return false;
            }

            // Every label present in the samples needs at least two samples, or one when
            // single-sample nodes are allowed. For example, labels [A, A, B] fail with two
            // required but pass with one.
            int requiredSamplesPerNode = 1;
            if (!allowOneSamplePerNode)
                requiredSamplesPerNode = 2;

            if (!validateDataSamplesCount(samples, requiredSamplesPerNode))
            {
                Msg.Error("Not enough labeled data samples are available for regulation tree creation.");
                return false;
            }

            // construct training data
            RTreeDataSet trainingData = new RTreeDataSet(samples, featNames, selMeasures, recipe.Template.GetLabelNamesWithoutNone());
            trainingData.DataSetName = dataSetName;

            int minLeafNodeSize = 0;
            int numCategories = 0;
            int minCategoryIndex = 0;
            double maxCategoryErrorRatio = 0;
            double minSplitImpurityDecrease = 0;
            RTree.RuleType_e ruleType = RTree.RuleType_e.THRESHOLDING;
            RTree.CriteriaType_e criteriaType = RTree.CriteriaType_e.Gini;

            // The panel fills in the tree settings. Only numCategories, minLeafNodeSize,
            // maxCategoryErrorRatio and minSplitImpurityDecrease reach the RTree constructor here.
            parameterPanel.GetParameters(ref minCategoryIndex, ref numCategories, ref minLeafNodeSize, ref maxCategoryErrorRatio, ref minSplitImpurityDecrease);
            // Allowing single-sample nodes overrides the panel's minimum leaf size with 1, so a
            // one-sample label can form a leaf.
            if (allowOneSamplePerNode)
                minLeafNodeSize = 1;

            // reconstruct  dt
            ArrayList trainingFov = new ArrayList();
            foreach (Field aFov in fovList.Fields)
            {
                trainingFov.Add(aFov);
            }
            // The category count is raised to at least the number the data set has. For example, a
            // panel value of 2 with three labels in the data gives 3.
            if (numCategories < trainingData.NumCategories)
                numCategories = trainingData.NumCategories;
            // Every field in fovList is passed as a training FOV, whether or not it gave any
            // samples.
            RTree dTree = new RTree(trainingFov, trainingData, ruleType, criteriaType, rtreeMaxDepth, numCategories, maxCategoryErrorRatio, minSplitImpurityDecrease, minLeafNodeSize);
            
            // update the reference
            recipe.Tree = dTree;

            // set the RTree parameters
            this.ConfigTabControl = new MiningRecipeParamsPanel(recipe, parallelPlot, dataLinkingEnabled);

            // A new params panel and contingency table are built from the new tree, and the Graph
            // tab with the table is brought forward.
            DisplayContingencyTable(dTree);

            VisibleMainTab = MainTab.Graph;
            SwitchChart(contingencyTable);

            return true;
        }
        
        /// <summary>
        /// Differs from the overload above in two ways: the caller's rTreeAlpha goes to the RTree
        /// where that overload passes maxCategoryErrorRatio, and allowOneSamplePerNode does not
        /// force the minimum leaf size to 1, so the panel's value is kept.
        /// </summary>
        public bool CreateRegulationTree(FieldList fovList, int rtreeMaxDepth, float rTreeAlpha, bool doFeatureSelect, bool allowOneSamplePerNode)
        {                                    
            bool labeledObjectOnly = true;
            ArrayList dataSamples = new ArrayList();            
            string dataSetName = string.Empty;
            string[] featNames = null;

            foreach (Field aField in fovList.Fields)
                GetDataSampleFromFOV(aField, labeledObjectOnly, ref dataSamples);

            if (dataSamples == null || dataSamples.Count == 0)
            {
                Msg.Error("No labeled data samples for the regulation tree creation.");
                return false;
            }

            for (int i = 0; i < fovList.Fields.Count; ++i)
            {
                featNames = GetFOVFeatures(fovList.Fields[i]);
                if (featNames != null && featNames.Length > 0)
                    break;
            }

            if (featNames == null || featNames.Length == 0)
            {
                Msg.Error("No features are available for regulation tree creation.");
                return false;
            }

            bool[] selMeasures = getMeasurementSelectionInfo(featNames, doFeatureSelect);

            RTreeDataSample[] samples = GetObjectMeasurements(dataSamples, featNames);
            if (samples == null || samples.Length == 0)
            {
                Msg.Error("No labeled data samples are available for regulation tree creation.");
                return false;
            }

            int requiredSamplesPerNode = 1;
            if (!allowOneSamplePerNode)
                requiredSamplesPerNode = 2;

            if (!validateDataSamplesCount(samples, requiredSamplesPerNode))
            {
                Msg.Error("Not enough labeled data samples are available for regulation tree creation.");
                return false;
            }

            // construct training data
            RTreeDataSet trainingData = new RTreeDataSet(samples, featNames, selMeasures, recipe.Template.GetLabelNamesWithoutNone());
            trainingData.DataSetName = dataSetName;

            int minLeafNodeSize = 0;
            int numCategories = 0;
            int minCategoryIndex = 0;
            double maxCategoryErrorRatio = 0;
            double minSplitImpurityDecrease = 0;

            RTree.RuleType_e ruleType = RTree.RuleType_e.THRESHOLDING;
            RTree.CriteriaType_e criteriaType = RTree.CriteriaType_e.Gini;
            parameterPanel.GetParameters(ref minCategoryIndex, ref numCategories, ref minLeafNodeSize, ref maxCategoryErrorRatio, ref minSplitImpurityDecrease);
            // reconstruct  dt
            ArrayList trainingFov = new ArrayList();
            foreach (Field aFov in fovList.Fields)
            {
                trainingFov.Add(aFov);
            }
            if (numCategories < trainingData.NumCategories)
                numCategories = trainingData.NumCategories;
            // rTreeAlpha takes the position of the panel's maxCategoryErrorRatio.
            RTree dTree = new RTree(trainingFov, trainingData, ruleType, criteriaType, rtreeMaxDepth, numCategories, rTreeAlpha, minSplitImpurityDecrease, minLeafNodeSize);
            
            // update the reference
            recipe.Tree = dTree;

            // set the RTree parameters
            this.ConfigTabControl = new MiningRecipeParamsPanel(recipe, parallelPlot, dataLinkingEnabled);
        
            DisplayContingencyTable(dTree);

            VisibleMainTab = MainTab.Graph;
            SwitchChart(contingencyTable);

            return true;
        }

        // validate whether there are at least required number of data samples
        // in each class category
        private bool validateDataSamplesCount(RTreeDataSample[] dataSamples, int requiredSamplesPerNode)
        {            
            // Counts samples per label. Reading, removing and re-adding the count increments it.
            // Only labels that occur are counted, so a template label with no samples never fails
            // the check. For example, labels [A, A, B] with two required give A=2 and B=1, so the
            // check returns false.
            Hashtable numSamplesOfEachCategory = new Hashtable();            
            
            foreach (RTreeDataSample aSample in dataSamples)
            {
                int inum = 0;
                if (numSamplesOfEachCategory.Contains(aSample.Label))
                {
                    inum = (int)numSamplesOfEachCategory[aSample.Label];

                    numSamplesOfEachCategory.Remove(aSample.Label);
                }
                inum++;
                numSamplesOfEachCategory.Add(aSample.Label, inum);
            }

            foreach (int count in numSamplesOfEachCategory.Values)
            {
                if (count < requiredSamplesPerNode)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the existing tree instead of starting over. This requires recipe.Tree to be
        /// non-null. When the tree holds samples with no FOV, empty samples, features or
        /// measurements do not stop the rebuild, because those samples remain. The samples tied to
        /// FOVs are replaced with fresh ones, and the tree's Alpha and weighting factors are kept.
        /// </summary>
        public bool UpdateRegulationTree(FieldList fList, int rtreeMaxDepth, bool doFeatureSelect)
        {                                    
            bool labeledObjectOnly = true;            
            ArrayList dataSamples = new ArrayList();                        
            string dataSetName = string.Empty;
            string[] featNames = null;

            // ContainsObjsWithoutFov is read before the samples are reset, so it describes the
            // tree as it was on entry.
            bool bExistObjNoFOV = recipe.Tree != null && recipe.Tree.ContainsObjsWithoutFov;
            foreach (Field aField in fList.Fields)
                GetDataSampleFromFOV(aField, labeledObjectOnly, ref dataSamples);

            if (!bExistObjNoFOV)
            {
                if (dataSamples == null || dataSamples.Count == 0)
                {
                    Msg.Error("No labeled data samples for the regulation tree creation.");
                    return false;
                }
            }

            for (int i = 0; i < fList.Fields.Count; ++i)
            {
                featNames = GetFOVFeatures(fList.Fields[i]);
                if (featNames != null && featNames.Length > 0)
                    break;
            }

            if (!bExistObjNoFOV)
            {
                if (featNames == null || featNames.Length == 0)
                {
                    Msg.Error("No features are available for regulation tree creation.");
                    return false;
                }
            }

            bool[] selMeasures = getMeasurementSelectionInfo(featNames, doFeatureSelect);

            RTreeDataSample[] samples = GetObjectMeasurements(dataSamples, featNames);

            if (!bExistObjNoFOV)
            {
                if (samples == null || samples.Length == 0)
                {
                    Msg.Error("No labeled data samples are available for regulation tree creation.");
                    return false;
                }
            }

            // update data object
            recipe.Tree.ResetDataSamplesWithFovs();
            // ResetDataSamplesWithFovs runs first, so samples from earlier FOV data are not added
            // a second time next to the fresh ones.
            recipe.Tree.AddDataSamplesToTrainingSet(samples);

            // The check covers the whole merged training set, FOV-less samples included, and needs
            // only one sample per label, which is looser than a fresh build.
            RTreeDataSample[] rtreeData = (RTreeDataSample[])recipe.Tree.TrainingDataSet.SampleDataList.ToArray(typeof(RTreeDataSample));
            if (!validateDataSamplesCount(rtreeData, 1))
            {
                Msg.Error("Not enough labeled data samples are available for regulation tree creation.");
                return false;
            }

            // construct training data
            RTreeDataSet trainingData = new RTreeDataSet(rtreeData, featNames, selMeasures, recipe.Template.GetLabelNamesWithoutNone());
            trainingData.DataSetName = dataSetName;
            
            int minLeafNodeSize = 0;
            int numCategories = 0;
            int minCategoryIndex = 0;
            double maxCategoryErrorRatio = 0;
            double minSplitImpurityDecrease = 0;
            RTree.RuleType_e ruleType = RTree.RuleType_e.THRESHOLDING;
            RTree.CriteriaType_e criteriaType = RTree.CriteriaType_e.Gini;

            parameterPanel.GetParameters(ref minCategoryIndex, ref numCategories, ref minLeafNodeSize, ref maxCategoryErrorRatio, ref minSplitImpurityDecrease);

            // reconstruct dt
            ArrayList trainingFov = new ArrayList();
            foreach (Field aFov in fList.Fields)
            {
                trainingFov.Add(aFov);
            }
            if (numCategories < trainingData.NumCategories)
                numCategories = trainingData.NumCategories;
            
            // Unlike a fresh build, the old tree's Alpha, weighting flag and weighting factors
            // carry over into the rebuilt tree.
            RTree dTree = new RTree(trainingFov, trainingData, ruleType, criteriaType, rtreeMaxDepth, numCategories, recipe.Tree.Alpha, minSplitImpurityDecrease, minLeafNodeSize, recipe.Tree.ApplyWeightingFactors, recipe.Tree.WeightingFactors);

            // update the reference
            recipe.Tree = dTree;

            this.ConfigTabControl = new MiningRecipeParamsPanel(recipe, parallelPlot, dataLinkingEnabled);
            
            DisplayContingencyTable(dTree);

            VisibleMainTab = MainTab.Graph;
            SwitchChart(contingencyTable);

            return true;
        }

        /// <summary>
        /// Returns null for no features. Otherwise every feature starts as selected. With an
        /// existing tree, a feature stays selected only when the previous data set had it selected,
        /// so features new to this run start unselected. With doFeatureSelect, the dialog's table
        /// then replaces the mask completely.
        /// </summary>
        private bool[] getMeasurementSelectionInfo(string[] features, bool doFeatureSelect)
        {
            if (features == null || features.Length == 0)
                return null;

            int i = 0;
            bool[] selMeasures = new bool[features.Length];
            for (i = 0; i < selMeasures.Length; ++i)
                selMeasures[i] = true;

            // set the previous selections
            if (recipe != null && recipe.Tree != null && recipe.Tree.TrainingDataSet != null)
            {
                // construct hashtable for the previous selections
                Hashtable hash = new Hashtable();
                string[] prevKeys = recipe.Tree.TrainingDataSet.GetFeatureNames();
                // The previous selection is trusted only when the names, the feature count and the
                // mask length all agree. If they do not, the lookup stays empty and every feature
                // ends up unselected.
                if (prevKeys.Length == recipe.Tree.TrainingDataSet.NumFeatures && prevKeys.Length == recipe.Tree.TrainingDataSet.SelectedFeatures.Length)
                {
                    for (i = 0; i < recipe.Tree.TrainingDataSet.NumFeatures; ++i)
                        hash[prevKeys[i]] = recipe.Tree.TrainingDataSet.SelectedFeatures[i];
                }

                for (i = 0; i < selMeasures.Length; ++i)
                {            
                    // For example, if the previous names are [Area, Perimeter] with masks [true,
                    // false], then [Area, Perimeter, Intensity] gives [true, false, false].
                    if (hash[features[i]] == null || ((bool)hash[features[i]] == false))
                        selMeasures[i] = false;
                }
            }

            if (!doFeatureSelect)
            {
                return selMeasures;
            }
            
            FeatureSelectionForm form = new FeatureSelectionForm(features, selMeasures);
            form.ShowDialog();
            Hashtable selTable = form.GetFeatureSelectionTable();
            // When the dialog returns no table, the mask built from the previous selection is
            // returned unchanged.
            if (selTable == null)
                return selMeasures;
            form.Dispose();

            // Any feature that is missing from the dialog's table or set to false there ends up
            // unselected.
            for (i = 0; i < features.Length; ++i)
                selMeasures[i] = true;

            for (i = 0; i < features.Length; ++i)
            {
                if (selTable[features[i]] == null || ((bool)selTable[features[i]] == false))
                    selMeasures[i] = false;
            }
                                                             
            return selMeasures;
        }
        
        /// <summary>
        /// Applies the tree to the training FOVs it was built from, and only when the first entry
        /// is a Field. The feature lists must agree across all of them. The per-category subsets
        /// are regenerated, labeling mode is switched off, and object coloring is reset to none.
        /// </summary>
        public void ApplyRegulationTree()
        {
            if (recipe.Tree == null)
                return;

            RTree dTree = recipe.Tree;
            ArrayList selDataObjects = dTree.TrainingDataSource;
            bool bIsFOV = true;
            if (selDataObjects[0] is Field)
                bIsFOV = true;
            else            
                return;
            

            if (!this.checkAvailableFeatures(selDataObjects, bIsFOV))
                return;

            if (colorBySubsetControl != null)
                colorBySubsetControl.ClearAll();

            // apply decision tree on the object set
            if (bIsFOV)
            {
                // apply decision tree
                ApplyRTreeOnFOVs(selDataObjects, dTree, true);               
            }

            // change the lock icon to unlock icon(for measurements)
            if (TogglePerformLabelingSelected)
                TogglePerformLabelingSelected = false;
            SetObjectColoring(ObjectColoringMode.None, true);
        }

        /// <summary>
        /// Every field must report a feature list with the same count as the first field, and each
        /// of its names must appear in the first field's list. For example, [Area, Perimeter]
        /// against [Area, Intensity] fails on the names. A non-FOV input, or a field whose list
        /// cannot be read, returns false.
        /// </summary>
        private bool checkAvailableFeatures(ArrayList selDataObjects, bool isFOV)
        {
            // check available features
            if (selDataObjects == null)
                return false;
                        
            Field fov0;
            List<string> feat1;
            Field fovi;
            List<string> feati;
            int j;

            if (isFOV)
            {
                fov0 = (Field)selDataObjects[0];
                feat1 = new List<string>();
                if (!MainGUI.FieldData.GetFOVFeatureList(fov0, ref feat1))
                    return false;
               
                fovi = null;

                foreach (IModel model in selDataObjects)
                {
                    fovi = (Field)model;

                    feati = new List<string>();
                    if (!MainGUI.FieldData.GetFOVFeatureList(fovi, ref feati))
                        return false;

                    if (feati.Count != feat1.Count)
                    {
                        Msg.Error("Field (" + fov0.Name + ") and Field (" + fovi.Name + ") have different number of calculated features (" + feat1.Count + ":" + feati.Count + ").");
                        return false;
                    }

                    // check feature names
                    for (j = 0; j < feati.Count; ++j)
                    {
                        if (!feat1.Contains(feati[j]))
                        {
                            Msg.Error("Field (" + fov0.Name + ") and Field (" + fovi.Name + ") have different calculated features.");
                            return false;
                        }
                    }
                }                
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Every primary object is gathered, labeled or not, and measured with the first field's
        /// feature names, whose count must equal the tree's feature count. The tree classifies the
        /// objects and they are grouped by classified category. When makeSubset is true, each
        /// category becomes a subset named after its label, tagged with the recipe ID and imported.
        /// Finally every view of each field is refreshed.
        /// </summary>
        private bool ApplyRTreeOnFOVs(ArrayList selDataObjects, RTree theRTree, bool makeSubset)
        {      
            // gather samples and get classified label for each sample
            int nTotalSamples = 0;
            int i = 0;                        
            bool labeledObjectOnly = false;           
            ArrayList allDataSamples = new ArrayList();
            foreach (IModel model in selDataObjects)
            {
                ArrayList fovSamples = new ArrayList();
                Field aFOV = (Field)model;
                GetDataSampleFromFOV(aFOV, labeledObjectOnly, ref fovSamples);            
                nTotalSamples += fovSamples.Count;
                allDataSamples.AddRange(fovSamples);
            }
            if (nTotalSamples == 0)
            {
                Msg.Error("The selected Field(s) do not contain any data objects.");
                return false;
            }

            // ClassifiedCategory is used directly as an index, so the tree must return categories
            // in the range 0 to NumCategories-1.
            ArrayList[] subsetObjects = new ArrayList[theRTree.TrainingDataSet.NumCategories];
            if (makeSubset)
            {
                for(i = 0; i < theRTree.TrainingDataSet.NumCategories; ++i)
                    subsetObjects[i] = new ArrayList();
            }
            Field firstFOV = (Field)selDataObjects[0];
            string[] featNames = GetFOVFeatures(firstFOV);
            if (featNames == null || featNames.Length == 0)
            {
                Msg.Error("No features are available to apply the regulation tree.");
                return false;
            }

            // Only the feature count is compared here, not the names; the names themselves are
            // checked by checkAvailableFeatures.
            if (theRTree.TrainingDataSet.NumFeatures != featNames.Length)
            {
                Msg.Error("Number of available features (" + featNames.Length + ") does not match number of used features (" + theRTree.TrainingDataSet.NumFeatures + ") of the regulation tree.");
                return false;
            }
            RTreeDataSample[] samples = GetObjectMeasurements(allDataSamples, featNames);
            if (samples == null)
            {
                Msg.Error("No features are available for selected FOVs.");
                return false;
            }

            if (samples.Length > 0)
            {
                // The data set takes the tree's category range and count, so classified categories
                // line up with the training labels and the subset array.
                RTreeDataSet rtreeData = new RTreeDataSet(samples, featNames, theRTree.TrainingDataSet.MinCategoryIndex, theRTree.TrainingDataSet.MaxCategoryIndex, theRTree.TrainingDataSet.NumCategories);
                theRTree.ApplyRTreeOnDataSet(rtreeData);
                if (makeSubset)
                {
                    for (i = 0; i < rtreeData.NumSamples; ++i)
                    {
                        RTreeDataSample aDataSample = rtreeData[i];
                        subsetObjects[aDataSample.ClassifiedCategory].Add(aDataSample.ObjectID);
                    }
                }
            }
            if (makeSubset)
            {
                for (i = 0; i < theRTree.TrainingDataSet.NumCategories; ++i)
                {
                    // Object IDs are resolved back to features through the object manager; the
                    // HashSet drops duplicate features.
                    HashSet<Feature> aSubset = new HashSet<Feature>();
                    foreach (Guid objectId in subsetObjects[i])
                    {
                        Feature feat = MainGUI.ObjectManager.Instance.GetObject(typeof(Feature), objectId) as Feature;
                        aSubset.Add(feat);
                    }

                    // A category can produce an empty subset; one subset is still imported for
                    // every category.
                    Subset subset = new Subset(aSubset);
                    subset.Name = theRTree.TrainingDataSet.LabelNames[i];
                    subset.Tags[ "DecisionRecipe" ] = recipe.ID;
                    MainGUI.ObjectManager.Instance.Import(subset);
                    // The data controls and object colors are rebuilt after each import, not once
                    // at the end, so they are rebuilt once per category.
                    InitDataControls();
                    InitObjectColors();
                }              
            }

            // Every view of each applied field is redrawn so that its objects show the new
            // subsets.
            foreach (IModel aModel in selDataObjects)
            {
                IView[] vs = MainGUI.ViewManager.Instance.GetViews(aModel);
                if (vs != null)
                {
                    for (int j = 0; j < vs.Length; ++j)
                    {
                        IView aView = vs[j];
                        if (aView != null) aView.UpdateView();
                    }
                }
            }

            return true;
        }
        #endregion

        #region Chart placement
       
        /// <summary>
        /// The charts corner is made active before the control is switched, so the chart that was
        /// asked for becomes visible.
        /// </summary>
        protected void SwitchChart(Control theChart)
        {
            ActiveCornerControl = RecognitionFrame.CornerControl.Charts;
            chartsControl.SwitchControl(theChart);
        }

        /// <summary>
        /// The parallel plot is shown even when no tree plot exists; in that case the method
        /// returns false without drawing.
        /// </summary>
        public bool DisplayParallelCoordinatePlot()
        {
            SwitchChart(parallelPlot);
            if (rtreePlotPanel != null)
            {
                return rtreePlotPanel.DisplayParallelCoordinatePlot();
            }
            return false;
        }
        #endregion

        #region Contingency Table member function
        /// <summary>
        /// The table shows the tree's contingency counts with its category count and label names.
        /// The pruning and editing commands call this after changing the tree so the table stays in
        /// step.
        /// </summary>
        private void DisplayContingencyTable(RTree rtree)
        {
            contingencyTable.displayContingencyTable(rtree.ContingencyTable, rtree.TrainingDataSet.NumCategories,rtree.TrainingDataSet.LabelNames);
        }
        #endregion  

        #region member functions
        /// <summary>
        /// Returns null while data linking is off. The tree builders treat null as having no
        /// samples, and ApplyRTreeOnFOVs reports it as having no features.
        /// </summary>
        private RTreeDataSample[] GetObjectMeasurements(System.Collections.ArrayList dataSamples, string[] feats)
        {
            if (!dataLinkingEnabled)
                return null;

            return Utility.DecisionData.GetObjectMeasurements(dataSamples, feats, recipe);
        }

        /// <summary>
        /// Returns null while data linking is off, so the loops that look for features move on to
        /// the next field.
        /// </summary>
        private string[] GetFOVFeatures(Field fov)
        {            
            if (!dataLinkingEnabled)
                return null;

            return MainGUI.FieldData.GetFOVFeatures(fov);
        }

        /// <summary>
        /// Walks each trajectory through its Successor links and stops at the first point that is
        /// not a trajectory head. That point's measures, with the unsuitable trajectory features
        /// removed, are appended to featList, which is not cleared first. With no trajectories, no
        /// such point, or no measures, an error is shown and false is returned.
        /// </summary>
        private bool GetFOVTrackPtFeatureList(Field fov, ref List<string> featList)
        {
            if (fov == null || featList == null || !dataLinkingEnabled)
                return false;

            ICollection<Feature> trackPtCollection = fov.GetTrajectories();
            if (trackPtCollection == null || trackPtCollection.Count == 0)
            {
                Msg.Error("No track point available for FOV (" + fov.Name + ").");
                return false;
            }

            Feature pointFeature = null;
            Feature trackPt = null;
            bool trackheadfound = false;
            foreach (Feature head in trackPtCollection)
            {
                pointFeature = head;
                // The walk starts at each trajectory head. A chain that holds only head points
                // ends without a match, and the search moves to the next trajectory.
                while (pointFeature != null)
                {
                    if (!pointFeature.IsTrajectoryHead)
                    {
                        trackPt = pointFeature;
                        trackheadfound = true;
                        break;
                    }
                    pointFeature = pointFeature.Successor;
                }
                if (trackheadfound)
                    break;   
            }

            if (trackPt == null)
            {
                Msg.Error(string.Format("No valid trajectory available for FOV ({0}).", fov.Name));
                return false;
            }
                        
            string[] features = DataManager.Instance.GetAllMeasures(trackPt);
            if (features.Length <= 0)
            {                
                Msg.Error(string.Format("No track point features available for Field ({0}).", fov.Name));
                return false;
            }

            featList.AddRange(features);
            MainGUI.FieldManagement.RemoveUnsuitableTrajectoryFeatures(ref featList);
            return true;
        }

        #endregion
                        
        #region event handler
             
        /// <summary>
        /// Overrides the base with nothing, so this frame sets up no plots of its own here.
        /// </summary>
        protected override void InitPlots()
        {
        }

        /// <summary>
        /// Appends each object carrying a non-null "PrimaryObject" tag; when labeledObjectOnly is
        /// set, the object must also have a decision label. Returns false only when the guard
        /// fails. A field with no label manager contributes nothing but still returns true. Each
        /// object in the field is cast to Feature.
        /// </summary>
        private bool GetDataSampleFromFOV(Field fov, bool labeledObjectOnly, ref ArrayList dataSamples)
        {
            if (dataSamples == null || !dataLinkingEnabled || fov == null || fov.Objects == null || fov.Objects.Count == 0)
                return false;

            ObjectLabelManager aLabelManager = DataManager.Instance.GetDecisionLabelManager(fov);
            if (aLabelManager != null)
            {
                bool bPrimaryObject;
                foreach (Feature aFeature in fov.Objects)
                {
                    bPrimaryObject = !(aFeature.Tags["PrimaryObject"] == null);
                    if (bPrimaryObject)
                    {
                        if (!labeledObjectOnly || aLabelManager.GetLabel(aFeature) != null)
                        {
                            dataSamples.Add(aFeature);
                        }
                    }
                }
            }
            return true;
        }
        #endregion

        #region /// Traversal Decsion Tree functions for charts of parallel plot and node slideshow
        
        /// <summary>
        /// Removes the context menu handlers that AddEventHandlers attached. The menu is shared, so
        /// a closed frame no longer receives its clicks.
        /// </summary>
        private void MiningRecipeFrame_FormClosed(object sender, FormClosedEventArgs e)
        {
            BaseItem decisionContextMenu = MainGUI.DotNetBar.ToolBarAndMenuManager.Instance.GetContextMenu("RTreeContextMenu") as BaseItem;
            if (decisionContextMenu != null)
            {
                decisionContextMenu.SubItems["DisplayContingencyTable#Enable:i#Handle:e{CyriRex}"].Click -= OnDisplayContingencyClick;
                decisionContextMenu.SubItems["DisplayNodeSamples#Enable:i#Handle:e{CyriRex}"].Click -= OnDisplayParallelPlotClick;
            }
            ValbeVio.MainGUI.MainForm.Instance.SVCellObjectExplorer.ResetControlTab(this);
        }
        /// <summary>
        /// Without a recipe the title shows only "Decision Procedure"; otherwise the recipe name is
        /// appended after a dash.
        /// </summary>
        public override void UpdateTitle()
        {
            if (recipe == null)
            {
                Text = "Decision Procedure";
                return;
            }

            Text = "Decision Procedure - " + recipe.Name;
        }

        // Brings to top window via FENDEVO tree browser
        protected override void OnActivated(EventArgs e)
        {
            // Activating the frame selects its recipe in the explorer's recipe tree, so the tree
            // follows the active window.
            ValbeVio.MainGUI.MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.SelectedObject = recipe;
            base.OnActivated(e);
        }
         
        // prune child nodes (sub-tree)
        public void PruneChildNodes()
        {
            // Each editing command works through the tree plot and then redraws the contingency
            // table from recipe.Tree. Without a config panel they all do nothing.
            if (rtreePlotPanel != null)
            {
                rtreePlotPanel.PruneChildNodes();
                DisplayContingencyTable(recipe.Tree);
            }
        }

        // recover all sub-nodes of the selected node
        public void RecoverAllSubNodes()
        {
            if (rtreePlotPanel != null)
            {
                rtreePlotPanel.RecoverAllSubNodes();
                DisplayContingencyTable(recipe.Tree);
            }
        }
        
        // recover childs only
        public void RecoverChildNodes()
        {
            if (rtreePlotPanel != null)
            {
                rtreePlotPanel.RecoverChildNodes();
                DisplayContingencyTable(recipe.Tree);
            }
        }

        /// <summary>
        /// Only redraws the plotted tree; the contingency table is not rebuilt.
        /// </summary>
        public void DisplayTree()
        {
            if (rtreePlotPanel != null)
            {
                rtreePlotPanel.DisplayTree();
            }
        }

        // prune fully grown tree, threshold value is determined by user
        public void AutoPrune()
        {
            if (rtreePlotPanel != null)
            {
                rtreePlotPanel.AutoPrune();
                DisplayContingencyTable(recipe.Tree);
            }
        }
        // After user verficiation, remove selected pruened nodes
        public void RemovePrunedNodes()
        {
            // Unlike the other edit commands, this one does not rebuild the contingency table.
            if (rtreePlotPanel != null)
            {
                rtreePlotPanel.RemovePrunedNodes();
            }
        }

        public void RecoverAllNodes()
        {
            if (rtreePlotPanel != null)
            {
                rtreePlotPanel.RecoverAllNodes();
                DisplayContingencyTable(recipe.Tree);
            }
        }

        public void ChangeNodeCategory()
        {
            if (rtreePlotPanel != null)
            {
                rtreePlotPanel.ChangeNodeCategory();
                DisplayContingencyTable(recipe.Tree);
            }
        }

        /// <summary>
        /// The flag is always set, but the user controls are restricted only when a
        /// MiningRecipeParamsPanel already exists.
        /// </summary>
        public void SetWizardMode()
        {
            this.isWizardMode = true;

            if (this.ConfigTabControl is MiningRecipeParamsPanel)
            {
                MiningRecipeParamsPanel miningParamsPanel = this.ConfigTabControl as MiningRecipeParamsPanel;
                miningParamsPanel.RestrictUserControls();
            }
        }

        /// <summary>
        /// Gathers the labeled samples from FList, converts them to classifier data over the
        /// measure names in sorted order, and groups them into classes keyed by template label
        /// index. The classifier is trained with fixed parameters, and on success it is stored on
        /// the recipe with those measure names. Any training failure shows an error and returns
        /// false, leaving the recipe unchanged.
        /// </summary>
        public bool TeachMLClassifier(ClassifierTypes classifierType)
        {
            if (FList.Fields.Count == 0)
                return false;

            Dictionary<int, Class> classes = new Dictionary<int, Class>();
            Class aClassifierClass;
            int iCategory;

            // set classification labels
            foreach (ObjectLabel aLabel in labelMgrControl.Labels)
            {
                aClassifierClass = new Class(aLabel.Name);
                // Without a recipe template every label gets index 0, so each label overwrites the
                // previous one and only the last remains.
                iCategory = (recipe == null || recipe.Template == null) ? 0 : recipe.Template.GetLabelIndex(aLabel.Name);
                classes[iCategory] = aClassifierClass;
            }

            // get measurement features
            string[] measures = null;
            for (int i = 0; i < FList.Fields.Count; ++i)
            {
                measures = GetFOVFeatures(FList.Fields[i]);
                if (measures != null && measures.Length > 0)
                    break;
            }

            if (measures == null || measures.Length == 0)
            {
                Msg.Error("No features are available for classifier training.");
                return false;
            }

            // The names are sorted so the data columns and the names given to SetMLClassifier
            // follow the same order.
            Array.Sort<string>(measures);

            // get samples
            bool labeledObjectOnly = true;
            ArrayList dataSamples = new ArrayList();
            foreach (Field aField in FList.Fields)
            {
                GetDataSampleFromFOV(aField, labeledObjectOnly, ref dataSamples);
            }            

            Data[] dataList = Utility.DecisionData.ConvertSamplesToMLData(dataSamples, measures, recipe);
            int classLabel;
            foreach (Data data in dataList)
            {
                // Each data item goes to the class whose key equals its Truth value, so Truth has
                // to be a template label index that was filled in above.
                classLabel = data.Truth;
                classes[classLabel].AddData(data);
            }

            // define classifier
            Classifier cifr = new Classifier();

            // set parameters
            Parameters prm = new Parameters();
            // Fixed settings: at most 60 trees, a depth of at most 24, and a target error rate of
            // 0.0001.
            prm.MaximumTrees = 60;
            prm.MaximumTreeDepth = 24;
            prm.DesiredErrorRate = (float)0.0001;

            cifr.SetParameters(prm);
            cifr.ClassifierType = classifierType;

            // Keys are visited from 0 to Count-1, and classes with no samples are skipped. For
            // example, three labels at indices 0, 1 and 2 with samples only in 0 and 2 add two
            // classes.
            for (int i = 0; i < classes.Count; ++i)
            {
                if (classes[i] == null || classes[i].TotalSamples < 1)
                    continue;

                cifr.AddClass(classes[i]);
            }

            // train
            try
            {
                // Any exception from training becomes a message that suggests too few labeled
                // samples.
                cifr.Train();
            }
            catch (Exception)
            {
                Msg.Error("Failed to train classifier.  Possibly not enough labeled training samples.");
                return false;
            }

            // A training run that returns normally without reaching the trained state is also
            // rejected.
            if (!cifr.IsTrained)
            {
                Msg.Error("Failed to train classifier.");
                return false;
            }

            // trained
            recipe.SetMLClassifier(cifr, measures);

            return true;
        }


        /// <summary>
        /// Writes a CSV table for the labeled primary objects. The header row is "Classification"
        /// followed by the sorted measure names, and each object gets one row with its label name
        /// and its values. Returns false when there are no samples, when no field has measurements,
        /// or when the user cancels the save dialog.
        /// </summary>
        public bool ExportTrainingData()
        {
            if (FList == null)
                return false;

            
            bool labeledObjectOnly = true;
            ArrayList dataSamples = new ArrayList();
            foreach (Field aField in FList.Fields)
            {
                GetDataSampleFromFOV(aField, labeledObjectOnly, ref dataSamples);
            }

            if (ArrayUtil.IsNullOrEmpty(dataSamples))
            {
                MessageBox.Show("The training dataset is empty; there are no labeled objects.");
                return false;
            }

            // get measurement features
            string[] measures = null;
            for (int i = 0; i < FList.Fields.Count; ++i)
            {
                measures = GetFOVFeatures(FList.Fields[i]);
                if (measures != null && measures.Length > 0)
                    break;
            }

            if (measures == null || measures.Length == 0)
            {
                MessageBox.Show("The training objects do not have any measurements.");
                return false;
            }

            Array.Sort<string>(measures);
          
            // get csv file path
            string filePath = null;
            // The default file name is the recipe name with "_data" appended; cancelling the
            // dialog returns false without writing.
            if (!CoreModule.AskToSave("Export to", "CSV", "csv", recipe.Name + "_data", out filePath))
                return false;

            Dictionary<int, Class> classes = new Dictionary<int,Class>();
            Class aClassifierClass;
            int iCategory;

            // set classification labels
            foreach (ObjectLabel label in labelMgrControl.Labels)
            {
                aClassifierClass = new Class(label.Name);
                iCategory = (recipe == null || recipe.Template == null) ? 0 : recipe.Template.GetLabelIndex(label.Name);                
                classes[iCategory] = aClassifierClass;
            }
            
            // One column is added for the label and one row for the header. For example, 2
            // measures and 3 samples give a 4 by 3 table.
            int colms = measures.Length + 1;
            int rows = dataSamples.Count + 1;
            string[,] table = new string[ rows, colms ];

            table[0,0] = "Classification";
            for (int i = 0; i < measures.Length; ++i)
                table[0, i+1] = measures[i];

            int iSample = 1;
            double[] pfaMeasures;
            Field aFov;
            ObjectLabelManager labelMgr;
            ObjectLabel aLabel;
            foreach (Feature feat in dataSamples)
            {
                pfaMeasures = DataManager.Instance.GetValues(measures, feat);
                // Each feature's own field is used to find the label manager, so samples from
                // different fields take their labels from their own field.
                aFov = ((FourDimensional)feat).Field;
                labelMgr = DataManager.Instance.GetDecisionLabelManager(aFov);
                aLabel = (labelMgr == null) ? null : labelMgr.GetLabel(feat);

                table[ iSample, 0 ] = aLabel.Name;
                // Values are written with five decimals; for example, 3.14159265 becomes
                // "3.14159".
                for (int j = 0; j < pfaMeasures.Length; ++j)
                    table[ iSample, j + 1 ] = pfaMeasures[ j ].ToString( "0.00000" );

                ++iSample;
            }

            TableUtil.WriteCsv(table, filePath);
            return true;
        }

        #endregion

        /// <summary>
        /// Detaching from ObjectUpdated on dispose keeps the recipe from calling UpdateView on a
        /// frame that has been disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing && recipe != null)
                recipe.ObjectUpdated -= new EventHandler(HandleObjectUpdated);
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the designer sizes of the inherited dock sites and main panel, and hooks FormClosed
        /// to remove the context menu handlers when the frame closes.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MiningRecipeFrame));
            this.mainPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // barBottomDockSite
            // 
            this.barBottomDockSite.Location = new System.Drawing.Point(0, 363);
            this.barBottomDockSite.Size = new System.Drawing.Size(390, 19);
            // 
            // barLeftDockSite
            // 
            this.barLeftDockSite.Location = new System.Drawing.Point(0, 27);
            this.barLeftDockSite.Size = new System.Drawing.Size(0, 336);
            // 
            // barRightDockSite
            // 
            this.barRightDockSite.Location = new System.Drawing.Point(390, 27);
            this.barRightDockSite.Size = new System.Drawing.Size(0, 336);
            // 
            // barTopDockSite
            // 
            this.barTopDockSite.Size = new System.Drawing.Size(390, 27);
            // 
            // mainPanel
            // 
            this.mainPanel.Location = new System.Drawing.Point(0, 27);
            this.mainPanel.Size = new System.Drawing.Size(390, 336);
            // 
            // MiningRecipeFrame
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(390, 382);
            this.Name = "MiningRecipeFrame";
            this.Text = "MiningRecipeFrame";
            this.mainPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MiningRecipeFrame_FormClosed);
        }
    }
}
