/*
 * Runs a four-page wizard that builds a new enhancement recipe or edits an existing one against an
 * image set. The two constructors fill a shared model and state. The new-recipe path registers a
 * fresh recipe at once, while the edit path keeps a clone as its backup. Picking a FOV copies it
 * into the teaching set. The ops page then opens a separate recipe frame, and closing that frame
 * saves its ops and moves the wizard to the result page. The cancel button, closing the parent
 * form and field validation each undo work in their own way, keyed on IsNewRecipe, ViewMode or a
 * null backup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;
using ValbeVio.SVEnhancement;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVEnhancement.Recipes;
using ValbeVio.SVEnhancement.Controls;
using ValbeVio.SVEnhancement.Views;
using DravoNia.Modeling;
using DravoNia.Recipe;
using SVCell.TelmeRen.Models;
using DravoNia.Modeling.Documentation;
using ValbeVio.MainGUI.Views;
using System.Windows.Forms.Integration;
using System.Linq;

namespace SVCell.TelmeRen
{
    /// <summary>
    /// Four-page wizard (welcome, image selection, operation editing, result) that creates an
    /// enhancement recipe or edits an existing one. On cancel or close, a new recipe is removed and
    /// an existing one may be restored from the backup taken at construction.
    /// </summary>
    [Spec(552)]
    [Spec(554)]
    public class EnhancementWizard : TelmeRenUserControl
    {
        /// <summary>
        /// The four wizard pages are created with this container, and Dispose releases it when
        /// disposing is true.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private WizardControl wizardControl;
        private PictureBox pictureBox1;
        private Label label1;
        private Label label2;
        private WizardControlPage PageSelectFovs;
        private WizardControlPage PageEnhance;
        private WizardControlPage PageWelcome;
        private Panel panel6;
        private Label instructionLabel;
        private FieldViewer singleViewer;
        private WizardControlPage PageEnd;
        private Panel panel17;
        private Label label18;
        private GradientPanel gradientPanel1;
        private WizardZoomBar zoomBar;
        private WizardContainer wizardContainer1;
        private GroupBox gbTemplateOptions;
        private CheckBox cbAllowDuplicate;
        private CheckBox cbAllowDisable;
        private WizardControlPage PageCreateOps;
        /// <summary>
        /// Set from the ops panel while the recipe frame closes. When it is false at finish,
        /// HandleFinishClick drops the recipe's LearningSet.
        /// </summary>
        private bool saveTeachingImage = false;
        private Panel pnlEnhancementControls;
        /// <summary>
        /// Assigned when the ops page loads and set back to null in HandleRecipeFrameClosed.
        /// PageEnd_PageLoad builds a result viewer only while this is non-null.
        /// </summary>
        private EnhancementRecipeFrame eRecipeFrame;
        /// <summary>
        /// Shared by every handler: the recipe being edited, its backup (null for a new recipe),
        /// the image set and the teaching set.
        /// </summary>
        private EnhancementModel model = new EnhancementModel();
        private EnhancementModel Model { get { return model; } }
        /// <summary>
        /// IsNewRecipe and ViewMode are fixed by the constructor and decide cancel handling, FOV
        /// validation, the ops panel layout and the help pages.
        /// </summary>
        private EnhancementWizardState state = new EnhancementWizardState();
        private EnhancementWizardState State { get { return state; } }

        public override WizardMode Mode { get { return State.ViewMode; } }

        /// <summary>
        /// Starts as a parameterless instance with no parent, so Viewer returns activeViewer until
        /// PageEnd_PageLoad replaces and places it.
        /// </summary>
        private PartitionWizard.PartitionPages.ViewImagePage resultViewer = new PartitionWizard.PartitionPages.ViewImagePage();

        public override FieldViewer Viewer
        {
            get
            {
                // Once the result page has placed resultViewer on a parent, callers get its image
                // viewer instead of the selection viewer. PageEnd_PageLoad relies on this when it
                // selects the active FOV.
                if (resultViewer.Parent != null)
                    return resultViewer.ImageViewer;
                // activeViewer is assigned singleViewer in initFieldViewer.
                return this.activeViewer;
            }
        }

        /// <summary>
        /// ClosingOperation calls this, so finishing, cancelling or closing the parent form
        /// disposes the wizard before the finish or cancel event is raised.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Every page leaves NextPage and PreviousPage null here. PageSelectFovs_NextClick and
        /// PageEnd_BackClick set those links at run time. Only Finish, Cancel and AfterPageSelect
        /// are wired here; the rest are wired in initHandlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EnhancementWizard));
            this.wizardControl = new WizardControl();
            this.pictureBox1 = new PictureBox();
            this.gradientPanel1 = new GradientPanel();
            this.label1 = new Label();
            this.label2 = new Label();
            this.wizardContainer1 = new WizardContainer();
            this.PageWelcome = new WizardControlPage(this.components);
            this.PageSelectFovs = new WizardControlPage(this.components);
            this.singleViewer = new FieldViewer();
            this.zoomBar = new WizardZoomBar();
            this.panel6 = new Panel();
            this.instructionLabel = new Label();
            this.PageEnd = new WizardControlPage(this.components);
            this.panel17 = new Panel();
            this.gbTemplateOptions = new GroupBox();
            this.cbAllowDuplicate = new CheckBox();
            this.cbAllowDisable = new CheckBox();
            this.label18 = new Label();
            this.PageCreateOps = new WizardControlPage(this.components);
            this.pnlEnhancementControls = new Panel();
            ((System.ComponentModel.ISupportInitialize)(this.wizardControl)).BeginInit();
            this.wizardControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gradientPanel1)).BeginInit();
            this.gradientPanel1.SuspendLayout();
            this.wizardContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageWelcome)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PageSelectFovs)).BeginInit();
            this.PageSelectFovs.SuspendLayout();
            this.panel6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageEnd)).BeginInit();
            this.PageEnd.SuspendLayout();
            this.panel17.SuspendLayout();
            this.gbTemplateOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageCreateOps)).BeginInit();
            this.PageCreateOps.SuspendLayout();
            this.SuspendLayout();
            // 
            // wizardControl
            // 
            this.wizardControl.BackButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.wizardControl.BackButton.Appearance = Syncfusion.Windows.Forms.ButtonAppearance.Office2000;
            this.wizardControl.BackButton.Location = new Point(416, 475);
            this.wizardControl.BackButton.Name = "backButton";
            this.wizardControl.BackButton.Text = "<< Back";
            this.wizardControl.Banner = this.pictureBox1;
            this.wizardControl.BannerPanel = this.gradientPanel1;
            this.wizardControl.CancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.wizardControl.CancelButton.Appearance = Syncfusion.Windows.Forms.ButtonAppearance.Office2000;
            this.wizardControl.CancelButton.Location = new Point(571, 475);
            this.wizardControl.CancelButton.Name = "cancelButton";
            this.wizardControl.CancelButton.Text = "Cancel";
            this.wizardControl.Controls.Add(this.wizardContainer1);
            this.wizardControl.Controls.Add(this.gradientPanel1);
            this.wizardControl.Description = this.label2;
            this.wizardControl.Dock = DockStyle.Fill;
            this.wizardControl.FinishButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.wizardControl.FinishButton.Appearance = Syncfusion.Windows.Forms.ButtonAppearance.Office2000;
            this.wizardControl.FinishButton.Location = new Point(571, 475);
            this.wizardControl.FinishButton.Name = "finishButton";
            this.wizardControl.FinishButton.Text = "Finish";
            this.wizardControl.FinishButton.Visible = false;
            this.wizardControl.GridBagLayout.ContainerControl = this.wizardControl;
            this.wizardControl.HelpButton.Appearance = Syncfusion.Windows.Forms.ButtonAppearance.Office2000;
            this.wizardControl.HelpButton.Location = new Point(651, 475);
            this.wizardControl.HelpButton.Name = "helpButton";
            this.wizardControl.HelpButton.Text = "Help";
            this.wizardControl.Location = new Point(0, 0);
            this.wizardControl.Name = "wizardControl";
            this.wizardControl.NextButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.wizardControl.NextButton.Appearance = Syncfusion.Windows.Forms.ButtonAppearance.Office2000;
            this.wizardControl.NextButton.Location = new Point(491, 475);
            this.wizardControl.NextButton.Name = "nextButton";
            this.wizardControl.NextButton.Text = "Next >>";
            this.wizardControl.SelectedWizardPage = this.PageCreateOps;
            this.wizardControl.Size = new Size(731, 503);
            this.wizardControl.TabIndex = 0;
            this.wizardControl.Title = this.label1;
            this.wizardControl.WizardPageContainer = this.wizardContainer1;
            this.wizardControl.WizardPages = new WizardControlPage[] {
                this.PageWelcome,
                this.PageSelectFovs,
                this.PageCreateOps,
                this.PageEnd};
            this.wizardControl.Finish += new EventHandler(this.HandleFinishClick);
            this.wizardControl.Cancel += new EventHandler(this.HandleCancelClick);
            this.wizardControl.AfterPageSelect += new Syncfusion.Windows.Forms.Tools.Wizard.WizardPageSelectEventHandler(this.HandleAfterPageSelect);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.pictureBox1.BorderStyle = BorderStyle.FixedSingle;
            this.pictureBox1.Image = ((Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new Point(660, 4);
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
            this.gradientPanel1.Size = new Size(731, 70);
            this.gradientPanel1.TabIndex = 12;
            // 
            // label1
            // 
            this.label1.Anchor = AnchorStyles.Left;
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold);
            this.label1.Location = new Point(10, 10);
            this.label1.Name = "label1";
            this.label1.Size = new Size(72, 15);
            this.label1.TabIndex = 1;
            this.label1.Text = "Page Title";
            // 
            // label2
            // 
            this.label2.Anchor = AnchorStyles.Left;
            this.label2.Font = new Font("Microsoft Sans Serif", 9F);
            this.label2.Location = new Point(20, 30);
            this.label2.Name = "label2";
            this.label2.Size = new Size(231, 15);
            this.label2.TabIndex = 2;
            this.label2.Text = "This is the description of the Wizard Page";
            // 
            // wizardContainer1
            // 
            this.wizardContainer1.Controls.Add(this.PageWelcome);
            this.wizardContainer1.Controls.Add(this.PageSelectFovs);
            this.wizardContainer1.Controls.Add(this.PageCreateOps);
            this.wizardContainer1.Controls.Add(this.PageEnd);
            this.wizardContainer1.Location = new Point(0, 70);
            this.wizardContainer1.Name = "wizardContainer1";
            this.wizardContainer1.Size = new Size(731, 392);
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
            this.PageWelcome.NextPage = null;
            this.PageWelcome.PreviousPage = null;
            this.PageWelcome.Size = new Size(731, 392);
            this.PageWelcome.TabIndex = 1;
            this.PageWelcome.Title = "Enhancement Procedure";
            this.PageWelcome.NextClick += new EventHandler(this.PageWelcome_NextClick);
            this.PageWelcome.PageLoad += new EventHandler(this.PageWelcome_PageLoad);
            // 
            // PageSelectFovs
            // 
            this.PageSelectFovs.BorderColor = Color.Black;
            this.PageSelectFovs.BorderStyle = BorderStyle.None;
            this.PageSelectFovs.Controls.Add(this.singleViewer);
            this.PageSelectFovs.Controls.Add(this.zoomBar);
            this.PageSelectFovs.Controls.Add(this.panel6);
            this.PageSelectFovs.Description = "";
            this.PageSelectFovs.FullPage = false;
            this.PageSelectFovs.LayoutName = "Card2";
            this.PageSelectFovs.Location = new Point(0, 0);
            this.PageSelectFovs.Name = "PageSelectFovs";
            this.PageSelectFovs.NextPage = null;
            this.PageSelectFovs.PreviousPage = null;
            this.PageSelectFovs.Size = new Size(731, 392);
            this.PageSelectFovs.TabIndex = 0;
            this.PageSelectFovs.Title = "Select Image Set";
            this.PageSelectFovs.BackClick += new EventHandler(this.PageSelectFovs_BackClick);
            this.PageSelectFovs.NextClick += new EventHandler(this.PageSelectFovs_NextClick);
            this.PageSelectFovs.ValidatePage += new CancelEventHandler(this.PageSelectFovs_ValidatePage);
            this.PageSelectFovs.PageLoad += new EventHandler(this.PageSelectFovs_PageLoad);
            // 
            // singleViewer
            // 
            this.singleViewer.AllowDrop = true;
            this.singleViewer.BackgroundImage = ((Image)(resources.GetObject("singleViewer.BackgroundImage")));
            this.singleViewer.CurrentViewMode = ValbeVio.MainGUI.GlobalInfo.DefaultViewMode;
            this.singleViewer.Dock = DockStyle.Fill;
            this.singleViewer.Location = new Point(0, 26);
            this.singleViewer.Name = "singleViewer";
            this.singleViewer.ShowMBar = true;
            this.singleViewer.Size = new Size(382, 366);
            this.singleViewer.TabIndex = 17;
            // 
            // zoomBar
            // 
            this.zoomBar.Dock = DockStyle.Top;
            this.zoomBar.Location = new Point(0, 0);
            this.zoomBar.Name = "zoomBar";
            this.zoomBar.ShowImage = false;
            this.zoomBar.ShowImageVisible = false;
            this.zoomBar.Size = new Size(382, 26);
            this.zoomBar.TabIndex = 20;
            this.zoomBar.ToggleMaskOn = false;
            this.zoomBar.ToggleMaskVisible = true;
            this.zoomBar.ViewControlsVisible = false;
            this.zoomBar.ZoomControlsEnabled = true;
            // 
            // panel6
            // 
            this.panel6.BorderStyle = BorderStyle.FixedSingle;
            this.panel6.Controls.Add(this.instructionLabel);
            this.panel6.Dock = DockStyle.Right;
            this.panel6.Location = new Point(382, 0);
            this.panel6.Name = "panel6";
            this.panel6.Size = new Size(349, 392);
            this.panel6.TabIndex = 13;
            // 
            // instructionLabel
            // 
            this.instructionLabel.AutoEllipsis = true;
            this.instructionLabel.AutoSize = true;
            this.instructionLabel.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.instructionLabel.Location = new Point(3, -1);
            this.instructionLabel.Name = "instructionLabel";
            this.instructionLabel.Padding = new Padding(0, 3, 0, 3);
            this.instructionLabel.Size = new Size(142, 21);
            this.instructionLabel.TabIndex = 1;
            this.instructionLabel.Text = "Select a teaching image.";
            // 
            // PageEnd
            // 
            this.PageEnd.BorderColor = Color.Black;
            this.PageEnd.BorderStyle = BorderStyle.None;
            this.PageEnd.CancelEnabled = false;
            this.PageEnd.CancelOverFinish = false;
            this.PageEnd.CancelVisible = false;
            this.PageEnd.Controls.Add(this.panel17);
            this.PageEnd.Description = "Congratulations! You have successfully created an enhancement procedure.";
            this.PageEnd.FullPage = false;
            this.PageEnd.LayoutName = "Card4";
            this.PageEnd.Location = new Point(0, 0);
            this.PageEnd.Name = "PageEnd";
            this.PageEnd.NextEnabled = false;
            this.PageEnd.NextPage = null;
            this.PageEnd.PreviousPage = null;
            this.PageEnd.Size = new Size(731, 392);
            this.PageEnd.TabIndex = 4;
            this.PageEnd.Title = "Wizard Complete";
            this.PageEnd.BackClick += new EventHandler(this.PageEnd_BackClick);
            this.PageEnd.NextClick += new EventHandler(this.PageEnd_NextClick);
            this.PageEnd.ValidatePage += new CancelEventHandler(this.PageEnd_ValidatePage);
            this.PageEnd.PageLoad += new EventHandler(this.PageEnd_PageLoad);
            // 
            // panel17
            // 
            this.panel17.BorderStyle = BorderStyle.FixedSingle;
            this.panel17.Controls.Add(this.gbTemplateOptions);
            this.panel17.Controls.Add(this.label18);
            this.panel17.Dock = DockStyle.Right;
            this.panel17.Location = new Point(382, 0);
            this.panel17.Name = "panel17";
            this.panel17.Size = new Size(349, 392);
            this.panel17.TabIndex = 9;
            // 
            // gbTemplateOptions
            // 
            this.gbTemplateOptions.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.gbTemplateOptions.Controls.Add(this.cbAllowDuplicate);
            this.gbTemplateOptions.Controls.Add(this.cbAllowDisable);
            this.gbTemplateOptions.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.gbTemplateOptions.Location = new Point(6, 5);
            this.gbTemplateOptions.Name = "gbTemplateOptions";
            this.gbTemplateOptions.Size = new Size(334, 74);
            this.gbTemplateOptions.TabIndex = 32;
            this.gbTemplateOptions.TabStop = false;
            this.gbTemplateOptions.Text = "Advanced Options";
            // 
            // cbAllowDuplicate
            // 
            this.cbAllowDuplicate.AutoSize = true;
            this.cbAllowDuplicate.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.cbAllowDuplicate.Location = new Point(6, 45);
            this.cbAllowDuplicate.Name = "cbAllowDuplicate";
            this.cbAllowDuplicate.Size = new Size(256, 19);
            this.cbAllowDuplicate.TabIndex = 1;
            this.cbAllowDuplicate.Text = "Allow end user to duplicate this procedure.";
            this.cbAllowDuplicate.UseVisualStyleBackColor = true;
            // 
            // cbAllowDisable
            // 
            this.cbAllowDisable.AutoSize = true;
            this.cbAllowDisable.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.cbAllowDisable.Location = new Point(6, 20);
            this.cbAllowDisable.Name = "cbAllowDisable";
            this.cbAllowDisable.Size = new Size(246, 19);
            this.cbAllowDisable.TabIndex = 0;
            this.cbAllowDisable.Text = "Allow end user to disable this procedure.";
            this.cbAllowDisable.UseVisualStyleBackColor = true;
            // 
            // label18
            // 
            this.label18.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.label18.AutoEllipsis = true;
            this.label18.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label18.Location = new Point(3, 367);
            this.label18.Name = "label18";
            this.label18.Size = new Size(329, 23);
            this.label18.TabIndex = 31;
            this.label18.Text = "Click \"Finish\" to end.";
            // 
            // PageCreateOps
            // 
            this.PageCreateOps.BorderColor = Color.Black;
            this.PageCreateOps.BorderStyle = BorderStyle.None;
            this.PageCreateOps.Description = "This is the description of the Wizard Page";
            this.PageCreateOps.FullPage = false;
            this.PageCreateOps.LayoutName = "Card3";
            this.PageCreateOps.Location = new Point(0, 0);
            this.PageCreateOps.Name = "PageCreateOps";
            this.PageCreateOps.NextPage = null;
            this.PageCreateOps.PreviousPage = null;
            this.PageCreateOps.Size = new Size(731, 392);
            this.PageCreateOps.TabIndex = 2;
            this.PageCreateOps.Title = "Page Title";
            this.PageCreateOps.PageLoad += new EventHandler(this.PageCreateOpsLoad);
            // 
            // pnlEnhancementControls
            // 
            this.pnlEnhancementControls.Dock = DockStyle.Fill;
            this.pnlEnhancementControls.Location = new Point(0, 0);
            this.pnlEnhancementControls.Name = "pnlEnhancementControls";
            this.pnlEnhancementControls.Size = new Size(731, 392);
            this.pnlEnhancementControls.TabIndex = 0;
            // 
            // EnhancementWizard
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.wizardControl);
            this.Name = "EnhancementWizard";
            this.Size = new Size(731, 503);
            ((System.ComponentModel.ISupportInitialize)(this.wizardControl)).EndInit();
            this.wizardControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gradientPanel1)).EndInit();
            this.gradientPanel1.ResumeLayout(false);
            this.gradientPanel1.PerformLayout();
            this.wizardContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PageWelcome)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PageSelectFovs)).EndInit();
            this.PageSelectFovs.ResumeLayout(false);
            this.panel6.ResumeLayout(false);
            this.panel6.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageEnd)).EndInit();
            this.PageEnd.ResumeLayout(false);
            this.panel17.ResumeLayout(false);
            this.gbTemplateOptions.ResumeLayout(false);
            this.gbTemplateOptions.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageCreateOps)).EndInit();
            this.PageCreateOps.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Creates a new recipe in teaching mode. OriginalRecipe stays null, which
        /// RevertTemporaryChanges treats as the mark of a new recipe.
        /// </summary>
        public EnhancementWizard(DravoNia.Imaging.FieldList imageSet)
        {
            // Must run first, because every later step uses the controls it creates.
            InitializeComponent();

            // pictureBox1 is already set as the banner, but it is put into the gradient panel only
            // when IsCellQuantConfig returns false.
            if (!WizardBeacon.IsCellQuantConfig())
                gradientPanel1.Controls.Add(pictureBox1);

            Model.Recipe = new ValbeVio.SVEnhancement.Recipes.EnhancementRecipe();
            Model.Recipe.IsUpdateable = true;
            // Marks the recipe as updateable and as created by this wizard.
            Model.Recipe.WizardCreatedRecipe = true;

            // The default name is built from the base text and the recipe's runtime type.
            Model.Recipe.Name = WizardBeacon.GetDefaultProcedureName("Enhancement Procedure", Model.Recipe.GetType());

            Model.ImageSet = imageSet;
            // The recipe is registered before the user has done anything, so every cancel or close
            // path has to remove it again.
            ObjectManager.Instance.Import(Model.Recipe);

            // HandleCancelClick uses IsNewRecipe to remove the recipe, while
            // RevertTemporaryChanges uses the null OriginalRecipe for the same purpose.
            State.IsNewRecipe = true;
            State.ViewMode = WizardMode.TeachingMode;

            // initFieldViewer runs before initHandlers because the LUT handlers wired there pass
            // activeViewer, which initFieldViewer assigns.
            initFieldViewer();
            initHandlers();
        }

        /// <summary>
        /// Edits an existing recipe. The clone is taken before any edit so that cancel or close can
        /// rebuild the recipe from it.
        /// </summary>
        public EnhancementWizard(EnhancementRecipe recipe, DravoNia.Imaging.FieldList imageSet, WizardMode mode)
        {
            InitializeComponent();

            if (!WizardBeacon.IsCellQuantConfig())
                gradientPanel1.Controls.Add(pictureBox1);

            // The caller's recipe is edited in place, so every change is visible outside the
            // wizard until a cancel or close restores it.
            Model.Recipe = recipe;
            Model.OriginalRecipe = (EnhancementRecipe)recipe.Clone();

            Model.ImageSet = imageSet;

            State.IsNewRecipe = false;
            // The caller's mode decides the ops panel layout, whether more than one FOV may be
            // selected, the help pages and whether cancel restores the recipe.
            State.ViewMode = mode;

            initFieldViewer();
            initHandlers();
        }

        private void initHandlers()
        {
            // These handlers are attached next to the ones the designer wires. Back, next and the
            // gallery FOV change are hooked only here.
            wizardControl.BeforeBack += new System.ComponentModel.CancelEventHandler(HandleBeforeBackClick);
            wizardControl.BeforeNext += new System.ComponentModel.CancelEventHandler(HandleBeforeNextClick);
            wizardControl.Help += new EventHandler(HandleHelpClick);
            zoomBar.LUTToggled += new EventHandler(HandleLUTToggled);
            singleViewer.Gallery.ActiveFovChanged += new EventHandler<IndexChangedEventArgs>(HandleActiveFOVChanged);
        }

        private void initFieldViewer()
        {
            singleViewer.AllowDrop = true;
            singleViewer.Dock = System.Windows.Forms.DockStyle.Fill;
            // Overrides the designer's ShowMBar = true.
            singleViewer.ShowMBar = false;
            singleViewer.Gallery.AddAllKnownTools();
            // Lets the LUT state be chosen from the precision of the first field list given to
            // this viewer.
            singleViewer.FListSet += singleViewer_FListSet;

            // Set the current active Viewer
            activeViewer = singleViewer;

            // The closing prompt is hooked now if the control already sits on a form, otherwise
            // once its handle is created.
            if (this.ParentForm != null)
                this.ParentForm.FormClosing += new FormClosingEventHandler(ParentForm_FormClosing);
            else
                this.HandleCreated += HookParentFormClosing;
        }

        /// <summary>
        /// If no parent form exists yet, the handler stays subscribed and tries again on a later
        /// HandleCreated. Once it hooks FormClosing it unsubscribes, so the closing prompt is
        /// attached only once.
        /// </summary>
        private void HookParentFormClosing(object sender, EventArgs e)
        {
            if (this.ParentForm == null)
                return;
            this.HandleCreated -= HookParentFormClosing;
            this.ParentForm.FormClosing += new FormClosingEventHandler(ParentForm_FormClosing);
        }

        private void singleViewer_FListSet(object sender, EventArgs e)
        {
            FieldViewer viewer = sender as FieldViewer;

            if (viewer == null)
                return;

            // Without a field list or a zoom bar there is nothing to inspect or toggle.
            if (viewer.FList == null)
                return;

            if (zoomBar == null)
                return;

            // We check if any FOV in this field viewer contains pixel type of ushort
            IList<DravoNia.Imaging.Field> fields = viewer.FList.Fields;

            // Any field deeper than 8 bits (for example 12 or 16) turns the LUT on. This only ever
            // switches it on, never off.
            bool any = fields.Any(field => { return field.BasePrecision > 8; });

            // For example, fields of 8 and 12 bits make any true and the LUT is switched on. If
            // every field is 8 bits, LUTOn keeps whatever state it had.
            if (any)
            {
                // This is the first time the image is loaded and we need to decide the LUT toggle button state,
                // so update its state here.
                zoomBar.LUTOn = true;
            }
        }

        /// <summary>
        /// The options box is visible only when the developer feature license check passes. The
        /// checkboxes are then loaded from the recipe's two template flags.
        /// </summary>
        private void initTemplateOptions(EnhancementRecipe recipe)
        {
            this.gbTemplateOptions.Visible = ValbeVio.LicenseControl.SVLicenseControl.Instance.Check(ValbeVio.LicenseControl.SVLicenseControl.DeveloperFeature);
            // Detach the handler before setting Checked. Otherwise loading the recipe's values
            // would fire TemplateOptionCheckChanged and set TemplateEnabled as a side effect.
            this.cbAllowDisable.CheckedChanged -= TemplateOptionCheckChanged;
            this.cbAllowDuplicate.CheckedChanged -= TemplateOptionCheckChanged;

            this.cbAllowDisable.Checked = recipe.TemplateCanBeDisabledByUser;
            this.cbAllowDuplicate.Checked = recipe.TemplateCanBeDuplicatedByUser;

            // Reattached so that later clicks by the user write back to the recipe.
            this.cbAllowDisable.CheckedChanged += TemplateOptionCheckChanged;
            this.cbAllowDuplicate.CheckedChanged += TemplateOptionCheckChanged;
        }

        /// <summary>
        /// Called only when the parent form closes with "Yes". It either withdraws a new recipe or
        /// rebuilds an edited one in place from OriginalRecipe.
        /// </summary>
        private void RevertTemporaryChanges()
        {
            // A null backup means the recipe was created by this wizard, so it is withdrawn
            // entirely instead of restored.
            if (Model.OriginalRecipe == null)
            {
                // This is a newly created recipe.

                // Removes the recipe from the object explorer.
                WizardBeacon.GetObjectManager().Remove(Model.Recipe);
                // The recipe is removed from both the object manager and the recipes tree view
                // that WizardBeacon returns.
                WizardBeacon.GetRecipesTreeView().Remove(Model.Recipe);

                // Make sure the recipe is discarded.
                Model.Recipe = null;
            }
            else
            {
                // Reverts changes in the enhancement template by redoing backups.
                Model.Recipe.Clear();
                // Each backup op is wrapped in a new FendevoOp, so the recipe never holds the
                // backup's own instances.
                Model.Recipe.AddOp(Model.OriginalRecipe.OpsSequence.Select(op => new FendevoOp(op)));
                // ArrayList.Clone is a shallow copy: the list is new, but its elements are the
                // backup's.
                Model.Recipe.AltOpsSequence = (ArrayList)Model.OriginalRecipe.AltOpsSequence.Clone();
            }
        }

        /// <summary>
        /// Callers raise OnFinishClick or OnCancelClick right after this, on the disposed control.
        /// </summary>
        protected override void ClosingOperation()
        {
            this.Dispose();
        }

        #region PAGE_SPECIFIED_METHODS
        /// <summary>
        /// Moves the shared zoom bar and the selection viewer onto whichever page is selected. The
        /// zoom bar moves only if it already has a parent.
        /// </summary>
        protected void moveFieldViewer()
        {
            // The welcome page shows no viewer, so nothing is moved there.
            if (wizardControl.SelectedWizardPage == null || wizardControl.SelectedWizardPage == PageWelcome)
                return;

            // The zoom bar
            if (zoomBar.Parent != null)
            {
                zoomBar.Parent.Controls.Remove(zoomBar);
                wizardControl.SelectedWizardPage.Controls.Add(zoomBar);
                zoomBar.BringToFront();
                zoomBar.Refresh();
            }

            // The single field viewer
            if (singleViewer != null)
            {
                // Detached from its old parent before it is added to the selected page.
                RemoveViewerFromParent(singleViewer);
                wizardControl.SelectedWizardPage.Controls.Add(singleViewer);
            }

            // Make sure we bring the active viewer to front
            if (activeViewer != null)
            {
                activeViewer.BringToFront();
            }
        }

        private void PageWelcome_PageLoad(object sender, EventArgs e)
        {

        }

        private void PageWelcome_NextClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs each time the selection page loads and reloads the model's image set into the
        /// viewer.
        /// </summary>
        [Spec(555)]
        private void PageSelectFovs_PageLoad(object sender, EventArgs e)
        {
            // With an empty image set, the user is asked for fields. If none result, the page
            // stays without an image list.
            if (Model.ImageSet.Fields.Count == 0)
            {
                // The returned list replaces the model's image set and may be null. In that case
                // the early return leaves the viewer's list unchanged.
                Model.ImageSet = this.PerformFieldValidation();
                if (Model.ImageSet == null || Model.ImageSet.Fields.Count == 0)
                    return;
            }

            activeViewer.FList = Model.ImageSet;
            // Fits all images of the set into the gallery view.
            activeViewer.Gallery.ZoomToAll(true);

            activeViewer.BringToFront();
        }

        /// <summary>
        /// For example, two FOVs selected in teaching mode show the error and keep the page. With
        /// zero or one selected, or in any other mode, the page is accepted.
        /// </summary>
        [Spec(555)]
        private void PageSelectFovs_ValidatePage(object sender, CancelEventArgs e)
        {
            // Only teaching mode limits selection to one image; other modes accept several.
            if (State.ViewMode == WizardMode.TeachingMode && activeViewer.SelectedFovs.Count > 1)
            {
                MessageBox.Show("Please select only one teaching image.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                e.Cancel = true;
            }
        }

        private void PageSelectFovs_BackClick(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Uses the viewer's ActiveFov, not the SelectedFovs list that validation checked.
        /// </summary>
        [Spec(555)]
        private void PageSelectFovs_NextClick(object sender, EventArgs e)
        {
            // The teaching set is built from ActiveFov.Clone() rather than the viewer's FOV
            // itself.
            Model.TeachingSet = new DravoNia.Imaging.FieldList(activeViewer.ActiveFov.Clone());

            // The designer leaves NextPage null, so the link to the ops page is made here at run
            // time.
            PageSelectFovs.NextPage = PageCreateOps;
            // The back link is set as well, so Back from the ops page returns here.
            PageSelectFovs.NextPage.PreviousPage = PageSelectFovs;
        }

        /// <summary>
        /// Runs on entry to the ops page and opens a new recipe frame each time.
        /// </summary>
        private void PageCreateOpsLoad(object sender, EventArgs e)
        {
            displayEnhancementFrame();
            // The enhancement frame now shows the image, so the selection viewer is detached from
            // the page.
            RemoveViewerFromParent(singleViewer);
        }

        private void PageCreateOpsNext(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Layout stays suspended while the result viewer is swapped, and the finally block resumes
        /// it even if SelectActiveFov throws.
        /// </summary>
        private void PageEnd_PageLoad(object sender, EventArgs e)
        {
            PageEnd.SuspendLayout();
            try
            {
                // The previous result viewer is removed on every load so that coming back to this
                // page never stacks a second result viewer.
                PageEnd.Controls.Remove(resultViewer);

                if (eRecipeFrame != null)
                {
                    // The result is shown from the frame's field list together with the edited
                    // recipe.
                    resultViewer = new PartitionWizard.PartitionPages.ViewImagePage(eRecipeFrame.Viewer.FList, Model.Recipe);
                    // Fills the space left of panel17, which is docked to the right.
                    resultViewer.Dock = DockStyle.Fill;
                    PageEnd.Controls.Add(resultViewer);
                }

                // This procedure is done after adding enhancement frame viewer back to page 4
                // so viewer of the frame doesn't get the focus.
                Viewer.SelectActiveFov();
            }
            finally
            {
                PageEnd.ResumeLayout();
            }
        }

        private void PageEnd_ValidatePage(object sender, CancelEventArgs e)
        {
        }

        private void PageEnd_BackClick(object sender, EventArgs e)
        {
            // Points NextPage at PageEnd itself, while the previous page is pinned to the ops
            // page.
            PageEnd.NextPage = PageEnd;
            // Back from the result page returns to the ops page.
            PageEnd.PreviousPage = PageCreateOps;
        }

        private void PageEnd_NextClick(object sender, EventArgs e)
        {

        }
        #endregion

        /// <summary>
        /// The removal happens before the base close logic runs.
        /// </summary>
        protected override void CloseFromValidateFields()
        {
            // Only teaching mode removes the recipe here; other modes leave it registered.
            if (State.ViewMode == WizardMode.TeachingMode)
            {
                // Removes the model when the user cancels the wizard
                ObjectManager.Instance.Remove(Model.Recipe);
                // The tree view is updated for the recipe that was just removed.
                ValbeVio.MainGUI.MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.Update(Model.Recipe);
            }

            base.CloseFromValidateFields();
        }

        /// <summary>
        /// Opens the ops editor as a separate frame on the parent form. Its closing handlers drive
        /// the rest of the wizard.
        /// </summary>
        private void displayEnhancementFrame()
        {
            // The frame works on TeachingSetClone, not on TeachingSet itself.
            eRecipeFrame = new EnhancementRecipeFrame(Model.Recipe, Model.TeachingSetClone);

            eRecipeFrame.FormClosing += HandleRecipeFrameClosing;
            eRecipeFrame.FormClosed += HandleRecipeFrameClosed;
            // Both close handlers are attached before the frame is shown, so no close is missed.
            WizardBeacon.ShowRecipeFrame(this.ParentForm, eRecipeFrame);

            // This is the recipe page.                
            if (State.ViewMode == WizardMode.TeachingMode ||
                State.ViewMode == WizardMode.AutoMode)
            {
                // Show the recipe page as a single panel
                ValbeVio.MainGUI.DotNetBar.NavigationPaneEx navEx = eRecipeFrame.RightSidePanel[ValbeVio.SVEnhancement.SVEnhancement.EnhancementTag] as ValbeVio.MainGUI.DotNetBar.NavigationPaneEx;
                // In teaching and auto mode the right-side navigation pane opens on the image
                // enhancement bar.
                navEx.ShowAsSinglePanel = false;
                navEx.SelectedNavBar = navEx.ImageEnhancementNavBar;
            }
            else
            {
                // In the other modes, the parameterize button depends on the developer license
                // check and the panel view on Settings.IsDeveloper.
                EnhancementOpsPanel opsPanel = eRecipeFrame.ConfigTabControl as EnhancementOpsPanel;
                opsPanel.ShowParameterizeButton = ValbeVio.LicenseControl.SVLicenseControl.Instance.Check(ValbeVio.LicenseControl.SVLicenseControl.DeveloperFeature);
                opsPanel.ViewMode = ValbeVio.MainGUI.Settings.IsDeveloper ? EnhancementOpsPanel.View.DeveloperMode : EnhancementOpsPanel.View.NonDeveloperMode;
            }
        }

        /// <summary>
        /// Runs when the wizard's Finish event fires.
        /// </summary>
        private void HandleFinishClick(object sender, EventArgs e)
        {
            // The teaching image is kept only if the ops panel's SaveTeachingImage was set when
            // the frame closed.
            if (!saveTeachingImage)
                Model.Recipe.LearningSet = null;

            // The recipe is selected in the explorer before ClosingOperation disposes this
            // control.
            ValbeVio.MainGUI.MainForm.Instance.SVCellObjectExplorer.SelectedObject = Model.Recipe;
            // Disposal happens before the finish event is raised to listeners.
            ClosingOperation();
            OnFinishClick(e);
        }

        /// <summary>
        /// The prompt runs on every cancel. e is checked for CancelEventArgs because the handler is
        /// declared with plain EventArgs.
        /// </summary>
        private void HandleCancelClick(object sender, EventArgs e)
        {
            if (MessageBox.Show(RecognitionFrame.WizardClosingMsg, "Wizard", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // A new recipe is removed outright. In review-only and update mode the recipe is
                // rebuilt from the backup, as in RevertTemporaryChanges.
                if (State.IsNewRecipe)
                {
                    // Removes the newly created recipe.
                    ObjectManager.Instance.Remove(Model.Recipe);
                }
                else if (State.ViewMode == WizardMode.ReviewOnlyMode || State.ViewMode == WizardMode.UpdateMode)
                {
                    // Restores the recipe.
                    Model.Recipe.Clear();
                    // Same rebuild as RevertTemporaryChanges. An existing recipe opened in
                    // teaching or auto mode is not restored on this path.
                    Model.Recipe.AddOp(Model.OriginalRecipe.OpsSequence.Select(op => new FendevoOp(op)));
                    Model.Recipe.AltOpsSequence = (ArrayList)Model.OriginalRecipe.AltOpsSequence.Clone();
                }

                // Any running movie on the active viewer is paused before the control is disposed.
                WizardBeacon.PauseMovie(activeViewer);
                ClosingOperation();
                OnCancelClick(e);
            }
            else
            {
                // On "No", a cancellable event is cancelled so the wizard stays open.
                if (e is System.ComponentModel.CancelEventArgs)
                    (e as System.ComponentModel.CancelEventArgs).Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Nothing is shown when the help file path does not exist. Otherwise one topic is chosen
        /// by mode and page name.
        /// </summary>
        private void HandleHelpClick(object sender, EventArgs e)
        {
            if (System.IO.File.Exists(ValbeVio.MainGUI.GlobalInfo.HelpFilePath))
            {
                string helpFile = "";

                // Update mode shows the same help page whatever page is selected.
                if (State.ViewMode != WizardMode.UpdateMode)
                {
                    // For example, PageSelectFovs outside update mode opens selectfovs3.html, and
                    // an unknown page name falls back to the wizard's welcome topic.
                    switch (wizardControl.SelectedWizardPage.Name)
                    {
                        case "PageWelcome":
                            {
                                helpFile = "enhancementprocedurewizard.html";
                                break;
                            }
                        case "PageSelectFovs":
                            {
                                helpFile = "selectfovs3.html";
                                break;
                            }
                        case "PageCreateOps":
                            {
                                helpFile = "enhancementfunctions.html";
                                break;
                            }
                        case "PageEnd":
                            {
                                helpFile = "createtheprocedure.html";
                                break;
                            }
                        default:
                            {
                                helpFile = "enhancementprocedurewizard.html";
                                break;
                            }
                    }
                }
                else // UPDATE WIZARD HELP 
                {
                    // Every case here, including the default, yields the same update-wizard topic.
                    switch (wizardControl.SelectedWizardPage.Name)
                    {
                        case "PageWelcome":
                            {
                                helpFile = "Enhancementprocedureupdatewizard.html";
                                break;
                            }
                        case "PageSelectFovs":
                            {
                                helpFile = "Enhancementprocedureupdatewizard.html";
                                break;
                            }
                        case "PageCreateOps":
                            {
                                helpFile = "Enhancementprocedureupdatewizard.html";
                                break;
                            }
                        case "PageEnd":
                            {
                                helpFile = "Enhancementprocedureupdatewizard.html";
                                break;
                            }
                        case "PageStdFeatures":
                            {
                                helpFile = "Enhancementprocedureupdatewizard.html";
                                break;
                            }
                        default:
                            {
                                helpFile = "Enhancementprocedureupdatewizard.html";
                                break;
                            }
                    }
                }

                // The topic is opened inside the help file at GlobalInfo.HelpFilePath.
                ValbeVio.MainGUI.HelpManager.ShowHelp(this, ValbeVio.MainGUI.GlobalInfo.HelpFilePath, helpFile);
            }
        }

        private void HandleAfterPageSelect(object sender, WizardPageSelectEventArgs e)
        {
        }

        /// <summary>
        /// Unlike the cancel button, this path reverts through RevertTemporaryChanges. For a new
        /// recipe that also removes it from the tree view.
        /// </summary>
        private void ParentForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            DialogResult result = MessageBox.Show("Close wizard?", "Wizard", MessageBoxButtons.YesNo);

            // "Yes" reverts and closes; "No" cancels the form's close.
            if (result == System.Windows.Forms.DialogResult.Yes)
            {
                // Undo backups
                RevertTemporaryChanges();

                ClosingOperation();
                // The FormClosingEventArgs is passed on as the cancel event's argument.
                OnCancelClick(e);
            }
            else
            {
                e.Cancel = true;
            }
        }

        private void HandleRecipeFrameClosing(object sender, FormClosingEventArgs e)
        {
            // Unsubscribe first so this handler runs only once per frame.
            eRecipeFrame.FormClosing -= HandleRecipeFrameClosing;

            EnhancementOpsPanel opsPanel = eRecipeFrame.ConfigTabControl as EnhancementOpsPanel;
            // The ops are saved from the panel while the frame still exists; the
            // save-teaching-image choice is read at the same moment.
            ValbeVio.SVEnhancement.SVEnhancement.Instance.doSaveOps(opsPanel, true);

            // Read after the ops are saved, and used later by HandleFinishClick.
            saveTeachingImage = opsPanel.SaveTeachingImage;

            // The cancel button is shown and enabled again once the frame is closing.
            wizardControl.CancelButton.Visible = true;
            wizardControl.CancelButton.Enabled = true;
        }

        /// <summary>
        /// Fires after HandleRecipeFrameClosing, once the frame is gone.
        /// </summary>
        private void HandleRecipeFrameClosed(object sender, FormClosedEventArgs e)
        {
            eRecipeFrame.FormClosed -= HandleRecipeFrameClosed;

            // Closing the frame always moves the wizard on to the result page.
            WizardBeacon.HideRecipeFrame(ParentForm, eRecipeFrame);

            // Cleared so that no later handler touches the closed frame.
            eRecipeFrame = null;
            wizardControl.SelectedWizardPage = this.PageEnd;
        }

        private void HandleMultiviewerEnabledChanged(object sender, EventArgs e)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// For example, checking cbAllowDuplicate sets TemplateCanBeDuplicatedByUser to true and
        /// TemplateEnabled to true. Unchecking it sets the flag to false but still enables the
        /// template.
        /// </summary>
        private void TemplateOptionCheckChanged(object sender, EventArgs e)
        {
            // Recipe is null after RevertTemporaryChanges discards a new recipe.
            if (Model.Recipe == null)
                return;

            CheckBox cb = sender as CheckBox;
            if (cb == null)
                return;

            ITemplateRecipe template = Model.Recipe;
            // Checkboxes are matched by Name, so the two must keep distinct names.
            if (cb.Name == cbAllowDisable.Name)
                template.TemplateCanBeDisabledByUser = cb.Checked;
            else if (cb.Name == cbAllowDuplicate.Name)
                template.TemplateCanBeDuplicatedByUser = cb.Checked;
            // Changing either option always enables the template.
            template.TemplateEnabled = true;
        }

        /// <summary>
        /// Runs when the zoom bar's LUT button is toggled.
        /// </summary>
        private void HandleLUTToggled(object sender, EventArgs e)
        {
            // Only set the active viewer because the enhancement editor should only edit on the current FOV.
            WizardBeacon.SetViewerLUTSettings(activeViewer, zoomBar.LUTOn);
        }

        /// <summary>
        /// Applies the current toggle to each newly active FOV, so the LUT setting follows both the
        /// button and FOV changes.
        /// </summary>
        private void HandleActiveFOVChanged(object sender, EventArgs e)
        {
            // An FOV is selected, update the LUT state
            WizardBeacon.SetViewerLUTSettings(activeViewer, zoomBar.LUTOn);
        }
    }
}
