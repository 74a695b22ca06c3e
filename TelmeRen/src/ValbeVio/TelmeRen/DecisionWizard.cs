/*
 * Runs a five-page wizard that builds a new DecisionRecipe or updates an existing one. The user
 * picks images that contain objects, defines category labels, labels objects in a recipe frame,
 * and teaches either the RTree or a machine-learning classifier, with an optional advanced page
 * before finishing. Shared state is the DecisionModel plus two MDI frames: userFovFrame shows the
 * chosen images and dRecipeFrame shows the recipe's training data, and ActiveFrame switches
 * between them. InitializeComponent leaves every page's NextPage and PreviousPage null, so each
 * NextClick handler sets the next page's route at runtime, and the FreezeScreen calls made there
 * are matched by UnFreezeScreen in the next page's PageLoad. The Cancel button and the closing of
 * either frame all lead to HandleCancelClick, which discards a new teaching recipe or restores an
 * updated recipe from its snapshot.
 */
using SVCell.TelmeRen;
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using DravoNia.Utility;
using DravoNia.Recipe;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Mining.RTree.Objects;
using DRAREMEX;
using MachineLearningWrapper = DRAREMEX.MachineLearningWrapper;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.CyriRex;
using SVCell.CyriRex.Recipes;
using SVCell.CyriRex.Views;
using ValbeVio.TelmeRen.Models;
using ValbeVio.MainGUI.Controls;

namespace ValbeVio.TelmeRen
{
    [Spec(2650)]
    public partial class DecisionWizard : TelmeRenUserControl
    {
        /// <summary>
        /// Static, so every wizard instance shares it; the handlers below use it for warning
        /// dialogs and errors when no data samples are present.
        /// </summary>
        internal static LogMessenger Msg = new LogMessenger("Decision Wizard");
        /// <summary>
        /// PrepareWelcome places this text on the welcome page in a label that fills the page.
        /// </summary>
        private const string WELCOME_TEXT = "Welcome to the Decision Wizard! In the "
            + "following pages you will create a procedure to automatically label "
            + "image objects. Please note that you can only teach this procedure "
            + "using images that contain objects. \n\nClick next to select your teaching images.";

        // Input Data and Model
        private DecisionModel Model { get; set; }

        //Common
        public override WizardMode Mode { get { return this.Model.Mode; } }
        /// <summary>
        /// Reads the viewer of the frame that ActiveFrame last chose, so it is valid only after
        /// displayDataInRFrame or showRecipeFrame has set activeFrame; before that, activeFrame is
        /// null.
        /// </summary>
        public override FieldViewer Viewer
        {
            get { return this.activeFrame.Viewer; }
        }

        /// <summary>
        /// The setter accepts only the two frames this wizard owns. Any other value leaves
        /// activeFrame unchanged, but when a frame is already active the main form's MDI child is
        /// still set to the value that was passed.
        /// </summary>
        public RecognitionFrame ActiveFrame
        {
            get { return this.activeFrame; }
            set
            {
                // Frames are matched by reference, and the extra null check stops a null value
                // from matching a frame field that has not been created yet.
                if (value == dRecipeFrame && dRecipeFrame != null)
                {
                    this.activeFrame = this.dRecipeFrame;
                }
                else if (value == userFovFrame && userFovFrame != null)
                {
                    this.activeFrame = this.userFovFrame;
                }

                if (this.activeFrame != null)
                {
                    // Brings the chosen frame above the other MDI child, so the user sees the
                    // frame the current page works with.
                    this.activeFrame.BringToFront();
                    MainForm.Instance.ActiveMdiChild = value;
                }
            }
        }
        /// <summary>
        /// Null until the first frame is shown; Viewer and every handler that calls
        /// ActiveFrame.Gallery depend on it being set.
        /// </summary>
        private RecognitionFrame activeFrame;

        //Autolabler specific
        private bool updateClassifierSelection;
        /// <summary>
        /// Shows the images chosen for teaching. displayDataInRFrame creates it on first use, and
        /// ClosingOperation closes it with its closing handler removed.
        /// </summary>
        private RecognitionFrame userFovFrame;
        /// <summary>
        /// Bound to the recipe. showRecipeFrame creates it once and every later page reuses it, so
        /// most handlers below dereference it without a null check.
        /// </summary>
        private MiningRecipeFrame dRecipeFrame;
        /// <summary>
        /// When the welcome page goes straight to the update options, this data is removed from
        /// ObjectManager and the field is cleared.
        /// </summary>
        private FieldList userData;

        private List<Label> labelColl;
        private List<TextBox> textBoxColl;

        /// <summary>
        /// Index of the last selected row in a label grid. HandleSelectedLabelChanged records it
        /// and updateLabelManager reselects it; it starts at 0, so the first row is selected on the
        /// first load.
        /// </summary>
        private int selectedLabelRow;


        /////////////////////////////////////////
        // CONSTRUCTORS
        /////////////////////////////////////////

        public DecisionWizard()
        {
            // Must run first, because every control the rest of the constructor touches is created
            // here.
            InitializeComponent();

            // The recipe stays null until InitWithRecipe runs, and the page handlers dereference
            // Model.Recipe throughout, so a wizard built with this constructor needs
            // InitWithRecipe before it is navigated.
            this.Model = new DecisionModel();
            this.Model.Recipe = null;
            this.Model.Manager = ObjectManager.Instance;
            this.Model.Form = MainForm.Instance;

            // Replaces the resource image set in InitializeComponent; the picture box appears in
            // the banner only when the config check there adds it.
            pictureBox1.Image = GlobalInfo.AppImage;
            pictureBox1.BorderStyle = BorderStyle.None;

            // Advanced options can be reached only under the support licence, matching the way
            // InitializeComponent hides the classifier selector and the export and save buttons
            // without it.
            this.buttonAdvOpts.Visible = Settings.IsSupportLicensed;
            this.buttonAdvOpts.Enabled = Settings.IsSupportLicensed;

            wizardControl.BeforeBack += HandleBeforeBackClick;
            wizardControl.BeforeNext += HandleBeforeNextClick;

            // Help opens a chapter chosen from the current page's name; see HandleHelpClick.
            this.wizardControl.Help += HandleHelpClick;

            // Builds the welcome content once; it is not rebuilt when the user comes back to the
            // page.
            this.PrepareWelcome();
        }
        /// <summary>
        /// Runs the whole parameterless setup through this(), then loads the recipe.
        /// </summary>
        public DecisionWizard(DecisionRecipe recipe)
            : this()
        {
            InitWithRecipe(recipe);
        }

        public void InitWithRecipe(DecisionRecipe recipe)
        {
            // The model derives Mode and Recipe from this recipe, and everything below reads
            // Model.Recipe, so this call must come first.
            this.Model.RecipeInitiation(recipe);

            // The weight panel stays hidden until updateLabelWeightControl finds a tree with
            // weighting rows to show.
            this.epAdjLabelWeight.Expanded = false; this.epAdjLabelWeight.Visible = false;
            this.updateLabelWeightControl();

            // Both editing panels start collapsed; PageMainUpdateOptions_PageLoad expands them
            // again when that page loads.
            this.epEditImage.Expanded = false;
            this.epEditLabel.Expanded = false;

            // Copies the recipe's output options into the advanced checkboxes; saveButton_Click
            // writes them back on finish and whenever the advanced page is left.
            createLabelMaskCheckBox.Checked = this.Model.Recipe.MakeLabeledMask;
            createSubsetCheckBox.Checked = this.Model.Recipe.MakeSubsets;
            deleteObjectsCheckBox.Checked = this.Model.Recipe.DeleteObjects;
            createLocationMapCheckBox.Checked = this.Model.Recipe.MakeLocationMap;

            // Tree settings exist only once a tree has been taught, so a new recipe keeps the
            // control defaults. NumericUpDown throws ArgumentOutOfRangeException if a stored depth
            // or Alpha lies outside the control's Minimum and Maximum.
            if (this.Model.Recipe.Tree != null)
            {
                treeDepthUpDown.Value = this.Model.Recipe.Tree.MaxDepth;
                // The value handlers are already attached here, so this assignment runs through
                // advOpt_alphaNumericUpDown_ValueChanged into the weight control and back into
                // Tree.Alpha with the same value.
                advOpts_alphaNumericUpDown.Value = (decimal)this.Model.Recipe.Tree.Alpha;
                // Raises cbAlphaValue_CheckedChanged, which copies the state to the weight
                // control's checkbox, writes ApplyWeightingFactors back to the tree and enables or
                // disables the Alpha input to match.
                cbAlphaValue.Checked = this.Model.Recipe.Tree.ApplyWeightingFactors;
            }

            // Loading the original training data is offered only in update mode, and only when the
            // recipe's FovList is null or empty.
            buttonLoadOriginalTrainingData.Enabled = (this.Model.Mode == WizardMode.UpdateMode
                && (this.Model.Recipe.FovList == null || this.Model.Recipe.FovList == null
                || this.Model.Recipe.FovList.Count == 0));
            // The caption is enabled or disabled together with its button.
            labelLoadOriginalTrainingData.Enabled = buttonLoadOriginalTrainingData.Enabled;

        }

