/*
 * Runs a multi-page wizard that creates a new wizard measurement recipe, or reviews or updates an
 * existing one. Init must run before any page is shown, because it builds the viewers and panels,
 * picks the mode and snapshots the recipe. Each page's PageLoad fills its controls from mRecipe,
 * ValidatePage can cancel a step, and NextClick writes the choices back and sets the next page
 * link at run time. After every page change, one zoom bar, one image viewer and the configuration
 * panels move onto the current page. Finish and a confirmed Cancel both end in ClosingOperation,
 * which disposes the control.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Linq;

using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;
using DevComponents.DotNetBar;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Common;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Licensing;
using ValbeVio.SVMeasurement;
using ValbeVio.SVMeasurement.Configuration;
using ValbeVio.SVMeasurement.WizardRecipeViews;
using ValbeVio.SVMeasurement.WizardRecipes;

namespace SVCell.TelmeRen
{
    [SpecAttribute(2586), SpecAttribute(2606), SpecAttribute(2609), SpecAttribute(2605), SpecAttribute(2610), SpecAttribute(2588)]
    public class MeasurementWizard : TelmeRenUserControl
    {
        /// <summary>
        /// Each wizard page is constructed with this container, and Dispose disposes the container
        /// along with the control.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private WizardNavBar wizardNavBar;
        /// <summary>
        /// Syncfusion.Windows.Forms.Tools.WizardControl
        /// </summary>
        public Syncfusion.Windows.Forms.Tools.WizardControl wizardControl1;
        private PictureBox pictureBox1;
        private GradientPanel gradientPanel1;
        private Label label1;
        private Label label2;
        private WizardContainer wizardContainer1;
        private WizardControlPage PageWelcome;
        private Label WelcomeLabel;
        private WizardControlPage PageSelectImage;
        private Panel panel1;
        private Label labelSelectImage;
        private WizardControlPage PageEnd;
        private Panel panel3;
        /// <summary>
        /// The designer links this page's NextPage to the soft tracking page.
        /// PageMeasurementType_NextClick replaces that link on every Next, according to which
        /// measurement type is checked.
        /// </summary>
        private WizardControlPage PageMeasurementType;
        private Panel panel4;
        private WizardControlPage PageMotTrackingMeasures;
        private GroupBox gBoxMeasType;
        private Label label10;
        private Label ObjMeasText;
        private Label labelMeasType;
        private RadioButton rbFieldMeas;
        private RadioButton rbObjMeas;
        private RadioButton rbSoftTrackMeas;
        private RadioButton rbMotTrackMeas;
        /// <summary>
        /// Holds DropDownMaskItem entries built by populateMaskdropdown. The type page, its
        /// validation and the standard features page read SelectedItem as a DropDownMaskItem to
        /// reach the chosen primary mask.
        /// </summary>
        private ComboBox ObjMeasPrimeMask;
        private WizardControlPage PageAddMasks;
        private Panel panel5;
        private GroupBox groupBox2;
        private RadioButton maskOpOr;
        private RadioButton maskOpAnd;
        private Label label9;
        private Label label13;
        private RadioButton maskOpBoundary;
        private RadioButton maskOpSubtract;
        private RadioButton maskOpXor;
        private ComboBox mask2dropdown;
        private ComboBox mask1dropdown;
        private TextBox newMaskNameBox;
        private Label label15;
        private Label label14;
        private Label label11;
        private Button buttonAddMask;
        private WizardControlPage PageDerivedMeas;
        private Panel panel6;
        private Button AddDerivedMeasButton;
        private Label label18;
        private Label label19;
        private Label label20;
        private ComboBox derivedOpComboBox;
        private Label label16;
        private WizardControlPage PageMaskChannelSelect;
        private Panel panel2;
        private Label label3;
        private WizardControlPage PageStdFeatures;
        private Panel panel7;
        private Label labelStdMeasSelection;
        private Label label25;
        private Label label5;
        private Label label17;
        private Label label7;
        private Label label27;
        private Label label26;
        /// <summary>
        /// Lists the teaching image's masks as Image items. An entry in the Indeterminate state is
        /// the primary mask. Clearing the list, as PageMeasurementType_NextClick and the mask
        /// buttons do, makes the next load of the mask and channel page rebuild it.
        /// </summary>
        private CheckedListBox MaskList;
        private CheckedListBox ChannelList;
        private SplitContainer splitContainer1;
        private Button buttonRemoveMask;
        private Label label4;
        private Label labelStdUpdatable;
        private WizardZoomBar zoomBar;
        private WizardControlPage PageChoiceDerivedMeas;
        private Panel panel8;
        private CheckBox checkBoxEnableUpdate;
        private Label label6;
        private GroupBox groupBoxPreprocessing;
        private RadioButton RbSkipDerivedMeas;
        private RadioButton RbDerivedMeas;
        private ComboBox derivedMeas2;
        private ComboBox derivedMeas1;
        private TableLayoutPanel tableLayoutPanel1;
        private Label labelEditName1;
        private Label labelEditName2;
        private Panel panel9;
        private Label label12;
        private Label label23;
        private TableLayoutPanel tableLayoutPanel2;
        private Label sampleWindowLabel;
        private NumericUpDown sampleWindowUpDownMotTrack;
        private WizardControlPage PageSoftTrackMeasures;
        private Panel panel10;
        private TableLayoutPanel tableLayoutPanel3;
        private Label label29;
        private Label label8;
        private NumericUpDown sampleWindowUpDownSoftTrack;
        private NumericUpDown diffusionWindowSizeUpDown;
        private NumericUpDown outsideRingRadiusUpDown;
        private Label label24;
        private Label label28;
        private Label label22;
        private Label label32;
        private NumericUpDown secondIntensityChannelIdxUpDown;
        private Label label30;
        private NumericUpDown trackPointRadiusUpDown;
        private Label label31;
        private NumericUpDown firstIntensityChanIdxUpDown;
        private TableLayoutPanel tableLayoutPanel4;
        private TableLayoutPanel tableLayoutPanel6;
        private ComboBox cbMeas1Type;
        private TableLayoutPanel tableLayoutPanel5;
        private ComboBox cbMeas2Type;
        private GroupBox groupBox_ClearMeasurements;
        private CheckBox checkBox_ClearTrackMeasurements;
        private CheckBox checkBox_ClearObjectMeasurements;
        private CheckBox checkBox_ClearFieldMeasurements;
        private TextBox textBox_EquationString;
        private CheckBox cb_useEquation;
        private Label label21;
        private TableLayoutPanel equationPanel;
        private Panel panel_addButtons;
        private Button button_AddTemplate;
        /// <summary>
        /// Created in initFieldViewer, not by the designer. It edits mRecipe.Config, and
        /// moveFieldViewer moves it onto the standard features, derived choice, derived measurement
        /// and end pages.
        /// </summary>
        private WizardMeasurementConfigPanel wizardMeasurementConfigPanel;
        /// <summary>
        /// Also created in initFieldViewer. Both tracking pages share this one instance. Their
        /// PageLoad handlers load the recipe's tracking groups into it, and moveFieldViewer moves
        /// it onto whichever tracking page is shown.
        /// </summary>
        private MotilityTrackingMeasurementPanel trackingMeasurementGroupControl;

        /// <summary>
        /// Returns activeViewer. initFieldViewer sets it to singleViewer, and it changes later as
        /// the pages call setActiveViewer.
        /// </summary>
        public override FieldViewer Viewer 
        { 
            get { return activeViewer; } 
        }

        string imgLoadCheckMessage = "There are no images for teaching. Do you want to load images from file?";

        /// <summary>
        /// Viewer for the one chosen teaching image. Pages after the image page read its ActiveFov,
        /// and moveFieldViewer moves it onto every page except the two tracking pages.
        /// </summary>
        FieldViewer singleViewer;
        /// <summary>
        /// Used on the image page in teaching mode, where the user picks one image from the
        /// validated field list. It stays on that page and is sent to the back once the choice is
        /// made.
        /// </summary>
        FieldViewer multiViewer;
        /// <summary>
        /// Working copy of the teaching field, shown in singleViewer. The recipe receives its own
        /// clone of it, so the two are separate objects.
        /// </summary>
        Field teachingFOV;
        /// <summary>
        /// The recipe being created or edited, set once in Init. Every page writes into it. Cancel
        /// and the validation close paths may remove it or restore its snapshot.
        /// </summary>
        WizardMeasurementRecipe mRecipe;
        /// <summary>
        /// Primary mask for object measurement, set on Next from the type page. The mask and
        /// channel page compares masks to it by reference to find which entry to lock.
        /// </summary>
        Image primeMask;

        /// <summary>
        /// Holds the wizard mode, the input image set passed to Init and the SaveImage flag that
        /// Finish reads. The mode decides most branches in the page handlers, and the image page
        /// can switch it to update mode.
        /// </summary>
        MeasurementWizardModel model = new MeasurementWizardModel();

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-built layout. The WizardPages array fixes the page order. Most NextPage and
        /// PreviousPage links start out null, and the NextClick handlers fill them in at run time.
        /// Every page handler and the wizard's Next, Back, Cancel, Finish, Help and AfterPageSelect
        /// events are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MeasurementWizard));
            this.wizardControl1 = new Syncfusion.Windows.Forms.Tools.WizardControl();
            this.gradientPanel1 = new Syncfusion.Windows.Forms.Tools.GradientPanel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.wizardContainer1 = new Syncfusion.Windows.Forms.Tools.WizardContainer();
            this.PageWelcome = new Syncfusion.Windows.Forms.Tools.WizardControlPage(this.components);
            this.WelcomeLabel = new System.Windows.Forms.Label();
            this.PageSelectImage = new Syncfusion.Windows.Forms.Tools.WizardControlPage(this.components);
            this.zoomBar = new WizardZoomBar();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label25 = new System.Windows.Forms.Label();
            this.labelSelectImage = new System.Windows.Forms.Label();
            this.PageMeasurementType = new Syncfusion.Windows.Forms.Tools.WizardControlPage(this.components);
            this.panel4 = new System.Windows.Forms.Panel();
            this.groupBox_ClearMeasurements = new System.Windows.Forms.GroupBox();
            this.checkBox_ClearTrackMeasurements = new System.Windows.Forms.CheckBox();
            this.checkBox_ClearObjectMeasurements = new System.Windows.Forms.CheckBox();
            this.checkBox_ClearFieldMeasurements = new System.Windows.Forms.CheckBox();
            this.ObjMeasPrimeMask = new System.Windows.Forms.ComboBox();
            this.gBoxMeasType = new System.Windows.Forms.GroupBox();
            this.rbFieldMeas = new System.Windows.Forms.RadioButton();
            this.rbObjMeas = new System.Windows.Forms.RadioButton();
            this.rbSoftTrackMeas = new System.Windows.Forms.RadioButton();
            this.rbMotTrackMeas = new System.Windows.Forms.RadioButton();
            this.label10 = new System.Windows.Forms.Label();
            this.ObjMeasText = new System.Windows.Forms.Label();
            this.labelMeasType = new System.Windows.Forms.Label();
            this.PageSoftTrackMeasures = new Syncfusion.Windows.Forms.Tools.WizardControlPage(this.components);
            this.panel10 = new System.Windows.Forms.Panel();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.label32 = new System.Windows.Forms.Label();
            this.secondIntensityChannelIdxUpDown = new System.Windows.Forms.NumericUpDown();
            this.label29 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.sampleWindowUpDownSoftTrack = new System.Windows.Forms.NumericUpDown();
            this.diffusionWindowSizeUpDown = new System.Windows.Forms.NumericUpDown();
            this.outsideRingRadiusUpDown = new System.Windows.Forms.NumericUpDown();
            this.label24 = new System.Windows.Forms.Label();
            this.label28 = new System.Windows.Forms.Label();
            this.label30 = new System.Windows.Forms.Label();
            this.trackPointRadiusUpDown = new System.Windows.Forms.NumericUpDown();
            this.label31 = new System.Windows.Forms.Label();
            this.firstIntensityChanIdxUpDown = new System.Windows.Forms.NumericUpDown();
            this.label22 = new System.Windows.Forms.Label();
            this.PageEnd = new Syncfusion.Windows.Forms.Tools.WizardControlPage(this.components);
            this.panel3 = new System.Windows.Forms.Panel();
            this.checkBoxEnableUpdate = new System.Windows.Forms.CheckBox();
            this.label7 = new System.Windows.Forms.Label();
            this.PageAddMasks = new Syncfusion.Windows.Forms.Tools.WizardControlPage(this.components);
            this.panel5 = new System.Windows.Forms.Panel();
            this.buttonRemoveMask = new System.Windows.Forms.Button();
            this.buttonAddMask = new System.Windows.Forms.Button();
            this.label15 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.newMaskNameBox = new System.Windows.Forms.TextBox();
            this.mask2dropdown = new System.Windows.Forms.ComboBox();
            this.mask1dropdown = new System.Windows.Forms.ComboBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.maskOpBoundary = new System.Windows.Forms.RadioButton();
            this.maskOpSubtract = new System.Windows.Forms.RadioButton();
            this.maskOpXor = new System.Windows.Forms.RadioButton();
            this.maskOpOr = new System.Windows.Forms.RadioButton();
            this.maskOpAnd = new System.Windows.Forms.RadioButton();
            this.label9 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.PageMaskChannelSelect = new Syncfusion.Windows.Forms.Tools.WizardControlPage(this.components);
            this.panel2 = new System.Windows.Forms.Panel();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.MaskList = new System.Windows.Forms.CheckedListBox();
            this.label26 = new System.Windows.Forms.Label();
            this.label27 = new System.Windows.Forms.Label();
            this.ChannelList = new System.Windows.Forms.CheckedListBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.PageStdFeatures = new Syncfusion.Windows.Forms.Tools.WizardControlPage(this.components);
            this.panel7 = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.label4 = new System.Windows.Forms.Label();
            this.labelEditName1 = new System.Windows.Forms.Label();
            this.labelStdUpdatable = new System.Windows.Forms.Label();
            this.labelStdMeasSelection = new System.Windows.Forms.Label();
            this.PageChoiceDerivedMeas = new Syncfusion.Windows.Forms.Tools.WizardControlPage(this.components);
            this.panel8 = new System.Windows.Forms.Panel();
            this.label6 = new System.Windows.Forms.Label();
            this.groupBoxPreprocessing = new System.Windows.Forms.GroupBox();
            this.RbSkipDerivedMeas = new System.Windows.Forms.RadioButton();
            this.RbDerivedMeas = new System.Windows.Forms.RadioButton();
            this.PageDerivedMeas = new Syncfusion.Windows.Forms.Tools.WizardControlPage(this.components);
            this.panel6 = new System.Windows.Forms.Panel();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.equationPanel = new System.Windows.Forms.TableLayoutPanel();
            this.label21 = new System.Windows.Forms.Label();
            this.cb_useEquation = new System.Windows.Forms.CheckBox();
            this.textBox_EquationString = new System.Windows.Forms.TextBox();
            this.tableLayoutPanel6 = new System.Windows.Forms.TableLayoutPanel();
            this.cbMeas1Type = new System.Windows.Forms.ComboBox();
            this.derivedMeas1 = new System.Windows.Forms.ComboBox();
            this.label17 = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.derivedOpComboBox = new System.Windows.Forms.ComboBox();
            this.label16 = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.tableLayoutPanel5 = new System.Windows.Forms.TableLayoutPanel();
            this.derivedMeas2 = new System.Windows.Forms.ComboBox();
            this.cbMeas2Type = new System.Windows.Forms.ComboBox();
            this.labelEditName2 = new System.Windows.Forms.Label();
            this.panel_addButtons = new System.Windows.Forms.Panel();
            this.button_AddTemplate = new System.Windows.Forms.Button();
            this.AddDerivedMeasButton = new System.Windows.Forms.Button();
            this.PageMotTrackingMeasures = new Syncfusion.Windows.Forms.Tools.WizardControlPage(this.components);
            this.panel9 = new System.Windows.Forms.Panel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.sampleWindowUpDownMotTrack = new System.Windows.Forms.NumericUpDown();
            this.label23 = new System.Windows.Forms.Label();
            this.sampleWindowLabel = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.wizardNavBar = new ValbeVio.SVMeasurement.WizardRecipeViews.WizardNavBar();
            ((System.ComponentModel.ISupportInitialize)(this.wizardControl1)).BeginInit();
            this.wizardControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gradientPanel1)).BeginInit();
            this.gradientPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.wizardContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageWelcome)).BeginInit();
            this.PageWelcome.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageSelectImage)).BeginInit();
            this.PageSelectImage.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageMeasurementType)).BeginInit();
            this.PageMeasurementType.SuspendLayout();
            this.panel4.SuspendLayout();
            this.groupBox_ClearMeasurements.SuspendLayout();
            this.gBoxMeasType.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageSoftTrackMeasures)).BeginInit();
            this.PageSoftTrackMeasures.SuspendLayout();
            this.panel10.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.secondIntensityChannelIdxUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sampleWindowUpDownSoftTrack)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.diffusionWindowSizeUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.outsideRingRadiusUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackPointRadiusUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.firstIntensityChanIdxUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PageEnd)).BeginInit();
            this.PageEnd.SuspendLayout();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageAddMasks)).BeginInit();
            this.PageAddMasks.SuspendLayout();
            this.panel5.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageMaskChannelSelect)).BeginInit();
            this.PageMaskChannelSelect.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageStdFeatures)).BeginInit();
            this.PageStdFeatures.SuspendLayout();
            this.panel7.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageChoiceDerivedMeas)).BeginInit();
            this.PageChoiceDerivedMeas.SuspendLayout();
            this.panel8.SuspendLayout();
            this.groupBoxPreprocessing.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageDerivedMeas)).BeginInit();
            this.PageDerivedMeas.SuspendLayout();
            this.panel6.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.equationPanel.SuspendLayout();
            this.tableLayoutPanel6.SuspendLayout();
            this.tableLayoutPanel5.SuspendLayout();
            this.panel_addButtons.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageMotTrackingMeasures)).BeginInit();
            this.PageMotTrackingMeasures.SuspendLayout();
            this.panel9.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.sampleWindowUpDownMotTrack)).BeginInit();
            this.SuspendLayout();
            // 
            // wizardControl1
            // 
            this.wizardControl1.BackButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.wizardControl1.BackButton.Appearance = Syncfusion.Windows.Forms.ButtonAppearance.Office2007;
            this.wizardControl1.BackButton.Location = new System.Drawing.Point(474, 509);
            this.wizardControl1.BackButton.Name = "backButton";
            this.wizardControl1.BackButton.Text = "<< Back";
            this.wizardControl1.BackButtonCausesValidation = false;
            this.wizardControl1.Banner = null;
            this.wizardControl1.BannerPanel = this.gradientPanel1;
            this.wizardControl1.CancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.wizardControl1.CancelButton.Appearance = Syncfusion.Windows.Forms.ButtonAppearance.Office2007;
            this.wizardControl1.CancelButton.Location = new System.Drawing.Point(394, 509);
            this.wizardControl1.CancelButton.Name = "cancelButton";
            this.wizardControl1.CancelButton.Text = "Cancel";
            this.wizardControl1.Controls.Add(this.wizardContainer1);
            this.wizardControl1.Controls.Add(this.gradientPanel1);
            this.wizardControl1.Description = this.label2;
            this.wizardControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wizardControl1.FinishButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.wizardControl1.FinishButton.Appearance = Syncfusion.Windows.Forms.ButtonAppearance.Office2007;
            this.wizardControl1.FinishButton.Enabled = false;
            this.wizardControl1.FinishButton.Location = new System.Drawing.Point(549, 509);
            this.wizardControl1.FinishButton.Name = "finishButton";
            this.wizardControl1.FinishButton.Text = "Finish";
            this.wizardControl1.FinishButton.Visible = false;
            // 
            // 
            // 
            this.wizardControl1.GridBagLayout.ContainerControl = this.wizardControl1;
            this.wizardControl1.HelpButton.Appearance = Syncfusion.Windows.Forms.ButtonAppearance.Office2007;
            this.wizardControl1.HelpButton.Location = new System.Drawing.Point(629, 509);
            this.wizardControl1.HelpButton.Name = "helpButton";
            this.wizardControl1.HelpButton.Text = "Help";
            this.wizardControl1.Location = new System.Drawing.Point(116, 0);
            this.wizardControl1.Name = "wizardControl1";
            this.wizardControl1.NextButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.wizardControl1.NextButton.Appearance = Syncfusion.Windows.Forms.ButtonAppearance.Office2007;
            this.wizardControl1.NextButton.Location = new System.Drawing.Point(549, 509);
            this.wizardControl1.NextButton.Name = "nextButton";
            this.wizardControl1.NextButton.Text = "Next >>";
            this.wizardControl1.SelectedWizardPage = this.PageWelcome;
            this.wizardControl1.Size = new System.Drawing.Size(709, 537);
            this.wizardControl1.TabIndex = 1;
            this.wizardControl1.Title = this.label1;
            this.wizardControl1.WizardPageContainer = this.wizardContainer1;
            this.wizardControl1.WizardPages = new Syncfusion.Windows.Forms.Tools.WizardControlPage[] {
            this.PageWelcome,
            this.PageSelectImage,
            this.PageMeasurementType,
            this.PageAddMasks,
            this.PageMaskChannelSelect,
            this.PageStdFeatures,
            this.PageChoiceDerivedMeas,
            this.PageDerivedMeas,
            this.PageMotTrackingMeasures,
            this.PageEnd,
            this.PageSoftTrackMeasures};
            this.wizardControl1.Help += new System.EventHandler(this.HandleHelpClick);
            this.wizardControl1.Finish += new System.EventHandler(this.wizardControl1_Finish);
            this.wizardControl1.Cancel += new System.EventHandler(this.wizardControl1_Cancel);
            this.wizardControl1.Next += new System.EventHandler(this.wizardControl1_Next);
            this.wizardControl1.Back += new System.EventHandler(this.wizardControl1_Back);
            this.wizardControl1.AfterPageSelect += new Syncfusion.Windows.Forms.Tools.Wizard.WizardPageSelectEventHandler(this.wizardControl1_AfterPageSelect);
            // 
            // gradientPanel1
            // 
            this.gradientPanel1.Border3DStyle = System.Windows.Forms.Border3DStyle.Flat;
            this.gradientPanel1.BorderColor = System.Drawing.Color.Black;
            this.gradientPanel1.BorderSides = System.Windows.Forms.Border3DSide.Bottom;
            this.gradientPanel1.Controls.Add(this.pictureBox1);
            this.gradientPanel1.Controls.Add(this.label1);
            this.gradientPanel1.Controls.Add(this.label2);
            this.gradientPanel1.Location = new System.Drawing.Point(0, 0);
            this.gradientPanel1.Name = "gradientPanel1";
            this.gradientPanel1.Size = new System.Drawing.Size(709, 70);
            this.gradientPanel1.TabIndex = 12;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(638, 4);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(61, 61);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(10, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(230, 15);
            this.label1.TabIndex = 1;
            this.label1.Text = "This is the title of the Wizard Page.";
            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(20, 30);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(210, 15);
            this.label2.TabIndex = 2;
            this.label2.Text = "This is the description of the Wizard Page.";
            // 
            // wizardContainer1
            // 
            this.wizardContainer1.Controls.Add(this.PageWelcome);
            this.wizardContainer1.Controls.Add(this.PageSelectImage);
            this.wizardContainer1.Controls.Add(this.PageMeasurementType);
            this.wizardContainer1.Controls.Add(this.PageAddMasks);
            this.wizardContainer1.Controls.Add(this.PageMaskChannelSelect);
            this.wizardContainer1.Controls.Add(this.PageStdFeatures);
            this.wizardContainer1.Controls.Add(this.PageChoiceDerivedMeas);
            this.wizardContainer1.Controls.Add(this.PageDerivedMeas);
            this.wizardContainer1.Controls.Add(this.PageMotTrackingMeasures);
            this.wizardContainer1.Controls.Add(this.PageEnd);
            this.wizardContainer1.Controls.Add(this.PageSoftTrackMeasures);
            this.wizardContainer1.Location = new System.Drawing.Point(0, 70);
            this.wizardContainer1.Name = "wizardContainer1";
            this.wizardContainer1.Size = new System.Drawing.Size(709, 426);
            this.wizardContainer1.TabIndex = 1;
            // 
            // PageWelcome
            // 
            this.PageWelcome.BackEnabled = false;
            this.PageWelcome.BorderColor = System.Drawing.Color.Black;
            this.PageWelcome.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.PageWelcome.Controls.Add(this.WelcomeLabel);
            this.PageWelcome.Description = "Welcome!";
            this.PageWelcome.FinishEnabled = false;
            this.PageWelcome.FinishVisible = false;
            this.PageWelcome.FullPage = false;
            this.PageWelcome.LayoutName = "Card1";
            this.PageWelcome.Location = new System.Drawing.Point(0, 0);
            this.PageWelcome.Name = "PageWelcome";
            this.PageWelcome.NextPage = null;
            this.PageWelcome.PreviousPage = null;
            this.PageWelcome.Size = new System.Drawing.Size(709, 426);
            this.PageWelcome.TabIndex = 0;
            this.PageWelcome.Title = "Measurement Wizard";
            this.PageWelcome.PageLoad += new System.EventHandler(this.PageWelcome_PageLoad);
            // 
            // WelcomeLabel
            // 
            this.WelcomeLabel.AutoEllipsis = true;
            this.WelcomeLabel.BackColor = System.Drawing.Color.Transparent;
            this.WelcomeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.WelcomeLabel.Location = new System.Drawing.Point(6, 3);
            this.WelcomeLabel.Name = "WelcomeLabel";
            this.WelcomeLabel.Size = new System.Drawing.Size(355, 82);
            this.WelcomeLabel.TabIndex = 3;
            this.WelcomeLabel.Text = resources.GetString("WelcomeLabel.Text");
            // 
            // PageSelectImage
            // 
            this.PageSelectImage.BorderColor = System.Drawing.Color.Black;
            this.PageSelectImage.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.PageSelectImage.Controls.Add(this.zoomBar);
            this.PageSelectImage.Controls.Add(this.panel1);
            this.PageSelectImage.Description = "";
            this.PageSelectImage.FinishEnabled = false;
            this.PageSelectImage.FinishVisible = false;
            this.PageSelectImage.FullPage = false;
            this.PageSelectImage.LayoutName = "Card2";
            this.PageSelectImage.Location = new System.Drawing.Point(0, 0);
            this.PageSelectImage.Name = "PageSelectImage";
            this.PageSelectImage.NextPage = null;
            this.PageSelectImage.PreviousPage = null;
            this.PageSelectImage.Size = new System.Drawing.Size(709, 426);
            this.PageSelectImage.TabIndex = 1;
            this.PageSelectImage.Title = "Select a teaching image";
            this.PageSelectImage.NextClick += new System.EventHandler(this.PageSelectImage_NextClick);
            this.PageSelectImage.ValidatePage += new System.ComponentModel.CancelEventHandler(this.PageSelectImage_ValidatePage);
            this.PageSelectImage.PageLoad += new System.EventHandler(this.PageSelectImage_PageLoad);
            // 
            // zoomBar
            // 
            this.zoomBar.Dock = System.Windows.Forms.DockStyle.Top;
            this.zoomBar.Location = new System.Drawing.Point(0, 0);
            this.zoomBar.LUTOn = false;
            this.zoomBar.Name = "zoomBar";
            this.zoomBar.ShowImage = false;
            this.zoomBar.ShowImageVisible = false;
            this.zoomBar.Size = new System.Drawing.Size(408, 27);
            this.zoomBar.TabIndex = 6;
            this.zoomBar.ToggleConfidenceOn = false;
            this.zoomBar.ToggleConfidenceVisible = false;
            this.zoomBar.ToggleMaskOn = false;
            this.zoomBar.ToggleMaskVisible = false;
            this.zoomBar.ViewControlsVisible = false;
            this.zoomBar.ZoomControlsEnabled = true;
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.label25);
            this.panel1.Controls.Add(this.labelSelectImage);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel1.Location = new System.Drawing.Point(408, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(301, 426);
            this.panel1.TabIndex = 5;
            // 
            // label25
            // 
            this.label25.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label25.AutoEllipsis = true;
            this.label25.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.label25.Location = new System.Drawing.Point(3, 401);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size(281, 23);
            this.label25.TabIndex = 5;
            this.label25.Text = "When you\'re done, click \"Next\" to continue. ";
            // 
            // labelSelectImage
            // 
            this.labelSelectImage.AutoEllipsis = true;
            this.labelSelectImage.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.labelSelectImage.Location = new System.Drawing.Point(3, 3);
            this.labelSelectImage.Name = "labelSelectImage";
            this.labelSelectImage.Size = new System.Drawing.Size(272, 77);
            this.labelSelectImage.TabIndex = 2;
            this.labelSelectImage.Text = "Please select an image for measurement procedure teaching. \r\n";
            // 
            // PageMeasurementType
            // 
            this.PageMeasurementType.BorderColor = System.Drawing.Color.Black;
            this.PageMeasurementType.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.PageMeasurementType.Controls.Add(this.panel4);
            this.PageMeasurementType.Description = "";
            this.PageMeasurementType.FinishEnabled = false;
            this.PageMeasurementType.FinishVisible = false;
            this.PageMeasurementType.FullPage = false;
            this.PageMeasurementType.LayoutName = "Card3";
            this.PageMeasurementType.Location = new System.Drawing.Point(0, 0);
            this.PageMeasurementType.Name = "PageMeasurementType";
            this.PageMeasurementType.NextPage = this.PageSoftTrackMeasures;
            this.PageMeasurementType.PreviousPage = null;
            this.PageMeasurementType.Size = new System.Drawing.Size(709, 426);
            this.PageMeasurementType.TabIndex = 4;
            this.PageMeasurementType.Title = "Define Measurement Type";
            this.PageMeasurementType.NextClick += new System.EventHandler(this.PageMeasurementType_NextClick);
            this.PageMeasurementType.ValidatePage += new System.ComponentModel.CancelEventHandler(this.PageMeasurementType_ValidatePage);
            this.PageMeasurementType.PageLoad += new System.EventHandler(this.PageMeasurementType_PageLoad);
            // 
            // panel4
            // 
            this.panel4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel4.Controls.Add(this.groupBox_ClearMeasurements);
            this.panel4.Controls.Add(this.ObjMeasPrimeMask);
            this.panel4.Controls.Add(this.gBoxMeasType);
            this.panel4.Controls.Add(this.label10);
            this.panel4.Controls.Add(this.ObjMeasText);
            this.panel4.Controls.Add(this.labelMeasType);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel4.Location = new System.Drawing.Point(408, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(301, 426);
            this.panel4.TabIndex = 7;
            // 
            // groupBox_ClearMeasurements
            // 
            this.groupBox_ClearMeasurements.Controls.Add(this.checkBox_ClearTrackMeasurements);
            this.groupBox_ClearMeasurements.Controls.Add(this.checkBox_ClearObjectMeasurements);
            this.groupBox_ClearMeasurements.Controls.Add(this.checkBox_ClearFieldMeasurements);
            this.groupBox_ClearMeasurements.Location = new System.Drawing.Point(6, 178);
            this.groupBox_ClearMeasurements.Name = "groupBox_ClearMeasurements";
            this.groupBox_ClearMeasurements.Size = new System.Drawing.Size(247, 91);
            this.groupBox_ClearMeasurements.TabIndex = 9;
            this.groupBox_ClearMeasurements.TabStop = false;
            this.groupBox_ClearMeasurements.Text = "Delete the Existing Measurements";
            // 
            // checkBox_ClearTrackMeasurements
            // 
            this.checkBox_ClearTrackMeasurements.AutoSize = true;
            this.checkBox_ClearTrackMeasurements.Location = new System.Drawing.Point(6, 65);
            this.checkBox_ClearTrackMeasurements.Name = "checkBox_ClearTrackMeasurements";
            this.checkBox_ClearTrackMeasurements.Size = new System.Drawing.Size(126, 17);
            this.checkBox_ClearTrackMeasurements.TabIndex = 2;
            this.checkBox_ClearTrackMeasurements.Text = "Track Measurements";
            this.checkBox_ClearTrackMeasurements.UseVisualStyleBackColor = true;
            // 
            // checkBox_ClearObjectMeasurements
            // 
            this.checkBox_ClearObjectMeasurements.AutoSize = true;
            this.checkBox_ClearObjectMeasurements.Location = new System.Drawing.Point(6, 42);
            this.checkBox_ClearObjectMeasurements.Name = "checkBox_ClearObjectMeasurements";
            this.checkBox_ClearObjectMeasurements.Size = new System.Drawing.Size(129, 17);
            this.checkBox_ClearObjectMeasurements.TabIndex = 1;
            this.checkBox_ClearObjectMeasurements.Text = "Object Measurements";
            this.checkBox_ClearObjectMeasurements.UseVisualStyleBackColor = true;
            // 
            // checkBox_ClearFieldMeasurements
            // 
            this.checkBox_ClearFieldMeasurements.AutoSize = true;
            this.checkBox_ClearFieldMeasurements.Location = new System.Drawing.Point(6, 19);
            this.checkBox_ClearFieldMeasurements.Name = "checkBox_ClearFieldMeasurements";
            this.checkBox_ClearFieldMeasurements.Size = new System.Drawing.Size(120, 17);
            this.checkBox_ClearFieldMeasurements.TabIndex = 0;
            this.checkBox_ClearFieldMeasurements.Text = "Field Measurements";
            this.checkBox_ClearFieldMeasurements.UseVisualStyleBackColor = true;
            // 
            // ObjMeasPrimeMask
            // 
            this.ObjMeasPrimeMask.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ObjMeasPrimeMask.FormattingEnabled = true;
            this.ObjMeasPrimeMask.Location = new System.Drawing.Point(3, 151);
            this.ObjMeasPrimeMask.Name = "ObjMeasPrimeMask";
            this.ObjMeasPrimeMask.Size = new System.Drawing.Size(230, 21);
            this.ObjMeasPrimeMask.TabIndex = 8;
            this.ObjMeasPrimeMask.Visible = false;
            // 
            // gBoxMeasType
            // 
            this.gBoxMeasType.Controls.Add(this.rbFieldMeas);
            this.gBoxMeasType.Controls.Add(this.rbObjMeas);
            this.gBoxMeasType.Controls.Add(this.rbSoftTrackMeas);
            this.gBoxMeasType.Controls.Add(this.rbMotTrackMeas);
            this.gBoxMeasType.Location = new System.Drawing.Point(6, 42);
            this.gBoxMeasType.Name = "gBoxMeasType";
            this.gBoxMeasType.Size = new System.Drawing.Size(247, 103);
            this.gBoxMeasType.TabIndex = 7;
            this.gBoxMeasType.TabStop = false;
            // 
            // rbFieldMeas
            // 
            this.rbFieldMeas.AutoSize = true;
            this.rbFieldMeas.Checked = true;
            this.rbFieldMeas.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbFieldMeas.Location = new System.Drawing.Point(6, 32);
            this.rbFieldMeas.Name = "rbFieldMeas";
            this.rbFieldMeas.Size = new System.Drawing.Size(135, 19);
            this.rbFieldMeas.TabIndex = 1;
            this.rbFieldMeas.TabStop = true;
            this.rbFieldMeas.Text = "Field Measurement.";
            this.rbFieldMeas.UseVisualStyleBackColor = true;
            // 
            // rbObjMeas
            // 
            this.rbObjMeas.AutoSize = true;
            this.rbObjMeas.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbObjMeas.Location = new System.Drawing.Point(6, 9);
            this.rbObjMeas.Name = "rbObjMeas";
            this.rbObjMeas.Size = new System.Drawing.Size(143, 19);
            this.rbObjMeas.TabIndex = 0;
            this.rbObjMeas.Text = "Object Measurement.";
            this.rbObjMeas.UseVisualStyleBackColor = true;
            this.rbObjMeas.CheckedChanged += new System.EventHandler(this.rbObjMeas_CheckedChanged);
            // 
            // rbSoftTrackMeas
            // 
            this.rbSoftTrackMeas.AutoSize = true;
            this.rbSoftTrackMeas.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbSoftTrackMeas.Location = new System.Drawing.Point(6, 78);
            this.rbSoftTrackMeas.Name = "rbSoftTrackMeas";
            this.rbSoftTrackMeas.Size = new System.Drawing.Size(235, 19);
            this.rbSoftTrackMeas.TabIndex = 3;
            this.rbSoftTrackMeas.Text = "Soft Tracking Trajectory Measurement.";
            this.rbSoftTrackMeas.UseVisualStyleBackColor = true;
            this.rbSoftTrackMeas.Visible = false;
            // 
            // rbMotTrackMeas
            // 
            this.rbMotTrackMeas.AutoSize = true;
            this.rbMotTrackMeas.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbMotTrackMeas.Location = new System.Drawing.Point(6, 55);
            this.rbMotTrackMeas.Name = "rbMotTrackMeas";
            this.rbMotTrackMeas.Size = new System.Drawing.Size(202, 19);
            this.rbMotTrackMeas.TabIndex = 2;
            this.rbMotTrackMeas.Text = "Motility Trajectory Measurement.";
            this.rbMotTrackMeas.UseVisualStyleBackColor = true;
            this.rbMotTrackMeas.Visible = false;
            // 
            // label10
            // 
            this.label10.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label10.AutoEllipsis = true;
            this.label10.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label10.Location = new System.Drawing.Point(3, 401);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(281, 23);
            this.label10.TabIndex = 4;
            this.label10.Text = "When you\'re done, click \"Next\" to continue. ";
            // 
            // ObjMeasText
            // 
            this.ObjMeasText.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ObjMeasText.Location = new System.Drawing.Point(3, 102);
            this.ObjMeasText.Name = "ObjMeasText";
            this.ObjMeasText.Size = new System.Drawing.Size(293, 30);
            this.ObjMeasText.TabIndex = 3;
            this.ObjMeasText.Text = "Please specify the primary mask for object \r\nmeasurement:\r\n";
            this.ObjMeasText.Visible = false;
            // 
            // labelMeasType
            // 
            this.labelMeasType.AutoEllipsis = true;
            this.labelMeasType.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelMeasType.Location = new System.Drawing.Point(3, 3);
            this.labelMeasType.Name = "labelMeasType";
            this.labelMeasType.Size = new System.Drawing.Size(260, 36);
            this.labelMeasType.TabIndex = 2;
            this.labelMeasType.Text = "Please define the type of measurement you would like to create:";
            // 
            // PageSoftTrackMeasures
            // 
            this.PageSoftTrackMeasures.BorderColor = System.Drawing.Color.Black;
            this.PageSoftTrackMeasures.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.PageSoftTrackMeasures.Controls.Add(this.panel10);
            this.PageSoftTrackMeasures.Description = "This page is used to select Soft Tracking measurements";
            this.PageSoftTrackMeasures.FullPage = false;
            this.PageSoftTrackMeasures.LayoutName = "Card11";
            this.PageSoftTrackMeasures.Location = new System.Drawing.Point(0, 0);
            this.PageSoftTrackMeasures.Name = "PageSoftTrackMeasures";
            this.PageSoftTrackMeasures.NextPage = this.PageEnd;
            this.PageSoftTrackMeasures.PreviousPage = this.PageMeasurementType;
            this.PageSoftTrackMeasures.Size = new System.Drawing.Size(709, 426);
            this.PageSoftTrackMeasures.TabIndex = 10;
            this.PageSoftTrackMeasures.Title = "Choose Soft Tracking Measures";
            this.PageSoftTrackMeasures.BackClick += new System.EventHandler(this.PageSoftTrackMeasures_BackClick);
            this.PageSoftTrackMeasures.NextClick += new System.EventHandler(this.PageSoftTrackMeasures_NextClick);
            this.PageSoftTrackMeasures.ValidatePage += new System.ComponentModel.CancelEventHandler(this.PageSoftTrackMeasures_ValidatePage);
            this.PageSoftTrackMeasures.PageLoad += new System.EventHandler(this.PageSoftTrackMeasures_PageLoad);
            // 
            // panel10
            // 
            this.panel10.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel10.Controls.Add(this.tableLayoutPanel3);
            this.panel10.Controls.Add(this.label22);
            this.panel10.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel10.Location = new System.Drawing.Point(408, 0);
            this.panel10.Name = "panel10";
            this.panel10.Size = new System.Drawing.Size(301, 426);
            this.panel10.TabIndex = 9;
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.ColumnCount = 2;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 115F));
            this.tableLayoutPanel3.Controls.Add(this.label32, 0, 8);
            this.tableLayoutPanel3.Controls.Add(this.secondIntensityChannelIdxUpDown, 0, 8);
            this.tableLayoutPanel3.Controls.Add(this.label29, 0, 5);
            this.tableLayoutPanel3.Controls.Add(this.label8, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.sampleWindowUpDownSoftTrack, 1, 2);
            this.tableLayoutPanel3.Controls.Add(this.diffusionWindowSizeUpDown, 1, 4);
            this.tableLayoutPanel3.Controls.Add(this.outsideRingRadiusUpDown, 1, 5);
            this.tableLayoutPanel3.Controls.Add(this.label24, 0, 2);
            this.tableLayoutPanel3.Controls.Add(this.label28, 0, 4);
            this.tableLayoutPanel3.Controls.Add(this.label30, 0, 6);
            this.tableLayoutPanel3.Controls.Add(this.trackPointRadiusUpDown, 1, 6);
            this.tableLayoutPanel3.Controls.Add(this.label31, 0, 7);
            this.tableLayoutPanel3.Controls.Add(this.firstIntensityChanIdxUpDown, 1, 7);
            this.tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanel3.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 9;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.Size = new System.Drawing.Size(299, 205);
            this.tableLayoutPanel3.TabIndex = 32;
            // 
            // label32
            // 
            this.label32.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
            this.label32.AutoSize = true;
            this.label32.Location = new System.Drawing.Point(3, 185);
            this.label32.Name = "label32";
            this.label32.Size = new System.Drawing.Size(157, 13);
            this.label32.TabIndex = 37;
            this.label32.Text = "Second Intensity Channel Index";
            // 
            // secondIntensityChannelIdxUpDown
            // 
            this.secondIntensityChannelIdxUpDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
            this.secondIntensityChannelIdxUpDown.Location = new System.Drawing.Point(187, 182);
            this.secondIntensityChannelIdxUpDown.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.secondIntensityChannelIdxUpDown.Name = "secondIntensityChannelIdxUpDown";
            this.secondIntensityChannelIdxUpDown.Size = new System.Drawing.Size(56, 20);
            this.secondIntensityChannelIdxUpDown.TabIndex = 36;
            this.secondIntensityChannelIdxUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.secondIntensityChannelIdxUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label29
            // 
            this.label29.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
            this.label29.AutoSize = true;
            this.label29.Location = new System.Drawing.Point(3, 107);
            this.label29.Name = "label29";
            this.label29.Size = new System.Drawing.Size(104, 13);
            this.label29.TabIndex = 31;
            this.label29.Text = "Outside Ring Radius";
            // 
            // label8
            // 
            this.label8.AutoEllipsis = true;
            this.tableLayoutPanel3.SetColumnSpan(this.label8, 2);
            this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label8.Location = new System.Drawing.Point(3, 0);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(260, 20);
            this.label8.TabIndex = 23;
            this.label8.Text = "Measurement Options:";
            // 
            // sampleWindowUpDownSoftTrack
            // 
            this.sampleWindowUpDownSoftTrack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
            this.sampleWindowUpDownSoftTrack.Location = new System.Drawing.Point(187, 52);
            this.sampleWindowUpDownSoftTrack.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.sampleWindowUpDownSoftTrack.Name = "sampleWindowUpDownSoftTrack";
            this.sampleWindowUpDownSoftTrack.Size = new System.Drawing.Size(56, 20);
            this.sampleWindowUpDownSoftTrack.TabIndex = 25;
            this.sampleWindowUpDownSoftTrack.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.sampleWindowUpDownSoftTrack.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // diffusionWindowSizeUpDown
            // 
            this.diffusionWindowSizeUpDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
            this.diffusionWindowSizeUpDown.Location = new System.Drawing.Point(187, 78);
            this.diffusionWindowSizeUpDown.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.diffusionWindowSizeUpDown.Name = "diffusionWindowSizeUpDown";
            this.diffusionWindowSizeUpDown.Size = new System.Drawing.Size(56, 20);
            this.diffusionWindowSizeUpDown.TabIndex = 27;
            this.diffusionWindowSizeUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.diffusionWindowSizeUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // outsideRingRadiusUpDown
            // 
            this.outsideRingRadiusUpDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
            this.outsideRingRadiusUpDown.Location = new System.Drawing.Point(187, 104);
            this.outsideRingRadiusUpDown.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.outsideRingRadiusUpDown.Name = "outsideRingRadiusUpDown";
            this.outsideRingRadiusUpDown.Size = new System.Drawing.Size(56, 20);
            this.outsideRingRadiusUpDown.TabIndex = 28;
            this.outsideRingRadiusUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.outsideRingRadiusUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label24
            // 
            this.label24.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
            this.label24.AutoSize = true;
            this.label24.Location = new System.Drawing.Point(3, 55);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(107, 13);
            this.label24.TabIndex = 29;
            this.label24.Text = "Sample Window Size";
            // 
            // label28
            // 
            this.label28.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
            this.label28.AutoSize = true;
            this.label28.Location = new System.Drawing.Point(3, 81);
            this.label28.Name = "label28";
            this.label28.Size = new System.Drawing.Size(113, 13);
            this.label28.TabIndex = 30;
            this.label28.Text = "Diffusion Window Size";
            // 
            // label30
            // 
            this.label30.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
            this.label30.AutoSize = true;
            this.label30.Location = new System.Drawing.Point(3, 133);
            this.label30.Name = "label30";
            this.label30.Size = new System.Drawing.Size(98, 13);
            this.label30.TabIndex = 33;
            this.label30.Text = "Track Point Radius";
            // 
            // trackPointRadiusUpDown
            // 
            this.trackPointRadiusUpDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
            this.trackPointRadiusUpDown.Location = new System.Drawing.Point(187, 130);
            this.trackPointRadiusUpDown.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.trackPointRadiusUpDown.Name = "trackPointRadiusUpDown";
            this.trackPointRadiusUpDown.Size = new System.Drawing.Size(56, 20);
            this.trackPointRadiusUpDown.TabIndex = 32;
            this.trackPointRadiusUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.trackPointRadiusUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label31
            // 
            this.label31.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
            this.label31.AutoSize = true;
            this.label31.Location = new System.Drawing.Point(3, 159);
            this.label31.Name = "label31";
            this.label31.Size = new System.Drawing.Size(127, 13);
            this.label31.TabIndex = 35;
            this.label31.Text = "First Intensity Channel Idx";
            // 
            // firstIntensityChanIdxUpDown
            // 
            this.firstIntensityChanIdxUpDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
            this.firstIntensityChanIdxUpDown.Location = new System.Drawing.Point(187, 156);
            this.firstIntensityChanIdxUpDown.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.firstIntensityChanIdxUpDown.Name = "firstIntensityChanIdxUpDown";
            this.firstIntensityChanIdxUpDown.Size = new System.Drawing.Size(56, 20);
            this.firstIntensityChanIdxUpDown.TabIndex = 34;
            this.firstIntensityChanIdxUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.firstIntensityChanIdxUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label22
            // 
            this.label22.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label22.AutoEllipsis = true;
            this.label22.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label22.Location = new System.Drawing.Point(4, 401);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(281, 23);
            this.label22.TabIndex = 31;
            this.label22.Text = "When you\'re done, click \"Next\" to continue. ";
            // 
            // PageEnd
            // 
            this.PageEnd.BorderColor = System.Drawing.Color.Black;
            this.PageEnd.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.PageEnd.CancelEnabled = false;
            this.PageEnd.CancelOverFinish = false;
            this.PageEnd.CancelVisible = false;
            this.PageEnd.Controls.Add(this.panel3);
            this.PageEnd.Description = "Congratulations! You have successfully created a measurement procedure using the " +
    "wizard.";
            this.PageEnd.FullPage = false;
            this.PageEnd.LayoutName = "Card10";
            this.PageEnd.Location = new System.Drawing.Point(0, 0);
            this.PageEnd.Name = "PageEnd";
            this.PageEnd.NextEnabled = false;
            this.PageEnd.NextPage = null;
            this.PageEnd.PreviousPage = this.PageSoftTrackMeasures;
            this.PageEnd.Size = new System.Drawing.Size(709, 426);
            this.PageEnd.TabIndex = 3;
            this.PageEnd.Title = "Wizard Complete";
            this.PageEnd.NextClick += new System.EventHandler(this.PageEnd_NextClick);
            this.PageEnd.ValidatePage += new System.ComponentModel.CancelEventHandler(this.PageEnd_ValidatePage);
            this.PageEnd.PageLoad += new System.EventHandler(this.PageEnd_PageLoad);
            // 
            // panel3
            // 
            this.panel3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel3.Controls.Add(this.checkBoxEnableUpdate);
            this.panel3.Controls.Add(this.label7);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel3.Location = new System.Drawing.Point(408, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(301, 426);
            this.panel3.TabIndex = 7;
            // 
            // checkBoxEnableUpdate
            // 
            this.checkBoxEnableUpdate.AutoSize = true;
            this.checkBoxEnableUpdate.Checked = true;
            this.checkBoxEnableUpdate.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxEnableUpdate.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxEnableUpdate.Location = new System.Drawing.Point(6, 5);
            this.checkBoxEnableUpdate.Name = "checkBoxEnableUpdate";
            this.checkBoxEnableUpdate.Size = new System.Drawing.Size(210, 19);
            this.checkBoxEnableUpdate.TabIndex = 32;
            this.checkBoxEnableUpdate.Text = "Enable update for this procedure. ";
            this.checkBoxEnableUpdate.UseVisualStyleBackColor = true;
            this.checkBoxEnableUpdate.Visible = false;
            // 
            // label7
            // 
            this.label7.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label7.AutoEllipsis = true;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(3, 401);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(281, 23);
            this.label7.TabIndex = 31;
            this.label7.Text = "Click \"Finish\" to end Wizard. ";
            // 
            // PageAddMasks
            // 
            this.PageAddMasks.BorderColor = System.Drawing.Color.Black;
            this.PageAddMasks.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.PageAddMasks.Controls.Add(this.panel5);
            this.PageAddMasks.Description = "";
            this.PageAddMasks.FinishEnabled = false;
            this.PageAddMasks.FinishVisible = false;
            this.PageAddMasks.FullPage = false;
            this.PageAddMasks.LayoutName = "Card4";
            this.PageAddMasks.Location = new System.Drawing.Point(0, 0);
            this.PageAddMasks.Name = "PageAddMasks";
            this.PageAddMasks.NextPage = null;
            this.PageAddMasks.PreviousPage = null;
            this.PageAddMasks.Size = new System.Drawing.Size(709, 426);
            this.PageAddMasks.TabIndex = 5;
            this.PageAddMasks.Title = "Mask Refinement";
            this.PageAddMasks.BackClick += new System.EventHandler(this.PageAddMasks_BackClick);
            this.PageAddMasks.NextClick += new System.EventHandler(this.PageAddMasks_NextClick);
            this.PageAddMasks.ValidatePage += new System.ComponentModel.CancelEventHandler(this.PageAddMasks_ValidatePage);
            this.PageAddMasks.PageLoad += new System.EventHandler(this.PageAddMasks_PageLoad);
            // 
            // panel5
            // 
            this.panel5.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel5.Controls.Add(this.buttonRemoveMask);
            this.panel5.Controls.Add(this.buttonAddMask);
            this.panel5.Controls.Add(this.label15);
            this.panel5.Controls.Add(this.label14);
            this.panel5.Controls.Add(this.label11);
            this.panel5.Controls.Add(this.newMaskNameBox);
            this.panel5.Controls.Add(this.mask2dropdown);
            this.panel5.Controls.Add(this.mask1dropdown);
            this.panel5.Controls.Add(this.groupBox2);
            this.panel5.Controls.Add(this.label9);
            this.panel5.Controls.Add(this.label13);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel5.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.panel5.Location = new System.Drawing.Point(408, 0);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(301, 426);
            this.panel5.TabIndex = 8;
            // 
            // buttonRemoveMask
            // 
            this.buttonRemoveMask.Location = new System.Drawing.Point(179, 274);
            this.buttonRemoveMask.Name = "buttonRemoveMask";
            this.buttonRemoveMask.Size = new System.Drawing.Size(84, 23);
            this.buttonRemoveMask.TabIndex = 15;
            this.buttonRemoveMask.Text = "Remove mask";
            this.buttonRemoveMask.UseVisualStyleBackColor = true;
            this.buttonRemoveMask.Click += new System.EventHandler(this.buttonRemoveMask_Click);
            // 
            // buttonAddMask
            // 
            this.buttonAddMask.Location = new System.Drawing.Point(179, 245);
            this.buttonAddMask.Name = "buttonAddMask";
            this.buttonAddMask.Size = new System.Drawing.Size(84, 23);
            this.buttonAddMask.TabIndex = 14;
            this.buttonAddMask.Text = "Add mask";
            this.buttonAddMask.UseVisualStyleBackColor = true;
            this.buttonAddMask.Click += new System.EventHandler(this.buttonAddMask_Click);
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label15.Location = new System.Drawing.Point(13, 222);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(103, 15);
            this.label15.TabIndex = 13;
            this.label15.Text = "New mask name:";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label14.Location = new System.Drawing.Point(13, 168);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(50, 15);
            this.label14.TabIndex = 12;
            this.label14.Text = "Mask 1:";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label11.Location = new System.Drawing.Point(13, 195);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(50, 15);
            this.label11.TabIndex = 11;
            this.label11.Text = "Mask 2:";
            // 
            // newMaskNameBox
            // 
            this.newMaskNameBox.Location = new System.Drawing.Point(114, 219);
            this.newMaskNameBox.Name = "newMaskNameBox";
            this.newMaskNameBox.Size = new System.Drawing.Size(149, 21);
            this.newMaskNameBox.TabIndex = 10;
            // 
            // mask2dropdown
            // 
            this.mask2dropdown.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mask2dropdown.Enabled = false;
            this.mask2dropdown.FormattingEnabled = true;
            this.mask2dropdown.Location = new System.Drawing.Point(83, 192);
            this.mask2dropdown.Name = "mask2dropdown";
            this.mask2dropdown.Size = new System.Drawing.Size(180, 23);
            this.mask2dropdown.TabIndex = 9;
            // 
            // mask1dropdown
            // 
            this.mask1dropdown.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mask1dropdown.FormattingEnabled = true;
            this.mask1dropdown.Location = new System.Drawing.Point(83, 165);
            this.mask1dropdown.Name = "mask1dropdown";
            this.mask1dropdown.Size = new System.Drawing.Size(180, 23);
            this.mask1dropdown.TabIndex = 8;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.maskOpBoundary);
            this.groupBox2.Controls.Add(this.maskOpSubtract);
            this.groupBox2.Controls.Add(this.maskOpXor);
            this.groupBox2.Controls.Add(this.maskOpOr);
            this.groupBox2.Controls.Add(this.maskOpAnd);
            this.groupBox2.Location = new System.Drawing.Point(16, 35);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(247, 124);
            this.groupBox2.TabIndex = 7;
            this.groupBox2.TabStop = false;
            // 
            // maskOpBoundary
            // 
            this.maskOpBoundary.AutoSize = true;
            this.maskOpBoundary.Checked = true;
            this.maskOpBoundary.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.maskOpBoundary.Location = new System.Drawing.Point(6, 101);
            this.maskOpBoundary.Name = "maskOpBoundary";
            this.maskOpBoundary.Size = new System.Drawing.Size(136, 19);
            this.maskOpBoundary.TabIndex = 4;
            this.maskOpBoundary.TabStop = true;
            this.maskOpBoundary.Text = "Boundary of mask 1.";
            this.maskOpBoundary.CheckedChanged += new System.EventHandler(this.maskOpBoundary_CheckedChanged);
            // 
            // maskOpSubtract
            // 
            this.maskOpSubtract.AutoSize = true;
            this.maskOpSubtract.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.maskOpSubtract.Location = new System.Drawing.Point(6, 78);
            this.maskOpSubtract.Name = "maskOpSubtract";
            this.maskOpSubtract.Size = new System.Drawing.Size(163, 19);
            this.maskOpSubtract.TabIndex = 3;
            this.maskOpSubtract.Text = "mask 1 subtracts mask 2.";
            // 
            // maskOpXor
            // 
            this.maskOpXor.AutoSize = true;
            this.maskOpXor.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.maskOpXor.Location = new System.Drawing.Point(6, 55);
            this.maskOpXor.Name = "maskOpXor";
            this.maskOpXor.Size = new System.Drawing.Size(140, 19);
            this.maskOpXor.TabIndex = 2;
            this.maskOpXor.Text = "mask 1 XOR mask 2.";
            // 
            // maskOpOr
            // 
            this.maskOpOr.AutoSize = true;
            this.maskOpOr.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.maskOpOr.Location = new System.Drawing.Point(6, 32);
            this.maskOpOr.Name = "maskOpOr";
            this.maskOpOr.Size = new System.Drawing.Size(132, 19);
            this.maskOpOr.TabIndex = 1;
            this.maskOpOr.Text = "mask 1 OR mask 2.";
            // 
            // maskOpAnd
            // 
            this.maskOpAnd.AutoSize = true;
            this.maskOpAnd.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.maskOpAnd.Location = new System.Drawing.Point(6, 9);
            this.maskOpAnd.Name = "maskOpAnd";
            this.maskOpAnd.Size = new System.Drawing.Size(139, 19);
            this.maskOpAnd.TabIndex = 0;
            this.maskOpAnd.Text = "mask 1 AND mask 2.";
            // 
            // label9
            // 
            this.label9.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label9.AutoEllipsis = true;
            this.label9.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label9.Location = new System.Drawing.Point(3, 401);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(281, 23);
            this.label9.TabIndex = 4;
            this.label9.Text = "When you\'re done, click \"Next\" to continue. ";
            // 
            // label13
            // 
            this.label13.AutoEllipsis = true;
            this.label13.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label13.Location = new System.Drawing.Point(3, 3);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(260, 36);
            this.label13.TabIndex = 2;
            this.label13.Text = "Please define the type of measurement you would like to perform:";
            // 
            // PageMaskChannelSelect
            // 
            this.PageMaskChannelSelect.BorderColor = System.Drawing.Color.Black;
            this.PageMaskChannelSelect.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.PageMaskChannelSelect.Controls.Add(this.panel2);
            this.PageMaskChannelSelect.Description = "";
            this.PageMaskChannelSelect.FinishEnabled = false;
            this.PageMaskChannelSelect.FinishVisible = false;
            this.PageMaskChannelSelect.FullPage = false;
            this.PageMaskChannelSelect.LayoutName = "Card5";
            this.PageMaskChannelSelect.Location = new System.Drawing.Point(0, 0);
            this.PageMaskChannelSelect.Name = "PageMaskChannelSelect";
            this.PageMaskChannelSelect.NextPage = null;
            this.PageMaskChannelSelect.PreviousPage = null;
            this.PageMaskChannelSelect.Size = new System.Drawing.Size(709, 426);
            this.PageMaskChannelSelect.TabIndex = 7;
            this.PageMaskChannelSelect.Title = "Select Masks and Channels";
            this.PageMaskChannelSelect.BackClick += new System.EventHandler(this.PageMaskChannelSelect_BackClick);
            this.PageMaskChannelSelect.NextClick += new System.EventHandler(this.PageMaskChannelSelect_NextClick);
            this.PageMaskChannelSelect.ValidatePage += new System.ComponentModel.CancelEventHandler(this.PageMaskChannelSelect_ValidatePage);
            this.PageMaskChannelSelect.PageLoad += new System.EventHandler(this.PageMaskChannelSelect_PageLoad);
            // 
            // panel2
            // 
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel2.Controls.Add(this.splitContainer1);
            this.panel2.Controls.Add(this.label5);
            this.panel2.Controls.Add(this.label3);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel2.Location = new System.Drawing.Point(408, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(301, 426);
            this.panel2.TabIndex = 8;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.Location = new System.Drawing.Point(6, 40);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.MaskList);
            this.splitContainer1.Panel1.Controls.Add(this.label26);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.label27);
            this.splitContainer1.Panel2.Controls.Add(this.ChannelList);
            this.splitContainer1.Size = new System.Drawing.Size(286, 358);
            this.splitContainer1.SplitterDistance = 177;
            this.splitContainer1.TabIndex = 9;
            // 
            // MaskList
            // 
            this.MaskList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.MaskList.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MaskList.FormattingEnabled = true;
            this.MaskList.Location = new System.Drawing.Point(5, 21);
            this.MaskList.Name = "MaskList";
            this.MaskList.Size = new System.Drawing.Size(275, 116);
            this.MaskList.TabIndex = 12;
            this.MaskList.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.MaskList_ItemCheck);
            // 
            // label26
            // 
            this.label26.AutoSize = true;
            this.label26.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label26.Location = new System.Drawing.Point(2, 5);
            this.label26.Name = "label26";
            this.label26.Size = new System.Drawing.Size(46, 15);
            this.label26.TabIndex = 9;
            this.label26.Text = "Masks:";
            // 
            // label27
            // 
            this.label27.AutoSize = true;
            this.label27.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label27.Location = new System.Drawing.Point(3, 9);
            this.label27.Name = "label27";
            this.label27.Size = new System.Drawing.Size(62, 15);
            this.label27.TabIndex = 10;
            this.label27.Text = "Channels:";
            // 
            // ChannelList
            // 
            this.ChannelList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ChannelList.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ChannelList.FormattingEnabled = true;
            this.ChannelList.Location = new System.Drawing.Point(5, 25);
            this.ChannelList.Name = "ChannelList";
            this.ChannelList.Size = new System.Drawing.Size(275, 100);
            this.ChannelList.TabIndex = 11;
            // 
            // label5
            // 
            this.label5.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label5.AutoEllipsis = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(3, 401);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(281, 23);
            this.label5.TabIndex = 8;
            this.label5.Text = "When you\'re done, click \"Next\" to continue. ";
            // 
            // label3
            // 
            this.label3.AutoEllipsis = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(3, 3);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(260, 34);
            this.label3.TabIndex = 3;
            this.label3.Text = "Please select the masks and channels that you would like to measure.";
            // 
            // PageStdFeatures
            // 
            this.PageStdFeatures.BorderColor = System.Drawing.Color.Black;
            this.PageStdFeatures.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.PageStdFeatures.Controls.Add(this.panel7);
            this.PageStdFeatures.Description = "";
            this.PageStdFeatures.FinishEnabled = false;
            this.PageStdFeatures.FinishVisible = false;
            this.PageStdFeatures.FullPage = false;
            this.PageStdFeatures.LayoutName = "Card6";
            this.PageStdFeatures.Location = new System.Drawing.Point(0, 0);
            this.PageStdFeatures.Name = "PageStdFeatures";
            this.PageStdFeatures.NextPage = null;
            this.PageStdFeatures.PreviousPage = null;
            this.PageStdFeatures.Size = new System.Drawing.Size(709, 426);
            this.PageStdFeatures.TabIndex = 8;
            this.PageStdFeatures.Title = "Select Measurements";
            this.PageStdFeatures.BackClick += new System.EventHandler(this.PageStdFeatures_BackClick);
            this.PageStdFeatures.NextClick += new System.EventHandler(this.PageStdFeatures_NextClick);
            this.PageStdFeatures.ValidatePage += new System.ComponentModel.CancelEventHandler(this.PageStdFeatures_ValidatePage);
            this.PageStdFeatures.PageLoad += new System.EventHandler(this.PageStdFeatures_PageLoad);
            // 
            // panel7
            // 
            this.panel7.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel7.Controls.Add(this.tableLayoutPanel1);
            this.panel7.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel7.Location = new System.Drawing.Point(408, 0);
            this.panel7.Name = "panel7";
            this.panel7.Size = new System.Drawing.Size(301, 426);
            this.panel7.TabIndex = 8;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.label4, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.labelEditName1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.labelStdUpdatable, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.labelStdMeasSelection, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(299, 424);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // label4
            // 
            this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label4.AutoEllipsis = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(3, 401);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(293, 23);
            this.label4.TabIndex = 25;
            this.label4.Text = "When you\'re done, click \"Next\" to continue. ";
            // 
            // labelEditName1
            // 
            this.labelEditName1.AutoSize = true;
            this.labelEditName1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelEditName1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelEditName1.Location = new System.Drawing.Point(3, 27);
            this.labelEditName1.Name = "labelEditName1";
            this.labelEditName1.Padding = new System.Windows.Forms.Padding(0, 0, 0, 12);
            this.labelEditName1.Size = new System.Drawing.Size(293, 42);
            this.labelEditName1.TabIndex = 27;
            this.labelEditName1.Text = "Note: You can rename any measurement by \r\nright-click on the measurement name.\r\n";
            // 
            // labelStdUpdatable
            // 
            this.labelStdUpdatable.AutoSize = true;
            this.labelStdUpdatable.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStdUpdatable.Location = new System.Drawing.Point(3, 69);
            this.labelStdUpdatable.Name = "labelStdUpdatable";
            this.labelStdUpdatable.Padding = new System.Windows.Forms.Padding(0, 0, 0, 12);
            this.labelStdUpdatable.Size = new System.Drawing.Size(41, 27);
            this.labelStdUpdatable.TabIndex = 26;
            this.labelStdUpdatable.Text = "label6";
            // 
            // labelStdMeasSelection
            // 
            this.labelStdMeasSelection.AutoEllipsis = true;
            this.labelStdMeasSelection.AutoSize = true;
            this.labelStdMeasSelection.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStdMeasSelection.Location = new System.Drawing.Point(3, 0);
            this.labelStdMeasSelection.Name = "labelStdMeasSelection";
            this.labelStdMeasSelection.Padding = new System.Windows.Forms.Padding(0, 0, 0, 12);
            this.labelStdMeasSelection.Size = new System.Drawing.Size(249, 27);
            this.labelStdMeasSelection.TabIndex = 23;
            this.labelStdMeasSelection.Text = "Please select measurements for each mask.";
            // 
            // PageChoiceDerivedMeas
            // 
            this.PageChoiceDerivedMeas.BorderColor = System.Drawing.Color.Black;
            this.PageChoiceDerivedMeas.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.PageChoiceDerivedMeas.Controls.Add(this.panel8);
            this.PageChoiceDerivedMeas.Description = "Advanced Measurements";
            this.PageChoiceDerivedMeas.FullPage = false;
            this.PageChoiceDerivedMeas.LayoutName = "Card7";
            this.PageChoiceDerivedMeas.Location = new System.Drawing.Point(0, 0);
            this.PageChoiceDerivedMeas.Name = "PageChoiceDerivedMeas";
            this.PageChoiceDerivedMeas.NextPage = null;
            this.PageChoiceDerivedMeas.PreviousPage = null;
            this.PageChoiceDerivedMeas.Size = new System.Drawing.Size(709, 426);
            this.PageChoiceDerivedMeas.TabIndex = 9;
            this.PageChoiceDerivedMeas.Title = "Measurement Wizard";
            this.PageChoiceDerivedMeas.BackClick += new System.EventHandler(this.PageChoiceDerivedMeas_BackClick);
            this.PageChoiceDerivedMeas.NextClick += new System.EventHandler(this.PageChoiceDerivedMeas_NextClick);
            this.PageChoiceDerivedMeas.PageLoad += new System.EventHandler(this.PageChoiceDerivedMeas_PageLoad);
            // 
            // panel8
            // 
            this.panel8.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel8.Controls.Add(this.label6);
            this.panel8.Controls.Add(this.groupBoxPreprocessing);
            this.panel8.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel8.Location = new System.Drawing.Point(408, 0);
            this.panel8.Name = "panel8";
            this.panel8.Size = new System.Drawing.Size(301, 426);
            this.panel8.TabIndex = 8;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.Location = new System.Drawing.Point(3, 2);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(272, 15);
            this.label6.TabIndex = 3;
            this.label6.Text = "Would you like to add advanced measurements?";
            // 
            // groupBoxPreprocessing
            // 
            this.groupBoxPreprocessing.Controls.Add(this.RbSkipDerivedMeas);
            this.groupBoxPreprocessing.Controls.Add(this.RbDerivedMeas);
            this.groupBoxPreprocessing.Location = new System.Drawing.Point(6, 20);
            this.groupBoxPreprocessing.Name = "groupBoxPreprocessing";
            this.groupBoxPreprocessing.Size = new System.Drawing.Size(289, 82);
            this.groupBoxPreprocessing.TabIndex = 2;
            this.groupBoxPreprocessing.TabStop = false;
            // 
            // RbSkipDerivedMeas
            // 
            this.RbSkipDerivedMeas.AutoSize = true;
            this.RbSkipDerivedMeas.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.RbSkipDerivedMeas.Checked = true;
            this.RbSkipDerivedMeas.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RbSkipDerivedMeas.Location = new System.Drawing.Point(6, 50);
            this.RbSkipDerivedMeas.Name = "RbSkipDerivedMeas";
            this.RbSkipDerivedMeas.Size = new System.Drawing.Size(47, 19);
            this.RbSkipDerivedMeas.TabIndex = 1;
            this.RbSkipDerivedMeas.TabStop = true;
            this.RbSkipDerivedMeas.Text = "No. ";
            this.RbSkipDerivedMeas.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.RbSkipDerivedMeas.UseVisualStyleBackColor = true;
            // 
            // RbDerivedMeas
            // 
            this.RbDerivedMeas.AutoSize = true;
            this.RbDerivedMeas.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.RbDerivedMeas.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RbDerivedMeas.Location = new System.Drawing.Point(6, 10);
            this.RbDerivedMeas.Name = "RbDerivedMeas";
            this.RbDerivedMeas.Size = new System.Drawing.Size(208, 34);
            this.RbDerivedMeas.TabIndex = 0;
            this.RbDerivedMeas.Text = "Yes, I would like to add advanced \r\nmeasurements.";
            this.RbDerivedMeas.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.RbDerivedMeas.UseVisualStyleBackColor = true;
            // 
            // PageDerivedMeas
            // 
            this.PageDerivedMeas.BorderColor = System.Drawing.Color.Black;
            this.PageDerivedMeas.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.PageDerivedMeas.Controls.Add(this.panel6);
            this.PageDerivedMeas.Description = "";
            this.PageDerivedMeas.FinishEnabled = false;
            this.PageDerivedMeas.FinishVisible = false;
            this.PageDerivedMeas.FullPage = false;
            this.PageDerivedMeas.LayoutName = "Card8";
            this.PageDerivedMeas.Location = new System.Drawing.Point(0, 0);
            this.PageDerivedMeas.Name = "PageDerivedMeas";
            this.PageDerivedMeas.NextPage = null;
            this.PageDerivedMeas.PreviousPage = null;
            this.PageDerivedMeas.Size = new System.Drawing.Size(709, 426);
            this.PageDerivedMeas.TabIndex = 6;
            this.PageDerivedMeas.Title = "Define Advanced Measurements";
            this.PageDerivedMeas.BackClick += new System.EventHandler(this.PageDerivedMeas_BackClick);
            this.PageDerivedMeas.NextClick += new System.EventHandler(this.PageDerivedMeas_NextClick);
            this.PageDerivedMeas.ValidatePage += new System.ComponentModel.CancelEventHandler(this.PageDerivedMeas_ValidatePage);
            this.PageDerivedMeas.PageLoad += new System.EventHandler(this.PageDerivedMeas_PageLoad);
            // 
            // panel6
            // 
            this.panel6.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel6.Controls.Add(this.tableLayoutPanel4);
            this.panel6.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel6.Location = new System.Drawing.Point(408, 0);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(301, 426);
            this.panel6.TabIndex = 7;
            // 
            // tableLayoutPanel4
            // 
            this.tableLayoutPanel4.ColumnCount = 1;
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel4.Controls.Add(this.equationPanel, 0, 7);
            this.tableLayoutPanel4.Controls.Add(this.tableLayoutPanel6, 0, 4);
            this.tableLayoutPanel4.Controls.Add(this.label17, 0, 10);
            this.tableLayoutPanel4.Controls.Add(this.label20, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.derivedOpComboBox, 0, 1);
            this.tableLayoutPanel4.Controls.Add(this.label16, 0, 2);
            this.tableLayoutPanel4.Controls.Add(this.label18, 0, 3);
            this.tableLayoutPanel4.Controls.Add(this.label19, 0, 5);
            this.tableLayoutPanel4.Controls.Add(this.tableLayoutPanel5, 0, 6);
            this.tableLayoutPanel4.Controls.Add(this.labelEditName2, 0, 9);
            this.tableLayoutPanel4.Controls.Add(this.panel_addButtons, 0, 8);
            this.tableLayoutPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel4.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            this.tableLayoutPanel4.RowCount = 12;
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel4.Size = new System.Drawing.Size(299, 424);
            this.tableLayoutPanel4.TabIndex = 8;
            // 
            // equationPanel
            // 
            this.equationPanel.AutoSize = true;
            this.equationPanel.ColumnCount = 1;
            this.equationPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.equationPanel.Controls.Add(this.label21, 0, 1);
            this.equationPanel.Controls.Add(this.cb_useEquation, 0, 0);
            this.equationPanel.Controls.Add(this.textBox_EquationString, 0, 2);
            this.equationPanel.Location = new System.Drawing.Point(3, 224);
            this.equationPanel.Name = "equationPanel";
            this.equationPanel.RowCount = 3;
            this.equationPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.equationPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.equationPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.equationPanel.Size = new System.Drawing.Size(293, 66);
            this.equationPanel.TabIndex = 8;
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Location = new System.Drawing.Point(3, 23);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(270, 13);
            this.label21.TabIndex = 2;
            this.label21.Text = "first[T] for the current T of Measure 1, second[T + 1] etc";
            // 
            // cb_useEquation
            // 
            this.cb_useEquation.AutoSize = true;
            this.cb_useEquation.Location = new System.Drawing.Point(3, 3);
            this.cb_useEquation.Name = "cb_useEquation";
            this.cb_useEquation.Size = new System.Drawing.Size(105, 17);
            this.cb_useEquation.TabIndex = 0;
            this.cb_useEquation.Text = "Use an Equation";
            this.cb_useEquation.UseVisualStyleBackColor = true;
            this.cb_useEquation.CheckedChanged += new System.EventHandler(this.cb_useEquation_CheckedChanged);
            // 
            // textBox_EquationString
            // 
            this.textBox_EquationString.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox_EquationString.Enabled = false;
            this.textBox_EquationString.Location = new System.Drawing.Point(6, 42);
            this.textBox_EquationString.Margin = new System.Windows.Forms.Padding(6);
            this.textBox_EquationString.Name = "textBox_EquationString";
            this.textBox_EquationString.Size = new System.Drawing.Size(281, 20);
            this.textBox_EquationString.TabIndex = 1;
            // 
            // tableLayoutPanel6
            // 
            this.tableLayoutPanel6.ColumnCount = 2;
            this.tableLayoutPanel6.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel6.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel6.Controls.Add(this.cbMeas1Type, 0, 0);
            this.tableLayoutPanel6.Controls.Add(this.derivedMeas1, 1, 0);
            this.tableLayoutPanel6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel6.Location = new System.Drawing.Point(0, 131);
            this.tableLayoutPanel6.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel6.Name = "tableLayoutPanel6";
            this.tableLayoutPanel6.RowCount = 1;
            this.tableLayoutPanel6.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel6.Size = new System.Drawing.Size(299, 30);
            this.tableLayoutPanel6.TabIndex = 30;
            // 
            // cbMeas1Type
            // 
            this.cbMeas1Type.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMeas1Type.FormattingEnabled = true;
            this.cbMeas1Type.Location = new System.Drawing.Point(3, 3);
            this.cbMeas1Type.Name = "cbMeas1Type";
            this.cbMeas1Type.Size = new System.Drawing.Size(77, 21);
            this.cbMeas1Type.TabIndex = 29;
            // 
            // derivedMeas1
            // 
            this.derivedMeas1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.derivedMeas1.FormattingEnabled = true;
            this.derivedMeas1.Location = new System.Drawing.Point(86, 3);
            this.derivedMeas1.Name = "derivedMeas1";
            this.derivedMeas1.Size = new System.Drawing.Size(210, 21);
            this.derivedMeas1.TabIndex = 27;
            // 
            // label17
            // 
            this.label17.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label17.AutoEllipsis = true;
            this.label17.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label17.Location = new System.Drawing.Point(3, 381);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(293, 23);
            this.label17.TabIndex = 31;
            this.label17.Text = "When you\'re done, click \"Next\" to continue. ";
            // 
            // label20
            // 
            this.label20.AutoEllipsis = true;
            this.label20.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label20.Location = new System.Drawing.Point(3, 0);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(260, 39);
            this.label20.TabIndex = 23;
            this.label20.Text = "Please select operation for creating an advanced measurement:";
            // 
            // derivedOpComboBox
            // 
            this.derivedOpComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.derivedOpComboBox.FormattingEnabled = true;
            this.derivedOpComboBox.Location = new System.Drawing.Point(3, 42);
            this.derivedOpComboBox.Name = "derivedOpComboBox";
            this.derivedOpComboBox.Size = new System.Drawing.Size(286, 21);
            this.derivedOpComboBox.TabIndex = 26;
            this.derivedOpComboBox.SelectionChangeCommitted += new System.EventHandler(this.HandleDerivedOptChange);
            // 
            // label16
            // 
            this.label16.AutoEllipsis = true;
            this.label16.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label16.Location = new System.Drawing.Point(3, 66);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(260, 36);
            this.label16.TabIndex = 27;
            this.label16.Text = "Then select measurements to be used for the advanced measurement from the dropdow" +
    "n.";
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label18.Location = new System.Drawing.Point(3, 116);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(97, 15);
            this.label18.TabIndex = 20;
            this.label18.Text = "Measurement 1:";
            // 
            // label19
            // 
            this.label19.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label19.AutoSize = true;
            this.label19.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label19.Location = new System.Drawing.Point(3, 176);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(97, 15);
            this.label19.TabIndex = 19;
            this.label19.Text = "Measurement 2:";
            // 
            // tableLayoutPanel5
            // 
            this.tableLayoutPanel5.ColumnCount = 2;
            this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel5.Controls.Add(this.derivedMeas2, 1, 0);
            this.tableLayoutPanel5.Controls.Add(this.cbMeas2Type, 0, 0);
            this.tableLayoutPanel5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel5.Location = new System.Drawing.Point(0, 191);
            this.tableLayoutPanel5.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel5.Name = "tableLayoutPanel5";
            this.tableLayoutPanel5.RowCount = 1;
            this.tableLayoutPanel5.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel5.Size = new System.Drawing.Size(299, 30);
            this.tableLayoutPanel5.TabIndex = 29;
            // 
            // derivedMeas2
            // 
            this.derivedMeas2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.derivedMeas2.FormattingEnabled = true;
            this.derivedMeas2.Location = new System.Drawing.Point(86, 3);
            this.derivedMeas2.Name = "derivedMeas2";
            this.derivedMeas2.Size = new System.Drawing.Size(210, 21);
            this.derivedMeas2.TabIndex = 28;
            // 
            // cbMeas2Type
            // 
            this.cbMeas2Type.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMeas2Type.FormattingEnabled = true;
            this.cbMeas2Type.Location = new System.Drawing.Point(3, 3);
            this.cbMeas2Type.Name = "cbMeas2Type";
            this.cbMeas2Type.Size = new System.Drawing.Size(77, 21);
            this.cbMeas2Type.TabIndex = 29;
            // 
            // labelEditName2
            // 
            this.labelEditName2.AutoSize = true;
            this.labelEditName2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelEditName2.Location = new System.Drawing.Point(3, 323);
            this.labelEditName2.Name = "labelEditName2";
            this.labelEditName2.Padding = new System.Windows.Forms.Padding(0, 0, 0, 12);
            this.labelEditName2.Size = new System.Drawing.Size(249, 42);
            this.labelEditName2.TabIndex = 28;
            this.labelEditName2.Text = "Note: You can rename any measurement by \r\nright-click on the measurement name.\r\n";
            // 
            // panel_addButtons
            // 
            this.panel_addButtons.Controls.Add(this.button_AddTemplate);
            this.panel_addButtons.Controls.Add(this.AddDerivedMeasButton);
            this.panel_addButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel_addButtons.Location = new System.Drawing.Point(3, 296);
            this.panel_addButtons.Name = "panel_addButtons";
            this.panel_addButtons.Size = new System.Drawing.Size(293, 24);
            this.panel_addButtons.TabIndex = 32;
            // 
            // button_AddTemplate
            // 
            this.button_AddTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button_AddTemplate.Enabled = false;
            this.button_AddTemplate.Location = new System.Drawing.Point(120, 2);
            this.button_AddTemplate.Name = "button_AddTemplate";
            this.button_AddTemplate.Size = new System.Drawing.Size(111, 22);
            this.button_AddTemplate.TabIndex = 10;
            this.button_AddTemplate.Text = "Add Template";
            this.button_AddTemplate.UseVisualStyleBackColor = true;
            this.button_AddTemplate.Click += new System.EventHandler(this.button_AddTemplate_Click);
            // 
            // AddDerivedMeasButton
            // 
            this.AddDerivedMeasButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.AddDerivedMeasButton.Enabled = false;
            this.AddDerivedMeasButton.Location = new System.Drawing.Point(3, 2);
            this.AddDerivedMeasButton.Name = "AddDerivedMeasButton";
            this.AddDerivedMeasButton.Size = new System.Drawing.Size(111, 22);
            this.AddDerivedMeasButton.TabIndex = 9;
            this.AddDerivedMeasButton.Text = "Add";
            this.AddDerivedMeasButton.UseVisualStyleBackColor = true;
            this.AddDerivedMeasButton.Click += new System.EventHandler(this.AddDerivedMeasurement);
            // 
            // PageMotTrackingMeasures
            // 
            this.PageMotTrackingMeasures.BorderColor = System.Drawing.Color.Black;
            this.PageMotTrackingMeasures.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.PageMotTrackingMeasures.Controls.Add(this.panel9);
            this.PageMotTrackingMeasures.Description = "";
            this.PageMotTrackingMeasures.FinishEnabled = false;
            this.PageMotTrackingMeasures.FinishVisible = false;
            this.PageMotTrackingMeasures.FullPage = false;
            this.PageMotTrackingMeasures.LayoutName = "Card9";
            this.PageMotTrackingMeasures.Location = new System.Drawing.Point(0, 0);
            this.PageMotTrackingMeasures.Name = "PageMotTrackingMeasures";
            this.PageMotTrackingMeasures.NextPage = null;
            this.PageMotTrackingMeasures.PreviousPage = null;
            this.PageMotTrackingMeasures.Size = new System.Drawing.Size(709, 426);
            this.PageMotTrackingMeasures.TabIndex = 8;
            this.PageMotTrackingMeasures.Title = "Select Motility Measurements";
            this.PageMotTrackingMeasures.BackClick += new System.EventHandler(this.PageMotTrackingMeasures_BackClick);
            this.PageMotTrackingMeasures.NextClick += new System.EventHandler(this.PageMotTrackingMeasures_NextClick);
            this.PageMotTrackingMeasures.ValidatePage += new System.ComponentModel.CancelEventHandler(this.PageMotTrackingMeasures_ValidatePage);
            this.PageMotTrackingMeasures.PageLoad += new System.EventHandler(this.PageMotTrackingMeasures_PageLoad);
            // 
            // panel9
            // 
            this.panel9.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel9.Controls.Add(this.tableLayoutPanel2);
            this.panel9.Controls.Add(this.label12);
            this.panel9.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel9.Location = new System.Drawing.Point(408, 0);
            this.panel9.Name = "panel9";
            this.panel9.Size = new System.Drawing.Size(301, 426);
            this.panel9.TabIndex = 8;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 178F));
            this.tableLayoutPanel2.Controls.Add(this.sampleWindowUpDownMotTrack, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.label23, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.sampleWindowLabel, 0, 1);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 2;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(299, 62);
            this.tableLayoutPanel2.TabIndex = 32;
            // 
            // sampleWindowUpDownMotTrack
            // 
            this.sampleWindowUpDownMotTrack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
            this.sampleWindowUpDownMotTrack.Location = new System.Drawing.Point(124, 31);
            this.sampleWindowUpDownMotTrack.Maximum = new decimal(new int[] {
            99,
            0,
            0,
            0});
            this.sampleWindowUpDownMotTrack.Name = "sampleWindowUpDownMotTrack";
            this.sampleWindowUpDownMotTrack.Size = new System.Drawing.Size(56, 20);
            this.sampleWindowUpDownMotTrack.TabIndex = 25;
            this.sampleWindowUpDownMotTrack.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.sampleWindowUpDownMotTrack.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label23
            // 
            this.label23.AutoEllipsis = true;
            this.tableLayoutPanel2.SetColumnSpan(this.label23, 2);
            this.label23.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label23.Location = new System.Drawing.Point(3, 0);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(260, 20);
            this.label23.TabIndex = 23;
            this.label23.Text = "Measurement Options:";
            // 
            // sampleWindowLabel
            // 
            this.sampleWindowLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left)));
            this.sampleWindowLabel.AutoSize = true;
            this.sampleWindowLabel.Location = new System.Drawing.Point(3, 34);
            this.sampleWindowLabel.Name = "sampleWindowLabel";
            this.sampleWindowLabel.Size = new System.Drawing.Size(107, 13);
            this.sampleWindowLabel.TabIndex = 24;
            this.sampleWindowLabel.Text = "Sample Window Size";
            // 
            // label12
            // 
            this.label12.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label12.AutoEllipsis = true;
            this.label12.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label12.Location = new System.Drawing.Point(4, 401);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(281, 23);
            this.label12.TabIndex = 31;
            this.label12.Text = "When you\'re done, click \"Next\" to continue. ";
            // 
            // wizardNavBar
            // 
            this.wizardNavBar.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.wizardNavBar.Dock = System.Windows.Forms.DockStyle.Left;
            this.wizardNavBar.Location = new System.Drawing.Point(0, 0);
            this.wizardNavBar.Name = "wizardNavBar";
            this.wizardNavBar.Size = new System.Drawing.Size(116, 537);
            this.wizardNavBar.TabIndex = 0;
            // 
            // MeasurementWizard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.wizardControl1);
            this.Controls.Add(this.wizardNavBar);
            this.Name = "MeasurementWizard";
            this.Size = new System.Drawing.Size(825, 537);
            ((System.ComponentModel.ISupportInitialize)(this.wizardControl1)).EndInit();
            this.wizardControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gradientPanel1)).EndInit();
            this.gradientPanel1.ResumeLayout(false);
            this.gradientPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.wizardContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PageWelcome)).EndInit();
            this.PageWelcome.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PageSelectImage)).EndInit();
            this.PageSelectImage.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PageMeasurementType)).EndInit();
            this.PageMeasurementType.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.groupBox_ClearMeasurements.ResumeLayout(false);
            this.groupBox_ClearMeasurements.PerformLayout();
            this.gBoxMeasType.ResumeLayout(false);
            this.gBoxMeasType.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageSoftTrackMeasures)).EndInit();
            this.PageSoftTrackMeasures.ResumeLayout(false);
            this.panel10.ResumeLayout(false);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.secondIntensityChannelIdxUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sampleWindowUpDownSoftTrack)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.diffusionWindowSizeUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.outsideRingRadiusUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackPointRadiusUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.firstIntensityChanIdxUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PageEnd)).EndInit();
            this.PageEnd.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageAddMasks)).EndInit();
            this.PageAddMasks.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            this.panel5.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageMaskChannelSelect)).EndInit();
            this.PageMaskChannelSelect.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PageStdFeatures)).EndInit();
            this.PageStdFeatures.ResumeLayout(false);
            this.panel7.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageChoiceDerivedMeas)).EndInit();
            this.PageChoiceDerivedMeas.ResumeLayout(false);
            this.panel8.ResumeLayout(false);
            this.panel8.PerformLayout();
            this.groupBoxPreprocessing.ResumeLayout(false);
            this.groupBoxPreprocessing.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageDerivedMeas)).EndInit();
            this.PageDerivedMeas.ResumeLayout(false);
            this.panel6.ResumeLayout(false);
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel4.PerformLayout();
            this.equationPanel.ResumeLayout(false);
            this.equationPanel.PerformLayout();
            this.tableLayoutPanel6.ResumeLayout(false);
            this.tableLayoutPanel5.ResumeLayout(false);
            this.panel_addButtons.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PageMotTrackingMeasures)).EndInit();
            this.PageMotTrackingMeasures.ResumeLayout(false);
            this.panel9.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.sampleWindowUpDownMotTrack)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Creates the designer controls and sets up the logo, the derived input type choices, the
        /// LUT toggle and, depending on the product, the equation controls.
        /// </summary>
        public MeasurementWizard()
        {
            // This call must come first, because every step below touches controls it creates. The
            // viewers and panels are built later, in Init, not here.
            InitializeComponent();

            if (WizardBeacon.IsCellQuantConfig())
            {
                // In the CellQuant configuration, the logo box is removed from the banner. The
                // image assigned below then never appears.
                gradientPanel1.Controls.Remove(pictureBox1);
            }
            // Place the application logo in the top-right corner of the MeasurementWizard
            pictureBox1.Image = GlobalInfo.AppImage;
            pictureBox1.BorderStyle = BorderStyle.None;

            // Every value of the enum is offered in both input type selectors, in the order
            // Enum.GetValues returns, which is sorted by underlying value.
            foreach ( ValbeVio.SVMeasurement.WizardRecipes.DerivedInputMeasurementType derivedMeasType in Enum.GetValues(typeof(ValbeVio.SVMeasurement.WizardRecipes.DerivedInputMeasurementType)) )
            {
                cbMeas1Type.Items.Add(derivedMeasType);
                cbMeas2Type.Items.Add(derivedMeasType);
            }
            // Both input type selectors start at SingleMeasType. AddDerivedMeasurement casts
            // SelectedItem to the enum, so these selectors must never be left empty.
            cbMeas1Type.SelectedItem = DerivedInputMeasurementType.Value;
            cbMeas2Type.SelectedItem = DerivedInputMeasurementType.Value;

            // When the LUT is toggled on the zoom bar, HandleLUTToggled applies the change to the
            // active viewer.
            zoomBar.LUTToggled += HandleLUTToggled;

            // The equation option is hidden in the CellVision product.
            cb_useEquation.Visible = ValbeVio.MainGUI.GlobalInfo.ProductConfiguration != ProductConfig.CellVision;
            equationPanel.Visible = ValbeVio.MainGUI.GlobalInfo.ProductConfiguration != ProductConfig.CellVision;
        }

        /// <summary>
        /// Creates the two field viewers, the measurement config panel and the tracking panel. Here
        /// only multiViewer and the two panels are given a page. singleViewer gets its parent later
        /// from moveFieldViewer, which also moves the panels between pages.
        /// </summary>
        private void initFieldViewer()
        {
            this.singleViewer = new ValbeVio.MainGUI.Views.Imaging.FieldViewer();
            this.singleViewer.AllowDrop = true;
            this.singleViewer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.singleViewer.Location = new System.Drawing.Point(0, 0);
            this.singleViewer.Name = "singleViewer";
            this.singleViewer.Size = new System.Drawing.Size(436, 496);
            this.singleViewer.TabIndex = 0;
            singleViewer.ShowMBar = false;
            // Assigning a field list to this viewer runs singleViewer_FListSet, which turns the
            // LUT on for images deeper than 8 bits.
            singleViewer.FListSet += this.singleViewer_FListSet;

            this.multiViewer = new ValbeVio.MainGUI.Views.Imaging.FieldViewer();
            this.multiViewer.AllowDrop = false;
            this.multiViewer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.multiViewer.Location = new System.Drawing.Point(0, 0);
            this.multiViewer.Name = "multiViewer";
            this.multiViewer.Size = new System.Drawing.Size(436, 496);
            this.multiViewer.TabIndex = 0;
            multiViewer.ShowMBar = false;
            // multiViewer is placed on the image page and brought to the front, so the selection
            // list covers that page until NextClick sends it back.
            PageSelectImage.Controls.Add(multiViewer);
            multiViewer.BringToFront();
            singleViewer.FListSet += new EventHandler(singleViewer_FListSet);
            // Pages that run before any setActiveViewer call work on singleViewer.
            this.activeViewer = singleViewer;

            wizardMeasurementConfigPanel = new WizardMeasurementConfigPanel();
            wizardMeasurementConfigPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            wizardMeasurementConfigPanel.Location = new System.Drawing.Point(0, 0);
            wizardMeasurementConfigPanel.Name = "wizardMeasurementConfigPanel";
            wizardMeasurementConfigPanel.Size = new System.Drawing.Size(509, 441);
            wizardMeasurementConfigPanel.TabIndex = 9;
            wizardMeasurementConfigPanel.BorderStyle = BorderStyle.FixedSingle;
            // The config panel starts on the standard features page. moveFieldViewer later moves
            // it to the derived measurement and end pages as they are shown.
            PageStdFeatures.Controls.Add(wizardMeasurementConfigPanel);

            trackingMeasurementGroupControl = new MotilityTrackingMeasurementPanel();
            trackingMeasurementGroupControl.Dock = System.Windows.Forms.DockStyle.Fill;
            trackingMeasurementGroupControl.Location = new System.Drawing.Point(0, 0);
            trackingMeasurementGroupControl.Name = "trackingMeasurementGroupControl";
            trackingMeasurementGroupControl.Size = new System.Drawing.Size(509, 441);
            PageMotTrackingMeasures.Controls.Add(trackingMeasurementGroupControl);

        }

        /// <summary>
        /// Runs when a field list is assigned to singleViewer. It does nothing for a null sender, a
        /// null list or a missing zoom bar. It only ever turns the LUT on, so a later list of 8-bit
        /// images leaves an earlier on state as it is.
        /// </summary>
        private void singleViewer_FListSet(object sender, EventArgs e)
        {
            FieldViewer vi = sender as FieldViewer;
            if (vi == null || vi.FList == null)
                return;
            
            if (zoomBar == null) return;

            // Fields deeper than 8 bits start with the LUT on, so that high bit depth images are
            // displayed with an adjusted range.
            if (vi.FList.Fields.Any(field => field.BasePrecision > 8))
                zoomBar.LUTOn = true;
        }

        /// <summary>
        /// Initializes the wizard for a new or an existing measurement recipe.
        /// </summary>
        /// <param name="recipe">Recipe to review or update; a new one is created when null.</param>
        /// <param name="inputImageSet">Provides mask availability</param>
        public void Init(WizardMeasurementRecipe recipe, FieldList inputImageSet)
        {
            // The viewers and panels are built here rather than in the constructor, so this method
            // must run before any page is shown.
            initFieldViewer();
            // The image page reads this set later. Its first field can become the teaching image
            // of a recipe that has none.
            model.InputImageSet = inputImageSet;
            if (recipe == null)
            {
                recipe = ValbeVio.SVMeasurement.SVMeasurement.CreateWizardMeasurementRecipe<WizardMeasurementRecipe>();
                // The new name is numbered from the count of existing wizard recipes. For example,
                // with 3 existing recipes the new one is "Wizard Measurement Procedure 4".
                int recipeNumber = ObjectManager.Instance.GetObjectCount(typeof(WizardMeasurementRecipe)) + 1;
                recipe.Name = "Wizard Measurement Procedure " + recipeNumber;
                // The recipe is flagged as wizard-created, imported into the object manager, and
                // shown and selected in the recipes tree before any page runs. This is why Cancel
                // and the validation close paths remove it again in teaching mode.
                recipe.WizardCreatedRecipe = true;
                ObjectManager.Instance.Import((IModel)recipe);

                MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.Update((IModel)recipe);
                MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.SelectedObject = recipe;

                // New recipe, so mode is defaulted to TeachingMode
                model.Mode = WizardMode.TeachingMode;
            }
            else
            {
                // An existing recipe opens for update only when it is marked updateable. Otherwise
                // it opens for review only.
                model.Mode = recipe.IsUpdateable ? WizardMode.UpdateMode : WizardMode.ReviewOnlyMode;
            }

            // The navigation bar is hidden. An invisible docked control takes no layout space, so
            // the Fill-docked wizard control spans the whole user control.
            wizardNavBar.Visible = false;

            mRecipe = recipe;
            // The snapshot is what Cancel restores in review mode and in the application update
            // mode.
            mRecipe.TakeSnapshot(recipe);

            zoomBar.ToggleMaskVisible = false;
            zoomBar.ShowImageVisible = false;
            // Show Image stays hidden until moveFieldViewer makes it visible on the configuration
            // and tracking pages. Its clicks go to HandleShowOrigImageClick.
            zoomBar.ShowImageClick += HandleShowOrigImageClick;
            // The rename notes appear only for a new recipe.
            labelEditName1.Visible = model.Mode == WizardMode.TeachingMode;
            labelEditName2.Visible = model.Mode == WizardMode.TeachingMode;

            // ParentForm is null while the control is not yet on a form. In that case no closing
            // hook is attached, and closing the form does not go through the Cancel prompt.
            if (ParentForm != null)
            {
                ParentForm.FormClosing += ParentForm_FormClosing;
            }

            // moveFieldViewer returns early for the welcome page, so starting here leaves the
            // shared controls where initFieldViewer put them.
            wizardControl1.SelectedWizardPage = PageWelcome;
            // Importing the recipe and taking the snapshot can mark it modified. Resetting the
            // flag means only changes made inside the wizard count.
            mRecipe.Modified = false;
        }

        /// <summary>
        /// Handles toggling LUT.
        /// </summary>
        private void HandleLUTToggled(object sender, EventArgs e)
        {
            // The zoom bar holds the LUT state. WizardBeacon applies it to whichever viewer is
            // active at the moment, which can be either viewer.
            WizardBeacon.SetViewerLUTSettings(activeViewer, zoomBar.LUTOn);
        }

        /// <summary>
        /// Handles show original image click.
        /// </summary>
        private void HandleShowOrigImageClick(object sender, EventArgs e)
        {
            // The sender is taken to be the Show Image toggle. When it is checked, singleViewer
            // comes to the front and zooms to fit. When it is unchecked, the viewer goes behind
            // the page's other controls. The zoom controls follow the toggle, to match
            // moveFieldViewer, which disables them on pages that offer Show Image.
            ButtonItem b = sender as ButtonItem;
            if (b.Checked)
            {
                singleViewer.BringToFront();
                singleViewer.Gallery.ZoomToAll(true);
            }
            else
            {
                singleViewer.SendToBack();
            }

            zoomBar.ZoomControlsEnabled = b.Checked;
        }

        void ParentForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing the parent form goes through the same confirmation as Cancel. Answering No
            // sets Cancel on the FormClosingEventArgs, which keeps the form open.
            wizardControl1_Cancel(sender, e);
        }

        /// <summary>
        /// Passes the page that is current when Next fires, so a non-teaching session can be
        /// redirected past the derived measurement choice page.
        /// </summary>
        private void wizardControl1_Next(object sender, EventArgs e)
        {
            setupPageChoiceTypePages(wizardControl1.SelectedWizardPage);
        }

        private void wizardControl1_Back(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs after every page change. UpdateNaveBar does nothing, and moveFieldViewer carries
        /// the zoom bar, the viewer and the panels to the newly shown page.
        /// </summary>
        private void wizardControl1_AfterPageSelect(object sender, Syncfusion.Windows.Forms.Tools.WizardPageSelectEventArgs e)
        {
            UpdateNaveBar();
            moveFieldViewer();
        }

        /// <summary>
        /// Asks for confirmation. Yes undoes work according to the mode and closes the wizard. No
        /// sets Cancel on the arguments, which keeps the wizard or the form open.
        /// </summary>
        private void wizardControl1_Cancel(object sender, EventArgs e)
        {
            if (System.Windows.Forms.MessageBox.Show(RecognitionFrame.WizardClosingMsg, "Wizard", System.Windows.Forms.MessageBoxButtons.YesNo)
                == System.Windows.Forms.DialogResult.Yes)
            {
                // Cancel undoes work according to the mode. A recipe created in this session is
                // deleted, review and application update restore the snapshot, and update mode
                // only marks the recipe modified.
                if (model.Mode == WizardMode.TeachingMode)
                {
                    ObjectManager.Instance.Remove((IModel)mRecipe);
                    MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.Update((IModel)mRecipe);
                }
                else if (model.Mode == WizardMode.ReviewOnlyMode || model.Mode == WizardMode.ApplicationWizardUpdate)
                {
                    // Restore recipe in case properties were modifed
                    mRecipe.RestoreSnapshot();
                    mRecipe.Modified = false;
                }
                else
                {
                    // This has the effect of restoring recipe results from recipe editor (to defaults)
                    mRecipe.Modified = true;
                }
                // Any movie playing in the active viewer is paused before ClosingOperation clears
                // the galleries and disposes the control.
                WizardBeacon.PauseMovie(activeViewer);
                ClosingOperation();
                OnCancelClick(e);
            }
            else
            {
                // Cancel is reported back through whichever kind of event arguments arrived, the
                // wizard's own or the form closing arguments.
                if (e is CancelEventArgs)
                {
                    ((CancelEventArgs)e).Cancel = true;
                }
                else if (e is FormClosingEventArgs)
                {
                    ((FormClosingEventArgs)e).Cancel = true;
                }
            }
        }

        private void wizardControl1_Finish(object sender, EventArgs e)
        {
            // The condition is true in every mode except review-only, so IsUpdateable is copied
            // from the end page checkbox in the teaching, update and application update modes. In
            // teaching mode, PageEnd_PageLoad leaves that hidden checkbox at its designer value,
            // checked, so a new recipe is marked updateable.
            if( model.Mode != WizardMode.ReviewOnlyMode || model.Mode == WizardMode.UpdateMode)
            {
                // For review only, checkbox not visible, but setting value anyway
                mRecipe.IsUpdateable = checkBoxEnableUpdate.Checked;
            }

            // The teaching image is dropped from the recipe unless the model asks for it to be
            // saved.
            if (!model.SaveImage)
            {
                mRecipe.Fov = null;
            }

            mRecipe.Modified = true;
            // Derived measures are registered only on Finish, after IsUpdateable, Fov and Modified
            // have been set.
            ValbeVio.SVMeasurement.SVMeasurement.Instance.RegisterDerivedMeasures(mRecipe);

            // The recipe is selected in the object explorer before ClosingOperation disposes this
            // control and before OnFinishClick notifies listeners.
            MainForm.Instance.SVCellObjectExplorer.SelectedObject = mRecipe;
            ClosingOperation();
            OnFinishClick(e);
        }


        /// <summary>
        /// Shared end step for Finish, a confirmed Cancel and the image page close paths. After
        /// base.Dispose the control is disposed, which is why PageSelectImage_PageLoad checks
        /// IsDisposed before selecting a page.
        /// </summary>
        protected override void ClosingOperation()
        {
            ToolBarAndMenuManager toolbarMenuManager = ValbeVio.MainGUI.DotNetBar.ToolBarAndMenuManager.Instance;
            DevComponents.DotNetBar.BaseItem barItem = toolbarMenuManager.GetBarItem("DefaultPointer");
            // The default pointer tool is switched back on before closing, if it is not already
            // on, so that no wizard tool stays active in the main window.
            if (!((ButtonItem)barItem).Checked)
            {
                toolbarMenuManager.Click(barItem, false);
            }

            Field mRecipeField = mRecipe.Fov;

            // Both galleries are emptied before disposal, so neither viewer still holds the
            // teaching fields.
            singleViewer.Gallery.Clear();
            multiViewer.Gallery.Clear();
            base.Dispose();
        }

        /// <summary>
        /// Nothing opens when the help file is missing. Every page branch picks from the same pair
        /// of help pages: the configuration help in teaching mode and the update help in all other
        /// modes.
        /// </summary>
        private void HandleHelpClick(object sender, EventArgs e)
        {
            if (System.IO.File.Exists(GlobalInfo.HelpFilePath))
            {
                string helpHtmName = "";
                switch (wizardControl1.SelectedWizardPage.Name)
                {
                    case "PageEnd":
                        // For now, it's hard to know when the wizard is used to view a measurement versus update it
                        // Maybe can be determined from recipe.IsUpdateable

                        if (model.Mode == WizardMode.TeachingMode)
                            helpHtmName = "measurementconfigurationwizard.html";
                        else
                            helpHtmName = "measurementrecipeupdatewizard.html";
                        break;
                    case "PageWelcome":
                    case "PageSelectImage":
                    case "PageMeasurementType":
                    case "PageChoiceDerivedMeas":
                        if (model.Mode == WizardMode.TeachingMode)
                            helpHtmName = "measurementconfigurationwizard.html";
                        else
                            helpHtmName = "measurementrecipeupdatewizard.html";
                        break;
                    default:
                        if (model.Mode == WizardMode.TeachingMode)
                            helpHtmName = "measurementconfigurationwizard.html";
                        else
                            helpHtmName = "measurementrecipeupdatewizard.html";
                        break;
                }
                HelpManager.ShowHelp(this, GlobalInfo.HelpFilePath, helpHtmName);
            }
        }

        /// <summary>
        /// Outside teaching mode, the welcome text is replaced with the review wording. In teaching
        /// mode, the designer text from the resources stays.
        /// </summary>
        private void PageWelcome_PageLoad(object sender, EventArgs e)
        {
            if (model.Mode != WizardMode.TeachingMode)
            {
                WelcomeLabel.Text = "A measurement procedure is used to quantify structures of interest in your images. This wizard " +
                        "will allow you to review components of this measurement procedure. ";
            }
        }

        /// <summary>
        /// Adds a mask check on top of the base check. When the base rejects the field, its answer
        /// is returned unchanged, together with any wizard_canceled value the base set.
        /// </summary>
        protected override bool IsValidField(Field f, ref bool wizard_canceled)
        {
            bool validField = false;
            if (!(validField = base.IsValidField(f, ref wizard_canceled)))
            {
                return validField;
            }

            // A field with no masks cannot be measured, so it is always rejected. Cancel in the
            // prompt also asks the caller to end the wizard.
            if (f.Masks.Count == 0)
            {
                if (System.Windows.Forms.MessageBox.Show(f.Name + " does not have any masks and will not be measurable.", "Wizard", System.Windows.Forms.MessageBoxButtons.OKCancel) == System.Windows.Forms.DialogResult.Cancel)
                {
                    wizard_canceled = true;
                }
                return false;
            }
            return true;
        }

        protected override void CloseFromValidateFields()
        {
            // A recipe created by this session is removed when validation closes the wizard, so no
            // empty recipe is left behind.
            if (model.Mode == WizardMode.TeachingMode)
            {
                ObjectManager.Instance.Remove((IModel)mRecipe);
                MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.Update((IModel)mRecipe);
            }
            base.CloseFromValidateFields();
        }

        private void PageSelectImage_PageLoad(object sender, EventArgs e)
        {
            if (model.Mode == WizardMode.TeachingMode)
            {
                // In teaching mode, each visit to this page starts from an empty learning set and
                // empty viewers.
                mRecipe.LearningSet.Clear();

                singleViewer.Gallery.Clear();
                multiViewer.Gallery.Clear();
                setActiveViewer(multiViewer);

                // PerformFieldValidation may return null, and an empty list is treated the same
                // way. In both cases the page stays as it is, with no field list assigned to the
                // viewer.
                FieldList validFieldList = PerformFieldValidation();
                if (validFieldList == null || validFieldList.Fields.Count == 0)
                {
                    return;
                }
                // The validated list goes into multiViewer, which was just made active, so the
                // user picks the teaching image there.
                activeViewer.FList = validFieldList;

                // A single valid image leaves nothing to choose. The page validates it, runs the
                // Next logic itself, and jumps straight to the measurement type page. Setting
                // PreviousPage to PageWelcome makes Back skip this page, which would otherwise run
                // this auto-advance again.
                if (validFieldList.Fields.Count == 1)
                {
                    activeViewer.ActiveFov = validFieldList.Fields[0];

                    System.ComponentModel.CancelEventArgs cancelPageSelectImgValidation = new CancelEventArgs();
                    // The null sender and fresh CancelEventArgs run the same checks as a
                    // user-driven Next, including the multi-frame prompt and the no-mask prompt.
                    // If any check cancels, the wizard returns to the welcome page.
                    PageSelectImage_ValidatePage(null, cancelPageSelectImgValidation);
                    if (cancelPageSelectImgValidation.Cancel)
                    {
                        if (!IsDisposed)
                            wizardControl1.SelectedWizardPage = PageWelcome;
                        return;
                    }

                    PageSelectImage_NextClick(null, null);
                    PageMeasurementType.PreviousPage = PageWelcome;
                    wizardControl1.SelectedWizardPage = PageMeasurementType;
                    return;
                }
            }
            else
            {
                // Update mode when loaded TP has teaching image, other modes when loaded TP doesn't have 
                // teaching image, but has input channels
                if ( mRecipe.Fov == null && model.InputImageSet.Fields.Count > 0 && ( !FieldList.IsEmptyFieldList(model.InputImageSet)
                    || ValbeVio.MainGUI.GlobalInfo.ProductConfiguration == ValbeVio.MainGUI.ProductConfig.CellVision ) )
                {
                    Field field = model.InputImageSet.Fields[0]; // Pick the first field as the teaching field
                    // The clone keeps only the middle plane of the first field. For example, a
                    // BaseDepth of 9 gives plane 4, and a depth of 1 gives plane 0.
                    mRecipe.Fov = field.Clone(field.BaseDepth / 2, 0, true, true, true, true);
                    // Example: a review-only recipe with no Fov and a non-empty input set leaves
                    // this block in update mode. Because Fov is now set, it then takes the review
                    // branch below, and later pages treat the session as an update.
                    model.Mode = WizardMode.UpdateMode;
                }

                // Reached when there is still no teaching image, for example when the input set is
                // empty. The user must then load one from file or end the wizard.
                if (mRecipe.Fov == null)
                {
                    // This sentinel string is passed as the sender to PageSelectImage_NextClick.
                    // It tells that handler not to ask the user to load an image a second time.
                    // The value must match the literal compared there.
                    string cancelValidation = "PageSelectImage_Pageload";
                    if (System.Windows.Forms.MessageBox.Show("The procedure does not contain a teaching image. " +
                        "Please load your own image. ", "Load user dataset", System.Windows.Forms.MessageBoxButtons.OKCancel)
                        == System.Windows.Forms.DialogResult.Cancel)
                    {
                        ClosingOperation();
                        return;
                    }

                    FieldList fieldl = new FieldList();
                    bool continueLoadingTeach = true;
                    // The loop repeats until exactly one usable batch of images is loaded, or the
                    // user ends the wizard. Each path that gives up calls ClosingOperation and
                    // returns, so nothing after the loop runs.
                    do
                    {
                        // When OpenFiles returns false, for example because the dialog was closed,
                        // the retry prompt appears. OK loops back to the dialog.
                        if (!CommonFileDialog.OpenFiles())
                        {
                            if (System.Windows.Forms.MessageBox.Show(
                                      "No valid images are loaded. Would you like to load more images?\n"
                                      + "    Yes: Load images.\n".PadLeft(4)
                                      + "    No:  End Wizard.\n".PadLeft(4),
                                    "Wizard", System.Windows.Forms.MessageBoxButtons.OKCancel
                                ) != System.Windows.Forms.DialogResult.OK)
                            {
                                ClosingOperation();
                                return;
                            }
                        }
                        else
                        {
                            // The chosen files are loaded through the object manager. The loop
                            // below keeps only a FieldList found at the first position.
                            IModel[] loadedItems = ObjectManager.Instance.Load(CommonFileDialog.OpenFileNames);
                            FieldList fieldlist = new FieldList();
                            for (int i = 0; i < loadedItems.Length; ++i)
                            {
                                // Only the first loaded item is used, and only when it is a
                                // FieldList. Any other files picked in the same dialog are
                                // ignored.
                                if (i == 0 && loadedItems[i] is FieldList)
                                {
                                    fieldlist.Add((FieldList)loadedItems[i]);
                                }
                            }
                            fieldl = validateImages(fieldlist);
                            // A null result from validateImages means the user cancelled
                            // validation, which ends the wizard. An empty list means nothing
                            // usable was loaded, so the user is asked whether to try again.
                            if (fieldl == null)
                            {
                                continueLoadingTeach = false;
                                ClosingOperation();
                                return;
                            }
                            else if (fieldl.Fields.Count == 0)
                            {
                                if (System.Windows.Forms.MessageBox.Show(
                                      "No valid images are loaded. Would you like to load more images?\n"
                                      + "    Yes: Load images.\n".PadLeft(4)
                                      + "    No:  End Wizard.\n".PadLeft(4),
                                    "Wizard", System.Windows.Forms.MessageBoxButtons.OKCancel
                                ) != System.Windows.Forms.DialogResult.OK)
                                {
                                    continueLoadingTeach = false;
                                    ClosingOperation();
                                    return;
                                }
                            }
                            else continueLoadingTeach = false;
                        }
                    } while (continueLoadingTeach);
                    // A teaching image is set only when exactly one field survived. With several
                    // fields, the recipe keeps a null Fov.
                    if (fieldl != null && fieldl.Fields.Count == 1)
                    {
                        // With exactly one field, it becomes the viewer copy, and a clone of it
                        // becomes the recipe's teaching image. NextClick is then run with the
                        // sentinel, so the user is not asked to load an image again.
                        teachingFOV = fieldl.Fields[0];
                        mRecipe.Fov = teachingFOV.Clone();

                        activeViewer.Gallery.Clear();
                        FieldList tfFList = new FieldList();
                        tfFList.Add(teachingFOV);
                        activeViewer.FList = tfFList;
                        activeViewer.Gallery.ZoomToAll(true);
                        PageSelectImage_NextClick(cancelValidation, null);
                    }
                }
                else
                {
                    labelSelectImage.Text = "This is the image that was used during the original teaching of this measurement procedure. \n\nPlease review.";
                    PageSelectImage.Title = "Review Teaching Image";
                    PageSelectImage.Description = "";

                    // The viewer shows a clone, so zooming or editing in the viewer never touches
                    // the recipe's stored teaching image.
                    FieldList fl = new FieldList(mRecipe.Fov.Clone());
                    activeViewer.FList = fl;
                }
            }
            // Runs on every path that does not return early. It fits the active viewer's images
            // and brings the viewer in front of the page's other controls.
            activeViewer.Gallery.ZoomToAll(true);
            activeViewer.BringToFront();
        }

        private void PageSelectImage_ValidatePage(object sender, CancelEventArgs e)
        {
            if (model.Mode == WizardMode.TeachingMode)
            {
                // Checks run only in teaching mode. In every other mode this page lets navigation
                // continue.
                if (activeViewer.SelectedFovs.Count > 1)
                {
                    System.Windows.Forms.MessageBox.Show("Please select only one teaching image.",
                                                         "Error",
                                                         System.Windows.Forms.MessageBoxButtons.OK,
                                                         System.Windows.Forms.MessageBoxIcon.Stop);
                    e.Cancel = true;
                    return;
                }
                // This check reads ActiveFov, not the selection, so the active image must have at
                // least one mask. On Cancel, a recipe created by this wizard session is removed
                // before closing, so an empty recipe is not left in the object explorer.
                if (activeViewer.ActiveFov.Masks.Count < 1)
                {
                    if (System.Windows.Forms.MessageBox.Show("Your selected teaching image does not contain masks. \n\n" +
                                                           "To select another image, Click \"OK\". \nTo quit wizard Click \"Cancel\". ",
                                                           "Error",
                                                           System.Windows.Forms.MessageBoxButtons.OKCancel,
                                                           System.Windows.Forms.MessageBoxIcon.Stop)
                        == System.Windows.Forms.DialogResult.OK)
                    {
                        e.Cancel = true;
                    }
                    else
                    {
                        if (model.Mode == WizardMode.TeachingMode)
                        {
                            ObjectManager.Instance.Remove((IModel)mRecipe);
                            MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.Update((IModel)mRecipe);
                        }

                        e.Cancel = true;
                        ClosingOperation();
                    }
                    return;
                }
                // Here the active image has at least one mask. A single-frame image passes without
                // a prompt.
                Field selectedTeachingFOV = activeViewer.ActiveFov;
                // Teaching works on a single plane. When the image has several frames, the middle
                // depth plane at the first time point replaces the viewer content. For example, a
                // BaseDepth of 5 keeps plane 2.
                if (selectedTeachingFOV.FrameCount > 1)
                {
                    string showMessage = string.Format(
                        "Your selected teaching image has {0}. The wizard will use the {1} frame for teaching. \n\n" +
                        "Click \"OK\" to continue.\nClick \"Cancel\" to change your selection.",
                        TelmeRen.GetExtentMessage(selectedTeachingFOV),
                        TelmeRen.GetCroppedSelectionMessageForExtent(selectedTeachingFOV));
                    if (System.Windows.Forms.MessageBox.Show(showMessage, "Warning", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Information)
                        == System.Windows.Forms.DialogResult.OK)
                    {
                        int cut = selectedTeachingFOV.BaseDepth / 2;
                        Field cut_field = selectedTeachingFOV.Clone(new ZTRange(cut, 0, cut, 0, 1, 1), false, true, false);
                        FieldList l = new FieldList();
                        l.Add(cut_field);
                        activeViewer.FList = l;
                        
                        // Returning without setting e.Cancel lets navigation continue with the
                        // cropped field now in the viewer. NextClick then clones that cropped
                        // field as the teaching image.
                        return;
                    }
                    else 
                    {
                        e.Cancel = true; 
                    }
                }
            }
        }

        /// <summary>
        /// Fixes the teaching image and prepares the recipe configuration for it. In teaching mode
        /// the image is the viewer's active field. In review and application update modes the user
        /// may load one. In update mode the image chosen during page load is kept.
        /// </summary>
        private void PageSelectImage_NextClick(object sender, EventArgs e)
        {
            if (model.Mode == WizardMode.TeachingMode)
            {
                mRecipe.LearningSet.Clear();

                // The teaching field is cloned twice. The viewer shows one copy and the recipe
                // owns the other, so edits made in the viewer do not change the stored Fov.
                teachingFOV = activeViewer.ActiveFov.Clone();
                mRecipe.Fov = teachingFOV.Clone();

                // From here on, pages work on singleViewer. The multi-image viewer is sent back
                // because it is only used for choosing the image.
                setActiveViewer(singleViewer);
                // singleViewer receives a list that holds only the teaching copy, so every later
                // page's ActiveFov refers to that copy.
                activeViewer.Gallery.Clear();
                FieldList fl = new FieldList();
                fl.Add(teachingFOV);
                activeViewer.FList = fl;
                activeViewer.Gallery.ZoomToAll(true);
                activeViewer.SelectActiveFov();
                multiViewer.SendToBack();
            }
            else if (model.Mode != WizardMode.UpdateMode)
            {
                // When the call comes from PageSelectImage_PageLoad (the sentinel sender), the
                // image was already loaded there, so the user is not asked again.
                if (!(sender is string) || (string)sender != "PageSelectImage_Pageload")
                {
                    FieldList fieldl = null;
                    if (System.Windows.Forms.MessageBox.Show("Would you like to load your user image?", "Wizard", System.Windows.Forms.MessageBoxButtons.YesNo)
                    == System.Windows.Forms.DialogResult.Yes)
                    {
                        // Here an empty or null validation result ends the wizard through
                        // CloseFromValidateFields, instead of offering a retry as the page load
                        // loop does.
                        fieldl = PerformFieldValidation();
                        if (fieldl == null || fieldl.Fields.Count == 0)
                        {
                            CloseFromValidateFields();
                            return;
                        }
                    }
                    // Answering No leaves fieldl null, and a result with several fields is not
                    // used. In both cases the recipe keeps the teaching image it already had.
                    if (fieldl != null && fieldl.Fields.Count == 1)
                    {
                        teachingFOV = fieldl.Fields[0];
                        mRecipe.Fov = teachingFOV.Clone();

                        activeViewer.Gallery.Clear();
                        FieldList tfFList = new FieldList();
                        tfFList.Add(teachingFOV);
                        activeViewer.FList = tfFList;
                        activeViewer.Gallery.ZoomToAll(true);
                    }
                }
                // else leave the page
            }

            // This runs in every mode. It rebuilds the recipe configuration against the field that
            // is active at this point, so the viewer must already hold the final teaching image.
            MeasConfigUtil.setupRecipeConfigs(activeViewer.ActiveFov, model.Mode == WizardMode.TeachingMode, mRecipe);

            // The page links are set here at run time because the designer leaves both of them
            // null.
            PageSelectImage.NextPage = PageMeasurementType;
            PageMeasurementType.PreviousPage = PageSelectImage;
        }

        private void PageAddMasks_BackClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Each visit clears both selections and the name box and resets the operation to Boundary.
        /// Checking Boundary raises maskOpBoundary_CheckedChanged only when it was not already
        /// checked, and that handler disables the second dropdown.
        /// </summary>
        private void PageAddMasks_PageLoad(object sender, EventArgs e)
        {
            mask1dropdown.SelectedItem = null;
            mask2dropdown.SelectedItem = null;
            newMaskNameBox.Clear();
            maskOpBoundary.Checked = true;

            // The dropdowns are refilled from singleViewer's active field, so masks added since
            // the last visit are offered.
            populateMaskdropdown(mask1dropdown, singleViewer.ActiveFov);
            populateMaskdropdown(mask2dropdown, singleViewer.ActiveFov);
        }

        private void PageAddMasks_ValidatePage(object sender, CancelEventArgs e)
        {
        }

        /// <summary>
        /// The recipe configuration is rebuilt against the active field, so it reflects that
        /// field's current masks.
        /// </summary>
        private void PageAddMasks_NextClick(object sender, EventArgs e)
        {
            MeasConfigUtil.setupRecipeConfigs(singleViewer.ActiveFov, model.Mode == WizardMode.TeachingMode, mRecipe);
        }

        internal void PageMeasurementType_PageLoad(object sender, EventArgs e)
        {
            // On the auto-advance path, the image list was assigned to multiViewer. It is copied
            // to singleViewer so that every later page works on the same field list.
            if (activeViewer.FList != singleViewer.FList)
            {
                singleViewer.FList = activeViewer.FList;
            }
            // From here on, every page uses singleViewer. The setActiveViewer override also zooms
            // it to fit.
            setActiveViewer(singleViewer);
                                                                                  
            activeViewer.SelectActiveFov();
            // Selecting the active field and zooming to its gallery index makes the single
            // teaching image fill the view.
            singleViewer.Gallery.ZoomTo(singleViewer.Gallery.ActiveFovIndex, true);

            // The primary mask choices are refilled from the active field's masks on each visit.
            populateMaskdropdown(ObjMeasPrimeMask, activeViewer.ActiveFov);
            // The option to delete existing measurements is shown only when the support license is
            // present. The checkbox values are still copied to the recipe in NextClick, whether or
            // not the group is visible.
            groupBox_ClearMeasurements.Visible = Settings.IsSupportLicensed;

            if (model.Mode == WizardMode.TeachingMode)
            {
                // With exactly one mask, the primary mask is chosen automatically and the selector
                // stays hidden. rbObjMeas_CheckedChanged returns early for this case so it does
                // not show the selector again.
                if (ObjMeasPrimeMask.Items.Count == 1)
                {   // If only one mask in recipe, select it automatically to simplify UI
                    ObjMeasText.Visible = false;
                    ObjMeasPrimeMask.Visible = false;
                    ObjMeasPrimeMask.SelectedIndex = 0;
                }
            }
            else
            {
                // Can only review/update. Select measurement 
                labelMeasType.Text = "This procedure was created to measure the following:";
                PageMeasurementType.Title = "Review Measurement Type";
                PageMeasurementType.Description = "";
                rbFieldMeas.Enabled = false;
                rbObjMeas.Enabled = false;
                rbSoftTrackMeas.Enabled = false;
                rbMotTrackMeas.Enabled = false;

                checkBox_ClearFieldMeasurements.Checked = mRecipe.ClearExistingFieldMeasurements;
                checkBox_ClearObjectMeasurements.Checked = mRecipe.ClearExistingObjectMeasurements;
                checkBox_ClearTrackMeasurements.Checked = mRecipe.ClearExistingTrackMeasurements;


                // The radio buttons and the primary mask are restored from the stored recipe type.
                // An object measurement recipe is shown as a field measurement when its config
                // says so.
                switch (mRecipe.RecipeType)
                {
                    case MeasurementRecipeType.ObjectMeasurement:
                        if (mRecipe.Config.IsFieldMeasurement)
                        {
                            rbFieldMeas.Checked = true;
                            rbFieldMeas.Enabled = true;
                        }
                        else
                        {
                            rbObjMeas.Checked = true;
                            rbObjMeas.Enabled = true;
                            Field fmf = singleViewer.ActiveFov;
                            int ch, m;
                            // Recipes store the primary mask as a channel index and a mask index,
                            // not as an object reference. Each dropdown mask is therefore
                            // converted back to indices to find the matching entry. If nothing
                            // matches, no item is selected.
                            foreach (DropDownMaskItem ddmi in ObjMeasPrimeMask.Items)
                            {
                                ch = 0;
                                m = 0;
                                ImagingUtility.LookupChannelMaskIndices(fmf, ddmi.Mask, ref ch, ref m);
                                if (mRecipe.Config.PrimaryMaskIndex == m && mRecipe.Config.PrimaryMaskChannelIndex == ch)
                                {
                                    ObjMeasPrimeMask.SelectedItem = ddmi;
                                    break;
                                }
                            }
                        }
                        break;
                    case MeasurementRecipeType.SoftTrackingTrajectory:
                        rbSoftTrackMeas.Checked = true;
                        rbSoftTrackMeas.Enabled = true;
                        break;
                    case MeasurementRecipeType.MotilityTrajectoryMeasurement:
                        rbMotTrackMeas.Checked = true;
                        rbMotTrackMeas.Enabled = true;                        
                        break;
                }
                ObjMeasPrimeMask.Enabled = false;
                // In review mode, only the radio button for the recipe's own type is enabled, and
                // the primary mask selector is shown but locked.
                ObjMeasPrimeMask.Visible = (mRecipe.RecipeType != MeasurementRecipeType.ObjectMeasurement || !mRecipe.Config.IsFieldMeasurement);
                ObjMeasText.Text = "The following was selected as Primary Mask:";
                ObjMeasText.Visible = !mRecipe.Config.IsFieldMeasurement;
            }
        }

        /// <summary>
        /// Object measurement needs a primary mask. Field and tracking choices pass without any
        /// check.
        /// </summary>
        private void PageMeasurementType_ValidatePage(object sender, CancelEventArgs e)
        {
            if (rbObjMeas.Checked && ObjMeasPrimeMask.SelectedItem == null)
            {
                System.Windows.Forms.MessageBox.Show("Please select a primary mask from the drop-down box.", "Error",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
                e.Cancel = true;
            }
        }

        private void PageMeasurementType_NextClick(object sender, EventArgs e)
        {
            if (rbObjMeas.Checked || rbFieldMeas.Checked)
            {
                if (rbObjMeas.Checked)
                {
                    // The cast relies on validation, which cancels Next for object measurement
                    // when nothing is selected.
                    primeMask = ((DropDownMaskItem)ObjMeasPrimeMask.SelectedItem).Mask;
                    // Clearing the list makes PageMaskChannelSelect_PageLoad rebuild it. The
                    // rebuild marks the newly chosen primary mask and drops any check marks left
                    // over from an earlier choice.
                    MaskList.Items.Clear();    // since prime mask can be changed, note this will force a refresh of mask/channel selection
                }

                // Field and object measurement both go straight to the standard features page. Its
                // PreviousPage points back here, so Back returns to this page.
                PageMeasurementType.NextPage = PageStdFeatures;
                PageStdFeatures.PreviousPage = PageMeasurementType;
            }
            else if (rbMotTrackMeas.Checked)
            {
                PageMeasurementType.NextPage = PageMotTrackingMeasures;
                PageMotTrackingMeasures.PreviousPage = PageMeasurementType;

                // Only the tracking types change the recipe type at this point. The field and
                // object choices are stored later, as Config.IsFieldMeasurement, on the standard
                // features page.
                mRecipe.ChangeRecipeType(MeasurementRecipeType.MotilityTrajectoryMeasurement);
            }
            else
            {
                PageMeasurementType.NextPage = PageSoftTrackMeasures;
                PageSoftTrackMeasures.PreviousPage = PageMeasurementType;

                mRecipe.ChangeRecipeType(MeasurementRecipeType.SoftTrackingTrajectory);
            }

            // The clear flags are written on every Next, so they always reflect the checkboxes as
            // they were when the user last left this page.
            mRecipe.ClearExistingFieldMeasurements = checkBox_ClearFieldMeasurements.Checked;
            mRecipe.ClearExistingObjectMeasurements = checkBox_ClearObjectMeasurements.Checked;
            mRecipe.ClearExistingTrackMeasurements = checkBox_ClearTrackMeasurements.Checked;
        }

        private void PageMaskChannelSelect_PageLoad(object sender, EventArgs e)
        {
            // Both lists are filled only when empty, so the user's checks survive going Back and
            // returning. The primary mask is checked and then set to Indeterminate.
            // MaskList_ItemCheck then keeps it from being unchecked.
            if (MaskList.Items.Count == 0)
            {
                foreach (Image mask in singleViewer.ActiveFov.Masks)
                {
                    MaskList.Items.Add(mask);
                    if (primeMask == mask)
                    {
                        MaskList.SetItemChecked(MaskList.Items.Count - 1, true);
                        // The Indeterminate state counts as checked, so the primary mask alone
                        // satisfies the "at least one mask" rule in ValidatePage.
                        MaskList.SetItemCheckState(MaskList.Items.Count - 1, CheckState.Indeterminate);
                    }
                }
            }
            // Channels are listed the same way, only when the list is empty, and start unchecked.
            if (ChannelList.Items.Count == 0)
            {
                foreach (Image channel in singleViewer.ActiveFov.Channels)
                {
                    ChannelList.Items.Add(channel);
                }
            }
        }

        /// <summary>
        /// Each list needs at least one checked item. The mask check runs first and stops after its
        /// own message.
        /// </summary>
        private void PageMaskChannelSelect_ValidatePage(object sender, CancelEventArgs e)
        {
            if (MaskList.CheckedItems.Count == 0)
            {
                System.Windows.Forms.MessageBox.Show("Please select at least one mask", "Error",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
                e.Cancel = true;
                return;
            }
            if (ChannelList.CheckedItems.Count == 0)
            {
                System.Windows.Forms.MessageBox.Show("Please select at least one channel", "Error",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
                e.Cancel = true;
                return;
            }
        }

        private void PageMaskChannelSelect_NextClick(object sender, EventArgs e)
        {
        }

        private void PageMaskChannelSelect_BackClick(object sender, EventArgs e)
        {
        }

        private void PageStdFeatures_PageLoad(object sender, EventArgs e)
        {
            if (model.Mode == WizardMode.TeachingMode)
            {
                // In teaching mode, the choices from the measurement type page are written into
                // the config each time this page loads. Going Back and changing the primary mask
                // therefore updates the stored indices and names.
                mRecipe.Config.IsFieldMeasurement = rbFieldMeas.Checked;
                if (rbObjMeas.Checked)
                {
                    // The selection that PageMeasurementType_ValidatePage required is read again
                    // here, so the chosen mask can be recorded in the config.
                    Image objectMask = ((DropDownMaskItem)ObjMeasPrimeMask.SelectedItem).Mask;
                    Field f = singleViewer.ActiveFov;
                    if (f != null && objectMask != null)
                    {
                        int ch = 0, m = 0;
                        // The lookup fills ch and m by reference. They start at 0, so a mask that
                        // is not found is recorded as channel 0, mask 0.
                        ImagingUtility.LookupChannelMaskIndices(f, objectMask, ref ch, ref m);
                        mRecipe.Config.PrimaryMaskIndex = m;
                        mRecipe.Config.PrimaryMaskName = objectMask.Name;

                        mRecipe.Config.PrimaryMaskChannelIndex = ch;

                        // A null mask channel leaves PrimaryMaskChannelName unchanged. The
                        // dropdown shows such masks as "Combined".
                        Image c = ImagingUtility.GetMaskChannel(f, objectMask);
                        if (c != null)
                        {
                            mRecipe.Config.PrimaryMaskChannelName = c.Name;
                        }
                    }
                }
                // A teaching-mode config is made editable, and DoNotPartitionedSeg is reset to
                // false each time this page loads.
                mRecipe.Config.IsReadOnly = false;
                mRecipe.Config.DoNotPartitionedSeg = false;
                labelStdUpdatable.Visible = false;
            }
            else
            {
                labelStdMeasSelection.Text = "Please review the standard measurement features selected in the original procedure teaching. ";
                if (model.Mode == WizardMode.ReviewOnlyMode)
                {
                    mRecipe.Config.IsReadOnly = true;
                    labelStdUpdatable.Text = "You cannot update this procedure. The configuration is for review only.";
                }
                else
                {
                    labelStdUpdatable.Text = "You may update this procedure by adding or removing features. ";
                }
                labelStdUpdatable.Visible = true;
                PageStdFeatures.Title = "Review Measurement";
                PageStdFeatures.Description = "";
            }
            // The config panel edits mRecipe.Config directly. Only SaveConfig commits its pending
            // state, which is why Next and Back call SaveConfig in every mode except review.
            wizardMeasurementConfigPanel.Config = mRecipe.Config;
            // Only review-only mode locks the panel. The settings below hide the save button and
            // the options panel, because Next and Back save the configuration instead.
            wizardMeasurementConfigPanel.ReadOnly = (model.Mode == WizardMode.ReviewOnlyMode);
            wizardMeasurementConfigPanel.ShowSaveButton = false;
            wizardMeasurementConfigPanel.OptionsPanelExpanded = false;
            wizardMeasurementConfigPanel.ShowOptionsPanel = false;

            wizardMeasurementConfigPanel.BringToFront();
        }

        private void PageStdFeatures_ValidatePage(object sender, CancelEventArgs e)
        {
        }

        private void PageStdFeatures_NextClick(object sender, EventArgs e)
        {
            if (model.Mode != WizardMode.ReviewOnlyMode)
            {
                // The panel is locked before saving so that no edits are made while the
                // configuration is committed.
                wizardMeasurementConfigPanel.ReadOnly = true;
                // The panel stays read-only after this save. The next PageLoad of the standard
                // features page or the derived measurement page sets ReadOnly back according to
                // the mode.
                wizardMeasurementConfigPanel.SaveConfig();
            }
            // The derived measurement choice page comes next. PageChoiceDerivedMeas_NextClick and
            // setupPageChoiceTypePages decide where it leads.
            PageStdFeatures.NextPage = PageChoiceDerivedMeas;
        }

        private void PageStdFeatures_BackClick(object sender, EventArgs e)
        {
            if (model.Mode != WizardMode.ReviewOnlyMode)
            {
                // Going Back also commits pending edits, so they are not lost when the user
                // returns to the type page.
                wizardMeasurementConfigPanel.SaveConfig();
            }
        }

        private void PageMotTrackingMeasures_PageLoad(object sender, EventArgs e)
        {
            if (model.Mode == WizardMode.ReviewOnlyMode)
            {
                trackingMeasurementGroupControl.Enabled = false;
            }
            // The review title and the empty description are set here in every mode.
            PageMotTrackingMeasures.Title = "Review Measurement";
            PageMotTrackingMeasures.Description = "";

            // The recipe's sample window size is shown here. NextClick writes the control's value
            // back to the recipe, and Back does not.
            sampleWindowUpDownMotTrack.Value = mRecipe.SampleWindowSize;
            // The shared tracking panel receives the recipe's tracking groups and is brought above
            // the page's other controls.
            trackingMeasurementGroupControl.SetGroups(mRecipe.TrackingMeasures.Groups);
            trackingMeasurementGroupControl.BringToFront();
        }

        private void PageMotTrackingMeasures_ValidatePage(object sender, CancelEventArgs e)
        {
        }

        /// <summary>
        /// The Motility page leads to the end page in every mode.
        /// </summary>
        private void PageMotTrackingMeasures_NextClick(object sender, EventArgs e)
        {
            PageMotTrackingMeasures.NextPage = PageEnd;

            // NumericUpDown limits the value to 0–99, so the cast to int cannot overflow.
            mRecipe.SampleWindowSize = (int)sampleWindowUpDownMotTrack.Value;
        }

        private void PageMotTrackingMeasures_BackClick(object sender, EventArgs e)
        {
        }

        #region Soft Tracking
        private void PageSoftTrackMeasures_PageLoad(object sender, EventArgs e)
        {
            if (model.Mode == WizardMode.ReviewOnlyMode)
            {
                trackingMeasurementGroupControl.Enabled = false;
            }

            // Control values are read from the recipe on every load, so values saved on an earlier
            // Next or Back appear again.
            UpdateControlsForRecipe();

            trackingMeasurementGroupControl.SetGroups(mRecipe.TrackingMeasures.Groups);
            trackingMeasurementGroupControl.BringToFront();
        }

        private void PageSoftTrackMeasures_ValidatePage(object sender, CancelEventArgs e)
        {
        }

        private void PageSoftTrackMeasures_NextClick(object sender, EventArgs e)
        {
            UpdateSoftTrackingRecipeParams();
        }

        private void PageSoftTrackMeasures_BackClick(object sender, EventArgs e)
        {
            // Values are written back on Back as well as Next, so whatever the user entered
            // survives leaving the page in either direction.
            UpdateSoftTrackingRecipeParams();
        }

        private void UpdateControlsForRecipe()
        {
            // Sample window size is stored on the recipe itself. The other five values are stored
            // on its soft tracking parameters.
            sampleWindowUpDownSoftTrack.Value = mRecipe.SampleWindowSize;
            var p = mRecipe.SoftTrackingParams;
            this.diffusionWindowSizeUpDown.Value = p.DiffusionWindowSize;
            this.outsideRingRadiusUpDown.Value = p.OutsideRingRadius;
            this.trackPointRadiusUpDown.Value = p.TrackPointRadius;
            // Assigning Value throws ArgumentOutOfRangeException when a recipe value lies outside
            // the control's 0–99 range.
            this.firstIntensityChanIdxUpDown.Value = p.FirstIntensityChannelIdx;
            this.secondIntensityChannelIdxUpDown.Value = p.SecondIntensityChannelIdx;
        }

        private void UpdateSoftTrackingRecipeParams()
        {
            // Writes back the same six values that UpdateControlsForRecipe reads. Next and Back
            // both call it.
            mRecipe.SampleWindowSize = (int)sampleWindowUpDownSoftTrack.Value;
            var p = mRecipe.SoftTrackingParams;
            p.DiffusionWindowSize = (int)this.diffusionWindowSizeUpDown.Value;
            p.OutsideRingRadius = (int)this.outsideRingRadiusUpDown.Value;
            p.TrackPointRadius = (int)this.trackPointRadiusUpDown.Value;
            p.FirstIntensityChannelIdx = (int)this.firstIntensityChanIdxUpDown.Value;
            p.SecondIntensityChannelIdx = (int)this.secondIntensityChannelIdxUpDown.Value;
        }
        #endregion Soft Tracking

        private void PageChoiceDerivedMeas_PageLoad(object sender, EventArgs e)
        {
            // The choice is reset to "No" each time the page is shown, so derived measurements are
            // only added when the user opts in again.
            RbSkipDerivedMeas.Checked = true;
        }

        private void PageChoiceDerivedMeas_BackClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Yes leads to the derived measurement page and No to the end page.
        /// PageChoiceDerivedMeas_PageLoad resets the choice to No on each visit.
        /// </summary>
        private void PageChoiceDerivedMeas_NextClick(object sender, EventArgs e)
        {
            if (RbDerivedMeas.Checked)
            {
                PageChoiceDerivedMeas.NextPage = PageDerivedMeas;
            }
            else
            {
                PageChoiceDerivedMeas.NextPage = PageEnd;
            }
        }

        private void PageDerivedMeas_PageLoad(object sender, EventArgs e)
        {
            // The operations are added only once. The order of the list is the order in which they
            // appear in the dropdown.
            if(derivedOpComboBox.Items == null || derivedOpComboBox.Items.Count == 0)
            {
                derivedOpComboBox.Items.Add(DerivedMeasurementOperationType.Sum);
                derivedOpComboBox.Items.Add(DerivedMeasurementOperationType.Product);
                derivedOpComboBox.Items.Add(DerivedMeasurementOperationType.Ratio);
                derivedOpComboBox.Items.Add(DerivedMeasurementOperationType.ReverseRatio);
                derivedOpComboBox.Items.Add(DerivedMeasurementOperationType.Difference);
                derivedOpComboBox.Items.Add(DerivedMeasurementOperationType.ReverseDifference);
                derivedOpComboBox.Items.Add(DerivedMeasurementOperationType.AbsDifference);
                derivedOpComboBox.Items.Add(DerivedMeasurementOperationType.Max);
                derivedOpComboBox.Items.Add(DerivedMeasurementOperationType.Min);
                derivedOpComboBox.Items.Add(DerivedMeasurementOperationType.Mean);
                derivedOpComboBox.Items.Add(DerivedMeasurementOperationType.Log);
                derivedOpComboBox.Items.Add(DerivedMeasurementOperationType.Log10);
                derivedOpComboBox.Items.Add(DerivedMeasurementOperationType.Abs);
            }
                        
            // The config panel is brought forward, and its lock is set from the mode both before
            // and after the input lists are refreshed. This undoes the read-only state left by the
            // standard features Next.
            wizardMeasurementConfigPanel.BringToFront();
            wizardMeasurementConfigPanel.ReadOnly = (model.Mode == WizardMode.ReviewOnlyMode);
            updateDerivedMeasSelections();
            wizardMeasurementConfigPanel.ReadOnly = (model.Mode == WizardMode.ReviewOnlyMode);
        }

        /// <summary>
        /// Fills both input dropdowns from the config panel's selected features. The entries are
        /// WizardSingleMeasurement objects, which AddDerivedMeasurement reads back.
        /// </summary>
        private void updateDerivedMeasSelections()
        {
            derivedMeas1.Items.Clear();
            derivedMeas2.Items.Clear();
            // Both input dropdowns list the same selected features. They are rebuilt after every
            // addition so that newly added items also appear.
            foreach (WizardSingleMeasurement selectedF in wizardMeasurementConfigPanel.Config.SelectedFeatures)
            {
                derivedMeas1.Items.Add(selectedF);
                derivedMeas2.Items.Add(selectedF);
            }
        }

        private void PageDerivedMeas_ValidatePage(object sender, CancelEventArgs e)
        {
        }

        private void PageDerivedMeas_BackClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// As on the standard features page, pending panel edits are saved outside review-only
        /// mode, and the end page comes next.
        /// </summary>
        private void PageDerivedMeas_NextClick(object sender, EventArgs e)
        {
            if (model.Mode != WizardMode.ReviewOnlyMode)
            {
                wizardMeasurementConfigPanel.ReadOnly = true;
                wizardMeasurementConfigPanel.SaveConfig();
            }
            PageDerivedMeas.NextPage = PageEnd;
        }

        private void PageEnd_PageLoad(object sender, EventArgs e)
        {
            if (model.Mode != WizardMode.TeachingMode)
            {
                PageEnd.Title = "End of Procedure";
                PageEnd.Description = "You have finished reviewing this measurement procedure.";
                // For an existing recipe, the checkbox shows the stored updateable flag. The next
                // line disables it in review-only mode.
                checkBoxEnableUpdate.Checked = mRecipe.IsUpdateable;
            }
            checkBoxEnableUpdate.Enabled = model.Mode != WizardMode.ReviewOnlyMode;
        }

        private void PageEnd_ValidatePage(object sender, CancelEventArgs e)
        {
        }

        private void PageEnd_NextClick(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Update Nav Bar
        /// </summary>
        private void UpdateNaveBar()
        {
        }

        /// <summary>
        /// Move FieldViewer
        /// </summary>
        private void moveFieldViewer()
        {
            // This gets called before wizardControl1.SelectedWizardPage is set.
            if (wizardControl1.SelectedWizardPage == null || wizardControl1.SelectedWizardPage == PageWelcome)
                return;
            
            // The zoom bar and viewer are single instances shared by all pages. They are moved
            // onto whichever page is now shown. The Show Image toggle appears only on the
            // measurement configuration and tracking pages, and zoom is disabled there until the
            // image is shown.
            if (zoomBar.Parent != null)
            {
                // Show Image is offered on the standard features, derived measurement and Motility
                // tracking pages. On those pages the zoom controls start disabled until Show Image
                // is checked.
                zoomBar.ShowImageVisible = wizardControl1.SelectedWizardPage == PageStdFeatures
                                           || wizardControl1.SelectedWizardPage == PageDerivedMeas
                                           || wizardControl1.SelectedWizardPage == PageMotTrackingMeasures;
                zoomBar.ShowImage = false;
                zoomBar.ZoomControlsEnabled = !zoomBar.ShowImageVisible;
                // Removing the zoom bar before adding it gives the single instance a new parent,
                // the page now shown.
                zoomBar.Parent.Controls.Remove(zoomBar);
                wizardControl1.SelectedWizardPage.Controls.Add(zoomBar);
                zoomBar.BringToFront();
                zoomBar.Refresh();
            }

            RemoveViewerFromParent(singleViewer);
            // The tracking pages hold no image viewer. Their right-hand area belongs to the
            // tracking measurement panel.
            if (singleViewer != null && wizardControl1.SelectedWizardPage != PageMotTrackingMeasures && wizardControl1.SelectedWizardPage != PageSoftTrackMeasures)
            {
                // The viewer is added to every page except the two tracking pages.
                wizardControl1.SelectedWizardPage.Controls.Add(singleViewer);
            }
            if (wizardMeasurementConfigPanel.Parent != null)
            {
                // The config panel moves only onto these four pages. On any other page it stays on
                // the page it last occupied, which is not the one shown.
                if (wizardControl1.SelectedWizardPage == PageStdFeatures
                    || wizardControl1.SelectedWizardPage == PageChoiceDerivedMeas
                    || wizardControl1.SelectedWizardPage == PageDerivedMeas
                    || wizardControl1.SelectedWizardPage == PageEnd)
                {
                    wizardMeasurementConfigPanel.Parent.Controls.Remove(wizardMeasurementConfigPanel);
                    wizardControl1.SelectedWizardPage.Controls.Add(wizardMeasurementConfigPanel);
                }
            }
            if (trackingMeasurementGroupControl.Parent != null)
            {
                if (wizardControl1.SelectedWizardPage == PageMotTrackingMeasures || wizardControl1.SelectedWizardPage == PageSoftTrackMeasures)
                {
                    trackingMeasurementGroupControl.Parent.Controls.Remove(wizardMeasurementConfigPanel);
                    wizardControl1.SelectedWizardPage.Controls.Add(trackingMeasurementGroupControl);
                }
            }
            // The viewer ends up in front of the page's other controls. Checking and then
            // unchecking Show Image sends it back.
            singleViewer.BringToFront();
        }

        private void setupPageChoiceTypePages(WizardControlPage wcp)
        {
            // Outside teaching mode, the yes/no derived measurements page is skipped entirely.
            // Update mode goes straight to the derived measurements page, and review mode goes to
            // the end page. The page links are rewritten so that Back bypasses the choice page as
            // well.
            if (model.Mode != WizardMode.TeachingMode
                && wcp.Name.StartsWith("PageChoice"))
            {
                WizardControlPage nextPage;
                switch (wcp.Name)
                {
                    case "PageChoiceDerivedMeas":
                        {
                            nextPage = PageEnd;
                            if (model.Mode == WizardMode.UpdateMode)
                            {
                                nextPage = PageDerivedMeas;
                            }
                            // Example for update mode: the page before the choice page is linked
                            // straight to PageDerivedMeas, the derived page's Back link points to
                            // that same earlier page, and the derived page is selected at once.
                            // Review mode does the same with PageEnd.
                            wcp.PreviousPage.NextPage = nextPage;
                            nextPage.PreviousPage = wcp.PreviousPage;
                            wizardControl1.SelectedWizardPage = nextPage;
                            break;
                        }
                }
            }
        }

        private void rbObjMeas_CheckedChanged(object sender, EventArgs e)
        {
            // With a single mask in teaching mode, the selection is already made and the selector
            // stays hidden whichever radio button is checked.
            if (model.Mode == WizardMode.TeachingMode && ObjMeasPrimeMask.Items.Count == 1)
            {
                return;
            }
            ObjMeasText.Visible = rbObjMeas.Checked;
            ObjMeasPrimeMask.Visible = rbObjMeas.Checked;
        }

        /// <summary>
        /// Boundary uses only mask 1, so the second dropdown is disabled while it is checked. Any
        /// change of this option clears the second selection and the new name.
        /// </summary>
        private void maskOpBoundary_CheckedChanged(object sender, EventArgs e)
        {
            mask2dropdown.Enabled = !maskOpBoundary.Checked;
            mask2dropdown.SelectedItem = null;
            newMaskNameBox.Clear();
        }

        /// <summary>
        /// Each entry holds the mask object together with its display name and channel label. Later
        /// code reads the Mask property to find out which mask was chosen.
        /// </summary>
        private void populateMaskdropdown(ComboBox dropdownMenu, Field maskSource)
        {
            // The list is cleared first, so repeated calls do not duplicate entries. Any earlier
            // selection is lost.
            dropdownMenu.Items.Clear();
            Image c;
            foreach (Image m in maskSource.Masks)
            {
                c = ImagingUtility.GetMaskChannel(maskSource, m);
                // Masks that have no channel of their own are labelled "Combined" in the dropdown.
                string chStr = (c == null) ? "Combined" : c.Name;
                DropDownMaskItem dd = new DropDownMaskItem(m.Name, chStr, m);
                dropdownMenu.Items.Add(dd);
            }
        }

        /// <summary>
        /// The dropdowns are refilled and reset, and MaskList is emptied so that the mask and
        /// channel page lists the active field's masks again on its next load. The remove button is
        /// enabled only when the field has masks.
        /// </summary>
        private void buttonAddMask_Click(object sender, EventArgs e)
        {
            populateMaskdropdown(mask1dropdown, singleViewer.ActiveFov);
            populateMaskdropdown(mask2dropdown, singleViewer.ActiveFov);
            mask1dropdown.SelectedItem = null;
            mask2dropdown.SelectedItem = null;
            if(MaskList.Items.Count != 0)
                MaskList.Items.Clear();
            buttonRemoveMask.Enabled = singleViewer.ActiveFov.Masks.Count == 0 ? false : true;
        }

        /// <summary>
        /// Empties MaskList so that it is rebuilt on the next load of the mask and channel page,
        /// and updates the remove button in the same way as buttonAddMask_Click.
        /// </summary>
        private void buttonRemoveMask_Click(object sender, EventArgs e)
        {
            if (MaskList.Items.Count != 0)
                MaskList.Items.Clear();
            buttonRemoveMask.Enabled = singleViewer.ActiveFov.Masks.Count == 0 ? false : true;
        }

        private void MaskList_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            try
            {
                // An item shown as Indeterminate is the primary mask. Forcing its new value keeps
                // the user from unchecking it.
                if (e.CurrentValue == System.Windows.Forms.CheckState.Indeterminate)
                {
                    e.NewValue = System.Windows.Forms.CheckState.Indeterminate;
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        private void PageSelectImage_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {

        }

        private void AddDerivedMeasurement(object sender, EventArgs e)
        {
            // Only required the operator.
            if (derivedOpComboBox.SelectedItem == null && !cb_useEquation.Checked)
            {
                return;
            }

            // With an equation and no operator, the operation is stored as Unknown, and the
            // equation string defines the result.
            DerivedMeasurementOperationType selectedDerivedType = (derivedOpComboBox.SelectedItem != null)
                                                                      ? (DerivedMeasurementOperationType) derivedOpComboBox.SelectedItem
                                                                      : DerivedMeasurementOperationType.None;

            // Measurement 1 is required for every operation, equation-only measurements included.
            // Measurement 2 is required unless the operation is Log, Log10 or Abs. An equation
            // without an operator has type None, so it needs both inputs. For example, Ratio with
            // only Measurement 1 set stops at the second message.
            if (derivedMeas1.SelectedItem == null)
            {
                MessageBox.Show("Please select Measurement 1", "Wizard", MessageBoxButtons.OK);
                    return;
            }
            else if ((selectedDerivedType != DerivedMeasurementOperationType.Log10)
                        && (selectedDerivedType != DerivedMeasurementOperationType.Abs)
                        && (selectedDerivedType != DerivedMeasurementOperationType.Log)
                        && (derivedMeas2.SelectedItem == null))
            {
                MessageBox.Show("Please select Measurement 2", "Wizard", MessageBoxButtons.OK);
                return;
            }
            // Because of the checks above, meas2 can be null only for Log, Log10 or Abs.
            WizardSingleMeasurement meas1 = (derivedMeas1.SelectedItem as WizardSingleMeasurement);
            WizardSingleMeasurement meas2 = (derivedMeas2.SelectedItem as WizardSingleMeasurement);
            // The constructor sets the type selectors to Value, and they are set to Value again
            // after each addition, so these casts read an enum value.
            DerivedInputMeasurementType meas1Type = (DerivedInputMeasurementType)cbMeas1Type.SelectedItem;
            DerivedInputMeasurementType meas2Type = (DerivedInputMeasurementType)cbMeas2Type.SelectedItem;
            // The equation text is stored only when the equation box is checked. Otherwise the
            // measurement gets an empty string.
            string equationString = (cb_useEquation.Checked) ? textBox_EquationString.Text : string.Empty;
            WizardDerivedMeasurement newMeas = new WizardDerivedMeasurement(
                selectedDerivedType, meas1, meas1Type, meas2, meas2Type, equationString);
            newMeas.IsSelected = true;
            // Names are numbered from the current count of derived measurements. For example, with
            // 2 existing entries the new one is "Adv. Measurement 3".
            int resultCount = wizardMeasurementConfigPanel.Config.DerivedMeasurements.Count + 1;
            newMeas.Name = "Adv. Measurement " + resultCount;
            newMeas.Parent = wizardMeasurementConfigPanel.Config;
            wizardMeasurementConfigPanel.Config.DerivedMeasurements.Add(newMeas);
            // Saving right after the add commits the new entry to the config the panel edits.
            wizardMeasurementConfigPanel.SaveConfig();
            wizardMeasurementConfigPanel.UpdateTabStrip();

            updateDerivedMeasSelections();

            // The form is reset for the next entry. Unchecking the equation box raises
            // cb_useEquation_CheckedChanged only when it was checked. That handler clears the text
            // again, re-enables the operator dropdown and disables Add, which matches the disabled
            // state set above.
            derivedMeas1.SelectedItem = null;
            derivedMeas2.SelectedItem = null;
            derivedOpComboBox.SelectedItem = null;
            cbMeas1Type.SelectedItem = DerivedInputMeasurementType.Value;
            cbMeas2Type.SelectedItem = DerivedInputMeasurementType.Value;
            derivedMeas1.Enabled = true;
            derivedMeas2.Enabled = true;
            AddDerivedMeasButton.Enabled = false;
            textBox_EquationString.ResetText();
            cb_useEquation.Checked = false;
            
        }

        private void HandleDerivedOptChange(object sender, EventArgs e)
        {
            // Fires only when the user commits a choice. Add is enabled as soon as an operator is
            // picked.
            AddDerivedMeasButton.Enabled = (derivedOpComboBox.SelectedItem != null);

            if (derivedOpComboBox.SelectedItem != null)
            {
                var operatorType = (DerivedMeasurementOperationType) derivedOpComboBox.SelectedItem;
                // The single-input operations disable the second input and clear any earlier
                // selection in it, so a stale Measurement 2 is not carried into the new
                // measurement.
                cbMeas2Type.Enabled = derivedMeas2.Enabled = operatorType != DerivedMeasurementOperationType.Log &&
                                                             operatorType != DerivedMeasurementOperationType.Abs &&
                                                             operatorType != DerivedMeasurementOperationType.Log10;
                derivedMeas2.SelectedItem = (operatorType != DerivedMeasurementOperationType.Log &&
                                             operatorType != DerivedMeasurementOperationType.Abs &&
                                             operatorType != DerivedMeasurementOperationType.Log10)
                                                ? derivedMeas2.SelectedItem
                                                : null;
            }
        }

        /// <summary>
        /// Every switch of the active viewer also zooms the new viewer to fit.
        /// </summary>
        protected override void setActiveViewer(FieldViewer viewer, bool bringToFront)
        {
            base.setActiveViewer(viewer, bringToFront);
            activeViewer.Gallery.ZoomToAll(true);
        }


        /// <summary>
        /// Invoke when the 'Use an Equation' button changes state (e.g. Checked, Unchecked).
        /// Makes appropriate changes to the state of the relevant UI controls for measurement
        /// Derivation.
        /// </summary>
        /// <param name="sender">The object that sent this event</param>
        /// <param name="e"></param>
        private void cb_useEquation_CheckedChanged(object sender, EventArgs e)
        {
            // Example: checking the box with no operator selected enables Add and the template
            // button and locks the operator dropdown. Unchecking it with no operator selected
            // disables Add and clears the equation text.
            var isChecked = cb_useEquation.Checked;

            // Adding is allowed with either an equation or an operator. Checking the equation box
            // disables the operator dropdown but keeps the operator that is already selected.
            AddDerivedMeasButton.Enabled = cb_useEquation.Checked || derivedOpComboBox.SelectedItem != null;
            derivedOpComboBox.Enabled = !isChecked;
            if (!isChecked)
            {
                textBox_EquationString.ResetText();
            }
            textBox_EquationString.Enabled = isChecked;
            this.button_AddTemplate.Enabled = isChecked;
        }

        private void button_AddTemplate_Click(object sender, EventArgs e)
        {
            // The template control is hosted in a plain modal form created for this click.
            var madtcForm = new Form();
            var madtc = new MeasurementEquationTemplateControl(madtcForm);

            // The template dialog works on a copy of the config. It shows only the selected
            // features, with derived measurements removed and nothing preselected, so the recipe's
            // own config is not changed by the dialog.
            var configPanelConfig = mRecipe.Config.Clone() as WizardMeasurementConfig;
            configPanelConfig.DerivedMeasurements.Clear();
            foreach (var category in configPanelConfig.Categories)
            {
                category.HideAllFeaturesExcept(configPanelConfig.SelectedFeatures);
            }
            configPanelConfig.DeselectAllFeatures();
            configPanelConfig.IsReadOnly = false;

            madtc.ConfigPanel.ShowOptionsPanel = false;
            madtc.ConfigPanel.Config = configPanelConfig;

            madtcForm.Size = new System.Drawing.Size(1050, 700);
            madtcForm.FormBorderStyle = FormBorderStyle.FixedDialog;
            madtcForm.SizeGripStyle = SizeGripStyle.Hide;
            madtcForm.Controls.Add(madtc);
            // ShowDialog blocks until the form closes. Measurements are added only when the result
            // is OK.
            madtcForm.ShowDialog();

            if (madtcForm.DialogResult == DialogResult.OK)
            {
                var newMeasurements = new List<WizardDerivedMeasurement>();
                foreach (var singleMeasurement in madtc.MeasurementsToAdd)
                {
                    // Each name is the template's default name, a space and the feature name. For
                    // example, a default name of Norm and a feature named Area give "Norm Area".
                    string newMeasurementName = madtc.DefaultMeasurementName + " " + singleMeasurement.Name;
                    // Each template result uses one feature as both inputs. The equation string
                    // defines the result, which is why the operation is Unknown.
                    var newMeasurement = new WizardDerivedMeasurement(DerivedMeasurementOperationType.None,
                                                                      singleMeasurement,
                                                                      DerivedInputMeasurementType.Value,
                                                                      singleMeasurement,
                                                                      DerivedInputMeasurementType.Value,
                                                                      madtc.EquationString)
                                              {
                                                  Name = newMeasurementName
                                              };
                    // The entries are attached to the config panel's live config, not to the clone
                    // shown in the dialog.
                    newMeasurement.Parent = wizardMeasurementConfigPanel.Config;
                    newMeasurements.Add(newMeasurement);
                    wizardMeasurementConfigPanel.Config.DerivedMeasurements.Add(newMeasurement);
                }

                // Update the measurement wizard recipe with the new derived measurements.
                wizardMeasurementConfigPanel.SaveConfig();
                wizardMeasurementConfigPanel.UpdateTabStrip();
                // The input dropdowns are rebuilt after the additions, as they are after a single
                // add.
                updateDerivedMeasSelections();
            }
        }
    }
}
