using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.ComponentModel.Design;
using System;
using DravoNia.Utility;
using DevComponents.DotNetBar;
using DravoNia.Modeling;

namespace ValbeVio.MainGUI.Controls {
  public class PropertyTreeListViewPanel : UserControl {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    #region Designer
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }
    #endregion

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.TreeListViewItemCollection.TreeListViewItemCollectionComparer treeListViewItemCollectionComparer1 = new System.Windows.Forms.TreeListViewItemCollection.TreeListViewItemCollectionComparer();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropertyTreeListViewPanel));
			this.PropertyTitlePanel = new DevComponents.DotNetBar.PanelEx();
			this.PropertyTitleLabel = new System.Windows.Forms.Label();
			this.propertyTreeListView = new System.Windows.Forms.TreeListView();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.PropertyTitlePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// PropertyTitlePanel
			// 
			this.PropertyTitlePanel.CanvasColor = System.Drawing.SystemColors.Control;
			this.PropertyTitlePanel.Controls.Add(this.PropertyTitleLabel);
			this.PropertyTitlePanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.PropertyTitlePanel.Location = new System.Drawing.Point(0, 0);
			this.PropertyTitlePanel.Name = "PropertyTitlePanel";
			this.PropertyTitlePanel.Size = new System.Drawing.Size(375, 25);
			this.PropertyTitlePanel.Style.Alignment = System.Drawing.StringAlignment.Center;
			this.PropertyTitlePanel.Style.BackColor1.Color = System.Drawing.Color.White;
			this.PropertyTitlePanel.Style.BackColor2.Color = System.Drawing.SystemColors.InactiveCaption;
			this.PropertyTitlePanel.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
			this.PropertyTitlePanel.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarDockedBorder;
			this.PropertyTitlePanel.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
			this.PropertyTitlePanel.Style.GradientAngle = 90;
			this.PropertyTitlePanel.TabIndex = 4;
			// 
			// PropertyTitleLabel
			// 
			this.PropertyTitleLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.PropertyTitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.PropertyTitleLabel.Location = new System.Drawing.Point(7, 1);
			this.PropertyTitleLabel.Name = "PropertyTitleLabel";
			this.PropertyTitleLabel.Size = new System.Drawing.Size(362, 25);
			this.PropertyTitleLabel.TabIndex = 1;
			this.PropertyTitleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// propertyTreeListView
			// 
			this.propertyTreeListView.AutoArrange = false;
			this.propertyTreeListView.BackColor = System.Drawing.SystemColors.Window;
			treeListViewItemCollectionComparer1.Column = 0;
			treeListViewItemCollectionComparer1.SortOrder = System.Windows.Forms.SortOrder.Ascending;
			this.propertyTreeListView.Comparer = treeListViewItemCollectionComparer1;
			this.propertyTreeListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.propertyTreeListView.HideSelection = false;
			this.propertyTreeListView.Location = new System.Drawing.Point(0, 25);
			this.propertyTreeListView.Name = "propertyTreeListView";
			this.propertyTreeListView.ShowItemToolTips = true;
			this.propertyTreeListView.Size = new System.Drawing.Size(375, 308);
			this.propertyTreeListView.SmallImageList = this.imageList1;
			this.propertyTreeListView.TabIndex = 5;
			this.propertyTreeListView.UseCompatibleStateImageBehavior = false;
			this.propertyTreeListView.UseXPHighlightStyle = false;
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "BlueArrowHead.ico");
			this.imageList1.Images.SetKeyName(1, "RedArrowHead.ico");
			this.imageList1.Images.SetKeyName(2, "GreenArrowHead.ico");
			this.imageList1.Images.SetKeyName(3, "PinkArrowHead.ico");
			this.imageList1.Images.SetKeyName(4, "SkyBlueArrowHead.ico");
			this.imageList1.Images.SetKeyName(5, "OrangeArrowHead.ico");
			this.imageList1.Images.SetKeyName(6, "PurpleArrowHead.ico");
			// 
			// PropertyTreeListViewPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.propertyTreeListView);
			this.Controls.Add(this.PropertyTitlePanel);
			this.Name = "PropertyTreeListViewPanel";
			this.Size = new System.Drawing.Size(375, 333);
			this.PropertyTitlePanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Fields
		private DevComponents.DotNetBar.PanelEx PropertyTitlePanel;
    
    protected Label PropertyTitleLabel;
    private System.Windows.Forms.TreeListView propertyTreeListView;
    private System.Windows.Forms.ImageList imageList1;

    private IModel displayedObject = null;
    #endregion
    #region Properties
    public IModel DisplayedObject {
      get { return displayedObject; }
    }
    #endregion
    #region Constructors
    public PropertyTreeListViewPanel() {
      InitializeComponent();
      propertyTreeListView.AfterLabelEdit += HandleLabelEdit;
      if ( GlobalInfo.ProductConfiguration == ProductConfig.CellQuant ) {
        this.Controls.Remove( propertyTreeListView );
      }
    }
    #endregion

    #region Event Handling
    private void HandleLabelEdit ( object sender, EventArgs e ) {
      TreeListViewLabelEditEventArgs args = e as TreeListViewLabelEditEventArgs;
      if ( args != null && !Settings.IsSupportLicensed ) {
        args.Cancel = true;
      }
    }
    #endregion
		
		#region Methods
		public bool DisplayProperties ( IModel model ) {
			if ( model == null ) {
				Clear();
			} else {
				PropertyTitleLabel.Text = model.Name;
				PropertyTreeListViewUpdate.ShowModelProperties( propertyTreeListView,model );
				displayedObject = model;
			}
			return true;
		}
		public void Clear() {
			propertyTreeListView.Clear();
			PropertyTitleLabel.Text = string.Empty;
			displayedObject = null;
		}
		#endregion

		

	}

}