        /// <summary>
        /// Fills the weight grid from the recipe's tree only once, while the grid is still empty,
        /// with the three handlers detached so that filling the controls does not write back into
        /// the tree. For example, a tree with LabelNames {A, B} and WeightingFactors {1, 2.5} gives
        /// the rows "A"/"1.0" and "B"/"2.5". Because every call removes and then re-adds each
        /// handler, repeated calls leave exactly one subscription of each.
        /// </summary>
        private void updateLabelWeightControl()
        {
            this.adjustLabelWeightsControl.AdjustWeightsDataGridView.CellEndEdit -= adjustWeightsDataGridView_CellEndEdit;
            this.adjustLabelWeightsControl.AdjustWeightsCheckBox.CheckedChanged -= adjustWeightsCheckBox_CheckedChanged;
            this.adjustLabelWeightsControl.AlphaNumericUpDown.ValueChanged -= alphaNumericUpDown_ValueChanged;

            // The Rows.Count == 0 test makes this a one-time fill, so later calls keep whatever
            // the user has already edited in the grid.
            if (this.Model.Recipe.Tree != null && this.adjustLabelWeightsControl.AdjustWeightsDataGridView.Rows.Count == 0)
            {
                this.adjustLabelWeightsControl.AlphaNumericUpDown.Value = (decimal)this.Model.Recipe.Tree.Alpha;
                this.adjustLabelWeightsControl.AdjustWeightsCheckBox.Checked = this.Model.Recipe.Tree.ApplyWeightingFactors;
                this.adjustLabelWeightsControl.AdjustWeightsDataGridView.Rows.Clear();
                // Rows.Add(count) creates that many empty rows in one call. LabelNames is read
                // with the same row index, so it must be at least as long as WeightingFactors.
                this.adjustLabelWeightsControl.AdjustWeightsDataGridView.Rows.Add(this.Model.Recipe.Tree.WeightingFactors.Length);

                for (int row = 0; row < this.Model.Recipe.Tree.WeightingFactors.Length; row++)
                {

                    this.adjustLabelWeightsControl.AdjustWeightsDataGridView.Rows[row].Cells[0].Value = this.Model.Recipe.Tree.LabelNames[row];
                    this.adjustLabelWeightsControl.AdjustWeightsDataGridView.Rows[row].Cells[1].Value = this.Model.Recipe.Tree.WeightingFactors[row].ToString("0.0");
                }                           
                epAdjLabelWeight.Expanded = false;
            }
            // The panel is shown only when a tree exists and the grid has rows, so a recipe
            // without a tree never shows it.
            epAdjLabelWeight.Visible = this.Model.Recipe.Tree != null && this.adjustLabelWeightsControl.AdjustWeightsDataGridView.Rows.Count > 0;
            
            this.adjustLabelWeightsControl.AdjustWeightsDataGridView.CellEndEdit += adjustWeightsDataGridView_CellEndEdit;
            this.adjustLabelWeightsControl.AdjustWeightsCheckBox.CheckedChanged += adjustWeightsCheckBox_CheckedChanged;
            this.adjustLabelWeightsControl.AlphaNumericUpDown.ValueChanged += alphaNumericUpDown_ValueChanged;
            this.adjustLabelWeightsControl.AlphaValueVisible = false; // For now
        }

        //assumes that the label for a feature is stored in the field's label manager.
        private void HandleSelectedLabelChanged(object sender, EventArgs e)
        {
            // Only the label grid's SelectionChanged event is routed here (updateLabelManager
            // subscribes it), so the sender is expected to be a DataGridView.
            DataGridView dataGridView = sender as DataGridView;
           
            if (dataGridView.Parent is MiningLabelMgr)
            {
                //Sync the label displayed by this game and the underlying gallery.
                MiningLabelMgr labelMgr = dataGridView.Parent as MiningLabelMgr;
                if (labelMgr == this.miningLabelMgr)
                {
                    // Sets the gallery's active label, which
                    // ValbeVioObjectExplorer_SelectionChanged then applies to each object the user
                    // selects in the object explorer.
                    dRecipeFrame.Gallery.ObjectsController.ActiveLabel = miningLabelMgr.SelectedLabel;
                }

                if (labelMgr.LabelDataGridView.SelectedRows.Count != 0)
                {
                    // Stored so that updateLabelManager can reselect the same row when the page
                    // loads again.
                    selectedLabelRow = labelMgr.LabelDataGridView.Rows.IndexOf(labelMgr.LabelDataGridView.SelectedRows[0]);
                }

                // Empties the explorer's object selection whenever the chosen label changes, so
                // labeling continues from an empty selection under the new label.
                MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectedObjects = null;
            }           
        }

        private void PrepareWelcome()
        {
            // The factory supplies the base panel for the decision wizard type, and the welcome
            // label is added on top of it.
            Panel page = WizardPageFactory.GetPage(WizardType.Decision);
            page.Margin = new Padding(3, 3, 3, 3);
            Label label = new Label()
            {
                Text = WELCOME_TEXT,
                Margin = new Padding(3, 3, 3, 3),
                Location = new System.Drawing.Point(6, 3),
                Dock = DockStyle.Fill,
            };
            label.Font = new System.Drawing.Font(
                "Microsoft Sans Serif",
                9.25F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point,
                ((byte) (0)));
            page.Location = new System.Drawing.Point(3, 3);

            page.Controls.Add(label);
            page.Dock = DockStyle.Fill;

            this.PageWelcome.Controls.Add(page);
        }

        /// <summary>
        /// Shared OK-only dialog titled "Wizard", used for validation messages.
        /// </summary>
        private void ShowWizardOKMessage(string text)
        {
            System.Windows.Forms.MessageBox.Show(text, "Wizard", System.Windows.Forms.MessageBoxButtons.OK);
        }

