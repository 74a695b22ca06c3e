namespace ValbeVio.SVTracking.TrackEditing
{
    partial class TrackPlotEdit
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelTopTrackEditTools = new System.Windows.Forms.Panel();
            this.TrackEditPanel = new System.Windows.Forms.Panel();
            this.panel_TrackEditButtons = new System.Windows.Forms.Panel();
            this.TrackEditPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelTopTrackEditTools
            // 
            this.panelTopTrackEditTools.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelTopTrackEditTools.Location = new System.Drawing.Point(1145, 2);
            this.panelTopTrackEditTools.Name = "panelTopTrackEditTools";
            this.panelTopTrackEditTools.Size = new System.Drawing.Size(45, 378);
            this.panelTopTrackEditTools.TabIndex = 1;
            // 
            // TrackEditPanel
            // 
            this.TrackEditPanel.AutoSize = true;
            this.TrackEditPanel.Controls.Add(this.panel_TrackEditButtons);
            this.TrackEditPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TrackEditPanel.Location = new System.Drawing.Point(0, 0);
            this.TrackEditPanel.Margin = new System.Windows.Forms.Padding(0);
            this.TrackEditPanel.Name = "TrackEditPanel";
            this.TrackEditPanel.Size = new System.Drawing.Size(595, 190);
            this.TrackEditPanel.TabIndex = 6;
            // 
            // panel_TrackEditButtons
            // 
            this.panel_TrackEditButtons.BackColor = System.Drawing.Color.Transparent;
            this.panel_TrackEditButtons.Location = new System.Drawing.Point(0, 1);
            this.panel_TrackEditButtons.Margin = new System.Windows.Forms.Padding(0);
            this.panel_TrackEditButtons.Name = "panel_TrackEditButtons";
            this.panel_TrackEditButtons.Size = new System.Drawing.Size(154, 19);
            this.panel_TrackEditButtons.TabIndex = 7;
            // 
            // TrackPlotEdit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.TrackEditPanel);
            this.Controls.Add(this.panelTopTrackEditTools);
            this.DoubleBuffered = true;
            this.Name = "TrackPlotEdit";
            this.Size = new System.Drawing.Size(595, 190);
            this.TrackEditPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Panel panelTopTrackEditTools;
        private System.Windows.Forms.Panel TrackEditPanel;
        private System.Windows.Forms.Panel panel_TrackEditButtons;
    }
}
