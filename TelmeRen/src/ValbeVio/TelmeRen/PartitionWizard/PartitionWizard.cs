/*
 * Runs a three-page wizard (welcome, image selection, finish) that creates a new partition recipe
 * or edits an existing one, with the recipe held in a shared PartitionModel. The parameterless
 * constructor starts a fresh recipe with an empty teaching list. The other constructor takes a
 * recipe, stores a clone of it and routes the wizard straight from welcome to finish. Control
 * moves through page events: BeforeBack and BeforeNext set BackClicked, and the image-selection
 * handlers read it to commit or revert their selection. The finish page opens a separate recipe
 * frame, and the way that frame closes decides whether the wizard cancels or finishes. Cancelling
 * confirms with the user, cancels the active page control and reverts the recipe. Finishing names
 * and imports a new recipe and selects it in the object explorer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.TelmeRen.Models;
using SVCell.TelmeRen;
using SVCell.TelmeRen.Models;
using SVCell.TelmeRen.PartitionWizard;
using SVCell.TelmeRen.PartitionWizard.PartitionPages;
using ValbeVio.SVRecognition.Partition;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Imaging;
using DravoNia.Utility;

namespace ValbeVio.TelmeRen.PartitionWizard
{
    /// <summary>
    /// The attribute text feeds the documentation pages. The class adds wizard behaviour on top of
    /// TelmeRenUserControl, whose Viewer it overrides.
    /// </summary>
    [DocumentationAttribute("Partition Wizard",
        Category = "Wizards",
        Summary = "This is a wizard to be used for the creation and modification of Partition procedures\r\n\r\nThe user is able to:\r\n\r\n1) Select an image to partition\r\n\r\n\r\n2) Draw partition teaching regions\r\n\r\n\r\n3) Modify parameters for the procedure options",
        Misc = "==Pages==\r\n\r\nThe pages found in the partition wizard are the [[Partition Welcome Page|Partition welcome page]], the [[Partition Select Images Page|partition select images page]], the [[Partition Teaching Page|partition teaching page]], and the [[Partition Finish Page|partition finish page]].\r\n\t\r\nWhen starting the partition wizard, the user is first greeted with the [[#Partition welcome page|partition welcome page]]",
        Actions = "[[Partition Cancel|Cancel Button]]\r\n\r\n[[Partition Help|Help Button]]")]
    public class PartitionWizard : TelmeRenUserControl
    {
        /// <summary>
        /// The model is built in either constructor and passed to the select-image page and the
        /// recipe frame, so each sees the same recipe and image lists.
        /// </summary>
        private PartitionModel model;
        /// <summary>
        /// Only the parameterless constructor creates this page control.
        /// </summary>
        private SelectImagePage pgSelectImage;
        /// <summary>
        /// Set when the finish page loads and cleared to null after the frame closes with any
        /// result other than Cancel.
        /// </summary>
        private PartitionRecipeFrame recipeFrame;
        /// <summary>
        /// Null on the welcome and finish pages. AddToPage sets it for the image-selection page.
        /// </summary>
        private IWizardPage activePageControl;

        private System.ComponentModel.IContainer components;
        private WizardControl wizardControl;
        private PictureBox pictureBox1;
        private GradientPanel gradientPanel1;
        private Label label1;
        private Label label2;
        private WizardContainer wizardContainer1;
        private WizardControlPage PageWelcome;
        private WizardControlPage PageSelectImages;
        private WizardControlPage PageFinish;
        private SelectImagePage selectImagePage1;
        private SelectImagePage selectImagePage2;
        private CheckBox forceUpdateFromScratchCheckBox;

        /// <summary>
        /// True after BeforeBack and false after BeforeNext. PageSelectImages_PageLoad reads it to
        /// choose whether to revert the earlier selection.
        /// </summary>
        public bool BackClicked { get; private set; }

        private bool HasActivePageControl
        {
            get { return this.activePageControl != null; }
        }

        public override FieldViewer Viewer
        {
            // Returns null whenever no page control is active, as on the welcome and finish pages.
            get { return this.HasActivePageControl ? this.activePageControl.ImageViewer : null; }
        }

        /// <summary>
        /// Defaults to teaching mode. The editing constructor overwrites it with the caller's mode.
        /// </summary>
        private WizardMode viewMode = WizardMode.TeachingMode;

        public PartitionWizard()
        {
            InitializeComponent();

            initThings();

            // The banner picture is added only outside the CellQuant configuration.
            if (!WizardBeacon.IsCellQuantConfig())
                gradientPanel1.Controls.Add(this.pictureBox1);

            model = new PartitionModel();

            // A new recipe starts with an empty teaching list that the later pages fill.
            model.Recipe = new NewPartitionRecipe();
            model.TeachingImages = new FieldList();

            // The page receives the same model instance, so the recipe frame built later from this
            // model sees what the page stores in it.
            pgSelectImage = new SelectImagePage(model);
            pgSelectImage.Dock = DockStyle.Fill;
        }

        public PartitionWizard(NewPartitionRecipe recipe, WizardMode mode, FieldList inputFields)
        {
            InitializeComponent();

            initThings();

            // The mode is stored before the model is built. No other shown code reads it.
            viewMode = mode;

            // OriginalRecipe is a clone taken before any change below, so the snapshot used to
            // restore settings on cancel holds the recipe as it was when the wizard opened.
            model = new PartitionModel()
            {
                Recipe = recipe,
                OriginalRecipe = recipe.Clone() as NewPartitionRecipe,
                InputImages = inputFields
            };

            // When the recipe is flagged to update from scratch, its data and teaching samples are
            // cleared before teaching starts, so the recipe frame opens with no earlier teaching
            // samples.
            if (model.Recipe.UpdateFromScratch)
            {
                model.Recipe.ClearDataIfRequired();

                // In the CellQuantPro configuration the first input field seeds the teaching set.
                // This needs at least one input field; an empty list fails at Fields[0].
                if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuantProGUI)
                    model.TeachingImages.Add(ImagingUtility.CopySingleChannelAndMask(inputFields.Fields[0], 0, 0, 0, 0));

                model.Recipe.TeachingSamples.Clear();
            }

            // Editing an existing recipe skips image selection: the path runs straight from the
            // welcome page to the finish page, where the recipe frame opens.
            setWizardPath(new[] { PageWelcome, PageFinish });
        }

        private void initThings()
        {
            // The option to force an update from scratch is shown only when support is licensed.
            // The finish handler also clears the flag when it is not licensed.
            forceUpdateFromScratchCheckBox.Visible = Settings.IsSupportLicensed;

            // Help is wired once for each construction and opens the partition procedure update
            // topic in the help file.
            wizardControl.HelpButton.Click +=new EventHandler((o, e) => HelpManager.ShowHelp(this, 
                GlobalInfo.HelpFilePath, "Partitionprocedureupdatewizard.html"));
        }

        private void PartitionWizard_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The page is cleared and refilled with layout suspended, so it lays out once. The finally
        /// block resumes layout even if UpdateDisplay throws.
        /// </summary>
        private void AddToPage(WizardControlPage page, IWizardPage pageControl)
        {
            page.SuspendLayout();
            try
            {
                page.Controls.Clear();

                // The active page control is what Viewer returns and what a cancel is passed to,
                // so it is set before the control is shown.
                this.activePageControl = pageControl;
                // UpdateDisplay runs while layout is suspended, so the refreshed contents lay out
                // in one pass when ResumeLayout runs.
                pageControl.UpdateDisplay();

                page.Controls.Add(pgSelectImage);
            }
            finally
            {
                page.ResumeLayout();
            }
        }

        [DocumentationAttribute("Partition Cancel",
            Summary = "This cancels partition procedure update or creation.")]
        public bool CancelWizard()
        {
            // Any answer other than Yes leaves everything untouched and returns false.
            // OnParentFormClosing turns that false into keeping the form open.
            if (MessageBox.Show(RecognitionFrame.WizardClosingMsg, "Wizard", MessageBoxButtons.YesNo) != DialogResult.Yes)
                return false;

            // The page control cancels its own state first. Only then is the model asked to revert
            // the recipe.
            if (this.HasActivePageControl)
                this.activePageControl.Cancel();

            model.RevertRecipeChanges();

            // The movie is paused while the viewer still exists, because ClosingOperation disposes
            // this control next.
            WizardBeacon.PauseMovie(this.activeViewer);
            this.ClosingOperation();

            // The cancel event is raised last, after disposal. The true result tells the caller
            // that cancellation went ahead.
            OnCancelClick(EventArgs.Empty);
            return true;
        }

        protected override void ClosingOperation()
        {
            // Disposal goes through the base Dispose, which calls the Dispose(bool) override below
            // with true, so the designer components are released.
            base.Dispose();
        }

        /// <summary>
        /// Hooking FormClosing sends any attempt to close the parent window through CancelWizard
        /// and its confirmation.
        /// </summary>
        [DocumentationAttribute("Partition Help",
            Summary = "This is the help window for the [[Partition Wizard|partition wizard]].\r\n\r\n[[File:PartHelpTEMP.PNG]]")]
        public void LinkToForm(PartitionWizardForm parentForm)
        {
            parentForm.FormClosing += OnParentFormClosing;
        }

        void PageWelcome_PageLoad(object sender, EventArgs e)
        {
            // The welcome page hosts no page control, so there is no viewer to return and nothing
            // to cancel.
            this.activePageControl = null;
        }

        void PageWelcome_NextClick(object sender, EventArgs e)
        {
            // Only a new recipe validates its input fields here. If validation gives no fields,
            // the wizard closes instead of moving on.
            if (!model.IsPrexistingRecipe)
            {
                model.InputImages = PerformFieldValidation();
                if (model.InputImages == null)
                    CloseFromValidateFields();
            }
        }

        void PageSelectImages_PageLoad(object sender, EventArgs e)
        {
            // Coming back to this page undoes the selection made on the last visit before the page
            // is shown again.
            if (this.BackClicked)
                this.pgSelectImage.RevertChange();

            AddToPage(PageSelectImages, pgSelectImage);
        }

        void PageSelectImages_ValidatePage(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // An invalid selection blocks leaving the page, unless the move is backwards.
            if (!this.pgSelectImage.IsValid && !this.backClick)
            {
                // Cancelling the validation keeps the wizard on this page, and the requirements
                // are shown so the user can see what is missing.
                e.Cancel = true;
                this.pgSelectImage.DisplayValidationRequirements();
            }
        }

        void PageSelectImages_NextClick(object sender, EventArgs e)
        {
            // The selection is committed before OnNext runs.
            this.pgSelectImage.CommitChange();
            this.pgSelectImage.OnNext();
        }

        void PageSelectImages_BackClick(object sender, EventArgs e)
        {
            // BeforeBack has already set BackClicked by the time this runs, so the next PageLoad
            // on this page reverts the selection.
            this.pgSelectImage.OnBack();
        }

        void PageFinish_PageLoad(object sender, EventArgs e)
        {
            // The finish page has no page control of its own. Teaching happens in the separate
            // recipe frame, whose closing event ends the wizard.
            this.activePageControl = null;
            // Cancel and help are hidden here because the recipe frame has its own cancel.
            this.PageFinish.CancelVisible = false;
            this.PageFinish.HelpVisible = false;

            // The frame receives the recipe, both image lists, the existing-recipe flag and the
            // original snapshot, which it may use to restore settings.
            this.recipeFrame = new PartitionRecipeFrame(model.Recipe,
                model.TeachingImages, model.InputImages, model.IsPrexistingRecipe, model.OriginalRecipe);

            WizardBeacon.ShowRecipeFrame(ParentForm, this.recipeFrame);
            // The handler is attached after the frame is shown and removes itself when it runs.
            this.recipeFrame.FormClosed += OnPartitionFrameClosed;
        }

        /// <summary>
        /// Only DialogResult.Yes lets the close go ahead. For example, No or Cancel sets
        /// args.Cancel to true, and an args already cancelled stays cancelled. The same args
        /// instance is returned.
        /// </summary>
        [DocumentationAttribute("Partition Teaching Page",
            Summary = "This is the [[Partition Wizard|partition wizard]] page where the partition procedure is given teaching data. \r\n\r\n[[File:PartDraw.PNG]]\r\n\r\n==Teaching Tab==\r\n\r\n[[File:PartTabDraw.PNG]]\r\n\r\n\r\n==Cursor button==\r\n\r\nSets the pointer to the cursor tool, which the user can use to select existing regions. Selecting this will deselect the [[#Want button|want button]] and the [[#Don't want button|don't want button]].\r\n\r\n\r\n===Want button===\r\n\r\nSets the pointer to the want regions tool. Selecting this will deselect the [[#Cursor button|cursor button]] and the [[#Don't want button|don't want button]].\r\n            \r\n            \r\n===Don't want button===\r\n\r\nSets the cursor to the don't want regions tool. Selecting this will deselect the [[#Cursor button|cursor button]] and the [[#Want button|want button]].\r\n\r\n\r\n===Add Image button=== \r\n\r\nClicking this button will allow the user to add addition recipes to the procedure.\r\n\r\n\r\n===Delete Image button===\r\n\r\nClicking this button will remove the current image from the teaching set.\r\n\r\n\r\n===Teach Button===\r\n\r\nClicking this button will teach the partition procedure using the defined teaching regions.\r\n\r\n\r\n===Threshold===\r\n\r\nAdjusting this will adjust the procedure threshold.\r\n\r\n\r\n===Cell Size===\r\n\r\nAdjusting this will change the value for possible cell sizes.\r\n\r\n\r\n===Create Seeds===\r\n\r\nThis button, after the image has been taught, will generate preview seeds.\r\n\r\n\r\n===Apply===\r\n\r\nUses the current teaching data and seed data to apply the partition procedure to the loaded image.\r\n\r\n\r\n==Input & Output Tab==\r\n\r\n[[File:PartTabIO.PNG]]\r\n\r\n\r\n===Input Segmentation===\r\n\r\nAdjusting the channel and mask in this section will change which channel mask combination is used as input for the partition procedure.\r\n\r\n\r\n===Output Partition===\r\n\r\nAdjusting the channel and mask in this section will change the channel mask combination that the partition procedure will output results to.\r\n\r\n\r\n===Confidence Channel===\r\n\r\nAdjusting this setting will change the channel that the confidence image will be saved to.\r\n\r\n\r\n==Save Button==\r\n\r\nSaves the partition procedure in it's current state, regardless of whether it is ready for application.\r\n\r\n\r\n==Cancel Button==\r\n\r\nCancels all the changes to the partition procedure.",
            Actions = "Clicking the save button will take the user to the [[Partition Finish Page|partition finish page]]\r\n\r\nClicking the cancel button will [[Partition Cancel|cancel]] updates to the partition procedure")]
        public static FormClosingEventArgs EvaluateDialogResultForClosing(
            DialogResult theResult, FormClosingEventArgs args)
        {
            if (theResult != DialogResult.Yes)
                args.Cancel = true;

            return args;
        }

        private void OnPartitionFrameClosed(object sender, FormClosedEventArgs e)
        {
            // Unhooked first so the handler runs only once for this frame.
            this.recipeFrame.FormClosed -= OnPartitionFrameClosed;

            // A cancelled recipe frame closes the wizard without registering or selecting the
            // recipe.
            if (this.recipeFrame.DialogResult == DialogResult.Cancel)
            {
                // The guide is paused only when both the viewer and its guide exist.
                if (this.activeViewer != null && this.activeViewer.Guide != null)
                    this.activeViewer.Guide.Pause();

                // The control is disposed before the cancel event is raised, the same order
                // CancelWizard uses, but here no confirmation is asked and no revert is done.
                ClosingOperation();
                OnCancelClick(EventArgs.Empty);
                return;
            }

            // Any other result hides the frame and finishes, which names, registers and selects
            // the recipe.
            WizardBeacon.HideRecipeFrame(this.ParentForm, this.recipeFrame);
            // The reference is dropped once the frame is hidden, so a later finish page load
            // builds a new frame.
            this.recipeFrame = null;

            // A non-cancel close reuses the finish handler and passes a new EventArgs.
            OnFinishButtonClicked(this, new EventArgs());
        }

        private void OnCancelButtonClicked(object sender, EventArgs e)
        {
            // The result is ignored. If the user answers No, the wizard simply stays open.
            CancelWizard();
        }

        private void OnFinishButtonClicked(object sender, EventArgs e)
        {
            // A new recipe gets a default name and is imported into the object manager. An
            // existing recipe is already registered and keeps its name.
            if (!model.IsPrexistingRecipe)
            {
                // The default name is built from the base text and the recipe's runtime type, and
                // the recipe is named before it is imported.
                model.Recipe.Name = WizardBeacon.GetDefaultProcedureName("Partition Procedure", model.Recipe.GetType());
                ObjectManager.Instance.Import(model.Recipe);
            }

            // This check runs for both new and existing recipes, so a flag set on an unlicensed
            // install never survives the finish.
            if (!Settings.IsSupportLicensed)
                model.Recipe.UpdateFromScratch = false;

            // The finished recipe becomes the selection in the object list.
            MainForm.Instance.SVCellObjectExplorer.SelectedObject = model.Recipe;

            // The wizard is closed before the finish event is raised, and the handler's own event
            // args are passed on.
            CloseWizard();
            OnFinishClick(e);
        }

        private void OnBeforeBackClicked(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Set before the move so the page that loads next can tell a Back move from a Next
            // move.
            BackClicked = true;
        }

        private void OnBeforeNextClicked(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Moving forward clears the flag, so reaching the image-selection page with Next keeps
            // its current selection.
            BackClicked = false;
        }

        void OnParentFormClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing the parent form goes through the same confirmation. Answering No keeps the
            // form open.
            bool doCancel = this.CancelWizard();
            e.Cancel = !doCancel;
        }

        private void forceUpdateFromScratchCheckBox_Click(object sender, EventArgs e)
        {
            // The checkbox writes straight into the recipe. The finish handler resets the flag
            // when support is not licensed.
            model.Recipe.UpdateFromScratch = forceUpdateFromScratchCheckBox.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            // components owns the three wizard pages created with it. It is disposed only on an
            // explicit dispose, not from a finalizer.
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout links the pages in the order welcome, select images, finish, and
        /// attaches the wizard's Finish, Cancel, BeforeNext and BeforeBack events to the handlers
        /// above. Back, Next and Cancel start disabled and hidden on the control, and the finish
        /// page also hides its own Next, Back and Cancel. The finish page hosts the
        /// update-from-scratch checkbox, and PageFinish is set as the initially selected page.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PartitionWizard));
            this.wizardControl = new WizardControl();
            this.pictureBox1 = new PictureBox();
            this.gradientPanel1 = new GradientPanel();
            this.label1 = new Label();
            this.label2 = new Label();
            this.wizardContainer1 = new WizardContainer();
            this.PageWelcome = new WizardControlPage(this.components);
            this.PageSelectImages = new WizardControlPage(this.components);
            this.PageFinish = new WizardControlPage(this.components);
            this.forceUpdateFromScratchCheckBox = new CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.wizardControl)).BeginInit();
            this.wizardControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gradientPanel1)).BeginInit();
            this.gradientPanel1.SuspendLayout();
            this.wizardContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageWelcome)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PageSelectImages)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PageFinish)).BeginInit();
            this.PageFinish.SuspendLayout();
            this.SuspendLayout();
            // 
            // wizardControl
            // 
            this.wizardControl.BackButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.wizardControl.BackButton.Appearance = ButtonAppearance.Office2000;
            this.wizardControl.BackButton.Enabled = false;
            this.wizardControl.BackButton.Location = new Point(365, 432);
            this.wizardControl.BackButton.Name = "backButton";
            this.wizardControl.BackButton.Text = "<< Back";
            this.wizardControl.BackButton.Visible = false;
            this.wizardControl.Banner = this.pictureBox1;
            this.wizardControl.BannerPanel = this.gradientPanel1;
            this.wizardControl.CancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.wizardControl.CancelButton.Appearance = ButtonAppearance.Office2000;
            this.wizardControl.CancelButton.Enabled = false;
            this.wizardControl.CancelButton.Location = new Point(445, 432);
            this.wizardControl.CancelButton.Name = "cancelButton";
            this.wizardControl.CancelButton.Text = "Cancel";
            this.wizardControl.CancelButton.Visible = false;
            this.wizardControl.Controls.Add(this.wizardContainer1);
            this.wizardControl.Controls.Add(this.gradientPanel1);
            this.wizardControl.Description = this.label2;
            this.wizardControl.Dock = DockStyle.Fill;
            this.wizardControl.FinishButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.wizardControl.FinishButton.Appearance = ButtonAppearance.Office2000;
            this.wizardControl.FinishButton.Location = new Point(445, 432);
            this.wizardControl.FinishButton.Name = "finishButton";
            this.wizardControl.FinishButton.Text = "Finish";
            this.wizardControl.GridBagLayout.ContainerControl = this.wizardControl;
            this.wizardControl.HelpButton.Appearance = ButtonAppearance.Office2000;
            this.wizardControl.HelpButton.Location = new Point(525, 432);
            this.wizardControl.HelpButton.Name = "helpButton";
            this.wizardControl.HelpButton.Text = "Help";
            this.wizardControl.Location = new Point(0, 0);
            this.wizardControl.Name = "wizardControl";
            this.wizardControl.NextButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.wizardControl.NextButton.Appearance = ButtonAppearance.Office2000;
            this.wizardControl.NextButton.Enabled = false;
            this.wizardControl.NextButton.Location = new Point(365, 432);
            this.wizardControl.NextButton.Name = "nextButton";
            this.wizardControl.NextButton.Text = "Next >>";
            this.wizardControl.NextButton.Visible = false;
            this.wizardControl.SelectedWizardPage = this.PageFinish;
            this.wizardControl.Size = new Size(605, 460);
            this.wizardControl.TabIndex = 1;
            this.wizardControl.Title = this.label1;
            this.wizardControl.WizardPageContainer = this.wizardContainer1;
            this.wizardControl.WizardPages = new WizardControlPage[] {
                this.PageWelcome,
                this.PageSelectImages,
                this.PageFinish};
            this.wizardControl.Finish += new EventHandler(this.OnFinishButtonClicked);
            this.wizardControl.Cancel += new EventHandler(this.OnCancelButtonClicked);
            this.wizardControl.BeforeNext += new System.ComponentModel.CancelEventHandler(this.OnBeforeNextClicked);
            this.wizardControl.BeforeBack += new System.ComponentModel.CancelEventHandler(this.OnBeforeBackClicked);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.pictureBox1.BorderStyle = BorderStyle.FixedSingle;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new Point(534, 4);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(61, 61);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // gradientPanel1
            // 
            this.gradientPanel1.Border3DStyle = Border3DStyle.Flat;
            this.gradientPanel1.BorderColor = Color.Black;
            this.gradientPanel1.Controls.Add(this.label1);
            this.gradientPanel1.Controls.Add(this.label2);
            this.gradientPanel1.Location = new Point(0, 0);
            this.gradientPanel1.Name = "gradientPanel1";
            this.gradientPanel1.Size = new Size(605, 70);
            this.gradientPanel1.TabIndex = 12;
            // 
            // label1
            // 
            this.label1.Anchor = AnchorStyles.Left;
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold);
            this.label1.Location = new Point(10, 10);
            this.label1.Name = "label1";
            this.label1.Size = new Size(62, 15);
            this.label1.TabIndex = 1;
            this.label1.Text = "Finished";
            // 
            // label2
            // 
            this.label2.Anchor = AnchorStyles.Left;
            this.label2.Font = new Font("Microsoft Sans Serif", 9F);
            this.label2.Location = new Point(20, 30);
            this.label2.Name = "label2";
            this.label2.Size = new Size(383, 15);
            this.label2.TabIndex = 2;
            this.label2.Text = "Congratulations!  You have successfully created a partition procedure.";
            // 
            // wizardContainer1
            // 
            this.wizardContainer1.Controls.Add(this.PageWelcome);
            this.wizardContainer1.Controls.Add(this.PageSelectImages);
            this.wizardContainer1.Controls.Add(this.PageFinish);
            this.wizardContainer1.Location = new Point(0, 70);
            this.wizardContainer1.Name = "wizardContainer1";
            this.wizardContainer1.Size = new Size(605, 349);
            this.wizardContainer1.TabIndex = 1;
            // 
            // PageWelcome
            // 
            this.PageWelcome.BackEnabled = false;
            this.PageWelcome.BorderColor = Color.Black;
            this.PageWelcome.BorderStyle = BorderStyle.None;
            this.PageWelcome.Description = "Welcome!";
            this.PageWelcome.FullPage = false;
            this.PageWelcome.LayoutName = "Card1";
            this.PageWelcome.Location = new Point(0, 0);
            this.PageWelcome.Name = "PageWelcome";
            this.PageWelcome.NextPage = this.PageSelectImages;
            this.PageWelcome.PreviousPage = null;
            this.PageWelcome.Size = new Size(605, 349);
            this.PageWelcome.TabIndex = 1;
            this.PageWelcome.Title = "Partition Procedure";
            this.PageWelcome.NextClick += new EventHandler(this.PageWelcome_NextClick);
            this.PageWelcome.PageLoad += new EventHandler(this.PageWelcome_PageLoad);
            // 
            // PageSelectImages
            // 
            this.PageSelectImages.BorderColor = Color.Black;
            this.PageSelectImages.BorderStyle = BorderStyle.None;
            this.PageSelectImages.Description = "Please Select Your Image";
            this.PageSelectImages.FullPage = false;
            this.PageSelectImages.LayoutName = "Card2";
            this.PageSelectImages.Location = new Point(0, 0);
            this.PageSelectImages.Name = "PageSelectImages";
            this.PageSelectImages.NextPage = this.PageFinish;
            this.PageSelectImages.PreviousPage = this.PageWelcome;
            this.PageSelectImages.Size = new Size(605, 349);
            this.PageSelectImages.TabIndex = 2;
            this.PageSelectImages.Title = "Select Image";
            this.PageSelectImages.BackClick += new EventHandler(this.PageSelectImages_BackClick);
            this.PageSelectImages.NextClick += new EventHandler(this.PageSelectImages_NextClick);
            this.PageSelectImages.ValidatePage += new System.ComponentModel.CancelEventHandler(this.PageSelectImages_ValidatePage);
            this.PageSelectImages.PageLoad += new EventHandler(this.PageSelectImages_PageLoad);
            // 
            // PageFinish
            // 
            this.PageFinish.BackEnabled = false;
            this.PageFinish.BackVisible = false;
            this.PageFinish.BorderColor = Color.Black;
            this.PageFinish.BorderStyle = BorderStyle.None;
            this.PageFinish.CancelEnabled = false;
            this.PageFinish.CancelOverFinish = false;
            this.PageFinish.CancelVisible = false;
            this.PageFinish.Controls.Add(this.forceUpdateFromScratchCheckBox);
            this.PageFinish.Description = "Congratulations!  You have successfully created a partition procedure.";
            this.PageFinish.FullPage = false;
            this.PageFinish.LayoutName = "Card3";
            this.PageFinish.Location = new Point(0, 0);
            this.PageFinish.Name = "PageFinish";
            this.PageFinish.NextEnabled = false;
            this.PageFinish.NextPage = null;
            this.PageFinish.NextVisible = false;
            this.PageFinish.PreviousPage = this.PageSelectImages;
            this.PageFinish.Size = new Size(605, 349);
            this.PageFinish.TabIndex = 3;
            this.PageFinish.Title = "Finished";
            this.PageFinish.PageLoad += new EventHandler(this.PageFinish_PageLoad);
            // 
            // forceUpdateFromScratchCheckBox
            // 
            this.forceUpdateFromScratchCheckBox.AutoSize = true;
            this.forceUpdateFromScratchCheckBox.Location = new Point(413, 6);
            this.forceUpdateFromScratchCheckBox.Name = "forceUpdateFromScratchCheckBox";
            this.forceUpdateFromScratchCheckBox.Size = new Size(191, 17);
            this.forceUpdateFromScratchCheckBox.TabIndex = 0;
            this.forceUpdateFromScratchCheckBox.Text = "Force first time update from scratch";
            this.forceUpdateFromScratchCheckBox.UseVisualStyleBackColor = true;
            this.forceUpdateFromScratchCheckBox.Click += new EventHandler(this.forceUpdateFromScratchCheckBox_Click);
            // 
            // PartitionWizard
            // 
            this.Controls.Add(this.wizardControl);
            this.Name = "PartitionWizard";
            this.Size = new Size(605, 460);
            ((System.ComponentModel.ISupportInitialize)(this.wizardControl)).EndInit();
            this.wizardControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gradientPanel1)).EndInit();
            this.gradientPanel1.ResumeLayout(false);
            this.gradientPanel1.PerformLayout();
            this.wizardContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PageWelcome)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PageSelectImages)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PageFinish)).EndInit();
            this.PageFinish.ResumeLayout(false);
            this.PageFinish.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