        /// <summary>
        /// Stops at the first field that fails IsValidField, shows a single message and returns
        /// false; an empty list returns true.
        /// </summary>
        private bool ValidateImages(IList<Field> fields)
        {
            foreach (Field field in fields)
            {
                bool wizard_canceled = false;
                if (!IsValidField(field, ref wizard_canceled))
                {
                    System.Windows.Forms.MessageBox.Show("One of your selected image is not a valid image. " +
                        "Please reselect.", "Wizard", System.Windows.Forms.MessageBoxButtons.OK);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Loads the files picked in the common open dialog into ObjectManager and passes them
        /// through PerformFieldValidation. Whatever remains is shown in userFovFrame without
        /// removing the frame's previous list, because removeOldData is false.
        /// </summary>
        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            // A cancelled dialog leaves the frames and ObjectManager unchanged.
            if (!CommonFileDialog.OpenFiles())
            {
                return;
            }
            ObjectManager.Instance.Load(CommonFileDialog.OpenFileNames);
            //ensure that images have correct features for autolabelling
            FieldList imageList = PerformFieldValidation();
            // A null or empty result means there are no usable images, so the frame is neither
            // created nor updated.
            if (null != imageList && imageList.Fields.Count > 0)
            {
                displayDataInRFrame(imageList, false);
                ActiveFrame.Gallery.ZoomToAll(true);
            }

        }

        /// <summary>
        /// Adds one rule to the base checks: a field must have a non-null Objects collection with
        /// at least one object. A field with zero objects is rejected even when the base check
        /// accepts it.
        /// </summary>
        protected override bool IsValidField(Field f, ref bool wizard_canceled)
        {
            return base.IsValidField(f, ref wizard_canceled) && f.Objects != null && f.Objects.Count > 0;
        }

        #region EVENT_HANDLERS

        //PageWelcome
        private void PageWelcome_NextClick(object sender, System.EventArgs e)
        {
            // Assigned below: PageSelectImage when there are images to show, otherwise
            // PageMainUpdateOptions.
            Syncfusion.Windows.Forms.Tools.WizardControlPage nextPage = null;
            
            FieldList fList = null;
            // Teaching mode asks the user to pick images, while update mode reuses the recipe's
            // learning set.
            if (this.Model.Mode == WizardMode.TeachingMode)
            {
                bool validSelection = false;
                // Reopens the picker until the selection is not empty or the user agrees to exit;
                // answering No to the exit prompt shows the picker again.
                do
                {
                    FieldPicker dlg = new FieldPicker();
                    // The filter admits only fields that have a tagged primary object with
                    // measures, and validFOVSet rejects a selection whose fields do not share
                    // identical feature names.
                    dlg.Filter = new FieldPicker.FieldFilter(validFOVFilter);
                    dlg.IsFieldGroupValid += new FieldPicker.FieldGroupValidation(validFOVSet);

                    dlg.ShowDialog();
                    if (dlg.DialogResult == DialogResult.OK)
                    {
                        // An empty selection leaves validSelection false, which leads to the exit
                        // prompt below.
                        fList = new FieldList(dlg.GetSelectedClones());
                        validSelection = fList.Fields.Count > 0;

                    }

                    // Answering Yes breaks out of the loop with fList null or empty, and the check
                    // that follows turns that into closing the wizard.
                    if (!validSelection && System.Windows.Forms.MessageBox.Show("Do you want to exit the wizard?", "No images selected.", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                    { break; }

                } while (!validSelection);

                // CloseFromValidateFields removes the half-built teaching recipe before the base
                // close.
                if(null == fList || fList.Fields.Count == 0)
                { this.CloseFromValidateFields(); return; }

            }
            else { fList = this.Model.Recipe.LearningSet; }
           

            // Freezes the screen while the frames load; the PageLoad of whichever page comes next
            // unfreezes it.
            WizardBeacon.FreezeScreen();
            if (null != fList && fList.Fields.Count > 0)
            {
                // Shows the images in userFovFrame and removes any list the frame showed before.
                displayDataInRFrame(fList);
                nextPage = this.PageSelectImage;
            }
            else
            {
                // No images to show: any earlier user data is removed and the recipe frame is
                // shown instead.
                if (null != userData)
                {
                    ObjectManager.Instance.Remove(userData);
                }
                userData = null;
                showRecipeFrame();
                nextPage = this.PageMainUpdateOptions;
            }
            // ActiveFrame is the frame that either branch has just shown.
            ActiveFrame.Gallery.ZoomToAll(true);

            // The route is decided here because InitializeComponent leaves NextPage null on every
            // page.
            PageWelcome.NextPage = nextPage;
            nextPage.BackEnabled = true;
        }

        //Page1
        [Spec(2651)]
        [Spec(2652)]
        private void PageSelectImage_NextClick(object sender, System.EventArgs e)
        {
            // Records that the image page has been passed, so PageMainUpdateOptions_PageLoad keeps
            // the classifier the user chose instead of reloading the recipe's stored type.
            updateClassifierSelection = true;
            // With no image frame there are no images to add, so nothing changes.
            if (null == this.userFovFrame) { return; }
            WizardBeacon.FreezeScreen();

            FieldList fList = new FieldList();
            IJobController job = new DummyJobController();
            // Copies every field shown in userFovFrame into a new list inside a job scope, which
            // ends with the using block.
            using (job.StartJob("Loading training data..."))
            {
                foreach(Field field in this.userFovFrame.Viewer.FList.Fields)
                {
                    fList.Add(field);
                }
            }

            // Set only when a changed template is accepted; the recipe's existing training fields
            // then have their labels reset as well.
            bool resetLabels = false;
            if (this.Model.Mode == WizardMode.TeachingMode)
            {
                // && binds tighter than ||. A recipe with no template takes namingLabelMgr's
                // template without asking; otherwise the prompt appears only when the two
                // templates differ, and answering No keeps the old template.
                if(this.Model.Recipe.Template == null || !this.Model.Recipe.Template.Equals(this.namingLabelMgr.Template)
                    && MessageBox.Show("Do you want to save your label changes? This will reset your training data.",
                    "Wizard", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // The recipe stores the clone returned by Clone rather than the manager's own
                    // template instance.
                    this.Model.Recipe.Template = (LabelTemplate)this.namingLabelMgr.Template.Clone();
                    resetLabels = true;
                }
            }

            // Collects the fields whose labels are reset: the new image list, plus the recipe's
            // existing training fields when the template changed.
            FieldList allOrNothing = new FieldList();
            allOrNothing.Add(fList);

            if (resetLabels)
            {
                foreach (Field field in this.Model.Recipe.FovList)
                {
                    allOrNothing.Add(field);
                }
            }

            foreach (Field f in allOrNothing.Fields)
            {
                // Fields without a decision label manager are left alone. For the others, the
                // manager is removed, fetched again and given the recipe's template, and the
                // template's text is written to the field's "Label Template" tag.
                ObjectLabelManager objLabelMgr = DataManager.Instance.GetDecisionLabelManager(f);
                if (objLabelMgr != null)
                {
                    //if there are any existing labels, update the label template specified in the wizard input
                    DataManager.Instance.RemoveDecisionLabelManager(f);
                    objLabelMgr = DataManager.Instance.GetDecisionLabelManager(f);
                    objLabelMgr.LabelTmpl = this.Model.Recipe.Template;

                    f.Tags["Label Template"] = objLabelMgr.LabelTmpl.ToString();

                    //remove all of the features already labelled from the image
                    ArrayList toClear = new ArrayList();
                    // Never changed, so a primary object is queued for clearing only when it
                    // already carries a label.
                    bool isObjLabeling = true;
                    foreach (Feature feature in f.Objects)
                    {
                        bool isPrimaryObject = false;
                        // Only objects tagged PrimaryObject take part in labeling; all other
                        // objects are skipped.
                        if (null != feature.Tags["PrimaryObject"]) { isPrimaryObject = true; }

                        if (isPrimaryObject)
                        {
                            if (!isObjLabeling || objLabelMgr.GetLabel(feature) != null)
                            {
                                // Can't clear while we are enumerating.                        
                                toClear.Add(feature);
                            }
                        }
                    }

                    foreach (Feature feature in toClear)
                    {
                        objLabelMgr.Clear(feature);
                    }
                }
            }

            // A teaching recipe with no training fields yet takes these images as its FovList,
            // named after the recipe, and data linking stays off. Otherwise the images are
            // appended to the recipe frame, linking is turned on and saved object labels are
            // restored.
            if (Model.Mode == WizardMode.TeachingMode && this.Model.Recipe.FovList.Count == 0)
            {
                this.Model.Recipe.SetFovList(fList);
                this.Model.Recipe.SetFovListName("List of " + this.Model.Recipe.Name);
                showRecipeFrame();
                this.dRecipeFrame.DataLinkingEnabled = false;
            }
            else
            {
                // Called before AddFOVs so that dRecipeFrame exists when it is used.
                showRecipeFrame();
                // Load the new data.
                this.dRecipeFrame.AddFOVs(fList);
                this.dRecipeFrame.DataLinkingEnabled = true;
                this.dRecipeFrame.RestoreObjLabels();
            }

            dRecipeFrame.Gallery.ZoomToAll(true);
            // Routes Next to the main options and records this page as that page's predecessor.
            this.PageSelectImage.NextPage = PageMainUpdateOptions;
            this.PageSelectImage.NextPage.PreviousPage = this.PageSelectImage;
        }

        [Spec(2651)]
        [Spec(2652)]
        private void PageSelectImage_PageLoad(object sender, System.EventArgs e)
        {
            this.PageSelectImage.BackEnabled = false;
            this.PageSelectImage.Title = "Select Category Labels";            
            this.PageSelectImage.Description = "You can edit a label's name, value, or description by double clicking on the text.";    
            // The category editor is shown only in teaching mode when this page was reached from
            // the welcome page, and it is enabled only when visible, so a hidden editor takes no
            // input.
            gbCreateLabels.Visible = (this.Model.Mode == WizardMode.TeachingMode && this.PageSelectImage.PreviousPage == this.PageWelcome);
            gbCreateLabels.Enabled = gbCreateLabels.Visible;
            // Labeling in the frame is turned off and the active label set to None, so clicking
            // objects assigns nothing while the categories are being set up.
            ActiveFrame.EnableLabeling = false;
            ActiveFrame.Gallery.ObjectsController.ActiveLabel = ObjectLabel.None;
            // A manager with no labels gets two starter labels, which matches the minimum of two
            // categories that ValidatePage enforces.
            if (namingLabelMgr.Labels.Count == 0)
            {
                namingLabelMgr.AddNewLabel();
                namingLabelMgr.AddNewLabel();
            }

            // When backClick is set, the manager is loaded from a clone of the recipe's template
            // in interactive mode; otherwise it shows the template only.
            if (backClick)
            {
                namingLabelMgr.Template = (LabelTemplate)Model.Recipe.Template.Clone();
                namingLabelMgr.ShowMode = MiningLabelMgr.ShowMode_e.Interactive;
            }
            else
            {
                namingLabelMgr.ShowMode = MiningLabelMgr.ShowMode_e.TemplateOnly;
            }

            // Ends the freeze begun in PageWelcome_NextClick, before the grid is rendered.
            WizardBeacon.UnFreezeScreen();
            namingLabelMgr.RenderGridView(true);
        }

        [Spec(2651)]
        [Spec(2652)]
        private void PageSelectImage_ValidatePage(object sender, CancelEventArgs e)
        {
            // Validation runs only when an image frame exists; otherwise the page passes.
            if(null == this.userFovFrame) { return; }

            if (userFovFrame.SelectedFovs == null || userFovFrame.SelectedFovs.Count == 0)
            {
                this.ShowWizardOKMessage("Please select an image.");
                e.Cancel = true;
                return;
            }

            // ValidateImages has already shown its own message, so only the cancel is set here.
            if (!this.ValidateImages(userFovFrame.SelectedFovs))
            {
                e.Cancel = true;
                return;
            }

            FieldList inputFOVs = new FieldList(userFovFrame.SelectedFovs);
            // In update mode the selected images must also carry the measurements that the
            // existing recipe needs.
            if (Model.Mode == WizardMode.UpdateMode && !SVCell.CyriRex.CyriRex.Instance.CheckForRequiredMeasurements(
                inputFOVs, Model.Recipe))
            {
                this.ShowWizardOKMessage("One of your selected images is not a valid image. Please reselect.");
                e.Cancel = true;
                return;
            }

            // Ensure that the label template has at least two entries prior to progressing
            namingLabelMgr.SaveTemplate();
            // SaveTemplate runs first so the count includes edits still in the grid. For example,
            // two user labels plus None give 3 and pass, while a single label gives 2 and is
            // refused.
            if (namingLabelMgr.Template.Labels.Count < 3) // 2 + 1 (None)
            {
                ShowWizardOKMessage("Please specify at least 2 categories.");
                e.Cancel = true;
            }

        }

        //Page2
        [Spec(2653)]
        private void PageMainUpdateOptions_PageLoad(object sender, System.EventArgs e)
        {
            // Makes sure the recipe frame exists and is active, since every later step on this
            // page uses dRecipeFrame.
            showRecipeFrame();
            PageMainUpdateOptions.BackEnabled = false;

            // Before the image page has been passed, the combo box shows the classifier type
            // stored in the recipe.
            if (!updateClassifierSelection)
            {
                classifierComboBox.SelectedItem = Model.Recipe.ClassifierType;
            }

            // Chained assignment: both panels are expanded and both expand buttons are made
            // visible.
            epEditLabel.Expanded = epEditLabel.ExpandButtonVisible = epEditImage.Expanded = epEditImage.ExpandButtonVisible = true;

            // Removal is allowed only with two or more training images, so the last one cannot be
            // removed. With one field the button is disabled, and the designer's EnabledChanged
            // handler disables label8 with it.
            buttonRemoveSampleImage.Enabled = this.dRecipeFrame.FList != null && this.dRecipeFrame.FList.Fields != null && dRecipeFrame.FList.Fields.Count > 1;

            // The data and chart panels can be expanded only when the page is reached through
            // Back; either way they start collapsed.
            this.dRecipeFrame.DataPanelExpandable = backClick;
            this.dRecipeFrame.DataPanelExpanded = false;
            this.dRecipeFrame.ChartPanelExpandable = backClick;
            this.dRecipeFrame.ChartPanelExpanded = false;

            // Rebinds the label grid to the recipe's template and reselects the remembered row.
            this.updateLabelManager();

            // A teaching recipe without a tree starts in Teach mode, which turns on labeling in
            // the recipe frame through rbTeachMode_CheckedChanged.
            if ((Model.Mode == WizardMode.TeachingMode) && (Model.Recipe.Tree == null))
            {
                rbTeachMode.Checked = true;
            }

            // Removing the handler before adding it keeps a single subscription even when the page
            // loads more than once; ValidatePage removes it when the page is left.
            MainForm.Instance.SVCellObjectExplorer.SelectionChanged -= ValbeVioObjectExplorer_SelectionChanged;
            MainForm.Instance.SVCellObjectExplorer.SelectionChanged += ValbeVioObjectExplorer_SelectionChanged;


            // Next leads to PageEnd, and Back leads to the image page.
            PageMainUpdateOptions.NextPage = PageEnd;
            PageMainUpdateOptions.NextPage.PreviousPage = PageMainUpdateOptions;
            PageMainUpdateOptions.PreviousPage = PageSelectImage;
            WizardBeacon.UnFreezeScreen();
        }

        /// <summary>
        /// Applies the gallery's active label to each Feature selected in the object explorer: a
        /// label named "None" clears the feature's label, and any other label is assigned to it.
        /// Features whose field has no label manager, or whose manager does not allow adding, are
        /// skipped, and the overlay of each changed feature is redrawn.
        /// </summary>
        void ValbeVioObjectExplorer_SelectionChanged(ObjectTreeView sender, IModel[] selected, IModel[] deselected)
        {
            if (selected.Length == 0) { return; }

            FieldObjectsController objCtrl = this.dRecipeFrame.Gallery.ObjectsController;
            if (null == objCtrl) { return; }

            ObjectLabel label = objCtrl.ActiveLabel;
            if (null == label) { return; }

            foreach (IModel model in selected)
            {
                Feature feature = model as Feature;
                if (null != feature)
                {
                    ObjectLabelManager objLabelMgr = DataManager.Instance.GetDecisionLabelManager(feature.Field);
                    if (objLabelMgr != null && objLabelMgr.AllowAdd)
                    {
                        if (label.Name.Equals("None")) { objLabelMgr.Clear(feature); }
                        else { objLabelMgr.Assign(feature, label); }

                        // Redraws only when the feature's top view is a FeatureOverlay2 and the
                        // controller has a last view.
                        FeatureOverlay2 fo2 = ViewManager.Instance.GetTopView(feature) as FeatureOverlay2;
                        if (null != fo2 && null != objCtrl.LastView)
                        {
                            objCtrl.LastView.Update(fo2, true);
                        }
                    }
                }
            }
        }

        [Spec(2653)]
        private void PageMainUpdateOptions_ValidatePage(object sender, CancelEventArgs e)
        {
            // Stops explorer selections from labeling objects once this page has been validated.
            MainForm.Instance.SVCellObjectExplorer.SelectionChanged -= ValbeVioObjectExplorer_SelectionChanged;
        }

        [Spec(2653)]
        private void PageMainUpdateOptions_BackClick(object sender, EventArgs e)
        {
            // Unchecks both mode buttons, so neither mode is selected when the page is shown
            // again.
            rbTeachMode.Checked = false;
            rbReviewMode.Checked = false;
        }


        [Spec(2653)]
        private void PageMainUpdateOptions_NextClick(object sender, System.EventArgs e)
        {
            // With no data samples in the frame's fields, NextPage points back at this page so the
            // wizard stays where it is.
            if (!this.validateSelectedData())
            {
                Msg.WarningWithDialog("Please select some data samples first.");
                PageMainUpdateOptions.NextPage = PageMainUpdateOptions;     // Stay on page.
                return;
            }
            else { PageMainUpdateOptions.NextPage = PageEnd; }

            WizardBeacon.FreezeScreen();

            bool moveToNextPage = true;
            // Teaches automatically only when there are fields and neither a tree nor an ML
            // classifier exists yet; otherwise the existing model is kept.
            if (this.dRecipeFrame.FList != null && this.dRecipeFrame.FList.Fields.Count > 0 && Model.Recipe.Tree == null
                && Model.Recipe.MLClassifier == null)
            {
                this.dRecipeFrame.DataLinkingEnabled = true;
                // doTeach returns false on failure, which keeps the wizard on this page.
                moveToNextPage = doTeach();
            }

            if (!moveToNextPage)
            {
                // Drops any partly built tree so the next attempt teaches from scratch.
                Model.Recipe.Tree = null;
                PageMainUpdateOptions.NextPage = PageMainUpdateOptions;     // Stay on page.
            }
            else
            {
                PageMainUpdateOptions.NextPage.PreviousPage = PageMainUpdateOptions;
            }  
        }
        
        //Page3
        [Spec(2655)]
        private void PageAdvancedOpts_PageLoad(object sender, System.EventArgs e)
        {

            // The advanced controls are synchronized only when a tree exists; otherwise the page
            // keeps its current values.
            if (Model.Recipe.Tree != null)
            {
                this.SetAdvancedView(true);
                this.dRecipeFrame.VisibleMainTab = RecognitionFrame.MainTab.Config;
                this.HideSettingsTab();

                //synchronize the weights with what we chose earlier in the adjust label weights control.
                this.cbAlphaValue.CheckedChanged -= cbAlphaValue_CheckedChanged;
                this.advOpts_alphaNumericUpDown.ValueChanged -= advOpt_alphaNumericUpDown_ValueChanged;

                // With the handlers detached, copying the check state and Alpha here does not echo
                // back through cbAlphaValue_CheckedChanged or
                // advOpt_alphaNumericUpDown_ValueChanged.
                this.cbAlphaValue.Checked = this.adjustLabelWeightsControl.AdjustWeightsCheckBox.Checked;
                alphaValueControlEnabled(this.cbAlphaValue.Checked);
                advOpts_alphaNumericUpDown.Value = (decimal)this.Model.Recipe.Tree.Alpha;

                this.cbAlphaValue.CheckedChanged += cbAlphaValue_CheckedChanged;
                this.advOpts_alphaNumericUpDown.ValueChanged += advOpt_alphaNumericUpDown_ValueChanged;
            }
            // Ends the freeze begun in buttonAdvOpts_Click.
            WizardBeacon.UnFreezeScreen();
        }

        [Spec(2655)]
        private void PageAdvancedOpts_BackClick(object sender, EventArgs e)
        {
            // Writes the output checkboxes into the recipe. buttonAdvOpts_Click left Apply
            // unchecked, so checking it raises rbReviewMode_CheckedChanged, which teaches again
            // and turns the advanced view on; SetAdvancedView(false) runs last and turns it off
            // again.
            saveButton_Click(null, null);
            rbReviewMode.Checked = true;
            this.SetAdvancedView(false);
        }

        [Spec(2655)]
        private void PageAdvancedOpts_NextClick(object sender, System.EventArgs e)
        {
            // Next behaves like Back because NextPage points to the main page, and that page's
            // PageLoad lifts this freeze.
            this.PageAdvancedOpts_BackClick(null, null);
            WizardBeacon.FreezeScreen();
        }

        //Page4
        private void PageEnd_NextClick(object sneder, System.EventArgs e)
        { }

        private void PageEnd_PageLoad(object sender, System.EventArgs e)
        {
            // Ends the freeze begun in PageMainUpdateOptions_NextClick.
            this.HideSettingsTab();
            WizardBeacon.UnFreezeScreen();
        }

        #endregion

        #region PRIVATE_METHODS

        /// <summary>
        /// Shortcut that also removes the frame's previous list from ObjectManager.
        /// </summary>
        private bool displayDataInRFrame(IModel data)
        {
            return displayDataInRFrame(data, true);
        }

        /// <summary>
        /// Shows a Field or FieldList in userFovFrame, creating and configuring the frame on first
        /// use and otherwise swapping its list. Returns false for null, for any other model type,
        /// or when no RecognitionFrame view can be acquired.
        /// </summary>
        private bool displayDataInRFrame(IModel data, bool removeOldData)
        {

            if (null == data)
            {
                return false;
            }

            if (data is Field || data is FieldList)
            {
                if (null == userFovFrame)
                {
                    IView view = ViewManager.Instance.AcquireView(data, typeof(RecognitionFrame));
                    if (!(view is RecognitionFrame)) { return false; }
                    userFovFrame = view as RecognitionFrame;
                    userFovFrame.Gallery.ZoomToAll(true);
                    userFovFrame.Refresh();
                    // Removing before adding keeps a single handler; closing this frame then leads
                    // into the cancel prompt.
                    userFovFrame.FormClosing -= new System.Windows.Forms.FormClosingEventHandler(activeFOVFrame_FormClosing);
                    userFovFrame.FormClosing += new System.Windows.Forms.FormClosingEventHandler(activeFOVFrame_FormClosing);
                    MainForm.Instance.ActiveMdiChild = userFovFrame;
                    userFovFrame.MdiParent = MainForm.Instance;
                    userFovFrame.Show();

                    //maximize the frame
                    if (null != MainForm.Instance.ActiveMdiChild && MainForm.Instance.ActiveMdiChild.WindowState == FormWindowState.Maximized)
                    {
                        MainForm.Instance.ActiveMdiChild.WindowState = FormWindowState.Normal;

                    }
                    userFovFrame.WindowState = FormWindowState.Maximized;

                    //hide irrelevant components of the bar
                    userFovFrame.HideAllToolBars();
                    // Only the examination and analysis toolbars stay visible. The listed menu
                    // items and the config button are hidden, and items that are not found are
                    // ignored.
                    userFovFrame.ShowToolBars(new string[] { "ExaminationToolBar", "AnalysisToolBar"  });

                    string[] itemsToHide = new string[] {"Rois","CropImageXYSubMenu", "HighlightRange", "ImageAlignment", "GateByRules", "Gate", "ModifyFrames","MipProjection"};

                    foreach (string itemName in itemsToHide)
                    {
                        DevComponents.DotNetBar.BaseItem menu = ValbeVio.MainGUI.DotNetBar.ToolBarAndMenuManager.Instance
                            .GetBarItem(this.userFovFrame.Bars, itemName);
                        if (menu != null) { menu.Visible = false; }
                    }

                    DevComponents.DotNetBar.BaseItem configButton = userFovFrame.Bars["configToolBar"].GetItem("configButton");
                    if (null != configButton)
                    {
                        configButton.Visible = false;
                        configButton.Enabled = false;
                    }
                }
                else if (data is FieldList)
                {
                    // On later calls only a FieldList replaces the frame's list; a single Field
                    // leaves the current list in place.
                    FieldList oldFieldList = userFovFrame.FList;
                    userFovFrame.FList = (FieldList)data;

                    if (removeOldData)
                    {
                        // Remove the old data (not the new one).
                        ObjectManager.Instance.Remove(oldFieldList);
                    }

                    // Picks the first field when none is active, so the frame has an image to
                    // show.
                    if (null == userFovFrame.ActiveFov && userFovFrame.FList.Fields.Count > 0)
                    {
                        userFovFrame.SelectedFovs = new Field[] { userFovFrame.FList.Fields[0] };
                    }

                    // Shows the Data tab when any field has objects and the List tab otherwise;
                    // for example, fields with 0 and 3 objects give Data.
                    bool hasObjects = false;
                    foreach (Field field in userFovFrame.FList.Fields)
                    {
                        if (field.Objects.Count > 0)
                        {
                            hasObjects = true;
                        }
                    }

                    this.userFovFrame.VisibleMainTab = hasObjects ? RecognitionFrame.MainTab.Data : RecognitionFrame.MainTab.List;
                }

                // Covers both branches: an empty selection is replaced by the first field.
                if (userFovFrame.SelectedFovs.Count == 0 && userFovFrame.FList.Fields.Count > 0)
                {
                    userFovFrame.SelectedFovs = new Field[] { userFovFrame.FList.Fields[0] };
                }

                this.ActiveFrame = userFovFrame;
            }
            else
            {
                return false;
            }

            return true;
        }

        /////////////////////////////////////////
        // RECIPE FRAME
        /////////////////////////////////////////
        private void showRecipeFrame()
        {
            // Creates the recipe frame once, maximized as an MDI child, with closing routed into
            // the cancel prompt and the data, chart and settings areas hidden. Later calls only
            // show it and make it active again.
            if (null == dRecipeFrame)
            {
                dRecipeFrame = new MiningRecipeFrame(Model.Recipe);

                if (null != MainForm.Instance.ActiveMdiChild && MainForm.Instance.ActiveMdiChild.WindowState == FormWindowState.Maximized)
                {
                    MainForm.Instance.ActiveMdiChild.WindowState = FormWindowState.Normal;
                }
                dRecipeFrame.WindowState = FormWindowState.Maximized;
                MainForm.Instance.ActiveMdiChild = dRecipeFrame;
                dRecipeFrame.MdiParent = MainForm.Instance;
                if (null != dRecipeFrame)
                {
                    dRecipeFrame.FormClosing -= new System.Windows.Forms.FormClosingEventHandler(HandleRecipeFrameClosing);
                    dRecipeFrame.FormClosing += new System.Windows.Forms.FormClosingEventHandler(HandleRecipeFrameClosing);
                }
                dRecipeFrame.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;

                this.dRecipeFrame.DataPanelExpandable = false;
                this.dRecipeFrame.DataPanelExpanded = false;
                this.dRecipeFrame.ChartPanelExpandable = false;
                this.dRecipeFrame.ChartPanelExpanded = false;

                this.HideSettingsTab();

            }

            // Set read-only on every call; enableTeachingMode, SetAdvancedView and
            // epEditImage_ExpandedChanged lift this where editing is allowed.
            dRecipeFrame.ReadOnly = true;
            this.ActiveFrame = this.dRecipeFrame;
            this.dRecipeFrame.Viewer.UpdateAnimBars();
            dRecipeFrame.Show();

            GlobalOperations.RemaximizeFrame(dRecipeFrame);
            // Cheap patch. In the future we should reorganize so that the dRecipeFrame is only loaded when the review/teach dialog is canceld.

            Application.Idle -= wizard_idle;
            // Defers matching labeling to the Teach button until the UI is idle; wizard_idle
            // unsubscribes itself, so it runs once for each call here.
            Application.Idle += wizard_idle;
        }

        #endregion

        /////////////////////////////////////////
        // CLOSE RECIPE / RETURN CONTROLS
        /////////////////////////////////////////


        protected override void ClosingOperation()
        {
            // Each closing handler is removed before its frame closes, so Close does not reach
            // HandleCancelClick and prompt again.
            if (null != userFovFrame)
            {
                userFovFrame.FormClosing -= new System.Windows.Forms.FormClosingEventHandler(activeFOVFrame_FormClosing);
                userFovFrame.Close();
            }

            if (null != dRecipeFrame)
            {
                dRecipeFrame.FormClosing -= new System.Windows.Forms.FormClosingEventHandler(HandleRecipeFrameClosing);
                dRecipeFrame.Close();
            }

            // Disposes this control only after both frames have been closed.
            base.Dispose();
        }

        protected override void CloseFromValidateFields()
        {
            // A teaching recipe that never received images is detached from its FovList, removed
            // from ObjectManager and refreshed in the recipes tree before the base close runs.
            if (Model.Mode == WizardMode.TeachingMode)
            {
                Model.Recipe.SetFovList(null);
                ObjectManager.Instance.Remove(Model.Recipe);

                ValbeVio.MainGUI.MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.Update(Model.Recipe);
            }
            base.CloseFromValidateFields();
        }


        /// <summary>
        /// Cancel operation
        /// </summary>
        private void HandleCancelClick(object sender, EventArgs e)
        {
            // Shared by the Cancel button and both frames' FormClosing handlers, so e may be plain
            // EventArgs or FormClosingEventArgs.
            if (MessageBox.Show(RecognitionFrame.WizardClosingMsg, "Wizard", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // On a confirmed cancel in teaching mode the new recipe is discarded entirely; in
                // update mode, a stored backup means the recipe is rolled back to its snapshot.
                if (Model.Mode == WizardMode.TeachingMode)
                {
                    // The closing handlers are detached first, so the Close calls made in
                    // ClosingOperation do not come back here.
                    if (null != this.dRecipeFrame)
                    {
                        this.dRecipeFrame.FormClosing -= new System.Windows.Forms.FormClosingEventHandler(this.HandleRecipeFrameClosing);
                    }

                    if (null != this.userFovFrame)
                    {
                        this.userFovFrame.FormClosing -= new System.Windows.Forms.FormClosingEventHandler(this.activeFOVFrame_FormClosing);
                    }

                    Model.Recipe.SetFovList(null);
                    ObjectManager.Instance.Remove(Model.Recipe);
                    MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.Update(Model.Recipe);
                }
                else if (null != Model.RecipeBackup)
                {
                    Model.Recipe.RestoreSnapshot();
                }
                WizardBeacon.PauseMovie(this.activeViewer);
                ClosingOperation();
                OnCancelClick(e);
            }
            else
            {
                // FormClosingEventArgs derives from CancelEventArgs, so this first branch also
                // handles a frame close and stops that frame from closing.
                if (e is CancelEventArgs)
                {
                    ((CancelEventArgs)e).Cancel = true;
                }
                else if (e is FormClosingEventArgs)
                {
                     ((FormClosingEventArgs)e).Cancel = true;
                }
                
                // The frame handlers are attached again here, each exactly once, so a later
                // close still prompts.
                if (null != this.dRecipeFrame)
                {
                    this.dRecipeFrame.FormClosing -= new System.Windows.Forms.FormClosingEventHandler(this.HandleRecipeFrameClosing);
                    this.dRecipeFrame.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.HandleRecipeFrameClosing);
                }

                if (null != this.userFovFrame)
                {
                    this.userFovFrame.FormClosing -= new System.Windows.Forms.FormClosingEventHandler(this.activeFOVFrame_FormClosing);
                    this.userFovFrame.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.activeFOVFrame_FormClosing);
                }
            }
        }

        /// <summary>
        /// Finish operation
        /// </summary>
        private void HandleFinishClick(object sender, EventArgs e)
        {
            // Saves the output options into the recipe, selects the recipe in the explorer, closes
            // both frames, raises the finish event and then unfreezes the main form.
            saveButton_Click(null, null);
            MainForm.Instance.SVCellObjectExplorer.SelectedObject = Model.Recipe;
            ClosingOperation();
            OnFinishClick(e);

            MainForm.Instance.Frozen = false;
        }

        /////////////////////////////////////////
        // ADVANCED CONTROLS
        /////////////////////////////////////////

        private void alphaNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            // Stores the weight control's Alpha in the tree; changes made before a tree exists are
            // ignored.
            if (null != Model.Recipe.Tree)
            {
                Model.Recipe.Tree.Alpha = (double)this.adjustLabelWeightsControl.AlphaNumericUpDown.Value;
            }
        }

        private void adjustWeightsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Stores the weighting switch in the tree; changes made before a tree exists are
            // ignored.
            if (null != Model.Recipe.Tree)
            {
                Model.Recipe.Tree.ApplyWeightingFactors = adjustLabelWeightsControl.AdjustWeightsCheckBox.Checked;
            }
        }

        /// <summary>
        /// Checks an edited weight in column 1; edits to other columns are ignored. The text must
        /// parse as a double from 1 to 100 inclusive, and a valid value is stored in
        /// WeightingFactors at the row's index. An invalid entry shows an error and reverts the
        /// cell to the stored factor: for example, "150" is refused and the cell shows "2.0" again,
        /// while "abc" makes Double.Parse throw FormatException and is handled the same way.
        /// </summary>
        private void adjustWeightsDataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            DataGridViewRow row = this.adjustLabelWeightsControl.AdjustWeightsDataGridView.Rows[e.RowIndex];
            if (row == null) { return; }

            if (e.ColumnIndex == 1)
            {
                // Weight
                if (row.Cells[1].Value == null)
                {
                    System.Windows.Forms.MessageBox.Show(
                        String.Format("Invalid value \"{0}\" entered.", (string)(row.Cells[1].Value)),
                        "Error", System.Windows.Forms.MessageBoxButtons.OK
                        );

                    // The cell is reverted only when the tree holds a factor for this row, which
                    // keeps the index within the array.
                    if (Model.Recipe.Tree.WeightingFactors != null && Model.Recipe.Tree.WeightingFactors.Length > e.RowIndex)
                    {
                        row.Cells[1].Value = Model.Recipe.Tree.WeightingFactors[e.RowIndex].ToString("0.0");
                    }
                    return;
                }

                // Becomes false only on a parse failure, which is reported after the try block.
                bool sloppyValue = true;
                try
                {
                    double val = Double.Parse(row.Cells[1].Value.ToString());
                    if (val < 1 || val > 100)
                    {
                        System.Windows.Forms.MessageBox.Show(
                            String.Format("Invalid value \"{0}\" entered.", (string)(row.Cells[1].Value)),
                            "Error", System.Windows.Forms.MessageBoxButtons.OK
                            );

                        if (Model.Recipe.Tree.WeightingFactors != null && Model.Recipe.Tree.WeightingFactors.Length > e.RowIndex)
                        {
                            row.Cells[1].Value = Model.Recipe.Tree.WeightingFactors[e.RowIndex].ToString("0.0");
                        }
                        return;
                    }

                    if (Model.Recipe.Tree.WeightingFactors != null && Model.Recipe.Tree.WeightingFactors.Length > e.RowIndex)
                    {
                        Model.Recipe.Tree.WeightingFactors[e.RowIndex] = val;
                    }
                }
                catch (FormatException)
                {
                    sloppyValue = false;
                }

                if (!sloppyValue)
                {
                    System.Windows.Forms.MessageBox.Show(
                        String.Format("Invalid value \"{0}\" entered.", (string)(row.Cells[1].Value)),
                        "Error", System.Windows.Forms.MessageBoxButtons.OK
                        );

                    if (Model.Recipe.Tree.WeightingFactors != null && Model.Recipe.Tree.WeightingFactors.Length > e.RowIndex)
                    {
                        row.Cells[1].Value = Model.Recipe.Tree.WeightingFactors[e.RowIndex].ToString("0.0");
                    }
                }
            }
        }

        private void updateLabelManager()
        {
            // Detaching first means that setting the template does not fire
            // HandleSelectedLabelChanged. The handler is attached again before the row is
            // reselected, so the reselection does fire it and syncs the gallery's active label.
            this.miningLabelMgr.LabelDataGridView.SelectionChanged -= HandleSelectedLabelChanged;
            this.miningLabelMgr.Template = this.Model.Recipe.Template;       

            this.miningLabelMgr.ShowMode = MiningLabelMgr.ShowMode_e.LabelOnly;

            // Make selecting labels in the data grid view selects the label propagating to the featureOverlay2.
            this.miningLabelMgr.LabelDataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;

            this.miningLabelMgr.LabelDataGridView.CellEndEdit += miningLabel_LabelDataGridView_CellEndEdit;
            this.miningLabelMgr.LabelDataGridView.SelectionChanged += HandleSelectedLabelChanged;
            this.miningLabelMgr.LabelDataGridView.ClearSelection();
            // selectedLabelRow must be a valid row index for the current template; on the first
            // load it is 0.
            this.miningLabelMgr.LabelDataGridView.Rows[this.selectedLabelRow].Selected = true;
        }

        private void miningLabel_LabelDataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // Every finished cell edit saves the grid back into the template.
            this.miningLabelMgr.SaveTemplate();
        }

