namespace ValbeVio.SVMeasurement.WizardRecipeViews
{
    using System.Drawing;
    using System.Windows.Forms;

    partial class WizardMeasCategoryTreeView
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
            this.components = new System.ComponentModel.Container();
            Syncfusion.Windows.Forms.Tools.TreeNodeAdvStyleInfo treeNodeAdvStyleInfo1 = new Syncfusion.Windows.Forms.Tools.TreeNodeAdvStyleInfo();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardMeasCategoryTreeView));
            this.treeViewPanelEx = new DevComponents.DotNetBar.PanelEx();
            this.featureTreeView = new Syncfusion.Windows.Forms.Tools.TreeViewAdv();
            this.wizardMeasImageList = new System.Windows.Forms.ImageList(this.components);
            this.categoryLabel = new System.Windows.Forms.Label();
            this.nodeContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.renameMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.treeViewPanelEx.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.featureTreeView)).BeginInit();
            this.nodeContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeViewPanelEx
            // 
            this.treeViewPanelEx.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeViewPanelEx.CanvasColor = System.Drawing.SystemColors.GrayText;
            this.treeViewPanelEx.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.OfficeXP;
            this.treeViewPanelEx.Controls.Add(this.featureTreeView);
            this.treeViewPanelEx.Controls.Add(this.categoryLabel);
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
            this.treeViewPanelEx.TabIndex = 8;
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
            this.featureTreeView.HelpTextControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.featureTreeView.HelpTextControl.Location = new System.Drawing.Point(0, 0);
            this.featureTreeView.HelpTextControl.Name = "helpText";
            this.featureTreeView.HelpTextControl.Size = new System.Drawing.Size(49, 15);
            this.featureTreeView.HelpTextControl.TabIndex = 0;
            this.featureTreeView.HelpTextControl.Text = "help text";
            this.featureTreeView.LeftImageList = this.wizardMeasImageList;
            this.featureTreeView.Location = new System.Drawing.Point(0, 25);
            this.featureTreeView.Name = "featureTreeView";
            this.featureTreeView.Size = new System.Drawing.Size(298, 223);
            this.featureTreeView.TabIndex = 7;
            this.featureTreeView.Text = "treeViewAdv1";
            this.featureTreeView.ThemesEnabled = false;
            this.featureTreeView.ToolTipControl.BackColor = System.Drawing.SystemColors.Info;
            this.featureTreeView.ToolTipControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.featureTreeView.ToolTipControl.Location = new System.Drawing.Point(0, 0);
            this.featureTreeView.ToolTipControl.Name = "toolTip";
            this.featureTreeView.ToolTipControl.Size = new System.Drawing.Size(41, 15);
            this.featureTreeView.ToolTipControl.TabIndex = 1;
            this.featureTreeView.ToolTipControl.Text = "toolTip";
            this.featureTreeView.NodeEditorValidating += new Syncfusion.Windows.Forms.Tools.TreeNodeAdvCancelableEditEventHandler(this.featureTreeView_NodeEditorValidating);
            this.featureTreeView.BeforeCheck += new Syncfusion.Windows.Forms.Tools.TreeViewAdvBeforeCheckEventHandler(this.featureTreeView_BeforeCheck);
            this.featureTreeView.BeforeEdit += new Syncfusion.Windows.Forms.Tools.TreeViewAdvBeforeEditEventHandler(this.featureTreeView_BeforeEdit);
            this.featureTreeView.NodeEditorValidated += new Syncfusion.Windows.Forms.Tools.TreeNodeAdvEditEventHandler(this.featureTreeView_NodeEditorValidated);
            this.featureTreeView.AfterCheck += new Syncfusion.Windows.Forms.Tools.TreeNodeAdvEventHandler(this.featureTreeView_AfterCheck);
            // 
            // wizardMeasImageList
            // 
            this.wizardMeasImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("wizardMeasImageList.ImageStream")));
            this.wizardMeasImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.wizardMeasImageList.Images.SetKeyName(0, "Selected.ico");
            this.wizardMeasImageList.Images.SetKeyName(1, "Morphology.ico");
            this.wizardMeasImageList.Images.SetKeyName(2, "MeasBlue.ico");
            this.wizardMeasImageList.Images.SetKeyName(3, "MeasBlue1.ico");
            this.wizardMeasImageList.Images.SetKeyName(4, "Intensity.ico");
            this.wizardMeasImageList.Images.SetKeyName(5, "MeasOrange.ico");
            this.wizardMeasImageList.Images.SetKeyName(6, "MeasOrange1.ico");
            // 
            // categoryLabel
            // 
            this.categoryLabel.AutoSize = true;
            this.categoryLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.categoryLabel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.categoryLabel.Location = new System.Drawing.Point(3, 4);
            this.categoryLabel.Name = "categoryLabel";
            this.categoryLabel.Size = new System.Drawing.Size(63, 15);
            this.categoryLabel.TabIndex = 6;
            this.categoryLabel.Text = "Category";
            // 
            // nodeContextMenu
            // 
            this.nodeContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.renameMenuItem});
            this.nodeContextMenu.Name = "nodeContextMenu";
            this.nodeContextMenu.Size = new System.Drawing.Size(133, 28);
            this.nodeContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.nodeContextMenu_Opening);
            // 
            // renameMenuItem
            // 
            this.renameMenuItem.Name = "renameMenuItem";
            this.renameMenuItem.Size = new System.Drawing.Size(132, 24);
            this.renameMenuItem.Text = "Rename";
            this.renameMenuItem.Click += new System.EventHandler(this.renameMenuItem_Click);
            // 
            // WizardMeasCategoryTreeView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.treeViewPanelEx);
            this.Name = "WizardMeasCategoryTreeView";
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
        private System.Windows.Forms.ImageList wizardMeasImageList;
        private Syncfusion.Windows.Forms.Tools.TreeViewAdv featureTreeView;
        private System.Windows.Forms.ContextMenuStrip nodeContextMenu;
        private System.Windows.Forms.ToolStripMenuItem renameMenuItem;

    }
}
