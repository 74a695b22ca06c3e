namespace ValbeVio.TelmeRen
{
    partial class DecisionWizard
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DecisionWizard));
            this.wizardControl = new Syncfusion.Windows.Forms.Tools.WizardControl();
            this.gradientPanel1 = new Syncfusion.Windows.Forms.Tools.GradientPanel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.wizardContainer1 = new Syncfusion.Windows.Forms.Tools.WizardContainer();
            this.PageWelcome = new Syncfusion.Windows.Forms.Tools.WizardControlPage(this.components);
            this.PageSelectImage = new Syncfusion.Windows.Forms.Tools.WizardControlPage(this.components);
            this.gbCreateLabels = new System.Windows.Forms.GroupBox();
            this.namingLabelMgr = new MainGUI.Views.Imaging.MiningLabelMgr();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.PageMainUpdateOptions = new Syncfusion.Windows.Forms.Tools.WizardControlPage(this.components);
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rbReviewMode = new System.Windows.Forms.RadioButton();
            this.rbTeachMode = new System.Windows.Forms.RadioButton();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.epEditLabel = new DevComponents.DotNetBar.ExpandablePanel();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.epAdjLabelWeight = new DevComponents.DotNetBar.ExpandablePanel();
            this.adjustLabelWeightsControl = new SVCell.CyriRex.Views.AdjustLabelWeightsControl();
            this.miningLabelMgr = new MainGUI.Views.Imaging.MiningLabelMgr();
            this.label19 = new System.Windows.Forms.Label();
            this.epEditImage = new DevComponents.DotNetBar.ExpandablePanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.buttonLoadOriginalTrainingData = new System.Windows.Forms.Button();
            this.buttonRemoveSampleImage = new System.Windows.Forms.Button();
            this.buttonAddSampleImage = new System.Windows.Forms.Button();
            this.buttonExportTrainingData = new System.Windows.Forms.Button();
            this.buttonSaveTrainingModel = new System.Windows.Forms.Button();
            this.labelLoadOriginalTrainingData = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.buttonAdvOpts = new System.Windows.Forms.Button();
            this.PageAdvancedOpts = new Syncfusion.Windows.Forms.Tools.WizardControlPage(this.components);
            this.label5 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.epAdvancedEdit = new DevComponents.DotNetBar.ExpandablePanel();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.treeDepthLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.treeDepthLabel = new System.Windows.Forms.Label();
            this.treeDepthUpDown = new System.Windows.Forms.NumericUpDown();
            this.tableLayoutPanel5 = new System.Windows.Forms.TableLayoutPanel();
            this.cbAlphaValue = new System.Windows.Forms.CheckBox();
            this.tlpAlphaValue = new System.Windows.Forms.TableLayoutPanel();
            this.alphaLabel = new System.Windows.Forms.Label();
            this.advOpts_alphaNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.createLabelMaskCheckBox = new System.Windows.Forms.CheckBox();
            this.deleteObjectsCheckBox = new System.Windows.Forms.CheckBox();
            this.createSubsetCheckBox = new System.Windows.Forms.CheckBox();
            this.createLocationMapCheckBox = new System.Windows.Forms.CheckBox();
            this.classifierComboBox = new System.Windows.Forms.ComboBox();
            this.PageEnd = new Syncfusion.Windows.Forms.Tools.WizardControlPage(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.wizardControl)).BeginInit();
            this.wizardControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gradientPanel1)).BeginInit();
            this.gradientPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.wizardContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageWelcome)).BeginInit();
            this.PageWelcome.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageSelectImage)).BeginInit();
            this.PageSelectImage.SuspendLayout();
            this.gbCreateLabels.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageMainUpdateOptions)).BeginInit();
            this.PageMainUpdateOptions.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.epEditLabel.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.epAdjLabelWeight.SuspendLayout();
            this.epEditImage.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageAdvancedOpts)).BeginInit();
            this.PageAdvancedOpts.SuspendLayout();
            this.epAdvancedEdit.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.treeDepthLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.treeDepthUpDown)).BeginInit();
            this.tableLayoutPanel5.SuspendLayout();
            this.tlpAlphaValue.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.advOpts_alphaNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PageEnd)).BeginInit();
            this.SuspendLayout();
            // 
            // wizardControl
            // 
            this.wizardControl.BackButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.wizardControl.BackButton.Appearance = Syncfusion.Windows.Forms.ButtonAppearance.Metro;
            this.wizardControl.BackButton.Location = new System.Drawing.Point(175, 661);
            this.wizardControl.BackButton.Name = "backButton";
            this.wizardControl.BackButton.Text = "<< Back";
            this.wizardControl.Banner = null;
            this.wizardControl.BannerPanel = this.gradientPanel1;
            this.wizardControl.CancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.wizardControl.CancelButton.Appearance = Syncfusion.Windows.Forms.ButtonAppearance.Metro;
            this.wizardControl.CancelButton.Location = new System.Drawing.Point(95, 661);
            this.wizardControl.CancelButton.Name = "cancelButton";
            this.wizardControl.CancelButton.Text = "Cancel";
            this.wizardControl.Controls.Add(this.wizardContainer1);
            this.wizardControl.Controls.Add(this.gradientPanel1);
            this.wizardControl.Description = this.label2;
            this.wizardControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wizardControl.FinishButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.wizardControl.FinishButton.Appearance = Syncfusion.Windows.Forms.ButtonAppearance.Metro;
            this.wizardControl.FinishButton.Location = new System.Drawing.Point(250, 661);
            this.wizardControl.FinishButton.Name = "finishButton";
            this.wizardControl.FinishButton.Text = "Finish";
            this.wizardControl.FinishButton.Visible = false;
            this.wizardControl.GridBagLayout.ContainerControl = this.wizardControl;
            this.wizardControl.HelpButton.Appearance = Syncfusion.Windows.Forms.ButtonAppearance.Metro;
            this.wizardControl.HelpButton.Location = new System.Drawing.Point(330, 661);
            this.wizardControl.HelpButton.Name = "helpButton";
            this.wizardControl.HelpButton.Text = "Help";
            this.wizardControl.Location = new System.Drawing.Point(0, 0);
            this.wizardControl.Name = "wizardControl";
            this.wizardControl.NextButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.wizardControl.NextButton.Appearance = Syncfusion.Windows.Forms.ButtonAppearance.Metro;
            this.wizardControl.NextButton.Location = new System.Drawing.Point(250, 661);
            this.wizardControl.NextButton.Name = "nextButton";
            this.wizardControl.NextButton.Text = "Next >>";
            this.wizardControl.SelectedWizardPage = this.PageWelcome;
            this.wizardControl.Size = new System.Drawing.Size(410, 689);
            this.wizardControl.TabIndex = 0;
            this.wizardControl.Title = this.label1;
            this.wizardControl.WizardPageContainer = this.wizardContainer1;
            this.wizardControl.WizardPages = new Syncfusion.Windows.Forms.Tools.WizardControlPage[] {
        this.PageWelcome,
        this.PageSelectImage,
        this.PageMainUpdateOptions,
        this.PageAdvancedOpts,
        this.PageEnd};
            this.wizardControl.Finish += new System.EventHandler(this.HandleFinishClick);
            this.wizardControl.Cancel += new System.EventHandler(this.HandleCancelClick);
            // 
            // gradientPanel1
            // 
            this.gradientPanel1.Border3DStyle = System.Windows.Forms.Border3DStyle.Flat;
            this.gradientPanel1.BorderColor = System.Drawing.Color.Black;
            if (!SVCell.TelmeRen.WizardBeacon.IsCellQuantConfig())
            {
                this.gradientPanel1.Controls.Add(this.pictureBox1);
            }            
            this.gradientPanel1.Controls.Add(this.label1);
            this.gradientPanel1.Controls.Add(this.label2);
            this.gradientPanel1.Location = new System.Drawing.Point(0, 0);
            this.gradientPanel1.Name = "gradientPanel1";
            this.gradientPanel1.Size = new System.Drawing.Size(410, 70);
            this.gradientPanel1.TabIndex = 12;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(341, 2);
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
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.label2.Location = new System.Drawing.Point(20, 30);
            this.label2.MaximumSize = new System.Drawing.Size(320, 500);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(210, 15);
            this.label2.TabIndex = 2;
            this.label2.Text = "This is the description of the Wizard Page.";
            // 
            // wizardContainer1
            // 
            this.wizardContainer1.Controls.Add(this.PageWelcome);
            this.wizardContainer1.Controls.Add(this.PageSelectImage);
            this.wizardContainer1.Controls.Add(this.PageMainUpdateOptions);
            this.wizardContainer1.Controls.Add(this.PageAdvancedOpts);
            this.wizardContainer1.Controls.Add(this.PageEnd);
            this.wizardContainer1.Location = new System.Drawing.Point(0, 70);
            this.wizardContainer1.Name = "wizardContainer1";
            this.wizardContainer1.Size = new System.Drawing.Size(410, 578);
            this.wizardContainer1.TabIndex = 1;
            // 
            // PageWelcome
            // 
            this.PageWelcome.BackEnabled = false;
            this.PageWelcome.BorderColor = System.Drawing.Color.Black;
            this.PageWelcome.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.PageWelcome.Description = "Welcome!";
            this.PageWelcome.FullPage = false;
            this.PageWelcome.LayoutName = "Card1";
            this.PageWelcome.Location = new System.Drawing.Point(0, 0);
            this.PageWelcome.Name = "PageWelcome";
            this.PageWelcome.NextPage = null;
            this.PageWelcome.PreviousPage = null;
            this.PageWelcome.Size = new System.Drawing.Size(410, 578);
            this.PageWelcome.TabIndex = 0;
            this.PageWelcome.Title = "Decision Procedure";
            this.PageWelcome.NextClick += new System.EventHandler(this.PageWelcome_NextClick);
            // 
            // PageSelectImage
            // 
            this.PageSelectImage.BorderColor = System.Drawing.Color.Black;
            this.PageSelectImage.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.PageSelectImage.Controls.Add(this.gbCreateLabels);
            this.PageSelectImage.Controls.Add(this.groupBox2);
            this.PageSelectImage.Controls.Add(this.groupBox3);
            this.PageSelectImage.Description = "";
            this.PageSelectImage.FullPage = false;
            this.PageSelectImage.LayoutName = "Card2";
            this.PageSelectImage.Location = new System.Drawing.Point(0, 0);
            this.PageSelectImage.Name = "PageSelectImage";
            this.PageSelectImage.NextPage = null;
            this.PageSelectImage.PreviousPage = null;
            this.PageSelectImage.Size = new System.Drawing.Size(410, 578);
            this.PageSelectImage.TabIndex = 3;
            this.PageSelectImage.Title = "User Image";
            this.PageSelectImage.NextClick += new System.EventHandler(this.PageSelectImage_NextClick);
            this.PageSelectImage.ValidatePage += new System.ComponentModel.CancelEventHandler(this.PageSelectImage_ValidatePage);
            this.PageSelectImage.PageLoad += new System.EventHandler(this.PageSelectImage_PageLoad);
            // 
            // gbCreateLabels
            // 
            this.gbCreateLabels.AutoSize = true;
            this.gbCreateLabels.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.gbCreateLabels.Controls.Add(this.namingLabelMgr);
            this.gbCreateLabels.Dock = System.Windows.Forms.DockStyle.Top;
            this.gbCreateLabels.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.gbCreateLabels.Location = new System.Drawing.Point(0, 51);
            this.gbCreateLabels.Name = "gbCreateLabels";
            this.gbCreateLabels.Size = new System.Drawing.Size(410, 114);
            this.gbCreateLabels.TabIndex = 5;
            this.gbCreateLabels.TabStop = false;
            this.gbCreateLabels.Text = "Please specify categories you would like to label.";

            this.classifierComboBox.AutoSize = true;
            this.classifierComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.classifierComboBox.FormattingEnabled = true;
            this.classifierComboBox.DataSource = System.Enum.GetValues(typeof(SVCell.CyriRex.Recipes.ClassifierType));
            this.classifierComboBox.Location = new System.Drawing.Point(20, 20);
            this.classifierComboBox.Name = "classifierComboBox";
            this.classifierComboBox.Size = new System.Drawing.Size(150, 21);
            this.classifierComboBox.SelectedValue = SVCell.CyriRex.Recipes.ClassifierType.RTree;

            this.groupBox3.Controls.Add(classifierComboBox);
            this.groupBox3.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.groupBox3.Location = new System.Drawing.Point(0, 0);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(410, 51);
            this.groupBox3.TabIndex = 4;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Select the classifier type.";
            this.groupBox3.Visible = true;
            if (!MainGUI.Settings.IsSupportLicensed)
            {
                classifierComboBox.Visible = false;
                groupBox3.Visible = false;
            }
            // 
            // namingLabelMgr
            // 
            this.namingLabelMgr.AutoSize = true;
            this.namingLabelMgr.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.namingLabelMgr.Dock = System.Windows.Forms.DockStyle.Top;
            this.namingLabelMgr.Location = new System.Drawing.Point(3, 17);
            this.namingLabelMgr.Name = "namingLabelMgr";
            this.namingLabelMgr.ShowMode = MainGUI.Views.Imaging.MiningLabelMgr.ShowMode_e.None;
            this.namingLabelMgr.Size = new System.Drawing.Size(404, 94);
            this.namingLabelMgr.TabIndex = 0;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.buttonBrowse);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.groupBox2.Location = new System.Drawing.Point(0, 0);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(410, 51);
            this.groupBox2.TabIndex = 4;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Select the image that you would like to add to the training set.";
            this.groupBox2.Visible = false;
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Location = new System.Drawing.Point(12, 19);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(75, 23);
            this.buttonBrowse.TabIndex = 3;
            this.buttonBrowse.Text = "Load";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // PageMainUpdateOptions
            // 
            this.PageMainUpdateOptions.BorderColor = System.Drawing.Color.Black;
            this.PageMainUpdateOptions.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.PageMainUpdateOptions.Controls.Add(this.label4);
            this.PageMainUpdateOptions.Controls.Add(this.groupBox1);
            this.PageMainUpdateOptions.Controls.Add(this.tableLayoutPanel1);
            this.PageMainUpdateOptions.Description = "";
            this.PageMainUpdateOptions.FullPage = false;
            this.PageMainUpdateOptions.LayoutName = "Card3";
            this.PageMainUpdateOptions.Location = new System.Drawing.Point(0, 0);
            this.PageMainUpdateOptions.Name = "PageMainUpdateOptions";
            this.PageMainUpdateOptions.NextPage = null;
            this.PageMainUpdateOptions.PreviousPage = null;
            this.PageMainUpdateOptions.Size = new System.Drawing.Size(410, 578);
            this.PageMainUpdateOptions.TabIndex = 5;
            this.PageMainUpdateOptions.Title = "Main Update Options";
            this.PageMainUpdateOptions.BackClick += new System.EventHandler(this.PageMainUpdateOptions_BackClick);
            this.PageMainUpdateOptions.NextClick += new System.EventHandler(this.PageMainUpdateOptions_NextClick);
            this.PageMainUpdateOptions.ValidatePage += new System.ComponentModel.CancelEventHandler(this.PageMainUpdateOptions_ValidatePage);
            this.PageMainUpdateOptions.PageLoad += new System.EventHandler(this.PageMainUpdateOptions_PageLoad);
            // 
            // label4
            // 
            this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label4.AutoEllipsis = true;
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(0, 557);
            this.label4.Name = "label4";
            this.label4.Padding = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.label4.Size = new System.Drawing.Size(276, 21);
            this.label4.TabIndex = 7;
            this.label4.Text = "When you\'re done updating, click \"Next\" continue.";
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.rbReviewMode);
            this.groupBox1.Controls.Add(this.rbTeachMode);
            this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.groupBox1.Location = new System.Drawing.Point(3, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(404, 51);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "What would you like to do?";
            // 
            // rbReviewMode
            // 
            this.rbReviewMode.Appearance = System.Windows.Forms.Appearance.Button;
            this.rbReviewMode.Location = new System.Drawing.Point(6, 20);
            this.rbReviewMode.Name = "rbReviewMode";
            this.rbReviewMode.Size = new System.Drawing.Size(85, 24);
            this.rbReviewMode.TabIndex = 5;
            this.rbReviewMode.Text = "Apply";
            this.rbReviewMode.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rbReviewMode.UseVisualStyleBackColor = true;
            this.rbReviewMode.CheckedChanged += new System.EventHandler(this.rbReviewMode_CheckedChanged);
            // 
            // rbTeachMode
            // 
            this.rbTeachMode.Appearance = System.Windows.Forms.Appearance.Button;
            this.rbTeachMode.Location = new System.Drawing.Point(99, 20);
            this.rbTeachMode.Name = "rbTeachMode";
            this.rbTeachMode.Size = new System.Drawing.Size(85, 24);
            this.rbTeachMode.TabIndex = 4;
            this.rbTeachMode.Text = "Teach";
            this.rbTeachMode.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rbTeachMode.UseVisualStyleBackColor = true;
            this.rbTeachMode.CheckedChanged += new System.EventHandler(this.rbTeachMode_CheckedChanged);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.AutoScroll = true;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.epEditLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.epEditImage, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.buttonAdvOpts, 0, 2);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 57);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(407, 497);
            this.tableLayoutPanel1.TabIndex = 3;
            // 
            // epEditLabel
            // 
            this.epEditLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.epEditLabel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.epEditLabel.CanvasColor = System.Drawing.SystemColors.Control;
            this.epEditLabel.Controls.Add(this.tableLayoutPanel3);
            this.epEditLabel.Location = new System.Drawing.Point(3, 3);
            this.epEditLabel.Name = "epEditLabel";
            this.epEditLabel.Size = new System.Drawing.Size(401, 308);
            this.epEditLabel.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.epEditLabel.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground;
            this.epEditLabel.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground2;
            this.epEditLabel.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.epEditLabel.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
            this.epEditLabel.Style.GradientAngle = 90;
            this.epEditLabel.StyleMouseDown.Alignment = System.Drawing.StringAlignment.Center;
            this.epEditLabel.StyleMouseDown.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedBackground;
            this.epEditLabel.StyleMouseDown.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedBackground2;
            this.epEditLabel.StyleMouseDown.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedBorder;
            this.epEditLabel.StyleMouseDown.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedText;
            this.epEditLabel.StyleMouseOver.Alignment = System.Drawing.StringAlignment.Center;
            this.epEditLabel.StyleMouseOver.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemHotBackground;
            this.epEditLabel.StyleMouseOver.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemHotBackground2;
            this.epEditLabel.StyleMouseOver.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemHotBorder;
            this.epEditLabel.StyleMouseOver.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemHotText;
            this.epEditLabel.TabIndex = 0;
            this.epEditLabel.Text = "STUFF 2";
            this.epEditLabel.TitleStyle.Alignment = System.Drawing.StringAlignment.Center;
            this.epEditLabel.TitleStyle.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground;
            this.epEditLabel.TitleStyle.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground2;
            this.epEditLabel.TitleStyle.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.epEditLabel.TitleStyle.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.epEditLabel.TitleStyle.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.epEditLabel.TitleStyle.GradientAngle = 90;
            this.epEditLabel.TitleText = "Edit Labels";
            this.epEditLabel.ExpandedChanging += new DevComponents.DotNetBar.ExpandChangeEventHandler(this.epEditLabel_ExpandedChanging);
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.AutoSize = true;
            this.tableLayoutPanel3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel3.ColumnCount = 1;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.Controls.Add(this.epAdjLabelWeight, 0, 2);
            this.tableLayoutPanel3.Controls.Add(this.miningLabelMgr, 0, 1);
            this.tableLayoutPanel3.Controls.Add(this.label19, 0, 0);
            this.tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel3.Location = new System.Drawing.Point(0, 26);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 3;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel3.Size = new System.Drawing.Size(401, 282);
            this.tableLayoutPanel3.TabIndex = 1;
            // 
            // epAdjLabelWeight
            // 
            this.epAdjLabelWeight.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.epAdjLabelWeight.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.epAdjLabelWeight.CanvasColor = System.Drawing.SystemColors.Control;
            this.epAdjLabelWeight.Controls.Add(this.adjustLabelWeightsControl);
            this.epAdjLabelWeight.Location = new System.Drawing.Point(3, 78);
            this.epAdjLabelWeight.Name = "epAdjLabelWeight";
            this.epAdjLabelWeight.Size = new System.Drawing.Size(395, 186);
            this.epAdjLabelWeight.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.epAdjLabelWeight.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground;
            this.epAdjLabelWeight.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground2;
            this.epAdjLabelWeight.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
            this.epAdjLabelWeight.Style.GradientAngle = 90;
            this.epAdjLabelWeight.TabIndex = 41;
            this.epAdjLabelWeight.TitleStyle.Alignment = System.Drawing.StringAlignment.Center;
            this.epAdjLabelWeight.TitleStyle.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground;
            this.epAdjLabelWeight.TitleStyle.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground2;
            this.epAdjLabelWeight.TitleStyle.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.epAdjLabelWeight.TitleStyle.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.epAdjLabelWeight.TitleStyle.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.epAdjLabelWeight.TitleStyle.GradientAngle = 90;
            this.epAdjLabelWeight.TitleText = "Adjust Label Weight";
            // 
            // adjustLabelWeightsControl
            // 
            this.adjustLabelWeightsControl.AlphaValueVisible = false;
            this.adjustLabelWeightsControl.AutoSize = true;
            this.adjustLabelWeightsControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.adjustLabelWeightsControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.adjustLabelWeightsControl.Location = new System.Drawing.Point(0, 26);
            this.adjustLabelWeightsControl.Name = "adjustLabelWeightsControl";
            this.adjustLabelWeightsControl.Size = new System.Drawing.Size(395, 168);
            this.adjustLabelWeightsControl.TabIndex = 40;
            // 
            // miningLabelMgr
            // 
            this.miningLabelMgr.AutoSize = true;
            this.miningLabelMgr.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.miningLabelMgr.Dock = System.Windows.Forms.DockStyle.Fill;
            this.miningLabelMgr.Location = new System.Drawing.Point(3, 16);
            this.miningLabelMgr.Name = "miningLabelMgr";
            this.miningLabelMgr.ShowMode = MainGUI.Views.Imaging.MiningLabelMgr.ShowMode_e.LabelOnly;
            this.miningLabelMgr.Size = new System.Drawing.Size(395, 56);
            this.miningLabelMgr.TabIndex = 6;
            // 
            // label19
            // 
            this.label19.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(3, 0);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(74, 13);
            this.label19.TabIndex = 7;
            this.label19.Text = "Labeling Tool:";
            // 
            // epEditImage
            // 
            this.epEditImage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.epEditImage.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.epEditImage.CanvasColor = System.Drawing.SystemColors.Control;
            this.epEditImage.Controls.Add(this.tableLayoutPanel2);
            this.epEditImage.Location = new System.Drawing.Point(3, 317);
            this.epEditImage.Name = "epEditImage";
            this.epEditImage.Size = new System.Drawing.Size(401, 200);
            this.epEditImage.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.epEditImage.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground;
            this.epEditImage.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground2;
            this.epEditImage.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
            this.epEditImage.Style.GradientAngle = 90;
            this.epEditImage.TabIndex = 2;
            this.epEditImage.TitleStyle.Alignment = System.Drawing.StringAlignment.Center;
            this.epEditImage.TitleStyle.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground;
            this.epEditImage.TitleStyle.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground2;
            this.epEditImage.TitleStyle.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.epEditImage.TitleStyle.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.epEditImage.TitleStyle.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.epEditImage.TitleStyle.GradientAngle = 90;
            this.epEditImage.TitleText = "Edit Training Image";
            this.epEditImage.ExpandedChanged += new DevComponents.DotNetBar.ExpandChangeEventHandler(this.epEditImage_ExpandedChanged);
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.Controls.Add(this.buttonLoadOriginalTrainingData, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.buttonAddSampleImage, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.buttonRemoveSampleImage, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.buttonExportTrainingData, 0, 3);
            this.tableLayoutPanel2.Controls.Add(this.buttonSaveTrainingModel, 0, 4);

            this.tableLayoutPanel2.Controls.Add(this.labelLoadOriginalTrainingData, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.label7, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.label8, 1, 2);
            this.tableLayoutPanel2.Controls.Add(this.label9, 1, 3);
            this.tableLayoutPanel2.Controls.Add(this.label10, 1, 4);

            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 26);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 6;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.AutoSize = true;
            this.tableLayoutPanel2.TabIndex = 6;
            // 
            // buttonLoadOriginalTrainingData
            // 
            this.buttonLoadOriginalTrainingData.Image = global::ValbeVio.TelmeRen.Properties.Resources.IconFolderOpen;
            this.buttonLoadOriginalTrainingData.Location = new System.Drawing.Point(3, 3);
            this.buttonLoadOriginalTrainingData.Name = "buttonLoadOriginalTrainingData";
            this.buttonLoadOriginalTrainingData.Size = new System.Drawing.Size(26, 26);
            this.buttonLoadOriginalTrainingData.TabIndex = 8;
            this.buttonLoadOriginalTrainingData.UseVisualStyleBackColor = true;
            this.buttonLoadOriginalTrainingData.Click += new System.EventHandler(this.buttonLoadOriginalTrainingData_Click);
            // 
            // buttonRemoveSampleImage
            // 
            this.buttonRemoveSampleImage.Image = TelmeRen.Properties.Resources.deleteFile;
            this.buttonRemoveSampleImage.Location = new System.Drawing.Point(3, 67);
            this.buttonRemoveSampleImage.Name = "buttonRemoveSampleImage";
            this.buttonRemoveSampleImage.Size = new System.Drawing.Size(26, 26);
            this.buttonRemoveSampleImage.TabIndex = 5;
            this.buttonRemoveSampleImage.UseVisualStyleBackColor = true;
            this.buttonRemoveSampleImage.EnabledChanged += new System.EventHandler(
                (sender, arg) => 
                { this.label8.Enabled = buttonRemoveSampleImage.Enabled; }
                );
            this.buttonRemoveSampleImage.Click += new System.EventHandler(this.buttonRemoveSampleImage_Click);
            // 
            // buttonAddSampleImage
            // 
            this.buttonAddSampleImage.Image = TelmeRen.Properties.Resources.addFile;
            this.buttonAddSampleImage.Location = new System.Drawing.Point(3, 35);
            this.buttonAddSampleImage.Name = "buttonAddSampleImage";
            this.buttonAddSampleImage.Size = new System.Drawing.Size(26, 26);
            this.buttonAddSampleImage.TabIndex = 3;
            this.buttonAddSampleImage.UseVisualStyleBackColor = true;
            this.buttonAddSampleImage.Click += new System.EventHandler(this.buttonAddSampleImage_Click);
            // 
            // buttonExportTrainingData
            // 
            this.buttonExportTrainingData.Image = TelmeRen.Properties.Resources.addFile;
            this.buttonExportTrainingData.Location = new System.Drawing.Point(3, 67);
            this.buttonExportTrainingData.Name = "buttonExportTrainingData";
            this.buttonExportTrainingData.Size = new System.Drawing.Size(26, 26);
            this.buttonExportTrainingData.TabIndex = 5;
            this.buttonExportTrainingData.UseVisualStyleBackColor = true;
            this.buttonExportTrainingData.Click += new System.EventHandler(this.buttonExportTrainingData_Click);
            // 
            // buttonSaveTrainingModel
            // 
            this.buttonSaveTrainingModel.Image = TelmeRen.Properties.Resources.addFile;
            this.buttonSaveTrainingModel.Location = new System.Drawing.Point(3, 67);
            this.buttonSaveTrainingModel.Name = "buttonSaveTrainingModel";
            this.buttonSaveTrainingModel.Size = new System.Drawing.Size(26, 26);
            this.buttonSaveTrainingModel.TabIndex = 5;
            this.buttonSaveTrainingModel.UseVisualStyleBackColor = true;
            this.buttonSaveTrainingModel.Click += new System.EventHandler(this.buttonSaveTrainingModel_Click);
            this.buttonSaveTrainingModel.EnabledChanged += new System.EventHandler(
                (sender, arg) =>
                { this.label10.Enabled = buttonSaveTrainingModel.Enabled; }
                );
            this.buttonSaveTrainingModel.Enabled = false;

            // 
            // labeLoadOriginalTrainingData
            // 
            this.labelLoadOriginalTrainingData.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelLoadOriginalTrainingData.AutoSize = true;
            this.labelLoadOriginalTrainingData.Location = new System.Drawing.Point(35, 9);
            this.labelLoadOriginalTrainingData.Name = "labelLoadOriginalTrainingData";
            this.labelLoadOriginalTrainingData.Size = new System.Drawing.Size(135, 13);
            this.labelLoadOriginalTrainingData.TabIndex = 9;
            this.labelLoadOriginalTrainingData.Text = "Load original training image";
            //label7
            // 
            this.label7.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(35, 41);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(117, 13);
            this.label7.TabIndex = 6;
            this.label7.Text = "Add new training image";
            // 
            // label8
            // 
            this.label8.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(35, 73);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(158, 13);
            this.label8.TabIndex = 7;
            this.label8.Text = "Remove selected training image";
            // 
            // label9
            // 
            this.label9.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(35, 105);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(158, 13);
            this.label9.TabIndex = 7;
            this.label9.Text = "Export training data";
            // 
            // label10
            // 
            this.label10.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(35, 137);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(158, 13);
            this.label10.TabIndex = 7;
            this.label10.Text = "Save training model";

            if (!MainGUI.Settings.IsSupportLicensed)
            {
                buttonExportTrainingData.Visible = false;
                buttonSaveTrainingModel.Visible = false;
                label9.Visible = false;
                label10.Visible = false;
            }
            // 
            // buttonAdvOpts
            // 
            this.buttonAdvOpts.Location = new System.Drawing.Point(3, 445);
            this.buttonAdvOpts.Name = "buttonAdvOpts";
            this.buttonAdvOpts.Size = new System.Drawing.Size(107, 23);
            this.buttonAdvOpts.TabIndex = 5;
            this.buttonAdvOpts.Text = "Advanced Options";
            this.buttonAdvOpts.UseVisualStyleBackColor = true;
            this.buttonAdvOpts.Click += new System.EventHandler(this.buttonAdvOpts_Click);
            // 
            // PageAdvancedOpts
            // 
            this.PageAdvancedOpts.BorderColor = System.Drawing.Color.Black;
            this.PageAdvancedOpts.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.PageAdvancedOpts.Controls.Add(this.label5);
            this.PageAdvancedOpts.Controls.Add(this.label3);
            this.PageAdvancedOpts.Controls.Add(this.epAdvancedEdit);
            this.PageAdvancedOpts.Description = "";
            this.PageAdvancedOpts.FullPage = false;
            this.PageAdvancedOpts.LayoutName = "Card4";
            this.PageAdvancedOpts.Location = new System.Drawing.Point(0, 0);
            this.PageAdvancedOpts.Margin = new System.Windows.Forms.Padding(0, 0, 3, 3);
            this.PageAdvancedOpts.Name = "PageAdvancedOpts";
            this.PageAdvancedOpts.NextPage = null;
            this.PageAdvancedOpts.PreviousPage = null;
            this.PageAdvancedOpts.Size = new System.Drawing.Size(410, 578);
            this.PageAdvancedOpts.TabIndex = 6;
            this.PageAdvancedOpts.Title = "Advanced Options";
            this.PageAdvancedOpts.BackClick += new System.EventHandler(this.PageAdvancedOpts_BackClick);
            this.PageAdvancedOpts.NextClick += new System.EventHandler(this.PageAdvancedOpts_NextClick);
            this.PageAdvancedOpts.PageLoad += new System.EventHandler(this.PageAdvancedOpts_PageLoad);
            // 
            // label5
            // 
            this.label5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label5.AutoEllipsis = true;
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(0, 560);
            this.label5.Name = "label5";
            this.label5.Padding = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.label5.Size = new System.Drawing.Size(362, 21);
            this.label5.TabIndex = 6;
            this.label5.Text = "When you\'re done, click \"Next\" to return to the main update page. ";
            // 
            // label3
            // 
            this.label3.AutoEllipsis = true;
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(5, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(322, 15);
            this.label3.TabIndex = 5;
            this.label3.Text = "Please use the available tools for updating the procedure. ";
            // 
            // epAdvancedEdit
            // 
            this.epAdvancedEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.epAdvancedEdit.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.epAdvancedEdit.CanvasColor = System.Drawing.SystemColors.Control;
            this.epAdvancedEdit.Controls.Add(this.tableLayoutPanel4);
            this.epAdvancedEdit.Location = new System.Drawing.Point(3, 24);
            this.epAdvancedEdit.Name = "epAdvancedEdit";
            this.epAdvancedEdit.Size = new System.Drawing.Size(404, 317);
            this.epAdvancedEdit.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.epAdvancedEdit.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground;
            this.epAdvancedEdit.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground2;
            this.epAdvancedEdit.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
            this.epAdvancedEdit.Style.GradientAngle = 90;
            this.epAdvancedEdit.TabIndex = 4;
            this.epAdvancedEdit.Text = "STUFF 3";
            this.epAdvancedEdit.TitleStyle.Alignment = System.Drawing.StringAlignment.Center;
            this.epAdvancedEdit.TitleStyle.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground;
            this.epAdvancedEdit.TitleStyle.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground2;
            this.epAdvancedEdit.TitleStyle.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.epAdvancedEdit.TitleStyle.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.epAdvancedEdit.TitleStyle.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.epAdvancedEdit.TitleStyle.GradientAngle = 90;
            this.epAdvancedEdit.TitleText = "Advanced Options";
            // 
            // tableLayoutPanel4
            // 
            this.tableLayoutPanel4.ColumnCount = 1;
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel4.Controls.Add(this.treeDepthLayoutPanel, 0, 5);
            this.tableLayoutPanel4.Controls.Add(this.tableLayoutPanel5, 0, 4);
            this.tableLayoutPanel4.Controls.Add(this.createLabelMaskCheckBox, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.deleteObjectsCheckBox, 0, 1);
            this.tableLayoutPanel4.Controls.Add(this.createSubsetCheckBox, 0, 2);
            this.tableLayoutPanel4.Controls.Add(this.createLocationMapCheckBox, 0, 3);
            this.tableLayoutPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel4.Location = new System.Drawing.Point(0, 26);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            this.tableLayoutPanel4.RowCount = 7;
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 320F));
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel4.Size = new System.Drawing.Size(404, 291);
            this.tableLayoutPanel4.TabIndex = 1;
            // 
            // treeDepthLayoutPanel
            // 
            this.treeDepthLayoutPanel.AutoSize = true;
            this.treeDepthLayoutPanel.ColumnCount = 2;
            this.treeDepthLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.treeDepthLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.treeDepthLayoutPanel.Controls.Add(this.treeDepthLabel, 0, 0);
            this.treeDepthLayoutPanel.Controls.Add(this.treeDepthUpDown, 1, 0);

            this.treeDepthLayoutPanel.Location = new System.Drawing.Point(30, 154);
            this.treeDepthLayoutPanel.Margin = new System.Windows.Forms.Padding(30, 3, 3, 3);
            this.treeDepthLayoutPanel.Name = "treeDepthLayoutPanel";
            this.treeDepthLayoutPanel.RowCount = 1;
            this.treeDepthLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.treeDepthLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 26F));
            this.treeDepthLayoutPanel.Size = new System.Drawing.Size(149, 26);
            this.treeDepthLayoutPanel.TabIndex = 9;
            // 
            // treeDepthLabel
            // 
            this.treeDepthLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.treeDepthLabel.AutoSize = true;
            this.treeDepthLabel.BackColor = System.Drawing.Color.Transparent;
            this.treeDepthLabel.Location = new System.Drawing.Point(3, 6);
            this.treeDepthLabel.Name = "treeDepthLabel";
            this.treeDepthLabel.Size = new System.Drawing.Size(87, 13);
            this.treeDepthLabel.TabIndex = 16;
            this.treeDepthLabel.Text = "Max Tree Depth:";
            this.treeDepthLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // treeDepthUpDown
            // 
            this.treeDepthUpDown.Location = new System.Drawing.Point(96, 3);
            this.treeDepthUpDown.Maximum = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.treeDepthUpDown.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.treeDepthUpDown.Name = "treeDepthUpDown";
            this.treeDepthUpDown.Size = new System.Drawing.Size(50, 20);
            this.treeDepthUpDown.TabIndex = 15;
            this.treeDepthUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.treeDepthUpDown.Value = new decimal(new int[] {
            9,
            0,
            0,
            0});
            this.treeDepthUpDown.ValueChanged += new System.EventHandler(this.treeDepthUpDown_ValueChanged);
            // 
            // tableLayoutPanel5
            // 
            this.tableLayoutPanel5.ColumnCount = 1;
            this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel5.Controls.Add(this.cbAlphaValue, 0, 0);
            this.tableLayoutPanel5.Controls.Add(this.tlpAlphaValue, 0, 1);
            this.tableLayoutPanel5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel5.Location = new System.Drawing.Point(0, 92);
            this.tableLayoutPanel5.Margin = new System.Windows.Forms.Padding(0, 0, 3, 3);
            this.tableLayoutPanel5.Name = "tableLayoutPanel5";
            this.tableLayoutPanel5.RowCount = 2;
            this.tableLayoutPanel5.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel5.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel5.Size = new System.Drawing.Size(401, 56);
            this.tableLayoutPanel5.TabIndex = 7;
            // 
            // cbAlphaValue
            // 
            this.cbAlphaValue.AutoSize = true;
            this.cbAlphaValue.BackColor = System.Drawing.Color.Transparent;
            this.cbAlphaValue.Location = new System.Drawing.Point(3, 3);
            this.cbAlphaValue.Name = "cbAlphaValue";
            this.cbAlphaValue.Size = new System.Drawing.Size(162, 17);
            this.cbAlphaValue.TabIndex = 6;
            this.cbAlphaValue.Text = "Enable label weighting factor";
            this.cbAlphaValue.UseVisualStyleBackColor = false;
            this.cbAlphaValue.CheckedChanged += new System.EventHandler(this.cbAlphaValue_CheckedChanged);
            //
            // tlpAlphaValue
            // 
            this.tlpAlphaValue.AutoSize = true;
            this.tlpAlphaValue.ColumnCount = 2;
            this.tlpAlphaValue.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpAlphaValue.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tlpAlphaValue.Controls.Add(this.alphaLabel, 0, 0);
            this.tlpAlphaValue.Controls.Add(this.advOpts_alphaNumericUpDown, 1, 0);
            this.tlpAlphaValue.Enabled = false;

            this.tlpAlphaValue.Location = new System.Drawing.Point(30, 26);
            this.tlpAlphaValue.Margin = new System.Windows.Forms.Padding(30, 3, 3, 3);
            this.tlpAlphaValue.Name = "tlpAlphaValue";
            this.tlpAlphaValue.RowCount = 1;
            this.tlpAlphaValue.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tlpAlphaValue.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 26F));
            this.tlpAlphaValue.Size = new System.Drawing.Size(99, 26);
            this.tlpAlphaValue.TabIndex = 8;

            // 
            // alphaLabel
            // 
            this.alphaLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.alphaLabel.AutoSize = true;
            this.alphaLabel.BackColor = System.Drawing.Color.Transparent;
            this.alphaLabel.Location = new System.Drawing.Point(3, 6);
            this.alphaLabel.Name = "alphaLabel";
            this.alphaLabel.Size = new System.Drawing.Size(37, 13);
            this.alphaLabel.TabIndex = 16;
            this.alphaLabel.Text = "Alpha:";
            this.alphaLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // advOpts_alphaNumericUpDown
            // 
            this.advOpts_alphaNumericUpDown.DecimalPlaces = 2;
            this.advOpts_alphaNumericUpDown.Enabled = false;
            this.advOpts_alphaNumericUpDown.Increment = new decimal(new int[] {
            5,
            0,
            0,
            131072});
            this.advOpts_alphaNumericUpDown.Location = new System.Drawing.Point(46, 3);
            this.advOpts_alphaNumericUpDown.Maximum = new decimal(new int[] {
            5,
            0,
            0,
            65536});
            this.advOpts_alphaNumericUpDown.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            -2147418112});
            this.advOpts_alphaNumericUpDown.Name = "advOpts_alphaNumericUpDown";
            this.advOpts_alphaNumericUpDown.Size = new System.Drawing.Size(50, 20);
            this.advOpts_alphaNumericUpDown.TabIndex = 15;
            this.advOpts_alphaNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.advOpts_alphaNumericUpDown.Value = new decimal(new int[] {
            35,
            0,
            0,
            131072});
            this.advOpts_alphaNumericUpDown.ValueChanged += new System.EventHandler(this.advOpt_alphaNumericUpDown_ValueChanged);
            // 
            // createLabelMaskCheckBox
            // 
            this.createLabelMaskCheckBox.AutoSize = true;
            this.createLabelMaskCheckBox.BackColor = System.Drawing.Color.Transparent;
            this.createLabelMaskCheckBox.Location = new System.Drawing.Point(3, 3);
            this.createLabelMaskCheckBox.Name = "createLabelMaskCheckBox";
            this.createLabelMaskCheckBox.Size = new System.Drawing.Size(122, 17);
            this.createLabelMaskCheckBox.TabIndex = 1;
            this.createLabelMaskCheckBox.Text = "Create labeled mask";
            this.createLabelMaskCheckBox.UseVisualStyleBackColor = false;
            // 
            // deleteObjectsCheckBox
            // 
            this.deleteObjectsCheckBox.AutoSize = true;
            this.deleteObjectsCheckBox.BackColor = System.Drawing.Color.Transparent;
            this.deleteObjectsCheckBox.Location = new System.Drawing.Point(3, 26);
            this.deleteObjectsCheckBox.Name = "deleteObjectsCheckBox";
            this.deleteObjectsCheckBox.Size = new System.Drawing.Size(94, 17);
            this.deleteObjectsCheckBox.TabIndex = 3;
            this.deleteObjectsCheckBox.Text = "Delete objects";
            this.deleteObjectsCheckBox.UseVisualStyleBackColor = false;
            // 
            // createSubsetCheckBox
            // 
            this.createSubsetCheckBox.AutoSize = true;
            this.createSubsetCheckBox.BackColor = System.Drawing.Color.Transparent;
            this.createSubsetCheckBox.Location = new System.Drawing.Point(3, 49);
            this.createSubsetCheckBox.Name = "createSubsetCheckBox";
            this.createSubsetCheckBox.Size = new System.Drawing.Size(96, 17);
            this.createSubsetCheckBox.TabIndex = 4;
            this.createSubsetCheckBox.Text = "Create subsets";
            this.createSubsetCheckBox.UseVisualStyleBackColor = false;
            // 
            // createLocationMapCheckBox
            // 
            this.createLocationMapCheckBox.AutoSize = true;
            this.createLocationMapCheckBox.BackColor = System.Drawing.Color.Transparent;
            this.createLocationMapCheckBox.Enabled = false;
            this.createLocationMapCheckBox.Location = new System.Drawing.Point(3, 72);
            this.createLocationMapCheckBox.Name = "createLocationMapCheckBox";
            this.createLocationMapCheckBox.Size = new System.Drawing.Size(120, 17);
            this.createLocationMapCheckBox.TabIndex = 5;
            this.createLocationMapCheckBox.Text = "Create location map";
            this.createLocationMapCheckBox.UseVisualStyleBackColor = false;
            this.createLocationMapCheckBox.Visible = false;
            // 
            // PageEnd
            // 
            this.PageEnd.BorderColor = System.Drawing.Color.Black;
            this.PageEnd.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.PageEnd.CancelEnabled = false;
            this.PageEnd.CancelOverFinish = false;
            this.PageEnd.CancelVisible = false;
            this.PageEnd.Description = "Congratulations! You have successfully created a decision procedure.";
            this.PageEnd.FullPage = false;
            this.PageEnd.LayoutName = "Card5";
            this.PageEnd.Location = new System.Drawing.Point(0, 0);
            this.PageEnd.Name = "PageEnd";
            this.PageEnd.NextEnabled = false;
            this.PageEnd.NextPage = null;
            this.PageEnd.PreviousPage = null;
            this.PageEnd.Size = new System.Drawing.Size(410, 578);
            this.PageEnd.TabIndex = 1;
            this.PageEnd.Title = "Wizard Complete";
            this.PageEnd.NextClick += new System.EventHandler(this.PageEnd_NextClick);
            this.PageEnd.PageLoad += new System.EventHandler(this.PageEnd_PageLoad);
            // 
            // DecisionWizard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.wizardControl);
            this.Name = "DecisionWizard";
            this.Size = new System.Drawing.Size(410, 689);
            ((System.ComponentModel.ISupportInitialize)(this.wizardControl)).EndInit();
            this.wizardControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gradientPanel1)).EndInit();
            this.gradientPanel1.ResumeLayout(false);
            this.gradientPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.wizardContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PageWelcome)).EndInit();
            this.PageWelcome.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PageSelectImage)).EndInit();
            this.PageSelectImage.ResumeLayout(false);
            this.PageSelectImage.PerformLayout();
            this.gbCreateLabels.ResumeLayout(false);
            this.gbCreateLabels.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            
            ((System.ComponentModel.ISupportInitialize)(this.PageMainUpdateOptions)).EndInit();
            this.PageMainUpdateOptions.ResumeLayout(false);
            this.PageMainUpdateOptions.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.epEditLabel.ResumeLayout(false);
            this.epEditLabel.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.epAdjLabelWeight.ResumeLayout(false);
            this.epAdjLabelWeight.PerformLayout();
            this.epEditImage.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PageAdvancedOpts)).EndInit();
            this.PageAdvancedOpts.ResumeLayout(false);
            this.PageAdvancedOpts.PerformLayout();
            this.epAdvancedEdit.ResumeLayout(false);
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel4.PerformLayout();
            this.treeDepthLayoutPanel.ResumeLayout(false);
            this.treeDepthLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.treeDepthUpDown)).EndInit();
            this.tableLayoutPanel5.ResumeLayout(false);
            this.tableLayoutPanel5.PerformLayout();
            this.tlpAlphaValue.ResumeLayout(false);
            this.tlpAlphaValue.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.advOpts_alphaNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PageEnd)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private Syncfusion.Windows.Forms.Tools.WizardControl wizardControl;
        private System.Windows.Forms.PictureBox pictureBox1;
        private Syncfusion.Windows.Forms.Tools.GradientPanel gradientPanel1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private Syncfusion.Windows.Forms.Tools.WizardContainer wizardContainer1;
        private Syncfusion.Windows.Forms.Tools.WizardControlPage PageWelcome;
        private Syncfusion.Windows.Forms.Tools.WizardControlPage PageEnd;
        private Syncfusion.Windows.Forms.Tools.WizardControlPage PageSelectImage;
        private Syncfusion.Windows.Forms.Tools.WizardControlPage PageMainUpdateOptions;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private DevComponents.DotNetBar.ExpandablePanel epEditLabel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.Label label19;
        private MainGUI.Views.Imaging.MiningLabelMgr miningLabelMgr;
        private SVCell.CyriRex.Views.AdjustLabelWeightsControl adjustLabelWeightsControl;
        private System.Windows.Forms.Button buttonBrowse;
        private Syncfusion.Windows.Forms.Tools.WizardControlPage PageAdvancedOpts;
        private DevComponents.DotNetBar.ExpandablePanel epAdvancedEdit;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private System.Windows.Forms.CheckBox createLabelMaskCheckBox;
        private System.Windows.Forms.CheckBox deleteObjectsCheckBox;
        private System.Windows.Forms.CheckBox createSubsetCheckBox;
        private System.Windows.Forms.CheckBox createLocationMapCheckBox;
        private System.Windows.Forms.Button buttonAdvOpts;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rbReviewMode;
        private System.Windows.Forms.RadioButton rbTeachMode;
        private DevComponents.DotNetBar.ExpandablePanel epEditImage;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Button buttonLoadOriginalTrainingData;
        private System.Windows.Forms.Button buttonRemoveSampleImage;
        private System.Windows.Forms.Button buttonAddSampleImage;
        private System.Windows.Forms.Button buttonExportTrainingData;
        private System.Windows.Forms.Button buttonSaveTrainingModel;
        private System.Windows.Forms.Label labelLoadOriginalTrainingData;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox gbCreateLabels;
        private System.Windows.Forms.GroupBox groupBox2;
        private DevComponents.DotNetBar.ExpandablePanel epAdjLabelWeight;
        private System.Windows.Forms.CheckBox cbAlphaValue;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel5;
        private System.Windows.Forms.TableLayoutPanel tlpAlphaValue;
        private System.Windows.Forms.Label alphaLabel;
        private System.Windows.Forms.NumericUpDown advOpts_alphaNumericUpDown;
        private MainGUI.Views.Imaging.MiningLabelMgr namingLabelMgr;
        private System.Windows.Forms.TableLayoutPanel treeDepthLayoutPanel;
        private System.Windows.Forms.Label treeDepthLabel;
        private System.Windows.Forms.NumericUpDown treeDepthUpDown;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.ComboBox classifierComboBox;
    }
}