        private void advOpt_alphaNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            // Mirrors the advanced page's Alpha into the weight control, whose own handler then
            // stores the value in the tree.
            NumericUpDown numericUpDown = sender as NumericUpDown;
            if (numericUpDown == null) { return; }
            this.adjustLabelWeightsControl.AlphaNumericUpDown.Value = numericUpDown.Value;
        }

        private void btnSelectMeasurements_Clicked(object sender, EventArgs e)
        {
        }

        private void cbAlphaValue_CheckedChanged(object sender, EventArgs e)
        {
            // Ignores senders that are not checkboxes.
            CheckBox cb = sender as CheckBox;
            if (cb == null) { return; }

            //Copy the weightging factors to the control on the review frame.
            this.adjustLabelWeightsControl.AdjustWeightsCheckBox.Checked = cb.Checked;
            // Setting the weight control's checkbox raises adjustWeightsCheckBox_CheckedChanged,
            // which writes ApplyWeightingFactors; the Alpha input is then enabled to match.
            this.alphaValueControlEnabled(cb.Checked);
        }

        /// <summary>
        /// Enables or disables the Alpha input together with the layout panel that holds it.
        /// </summary>
        private void alphaValueControlEnabled(bool enabled)
        {
            this.advOpts_alphaNumericUpDown.Enabled = enabled;
            this.tlpAlphaValue.Enabled = enabled;
        }

