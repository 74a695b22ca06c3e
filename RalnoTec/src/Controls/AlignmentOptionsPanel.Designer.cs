namespace ValbeVio.RalnoTec.Controls
{
    partial class AlignmentOptionsPanel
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
            this.stepSizeSingleComboTrackBar = new ValbeVio.MainGUI.Utility.SingleComboTrackBar();
            this.stepSizeLabel = new System.Windows.Forms.Label();
            this.maxShiftCheckBox = new System.Windows.Forms.CheckBox();
            this.maxShiftSingleComboTrackBar = new ValbeVio.MainGUI.Utility.SingleComboTrackBar();
            this.SuspendLayout();
            // 
            // stepSizeSingleComboTrackBar
            // 
            this.stepSizeSingleComboTrackBar.Exponent = 1D;
            this.stepSizeSingleComboTrackBar.Location = new System.Drawing.Point(0, 22);
            this.stepSizeSingleComboTrackBar.Maximum = 100;
            this.stepSizeSingleComboTrackBar.Minimum = 1;
            this.stepSizeSingleComboTrackBar.MouseWheelModifierKey = System.Windows.Forms.Keys.None;
            this.stepSizeSingleComboTrackBar.Name = "stepSizeSingleComboTrackBar";
            this.stepSizeSingleComboTrackBar.Size = new System.Drawing.Size(182, 35);
            this.stepSizeSingleComboTrackBar.TabIndex = 0;
            this.stepSizeSingleComboTrackBar.TickFrequency = 0;
            this.stepSizeSingleComboTrackBar.Value = 1;
            // 
            // stepSizeLabel
            // 
            this.stepSizeLabel.AutoSize = true;
            this.stepSizeLabel.Location = new System.Drawing.Point(3, 5);
            this.stepSizeLabel.Name = "stepSizeLabel";
            this.stepSizeLabel.Size = new System.Drawing.Size(50, 13);
            this.stepSizeLabel.TabIndex = 1;
            this.stepSizeLabel.Text = "Step size";
            // 
            // maxShiftCheckBox
            // 
            this.maxShiftCheckBox.AutoSize = true;
            this.maxShiftCheckBox.Location = new System.Drawing.Point(6, 55);
            this.maxShiftCheckBox.Name = "maxShiftCheckBox";
            this.maxShiftCheckBox.Size = new System.Drawing.Size(176, 17);
            this.maxShiftCheckBox.TabIndex = 2;
            this.maxShiftCheckBox.Text = "Max frame-to-frame shift amount";
            this.maxShiftCheckBox.UseVisualStyleBackColor = true;
            this.maxShiftCheckBox.CheckedChanged += new System.EventHandler(this.maxShiftCheckBox_CheckedChanged);
            // 
            // maxShiftSingleComboTrackBar
            // 
            this.maxShiftSingleComboTrackBar.Exponent = 1D;
            this.maxShiftSingleComboTrackBar.Location = new System.Drawing.Point(0, 73);
            this.maxShiftSingleComboTrackBar.Maximum = 999;
            this.maxShiftSingleComboTrackBar.Minimum = 1;
            this.maxShiftSingleComboTrackBar.MouseWheelModifierKey = System.Windows.Forms.Keys.None;
            this.maxShiftSingleComboTrackBar.Name = "maxShiftSingleComboTrackBar";
            this.maxShiftSingleComboTrackBar.Size = new System.Drawing.Size(182, 35);
            this.maxShiftSingleComboTrackBar.TabIndex = 3;
            this.maxShiftSingleComboTrackBar.TickFrequency = 0;
            this.maxShiftSingleComboTrackBar.Value = 1;
            // 
            // AlignmentOptionsPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.maxShiftSingleComboTrackBar);
            this.Controls.Add(this.maxShiftCheckBox);
            this.Controls.Add(this.stepSizeLabel);
            this.Controls.Add(this.stepSizeSingleComboTrackBar);
            this.Name = "AlignmentOptionsPanel";
            this.Size = new System.Drawing.Size(196, 111);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private MainGUI.Utility.SingleComboTrackBar stepSizeSingleComboTrackBar;
        private System.Windows.Forms.Label stepSizeLabel;
        private System.Windows.Forms.CheckBox maxShiftCheckBox;
        private MainGUI.Utility.SingleComboTrackBar maxShiftSingleComboTrackBar;
    }
}
