using System;
using System.Windows.Forms;

namespace ValbeVio.MainGUI.Configuration
{
    public partial class AdvancedSettingsPanel
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox storagePathTextBox;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.CheckBox delayLoading;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label maximumExeededLabel;
        private System.Windows.Forms.Label maximumAllowedLabel2;
        private System.Windows.Forms.Label maximumExeededLabel2;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label maximumAllowedLabel;
        private System.Windows.Forms.Label collectFreedMemoryLabel;
        private System.Windows.Forms.CheckBox checkBox3;
        private System.Windows.Forms.NumericUpDown activityMemLimitUpDown;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox turboSoftMatchTeachingCheckBox;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel3;
        private System.Windows.Forms.Panel defaultCompressionpanel;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel4;
        private System.Windows.Forms.CheckBox hideExtremeValuesCheckBox;
        private System.Windows.Forms.CheckBox forceNameAsFileCheckBox;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton radioButton1;
        private System.Windows.Forms.RadioButton radioButton3;
        private System.Windows.Forms.RadioButton radioButton2;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.TextBox imageJLocationTextBox;
        private System.Windows.Forms.CheckBox showChartTooltipCheckBox;
        private System.Windows.Forms.CheckBox createMasksAsImageBitDepth;
        private System.Windows.Forms.CheckBox excel2003CompatCheckBox;
        private System.Windows.Forms.CheckBox fasterDisplayDefaultsCheckBox;
        private System.Windows.Forms.CheckBox autoSaveStitchedDataCheckBox;
        private System.Windows.Forms.CheckBox saveOldMaskFormatCheckBox;
        private System.Windows.Forms.CheckBox secretShortcutsCheckbox;
        private System.Windows.Forms.CheckBox calibrationOnLoadCheckBox;
        private System.Windows.Forms.CheckBox ApplySavedCalibration;
        private System.Windows.Forms.CheckBox cloneImagesOnApplyCheckBox;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.RadioButton radioButton7;
        private System.Windows.Forms.RadioButton radioButton8;
        private System.Windows.Forms.RadioButton radioButton9;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.checkBox3 = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.storagePathTextBox = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.delayLoading = new System.Windows.Forms.CheckBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.maximumAllowedLabel2 = new System.Windows.Forms.Label();
			this.maximumExeededLabel2 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.maximumAllowedLabel = new System.Windows.Forms.Label();
			this.maximumExeededLabel = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.collectFreedMemoryLabel = new System.Windows.Forms.Label();
			this.activityMemLimitUpDown = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			this.turboSoftMatchTeachingCheckBox = new System.Windows.Forms.CheckBox();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.forceNameAsFileCheckBox = new System.Windows.Forms.CheckBox();
			this.calibrationOnLoadCheckBox = new System.Windows.Forms.CheckBox();
			this.ApplySavedCalibration = new System.Windows.Forms.CheckBox();
			this.createMasksAsImageBitDepth = new System.Windows.Forms.CheckBox();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.flowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
			this.defaultCompressionpanel = new System.Windows.Forms.Panel();
			this.hideExtremeValuesCheckBox = new System.Windows.Forms.CheckBox();
			this.showChartTooltipCheckBox = new System.Windows.Forms.CheckBox();
			this.excel2003CompatCheckBox = new System.Windows.Forms.CheckBox();
			this.fasterDisplayDefaultsCheckBox = new System.Windows.Forms.CheckBox();
			this.autoSaveStitchedDataCheckBox = new System.Windows.Forms.CheckBox();
			this.saveOldMaskFormatCheckBox = new System.Windows.Forms.CheckBox();
			this.secretShortcutsCheckbox = new System.Windows.Forms.CheckBox();
			this.label5 = new System.Windows.Forms.Label();
			this.flowLayoutPanel4 = new System.Windows.Forms.FlowLayoutPanel();
			this.button2 = new System.Windows.Forms.Button();
			this.imageJLocationTextBox = new System.Windows.Forms.TextBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.radioButton3 = new System.Windows.Forms.RadioButton();
			this.radioButton2 = new System.Windows.Forms.RadioButton();
			this.radioButton1 = new System.Windows.Forms.RadioButton();
			this.cloneImagesOnApplyCheckBox = new System.Windows.Forms.CheckBox();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.radioButton7 = new System.Windows.Forms.RadioButton();
			this.radioButton8 = new System.Windows.Forms.RadioButton();
			this.radioButton9 = new System.Windows.Forms.RadioButton();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.activityMemLimitUpDown)).BeginInit();
			this.flowLayoutPanel1.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.flowLayoutPanel3.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// checkBox3
			// 
			this.checkBox3.AutoSize = true;
			this.checkBox3.Location = new System.Drawing.Point(1, 2);
			this.checkBox3.Margin = new System.Windows.Forms.Padding(0);
			this.checkBox3.Name = "checkBox3";
			this.checkBox3.Size = new System.Drawing.Size(140, 17);
			this.checkBox3.TabIndex = 16;
			this.checkBox3.Text = "Compress saved images";
			this.checkBox3.UseVisualStyleBackColor = true;
			this.checkBox3.CheckedChanged += new System.EventHandler(this.checkBox3_CheckedChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(5, 325);
			this.label1.Margin = new System.Windows.Forms.Padding(5, 5, 0, 0);
			this.label1.Name = "label1";
			this.label1.Padding = new System.Windows.Forms.Padding(2);
			this.label1.Size = new System.Drawing.Size(255, 17);
			this.label1.TabIndex = 26;
			this.label1.Text = "Large data working folder: (takes effect after restart)";
			// 
			// storagePathTextBox
			// 
			this.storagePathTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.storagePathTextBox.Location = new System.Drawing.Point(31, 3);
			this.storagePathTextBox.Name = "textBox1";
			this.storagePathTextBox.Size = new System.Drawing.Size(251, 20);
			this.storagePathTextBox.TabIndex = 27;
			this.storagePathTextBox.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
			// 
			// button1
			// 
			this.button1.Font = new System.Drawing.Font("Arial Black", 6F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.button1.Location = new System.Drawing.Point(3, 3);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(22, 20);
			this.button1.TabIndex = 28;
			this.button1.Text = "...";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click_1);
			// 
			// delayLoading
			// 
			this.delayLoading.AutoSize = true;
			this.delayLoading.Location = new System.Drawing.Point(3, 0);
			this.delayLoading.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
			this.delayLoading.Name = "delayLoading";
			this.delayLoading.Padding = new System.Windows.Forms.Padding(2);
			this.delayLoading.Size = new System.Drawing.Size(122, 21);
			this.delayLoading.TabIndex = 30;
			this.delayLoading.Text = "On-demand loading";
			this.delayLoading.UseVisualStyleBackColor = true;
			this.delayLoading.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.maximumAllowedLabel2);
			this.groupBox1.Controls.Add(this.maximumExeededLabel2);
			this.groupBox1.Controls.Add(this.label9);
			this.groupBox1.Controls.Add(this.maximumAllowedLabel);
			this.groupBox1.Controls.Add(this.maximumExeededLabel);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.collectFreedMemoryLabel);
			this.groupBox1.Location = new System.Drawing.Point(5, 193);
			this.groupBox1.Margin = new System.Windows.Forms.Padding(5);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(295, 122);
			this.groupBox1.TabIndex = 31;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Database Cache";
			this.groupBox1.Visible = false;
			// 
			// maximumAllowedLabel2
			// 
			this.maximumAllowedLabel2.Location = new System.Drawing.Point(100, 68);
			this.maximumAllowedLabel2.Name = "label7";
			this.maximumAllowedLabel2.Size = new System.Drawing.Size(31, 17);
			this.maximumAllowedLabel2.TabIndex = 21;
			this.maximumAllowedLabel2.Text = "hard";
			this.maximumAllowedLabel2.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// maximumExeededLabel2
			// 
			this.maximumExeededLabel2.Location = new System.Drawing.Point(196, 69);
			this.maximumExeededLabel2.Name = "label8";
			this.maximumExeededLabel2.Size = new System.Drawing.Size(31, 17);
			this.maximumExeededLabel2.TabIndex = 19;
			this.maximumExeededLabel2.Text = "soft";
			this.maximumExeededLabel2.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(6, 69);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(101, 17);
			this.label9.TabIndex = 17;
			this.label9.Text = "Max size (MB):";
			// 
			// maximumAllowedLabel
			// 
			this.maximumAllowedLabel.Location = new System.Drawing.Point(100, 42);
			this.maximumAllowedLabel.Name = "label6";
			this.maximumAllowedLabel.Size = new System.Drawing.Size(31, 17);
			this.maximumAllowedLabel.TabIndex = 16;
			this.maximumAllowedLabel.Text = "hard";
			this.maximumAllowedLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// maximumExeededLabel
			// 
			this.maximumExeededLabel.Location = new System.Drawing.Point(196, 43);
			this.maximumExeededLabel.Name = "label4";
			this.maximumExeededLabel.Size = new System.Drawing.Size(31, 17);
			this.maximumExeededLabel.TabIndex = 14;
			this.maximumExeededLabel.Text = "soft";
			this.maximumExeededLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(6, 42);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(101, 17);
			this.label2.TabIndex = 12;
			this.label2.Text = "Max entries:";
			// 
			// collectFreedMemoryLabel
			// 
			this.collectFreedMemoryLabel.AutoSize = true;
			this.collectFreedMemoryLabel.Location = new System.Drawing.Point(6, 99);
			this.collectFreedMemoryLabel.Name = "label10";
			this.collectFreedMemoryLabel.Size = new System.Drawing.Size(173, 13);
			this.collectFreedMemoryLabel.TabIndex = 22;
			this.collectFreedMemoryLabel.Text = "Force cleanup after removing (MB):";
			this.collectFreedMemoryLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// activityMemLimitUpDown
			// 
			this.activityMemLimitUpDown.Increment = new decimal(new int[] {
            500,
            0,
            0,
            0});
			this.activityMemLimitUpDown.Location = new System.Drawing.Point(124, 0);
			this.activityMemLimitUpDown.Margin = new System.Windows.Forms.Padding(0);
			this.activityMemLimitUpDown.Maximum = new decimal(new int[] {
            2000,
            0,
            0,
            0});
			this.activityMemLimitUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
			this.activityMemLimitUpDown.Name = "numericUpDown6";
			this.activityMemLimitUpDown.Size = new System.Drawing.Size(55, 20);
			this.activityMemLimitUpDown.TabIndex = 33;
			this.activityMemLimitUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.activityMemLimitUpDown.Validated += new System.EventHandler(this.numericUpDown6_Validated);
			// 
			// label3
			// 
			this.label3.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(0, 6);
			this.label3.Margin = new System.Windows.Forms.Padding(0);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(124, 13);
			this.label3.TabIndex = 34;
			this.label3.Text = "Memory usage limit (MB):";
			// 
			// turboSoftMatchTeachingCheckBox
			// 
			this.turboSoftMatchTeachingCheckBox.AutoSize = true;
			this.turboSoftMatchTeachingCheckBox.Location = new System.Drawing.Point(3, 51);
			this.turboSoftMatchTeachingCheckBox.Name = "CheckboxSMTurbo";
			this.turboSoftMatchTeachingCheckBox.Padding = new System.Windows.Forms.Padding(2);
			this.turboSoftMatchTeachingCheckBox.Size = new System.Drawing.Size(179, 21);
			this.turboSoftMatchTeachingCheckBox.TabIndex = 35;
			this.turboSoftMatchTeachingCheckBox.Text = "Enable fast soft-match teaching";
			this.turboSoftMatchTeachingCheckBox.UseVisualStyleBackColor = true;
			this.turboSoftMatchTeachingCheckBox.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.AutoSize = true;
			this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.flowLayoutPanel1.Controls.Add(this.delayLoading);
			this.flowLayoutPanel1.Controls.Add(this.turboSoftMatchTeachingCheckBox);
			this.flowLayoutPanel1.Controls.Add(this.calibrationOnLoadCheckBox);
			this.flowLayoutPanel1.Controls.Add(this.ApplySavedCalibration);
			this.flowLayoutPanel1.Controls.Add(this.createMasksAsImageBitDepth);
			this.flowLayoutPanel1.Controls.Add(this.tableLayoutPanel1);
			this.flowLayoutPanel1.Controls.Add(this.groupBox1);
			this.flowLayoutPanel1.Controls.Add(this.label1);
			this.flowLayoutPanel1.Controls.Add(this.flowLayoutPanel3);
			this.flowLayoutPanel1.Controls.Add(this.defaultCompressionpanel);
			this.flowLayoutPanel1.Controls.Add(this.hideExtremeValuesCheckBox);
			this.flowLayoutPanel1.Controls.Add(this.showChartTooltipCheckBox);
			this.flowLayoutPanel1.Controls.Add(this.excel2003CompatCheckBox);
			this.flowLayoutPanel1.Controls.Add(this.fasterDisplayDefaultsCheckBox);
			this.flowLayoutPanel1.Controls.Add(this.autoSaveStitchedDataCheckBox);
			this.flowLayoutPanel1.Controls.Add(this.saveOldMaskFormatCheckBox);
			this.flowLayoutPanel1.Controls.Add(this.groupBox4);
			this.flowLayoutPanel1.Controls.Add(this.secretShortcutsCheckbox);
			this.flowLayoutPanel1.Controls.Add(this.cloneImagesOnApplyCheckBox);
			this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
			this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Padding = new System.Windows.Forms.Padding(0, 0, 0, 10);
			this.flowLayoutPanel1.Size = new System.Drawing.Size(305, 589);
			this.flowLayoutPanel1.TabIndex = 37;
			// 
			// forceNameAsFileCheckBox
			// 
			this.forceNameAsFileCheckBox.AutoSize = true;
			this.forceNameAsFileCheckBox.Location = new System.Drawing.Point(3, 24);
			this.forceNameAsFileCheckBox.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
			this.forceNameAsFileCheckBox.Name = "checkBox10";
			this.forceNameAsFileCheckBox.Padding = new System.Windows.Forms.Padding(2);
			this.forceNameAsFileCheckBox.Size = new System.Drawing.Size(199, 21);
			this.forceNameAsFileCheckBox.TabIndex = 42;
			this.forceNameAsFileCheckBox.Text = "Always name according to file name";
			this.forceNameAsFileCheckBox.UseVisualStyleBackColor = true;
			this.forceNameAsFileCheckBox.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// calibrationOnLoadCheckBox
			// 
			this.calibrationOnLoadCheckBox.AutoSize = true;
			this.calibrationOnLoadCheckBox.Location = new System.Drawing.Point(3, 78);
			this.calibrationOnLoadCheckBox.Name = "calibrationOnLoadCheckBox";
			this.calibrationOnLoadCheckBox.Padding = new System.Windows.Forms.Padding(2);
			this.calibrationOnLoadCheckBox.Size = new System.Drawing.Size(243, 21);
			this.calibrationOnLoadCheckBox.TabIndex = 53;
			this.calibrationOnLoadCheckBox.Text = "Open calibration settings on load if none exist";
			this.calibrationOnLoadCheckBox.UseVisualStyleBackColor = true;
			this.calibrationOnLoadCheckBox.CheckedChanged += new System.EventHandler(this.LinkedOptionChanged);
			// 
			// ApplySavedCalibration
			// 
			this.ApplySavedCalibration.AutoSize = true;
			this.ApplySavedCalibration.Location = new System.Drawing.Point(3, 105);
			this.ApplySavedCalibration.Name = "ApplySavedCalibration";
			this.ApplySavedCalibration.Padding = new System.Windows.Forms.Padding(2);
			this.ApplySavedCalibration.Size = new System.Drawing.Size(210, 21);
			this.ApplySavedCalibration.TabIndex = 54;
			this.ApplySavedCalibration.Text = "Apply saved calibration to new images";
			this.ApplySavedCalibration.UseVisualStyleBackColor = true;
			this.ApplySavedCalibration.CheckedChanged += new System.EventHandler(this.LinkedOptionChanged);
			// 
			// createMasksAsImageBitDepth
			// 
			this.createMasksAsImageBitDepth.AutoSize = true;
			this.createMasksAsImageBitDepth.Location = new System.Drawing.Point(3, 132);
			this.createMasksAsImageBitDepth.Name = "createMasksAsImageBitDepth";
			this.createMasksAsImageBitDepth.Padding = new System.Windows.Forms.Padding(2);
			this.createMasksAsImageBitDepth.Size = new System.Drawing.Size(207, 21);
			this.createMasksAsImageBitDepth.TabIndex = 48;
			this.createMasksAsImageBitDepth.Text = "Create Masks with Depth From Image";
			this.createMasksAsImageBitDepth.UseVisualStyleBackColor = true;
			this.createMasksAsImageBitDepth.CheckedChanged += new System.EventHandler(this.maskCreationFromImageDepth_CheckedChanged);
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.Controls.Add(this.activityMemLimitUpDown, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.label3, 0, 0);
			this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 159);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 1;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.Size = new System.Drawing.Size(200, 26);
			this.tableLayoutPanel1.TabIndex = 43;
			// 
			// flowLayoutPanel3
			// 
			this.flowLayoutPanel3.AutoSize = true;
			this.flowLayoutPanel3.Controls.Add(this.button1);
			this.flowLayoutPanel3.Controls.Add(this.storagePathTextBox);
			this.flowLayoutPanel3.Location = new System.Drawing.Point(8, 344);
			this.flowLayoutPanel3.Margin = new System.Windows.Forms.Padding(8, 2, 5, 5);
			this.flowLayoutPanel3.Name = "flowLayoutPanel3";
			this.flowLayoutPanel3.Size = new System.Drawing.Size(285, 26);
			this.flowLayoutPanel3.TabIndex = 38;
			// 
			// defaultCompressionpanel
			// 
			this.defaultCompressionpanel.AutoSize = true;
			this.defaultCompressionpanel.Controls.Add(this.checkBox3);
			this.defaultCompressionpanel.Location = new System.Drawing.Point(3, 378);
			this.defaultCompressionpanel.Name = "panel2";
			this.defaultCompressionpanel.Padding = new System.Windows.Forms.Padding(2);
			this.defaultCompressionpanel.Size = new System.Drawing.Size(143, 21);
			this.defaultCompressionpanel.TabIndex = 40;
			// 
			// hideExtremeValuesCheckBox
			// 
			this.hideExtremeValuesCheckBox.AutoSize = true;
			this.hideExtremeValuesCheckBox.Location = new System.Drawing.Point(3, 405);
			this.hideExtremeValuesCheckBox.Name = "checkBox9";
			this.hideExtremeValuesCheckBox.Padding = new System.Windows.Forms.Padding(2);
			this.hideExtremeValuesCheckBox.Size = new System.Drawing.Size(153, 21);
			this.hideExtremeValuesCheckBox.TabIndex = 41;
			this.hideExtremeValuesCheckBox.Text = "Hide extreme chart values";
			this.hideExtremeValuesCheckBox.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// showChartTooltipCheckBox
			// 
			this.showChartTooltipCheckBox.AutoSize = true;
			this.showChartTooltipCheckBox.Location = new System.Drawing.Point(3, 432);
			this.showChartTooltipCheckBox.Name = "checkBox1";
			this.showChartTooltipCheckBox.Padding = new System.Windows.Forms.Padding(2);
			this.showChartTooltipCheckBox.Size = new System.Drawing.Size(211, 21);
			this.showChartTooltipCheckBox.TabIndex = 47;
			this.showChartTooltipCheckBox.Text = "Show chart tooltips outside data series";
			this.showChartTooltipCheckBox.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// excel2003CompatCheckBox
			// 
			this.excel2003CompatCheckBox.AutoSize = true;
			this.excel2003CompatCheckBox.Location = new System.Drawing.Point(3, 459);
			this.excel2003CompatCheckBox.Name = "checkBox_Excel2003Compat";
			this.excel2003CompatCheckBox.Padding = new System.Windows.Forms.Padding(2);
			this.excel2003CompatCheckBox.Size = new System.Drawing.Size(286, 21);
			this.excel2003CompatCheckBox.TabIndex = 49;
			this.excel2003CompatCheckBox.Text = "Create XLS files compatibile with Excel 2003 and older";
			this.excel2003CompatCheckBox.UseVisualStyleBackColor = true;
			this.excel2003CompatCheckBox.CheckedChanged += new System.EventHandler(this.checkBox_Excel2003Compat_CheckedChanged);
			// 
			// fasterDisplayDefaultsCheckBox
			// 
			this.fasterDisplayDefaultsCheckBox.AutoSize = true;
			this.fasterDisplayDefaultsCheckBox.Location = new System.Drawing.Point(3, 483);
			this.fasterDisplayDefaultsCheckBox.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
			this.fasterDisplayDefaultsCheckBox.Name = "checkBox11";
			this.fasterDisplayDefaultsCheckBox.Padding = new System.Windows.Forms.Padding(2);
			this.fasterDisplayDefaultsCheckBox.Size = new System.Drawing.Size(134, 21);
			this.fasterDisplayDefaultsCheckBox.TabIndex = 50;
			this.fasterDisplayDefaultsCheckBox.Text = "Faster display defaults";
			this.fasterDisplayDefaultsCheckBox.UseVisualStyleBackColor = true;
			this.fasterDisplayDefaultsCheckBox.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// autoSaveStitchedDataCheckBox
			// 
			this.autoSaveStitchedDataCheckBox.AutoSize = true;
			this.autoSaveStitchedDataCheckBox.Location = new System.Drawing.Point(3, 507);
			this.autoSaveStitchedDataCheckBox.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
			this.autoSaveStitchedDataCheckBox.Name = "checkBox12";
			this.autoSaveStitchedDataCheckBox.Padding = new System.Windows.Forms.Padding(2);
			this.autoSaveStitchedDataCheckBox.Size = new System.Drawing.Size(139, 21);
			this.autoSaveStitchedDataCheckBox.TabIndex = 51;
			this.autoSaveStitchedDataCheckBox.Text = "Autosave stitched data";
			this.autoSaveStitchedDataCheckBox.UseVisualStyleBackColor = true;
			this.autoSaveStitchedDataCheckBox.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// secretShortcutsCheckbox
			// 
			this.secretShortcutsCheckbox.AutoSize = true;
			this.secretShortcutsCheckbox.Location = new System.Drawing.Point(3, 531);
			this.secretShortcutsCheckbox.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
			this.secretShortcutsCheckbox.Name = "secretShortcutsCheckbox";
			this.secretShortcutsCheckbox.Padding = new System.Windows.Forms.Padding(2);
			this.secretShortcutsCheckbox.Size = new System.Drawing.Size(173, 21);
			this.secretShortcutsCheckbox.TabIndex = 52;
			this.secretShortcutsCheckbox.Text = "Allow access to secret options";
			this.secretShortcutsCheckbox.UseVisualStyleBackColor = true;
			this.secretShortcutsCheckbox.CheckedChanged += new System.EventHandler(this.LinkedOptionChanged);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(5, 380);
			this.label5.Margin = new System.Windows.Forms.Padding(5, 5, 0, 0);
			this.label5.Name = "label5";
			this.label5.Padding = new System.Windows.Forms.Padding(2);
			this.label5.Size = new System.Drawing.Size(100, 17);
			this.label5.TabIndex = 45;
			this.label5.Text = "ImageJ executable";
			// 
			// flowLayoutPanel4
			// 
			this.flowLayoutPanel4.AutoSize = true;
			this.flowLayoutPanel4.Controls.Add(this.button2);
			this.flowLayoutPanel4.Controls.Add(this.imageJLocationTextBox);
			this.flowLayoutPanel4.Location = new System.Drawing.Point(8, 399);
			this.flowLayoutPanel4.Margin = new System.Windows.Forms.Padding(8, 2, 5, 5);
			this.flowLayoutPanel4.Name = "flowLayoutPanel4";
			this.flowLayoutPanel4.Size = new System.Drawing.Size(285, 26);
			this.flowLayoutPanel4.TabIndex = 46;
			// 
			// button2
			// 
			this.button2.Font = new System.Drawing.Font("Arial Black", 6F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.button2.Location = new System.Drawing.Point(3, 3);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(22, 20);
			this.button2.TabIndex = 28;
			this.button2.Text = "...";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// imageJLocationTextBox
			// 
			this.imageJLocationTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.imageJLocationTextBox.Location = new System.Drawing.Point(31, 3);
			this.imageJLocationTextBox.Name = "textBox2";
			this.imageJLocationTextBox.Size = new System.Drawing.Size(251, 20);
			this.imageJLocationTextBox.TabIndex = 27;
			this.imageJLocationTextBox.TextChanged += new System.EventHandler(this.textBox2_TextChanged);
			// 
			// defaultCompressionpanel
			// 
			this.defaultCompressionpanel.AutoSize = true;
			this.defaultCompressionpanel.Controls.Add(this.checkBox3);
			this.defaultCompressionpanel.Location = new System.Drawing.Point(3, 433);
			this.defaultCompressionpanel.Name = "defaultCompressionpanel";
			this.defaultCompressionpanel.Padding = new System.Windows.Forms.Padding(2);
			this.defaultCompressionpanel.Size = new System.Drawing.Size(143, 21);
			this.defaultCompressionpanel.TabIndex = 40;
			// 
			// excel2003CompatCheckBox
			// 
			this.excel2003CompatCheckBox.AutoSize = true;
			this.excel2003CompatCheckBox.Location = new System.Drawing.Point(3, 692);
			this.excel2003CompatCheckBox.Name = "excel2003CompatCheckBox";
			this.excel2003CompatCheckBox.Padding = new System.Windows.Forms.Padding(2);
			this.excel2003CompatCheckBox.Size = new System.Drawing.Size(286, 21);
			this.excel2003CompatCheckBox.TabIndex = 49;
			this.excel2003CompatCheckBox.Text = "Create XLS files compatibile with Excel 2003 and older";
			this.excel2003CompatCheckBox.UseVisualStyleBackColor = true;
			this.excel2003CompatCheckBox.CheckedChanged += new System.EventHandler(this.checkBox_Excel2003Compat_CheckedChanged);
			// 
			// fasterDisplayDefaultsCheckBox
			// 
			this.fasterDisplayDefaultsCheckBox.AutoSize = true;
			this.fasterDisplayDefaultsCheckBox.Location = new System.Drawing.Point(3, 716);
			this.fasterDisplayDefaultsCheckBox.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
			this.fasterDisplayDefaultsCheckBox.Name = "fasterDisplayDefaultsCheckBox";
			this.fasterDisplayDefaultsCheckBox.Padding = new System.Windows.Forms.Padding(2);
			this.fasterDisplayDefaultsCheckBox.Size = new System.Drawing.Size(134, 21);
			this.fasterDisplayDefaultsCheckBox.TabIndex = 50;
			this.fasterDisplayDefaultsCheckBox.Text = "Faster display defaults";
			this.fasterDisplayDefaultsCheckBox.UseVisualStyleBackColor = true;
			this.fasterDisplayDefaultsCheckBox.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// autoSaveStitchedDataCheckBox
			// 
			this.autoSaveStitchedDataCheckBox.AutoSize = true;
			this.autoSaveStitchedDataCheckBox.Location = new System.Drawing.Point(3, 740);
			this.autoSaveStitchedDataCheckBox.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
			this.autoSaveStitchedDataCheckBox.Name = "autoSaveStitchedDataCheckBox";
			this.autoSaveStitchedDataCheckBox.Padding = new System.Windows.Forms.Padding(2);
			this.autoSaveStitchedDataCheckBox.Size = new System.Drawing.Size(139, 21);
			this.autoSaveStitchedDataCheckBox.TabIndex = 51;
			this.autoSaveStitchedDataCheckBox.Text = "Autosave stitched data";
			this.autoSaveStitchedDataCheckBox.UseVisualStyleBackColor = true;
			this.autoSaveStitchedDataCheckBox.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// saveOldMaskFormatCheckBox
			// 
			this.saveOldMaskFormatCheckBox.AutoSize = true;
			this.saveOldMaskFormatCheckBox.Location = new System.Drawing.Point(3, 741);
			this.saveOldMaskFormatCheckBox.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
			this.saveOldMaskFormatCheckBox.Name = "saveOldMaskFormatCheckBox";
			this.saveOldMaskFormatCheckBox.Padding = new System.Windows.Forms.Padding(2);
			this.saveOldMaskFormatCheckBox.Size = new System.Drawing.Size(139, 21);
			this.saveOldMaskFormatCheckBox.Text = "Save old mask format";
			this.saveOldMaskFormatCheckBox.UseVisualStyleBackColor = true;
			this.saveOldMaskFormatCheckBox.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.radioButton7);
			this.groupBox4.Controls.Add(this.radioButton8);
			this.groupBox4.Controls.Add(this.radioButton9);
			this.groupBox4.Location = new System.Drawing.Point(3, 742);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(130, 91);
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Mask compression";
			// 
			// radioButton7
			// 
			this.radioButton7.AutoSize = true;
			this.radioButton7.Location = new System.Drawing.Point(19, 19);
			this.radioButton7.Name = "radioButton7";
			this.radioButton7.Size = new System.Drawing.Size(54, 17);
			this.radioButton7.Text = "High";
			this.radioButton7.UseVisualStyleBackColor = true;
			this.radioButton7.CheckedChanged += new System.EventHandler(this.MaskCompressionCheckedChanged);
			// 
			// radioButton8
			// 
			this.radioButton8.AutoSize = true;
			this.radioButton8.Location = new System.Drawing.Point(19, 42);
			this.radioButton8.Name = "radioButton8";
			this.radioButton8.Size = new System.Drawing.Size(80, 17);
			this.radioButton8.Text = "Low";
			this.radioButton8.UseVisualStyleBackColor = true;
			this.radioButton8.CheckedChanged += new System.EventHandler(this.MaskCompressionCheckedChanged);
			// 
			// radioButton9
			// 
			this.radioButton9.AutoSize = true;
			this.radioButton9.Location = new System.Drawing.Point(19, 65);
			this.radioButton9.Name = "radioButton9";
			this.radioButton9.Size = new System.Drawing.Size(80, 17);
			this.radioButton9.Text = "None";
			this.radioButton9.UseVisualStyleBackColor = true;
			this.radioButton9.CheckedChanged += new System.EventHandler(this.MaskCompressionCheckedChanged);
			// 
			// secretShortcutsCheckbox
			// 
			this.secretShortcutsCheckbox.AutoSize = true;
			this.secretShortcutsCheckbox.Location = new System.Drawing.Point(3, 788);
			this.secretShortcutsCheckbox.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
			this.secretShortcutsCheckbox.Name = "secretShortcutsCheckbox";
			this.secretShortcutsCheckbox.Padding = new System.Windows.Forms.Padding(2);
			this.secretShortcutsCheckbox.Size = new System.Drawing.Size(173, 21);
			this.secretShortcutsCheckbox.TabIndex = 52;
			this.secretShortcutsCheckbox.Text = "Allow access to secret options";
			this.secretShortcutsCheckbox.UseVisualStyleBackColor = true;
			this.secretShortcutsCheckbox.CheckedChanged += new System.EventHandler(this.LinkedOptionChanged);
			// 
			// cloneImagesOnApplyCheckBox
			// 
			this.cloneImagesOnApplyCheckBox.AutoSize = true;
			this.cloneImagesOnApplyCheckBox.Location = new System.Drawing.Point(3, 812);
			this.cloneImagesOnApplyCheckBox.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
			this.cloneImagesOnApplyCheckBox.Name = "cloneImagesOnApplyCheckBox";
			this.cloneImagesOnApplyCheckBox.Padding = new System.Windows.Forms.Padding(2);
			this.cloneImagesOnApplyCheckBox.Size = new System.Drawing.Size(242, 21);
			this.cloneImagesOnApplyCheckBox.TabIndex = 55;
			this.cloneImagesOnApplyCheckBox.Text = "Revert image on recipe apply error or cancel.";
			this.cloneImagesOnApplyCheckBox.UseVisualStyleBackColor = true;
			this.cloneImagesOnApplyCheckBox.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.radioButton3);
			this.groupBox2.Controls.Add(this.radioButton2);
			this.groupBox2.Controls.Add(this.radioButton1);
			this.groupBox2.Location = new System.Drawing.Point(3, 460);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(210, 55);
			this.groupBox2.TabIndex = 44;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Movie compression";
			// 
			// radioButton3
			// 
			this.radioButton3.AutoSize = true;
			this.radioButton3.Location = new System.Drawing.Point(134, 24);
			this.radioButton3.Name = "radioButton3";
			this.radioButton3.Size = new System.Drawing.Size(58, 17);
			this.radioButton3.TabIndex = 2;
			this.radioButton3.TabStop = true;
			this.radioButton3.Text = "Prompt";
			this.radioButton3.UseVisualStyleBackColor = true;
			this.radioButton3.CheckedChanged += new System.EventHandler(this.radioButton3_CheckedChanged);
			// 
			// radioButton2
			// 
			this.radioButton2.AutoSize = true;
			this.radioButton2.Location = new System.Drawing.Point(72, 24);
			this.radioButton2.Name = "radioButton2";
			this.radioButton2.Size = new System.Drawing.Size(51, 17);
			this.radioButton2.TabIndex = 1;
			this.radioButton2.TabStop = true;
			this.radioButton2.Text = "Basic";
			this.radioButton2.UseVisualStyleBackColor = true;
			this.radioButton2.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
			// 
			// radioButton1
			// 
			this.radioButton1.AutoSize = true;
			this.radioButton1.Location = new System.Drawing.Point(12, 24);
			this.radioButton1.Name = "radioButton1";
			this.radioButton1.Size = new System.Drawing.Size(51, 17);
			this.radioButton1.TabIndex = 0;
			this.radioButton1.TabStop = true;
			this.radioButton1.Text = "None";
			this.radioButton1.UseVisualStyleBackColor = true;
			this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
			// 
			// cloneImagesOnApplyCheckBox
			// 
			this.cloneImagesOnApplyCheckBox.AutoSize = true;
			this.cloneImagesOnApplyCheckBox.Location = new System.Drawing.Point(3, 555);
			this.cloneImagesOnApplyCheckBox.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
			this.cloneImagesOnApplyCheckBox.Name = "checkBox2";
			this.cloneImagesOnApplyCheckBox.Padding = new System.Windows.Forms.Padding(2);
			this.cloneImagesOnApplyCheckBox.Size = new System.Drawing.Size(182, 21);
			this.cloneImagesOnApplyCheckBox.TabIndex = 55;
			this.cloneImagesOnApplyCheckBox.Text = "Revert image on recipe apply error or cancel.";
			this.cloneImagesOnApplyCheckBox.UseVisualStyleBackColor = true;
			this.cloneImagesOnApplyCheckBox.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// AdvancedSettingsPanel
			// 
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Controls.Add(this.flowLayoutPanel1);
			this.Name = "AdvancedSettingsPanel";
			this.Size = new System.Drawing.Size(308, 592);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.activityMemLimitUpDown)).EndInit();
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.flowLayoutPanel3.ResumeLayout(false);
			this.flowLayoutPanel3.PerformLayout();
			this.defaultCompressionpanel.ResumeLayout(false);
			this.defaultCompressionpanel.PerformLayout();
			this.flowLayoutPanel4.ResumeLayout(false);
			this.flowLayoutPanel4.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
        }

		private void checkBox_Excel2003Compat_CheckedChanged(object sender, EventArgs e) {
            ControlChanged(excel2003CompatCheckBox);
		}

		private void checkBox3_CheckedChanged(object sender, EventArgs e)
		{
			ControlChanged(defaultCompressionpanel);
		}

        private void maskCreationFromImageDepth_CheckedChanged(object sender, EventArgs e)
        {
			ControlChanged(createMasksAsImageBitDepth);
        }

		private void textBox1_TextChanged(object sender, EventArgs e) {
			ControlChanged(storagePathTextBox);
		}

		private void button1_Click_1(object sender, EventArgs e) {
			string newFolder = MainForm.AskForFolder("Choose a folder on a disk with fast access and several gigabytes of free space.", true);
			if (newFolder != null) {
				storagePathTextBox.Text = newFolder;
			}
		}

		private void button2_Click(object sender, EventArgs e) {
			if (CommonFileDialog.OpenFile("Choose an ImageJ executable", "Executable", new[] { "exe" }, false)) {
				imageJLocationTextBox.Text = CommonFileDialog.OpenFileName;
			}
		}

		private void LinkedOptionChanged(object sender, EventArgs e)
		{
			if (sender is System.Windows.Forms.Control)
				ControlChanged(sender as System.Windows.Forms.Control);
		}

		private void numericUpDown6_Validated(object sender, EventArgs e) {
			ControlChanged(activityMemLimitUpDown);
		}

		private void textBox2_TextChanged(object sender, EventArgs e)
		{
			ControlChanged(imageJLocationTextBox);
		}

        private void checkBox_CheckedChanged(object sender, EventArgs e)
        {
            ControlChanged((CheckBox)sender);
        }

        private void radioButton1_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButton1.Checked)
                ControlChanged(groupBox2);
        }

        private void radioButton2_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButton2.Checked)
                ControlChanged(groupBox2);
        }

        private void radioButton3_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButton3.Checked)
                ControlChanged(groupBox2);
        }

		//One implementation for all three radio buttons
		private void MaskCompressionCheckedChanged(object sender, EventArgs e)
		{
			if (((RadioButton)sender).Checked)
				ControlChanged(groupBox4);
		}

	}
}