        private void treeDepthUpDown_ValueChanged(object sender, EventArgs e)
        {
            // Stores the depth in an existing tree; before a tree exists, doTeach reads the value
            // directly when it creates one.
            if (null != Model.Recipe.Tree)
            {
                Model.Recipe.Tree.MaxDepth = (int)treeDepthUpDown.Value;
            }
        }

        private void cbAllowOneSample_CheckedChanged(object sender, EventArgs e)
        { }

        private bool validateSelectedData()
        {
            // Returns true as soon as any field passes CheckFovForDataSamples; for example, fields
            // [no samples, samples] return true at the second. A frame with no fields also counts
            // as valid.
            if (dRecipeFrame.FList.Fields.Count > 0)
            {
                bool validDataSampleSelected = false;
                foreach (Field field in dRecipeFrame.FList.Fields)
                {
                    if (SVCell.CyriRex.CyriRex.Instance.CheckFovForDataSamples(field))
                    {
                        validDataSampleSelected = true;
                        break;
                    }
                }
                return validDataSampleSelected;
            }
            else
            {
                return true;
            }
        }

        private void buttonAdvOpts_Click(object sender, EventArgs e)
        {
            if (!this.validateSelectedData())
            {
                Msg.WarningWithDialog("Please select some data samples first.");
                return;
            }

            // The freeze is lifted by PageAdvancedOpts_PageLoad.
            WizardBeacon.FreezeScreen();
            // Checking and then unchecking Apply runs rbReviewMode_CheckedChanged once with
            // Checked true, which teaches or updates the model. It also leaves the button
            // unchecked, so the advanced page's Back can check it again and raise the event.
            this.rbReviewMode.Checked = true;
            this.rbReviewMode.Checked = false;

            // Both Back and Next on the advanced page return to the main page.
            this.PageAdvancedOpts.PreviousPage = this.PageMainUpdateOptions;
            this.PageAdvancedOpts.NextPage = this.PageMainUpdateOptions;

            // Jumps straight to the advanced page instead of following the normal Next sequence.
            this.wizardControl.SelectedPage = PageAdvancedOpts;
        }

