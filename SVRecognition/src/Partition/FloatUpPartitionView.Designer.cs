namespace ValbeVio.SVRecognition.Partition
{
    partial class FloatUpPartitionView
    {
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.pnlMainLayout = new System.Windows.Forms.TableLayoutPanel();
            this.lblThreshold = new System.Windows.Forms.Label();
            this.lblCellSize = new System.Windows.Forms.Label();
            this.trkThreshold = new ValbeVio.MainGUI.Utility.SingleComboTrackBar();
            this.rngCellSize = new ValbeVio.MainGUI.Utility.ComboRangeBar();
            this.pnlMainLayout.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMainLayout
            // 
            this.pnlMainLayout.ColumnCount = 1;
            this.pnlMainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.pnlMainLayout.Controls.Add(this.trkThreshold, 0, 1);
            this.pnlMainLayout.Controls.Add(this.rngCellSize, 0, 3);
            this.pnlMainLayout.Controls.Add(this.lblThreshold, 0, 0);
            this.pnlMainLayout.Controls.Add(this.lblCellSize, 0, 2);
            this.pnlMainLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMainLayout.Location = new System.Drawing.Point(0, 0);
            this.pnlMainLayout.Name = "pnlMainLayout";
            this.pnlMainLayout.RowCount = 4;
            this.pnlMainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlMainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlMainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlMainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlMainLayout.Size = new System.Drawing.Size(423, 137);
            this.pnlMainLayout.TabIndex = 2;
            // 
            // lblThreshold
            // 
            this.lblThreshold.AutoSize = true;
            this.lblThreshold.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblThreshold.Location = new System.Drawing.Point(3, 0);
            this.lblThreshold.Name = "lblThreshold";
            this.lblThreshold.Size = new System.Drawing.Size(417, 13);
            this.lblThreshold.TabIndex = 2;
            this.lblThreshold.Text = "Threshold:";
            // 
            // lblCellSize
            // 
            this.lblCellSize.AutoSize = true;
            this.lblCellSize.Location = new System.Drawing.Point(3, 54);
            this.lblCellSize.Name = "lblCellSize";
            this.lblCellSize.Size = new System.Drawing.Size(50, 13);
            this.lblCellSize.TabIndex = 3;
            this.lblCellSize.Text = "Cell Size:";
            // 
            // trkThreshold
            // 
            this.trkThreshold.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trkThreshold.Exponent = 1D;
            this.trkThreshold.Location = new System.Drawing.Point(3, 16);
            this.trkThreshold.Maximum = 255;
            this.trkThreshold.Minimum = 0;
            this.trkThreshold.MouseWheelModifierKey = System.Windows.Forms.Keys.None;
            this.trkThreshold.Name = "trkThreshold";
            this.trkThreshold.Size = new System.Drawing.Size(417, 35);
            this.trkThreshold.TabIndex = 0;
            this.trkThreshold.TickFrequency = 0;
            this.trkThreshold.Value = 0;
            this.trkThreshold.ValueChanged += new System.EventHandler(this.trkThreshold_ValueChanged);
            // 
            // rngCellSize
            // 
            this.rngCellSize.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rngCellSize.EnforceLimits = false;
            this.rngCellSize.Location = new System.Drawing.Point(0, 67);
            this.rngCellSize.LowerValue = 0D;
            this.rngCellSize.Margin = new System.Windows.Forms.Padding(0);
            this.rngCellSize.Maximum = 50000D;
            this.rngCellSize.Minimum = 0D;
            this.rngCellSize.Name = "rngCellSize";
            this.rngCellSize.RangeColor = System.Drawing.Color.Black;
            this.rngCellSize.ScaleOrientation = ValbeVio.MainGUI.Utility.TopBottomOrientation.Bottom;
            this.rngCellSize.Size = new System.Drawing.Size(423, 70);
            this.rngCellSize.StepSize = 1D;
            this.rngCellSize.TabIndex = 1;
            this.rngCellSize.TickMarkIntervals = 5;
            this.rngCellSize.UpperValue = 50000D;
            this.rngCellSize.LowerValueChanged += new System.EventHandler(this.rngCellSize_LowerValueChanged);
            this.rngCellSize.UpperValueChanged += new System.EventHandler(this.rngCellSize_UpperValueChanged);
            // 
            // FloatUpPartitionView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlMainLayout);
            this.Name = "FloatUpPartitionView";
            this.Size = new System.Drawing.Size(423, 137);
            this.pnlMainLayout.ResumeLayout(false);
            this.pnlMainLayout.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private ValbeVio.MainGUI.Utility.SingleComboTrackBar trkThreshold;
        private ValbeVio.MainGUI.Utility.ComboRangeBar rngCellSize;
        private System.Windows.Forms.TableLayoutPanel pnlMainLayout;
        private System.Windows.Forms.Label lblThreshold;
        private System.Windows.Forms.Label lblCellSize;
    }
}
