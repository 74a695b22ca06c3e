namespace SVCell.TelmeRen
{
    partial class SegmentationWizardForm
    {
        private System.ComponentModel.IContainer components = null;
        private SegmentationWizard segmentationWizard;

        private void segmentationWizard1_Disposed(object sender, System.EventArgs e)
        {
            if (!segmentationWizard.IsDisposed)
                segmentationWizard.Dispose();
        }

        #region Code to avoid!
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion Code to avoid

        private void InitializeComponent()
        {
            this.segmentationWizard = new SegmentationWizard();
            this.SuspendLayout();
            // 
            // segmentationWizard1
            // 
            this.segmentationWizard.Dock = System.Windows.Forms.DockStyle.Fill;
            this.segmentationWizard.Location = new System.Drawing.Point(0, 0);
            this.segmentationWizard.Name = "segmentationWizard1";
            this.segmentationWizard.Size = new System.Drawing.Size(549, 429);
            this.segmentationWizard.TabIndex = 0;
            // 
            // SegmentationWizardForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(549, 429);
            this.Controls.Add(this.segmentationWizard);
            this.Name = "SegmentationWizardForm";
            this.ShowIcon = false;
            this.Text = "Segmentation Wizard";
            this.ResumeLayout(false);

        }
    }
}
