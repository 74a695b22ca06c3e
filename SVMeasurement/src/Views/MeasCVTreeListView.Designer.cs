namespace ValbeVio.SVMeasurement.Views
{
    partial class MeasCVTreeListView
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
            System.Windows.Forms.TreeListViewItemCollection.TreeListViewItemCollectionComparer treeListViewItemCollectionComparer1 = new System.Windows.Forms.TreeListViewItemCollection.TreeListViewItemCollectionComparer();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MeasCVTreeListView));
            this.CVPanelEx = new DevComponents.DotNetBar.PanelEx();
            this.cvTreeListView = new System.Windows.Forms.TreeListView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.CVPanelEx.SuspendLayout();
            this.SuspendLayout();
            // 
            // CVPanelEx
            // 
            this.CVPanelEx.CanvasColor = System.Drawing.SystemColors.Control;
            this.CVPanelEx.Controls.Add(this.cvTreeListView);
            this.CVPanelEx.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CVPanelEx.Location = new System.Drawing.Point(0, 0);
            this.CVPanelEx.Name = "CVPanelEx";
            this.CVPanelEx.Size = new System.Drawing.Size(250, 300);
            this.CVPanelEx.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.CVPanelEx.Style.BackColor1.Color = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(214)))), ((int)(((byte)(246)))));
            this.CVPanelEx.Style.BackColor2.Color = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(214)))), ((int)(((byte)(246)))));
            this.CVPanelEx.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.CVPanelEx.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.DotNetBarBackground2;
            this.CVPanelEx.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.CVPanelEx.Style.GradientAngle = 90;
            this.CVPanelEx.TabIndex = 1;
            // 
            // cvTreeListView
            // 
            this.cvTreeListView.AutoArrange = false;
            this.cvTreeListView.CheckBoxes = System.Windows.Forms.CheckBoxesTypes.Simple;
            treeListViewItemCollectionComparer1.Column = 0;
            treeListViewItemCollectionComparer1.SortOrder = System.Windows.Forms.SortOrder.Ascending;
            this.cvTreeListView.Comparer = treeListViewItemCollectionComparer1;
            this.cvTreeListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cvTreeListView.HideSelection = false;
            this.cvTreeListView.Location = new System.Drawing.Point(0, 0);
            this.cvTreeListView.Name = "cvTreeListView";
            this.cvTreeListView.ShowItemToolTips = true;
            this.cvTreeListView.Size = new System.Drawing.Size(250, 300);
            this.cvTreeListView.SmallImageList = this.imageList1;
            this.cvTreeListView.TabIndex = 8;
            this.cvTreeListView.UseCompatibleStateImageBehavior = false;
            this.cvTreeListView.UseXPHighlightStyle = false;
            this.cvTreeListView.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.cvTreeListView_ItemChecked);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "MeasConfig.ico");
            this.imageList1.Images.SetKeyName(1, "Measurement.ico");
            this.imageList1.Images.SetKeyName(2, "BlueArrowHead.ico");
            this.imageList1.Images.SetKeyName(3, "RedArrowHead.ico");
            this.imageList1.Images.SetKeyName(4, "GreenArrowHead.ico");
            this.imageList1.Images.SetKeyName(5, "PinkArrowHead.ico");
            this.imageList1.Images.SetKeyName(6, "SkyBlueArrowHead.ico");
            this.imageList1.Images.SetKeyName(7, "OrangeArrowHead.ico");
            this.imageList1.Images.SetKeyName(8, "PurpleArrowHead.ico");
            // 
            // MeasCVTreeListView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.CVPanelEx);
            this.Name = "MeasCVTreeListView";
            this.Size = new System.Drawing.Size(250, 300);
            this.CVPanelEx.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private DevComponents.DotNetBar.PanelEx CVPanelEx;
        private System.Windows.Forms.TreeListView cvTreeListView;
        private System.Windows.Forms.ImageList imageList1;

        public System.Windows.Forms.ListView CVTreeListView
        {
            get
            {
                return cvTreeListView;
            }
        }
    }
}
