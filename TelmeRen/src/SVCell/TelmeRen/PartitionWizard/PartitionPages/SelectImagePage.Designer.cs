namespace SVCell.TelmeRen.PartitionWizard.PartitionPages
{
	internal partial class SelectImagePage
	{
		private System.ComponentModel.IContainer components;
		private ValbeVio.MainGUI.Views.Imaging.FieldViewer viewer;
		private System.Windows.Forms.Panel pnlSidePanel;
		private WizardZoomBar zoomBar;
		private System.Windows.Forms.TableLayoutPanel pnlViewControls;
		private System.Windows.Forms.Label lblExplanation;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.viewer = new ValbeVio.MainGUI.Views.Imaging.FieldViewer();
			this.pnlSidePanel = new System.Windows.Forms.Panel();
			this.lblExplanation = new System.Windows.Forms.Label();
			this.zoomBar = new WizardZoomBar();
			this.pnlViewControls = new System.Windows.Forms.TableLayoutPanel();
			this.pnlSidePanel.SuspendLayout();
			this.pnlViewControls.SuspendLayout();
			this.SuspendLayout();
			// 
			// viewer
			// 
			this.viewer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.viewer.Location = new System.Drawing.Point(3, 44);
			this.viewer.Name = "viewer";
			this.viewer.ShowMBar = true;
			this.viewer.ShowTBar = true;
			this.viewer.ShowZBar = true;
			this.viewer.CombinedChannelMode = ValbeVio.MainGUI.Views.Imaging.FieldViewer.CombinedChannelMode_e.Enabled;
			this.viewer.Size = new System.Drawing.Size(368, 467);
			this.viewer.TabIndex = 0;
			this.viewer.FListSet += new System.EventHandler(this.viewer_FListSet);
			// 
			// pnlSidePanel
			// 
			this.pnlSidePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlSidePanel.Controls.Add(this.lblExplanation);
			this.pnlSidePanel.Dock = System.Windows.Forms.DockStyle.Right;
			this.pnlSidePanel.Location = new System.Drawing.Point(374, 0);
			this.pnlSidePanel.Name = "pnlSidePanel";
			this.pnlSidePanel.Size = new System.Drawing.Size(277, 514);
			this.pnlSidePanel.TabIndex = 1;
			// 
			// lblExplanation
			// 
			this.lblExplanation.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblExplanation.Location = new System.Drawing.Point(0, 0);
			this.lblExplanation.Name = "lblExplanation";
			this.lblExplanation.Size = new System.Drawing.Size(275, 512);
			this.lblExplanation.TabIndex = 0;
			this.lblExplanation.Text = "Please select the training channel, and optionally a mask, that you want to partition. Only a single image frame will be used for teaching.";
			// 
			// zoomBar
			// 
			this.zoomBar.Dock = System.Windows.Forms.DockStyle.Top;
			this.zoomBar.Location = new System.Drawing.Point(3, 3);
			this.zoomBar.Name = "zoomBar";
			this.zoomBar.ShowImage = false;
			this.zoomBar.ShowImageVisible = false;
			this.zoomBar.Size = new System.Drawing.Size(368, 26);
			this.zoomBar.TabIndex = 2;
			this.zoomBar.ToggleConfidenceVisible = false;
			this.zoomBar.ToggleMaskOn = false;
			this.zoomBar.ToggleMaskVisible = false;
			this.zoomBar.ViewControlsVisible = false;
			this.zoomBar.ZoomControlsEnabled = true;
			// 
			// pnlViewControls
			// 
			this.pnlViewControls.ColumnCount = 1;
			this.pnlViewControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.pnlViewControls.Controls.Add(this.viewer, 0, 1);
			this.pnlViewControls.Controls.Add(this.zoomBar, 0, 0);
			this.pnlViewControls.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlViewControls.Location = new System.Drawing.Point(0, 0);
			this.pnlViewControls.Name = "pnlViewControls";
			this.pnlViewControls.RowCount = 2;
			this.pnlViewControls.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.pnlViewControls.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.pnlViewControls.Size = new System.Drawing.Size(374, 514);
			this.pnlViewControls.TabIndex = 3;
			// 
			// SelectImagePage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.pnlViewControls);
			this.Controls.Add(this.pnlSidePanel);
			this.Name = "SelectImagePage";
			this.Size = new System.Drawing.Size(651, 514);
			this.pnlSidePanel.ResumeLayout(false);
			this.pnlViewControls.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