        private void HideSettingsTab()
        {
            // Does nothing before the recipe frame has been created.
            if (null != this.dRecipeFrame)
            {
                this.dRecipeFrame.SettingsTabVisible = false;
            }
        }

        /// <summary>
        ///   Called when the user is standing still.
        ///   Allows controls to become enabled when nothing is occuring.
        /// </summary>
        private void wizard_idle(object sender, EventArgs e)
        {
            // Unsubscribes first so it runs only once, then matches object labeling in the recipe
            // frame to the Teach button.
            Application.Idle -= wizard_idle;
           
            if (dRecipeFrame.Gallery.ObjectsController != null)
            {
                dRecipeFrame.Gallery.ObjectsController.EnableObjLabeling = rbTeachMode.Checked;
            }
            dRecipeFrame.EnableLabeling = rbTeachMode.Checked;
        }

        private void rbReviewMode_CheckedChanged(object sender, EventArgs e)
        {
            // Runs on both checking and unchecking; when the frame has no fields it only logs an
            // error.
            if ((this.dRecipeFrame.FList == null) || (this.dRecipeFrame.FList.Fields.Count == 0))
            {
                Msg.Error("Please select images for teaching.");
                return;
            }

            RadioButton rb = sender as RadioButton;
            // Acts only on Checked true. With no data samples, Apply is refused and the mode falls
            // back to Teach; otherwise labeling is turned off, data linking is turned on and the
            // model is taught, and a failed teach also falls back to Teach.
            if (rb != null && rb.Checked == true)
            {
                if (!this.validateSelectedData())
                {
                    Msg.WarningWithDialog("Please select some data samples first.");
                    // Checking Teach raises rbTeachMode_CheckedChanged, which turns labeling back
                    // on.
                    rb.Checked = false;
                    rbTeachMode.Checked = true;
                    rbTeachMode.Select();
                    return;
                }

                this.enableTeachingMode(false);
                this.dRecipeFrame.DataLinkingEnabled = true;

                bool success = true;

                success = doTeach();

                if (!success)
                {
                    rb.Checked = false;
                    rbTeachMode.Checked = true;
                    rbTeachMode.Select();
                }
                // Applied after teaching whether it succeeded or not, so the frame ends read-only
                // and then shows the advanced view when a tree exists.
                this.dRecipeFrame.ReadOnly = true;
                this.SetAdvancedView(true);
            }
        }

