using System.Collections.Generic;
using System.Windows.Forms;
using ValbeVio.MainGUI.Views.Imaging;
using System.Drawing;

namespace ValbeVio.SVRecognition.Partition
{
    partial class PartitionRegionsPanel
    {
        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PartitionControlPanel));
            this.pnlMain = new System.Windows.Forms.Panel();
            this.tsRegionButtons = new System.Windows.Forms.ToolStrip();
            this.pointerButton = new System.Windows.Forms.ToolStripButton();
            this.cutRegionButton = new System.Windows.Forms.ToolStripButton();
            this.keepRegionButton = new System.Windows.Forms.ToolStripButton();
            // 
            // pnlMain
            // 
            this.pnlMain.Controls.Add(this.tsRegionButtons);
            this.pnlMain.Location = new System.Drawing.Point(15, 19);
            this.pnlMain.Size = new System.Drawing.Size(82, 31);
            // 
            // tsRegionButtons
            // 
            this.tsRegionButtons.BackColor = System.Drawing.Color.Transparent;
            this.tsRegionButtons.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.tsRegionButtons.Dock = System.Windows.Forms.DockStyle.None;
            this.tsRegionButtons.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.tsRegionButtons.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.tsRegionButtons.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.pointerButton,
            this.cutRegionButton,
            this.keepRegionButton});
            this.tsRegionButtons.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.tsRegionButtons.Location = new System.Drawing.Point(0, 0);
            this.tsRegionButtons.Size = new System.Drawing.Size(82, 31);
            // 
            // pointerButton
            // 
            this.pointerButton.CheckOnClick = true;
            this.pointerButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.pointerButton.Image = ((System.Drawing.Image)(resources.GetObject("pointerButton.Image")));
            this.pointerButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.pointerButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.pointerButton.Margin = new System.Windows.Forms.Padding(0, 1, -1, 2);
            this.pointerButton.Size = new System.Drawing.Size(28, 28);
            this.pointerButton.ToolTipText = "Pointer";
            // 
            // cutRegionButton
            // 
            this.cutRegionButton.CheckOnClick = true;
            this.cutRegionButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cutRegionButton.Image = ((System.Drawing.Image)(resources.GetObject("cutRegionButton.Image")));
            this.cutRegionButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cutRegionButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cutRegionButton.Size = new System.Drawing.Size(27, 28);
            this.cutRegionButton.ToolTipText = "Draw regions to be cut";
            // 
            // keepRegionButton
            // 
            this.keepRegionButton.CheckOnClick = true;
            this.keepRegionButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.keepRegionButton.Image = ((System.Drawing.Image)(resources.GetObject("keepRegionButton.Image")));
            this.keepRegionButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.keepRegionButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.keepRegionButton.Size = new System.Drawing.Size(27, 28);
            this.keepRegionButton.ToolTipText = "Draw regions to keep";
            // 
            // PartitionControlPanel
            // 
            this.Controls.Add(this.pnlMain);
            this.Name = "PartitionControlPanel";
            this.Size = new System.Drawing.Size(250, 100);
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.tsRegionButtons.ResumeLayout(false);
            this.tsRegionButtons.PerformLayout();

        }

        #endregion


        private System.Windows.Forms.Panel pnlMain;
        public ToolStrip tsRegionButtons;
        public ToolStripButton pointerButton;
        public ToolStripButton cutRegionButton;
        public ToolStripButton keepRegionButton;
    }
}
