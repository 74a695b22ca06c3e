namespace ValbeVio.SVEnhancement.Controls.InputControls {
    partial class FloatInputControl {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.controlPanel = new System.Windows.Forms.TableLayoutPanel();
            this.parameterizedControl = new System.Windows.Forms.CheckBox();
            this.valueLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.variableNameBox = new System.Windows.Forms.ComboBox();
            this.seperatorLabel = new System.Windows.Forms.Label();
            this.parameterNameLabel = new System.Windows.Forms.Label();
            this.valueBar = new ValbeVio.MainGUI.Utility.FloatComboTrackBar();
            this.controlPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // controlPanel
            // 
            this.controlPanel.AutoSize = true;
            this.controlPanel.ColumnCount = 4;
            this.controlPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.controlPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.controlPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 80F));
            this.controlPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 3F));
            this.controlPanel.Controls.Add(this.parameterizedControl, 0, 1);
            this.controlPanel.Controls.Add(this.valueLayoutPanel, 0, 0);
            this.controlPanel.Controls.Add(this.variableNameBox, 1, 1);
            this.controlPanel.Controls.Add(this.seperatorLabel, 0, 2);
            this.controlPanel.Controls.Add(this.parameterNameLabel, 1, 0);
            this.controlPanel.Controls.Add(this.valueBar, 2, 1);
            this.controlPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.controlPanel.Location = new System.Drawing.Point(0, 0);
            this.controlPanel.Name = "controlPanel";
            this.controlPanel.RowCount = 3;
            this.controlPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.controlPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.controlPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 1F));
            this.controlPanel.Size = new System.Drawing.Size(189, 46);
            this.controlPanel.TabIndex = 0;
            // 
            // parameterizedControl
            // 
            this.parameterizedControl.AutoSize = true;
            this.parameterizedControl.Location = new System.Drawing.Point(3, 16);
            this.parameterizedControl.Name = "parameterizedControl";
            this.parameterizedControl.Size = new System.Drawing.Size(15, 14);
            this.parameterizedControl.TabIndex = 3;
            this.parameterizedControl.UseVisualStyleBackColor = true;
            // 
            // valueLayoutPanel
            // 
            this.valueLayoutPanel.AutoSize = true;
            this.valueLayoutPanel.ColumnCount = 2;
            this.valueLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.valueLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.valueLayoutPanel.Location = new System.Drawing.Point(3, 3);
            this.valueLayoutPanel.Name = "valueLayoutPanel";
            this.valueLayoutPanel.RowCount = 1;
            this.valueLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.valueLayoutPanel.Size = new System.Drawing.Size(0, 0);
            this.valueLayoutPanel.TabIndex = 2;
            // 
            // variableNameBox
            // 
            this.variableNameBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.variableNameBox.FormattingEnabled = true;
            this.variableNameBox.Location = new System.Drawing.Point(24, 16);
            this.variableNameBox.Name = "variableNameBox";
            this.variableNameBox.Size = new System.Drawing.Size(27, 21);
            this.variableNameBox.TabIndex = 4;
            this.variableNameBox.DropDown += new System.EventHandler(this.HandleVariableListOpened);
            this.variableNameBox.SelectedValueChanged += new System.EventHandler(this.HandleVariableSelected);
            this.variableNameBox.TextChanged += new System.EventHandler(this.HandleVariableChanged);
            this.variableNameBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.HandleVariableNameKeyDown);
            // 
            // seperatorLabel
            // 
            this.seperatorLabel.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.controlPanel.SetColumnSpan(this.seperatorLabel, 3);
            this.seperatorLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.seperatorLabel.Location = new System.Drawing.Point(3, 40);
            this.seperatorLabel.Name = "seperatorLabel";
            this.seperatorLabel.Size = new System.Drawing.Size(180, 1);
            this.seperatorLabel.TabIndex = 6;
            // 
            // parameterNameLabel
            // 
            this.parameterNameLabel.AutoSize = true;
            this.controlPanel.SetColumnSpan(this.parameterNameLabel, 2);
            this.parameterNameLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.parameterNameLabel.Location = new System.Drawing.Point(24, 0);
            this.parameterNameLabel.Name = "parameterNameLabel";
            this.parameterNameLabel.Size = new System.Drawing.Size(159, 13);
            this.parameterNameLabel.TabIndex = 7;
            this.parameterNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // valueBar
            // 
            this.valueBar.Dock = System.Windows.Forms.DockStyle.Top;
            this.valueBar.Exponent = 1D;
            this.valueBar.Increment = 1F;
            this.valueBar.Location = new System.Drawing.Point(57, 16);
            this.valueBar.Maximum = 1F;
            this.valueBar.Minimum = 0F;
            this.valueBar.Name = "valueBar";
            this.valueBar.Size = new System.Drawing.Size(126, 21);
            this.valueBar.TabIndex = 8;
            this.valueBar.Value = 0F;
            this.valueBar.ValueUpDownBoxIncrement = 1F;
            // 
            // FloatInputControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.controlPanel);
            this.Name = "FloatInputControl";
            this.Size = new System.Drawing.Size(189, 46);
            this.controlPanel.ResumeLayout(false);
            this.controlPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel controlPanel;
        private System.Windows.Forms.TableLayoutPanel valueLayoutPanel;
        private System.Windows.Forms.CheckBox parameterizedControl;
        private System.Windows.Forms.ComboBox variableNameBox;
        private System.Windows.Forms.Label seperatorLabel;
        private System.Windows.Forms.Label parameterNameLabel;
        private ValbeVio.MainGUI.Utility.FloatComboTrackBar valueBar;
    }
}