        /// <summary>
        /// Teaches according to the selected classifier. For RTree, the tree is created at the
        /// chosen depth when missing, or updated when present but not hand-edited; an edited tree
        /// is left as it is and counts as success. For the other types, an ML classifier is trained
        /// in the frame and, on success, the recipe is applied to the frame's fields.
        /// </summary>
        private bool doTeach()
        {
            bool success = true;
            // The combo box's items are the ClassifierType enum values, so SelectedItem casts
            // straight to that enum.
            if ((ClassifierType)classifierComboBox.SelectedItem == ClassifierType.RTree)
            {
                if (Model.Recipe.Tree == null)
                {
                    success = SVCell.CyriRex.CyriRex.Instance.DecisionWizard_CreateRegulationTree((int)this.treeDepthUpDown.Value);
                }
                else if (!Model.Recipe.Tree.TreeHasBeenEdited)
                {
                    success = SVCell.CyriRex.CyriRex.Instance.DecisionWizard_OnUpdateRegulationTree((int)this.treeDepthUpDown.Value);
                }

                if (!success) { return false; }

                // The save-model button works only with an ML classifier, so it is disabled after
                // a tree is taught.
                buttonSaveTrainingModel.Enabled = false;

                epEditLabel.Expanded = true;
                epAdjLabelWeight.Expanded = false;

                epEditLabel.ExpandButtonVisible = true;
                epAdjLabelWeight.ExpandButtonVisible = false;
            }
            else
            {
                // Every type other than RTree and RandomForest maps to SVM.
                MachineLearningWrapper.ClassifierTypes type = (ClassifierType)classifierComboBox.SelectedItem ==
                    ClassifierType.RandomForest ? MachineLearningWrapper.ClassifierTypes.RandomForest : MachineLearningWrapper.ClassifierTypes.SVM;
                success = dRecipeFrame.TeachMLClassifier(type);
                buttonSaveTrainingModel.Enabled = success;
                if (success)
                {
                    DecisionRecipe recipe = (DecisionRecipe)dRecipeFrame.Model;
                    // DeleteObjects is turned off for this apply run and restored afterwards, so
                    // this run does not delete objects whatever the recipe's setting is.
                    bool deleteObjects = recipe.DeleteObjects;
                    recipe.DeleteObjects = false;
                    // The as-cast gives null when the tag is absent or of another type.
                    ZTRange range = recipe.Tags["Recipe Apply Range"] as ZTRange;
                    success = SVCell.CyriRex.CyriRex.ApplyDecisionRecipe(recipe, new List<Field>(dRecipeFrame.FList.Fields).ToArray(), range, new DummyJobController());
                    recipe.DeleteObjects = deleteObjects;
                }
            }
            return success;
        }

        private void rbTeachMode_CheckedChanged(object sender, EventArgs e)
        {
            // Acts only on Checked true: labeling is enabled and the label and image panels are
            // expanded with their expand buttons shown, while the weight panel's expand button is
            // hidden.
            RadioButton rb = sender as RadioButton;
            if (rb != null && rb.Checked == true)
            {
                this.enableTeachingMode(true);

                epEditLabel.Expanded = true;
                epEditImage.Expanded = true;

                epEditLabel.ExpandButtonVisible = true;
                epAdjLabelWeight.ExpandButtonVisible = false;
                epEditImage.ExpandButtonVisible = true;


            }
        }

        private void enableTeachingMode(bool teaching)
        {
            // Editing and labeling follow the teaching flag. When teaching is on, the weight grid
            // is refreshed and object boundaries are shown.
            dRecipeFrame.ReadOnly = !teaching;
            if (dRecipeFrame.Gallery.ObjectsController != null)
            {
                dRecipeFrame.Gallery.ObjectsController.EnableObjLabeling = teaching;
            }
            dRecipeFrame.EnableLabeling = teaching;

            if (!teaching) { return; }

            this.updateLabelWeightControl();

            dRecipeFrame.ShowObjectBoundary = true;
        }

        private void HandleHelpClick(object sender, System.EventArgs e)
        {
            // Does nothing when the help file does not exist. Otherwise the chapter follows the
            // current page's Name; for example, PageMainUpdateOptions opens the labeling chapter,
            // and any unknown name falls back to the decision chapter.
            if (System.IO.File.Exists(GlobalInfo.HelpFilePath))
            {
                string chapter = "";
                switch (this.wizardControl.SelectedWizardPage.Name)
                {
                    case "PageWelcome":
                        chapter = "decision.html";
                        break;
                    case "PageSelectImage":
                        chapter = "createandloadadecisiontemplate.html";
                        break;
                    case "PageMainUpdateOptions":
                        chapter = "createateachingsetbylabeling.html";
                        break;
                    case "PageAdvancedOpts":
                        chapter = "savethelabeling.html";
                        break;
                    case "PageEnd":
                    default:
                        chapter = "decision.html";
                        break;
                }
                HelpManager.ShowHelp(this, GlobalInfo.HelpFilePath, chapter, null);
            }
        }

