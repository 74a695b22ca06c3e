namespace ValbeVio.SVMeasurement.WizardRecipeViews
{
    partial class WizardDerivedMeasurementPanel
    {
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Syncfusion.Windows.Forms.Tools.TreeNodeAdvStyleInfo treeNodeAdvStyleInfo1 = new Syncfusion.Windows.Forms.Tools.TreeNodeAdvStyleInfo();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardDerivedMeasurementPanel));
            this.treeViewPanelEx = new DevComponents.DotNetBar.PanelEx();
            this.featureTreeView = new Syncfusion.Windows.Forms.Tools.TreeViewAdv();
            this.nodeContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.renameMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.iconImageList = new System.Windows.Forms.ImageList(this.components);
            this.categoryLabel = new System.Windows.Forms.Label();
            this.toolStripModifyEquation = new System.Windows.Forms.ToolStripMenuItem();
            this.treeViewPanelEx.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.featureTreeView)).BeginInit();
            this.nodeContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeViewPanelEx
            // 
            this.treeViewPanelEx.CanvasColor = System.Drawing.SystemColors.GrayText;
            this.treeViewPanelEx.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.Office2000;
            this.treeViewPanelEx.Controls.Add(this.featureTreeView);
            this.treeViewPanelEx.Controls.Add(this.categoryLabel);
            this.treeViewPanelEx.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeViewPanelEx.Location = new System.Drawing.Point(0, 0);
            this.treeViewPanelEx.Name = "treeViewPanelEx";
            this.treeViewPanelEx.Size = new System.Drawing.Size(300, 250);
            this.treeViewPanelEx.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.treeViewPanelEx.Style.BackColor1.Color = System.Drawing.SystemColors.Control;
            this.treeViewPanelEx.Style.BackColor2.Color = System.Drawing.SystemColors.Control;
            this.treeViewPanelEx.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.treeViewPanelEx.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.treeViewPanelEx.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.treeViewPanelEx.Style.GradientAngle = 90;
            this.treeViewPanelEx.TabIndex = 9;
            // 
            // featureTreeView
            // 
            this.featureTreeView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            treeNodeAdvStyleInfo1.EnsureDefaultOptionedChild = true;
            this.featureTreeView.BaseStylePairs.AddRange(new Syncfusion.Windows.Forms.Tools.StyleNamePair[] {
            new Syncfusion.Windows.Forms.Tools.StyleNamePair("Standard", treeNodeAdvStyleInfo1)});
            this.featureTreeView.ContextMenuStrip = this.nodeContextMenu;
            // 
            // 
            // 
            this.featureTreeView.HelpTextControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.featureTreeView.HelpTextControl.Location = new System.Drawing.Point(0, 0);
            this.featureTreeView.HelpTextControl.Name = "helpText";
            this.featureTreeView.HelpTextControl.Size = new System.Drawing.Size(49, 15);
            this.featureTreeView.HelpTextControl.TabIndex = 0;
            this.featureTreeView.HelpTextControl.Text = "help text";
            this.featureTreeView.LeftImageList = this.iconImageList;
            this.featureTreeView.Location = new System.Drawing.Point(0, 25);
            this.featureTreeView.Name = "featureTreeView";
            this.featureTreeView.Size = new System.Drawing.Size(298, 223);
            this.featureTreeView.TabIndex = 7;
            this.featureTreeView.Text = "treeViewAdv1";
            this.featureTreeView.ThemesEnabled = false;
            // 
            // 
            // 
            this.featureTreeView.ToolTipControl.BackColor = System.Drawing.SystemColors.Info;
            this.featureTreeView.ToolTipControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.featureTreeView.ToolTipControl.Location = new System.Drawing.Point(0, 0);
            this.featureTreeView.ToolTipControl.Name = "toolTip";
            this.featureTreeView.ToolTipControl.Size = new System.Drawing.Size(41, 15);
            this.featureTreeView.ToolTipControl.TabIndex = 1;
            this.featureTreeView.ToolTipControl.Text = "toolTip";
            this.featureTreeView.NodeEditorValidating += new Syncfusion.Windows.Forms.Tools.TreeNodeAdvCancelableEditEventHandler(this.featureTreeView_NodeEditorValidating);
            this.featureTreeView.NodeEditorValidated += new Syncfusion.Windows.Forms.Tools.TreeNodeAdvEditEventHandler(this.featureTreeView_NodeEditorValidated);
            this.featureTreeView.BeforeEdit += new Syncfusion.Windows.Forms.Tools.TreeViewAdvBeforeEditEventHandler(this.featureTreeView_BeforeEdit);
            this.featureTreeView.BeforeCheck += new Syncfusion.Windows.Forms.Tools.TreeViewAdvBeforeCheckEventHandler(this.featureTreeView_BeforeCheck);
            this.featureTreeView.AfterCheck += new Syncfusion.Windows.Forms.Tools.TreeNodeAdvEventHandler(this.featureTreeView_AfterCheck);
            // 
            // nodeContextMenu
            // 
            this.nodeContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.renameMenuItem,
            this.removeMenuItem,
            this.toolStripModifyEquation});
            this.nodeContextMenu.Name = "nodeContextMenu";
            this.nodeContextMenu.Size = new System.Drawing.Size(163, 92);
            this.nodeContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // renameMenuItem
            // 
            this.renameMenuItem.Name = "renameMenuItem";
            this.renameMenuItem.Size = new System.Drawing.Size(162, 22);
            this.renameMenuItem.Text = "Rename";
            this.renameMenuItem.Click += new System.EventHandler(this.renameMenuItem_Click);
            // 
            // removeMenuItem
            // 
            this.removeMenuItem.Name = "removeMenuItem";
            this.removeMenuItem.Size = new System.Drawing.Size(162, 22);
            this.removeMenuItem.Text = "Remove";
            this.removeMenuItem.Click += new System.EventHandler(this.removeMenuItem_Click);
            // 
            // iconImageList
            // 
            this.iconImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("iconImageList.ImageStream")));
            this.iconImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.iconImageList.Images.SetKeyName(0, "Derived.ico");
            this.iconImageList.Images.SetKeyName(1, "Morphology.ico");
            this.iconImageList.Images.SetKeyName(2, "Intensity.ico");
            this.iconImageList.Images.SetKeyName(3, "Operation.ico");
            this.iconImageList.Images.SetKeyName(4, "BlueArrow.ico");
            this.iconImageList.Images.SetKeyName(5, "RedArrow.ico");
            this.iconImageList.Images.SetKeyName(6, "GreenArrow.ico");
            // 
            // categoryLabel
            // 
            this.categoryLabel.AutoSize = true;
            this.categoryLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.categoryLabel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.categoryLabel.Location = new System.Drawing.Point(3, 4);
            this.categoryLabel.Name = "categoryLabel";
            this.categoryLabel.Size = new System.Drawing.Size(167, 15);
            this.categoryLabel.TabIndex = 6;
            this.categoryLabel.Text = "Advanced Measurements";
            // 
            // toolStripModifyEquation
            // 
            this.toolStripModifyEquation.Name = "toolStripModifyEquation";
            this.toolStripModifyEquation.Size = new System.Drawing.Size(162, 22);
            this.toolStripModifyEquation.Text = "Modify Equation";
            this.toolStripModifyEquation.Click += new System.EventHandler(this.toolStripModifyEquation_Click);
            // 
            // WizardDerivedMeasurementPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.treeViewPanelEx);
            this.Name = "WizardDerivedMeasurementPanel";
            this.Size = new System.Drawing.Size(300, 250);
            this.treeViewPanelEx.ResumeLayout(false);
            this.treeViewPanelEx.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.featureTreeView)).EndInit();
            this.nodeContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private DevComponents.DotNetBar.PanelEx treeViewPanelEx;
        private System.Windows.Forms.Label categoryLabel;
        private System.Windows.Forms.ImageList iconImageList;
        private Syncfusion.Windows.Forms.Tools.TreeViewAdv featureTreeView;
        private System.Windows.Forms.ContextMenuStrip nodeContextMenu;
        private System.Windows.Forms.ToolStripMenuItem renameMenuItem;
        private System.Windows.Forms.ToolStripMenuItem removeMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripModifyEquation;
    }
}
