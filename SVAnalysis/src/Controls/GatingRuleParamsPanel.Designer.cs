namespace ValbeVio.SVAnalysis.Controls
{
    partial class GatingRuleParamsPanel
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
            this.andButton = new System.Windows.Forms.RadioButton();
            this.orButton = new System.Windows.Forms.RadioButton();
            this.compoundOpPanel = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.axisPanel = new System.Windows.Forms.Panel();
            this.yAxisCheckBox = new System.Windows.Forms.CheckBox();
            this.xAxisCheckBox = new System.Windows.Forms.CheckBox();
            this.upperValueTextbox = new System.Windows.Forms.TextBox();
            this.measComboBox = new System.Windows.Forms.ComboBox();
            this.criteriaOpComboBox = new System.Windows.Forms.ComboBox();
            this.lowerValueTextbox = new System.Windows.Forms.TextBox();
            this.andLabel = new System.Windows.Forms.Label();
            this.usingTimeFrameCheckBox = new System.Windows.Forms.CheckBox();
            this.specificTimeFrameUpDown = new System.Windows.Forms.NumericUpDown();
            this.compoundOpPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.axisPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.specificTimeFrameUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // andButton
            // 
            this.andButton.AutoSize = true;
            this.andButton.Checked = true;
            this.andButton.Location = new System.Drawing.Point(0, 0);
            this.andButton.Name = "andButton";
            this.andButton.Size = new System.Drawing.Size(44, 17);
            this.andButton.TabIndex = 3;
            this.andButton.TabStop = true;
            this.andButton.Text = "And";
            this.andButton.UseVisualStyleBackColor = true;
            this.andButton.CheckedChanged += new System.EventHandler(this.andButton_CheckedChanged);
            // 
            // orButton
            // 
            this.orButton.AutoSize = true;
            this.orButton.Location = new System.Drawing.Point(0, 19);
            this.orButton.Name = "orButton";
            this.orButton.Size = new System.Drawing.Size(36, 17);
            this.orButton.TabIndex = 4;
            this.orButton.Text = "Or";
            this.orButton.UseVisualStyleBackColor = true;
            this.orButton.Click += new System.EventHandler(this.orButton_Click);
            // 
            // compoundOpPanel
            // 
            this.compoundOpPanel.AutoSize = true;
            this.compoundOpPanel.Controls.Add(this.orButton);
            this.compoundOpPanel.Controls.Add(this.andButton);
            this.compoundOpPanel.Location = new System.Drawing.Point(3, 3);
            this.compoundOpPanel.Name = "compoundOpPanel";
            this.tableLayoutPanel1.SetRowSpan(this.compoundOpPanel, 3);
            this.compoundOpPanel.Size = new System.Drawing.Size(47, 35);
            this.compoundOpPanel.TabIndex = 1;
            this.compoundOpPanel.Visible = false;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 9;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 325F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 11F));
            this.tableLayoutPanel1.Controls.Add(this.axisPanel, 6, 0);
            this.tableLayoutPanel1.Controls.Add(this.compoundOpPanel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.upperValueTextbox, 5, 1);
            this.tableLayoutPanel1.Controls.Add(this.measComboBox, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.criteriaOpComboBox, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.lowerValueTextbox, 3, 1);
            this.tableLayoutPanel1.Controls.Add(this.andLabel, 4, 0);
            this.tableLayoutPanel1.Controls.Add(this.usingTimeFrameCheckBox, 7, 1);
            this.tableLayoutPanel1.Controls.Add(this.specificTimeFrameUpDown, 8, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(1029, 41);
            this.tableLayoutPanel1.TabIndex = 2;
            // 
            // axisPanel
            // 
            this.axisPanel.AutoSize = true;
            this.axisPanel.Controls.Add(this.yAxisCheckBox);
            this.axisPanel.Controls.Add(this.xAxisCheckBox);
            this.axisPanel.Location = new System.Drawing.Point(566, 3);
            this.axisPanel.Name = "axisPanel";
            this.tableLayoutPanel1.SetRowSpan(this.axisPanel, 3);
            this.axisPanel.Size = new System.Drawing.Size(38, 35);
            this.axisPanel.TabIndex = 5;
            // 
            // yAxisCheckBox
            // 
            this.yAxisCheckBox.AutoSize = true;
            this.yAxisCheckBox.Location = new System.Drawing.Point(3, 17);
            this.yAxisCheckBox.Margin = new System.Windows.Forms.Padding(2);
            this.yAxisCheckBox.Name = "yAxisCheckBox";
            this.yAxisCheckBox.Size = new System.Drawing.Size(33, 17);
            this.yAxisCheckBox.TabIndex = 6;
            this.yAxisCheckBox.Text = "Y";
            this.yAxisCheckBox.UseVisualStyleBackColor = true;
            this.yAxisCheckBox.CheckedChanged += new System.EventHandler(this.yAxisCheckBox_CheckedChanged);
            // 
            // xAxisCheckBox
            // 
            this.xAxisCheckBox.AutoSize = true;
            this.xAxisCheckBox.Location = new System.Drawing.Point(3, -1);
            this.xAxisCheckBox.Margin = new System.Windows.Forms.Padding(2);
            this.xAxisCheckBox.Name = "xAxisCheckBox";
            this.xAxisCheckBox.Size = new System.Drawing.Size(33, 17);
            this.xAxisCheckBox.TabIndex = 5;
            this.xAxisCheckBox.Text = "X";
            this.xAxisCheckBox.UseVisualStyleBackColor = true;
            this.xAxisCheckBox.CheckedChanged += new System.EventHandler(this.xAxisCheckBox_CheckedChanged);
            // 
            // upperValueTextbox
            // 
            this.upperValueTextbox.Location = new System.Drawing.Point(510, 9);
            this.upperValueTextbox.Name = "upperValueTextbox";
            this.upperValueTextbox.Size = new System.Drawing.Size(50, 20);
            this.upperValueTextbox.TabIndex = 2;
            this.upperValueTextbox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.upperValueTextbox_KeyDown);
            // 
            // measComboBox
            // 
            this.measComboBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.measComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.measComboBox.DropDownWidth = 400;
            this.measComboBox.FormattingEnabled = true;
            this.measComboBox.Location = new System.Drawing.Point(56, 9);
            this.measComboBox.Name = "measComboBox";
            this.measComboBox.Size = new System.Drawing.Size(234, 21);
            this.measComboBox.TabIndex = 0;
            this.measComboBox.SelectedIndexChanged += new System.EventHandler(this.measComboBox_SelectedIndexChanged);
            // 
            // criteriaOpComboBox
            // 
            this.criteriaOpComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.criteriaOpComboBox.FormattingEnabled = true;
            this.criteriaOpComboBox.Location = new System.Drawing.Point(296, 9);
            this.criteriaOpComboBox.Name = "criteriaOpComboBox";
            this.criteriaOpComboBox.Size = new System.Drawing.Size(121, 21);
            this.criteriaOpComboBox.TabIndex = 1;
            this.criteriaOpComboBox.SelectedIndexChanged += new System.EventHandler(this.criteriaOpComboBox_SelectedIndexChanged_1);
            // 
            // lowerValueTextbox
            // 
            this.lowerValueTextbox.Location = new System.Drawing.Point(423, 9);
            this.lowerValueTextbox.Name = "lowerValueTextbox";
            this.lowerValueTextbox.Size = new System.Drawing.Size(50, 20);
            this.lowerValueTextbox.TabIndex = 2;
            this.lowerValueTextbox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lowerValueTextbox_KeyDown);
            // 
            // andLabel
            // 
            this.andLabel.AutoSize = true;
            this.andLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this.andLabel.Location = new System.Drawing.Point(479, 0);
            this.andLabel.Name = "andLabel";
            this.tableLayoutPanel1.SetRowSpan(this.andLabel, 3);
            this.andLabel.Size = new System.Drawing.Size(25, 41);
            this.andLabel.TabIndex = 3;
            this.andLabel.Text = "and";
            this.andLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // usingTimeFrameCheckBox
            // 
            this.usingTimeFrameCheckBox.AutoSize = true;
            this.usingTimeFrameCheckBox.Dock = System.Windows.Forms.DockStyle.Right;
            this.usingTimeFrameCheckBox.Location = new System.Drawing.Point(610, 9);
            this.usingTimeFrameCheckBox.Name = "usingTimeFrameCheckBox";
            this.usingTimeFrameCheckBox.Padding = new System.Windows.Forms.Padding(3, 3, 2, 3);
            this.usingTimeFrameCheckBox.Size = new System.Drawing.Size(319, 23);
            this.usingTimeFrameCheckBox.TabIndex = 6;
            this.usingTimeFrameCheckBox.Text = "Apply gating to specific time frame (distance from track start):   ";
            this.usingTimeFrameCheckBox.UseVisualStyleBackColor = true;
            this.usingTimeFrameCheckBox.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // specificTimeFrameUpDown
            // 
            this.specificTimeFrameUpDown.Enabled = false;
            this.specificTimeFrameUpDown.Location = new System.Drawing.Point(935, 9);
            this.specificTimeFrameUpDown.Name = "specificTimeFrameUpDown";
            this.specificTimeFrameUpDown.Size = new System.Drawing.Size(71, 20);
            this.specificTimeFrameUpDown.TabIndex = 7;
            this.specificTimeFrameUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // GatingRuleParamsPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "GatingRuleParamsPanel";
            this.Size = new System.Drawing.Size(1029, 41);
            this.compoundOpPanel.ResumeLayout(false);
            this.compoundOpPanel.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.axisPanel.ResumeLayout(false);
            this.axisPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.specificTimeFrameUpDown)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.RadioButton orButton;
        private System.Windows.Forms.RadioButton andButton;
        private System.Windows.Forms.Panel compoundOpPanel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.ComboBox measComboBox;
        private System.Windows.Forms.ComboBox criteriaOpComboBox;
        private System.Windows.Forms.TextBox upperValueTextbox;
        private System.Windows.Forms.Label andLabel;
        private System.Windows.Forms.TextBox lowerValueTextbox;
        private System.Windows.Forms.Panel axisPanel;
        private System.Windows.Forms.CheckBox yAxisCheckBox;
        private System.Windows.Forms.CheckBox xAxisCheckBox;
        public System.Windows.Forms.CheckBox usingTimeFrameCheckBox;
        private System.Windows.Forms.NumericUpDown specificTimeFrameUpDown;
    }
}