        private void HandleRecipeFrameClosing(object sender, FormClosingEventArgs e)
        {
            // Detaches itself before prompting, so the Close calls in ClosingOperation do not come
            // back here during a confirmed cancel. When the user declines, e.Cancel is true and
            // the handler is attached again exactly once.
            this.dRecipeFrame.FormClosing -= new System.Windows.Forms.FormClosingEventHandler(this.HandleRecipeFrameClosing);
            this.HandleCancelClick(sender, e);
            if (e.Cancel == true)
            {
                this.dRecipeFrame.FormClosing -= new System.Windows.Forms.FormClosingEventHandler(this.HandleRecipeFrameClosing);
                this.dRecipeFrame.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.HandleRecipeFrameClosing);
            }
        }

        private void activeFOVFrame_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Same pattern as HandleRecipeFrameClosing, applied to the image frame.
            this.userFovFrame.FormClosing -= new System.Windows.Forms.FormClosingEventHandler(this.activeFOVFrame_FormClosing);
            this.HandleCancelClick(sender, e);
            if (e.Cancel == true)
            {
                this.userFovFrame.FormClosing -= new System.Windows.Forms.FormClosingEventHandler(this.activeFOVFrame_FormClosing);
                this.userFovFrame.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.activeFOVFrame_FormClosing);
            }
        }

        private void SetAdvancedView(bool show)
        {
            // Has no effect without a tree. Showing makes the frame editable with the data and
            // chart panels open on the Config tab; hiding makes it read-only and collapses both
            // panels.
            if (null != Model.Recipe.Tree)
            {
                this.dRecipeFrame.ReadOnly = !show;
                this.dRecipeFrame.DataPanelExpandable = show;
                this.dRecipeFrame.DataPanelExpanded = show;
                this.dRecipeFrame.ChartPanelExpandable = show;
                this.dRecipeFrame.ChartPanelExpanded = show;

                if (show)
                {
                    this.dRecipeFrame.VisibleMainTab = RecognitionFrame.MainTab.Config;
                    this.HideSettingsTab();
                }
            }
        }

        private void epEditLabel_ExpandedChanging(object sender, DevComponents.DotNetBar.ExpandedChangeEventArgs e)
        {
            DevComponents.DotNetBar.ExpandablePanel currentPanel = sender as DevComponents.DotNetBar.ExpandablePanel;
            if (sender == null) { return; }
            // Expanded is read as the panel stands when the event fires, so AutoSize is set to the
            // opposite of that state.
            currentPanel.AutoSize = !currentPanel.Expanded;
        }
        private void epEditImage_ExpandedChanged(Object sender, DevComponents.DotNetBar.ExpandedChangeEventArgs e)
        {
            DevComponents.DotNetBar.ExpandablePanel currentPanel = sender as DevComponents.DotNetBar.ExpandablePanel;
            if (currentPanel == null) { return; }
            // Expanding the image panel makes the recipe frame editable; collapsing it leaves
            // ReadOnly as it is.
            if (currentPanel.Expanded)
            {
                dRecipeFrame.ReadOnly = false;
            }
        }

        private void buttonLoadOriginalTrainingData_Click(object sender, EventArgs e)
        {
            // After loading, the remove button is checked against the same rule as on page load:
            // it is enabled only when there is more than one field.
            dRecipeFrame.loadTrainingImage();
            buttonRemoveSampleImage.Enabled = this.dRecipeFrame.FList != null && dRecipeFrame.FList.Fields != null && dRecipeFrame.FList.Fields.Count > 1;
        }

        /// <summary>
        /// Accepts a field only when it has objects, one of them carries a PrimaryObject tag, and
        /// the first such object has at least one measure. For example, a field whose tagged object
        /// has no measures is filtered out.
        /// </summary>
        private bool validFOVFilter(DravoNia.Imaging.Field toCheck)
        {
            if (0 == toCheck.Objects.Count) { return false; }

            Feature primaryObj = null;
            foreach (Feature f in toCheck.Objects)
            {
                // Null features and features without tags are skipped.
                if (null != f && null != f.Tags && null != f.Tags["PrimaryObject"])
                {
                    primaryObj = f; break;
                }
            }

            if (null == primaryObj) { return false; }

            {
                string[] measureNames = DravoNia.Imaging.DataManager.Instance.GetAllMeasures(primaryObj);
                return measureNames.Length > 0;
            }
        }

        public bool validFOVSet(List<Field> fieldList)
        {
            // Every pair of fields must give identical feature name arrays. Zero or one field
            // passes; three fields take three pair comparisons, and each pair fetches its features
            // again.
            if (fieldList.Count == 1) { return true; }

            for (int i = 0; i < fieldList.Count - 1; i++)
            {
                for (int j = i + 1; j < fieldList.Count; j++)
                {
                    string[] first = MainGUI.FieldData.GetFOVFeatures(fieldList[i]);
                    string[] second = MainGUI.FieldData.GetFOVFeatures(fieldList[j]);

                    if (!AreFeatureSetsCompatible(first, second))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Checks whether two feature name lists are identical, element by element.
        /// </summary>
        private bool AreFeatureSetsCompatible(string[] first, string[] second)
        {
            if (first.Length != second.Length)
            {
                return false;
            }

            // Order matters: {"a","b"} and {"b","a"} are not compatible.
            for (int i = 0; i < first.Length; i++)
            {
                if (!first[i].Equals(second[i]))
                {
                    return false;
                }
            }

            return true;
        }

        private void buttonAddSampleImage_Click(object sender, EventArgs e)
        {
            // Uses the same per-field filter as the welcome page's picker.
            FieldPicker dlg = new FieldPicker();
            dlg.Filter = new FieldPicker.FieldFilter(validFOVFilter);
            dlg.ShowDialog();
            if (dlg.DialogResult == DialogResult.OK && dlg.SelectedFields.Count > 0)
            {
                List<Field> fields = dlg.GetSelectedClones();
                FieldList fList = new FieldList(fields);
                // The new fields are added to the recipe frame, which is then shown again, linked,
                // and given back its stored labels.
                dRecipeFrame.AddFOVs(fList);
                showRecipeFrame();
                dRecipeFrame.DataLinkingEnabled = true;
                dRecipeFrame.RestoreObjLabels();
            }

            // Add sample image single provides multi-select capabilities.
            buttonRemoveSampleImage.Enabled = this.dRecipeFrame.FList != null && dRecipeFrame.FList.Fields != null && dRecipeFrame.FList.Fields.Count > 1;
        }

        private void buttonExportTrainingData_Click(object sender, EventArgs e)
        {
            // Export is handed to the recipe frame.
            dRecipeFrame.ExportTrainingData();
        }

        private void buttonSaveTrainingModel_Click(object sender, EventArgs e)
        {
            // Currently we only store and can export Multiclass SVM (and Random Forest) models
            if (Model.Recipe == null)
            {
                return;
            }

            // Needs a trained ML classifier; a tree-based recipe gets a message instead.
            if (Model.Recipe.MLClassifier == null)
            {
                MessageBox.Show("This function is not supported for the selected classifier type.");
                return;
            }

            if (!Model.Recipe.MLClassifier.IsTrained)
            {
                MessageBox.Show("The classifier has not been trained yet.");
                return;
            }

            // Holding Shift imports a model into the recipe instead of exporting the current one.
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                SVCell.CyriRex.CyriRex.ImportMLClassifierModel(Model.Recipe);
                return;
            }

            SVCell.CyriRex.CyriRex.ExportMLClassifierModel(Model.Recipe);
        }

        private void buttonRemoveSampleImage_Click(object sender, EventArgs e)
        {
            // A selection is required, and selecting every field is refused, so at least one
            // training image remains.
            if (this.dRecipeFrame.SelectedFovs == null || this.dRecipeFrame.SelectedFovs.Count == 0)
            {
                MessageBox.Show("No image selected.", "Wizard", MessageBoxButtons.OK);
                return;
            }

            if (this.dRecipeFrame.SelectedFovs.Count == this.dRecipeFrame.FList.Fields.Count)
            {
                MessageBox.Show("Please select only one image for removal", "Notice");
                return;
            }

            if (MessageBox.Show("Remove the Selected Training Image?", "Confirm Remove", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // Built from the selection before RemoveFOVs changes the frame's fields.
                FieldList toRemove = new FieldList(this.dRecipeFrame.SelectedFovs);

                // The tree is dropped and the recipes tree refreshed before the images are
                // removed.
                Model.Recipe.Tree = null;
                ValbeVio.MainGUI.MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.Update(Model.Recipe);

                this.dRecipeFrame.RemoveFOVs(toRemove);
                buttonRemoveSampleImage.Enabled = this.dRecipeFrame.FList != null && dRecipeFrame.FList.Fields != null && dRecipeFrame.FList.Fields.Count > 1;

                // If data samples remain, a new tree is built at the chosen depth and the advanced
                // view is shown. If none remain, the panels collapse and the mode buttons are
                // reset as on page load.
                if (this.validateSelectedData())
                {
                    if (!(SVCell.CyriRex.CyriRex.Instance.DecisionWizard_CreateRegulationTree((int)this.treeDepthUpDown.Value)))
                    {
                        return;
                    }
                    this.SetAdvancedView(true);
                }
                else
                {
                    this.dRecipeFrame.DataPanelExpandable = false;
                    this.dRecipeFrame.DataPanelExpanded = false;
                    this.dRecipeFrame.ChartPanelExpandable = false;
                    this.dRecipeFrame.ChartPanelExpanded = false;
                    this.updateLabelManager();

                    if ((Model.Mode == WizardMode.TeachingMode) && (Model.Recipe.Tree == null))
                    {
                        rbTeachMode.Checked = true;
                    }
                    else
                    {
                        rbReviewMode.Checked = true;
                    }
                }
            }
        }

        private void buttonRemoveSampleImage_EnabledChanged(object sender, EventArgs e)
        {
            Button b = sender as Button;
            if (b == null) { return; }
            label8.Enabled = b.Enabled;
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            // Copies the four output checkboxes into the recipe and marks it updateable and
            // created by the wizard. Called on finish and whenever the advanced page is left.
            Model.Recipe.MakeLabeledMask = createLabelMaskCheckBox.Checked;
            Model.Recipe.MakeSubsets = createSubsetCheckBox.Checked;
            Model.Recipe.DeleteObjects = deleteObjectsCheckBox.Checked;
            Model.Recipe.MakeLocationMap = createLocationMapCheckBox.Checked;
            Model.Recipe.IsUpdateable = true;
            Model.Recipe.WizardCreatedRecipe = true;
        }

        private void SetBoolArrayToSingleValue(bool valueToSet, bool[] args)
        {
            // Sets every element of args in place; an empty array is left unchanged.
            for (int i = 0; i < args.Length; i++)
            {
                args[i] = valueToSet;
            }
        }
    }
}
