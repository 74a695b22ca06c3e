/*
 * Window that edits a measurement template: its lower panel has category tabs, a feature check
 * tree and a category drop-down menu, and its upper picture box shows a cell mask whose components
 * the user points at to pick a category. Moving the mouse runs UpdateMask, which calls
 * SenseComponent to read the component code under the pointer into sel and to recompute maskDest,
 * where Paint draws the mask. A plain click or a shift-click pair goes through Config to a row of
 * the hidden categoryListView; selecting that row selects the tab with the same text. Changing the
 * tab rebuilds the feature tree and sets selectedMask1 and selectedMask2 for highlighting.
 * Checking tree nodes writes IsSelected on the SingleMeasurement objects kept in node tags, and
 * the two check boxes write IsReadOnly and IsFieldMeasurement on the template.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DravoNia.Modeling;
using DravoNia.Recipe;
using ValbeVio.SVMeasurement.Recipes;
using DravoNia.Imaging;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Views;
using DevComponents.DotNetBar;
using ValbeVio.MainGUI.Utility;

namespace ValbeVio.SVMeasurement.Views
{
    /// <summary>
    /// Form that implements IView over a MeasurementTemplate; all selection state lives in the
    /// fields under Members and is shared by the mouse, key and tab handlers.
    /// </summary>
    public class MeasurementConfigForm : Form, IView
    {
        #region Initial Methods
        // Blank image used when a mode has no display image
        System.Drawing.Bitmap blank = DravoNia.Utility.ImageUtil.MakeGrayscale(256, 256);
        /// <summary>
        /// Starts at DrawUtil.NaPoint, which is also what MouseLeave stores, so the first move into
        /// the picture box always differs from it and triggers a redraw.
        /// </summary>
        System.Drawing.Point lastLoc = DravoNia.Utility.DrawUtil.NaPoint;

        /// <summary>
        /// The two hover colors hold the same value, so two hovered components look alike and only
        /// their overlap stands out, in yellow.
        /// </summary>
        System.Drawing.Color hover1Color = System.Drawing.Color.FromArgb(16, 64, 240);
        System.Drawing.Color hover2Color = System.Drawing.Color.FromArgb(16, 64, 240);
        System.Drawing.Color hoverIntersectionColor = System.Drawing.Color.Yellow;
        System.Drawing.Color selection1Color = System.Drawing.Color.Orange;
        System.Drawing.Color selection2Color = System.Drawing.Color.Orange;
        System.Drawing.Color selectionIntersectionColor = System.Drawing.Color.LimeGreen;

        /// <summary>
        /// components owns the context menu strip made in InitializeComponent, so disposing it here
        /// releases the strip with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Designer

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox ModelPictureBox;
        private DevComponents.DotNetBar.SideBar AppTypeSideBar;
        private DevComponents.DotNetBar.SideBarPanelItem sideBarPanelItem1;
        private DevComponents.DotNetBar.ButtonItem cellButtonItem;
        /// <summary>
        /// Hidden after the form is shown; its rows hold the category names in template order, and
        /// the check marks record which category tabs are visible.
        /// </summary>
        private System.Windows.Forms.ListView categoryListView;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private DevComponents.DotNetBar.ButtonItem neuronButtonItem;
        private DevComponents.DotNetBar.ButtonItem spineButtonItem;
        private DevComponents.DotNetBar.ButtonItem tissueButtonItem;
        private System.Windows.Forms.Label label2;
        private DevComponents.DotNetBar.PanelEx treeViewPanelEx;
        private DevComponents.DotNetBar.TabStrip categoryTabStrip;
        /// <summary>
        /// Check tree rebuilt by ShowFeatureTree for the selected tab; leaf nodes carry a
        /// SingleMeasurement in Tag.
        /// </summary>
        private System.Windows.Forms.TreeView featureTreeView;
        private System.Windows.Forms.Button pullDownMenuButton;
        /// <summary>
        /// Filled by UpdateCategoryContextMenu with the names of the visible tabs and opened by
        /// pullDownMenuButton.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip categoryContextMenuStrip;
        private System.Windows.Forms.Label categoryLabel;
        private System.Windows.Forms.CheckBox readOnlyCheckBox;
        private System.Windows.Forms.CheckBox fieldMeasCheckBox;

        /// <summary>
        /// Builds the controls, including fifteen fixed category rows whose order matches the row
        /// numbers used by Config and SelectedTabChanged; the constructor replaces them with the
        /// template's own category names.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MeasurementConfigForm));
            System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem("Cell Boundary");
            System.Windows.Forms.ListViewItem listViewItem2 = new System.Windows.Forms.ListViewItem("Cytoplasm");
            System.Windows.Forms.ListViewItem listViewItem3 = new System.Windows.Forms.ListViewItem("Whole Cell");
            System.Windows.Forms.ListViewItem listViewItem4 = new System.Windows.Forms.ListViewItem("Nucleus");
            System.Windows.Forms.ListViewItem listViewItem5 = new System.Windows.Forms.ListViewItem("Spot & Fiber");
            System.Windows.Forms.ListViewItem listViewItem6 = new System.Windows.Forms.ListViewItem("Cell Boundary to Spot & Fiber");
            System.Windows.Forms.ListViewItem listViewItem7 = new System.Windows.Forms.ListViewItem("Cytoplasm / Spot & Fiber");
            System.Windows.Forms.ListViewItem listViewItem8 = new System.Windows.Forms.ListViewItem("Whole cell / Spot & Fiber");
            System.Windows.Forms.ListViewItem listViewItem9 = new System.Windows.Forms.ListViewItem("Nucleus / Spot & Fiber");
            System.Windows.Forms.ListViewItem listViewItem10 = new System.Windows.Forms.ListViewItem("Cell Boundary / Nucleus ");
            System.Windows.Forms.ListViewItem listViewItem11 = new System.Windows.Forms.ListViewItem("Cytoplasm / Nucleus ");
            System.Windows.Forms.ListViewItem listViewItem12 = new System.Windows.Forms.ListViewItem("Whole Cell / Nucleus");
            System.Windows.Forms.ListViewItem listViewItem13 = new System.Windows.Forms.ListViewItem("Whole Cell / Cell Boundary ");
            System.Windows.Forms.ListViewItem listViewItem14 = new System.Windows.Forms.ListViewItem("Cytoplasm / Cell Boundary");
            System.Windows.Forms.ListViewItem listViewItem15 = new System.Windows.Forms.ListViewItem("Intercellular");
            this.AppTypeSideBar = new DevComponents.DotNetBar.SideBar();
            this.fieldMeasCheckBox = new System.Windows.Forms.CheckBox();
            this.readOnlyCheckBox = new System.Windows.Forms.CheckBox();
            this.sideBarPanelItem1 = new DevComponents.DotNetBar.SideBarPanelItem();
            this.cellButtonItem = new DevComponents.DotNetBar.ButtonItem();
            this.neuronButtonItem = new DevComponents.DotNetBar.ButtonItem();
            this.spineButtonItem = new DevComponents.DotNetBar.ButtonItem();
            this.tissueButtonItem = new DevComponents.DotNetBar.ButtonItem();
            this.categoryListView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.ModelPictureBox = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            this.treeViewPanelEx = new DevComponents.DotNetBar.PanelEx();
            this.categoryLabel = new System.Windows.Forms.Label();
            this.pullDownMenuButton = new System.Windows.Forms.Button();
            this.categoryContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.categoryTabStrip = new DevComponents.DotNetBar.TabStrip();
            this.featureTreeView = new System.Windows.Forms.TreeView();
            this.AppTypeSideBar.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ModelPictureBox)).BeginInit();
            this.treeViewPanelEx.SuspendLayout();
            this.SuspendLayout();
            // 
            // AppTypeSideBar
            // 
            this.AppTypeSideBar.AccessibleRole = System.Windows.Forms.AccessibleRole.ToolBar;
            this.AppTypeSideBar.AllowUserCustomize = false;
            this.AppTypeSideBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.AppTypeSideBar.ColorScheme.DockSiteBackColorGradientAngle = 0;
            this.AppTypeSideBar.ColorScheme.ItemCheckedBackground = System.Drawing.Color.Empty;
            this.AppTypeSideBar.ColorScheme.ItemCheckedBorder = System.Drawing.Color.FromArgb(87, 86, 113);
            this.AppTypeSideBar.ColorScheme.ItemCheckedText = System.Drawing.Color.Black;
            this.AppTypeSideBar.ColorScheme.ItemExpandedBackground = System.Drawing.Color.FromArgb(254, 142, 75);
            this.AppTypeSideBar.ColorScheme.ItemExpandedBackground2 = System.Drawing.Color.FromArgb(255, 207, 139);
            this.AppTypeSideBar.ColorScheme.ItemExpandedShadow = System.Drawing.Color.Empty;
            this.AppTypeSideBar.ColorScheme.ItemExpandedText = System.Drawing.Color.Black;
            this.AppTypeSideBar.ColorScheme.ItemHotBackground = System.Drawing.Color.FromArgb(255, 244, 204);
            this.AppTypeSideBar.ColorScheme.ItemHotBackground2 = System.Drawing.Color.FromArgb(255, 209, 147);
            this.AppTypeSideBar.ColorScheme.ItemHotBorder = System.Drawing.Color.FromArgb(87, 86, 113);
            this.AppTypeSideBar.ColorScheme.ItemHotText = System.Drawing.Color.Black;
            this.AppTypeSideBar.ColorScheme.ItemPressedBackground = System.Drawing.Color.FromArgb(254, 142, 75);
            this.AppTypeSideBar.ColorScheme.ItemPressedBackground2 = System.Drawing.Color.FromArgb(255, 207, 139);
            this.AppTypeSideBar.ColorScheme.ItemPressedBorder = System.Drawing.Color.FromArgb(87, 86, 113);
            this.AppTypeSideBar.ColorScheme.ItemPressedText = System.Drawing.Color.Black;
            this.AppTypeSideBar.ColorScheme.ItemText = System.Drawing.Color.Black;
            this.AppTypeSideBar.ColorScheme.MenuBackground = System.Drawing.Color.FromArgb(232, 232, 232);
            this.AppTypeSideBar.ColorScheme.MenuBackground2 = System.Drawing.Color.White;
            this.AppTypeSideBar.ColorScheme.MenuBorder = System.Drawing.Color.FromArgb(87, 86, 113);
            this.AppTypeSideBar.ColorScheme.MenuSide = System.Drawing.Color.FromArgb(126, 125, 157);
            this.AppTypeSideBar.Controls.Add(this.fieldMeasCheckBox);
            this.AppTypeSideBar.Controls.Add(this.readOnlyCheckBox);
            this.AppTypeSideBar.ExpandedPanel = this.sideBarPanelItem1;
            this.AppTypeSideBar.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
            this.AppTypeSideBar.Location = new System.Drawing.Point(310, 0);
            this.AppTypeSideBar.Name = "AppTypeSideBar";
            this.AppTypeSideBar.Panels.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.sideBarPanelItem1});
            this.AppTypeSideBar.Size = new System.Drawing.Size(90, 538);
            this.AppTypeSideBar.TabIndex = 3;
            this.AppTypeSideBar.Text = "sideBar1";
            this.AppTypeSideBar.ItemClick += new System.EventHandler(this.sideBar1_ItemClick);
            // 
            // fieldMeasCheckBox
            // 
            this.fieldMeasCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.fieldMeasCheckBox.AutoSize = true;
            this.fieldMeasCheckBox.BackColor = System.Drawing.Color.Transparent;
            this.fieldMeasCheckBox.CheckAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.fieldMeasCheckBox.Location = new System.Drawing.Point(8, 490);
            this.fieldMeasCheckBox.Name = "fieldMeasCheckBox";
            this.fieldMeasCheckBox.Size = new System.Drawing.Size(76, 17);
            this.fieldMeasCheckBox.TabIndex = 1;
            this.fieldMeasCheckBox.Text = "Field Meas";
            this.fieldMeasCheckBox.UseVisualStyleBackColor = false;
            this.fieldMeasCheckBox.CheckedChanged += new System.EventHandler(this.fieldMeasCheckBox_CheckedChanged);
            // 
            // readOnlyCheckBox
            // 
            this.readOnlyCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.readOnlyCheckBox.AutoSize = true;
            this.readOnlyCheckBox.BackColor = System.Drawing.Color.Transparent;
            this.readOnlyCheckBox.CheckAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.readOnlyCheckBox.Location = new System.Drawing.Point(8, 513);
            this.readOnlyCheckBox.Name = "readOnlyCheckBox";
            this.readOnlyCheckBox.Size = new System.Drawing.Size(73, 17);
            this.readOnlyCheckBox.TabIndex = 0;
            this.readOnlyCheckBox.Text = "View Only";
            this.readOnlyCheckBox.UseVisualStyleBackColor = false;
            this.readOnlyCheckBox.CheckedChanged += new System.EventHandler(this.readOnlyCheckBox_CheckedChanged);
            // 
            // sideBarPanelItem1
            // 
            this.sideBarPanelItem1.BackgroundStyle.BackColor1.Color = System.Drawing.Color.FromArgb(246, 245, 244);
            this.sideBarPanelItem1.BackgroundStyle.BackColor2.Color = System.Drawing.SystemColors.Control;
            this.sideBarPanelItem1.Name = "sideBarPanelItem1";
            this.sideBarPanelItem1.SubItems.AddRange(new DevComponents.DotNetBar.BaseItem[] {
            this.cellButtonItem,
            this.neuronButtonItem,
            this.spineButtonItem,
            this.tissueButtonItem});
            // 
            // cellButtonItem
            // 
            this.cellButtonItem.Icon = ((System.Drawing.Icon)(resources.GetObject("cellButtonItem.Icon")));
            this.cellButtonItem.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
            this.cellButtonItem.Name = "cellButtonItem";
            this.cellButtonItem.PopupSide = DevComponents.DotNetBar.ePopupSide.Left;
            this.cellButtonItem.Text = "Cell";
            this.cellButtonItem.Tooltip = "Cell";
            // 
            // neuronButtonItem
            // 
            this.neuronButtonItem.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.neuronButtonItem.Icon = ((System.Drawing.Icon)(resources.GetObject("neuronButtonItem.Icon")));
            this.neuronButtonItem.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
            this.neuronButtonItem.Name = "neuronButtonItem";
            this.neuronButtonItem.PopupSide = DevComponents.DotNetBar.ePopupSide.Left;
            this.neuronButtonItem.Text = "Neuron";
            this.neuronButtonItem.Tooltip = "Neuron - Not yet supported!";
            // 
            // spineButtonItem
            // 
            this.spineButtonItem.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.spineButtonItem.Icon = ((System.Drawing.Icon)(resources.GetObject("spineButtonItem.Icon")));
            this.spineButtonItem.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
            this.spineButtonItem.Name = "spineButtonItem";
            this.spineButtonItem.PopupSide = DevComponents.DotNetBar.ePopupSide.Left;
            this.spineButtonItem.Text = "Spine";
            this.spineButtonItem.Tooltip = "Spine - Not yet supported!";
            // 
            // tissueButtonItem
            // 
            this.tissueButtonItem.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
            this.tissueButtonItem.Icon = ((System.Drawing.Icon)(resources.GetObject("tissueButtonItem.Icon")));
            this.tissueButtonItem.ImagePosition = DevComponents.DotNetBar.eImagePosition.Top;
            this.tissueButtonItem.Name = "tissueButtonItem";
            this.tissueButtonItem.PopupSide = DevComponents.DotNetBar.ePopupSide.Left;
            this.tissueButtonItem.Text = "Tissue";
            this.tissueButtonItem.Tooltip = "Tissue - Not yet supported!";
            // 
            // categoryListView
            // 
            this.categoryListView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.categoryListView.CheckBoxes = true;
            this.categoryListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.categoryListView.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.categoryListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.categoryListView.HideSelection = false;
            listViewItem1.StateImageIndex = 0;
            listViewItem2.StateImageIndex = 0;
            listViewItem3.StateImageIndex = 0;
            listViewItem4.StateImageIndex = 0;
            listViewItem5.StateImageIndex = 0;
            listViewItem6.StateImageIndex = 0;
            listViewItem7.StateImageIndex = 0;
            listViewItem8.StateImageIndex = 0;
            listViewItem9.StateImageIndex = 0;
            listViewItem10.StateImageIndex = 0;
            listViewItem11.StateImageIndex = 0;
            listViewItem12.StateImageIndex = 0;
            listViewItem13.StateImageIndex = 0;
            listViewItem14.StateImageIndex = 0;
            listViewItem15.StateImageIndex = 0;
            this.categoryListView.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem1,
            listViewItem2,
            listViewItem3,
            listViewItem4,
            listViewItem5,
            listViewItem6,
            listViewItem7,
            listViewItem8,
            listViewItem9,
            listViewItem10,
            listViewItem11,
            listViewItem12,
            listViewItem13,
            listViewItem14,
            listViewItem15});
            this.categoryListView.Location = new System.Drawing.Point(2, 2);
            this.categoryListView.Name = "categoryListView";
            this.categoryListView.Scrollable = false;
            this.categoryListView.Size = new System.Drawing.Size(213, 263);
            this.categoryListView.TabIndex = 4;
            this.categoryListView.UseCompatibleStateImageBehavior = false;
            this.categoryListView.View = System.Windows.Forms.View.Details;
            this.categoryListView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.listView1_ItemSelectionChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Width = 250;
            // 
            // ModelPictureBox
            // 
            this.ModelPictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.ModelPictureBox.BackColor = System.Drawing.Color.White;
            this.ModelPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ModelPictureBox.Location = new System.Drawing.Point(0, 0);
            this.ModelPictureBox.MinimumSize = new System.Drawing.Size(128, 128);
            this.ModelPictureBox.Name = "ModelPictureBox";
            this.ModelPictureBox.Size = new System.Drawing.Size(312, 272);
            this.ModelPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.ModelPictureBox.TabIndex = 0;
            this.ModelPictureBox.TabStop = false;
            this.ModelPictureBox.MouseLeave += new System.EventHandler(this.pictureBox1_MouseLeave);
            this.ModelPictureBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseMove);
            this.ModelPictureBox.Resize += new System.EventHandler(this.ModelPictureBox_Resize);
            this.ModelPictureBox.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseClick);
            this.ModelPictureBox.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox1_Paint);
            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.White;
            this.label2.ForeColor = System.Drawing.Color.DarkGray;
            this.label2.Location = new System.Drawing.Point(12, 50);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(0, 13);
            this.label2.TabIndex = 6;
            // 
            // treeViewPanelEx
            // 
            this.treeViewPanelEx.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.treeViewPanelEx.CanvasColor = System.Drawing.SystemColors.GrayText;
            this.treeViewPanelEx.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.Office2000;
            this.treeViewPanelEx.Controls.Add(this.categoryLabel);
            this.treeViewPanelEx.Controls.Add(this.pullDownMenuButton);
            this.treeViewPanelEx.Controls.Add(this.categoryTabStrip);
            this.treeViewPanelEx.Controls.Add(this.featureTreeView);
            this.treeViewPanelEx.Location = new System.Drawing.Point(0, 271);
            this.treeViewPanelEx.Name = "treeViewPanelEx";
            this.treeViewPanelEx.Size = new System.Drawing.Size(310, 267);
            this.treeViewPanelEx.Style.Alignment = System.Drawing.StringAlignment.Center;
            this.treeViewPanelEx.Style.BackColor1.Color = System.Drawing.SystemColors.ControlLight;
            this.treeViewPanelEx.Style.BackColor2.Color = System.Drawing.SystemColors.ControlLight;
            this.treeViewPanelEx.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
            this.treeViewPanelEx.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            this.treeViewPanelEx.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
            this.treeViewPanelEx.Style.GradientAngle = 90;
            this.treeViewPanelEx.TabIndex = 7;
            // 
            // categoryLabel
            // 
            this.categoryLabel.AutoSize = true;
            this.categoryLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.categoryLabel.ForeColor = System.Drawing.SystemColors.ControlDark;
            this.categoryLabel.Location = new System.Drawing.Point(3, 4);
            this.categoryLabel.Name = "categoryLabel";
            this.categoryLabel.Size = new System.Drawing.Size(63, 15);
            this.categoryLabel.TabIndex = 6;
            this.categoryLabel.Text = "Category";
            // 
            // pullDownMenuButton
            // 
            this.pullDownMenuButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pullDownMenuButton.ContextMenuStrip = this.categoryContextMenuStrip;
            this.pullDownMenuButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(255, 192, 128);
            this.pullDownMenuButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.pullDownMenuButton.Image = ((System.Drawing.Image)(resources.GetObject("pullDownMenuButton.Image")));
            this.pullDownMenuButton.Location = new System.Drawing.Point(292, 237);
            this.pullDownMenuButton.Name = "pullDownMenuButton";
            this.pullDownMenuButton.Size = new System.Drawing.Size(15, 24);
            this.pullDownMenuButton.TabIndex = 0;
            this.pullDownMenuButton.UseVisualStyleBackColor = true;
            this.pullDownMenuButton.Click += new System.EventHandler(this.pullDownMenuButton_Click);
            // 
            // categoryContextMenuStrip
            // 
            this.categoryContextMenuStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Table;
            this.categoryContextMenuStrip.Name = "categoryContextMenuStrip";
            this.categoryContextMenuStrip.Size = new System.Drawing.Size(61, 4);
            this.categoryContextMenuStrip.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.categoryContextMenuStrip_ItemClicked);
            // 
            // categoryTabStrip
            // 
            this.categoryTabStrip.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.categoryTabStrip.CanReorderTabs = false;
            this.categoryTabStrip.CloseButtonVisible = false;
            this.categoryTabStrip.ColorScheme.TabBackground = System.Drawing.SystemColors.ControlLight;
            this.categoryTabStrip.ColorScheme.TabBackground2 = System.Drawing.SystemColors.ControlLight;
            this.categoryTabStrip.ColorScheme.TabItemBackground = System.Drawing.SystemColors.Highlight;
            this.categoryTabStrip.ColorScheme.TabItemBackground2 = System.Drawing.Color.White;
            this.categoryTabStrip.ColorScheme.TabItemBorder = System.Drawing.SystemColors.ControlDark;
            this.categoryTabStrip.ColorScheme.TabItemBorderDark = System.Drawing.SystemColors.ControlDarkDark;
            this.categoryTabStrip.ColorScheme.TabItemBorderLight = System.Drawing.SystemColors.ControlLight;
            this.categoryTabStrip.ColorScheme.TabItemHotBackground = System.Drawing.Color.FromArgb(244, 247, 222);
            this.categoryTabStrip.ColorScheme.TabItemHotBackground2 = System.Drawing.Color.FromArgb(255, 207, 139);
            this.categoryTabStrip.ColorScheme.TabItemHotBorder = System.Drawing.SystemColors.ControlDark;
            this.categoryTabStrip.ColorScheme.TabItemHotBorderDark = System.Drawing.SystemColors.ControlDarkDark;
            this.categoryTabStrip.ColorScheme.TabItemHotBorderLight = System.Drawing.SystemColors.ControlLight;
            this.categoryTabStrip.ColorScheme.TabItemSelectedBackground = System.Drawing.SystemColors.ControlLightLight;
            this.categoryTabStrip.ColorScheme.TabItemSelectedBackground2 = System.Drawing.SystemColors.Control;
            this.categoryTabStrip.ColorScheme.TabItemSelectedBorder = System.Drawing.SystemColors.ControlDark;
            this.categoryTabStrip.ColorScheme.TabPanelBackground = System.Drawing.SystemColors.ControlLight;
            this.categoryTabStrip.ColorScheme.TabPanelBackground2 = System.Drawing.SystemColors.ControlLight;
            this.categoryTabStrip.Location = new System.Drawing.Point(6, 235);
            this.categoryTabStrip.Name = "categoryTabStrip";
            this.categoryTabStrip.SelectedTab = null;
            this.categoryTabStrip.SelectedTabFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.categoryTabStrip.ShowFocusRectangle = false;
            this.categoryTabStrip.Size = new System.Drawing.Size(287, 25);
            this.categoryTabStrip.Style = DevComponents.DotNetBar.eTabStripStyle.VS2005Document;
            this.categoryTabStrip.TabIndex = 5;
            this.categoryTabStrip.TabLayoutType = DevComponents.DotNetBar.eTabLayoutType.FixedWithNavigationBox;
            this.categoryTabStrip.SelectedTabChanged += new DevComponents.DotNetBar.TabStrip.SelectedTabChangedEventHandler(this.categoryTabStrip_SelectedTabChanged);
            this.categoryTabStrip.TabIndexChanged += new System.EventHandler(this.categoryTabStrip_TabIndexChanged);
            // 
            // featureTreeView
            // 
            this.featureTreeView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.featureTreeView.CheckBoxes = true;
            this.featureTreeView.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.featureTreeView.Location = new System.Drawing.Point(6, 27);
            this.featureTreeView.Name = "featureTreeView";
            this.featureTreeView.Size = new System.Drawing.Size(298, 207);
            this.featureTreeView.TabIndex = 0;
            this.featureTreeView.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.featureTreeView_AfterCheck);
            this.featureTreeView.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.featureTreeView_BeforeCheck);
            // 
            // MeasurementConfigForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(395, 536);
            this.Controls.Add(this.treeViewPanelEx);
            this.Controls.Add(this.AppTypeSideBar);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.categoryListView);
            this.Controls.Add(this.ModelPictureBox);
            this.Icon = ValbeVio.MainGUI.GlobalInfo.FrameIcon;
            this.KeyPreview = true;
            this.Name = "MeasurementConfigForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "Measurement Setup";
            this.Shown += new System.EventHandler(this.MeasurementConfigForm_Shown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MeasurementConfigForm_KeyUp);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MeasurementConfigForm_KeyDown);
            this.AppTypeSideBar.ResumeLayout(false);
            this.AppTypeSideBar.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ModelPictureBox)).EndInit();
            this.treeViewPanelEx.ResumeLayout(false);
            this.treeViewPanelEx.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region Initial Methods

        // The form creator 
        public MeasurementConfigForm(MeasurementTemplate template)
        {
            // init all the features in this form 
            Init();
            // Runs before measTemplate is assigned, so InitConfigList finds no template and leaves
            // the designer rows in place until the loop below replaces them.
            InitMode(MeasurementConfigType.Cell);
            // the current measurement template is changed to a new one
            measTemplate = template;
            // measTemplate is set before the check boxes are ticked because their CheckedChanged
            // handlers write back into measTemplate; with it already set they only store the same
            // true value again.
            this.Text = template.Name;

            if (template != null)
            {
                CellMeasurementConfig config = template.Config as CellMeasurementConfig;
                // if this measurement is already set to be read-only
                if (template.IsReadOnly)
                {
                    readOnlyCheckBox.Checked = true;
                }

                // if this measurement is already set to be field-measurement
                if (template.IsFieldMeasurement)
                {
                    fieldMeasCheckBox.Checked = true;
                }

                // index starts at 1 and advances only when a tab is actually created, so tab names
                // run CategoryTab1, CategoryTab2 and so on over the categories that have features,
                // while every category, with or without features, still gets a list row.
                int index = 1;
                categoryContextMenuStrip.Items.Clear();
                categoryListView.Items.Clear();

                foreach (MeasurementCategory cat in config.Categories)
                {

                    // add a category tab to the category tab strip and make it visible
                    if (AddTabToTabStrip(index, cat, true))
                    {
                        index++;
                    }

                    // display the category (visible tab) in the category list
                    categoryListView.Items.Add(cat.CategoryName);
                }

                // Runs after all tabs exist, so the menu and the list check marks reflect exactly
                // the tabs left visible by AddTabToTabStrip.
                UpdateCategoryContextMenu();
                UpdateMask();
            }

        }

        private void Init()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Switches the picture box to a mode: any mode other than Cell gets no display image and a
        /// mask over the blank bitmap, so hovering there finds no components.
        /// </summary>
        private void InitMode(MeasurementConfigType theMode)
        {
            InitConfigList(theMode);

            switch (theMode)
            {
                default:
                    ModelPictureBox.Image = null;
                    mask = new MaskOverlayImageDrawing(blank, 0);
                    break;

                case MeasurementConfigType.Cell:
                    ModelPictureBox.Image = cellDisplay;
                    mask = new MaskOverlayImageDrawing(cellMask, 0);
                    break;
 
            }

            // maskSize is kept as SizeF, so the divisions in SenseComponent are floating point and
            // not integer division.
            mask.Opacity = 0.8F;
            mask.ColorByBitPlane = true;
            maskSize = mask.Size;

            mode = theMode;
        }

        /// <summary>
        /// For Cell with a template, refills the list rows with the category names in template
        /// order through the ConfigList setter; with no template nothing changes, and other modes
        /// empty the list.
        /// </summary>
        private void InitConfigList(MeasurementConfigType theMode)
        {
            switch (theMode)
            {
                case MeasurementConfigType.Cell:
                    if (measTemplate != null)
                    {
                        string[] configList = new string[measTemplate.Config.Count];
                        int index = 0;

                        foreach (MeasurementCategory category in measTemplate.Config.Categories)
                        {
                            configList[index] = category.CategoryName;
                            index++;
                        }

                        ConfigList = configList;
                    }
                    break;

                default:
                    categoryListView.Items.Clear();
                    break;
            }
        }

        #endregion

        #region Selection Methods

        // Detects the current cell component
        private int SenseComponent()
        {
            // Maps the mouse position into mask pixels the way PictureBox Zoom letterboxes an
            // image: it fits the mask to the box width first and, if that is too tall, fits it to
            // the height and centres it horizontally instead.
            System.Drawing.Point pt = ModelPictureBox.PointToClient(
                    System.Windows.Forms.Control.MousePosition);
            System.Drawing.Point maskPt;
            // Example: box 312x272 and mask 256x256 give scale 1.21875 and a scaled height of 312,
            // so offset = floor((272 - 312) / 2) = -20 and the height branch is taken.
            float scale = ModelPictureBox.Width / maskSize.Width;
            int offset = (int)System.Math.Floor((float)(ModelPictureBox.Height - maskSize.Height * scale) / 2);

            // In that example scale becomes 272 / 256 = 1.0625 and offset = floor((312 - 272) / 2)
            // = 20, so the mouse X loses 20 and maskDest is 272x272 at (20, 0).
            if (offset < 0)
            {
                scale = ModelPictureBox.Height / maskSize.Height;
                offset = (int)System.Math.Floor((float)(ModelPictureBox.Width - maskSize.Width * scale) / 2);
                pt.X -= offset;
                maskPt = DravoNia.Utility.DrawUtil.ScaleBack(pt, scale, DravoNia.Utility.Rounding.DownExact);
                maskDest = new System.Drawing.Rectangle(new System.Drawing.Point(offset, 0),
                    DravoNia.Utility.DrawUtil.Scale(mask.Size, scale, DravoNia.Utility.Rounding.DownExact));
            }
            else
            {
                pt.Y -= offset;
                maskPt = DravoNia.Utility.DrawUtil.ScaleBack(pt, scale, DravoNia.Utility.Rounding.DownExact);
                maskDest = new System.Drawing.Rectangle(new System.Drawing.Point(0, offset),
                    DravoNia.Utility.DrawUtil.Scale(mask.Size, scale, DravoNia.Utility.Rounding.DownExact));
            }

            // A pointer in the letterbox margins or outside the box yields Empty; sel is assigned
            // in every return path, so callers may read the field instead of the result.
            if (!new System.Drawing.Rectangle(System.Drawing.Point.Empty, mask.Size).Contains(maskPt)) return sel = (int)CellComponents.Empty;
            // The blue byte of the mask pixel is the component code, which the rest of the class
            // treats as bit flags that can be OR-ed and AND-ed.
            int c = mask.Image.GetPixel(maskPt.X, maskPt.Y).B;
            // With Ctrl held, any code with a bit set in its low four bits is widened to Cell, so
            // the whole cell is detected wherever part of it is hovered.
            if (ctrlDown && (c & (0xff >> 4)) > 0) c = (int)CellComponents.Cell;  // If ctrl is down, don't detect anything, include all components
            return sel = c;
        }

        // Determines if a selection (components) can be defined
        private static bool CanRelate(int c)
        {
            // Empty and Neighbor cannot take part in a shift-click pair; every other code can.
            return c != (int)CellComponents.Empty &&
                c != (int)CellComponents.Neighbor;
        }

        // To define all selection (components)
        private static string ToString(int c)
        {
            // The doubled ampersand shows as a single one in the label, because a label with
            // mnemonics enabled treats a single ampersand as an access-key marker. Codes not
            // listed return an empty string.
            switch ((CellComponents)c)
            {
                case CellComponents.Cell:
                    return "Whole Cell";
                case CellComponents.Nucleus:
                    return "Nucleus";
                case CellComponents.Bodies:
                    return "Spot && Fiber";
                case CellComponents.Cytoplasm:
                    return "Cytoplasm";
                case CellComponents.Boundary:
                    return "Cell Boundary";
                case CellComponents.Neighbor:
                    return "Intercellular";
                default:
                    return "";
            }
        }

        // Configures the TabStrip when any component is selected on the cell mask
        private void ConfigTab(int index)
        {
            // Deselects every other row first so that at most one category row stays selected.
            foreach (ListViewItem lvItem in categoryListView.SelectedItems)
            {
                if (lvItem.Index != index) lvItem.Selected = false;
            }

            // Checked is set before Selected so that listView1_ItemSelectionChanged sees a checked
            // row and only selects the matching tab, instead of taking its unchecked branch.
            // Indexes outside the list are ignored.
            if (index >= 0 && index < categoryListView.Items.Count)
            {
                categoryListView.Items[index].Checked = true;
                categoryListView.Items[index].Selected = true;
            }
        }

        // Configures a selection (single component)
        private bool Config(int c)
        {
            // Only boundary, cytoplasm, whole cell and nucleus can be picked alone; anything else,
            // or any mode other than Cell, returns false and the click handler reports it as
            // unsupported.
            if (c == (int)CellComponents.Bodies || c == (int)CellComponents.Neighbor) return false;
            if (mode != MeasurementConfigType.Cell) return false;

            // When c is already the only selected component, no row is touched but the call still
            // counts as success.
            if (selectedMask1 != c || selectedMask2 != 0)
            {
                switch ((CellComponents)c)
                {
                    case CellComponents.Boundary:
                        ConfigTab(0);
                        break;
                    case CellComponents.Cytoplasm:
                        ConfigTab(1);
                        break;
                    case CellComponents.Cell:
                        ConfigTab(2);
                        break;
                    case CellComponents.Nucleus:
                        ConfigTab(3);
                        break;
                    case CellComponents.Bodies:
                        ConfigTab(4);
                        break;
                    case CellComponents.Neighbor:
                        ConfigTab(14);
                        break;
                    default:
                        return false;
                }
            }
            // postSelection makes UpdateMask show the selection colors until the next mouse move,
            // Ctrl press or mouse leave clears it.
            return postSelection = true;
        }

        // If it receives two parameters, detects two squares being combined, otherwise one. 
        private bool Config(int c1, int c2)
        {
            if (c1 == (int)CellComponents.Bodies || c1 == (int)CellComponents.Neighbor) return false;
            if (c2 == (int)CellComponents.Bodies || c2 == (int)CellComponents.Neighbor) return false;

            if (mode != MeasurementConfigType.Cell) return false;
            if (!CanRelate(c1) || !CanRelate(c2)) return false;
            // A pair that is already selected, in either order, is accepted without touching the
            // rows.
            if (selectedMask1 != c1 || selectedMask2 != c2)
            {
                if (selectedMask1 != c2 || selectedMask2 != c1)
                {
                    int cm, c0;
                    // The row is chosen from the union of the two codes, so the order of the two
                    // clicks does not matter: nucleus then cytoplasm and cytoplasm then nucleus
                    // both reach row 10.
                    CellComponents c12 = (CellComponents)(c1 | c2);
                    switch (c12)
                    {
                        case CellComponents.Cell:
                            // A union equal to Cell is taken to mean one of the two is the whole
                            // cell: cm is the argument equal to Cell (c2 if neither is) and c0 the
                            // other, and c0 picks the row. Whole cell paired with itself leaves c0
                            // as Cell and returns false.
                            cm = c1 == (int)CellComponents.Cell ? c1 : c2;
                            c0 = c1 == cm ? c2 : c1;
                            switch ((CellComponents)c0)
                            {
                                case CellComponents.Bodies:
                                    ConfigTab(7);
                                    break;
                                case CellComponents.Nucleus:
                                    ConfigTab(11);
                                    break;
                                case CellComponents.Boundary:
                                    ConfigTab(12);
                                    break;
                                default:
                                    return false;
                            }
                            break;
                        case CellComponents.Bodies | CellComponents.Boundary:
                            ConfigTab(5);
                            break;
                        case CellComponents.Bodies | CellComponents.Cytoplasm:
                            ConfigTab(6);
                            break;
                        case CellComponents.Nucleus | CellComponents.Bodies:
                            ConfigTab(8);
                            break;
                        case CellComponents.Nucleus | CellComponents.Boundary:
                            ConfigTab(9);
                            break;
                        case CellComponents.Nucleus | CellComponents.Cytoplasm:
                            ConfigTab(10);
                            break;
                        case CellComponents.Cytoplasm | CellComponents.Boundary:
                            ConfigTab(13);
                            break;
                        default:
                            return false;
                    }
                }
            }

            // Reached also when the pair was already selected, so postSelection is set in both
            // cases.
            return postSelection = true;
        }

        // This method updates the mask image by changing colors 
        private void UpdateMask()
        {
            if (mask == null) return;

            // Refreshes sel and maskDest before choosing colors, so Paint always draws into the
            // rectangle computed from the current picture box size.
            this.SenseComponent();

            // If no hovering or clicking
            if (postSelection || (preSel == 0 && sel == 0) || (preSel == selectedMask1 && sel == selectedMask2) || (preSel == selectedMask2 && sel == selectedMask1))
            {
                // Selection view: after a click, with nothing hovered or pending, or when the
                // hovered pair is the selected pair in either order. The mask shows the union of
                // the selected components, with the shared bits given the intersection color last.
                mask.SetMaskConfig(selectedMask1 | selectedMask2);
                mask.SetMaskColors(selectedMask1, selection1Color);
                mask.SetMaskColors(selectedMask2, selection2Color);
                mask.SetMaskColors(selectedMask1 & selectedMask2, selectionIntersectionColor);
                ModelPictureBox.Invalidate();
                label2.Text = "";
                return;
            }

            // If hovering two components that can be combined 
            if (CanRelate(preSel) && CanRelate(sel))
            {
                // Hover view for a pending shift-click component (preSel) plus the component under
                // the pointer; the label names both.
                mask.SetMaskConfig(preSel | sel);
                mask.SetMaskColors(preSel, hover1Color);
                mask.SetMaskColors(sel, hover2Color);
                mask.SetMaskColors(preSel & sel, hoverIntersectionColor);
                ModelPictureBox.Invalidate();
                label2.Text = string.Format("{0} / {1}", ToString(preSel), ToString(sel));
                return;
            }

            // If only the first component is detected 
            if (preSel != (int)CellComponents.Empty)
            {
                // preSel is set but the pointer is over something that cannot pair with it, so
                // only the pending component is lit and the label waits for a second pick.
                mask.SetMaskConfig(preSel);
                mask.SetMaskColors(preSel, hover1Color);
                ModelPictureBox.Invalidate();
                label2.Text = string.Format("{0} / ...", ToString(preSel));
                return;
            }

            // If only the second component is detected in combination 
            if (sel != (int)CellComponents.Empty)
            {
                // Plain hover over one component; with Shift held the label already hints that a
                // second component is expected.
                mask.SetMaskConfig(sel);
                mask.SetMaskColors(sel, hover1Color);
                ModelPictureBox.Invalidate();

                if (shiftDown)
                {
                    label2.Text = string.Format("{0} / ...", ToString(sel));
                }
                else
                {
                    label2.Text = ToString(sel);
                }
            }
        }

        // Adds a category tab to the features panel
        private bool AddTabToTabStrip(int index, MeasurementCategory category, bool IsVisible)
        {
            // Returns false for a negative index, a null category or a category with no features;
            // in those cases no tab is made and the constructor's counter does not advance.
            if (index < 0 || category == null) return false;

            // if the number of features > 0
            if (category.FeatureCount > 0)
            {

                TabItem newTab = new TabItem();                        // create a TabItem and set its variables
                newTab.Name = "CategoryTab" + index.ToString();
                newTab.Text = category.CategoryName;
                newTab.Visible = IsVisible ? true : false;

                // A category with features but none selected gets a hidden tab, which ShowTab can
                // later make visible.
                if (category.SelectedFeatureCount == 0)
                    newTab.Visible = false;

                categoryTabStrip.Tabs.Add(newTab);                      //add the TabItem to the categoryTabStrip 

            }
            else  // if the number of features == 0
            {
                return false;
            }

            return true;
        }

        // Adds category in category tree to the features panel
        // Notes this method involves a TreeView Node (see .Net TreeView Node)
        private bool ShowFeatureTree(MeasurementCategory category, bool isNewTab)
        {
            // Returns false only for a null category; otherwise the tree is always rebuilt from
            // scratch.
            if (category == null)
                return false;

            // A category shown for the first time with no feature selected gets its whole default
            // group selected, so its tab does not open on an empty selection.
            if (isNewTab && category.SelectedFeatureCount == 0)
            {
                category.DefaultGroup.SelectAllFeatures();
            }

            // Groups whose every feature is skipped come back as null from AddTreeNodes and are
            // left out, so the tree can have zero to three root nodes; only the default group is
            // expanded.
            featureTreeView.Nodes.Clear();
            TreeNode node = AddTreeNodes("DEFAULT", category.DefaultGroup, true, System.Drawing.Color.Black);
            if (node != null) featureTreeView.Nodes.Add(node);

            TreeNode additionalNode = AddTreeNodes("ADDITIONAL", category.AdditionalGroup, false, System.Drawing.Color.Black);
            if (additionalNode != null) featureTreeView.Nodes.Add(additionalNode);

            TreeNode robustNode = AddTreeNodes("ROBUST", category.RobustGroup, false, System.Drawing.Color.Black);
            if (robustNode != null) featureTreeView.Nodes.Add(robustNode);

            return true;
        }

        // Help to build a feature tree on the left panel when the whole cell is selected
        // Notes this method involves a TreeView Node (see .Net TreeView Node)
        private TreeNode AddTreeNodes(string groupName, MeasurementGroup group, bool shouldExpand, System.Drawing.Color color)
        {
            if (group == null)
                return null;

            // Node captions show counts; the captions are corrected below when features are
            // skipped. A group counts as checked when any of its features is selected.
            TreeNode defaultNode = new TreeNode(groupName + ": " + group.FeatureCount); // create the group node 
            defaultNode.Checked = group.SelectedFeatureCount > 0 ? true : false;
            defaultNode.ForeColor = color;   // set up the color
            if (shouldExpand)
                defaultNode.Expand();

            int count = 0;
            foreach (MeasurementList mlist in group.MeasurementLists)
            {

                // Null or empty measurement lists are skipped and give no node.
                if (mlist != null && mlist.Count > 0)
                {
                    TreeNode listNode = new TreeNode(mlist.ListType + ": " + mlist.Count);  // the amount of nodes under a list node 
                    listNode.ForeColor = color;
                    int realCount = 0;
                    int numChecked = 0;

                    foreach (SingleMeasurement measurement in mlist.Features)
                    {
                        // Measurements whose Feature1 is of type Blank get no node and are not
                        // counted.
                        if (DravoNia.Measurement.FeatureCalculation.SVCellFeatureMgr.GetFeatureType(measurement.Feature1) !=
                            DravoNia.Measurement.FeatureCalculation.OfcMeasure.Blank)
                        {
                            realCount++;
                            TreeNode checkNode = new TreeNode(measurement.Name);
                            checkNode.Checked = measurement.IsSelected;
                            if (measurement.IsSelected) numChecked++;
                            checkNode.ForeColor = color;
                            checkNode.Tag = measurement;
                            listNode.Nodes.Add(checkNode);        // add check node under the list node 
                        }
                    }
                    if (realCount > 0)
                    {
                        // Example: a list of 5 measurements with 2 of type Blank is captioned with
                        // 3; a list whose measurements are all Blank is dropped entirely.
                        if (realCount != mlist.Count) listNode.Text = mlist.ListType + ": " + realCount;
                        listNode.Checked = numChecked > 0 ? true : false;
                        defaultNode.Nodes.Add(listNode);
                        count += realCount;
                    }
                }
            }

            // The group caption is recounted the same way from the lists kept.
            if (group.FeatureCount != count)
            {
                defaultNode.Text = groupName + ": " + count;
            }

            // A group with no remaining features yields null rather than an empty node.
            return (count > 0) ? defaultNode : null;
        }


        /// <summary>
        /// Shows and selects the tab of a category
        /// </summary>
        /// <param name="categoryName">category name of the tab</param>
        /// <param name="IsNewTab">set to true if the tab was hidden before</param>
        /// <returns>always true</returns>
        private bool ShowTab(string categoryName, ref bool IsNewTab)
        {
            // Only the first tab whose text equals the name is handled; if none matches, nothing
            // is selected and IsNewTab stays false.
            IsNewTab = false;

            // if the tab text matches the categoryName and the tab was hidden, the tab is a new tab 
            foreach (TabItem tab in categoryTabStrip.Tabs)
            {
                if (tab.Text.Equals(categoryName))
                {
                    if (!tab.Visible)
                    {
                        tab.Visible = true;
                        IsNewTab = true;
                    }

                    // Makes that a selected tab is the tab with the 'new' categoryName 
                    categoryTabStrip.SelectedTab = tab;

                    break;
                }
            }

            return true;
        }

        // Updates the context menu in the Feature panel
        // called when initializing the panel
        private bool UpdateCategoryContextMenu()
        {
            // The list check marks are reset first and then set again for each visible tab, so
            // after this call a row is checked exactly when a visible tab has its text.
            categoryContextMenuStrip.Items.Clear();  // cleaning up
            foreach (ListViewItem item in categoryListView.Items)
            {
                item.Checked = false;
            }

            // Menu entries follow tab order, not list order, and hidden tabs are left out.
            foreach (TabItem tab in categoryTabStrip.Tabs)   // for each tab, show corresponding items in menu
            {
                if (tab.Visible)
                {
                    categoryContextMenuStrip.Items.Add(tab.Text);

                    foreach (ListViewItem item in categoryListView.Items)
                    {
                        if (item.Text.Equals(tab.Text))
                        {
                            item.Checked = true;
                            break;
                        }
                    }
                }
            }

            return true;
        }
        #endregion

        #region Event Handler

        // This method sets the list view invisible after it's shown 
        private void MeasurementConfigForm_Shown(object sender, EventArgs e)
        {
            // The list stays on the form as a hidden holder of category names and check marks;
            // code still selects and checks its rows.
            categoryListView.Visible = false;
        }

        private void listView1_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {

            // A checked row stands for a visible tab, so selecting it just selects that tab;
            // deselecting it does nothing.
            if (e.Item.Checked)
            {
                if (e.IsSelected)
                {
                    foreach (TabItem t in categoryTabStrip.Tabs)
                        if (t.Text.Equals(e.Item.Text)) { categoryTabStrip.SelectedTab = t; break; }
                }
            }
            else
            {
                // The tab is found by its category name, since categories without features have
                // no tab.
                TabItem tabItem = null;
                foreach (TabItem t in categoryTabStrip.Tabs)
                    if (t.Text.Equals(e.Item.Text)) { tabItem = t; break; }
                if (tabItem == null)
                    return;
                TabControlPanel tabControlPanel = (TabControlPanel)tabItem.AttachedControl;
                // For an unchecked row, selecting shows and selects its tab, and deselecting hides
                // it.
                if (e.IsSelected)
                {
                    tabItem.Visible = true;
                    categoryTabStrip.SelectedTab = tabItem;
                }
                else
                {
                    tabItem.Visible = false;
                }
            }
        }


        // Handles the mouse click
        private void pictureBox1_MouseClick(object sender, MouseEventArgs e)
        {
            // Right clicks are ignored.
            if (e.Button == MouseButtons.Right) return;
            // Clicks are ignored until the mouse moves after a selection, so a second click in
            // place does not reselect.
            if (postSelection) return;

            // No selection is possible without a template or while it is read-only.
            if (measTemplate == null || measTemplate.IsReadOnly) return;

            // A plain click on empty background fails Config but is not reported, because sel is
            // Empty there.
            if (!shiftDown)
            {
                if (!Config(sel) && sel != (int)CellComponents.Empty)
                {
                    label2.Text = "Configuration not supported.";
                    return;
                }
            }
            else
            {
                // First shift-click stores the component as preSel if it can pair; Empty and
                // Neighbor are ignored.
                if (preSel == (int)CellComponents.Empty)
                {
                    if (CanRelate(sel))
                    {
                        preSel = sel;
                    }
                }
                else
                {
                    // Second shift-click configures the pair; when it fails, preSel is kept, so
                    // the user can shift-click another component against the same first pick.
                    if (!Config(preSel, sel) && sel != (int)CellComponents.Empty)
                    {
                        label2.Text = "Configuration not supported.";
                        return;
                    }
                    preSel = (int)CellComponents.Empty;
                }
            }
        }

        // Handles the mouse move 
        private void pictureBox1_MouseMove(object sender, MouseEventArgs e)
        {
            // Gives focus to the parent when this form lacks it.
            if (!this.ContainsFocus) this.Parent.Focus();

            // Mouse events with an unchanged location are skipped, so the mask is not recolored
            // and postSelection is not cleared without real movement.
            if (e.Location != lastLoc)
            {
                lastLoc = e.Location;
                postSelection = false;
                UpdateMask();
            }
        }

        // Handles the mouse leave
        private void pictureBox1_MouseLeave(object sender, EventArgs e)
        {
            // Resetting lastLoc makes the next entry count as a move, and clearing postSelection
            // returns the mask to the selection view.
            this.lastLoc = DravoNia.Utility.DrawUtil.NaPoint;
            postSelection = false;
            UpdateMask();
        }

        // Handles the size change of the form
        protected override void OnClientSizeChanged(EventArgs e)
        {
            base.OnClientSizeChanged(e);

            // The hidden list is forced invisible whenever it would extend below the picture box.
            if (categoryListView.Bottom > ModelPictureBox.Bottom)
            {
                categoryListView.Visible = false;
            }

            // The picture box may have been resized, so maskDest must be recomputed before the
            // next paint.
            UpdateMask();

            // Keeps the hover label 15 pixels from the top whatever its anchor did during the
            // resize.
            label2.Location = new System.Drawing.Point(label2.Left, 15);
        }

        // Handles the key pressed-down
        private void MeasurementConfigForm_KeyDown(object sender, KeyEventArgs e)
        {
            // The flags block key auto-repeat from redoing this work. Pressing Ctrl clears
            // postSelection so the widened whole-cell hover shows at once.
            if (e.KeyCode == Keys.ControlKey && !ctrlDown)
            {
                this.ctrlDown = true;
                postSelection = false;
                UpdateMask();
            }
            else if (e.KeyCode == Keys.ShiftKey && !shiftDown)
            {
                // Shift only changes the hover label; pairing happens on clicks.
                this.shiftDown = true;
                UpdateMask();
            }
        }
       
        // Handles the key is up
        private void MeasurementConfigForm_KeyUp(object sender, KeyEventArgs e)
        {
            // Delete hides the selected tab and unchecks the list row with its category name,
            // which removes the category from the visible set.
            if (e.KeyCode == Keys.Delete)
            {
                TabItem item = categoryTabStrip.SelectedTab;

                if (item != null)
                {
                    // The selected tab's category name picks the list row to uncheck, and the tab
                    // is hidden.
                    int index = Array.IndexOf(ConfigList, item.Text);

                    // A tab whose name has no list row is left visible.
                    if (index >= 0 && index < categoryListView.Items.Count)
                    {
                        categoryListView.Items[index].Selected = false;
                        categoryListView.Items[index].Checked = false;
                        item.Visible = false;
                    }
                }
            }
            else if (e.KeyCode == Keys.ControlKey)
            {
                ctrlDown = false;
                UpdateMask();
            }
            else if (e.KeyCode == Keys.ShiftKey)
            {
                // Releasing Shift drops any pending first pick of a pair.
                preSel = (int)(CellComponents.Empty); // or = 0;
                shiftDown = false;
                UpdateMask();
            }
        }

        // Handles the picture box painting
        private void pictureBox1_Paint(object sender, PaintEventArgs e)
        {
            if (mask != null)
            {
                // maskDest comes from the last SenseComponent call, made by UpdateMask on resize
                // and mouse events.
                mask.Draw(e.Graphics, maskDest);
            }
        }

        // Handles the indexes of tab changing 
        private void SelectedTabChanged(object sender, TabStripTabChangedEventArgs e)
        {
            // Both masks are cleared first, so a tab with no mapping, or no selected tab, leaves
            // nothing highlighted.
            selectedMask1 = selectedMask2 = 0;
            // The row index of the tab's category name drives the mapping; with no selected tab
            // IndexOf gets null and returns -1, which falls to the default case.
            int index = Array.IndexOf(ConfigList, categoryTabStrip.SelectedTab?.Text);

            switch (mode)
            {
                case MeasurementConfigType.Cell:
                    // This mapping is the reverse of the rows chosen in Config, so a clicked
                    // component comes back here as the highlighted selection.
                    switch (index)
                    {
                        case 0:  // the cell boundary
                            selectedMask1 = (int)CellComponents.Boundary;
                            break;
                        case 1:  // the cytoplasm
                            selectedMask1 = (int)CellComponents.Cytoplasm;
                            break;
                        case 2:  // the whole cell
                            selectedMask1 = (int)CellComponents.Cell;
                            break;
                        case 3:  // the nucleus
                            selectedMask1 = (int)CellComponents.Nucleus;
                            break;
                        case 4:   // the spot and fiber
                            selectedMask1 = (int)CellComponents.Bodies;
                            break;
                        case 5:   // combination of two at a time
                            selectedMask1 = (int)CellComponents.Boundary;
                            selectedMask2 = (int)CellComponents.Bodies;
                            break;
                        case 6:
                            selectedMask1 = (int)CellComponents.Cytoplasm;
                            selectedMask2 = (int)CellComponents.Bodies;
                            break;
                        case 7:
                            selectedMask1 = (int)CellComponents.Cell;
                            selectedMask2 = (int)CellComponents.Bodies;
                            break;
                        case 8:
                            selectedMask1 = (int)CellComponents.Nucleus;
                            selectedMask2 = (int)CellComponents.Bodies;
                            break;
                        case 9:
                            selectedMask1 = (int)CellComponents.Boundary;
                            selectedMask2 = (int)CellComponents.Nucleus;
                            break;
                        case 10:
                            selectedMask1 = (int)CellComponents.Cytoplasm;
                            selectedMask2 = (int)CellComponents.Nucleus;
                            break;
                        case 11:
                            selectedMask1 = (int)CellComponents.Cell;
                            selectedMask2 = (int)CellComponents.Nucleus;
                            break;
                        case 12:
                            selectedMask1 = (int)CellComponents.Cell;
                            selectedMask2 = (int)CellComponents.Boundary;
                            break;
                        case 13:
                            selectedMask1 = (int)CellComponents.Cytoplasm;
                            selectedMask2 = (int)CellComponents.Boundary;
                            break;
                        case 14:
                            selectedMask1 = (int)CellComponents.Neighbor;
                            break;
                        default:
                            break;
                    }
                    break;

                default:
                    break;
            }

            UpdateMask();
        }

        // Changes the configuration mode 
        private void sideBar1_ItemClick(object sender, EventArgs e)
        {
            ButtonItem item = sender as ButtonItem;
            if (item == null) return;

            // Only Cell changes the mode; the Mode setter ignores a click that picks the current
            // mode. The other buttons do nothing.
            switch (item.Text)
            {
                case "Cell":
                    Mode = MeasurementConfigType.Cell;
                    break;
   
                case "Neuron":
                case "Spine":
                case "Tissue":
                    break;

            }
        }

        // Pop-up a Category lis when clicking the context menu 
        private void pullDownMenuButton_Click(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            // Opens the menu just below the button's bottom left corner.
            categoryContextMenuStrip.Show(btn, new System.Drawing.Point(0, btn.Height));
        }

        // Changes a Category by choosing from the list
        private void categoryContextMenuStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem != null)
            {
                String categoryName = e.ClickedItem.Text;

                // Only the tab is selected here; the tab strip's own change handler refreshes the
                // tree and the mask.
                foreach (TabItem tab in categoryTabStrip.Tabs)
                {
                    if (tab.Text.Equals(categoryName))
                    {
                        categoryTabStrip.SelectedTab = tab;
                        break;
                    }
                }
            }
        }

        // Changes the feature tree when the tab changes
        private void categoryTabStrip_TabIndexChanged(object sender, EventArgs e)
        {
     
            // Rebuilds the tree for the selected tab without the new-tab default selection.
            string categoryName = categoryTabStrip.SelectedTab.Text;
            MeasurementCategory category = null;

            foreach (MeasurementCategory cat in measTemplate.Config.Categories)
            {
                if (cat.CategoryName.Equals(categoryName))
                {
                    category = cat;
                    ShowFeatureTree(category, false);
                    categoryLabel.Text = categoryName;
                    break;
                }
            }
        }

        // Makes the feature tree always match the current tab, and shows tab if necessary
        private void categoryTabStrip_SelectedTabChanged(object sender, TabStripTabChangedEventArgs e)
        {
            if (measTemplate != null)
            {

                // The tab text is matched against category names; if no category matches, the tree
                // is not touched.
                string categoryName = categoryTabStrip.SelectedTab.Text;
                MeasurementCategory category = null;
                bool isNewTab = false;

                // shows tab of the current category
                foreach (MeasurementCategory cat in measTemplate.Config.Categories)
                {
                    if (cat.CategoryName.Equals(categoryName))
                    {
                        category = cat;
                        // ShowTab runs first so isNewTab is known and a newly shown tab is already
                        // visible when the menu and list marks are rebuilt, before the tree is
                        // built.
                        ShowTab(categoryName, ref isNewTab);

                        // updates the tab counts
                        UpdateCategoryContextMenu();

                        // makes the feature tree in sync with its tab
                        ShowFeatureTree(category, isNewTab);
                        categoryLabel.Text = categoryName;
                        break;
                    }
                }

                // Runs whether or not a category matched, so the mask highlight always follows the
                // tab.
                SelectedTabChanged(sender, e);
            }
        }

        // Handles the feature check signal
        private void featureTreeView_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // if you don't have permission, checking is forbidden 
            if (measTemplate.IsReadOnly) return;  

            // Only react to checks made by the user, not by code
            if (e.Action != TreeViewAction.Unknown)
            {
                // there are two cases: 
                // 1) if a node has child nodes, sets all children to its check state
                // 2) if a node has no child node, updates its measurement selection
                if (e.Node.Nodes.Count > 0)
                {
                    // Checks made here and in CheckAllParentNodes come back to this handler with
                    // an Unknown action and are ignored by the test above, which stops recursion.
                    CheckAllChildNodes(e.Node, e.Node.Checked);
                }
                else
                {
                    // A leaf's check is stored in its measurement; leaves without a tag are left
                    // alone.
                    if (e.Node.Tag != null && e.Node.Tag != null)
                    {
                        SingleMeasurement meas = e.Node.Tag as SingleMeasurement;
                        meas.IsSelected = e.Node.Checked;
                    }
                }

                // Runs after the child update, so parents see the final state of their children.
                CheckAllParentNodes(e.Node);
            }

        }

        // Forces to check all child nodes when the node checkBox is checked
        // This means all the properties under this node are selected
        private void CheckAllChildNodes(TreeNode treeNode, bool nodeChecked)
        {
            // Recurses through the whole subtree; only leaves carry measurements, so only leaves
            // change IsSelected.
            foreach (TreeNode node in treeNode.Nodes)
            {
                // checks all nodes it has when the parent node is checked 
                node.Checked = nodeChecked;
                if (node.Nodes.Count > 0)
                {
                    CheckAllChildNodes(node, nodeChecked);
                }
                else
                {
                    if (node.Tag != null && node.Tag != null)
                    {
                        SingleMeasurement meas = node.Tag as SingleMeasurement;
                        meas.IsSelected = nodeChecked;
                    }
                }
            }
        }

        // Checks all parent nodes when a child node is checked
        //  This means a property is selected, its category needs to be selected too
        private void CheckAllParentNodes(TreeNode treeNode)
        {
            // A parent is checked when any child is checked. Example: unchecking the last checked
            // feature of a list unchecks the list node, and the group node too if no other list
            // has a checked child.
            if (treeNode.Parent != null)
            {
                bool isChecked = false;

                // This 'for loop' checks if any sibling node has been checked
                foreach (TreeNode node in treeNode.Parent.Nodes)
                {
                    if (node.Checked)
                    {
                        isChecked = true;
                        break;
                    }
                }

                treeNode.Parent.Checked = isChecked ? true : false;

                // then goes up the tree and check if the top level category has been checked
                CheckAllParentNodes(treeNode.Parent);
            }
        }

        public void UpdateView()
        {
        }

        public void UpdateModel()
        {
        }

        // This method locks/unlocks the feature tree
        private void readOnlyCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (measTemplate != null)
            {
                // The same IsReadOnly flag makes BeforeCheck cancel tree checks and makes mask
                // clicks do nothing.
                measTemplate.IsReadOnly = readOnlyCheckBox.Checked;
            }

        }

        // This method checks if the feature tree is locked then unchecks or checks a node
        private void featureTreeView_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            // Cancelling before the check keeps the node's box unchanged, so AfterCheck never runs
            // for it.
            if (measTemplate.IsReadOnly) e.Cancel = true;
        }

        // Handles the resizing of the whole model picturebox
        private void ModelPictureBox_Resize(object sender, EventArgs e)
        {
            // Recomputes maskDest for the new box size through SenseComponent.
            UpdateMask();
        }

        // This method handles the check status of the field measurement checkBox
        private void fieldMeasCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (measTemplate != null)
            {
                // Stores the check box state directly on the template; nothing else in the form
                // reads it.
                measTemplate.IsFieldMeasurement = fieldMeasCheckBox.Checked;
            }
        }
        #endregion



        #region Members
        // Logging messages
        static private DravoNia.Utility.LogMessenger Msg = new DravoNia.Utility.LogMessenger("MeasurementConfigForm");

        // Mode
        MeasurementConfigType mode;

        // Images
        System.Drawing.Bitmap cellDisplay;      // cell image
        /// <summary>
        /// Source of the Cell mode mask; its pixels' blue bytes are the component codes read by
        /// SenseComponent.
        /// </summary>
        System.Drawing.Bitmap cellMask;         // cell mask

        // Drawing
        MaskOverlayImageDrawing mask;           // draw the cell/mask
        /// <summary>
        /// Size of the mask in image pixels, used to scale between mask and picture box.
        /// </summary>
        System.Drawing.SizeF maskSize;
        /// <summary>
        /// Where the mask is drawn inside the picture box, set by each SenseComponent call.
        /// </summary>
        System.Drawing.Rectangle maskDest;      // define where to draw the mask

        // Controllers
        int sel = 0, preSel = 0;                // define the selection
        /// <summary>
        /// sel is the component under the pointer and preSel the pending first pick of a
        /// shift-click pair; selectedMask1 and selectedMask2 are the selected components, the
        /// second zero for a single selection.
        /// </summary>
        int selectedMask1 = 0, selectedMask2 = 0;
        /// <summary>
        /// Track whether Ctrl and Shift are held, as set by the form's key handlers; KeyPreview
        /// lets the form see them before child controls.
        /// </summary>
        bool ctrlDown = false, shiftDown = false;
        /// <summary>
        /// True right after a successful Config until the mouse moves or leaves or Ctrl is pressed;
        /// while true, UpdateMask shows the selection and clicks are ignored.
        /// </summary>
        bool postSelection = false;             // check if selection happens

        // Measurement Template and Configuration
        MeasurementTemplate measTemplate;
        #endregion


        #region Accessors

        /// <summary>
        /// Setting a new mode reinitialises the mask and list through InitMode, which also stores
        /// the mode; setting the current mode does nothing.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        private MeasurementConfigType Mode
        {
            get { return mode; }
            set
            {
                if (value == mode) return;
                InitMode(value);
            }
        }

        // Helps to show the context drop list in the Feature panel 
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        private string[] ConfigList
        {
            // Returns a fresh snapshot of the list rows' texts, so Array.IndexOf on it maps a
            // category name to its row position.
            get
            {
                string[] list = new string[categoryListView.Items.Count];
                for (int n = 0; n < list.Length; n++)
                {
                    list[n] = categoryListView.Items[n].Text;
                }
                return list;
            }
            set
            {
                // Replaces all rows; a null value leaves the list empty.
                categoryListView.Items.Clear();
                if (value == null) return;
                for (int n = 0; n < value.Length; n++)
                {
                    categoryListView.Items.Add(value[n]);
                }
            }
        }
        #endregion
        /// <summary>
        /// The form itself serves as its own container.
        /// </summary>
        public Form ContainerForm
        {
            get { return this; }
        }


        #region IView Members
        /// <summary>
        /// Any value that is not a MeasurementTemplate sets the template to null.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IModel Model
        {
            get { return measTemplate; }
            set { measTemplate = value as MeasurementTemplate; }
        }

        /// <summary>
        /// Selection state is kept by the main form's object explorer, keyed by this view's model.
        /// </summary>
        bool IView.Selected
        {
            get { return MainForm.Instance.SVCellObjectExplorer.IsSelected(Model); }
            set { MainForm.Instance.SVCellObjectExplorer.SetSelected(Model, value); }
        }

        void IView.Close()
        {
            Close();
        }

        bool IView.Visible
        {
            get { return Visible; }
            set { Visible = value; }
        }
        #endregion
    }
}
