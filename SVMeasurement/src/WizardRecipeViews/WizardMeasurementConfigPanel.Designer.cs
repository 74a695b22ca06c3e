using System.Windows.Forms;

namespace ValbeVio.SVMeasurement.WizardRecipeViews
{
    partial class WizardMeasurementConfigPanel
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
            this.tabStripPanelEx = new DevComponents.DotNetBar.PanelEx();
            this.configTabStrip = new DevComponents.DotNetBar.TabStrip();
            this.optionPanelEx = new DevComponents.DotNetBar.PanelEx();
            this.optionsGroupBox = new System.Windows.Forms.GroupBox();
            this.readOnlyCheckBox = new System.Windows.Forms.CheckBox();
            this.fieldMeasCheckBox = new System.Windows.Forms.CheckBox();
            this.minObjDimNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.doNotPartitionCheckBox = new System.Windows.Forms.CheckBox();
            this.minimumObjectDimensionLabel = new System.Windows.Forms.Label();
            this.saveButton = new System.Windows.Forms.Button();
            this.expandableSplitter1 = new DevComponents.DotNetBar.ExpandableSplitter();
            this.panel1 = new System.Windows.Forms.Panel();
            this.wizardDerivedMeasurementPanel1 = new WizardDerivedMeasurementPanel();
            this.wizardMeasCategoryTreeView1 = new WizardMeasCategoryTreeView();
            this.tabStripPanelEx.SuspendLayout();
            this.optionPanelEx.SuspendLayout();
            this.optionsGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.minObjDimNumericUpDown)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabStripPanelEx
            // 
            this.tabStripPanelEx.CanvasColor = System.Drawing.SystemColors.Control;
            this.tabStripPanelEx.Controls.Add(this.configTabStrip);
            this.tabStripPanelEx.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.tabStripPanelEx.Location = new System.Drawing.Point(0, 247);
            this.tabStripPanelEx.Name = "tabStripPanelEx";
            this.tabStripPanelEx.Size = new System.Drawing.Size(662, 26);
            this.tabStripPanelEx.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.tabStripPanelEx.Style.BackColor1.Color = System.Drawing.SystemColors.ControlLight;
            this.tabStripPanelEx.Style.BackColor2.Color = System.Drawing.SystemColors.ControlLight;
            this.tabStripPanelEx.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.tabStripPanelEx.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.tabStripPanelEx.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.tabStripPanelEx.Style.GradientAngle = 90;
            this.tabStripPanelEx.TabIndex = 3;
            // 
            // configTabStrip
            // 
            this.configTabStrip.CanReorderTabs = false;
            this.configTabStrip.CloseButtonVisible = false;
            // 
            // 
            // 
            this.configTabStrip.ColorScheme.TabBackground = System.Drawing.SystemColors.ControlLight;
            this.configTabStrip.ColorScheme.TabBackground2 = System.Drawing.SystemColors.ControlLight;
            this.configTabStrip.ColorScheme.TabItemBackground = System.Drawing.SystemColors.Highlight;
            this.configTabStrip.ColorScheme.TabItemBackground2 = System.Drawing.Color.White;
            this.configTabStrip.ColorScheme.TabItemBorder = System.Drawing.SystemColors.ControlDark;
            this.configTabStrip.ColorScheme.TabItemBorderDark = System.Drawing.SystemColors.ControlDarkDark;
            this.configTabStrip.ColorScheme.TabItemBorderLight = System.Drawing.SystemColors.ControlLight;
            this.configTabStrip.ColorScheme.TabItemHotBackground = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(247)))), ((int)(((byte)(222)))));
            this.configTabStrip.ColorScheme.TabItemHotBackground2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(207)))), ((int)(((byte)(139)))));
            this.configTabStrip.ColorScheme.TabItemHotBorder = System.Drawing.SystemColors.ControlDark;
            this.configTabStrip.ColorScheme.TabItemHotBorderDark = System.Drawing.SystemColors.ControlDarkDark;
            this.configTabStrip.ColorScheme.TabItemHotBorderLight = System.Drawing.SystemColors.ControlLight;
            this.configTabStrip.ColorScheme.TabItemSelectedBackground = System.Drawing.SystemColors.ControlLightLight;
            this.configTabStrip.ColorScheme.TabItemSelectedBackground2 = System.Drawing.SystemColors.Control;
            this.configTabStrip.ColorScheme.TabItemSelectedBorder = System.Drawing.SystemColors.ControlDark;
            this.configTabStrip.ColorScheme.TabItemSelectedBorderDark = System.Drawing.SystemColors.ControlDarkDark;
            this.configTabStrip.ColorScheme.TabItemSelectedBorderLight = System.Drawing.SystemColors.ControlLight;
            this.configTabStrip.ColorScheme.TabPanelBackground = System.Drawing.SystemColors.ControlLight;
            this.configTabStrip.ColorScheme.TabPanelBackground2 = System.Drawing.SystemColors.ControlLight;
            this.configTabStrip.Dock = System.Windows.Forms.DockStyle.Fill;
            this.configTabStrip.Location = new System.Drawing.Point(0, 0);
            this.configTabStrip.Name = "configTabStrip";
            this.configTabStrip.SelectedTab = null;
            this.configTabStrip.SelectedTabFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.configTabStrip.ShowFocusRectangle = false;
            this.configTabStrip.Size = new System.Drawing.Size(662, 26);
            this.configTabStrip.Style = DevComponents.DotNetBar.eTabStripStyle.SimulatedTheme;
            this.configTabStrip.TabIndex = 0;
            this.configTabStrip.TabLayoutType = DevComponents.DotNetBar.eTabLayoutType.FitContainer;
            this.configTabStrip.SelectedTabChanged += new DevComponents.DotNetBar.TabStrip.SelectedTabChangedEventHandler(this.configTabStrip_SelectedTabChanged);
            // 
            // optionPanelEx
            // 
            this.optionPanelEx.CanvasColor = System.Drawing.SystemColors.Control;
            this.optionPanelEx.Controls.Add(this.optionsGroupBox);
            this.optionPanelEx.Controls.Add(this.saveButton);
            this.optionPanelEx.Dock = System.Windows.Forms.DockStyle.Right;
            this.optionPanelEx.Location = new System.Drawing.Point(412, 0);
            this.optionPanelEx.Name = "optionPanelEx";
            this.optionPanelEx.Size = new System.Drawing.Size(250, 247);
            this.optionPanelEx.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.optionPanelEx.Style.BackColor1.Color = System.Drawing.SystemColors.ControlLight;
            this.optionPanelEx.Style.BackColor2.Color = System.Drawing.SystemColors.ControlLight;
            this.optionPanelEx.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.optionPanelEx.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.optionPanelEx.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.optionPanelEx.Style.GradientAngle = 90;
            this.optionPanelEx.TabIndex = 4;
            // 
            // optionsGroupBox
            // 
            this.optionsGroupBox.Controls.Add(this.readOnlyCheckBox);
            this.optionsGroupBox.Controls.Add(this.fieldMeasCheckBox);
            this.optionsGroupBox.Controls.Add(this.minObjDimNumericUpDown);
            this.optionsGroupBox.Controls.Add(this.doNotPartitionCheckBox);
            this.optionsGroupBox.Controls.Add(this.minimumObjectDimensionLabel);
            this.optionsGroupBox.Location = new System.Drawing.Point(6, 3);
            this.optionsGroupBox.Name = "optionsGroupBox";
            this.optionsGroupBox.Size = new System.Drawing.Size(240, 123);
            this.optionsGroupBox.TabIndex = 6;
            this.optionsGroupBox.TabStop = false;
            this.optionsGroupBox.Text = " Options ";
            // 
            // readOnlyCheckBox
            // 
            this.readOnlyCheckBox.AutoSize = true;
            this.readOnlyCheckBox.Location = new System.Drawing.Point(8, 19);
            this.readOnlyCheckBox.Name = "readOnlyCheckBox";
            this.readOnlyCheckBox.Size = new System.Drawing.Size(74, 17);
            this.readOnlyCheckBox.TabIndex = 4;
            this.readOnlyCheckBox.Text = "Read only";
            this.readOnlyCheckBox.UseVisualStyleBackColor = true;
            this.readOnlyCheckBox.CheckedChanged += new System.EventHandler(this.readOnlyCheckBox_CheckedChanged);
            // 
            // fieldMeasCheckBox
            // 
            this.fieldMeasCheckBox.AutoSize = true;
            this.fieldMeasCheckBox.Location = new System.Drawing.Point(8, 42);
            this.fieldMeasCheckBox.Name = "fieldMeasCheckBox";
            this.fieldMeasCheckBox.Size = new System.Drawing.Size(115, 17);
            this.fieldMeasCheckBox.TabIndex = 5;
            this.fieldMeasCheckBox.Text = "Field Measurement";
            this.fieldMeasCheckBox.UseVisualStyleBackColor = true;
            this.fieldMeasCheckBox.CheckedChanged += new System.EventHandler(this.fieldMeasCheckBox_CheckedChanged);
            // 
            // minObjDimNumericUpDown
            // 
            this.minObjDimNumericUpDown.Location = new System.Drawing.Point(144, 89);
            this.minObjDimNumericUpDown.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.minObjDimNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.minObjDimNumericUpDown.Name = "minObjDimNumericUpDown";
            this.minObjDimNumericUpDown.Size = new System.Drawing.Size(56, 20);
            this.minObjDimNumericUpDown.TabIndex = 1;
            this.minObjDimNumericUpDown.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.minObjDimNumericUpDown.ValueChanged += new System.EventHandler(this.minObjDimNumericUpDown_ValueChanged);
            // 
            // doNotPartitionCheckBox
            // 
            this.doNotPartitionCheckBox.AutoSize = true;
            this.doNotPartitionCheckBox.Location = new System.Drawing.Point(8, 65);
            this.doNotPartitionCheckBox.Name = "doNotPartitionCheckBox";
            this.doNotPartitionCheckBox.Size = new System.Drawing.Size(192, 17);
            this.doNotPartitionCheckBox.TabIndex = 2;
            this.doNotPartitionCheckBox.Text = "Do not partition segmentation mask";
            this.doNotPartitionCheckBox.UseVisualStyleBackColor = true;
            this.doNotPartitionCheckBox.CheckedChanged += new System.EventHandler(this.doNotPartitionCheckBox_CheckedChanged);
            // 
            // minimumObjectDimensionLabel
            // 
            this.minimumObjectDimensionLabel.AutoSize = true;
            this.minimumObjectDimensionLabel.Location = new System.Drawing.Point(6, 94);
            this.minimumObjectDimensionLabel.Name = "minimumObjectDimensionLabel";
            this.minimumObjectDimensionLabel.Size = new System.Drawing.Size(130, 13);
            this.minimumObjectDimensionLabel.TabIndex = 0;
            this.minimumObjectDimensionLabel.Text = "Minimum object dimension";
            // 
            // saveButton
            // 
            this.saveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.saveButton.Location = new System.Drawing.Point(89, 218);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(75, 23);
            this.saveButton.TabIndex = 3;
            this.saveButton.Text = "Save";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // expandableSplitter1
            // 
            this.expandableSplitter1.BackColor2 = System.Drawing.SystemColors.ControlDarkDark;
            this.expandableSplitter1.BackColor2SchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.expandableSplitter1.BackColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground;
            this.expandableSplitter1.Dock = System.Windows.Forms.DockStyle.Right;
            this.expandableSplitter1.ExpandableControl = this.optionPanelEx;
            this.expandableSplitter1.ExpandFillColor = System.Drawing.SystemColors.ControlDarkDark;
            this.expandableSplitter1.ExpandFillColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.expandableSplitter1.ExpandLineColor = System.Drawing.SystemColors.ControlText;
            this.expandableSplitter1.ExpandLineColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
            this.expandableSplitter1.GripDarkColor = System.Drawing.SystemColors.ControlText;
            this.expandableSplitter1.GripDarkColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
            this.expandableSplitter1.GripLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(252)))), ((int)(((byte)(252)))), ((int)(((byte)(252)))));
            this.expandableSplitter1.GripLightColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground;
            this.expandableSplitter1.HotBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(163)))), ((int)(((byte)(209)))), ((int)(((byte)(255)))));
            this.expandableSplitter1.HotBackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(244)))), ((int)(((byte)(255)))));
            this.expandableSplitter1.HotBackColor2SchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedBackground2;
            this.expandableSplitter1.HotBackColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedBackground;
            this.expandableSplitter1.HotExpandFillColor = System.Drawing.SystemColors.ControlDarkDark;
            this.expandableSplitter1.HotExpandFillColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.expandableSplitter1.HotExpandLineColor = System.Drawing.SystemColors.ControlText;
            this.expandableSplitter1.HotExpandLineColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
            this.expandableSplitter1.HotGripDarkColor = System.Drawing.SystemColors.ControlDarkDark;
            this.expandableSplitter1.HotGripDarkColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.expandableSplitter1.HotGripLightColor = System.Drawing.Color.FromArgb(((int)(((byte)(252)))), ((int)(((byte)(252)))), ((int)(((byte)(252)))));
            this.expandableSplitter1.HotGripLightColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground;
            this.expandableSplitter1.Location = new System.Drawing.Point(409, 0);
            this.expandableSplitter1.Name = "expandableSplitter1";
            this.expandableSplitter1.Size = new System.Drawing.Size(3, 247);
            this.expandableSplitter1.TabIndex = 5;
            this.expandableSplitter1.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.wizardDerivedMeasurementPanel1);
            this.panel1.Controls.Add(this.wizardMeasCategoryTreeView1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(409, 247);
            this.panel1.TabIndex = 7;
            // 
            // wizardDerivedMeasurementPanel1
            // 
            this.wizardDerivedMeasurementPanel1.IsReadOnly = false;
            this.wizardDerivedMeasurementPanel1.Location = new System.Drawing.Point(111, 68);
            this.wizardDerivedMeasurementPanel1.Name = "wizardDerivedMeasurementPanel1";
            this.wizardDerivedMeasurementPanel1.Size = new System.Drawing.Size(225, 143);
            this.wizardDerivedMeasurementPanel1.TabIndex = 7;
            // 
            // wizardMeasCategoryTreeView1
            // 
            this.wizardMeasCategoryTreeView1.IsReadOnly = false;
            this.wizardMeasCategoryTreeView1.Location = new System.Drawing.Point(22, 20);
            this.wizardMeasCategoryTreeView1.Name = "wizardMeasCategoryTreeView1";
            this.wizardMeasCategoryTreeView1.Size = new System.Drawing.Size(207, 123);
            this.wizardMeasCategoryTreeView1.TabIndex = 6;
            // 
            // WizardMeasurementConfigPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.expandableSplitter1);
            this.Controls.Add(this.optionPanelEx);
            this.Controls.Add(this.tabStripPanelEx);
            this.Name = "WizardMeasurementConfigPanel";
            this.Size = new System.Drawing.Size(662, 273);
            this.tabStripPanelEx.ResumeLayout(false);
            this.optionPanelEx.ResumeLayout(false);
            this.optionsGroupBox.ResumeLayout(false);
            this.optionsGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.minObjDimNumericUpDown)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private WizardMeasCategoryTreeView wizardMeasCategoryTreeView1;
        private Label minimumObjectDimensionLabel;
        private NumericUpDown minObjDimNumericUpDown;
        private CheckBox doNotPartitionCheckBox;
        private Button saveButton;

        private DevComponents.DotNetBar.PanelEx tabStripPanelEx;
        private DevComponents.DotNetBar.TabStrip configTabStrip;

        private DevComponents.DotNetBar.PanelEx optionPanelEx;
        private CheckBox fieldMeasCheckBox;
        private CheckBox readOnlyCheckBox;
        private GroupBox optionsGroupBox;
        private DevComponents.DotNetBar.ExpandableSplitter expandableSplitter1;

        private Panel panel1;
        private WizardDerivedMeasurementPanel wizardDerivedMeasurementPanel1;
    }
}
