namespace SVCell.CyriRex.Views
{
    partial class RTreeParameterControl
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
            this.allowMeasSelectionCheckbox = new System.Windows.Forms.CheckBox();
            this.maxTreeDepthGroupBox = new System.Windows.Forms.GroupBox();
            this.maxTreeDepthTrackBar = new ValbeVio.MainGUI.Utility.SingleComboTrackBar();
            this.allowOneSamplePerNodeCheckBox = new System.Windows.Forms.CheckBox();
            this.maxTreeDepthGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // allowMeasSelectionCheckbox
            // 
            this.allowMeasSelectionCheckbox.AutoSize = true;
            this.allowMeasSelectionCheckbox.Location = new System.Drawing.Point(16, 66);
            this.allowMeasSelectionCheckbox.Name = "allowMeasSelectionCheckbox";
            this.allowMeasSelectionCheckbox.Size = new System.Drawing.Size(165, 17);
            this.allowMeasSelectionCheckbox.TabIndex = 2;
            this.allowMeasSelectionCheckbox.Text = "Allow Measurement Selection";
            this.allowMeasSelectionCheckbox.UseVisualStyleBackColor = true;
            this.allowMeasSelectionCheckbox.CheckedChanged += new System.EventHandler(this.allowMeasSelectionCheckbox_CheckedChanged);
            // 
            // maxTreeDepthGroupBox
            // 
            this.maxTreeDepthGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.maxTreeDepthGroupBox.Controls.Add(this.maxTreeDepthTrackBar);
            this.maxTreeDepthGroupBox.Location = new System.Drawing.Point(3, 3);
            this.maxTreeDepthGroupBox.Name = "maxTreeDepthGroupBox";
            this.maxTreeDepthGroupBox.Size = new System.Drawing.Size(186, 57);
            this.maxTreeDepthGroupBox.TabIndex = 3;
            this.maxTreeDepthGroupBox.TabStop = false;
            this.maxTreeDepthGroupBox.Text = " Maximum Tree Depth ";
            // 
            // maxTreeDepthTrackBar
            // 
            this.maxTreeDepthTrackBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.maxTreeDepthTrackBar.Exponent = 1D;
            this.maxTreeDepthTrackBar.Location = new System.Drawing.Point(3, 16);
            this.maxTreeDepthTrackBar.Maximum = 20;
            this.maxTreeDepthTrackBar.Minimum = 2;
            this.maxTreeDepthTrackBar.MouseWheelModifierKey = System.Windows.Forms.Keys.None;
            this.maxTreeDepthTrackBar.Name = "maxTreeDepthTrackBar";
            this.maxTreeDepthTrackBar.Size = new System.Drawing.Size(177, 35);
            this.maxTreeDepthTrackBar.TabIndex = 0;
            this.maxTreeDepthTrackBar.TickFrequency = 1;
            this.maxTreeDepthTrackBar.Value = 2;
            // 
            // allowOneSamplePerNodeCheckBox
            // 
            this.allowOneSamplePerNodeCheckBox.AutoSize = true;
            this.allowOneSamplePerNodeCheckBox.Location = new System.Drawing.Point(16, 89);
            this.allowOneSamplePerNodeCheckBox.Name = "allowOneSamplePerNodeCheckBox";
            this.allowOneSamplePerNodeCheckBox.Size = new System.Drawing.Size(157, 17);
            this.allowOneSamplePerNodeCheckBox.TabIndex = 4;
            this.allowOneSamplePerNodeCheckBox.Text = "Allow One Sample per Node";
            this.allowOneSamplePerNodeCheckBox.UseVisualStyleBackColor = true;
            // 
            // RTreeParameterControl
            // 
            this.AutoSize = true;
            this.Controls.Add(this.allowOneSamplePerNodeCheckBox);
            this.Controls.Add(this.maxTreeDepthGroupBox);
            this.Controls.Add(this.allowMeasSelectionCheckbox);
            this.Name = "RTreeParameterControl";
            this.Size = new System.Drawing.Size(196, 121);
            this.maxTreeDepthGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private ValbeVio.MainGUI.Utility.SingleComboTrackBar maxTreeDepthTrackBar;
        private System.Windows.Forms.CheckBox allowMeasSelectionCheckbox;
        private System.Windows.Forms.GroupBox maxTreeDepthGroupBox;
        private System.Windows.Forms.CheckBox allowOneSamplePerNodeCheckBox;
    }
}
