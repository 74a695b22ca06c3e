/*
 * Shows a measurement template as a cell picture with a color-coded component overlay, a hidden
 * checkable category list, a tab strip of categories and a tree view of the selected category's
 * features. Setting TemplateConfig rebuilds the list, tabs and context menu from the template's
 * categories, and from then on these three views are kept in step by matching category names.
 * Mouse moves read the overlay pixel under the cursor in SenseComponent, and UpdateMask recolors
 * the overlay and the hover label from it. A click, or two Shift-clicks for a pair, maps
 * components to a list position through Config and ConfigTab, which selects that category's tab. A
 * tab change maps the list position back to component flags in SelectedTabChanged, so the
 * highlight follows the tab, while Ctrl and Shift state comes from key events on this control and
 * its parent.
 */
namespace ValbeVio.SVMeasurement.Views
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	using DevComponents.DotNetBar;
	using ValbeVio.MainGUI.Utility;
	using ValbeVio.MainGUI;
	using ValbeVio.SVMeasurement.Recipes;
	using DravoNia.Imaging;
	using DravoNia.Utility;

	public class MeasurementConfigPanel : UserControl
	{
		/// <summary>
		/// Overlay source for every template type other than Cell; see UpdateImage.
		/// </summary>
		Bitmap blank = ImageUtil.MakeGrayscale(256, 256);

		#region Declaration
		private static LogMessenger Msg = new LogMessenger("MeasurementConfigPanel");

		#region Properties

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public MeasurementTemplate TemplateConfig
		{
			get { return template; }
			set
			{
				// A null template or null Config throws. Assigning the instance already held
				// returns at once, so the views are not rebuilt.
				if (value == null || value.Config == null)
					throw new Exception("Invalid MeasurementTemplate");
				if (value == this.template)
					return;

				this.template = value;

				// Update image properties
				UpdateImage(value.ConfigType);

				// All three views are rebuilt together. The selection handlers match tabs and list
				// items by category name.
				cheatListView.Items.Clear();        // Clear control configuration
				configContextMenuStrip.Items.Clear(); // Clear categories
				configTabStrip.Tabs.Clear();        // Clear tabs

				// Add categories into view
				int index = 1;
				// index starts at 1 and advances only when a tab is really added, so tab names run
				// CategoryTab1, CategoryTab2 and so on over categories that have features. Every
				// category still gets a list item, so list positions and tab positions can differ.
				foreach (MeasurementCategory c in value.Config.Categories)
				{
					if (AddTabToTabStrip(index, c, true))
						index++;

					cheatListView.Items.Add(c.CategoryName);
				}

				if (Visible)
				{
					if (!cheatListView.Visible)
					{
						cheatListView.Visible = true;
						cheatListView.Visible = false;
					}
				}

				// Synchronize category check list
				UpdateCategoryContextMenu();
				// Runs after UpdateImage replaced the overlay, so the sensed component and the
				// drawing rectangle are recomputed for the new mask size.
				UpdateMask();
				configTabStrip.Update();
			}
		}

		/// <summary>
		/// List item texts in list order. SelectedTabChanged and the Delete key use Array.IndexOf
		/// on this snapshot to turn a tab's category name into a list position.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		private string[] ConfigList
		{
			get
			{
				string[] strings = new string[cheatListView.Items.Count];
				for (int i = 0; i < strings.Length; i++)
					strings[i] = cheatListView.Items[i].Text;
				return strings;
			}
			set
			{
				// A null array leaves the list empty.
				cheatListView.Items.Clear();

				if (value == null)
					return;

				for (int i = 0; i < value.Length; i++)
					cheatListView.Items.Add(value[i]);

				if (Visible && !cheatListView.Visible)
					cheatListView.Visible = false;
			}
		}

		/// <summary>
		/// Gives callers the tab strip itself; selecting a tab through it still raises
		/// SelectedTabChanged here.
		/// </summary>
		public TabStrip ConfigTabStrip
		{
			get { return configTabStrip; }
		}

		#endregion

		/// <summary>
		/// Last mouse position seen in picture box coordinates; reset to DrawUtil.NaPoint when the
		/// mouse leaves.
		/// </summary>
		private Point lastLoc = DrawUtil.NaPoint;
		private MeasurementTemplate template;
		private Bitmap cellDisplay;
		private Bitmap cellMask;
		/// <summary>
		/// Overlay whose image's blue channel SenseComponent reads and whose colors UpdateMask
		/// sets.
		/// </summary>
		private MaskOverlayImageDrawing mask;
		/// <summary>
		/// Cached overlay size used for the zoom math in SenseComponent.
		/// </summary>
		private SizeF maskSize;
		/// <summary>
		/// Where Paint draws the overlay; recomputed by every SenseComponent call.
		/// </summary>
		private Rectangle maskDest;

		/// <summary>
		/// sel is the component value under the cursor from the last SenseComponent, 0 outside the
		/// image. preSel is the first component of a pending Shift pair, 0 when none is pending.
		/// </summary>
		private int sel, preSel;
		/// <summary>
		/// Component flags of the selected tab, set by SelectedTabChanged; 0 when none apply.
		/// </summary>
		private int selectedMask1, selectedMask2;
		private bool ctrlDown, shiftDown;
		/// <summary>
		/// Set by a successful Config. It blocks further left clicks and keeps the selection colors
		/// on screen until the mouse moves or leaves, or Ctrl is pressed.
		/// </summary>
		private bool postSelection;

		/// <summary>
		/// Hover colors apply while pointing; the intersection color marks bits shared by both
		/// hovered components.
		/// </summary>
		private Color hover1Color = Color.FromArgb(16, 64, 240);
		private Color hover2Color = Color.FromArgb(16, 64, 240);
		private Color hoverIntersectionColor = Color.Yellow;

		/// <summary>
		/// Selection colors show the selected tab's components; the intersection color marks their
		/// shared bits.
		/// </summary>
		private Color selection1Color = Color.Orange;
		private Color selection2Color = Color.Orange;
		private Color selectionIntersectionColor = Color.LimeGreen;

		#endregion

		#region Component Designer generated code

		private System.ComponentModel.IContainer components;
		private DevComponents.DotNetBar.PanelEx panelEx1;
		private System.Windows.Forms.PictureBox configPictureBox;
		private System.Windows.Forms.ListView cheatListView;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.Label hoverLabel;
		private DevComponents.DotNetBar.TabStrip configTabStrip;
		private System.Windows.Forms.Button pullDownMenuButton;
		private MeasCategoryTreeView measTreeView;
		private DevComponents.DotNetBar.PanelEx tabStripPanelEx;
		private DevComponents.DotNetBar.PanelEx picturePanelEx;
		private DevComponents.DotNetBar.ExpandableSplitter verticalSplitter;
		private System.Windows.Forms.Label configLabel;
		private System.Windows.Forms.ContextMenuStrip configContextMenuStrip;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// cheatListView starts hidden and is shown by a right click. The picture box zooms its
		/// image, and its mouse, paint and resize events drive the overlay.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MeasurementConfigPanel));
			this.cheatListView = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.panelEx1 = new DevComponents.DotNetBar.PanelEx();
			this.verticalSplitter = new DevComponents.DotNetBar.ExpandableSplitter();
			this.hoverLabel = new System.Windows.Forms.Label();
			this.picturePanelEx = new DevComponents.DotNetBar.PanelEx();
			this.configPictureBox = new System.Windows.Forms.PictureBox();
			this.configLabel = new System.Windows.Forms.Label();
			this.measTreeView = new MeasCategoryTreeView();
			this.tabStripPanelEx = new DevComponents.DotNetBar.PanelEx();
			this.pullDownMenuButton = new System.Windows.Forms.Button();
			this.configContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.configTabStrip = new DevComponents.DotNetBar.TabStrip();
			this.panelEx1.SuspendLayout();
			this.picturePanelEx.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.configPictureBox)).BeginInit();
			this.tabStripPanelEx.SuspendLayout();
			this.SuspendLayout();
			// 
			// cheatListView
			// 
			this.cheatListView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.cheatListView.CheckBoxes = true;
			this.cheatListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.columnHeader1});
			this.cheatListView.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.cheatListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.cheatListView.HideSelection = false;
			this.cheatListView.Location = new System.Drawing.Point(6, 31);
			this.cheatListView.Name = "cheatListView";
			this.cheatListView.Scrollable = false;
			this.cheatListView.Size = new System.Drawing.Size(213, 197);
			this.cheatListView.TabIndex = 0;
			this.cheatListView.UseCompatibleStateImageBehavior = false;
			this.cheatListView.View = System.Windows.Forms.View.Details;
			this.cheatListView.Visible = false;
			this.cheatListView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.cheatListView_ItemSelectionChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Width = 250;
			// 
			// panelEx1
			// 
			this.panelEx1.CanvasColor = System.Drawing.SystemColors.Control;
			this.panelEx1.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
			this.panelEx1.Controls.Add(this.verticalSplitter);
			this.panelEx1.Controls.Add(this.hoverLabel);
			this.panelEx1.Controls.Add(this.picturePanelEx);
			this.panelEx1.Controls.Add(this.measTreeView);
			this.panelEx1.Controls.Add(this.tabStripPanelEx);
			this.panelEx1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelEx1.Location = new System.Drawing.Point(0, 0);
			this.panelEx1.Name = "panelEx1";
			this.panelEx1.Size = new System.Drawing.Size(700, 300);
			this.panelEx1.Style.Alignment = System.Drawing.StringAlignment.Center;
			this.panelEx1.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground;
			this.panelEx1.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground2;
			this.panelEx1.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
			this.panelEx1.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
			this.panelEx1.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
			this.panelEx1.Style.GradientAngle = 90;
			this.panelEx1.TabIndex = 0;
			// 
			// verticalSplitter
			// 
			this.verticalSplitter.BackColor = System.Drawing.SystemColors.Highlight;
			this.verticalSplitter.BackColor2 = System.Drawing.SystemColors.Highlight;
			this.verticalSplitter.BackColor2SchemePart = DevComponents.DotNetBar.eColorSchemePart.None;
			this.verticalSplitter.BackColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.None;
			this.verticalSplitter.Dock = System.Windows.Forms.DockStyle.Right;
			this.verticalSplitter.ExpandFillColor = System.Drawing.SystemColors.Control;
			this.verticalSplitter.ExpandFillColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.None;
			this.verticalSplitter.ExpandLineColor = System.Drawing.SystemColors.ControlText;
			this.verticalSplitter.ExpandLineColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
			this.verticalSplitter.GripDarkColor = System.Drawing.SystemColors.ControlText;
			this.verticalSplitter.GripDarkColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
			this.verticalSplitter.GripLightColor = System.Drawing.SystemColors.ControlLight;
			this.verticalSplitter.GripLightColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.None;
			this.verticalSplitter.HotBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(247)))), ((int)(((byte)(222)))));
			this.verticalSplitter.HotBackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(207)))), ((int)(((byte)(139)))));
			this.verticalSplitter.HotBackColor2SchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedBackground2;
			this.verticalSplitter.HotBackColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.None;
			this.verticalSplitter.HotExpandFillColor = System.Drawing.SystemColors.ControlDark;
			this.verticalSplitter.HotExpandFillColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.None;
			this.verticalSplitter.HotExpandLineColor = System.Drawing.SystemColors.ControlText;
			this.verticalSplitter.HotExpandLineColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
			this.verticalSplitter.HotGripDarkColor = System.Drawing.SystemColors.ControlDarkDark;
			this.verticalSplitter.HotGripDarkColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.None;
			this.verticalSplitter.HotGripLightColor = System.Drawing.SystemColors.ControlLight;
			this.verticalSplitter.HotGripLightColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.None;
			this.verticalSplitter.Location = new System.Drawing.Point(455, 0);
			this.verticalSplitter.Name = "verticalSplitter";
			this.verticalSplitter.Size = new System.Drawing.Size(5, 274);
			this.verticalSplitter.TabIndex = 3;
			this.verticalSplitter.TabStop = false;
			// 
			// hoverLabel
			// 
			this.hoverLabel.AutoSize = true;
			this.hoverLabel.BackColor = System.Drawing.Color.White;
			this.hoverLabel.ForeColor = System.Drawing.Color.DarkGray;
			this.hoverLabel.Location = new System.Drawing.Point(12, 285);
			this.hoverLabel.Name = "hoverLabel";
			this.hoverLabel.Size = new System.Drawing.Size(0, 13);
			this.hoverLabel.TabIndex = 0;
			// 
			// picturePanelEx
			// 
			this.picturePanelEx.CanvasColor = System.Drawing.SystemColors.Control;
			this.picturePanelEx.Controls.Add(this.cheatListView);
			this.picturePanelEx.Controls.Add(this.configPictureBox);
			this.picturePanelEx.Controls.Add(this.configLabel);
			this.picturePanelEx.Dock = System.Windows.Forms.DockStyle.Fill;
			this.picturePanelEx.Location = new System.Drawing.Point(0, 0);
			this.picturePanelEx.Name = "picturePanelEx";
			this.picturePanelEx.Size = new System.Drawing.Size(460, 274);
			this.picturePanelEx.Style.Alignment = System.Drawing.StringAlignment.Center;
			this.picturePanelEx.Style.BackColor1.Color = System.Drawing.SystemColors.ControlLight;
			this.picturePanelEx.Style.BackColor2.Color = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(214)))), ((int)(((byte)(246)))));
			this.picturePanelEx.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
			this.picturePanelEx.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
			this.picturePanelEx.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
			this.picturePanelEx.Style.GradientAngle = 90;
			this.picturePanelEx.TabIndex = 4;
			// 
			// configPictureBox
			// 
			this.configPictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.configPictureBox.BackColor = System.Drawing.Color.White;
			this.configPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.configPictureBox.Location = new System.Drawing.Point(0, 23);
			this.configPictureBox.MinimumSize = new System.Drawing.Size(64, 64);
			this.configPictureBox.Name = "configPictureBox";
			this.configPictureBox.Size = new System.Drawing.Size(456, 251);
			this.configPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.configPictureBox.TabIndex = 0;
			this.configPictureBox.TabStop = false;
			this.configPictureBox.MouseLeave += new System.EventHandler(this.configPictureBox_MouseLeave);
			this.configPictureBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.configPictureBox_MouseMove);
			this.configPictureBox.Paint += new System.Windows.Forms.PaintEventHandler(this.configPictureBox_Paint);
			this.configPictureBox.Resize += new System.EventHandler(this.configPictureBox_Resize);
			this.configPictureBox.MouseClick += new System.Windows.Forms.MouseEventHandler(this.configPictureBox_MouseClick);
			// 
			// configLabel
			// 
			this.configLabel.AutoSize = true;
			this.configLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.configLabel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.configLabel.Location = new System.Drawing.Point(3, 4);
			this.configLabel.Name = "configLabel";
			this.configLabel.Size = new System.Drawing.Size(93, 15);
			this.configLabel.TabIndex = 7;
			this.configLabel.Text = "Configuration";
			// 
			// measTreeView
			// 
			this.measTreeView.Dock = System.Windows.Forms.DockStyle.Right;
			this.measTreeView.Location = new System.Drawing.Point(460, 0);
			this.measTreeView.Name = "measTreeView";
			this.measTreeView.Size = new System.Drawing.Size(240, 274);
			this.measTreeView.TabIndex = 1;
			// 
			// tabStripPanelEx
			// 
			this.tabStripPanelEx.CanvasColor = System.Drawing.SystemColors.Control;
			this.tabStripPanelEx.Controls.Add(this.pullDownMenuButton);
			this.tabStripPanelEx.Controls.Add(this.configTabStrip);
			this.tabStripPanelEx.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.tabStripPanelEx.Location = new System.Drawing.Point(0, 274);
			this.tabStripPanelEx.Name = "tabStripPanelEx";
			this.tabStripPanelEx.Size = new System.Drawing.Size(700, 26);
			this.tabStripPanelEx.Style.Alignment = System.Drawing.StringAlignment.Center;
			this.tabStripPanelEx.Style.BackColor1.Color = System.Drawing.SystemColors.ControlLight;
			this.tabStripPanelEx.Style.BackColor2.Color = System.Drawing.SystemColors.ControlLight;
			this.tabStripPanelEx.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
			this.tabStripPanelEx.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
			this.tabStripPanelEx.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
			this.tabStripPanelEx.Style.GradientAngle = 90;
			this.tabStripPanelEx.TabIndex = 2;
			// 
			// pullDownMenuButton
			// 
			this.pullDownMenuButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pullDownMenuButton.ContextMenuStrip = this.configContextMenuStrip;
			this.pullDownMenuButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(128)))));
			this.pullDownMenuButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.pullDownMenuButton.Image = ((System.Drawing.Image)(resources.GetObject("pullDownMenuButton.Image")));
			this.pullDownMenuButton.Location = new System.Drawing.Point(679, 2);
			this.pullDownMenuButton.Name = "pullDownMenuButton";
			this.pullDownMenuButton.Size = new System.Drawing.Size(18, 21);
			this.pullDownMenuButton.TabIndex = 0;
			this.pullDownMenuButton.UseVisualStyleBackColor = true;
			this.pullDownMenuButton.Click += new System.EventHandler(this.pullDownMenuButton_Click);
			// 
			// configContextMenuStrip
			// 
			this.configContextMenuStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Table;
			this.configContextMenuStrip.Name = "categoryContextMenuStrip";
			this.configContextMenuStrip.Size = new System.Drawing.Size(61, 4);
			this.configContextMenuStrip.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.configContextMenuStrip_ItemClicked);
			// 
			// configTabStrip
			// 
			this.configTabStrip.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.configTabStrip.CanReorderTabs = false;
			this.configTabStrip.CloseButtonVisible = false;
			this.configTabStrip.ColorScheme.TabBackground = System.Drawing.SystemColors.ControlLight;
			this.configTabStrip.ColorScheme.TabBackground2 = System.Drawing.SystemColors.ControlLight;
			this.configTabStrip.ColorScheme.TabItemBackground = System.Drawing.SystemColors.Highlight;
			this.configTabStrip.ColorScheme.TabItemBackground2 = System.Drawing.Color.White;
			this.configTabStrip.ColorScheme.TabItemBorder = System.Drawing.SystemColors.ControlDark;
			this.configTabStrip.ColorScheme.TabItemBorderDark = System.Drawing.SystemColors.ControlDarkDark;
			this.configTabStrip.ColorScheme.TabItemBorderLight = System.Drawing.SystemColors.ControlLight;
			this.configTabStrip.ColorScheme.TabItemHotBackground = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(247)))), ((int)(((byte)(222)))));
			this.configTabStrip.ColorScheme.TabItemHotBackground2 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(207)))), ((int)(((byte)(139)))));
			this.configTabStrip.ColorScheme.TabItemHotBorder = System.Drawing.SystemColors.ControlDark;
			this.configTabStrip.ColorScheme.TabItemHotBorderDark = System.Drawing.SystemColors.ControlDarkDark;
			this.configTabStrip.ColorScheme.TabItemHotBorderLight = System.Drawing.SystemColors.ControlLight;
			this.configTabStrip.ColorScheme.TabItemSelectedBackground = System.Drawing.SystemColors.ControlLightLight;
			this.configTabStrip.ColorScheme.TabItemSelectedBackground2 = System.Drawing.SystemColors.Control;
			this.configTabStrip.ColorScheme.TabItemSelectedBorder = System.Drawing.SystemColors.ControlDark;
			this.configTabStrip.ColorScheme.TabItemSelectedBorderDark = System.Drawing.SystemColors.ControlDarkDark;
			this.configTabStrip.ColorScheme.TabItemSelectedBorderLight = System.Drawing.SystemColors.ControlLight;
			this.configTabStrip.ColorScheme.TabPanelBackground = System.Drawing.SystemColors.ControlLight;
			this.configTabStrip.ColorScheme.TabPanelBackground2 = System.Drawing.SystemColors.ControlLight;
			this.configTabStrip.Location = new System.Drawing.Point(0, 1);
			this.configTabStrip.Name = "configTabStrip";
			this.configTabStrip.SelectedTab = null;
			this.configTabStrip.SelectedTabFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.configTabStrip.ShowFocusRectangle = false;
			this.configTabStrip.Size = new System.Drawing.Size(665, 21);
			this.configTabStrip.Style = DevComponents.DotNetBar.eTabStripStyle.VS2005Document;
			this.configTabStrip.TabIndex = 0;
			this.configTabStrip.TabLayoutType = DevComponents.DotNetBar.eTabLayoutType.FixedWithNavigationBox;
			this.configTabStrip.SelectedTabChanged += new DevComponents.DotNetBar.TabStrip.SelectedTabChangedEventHandler(this.configTabStrip_SelectedTabChanged);
			// 
			// MeasurementConfigPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.panelEx1);
			this.Name = "MeasurementConfigPanel";
			this.Size = new System.Drawing.Size(700, 300);
			this.VisibleChanged += new System.EventHandler(this.MeasurementConfigPanel_VisibleChanged);
			this.Load += new System.EventHandler(this.MeasurementConfigPanel_Load);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MeasurementConfigPanel_KeyUp);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MeasurementConfigPanel_KeyDown);
			this.panelEx1.ResumeLayout(false);
			this.panelEx1.PerformLayout();
			this.picturePanelEx.ResumeLayout(false);
			this.picturePanelEx.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.configPictureBox)).EndInit();
			this.tabStripPanelEx.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		#region Initialize

		/// <summary>
		/// Starts with a default Cell template from CreateTemplate.
		/// </summary>
		public MeasurementConfigPanel() : this(CreateTemplate(MeasurementConfigType.Cell))
		{
		}

		public MeasurementConfigPanel(MeasurementTemplate template)
		{
			// Must come before TemplateConfig, whose setter fills the list, tab strip and menu
			// created here.
			InitializeComponent();
			TemplateConfig = template;

			hoverLabel.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
		}

		/// <summary>
		/// Create a default template
		/// </summary>
		/// <returns>MeasurementTemplate</returns>
		private static MeasurementTemplate CreateTemplate(MeasurementConfigType mode)
		{
			// Only Cell looks up the "Cell Default" template in ObjectManager. A found template is
			// cloned and the copy has all features deselected; any other type, or a failed lookup,
			// gets a new MeasurementTemplate for the mode.
			MeasurementTemplate tmpl = null;
			switch (mode)
			{
				case MeasurementConfigType.Cell:
					if (ObjectManager.Instance != null)
						tmpl = ObjectManager.Instance.Find(typeof(MeasurementTemplate), "Cell Default") as MeasurementTemplate;

					break;

				case MeasurementConfigType.Neuron:
				case MeasurementConfigType.Spine:
				case MeasurementConfigType.Tissue:
				default:
					break;
			}

			if (tmpl == null)
				tmpl = new MeasurementTemplate(mode);
			else
			{
				// Clone template
				tmpl = (MeasurementTemplate)tmpl.Clone();
				tmpl.Config.DeselectAllFeatures();
			}

			return tmpl;
		}

		/// <summary>
		/// Assigns image properties base on measurement mode
		/// </summary>
		private void UpdateImage(MeasurementConfigType mode)
		{
			// Cell shows cellDisplay with cellMask as the overlay; other types clear the image and
			// use the blank bitmap. Opacity and bit-plane coloring are set on the new overlay each
			// time.
			switch (mode)
			{
				case MeasurementConfigType.Cell:
					configPictureBox.Image = cellDisplay;
					mask = new MaskOverlayImageDrawing(cellMask, 0);
					break;

				default:
					configPictureBox.Image = null;
					mask = new MaskOverlayImageDrawing(blank, 0);
					break;
			}

			mask.Opacity = 0.8f;
			mask.ColorByBitPlane = true;
			maskSize = mask.Size;
		}

		private int SenseComponent()
		{
			// Image display's coordinates to mouse location
			Point boxCoord = configPictureBox.PointToClient(Control.MousePosition);
			Point imageLoc;

			// Scaled image dimensions on picturebox
			float scaleFactor = configPictureBox.Width / maskSize.Width;
			int heightDelta = (int)Math.Floor((configPictureBox.Height - (scaleFactor * maskSize.Height)) / 2);

			if (heightDelta < 0)
			{
				scaleFactor = configPictureBox.Height / maskSize.Height;
				int widthDelta = (int)Math.Floor((configPictureBox.Width - (scaleFactor * maskSize.Width)) / 2);

				boxCoord.X -= widthDelta;
				imageLoc = DrawUtil.ScaleBack(boxCoord, scaleFactor, DravoNia.Utility.Rounding.Default);

				maskDest = new Rectangle(new Point(widthDelta, 0), DrawUtil.Scale(mask.Size, (double)scaleFactor));
			}
			else
			{
				boxCoord.Y -= heightDelta;
				imageLoc = DrawUtil.ScaleBack(boxCoord, scaleFactor, DravoNia.Utility.Rounding.Default);

				maskDest = new Rectangle(new Point(0, heightDelta), DrawUtil.Scale(mask.Size, (double)scaleFactor));
			}

			// A cursor in the margins or outside the box senses no component.
			if (!new Rectangle(Point.Empty, mask.Size).Contains(imageLoc))
				return sel = 0;

			// The component value is the blue byte of the overlay pixel, and it is also stored in
			// sel.
			int color = mask.Image.GetPixel(imageLoc.X, imageLoc.Y).B;

			// With Ctrl held, any pixel with a low-four-bit value set reads as 15.
			if (ctrlDown && (color & 15) != 0)
				color = 15;

			return sel = color;
		}

		/// <summary>
		/// Only non-zero components other than Neighbor can form a Shift pair.
		/// </summary>
		private static bool CanRelate(int c)
		{
			return c != 0 && c != (int)CellComponents.Neighbor;
		}

		/// <summary>
		/// Hover label text. In a Label, "&amp;&amp;" displays as a single ampersand; unknown
		/// values give an empty string.
		/// </summary>
		private static string ToString(int c)
		{
			switch ((CellComponents)c)
			{
				case CellComponents.Nucleus: return "Nucleus";
				case CellComponents.Bodies: return "Spot && Fiber";
				case CellComponents.Cytoplasm: return "Cytoplasm";
				case CellComponents.Boundary: return "Cell Boundary";
				case CellComponents.Cell: return "Whole Cell";
				case CellComponents.Neighbor: return "Intercellular";
				default: return "";
			}
		}

		/// <summary>
		/// Configure tab at index to be selected
		/// </summary>
		/// <param name="index">Tab index to assign</param>
		private void ConfigTab(int index)
		{
			// Other items are deselected first. The item is then checked before it is selected, so
			// ItemSelectionChanged sees a checked item and selects its tab. An out-of-range index
			// only clears the selection.
			foreach (ListViewItem lvi in cheatListView.SelectedItems)
				if (lvi.Index != index)
					lvi.Selected = false;

			if (index >= 0 && index < cheatListView.Items.Count)
			{
				cheatListView.Items[index].Checked = true;
				cheatListView.Items[index].Selected = true;
			}
		}

		/// <summary>
		/// Returns false for Bodies, Neighbor or a non-Cell template. When c is already the sole
		/// selected component, no tab is reselected, but postSelection is still set.
		/// </summary>
		private bool Config(int c)
		{
			if (c == (int)CellComponents.Bodies || c == (int)CellComponents.Neighbor)
				return false;

			// Limit configuration for cell
			if (template.ConfigType != MeasurementConfigType.Cell)
				return false;

			if (selectedMask1 != c || selectedMask2 != 0)
			{
				switch ((CellComponents)c)
				{
					case CellComponents.Boundary: ConfigTab(0); break;
					case CellComponents.Cytoplasm: ConfigTab(1); break;
					case CellComponents.Cell: ConfigTab(2); break;
					case CellComponents.Nucleus: ConfigTab(3); break;
					case CellComponents.Bodies: ConfigTab(4); break;
					case CellComponents.Neighbor: ConfigTab(14); break;
					default: return false;
				}
			}

			return postSelection = true;
		}

		/// <summary>
		/// The pair is order independent: a pair already selected in either order just sets
		/// postSelection.
		/// </summary>
		private bool Config(int c1, int c2)
		{
			if (c1 == (int)CellComponents.Bodies || c2 == (int)CellComponents.Bodies ||
				c1 == (int)CellComponents.Neighbor || c2 == (int)CellComponents.Neighbor)
				return false;

			// Limit configuration for cell
			if (template.ConfigType != MeasurementConfigType.Cell)
				return false;

			if (!CanRelate(c1) || !CanRelate(c2))
				return false;

			if (selectedMask1 != c1 || selectedMask2 != c2)
			{
				if (selectedMask1 != c2 || selectedMask2 != c1)
				{
					int c3, c0;
					// Cases match on the union of both flag sets. When the union equals Cell, c0
					// is the member that is not Cell (c1 if neither is) and picks the list
					// position.
					switch ((CellComponents)(c1 | c2))
					{
						case CellComponents.Cell:
							c3 = (c1 == (int)CellComponents.Cell) ? c1 : c2;
							c0 = (c1 == c3) ? c2 : c1;
							switch ((CellComponents)c0)
							{
								case CellComponents.Bodies: ConfigTab(7); break;
								case CellComponents.Nucleus: ConfigTab(11); break;
								case CellComponents.Boundary: ConfigTab(12); break;
								default: return false;
							}
							break;
						case CellComponents.Bodies | CellComponents.Boundary:
							ConfigTab(5); break;
						case CellComponents.Bodies | CellComponents.Cytoplasm:
							ConfigTab(6); break;
						case CellComponents.Nucleus | CellComponents.Bodies:
							ConfigTab(8); break;
						case CellComponents.Nucleus | CellComponents.Boundary:
							ConfigTab(9); break;
						case CellComponents.Nucleus | CellComponents.Cytoplasm:
							ConfigTab(10); break;
						case CellComponents.Cytoplasm | CellComponents.Boundary:
							ConfigTab(13); break;
						default: return false;
					}
				}
			}

			return postSelection = true;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Update color and position of the overlayed drawing
		/// </summary>
		private void UpdateMask()
		{
			// SenseComponent runs first so sel and maskDest are current before any redraw.
			if (mask == null)
				return;

			SenseComponent();

			// Selection colors are shown after a successful click, when nothing is hovered or
			// pending, or when the hover pair equals the selected pair in either order.
			if (postSelection || ((preSel == 0 && sel == 0) ||
				(preSel == selectedMask1 && sel == selectedMask2) ||
				(preSel == selectedMask2 && sel == selectedMask1)))
			{
				mask.SetMaskConfig(selectedMask1 | selectedMask2);
				mask.SetMaskColors(selectedMask1, selection1Color);
				mask.SetMaskColors(selectedMask2, selection2Color);
				mask.SetMaskColors(selectedMask1 & selectedMask2, selectionIntersectionColor);

				configPictureBox.Invalidate();
				hoverLabel.Text = "";
				return;
			}

			// Otherwise hover colors apply: a relatable pair, then a pending first component, then
			// a single hovered one.
			if (CanRelate(preSel) && CanRelate(sel))
			{
				mask.SetMaskConfig(preSel | sel);
				mask.SetMaskColors(preSel, hover1Color);
				mask.SetMaskColors(sel, hover2Color);
				mask.SetMaskColors(preSel & sel, hoverIntersectionColor);

				configPictureBox.Invalidate();
				hoverLabel.Text = String.Format("{0} / {1}", ToString(preSel), ToString(sel));
			}
			else if (preSel != 0)
			{
				mask.SetMaskConfig(preSel);
				mask.SetMaskColors(preSel, hover1Color);

				configPictureBox.Invalidate();
				hoverLabel.Text = String.Format("{0} / ...", ToString(preSel));
			}
			else if (sel != 0)
			{
				mask.SetMaskConfig(sel);
				mask.SetMaskColors(sel, hover1Color);

				configPictureBox.Invalidate();
				// With Shift held, the trailing "/ ..." tells the user a second component is
				// expected.
				if (shiftDown)
					hoverLabel.Text = String.Format("{0} / ...", ToString(sel));
				else
					hoverLabel.Text = ToString(sel);
			}
		}

		#endregion

		#region Tabstrip Functions
		/// <summary>
		/// This function configures the tabstrip according to each respective category
		/// </summary>
		/// <param name="index">The index of the category in the cheat list</param>
		private bool AddTabToTabStrip(int index, MeasurementCategory c, bool IsVisible)
		{
			// Returns false for a negative index, a null category or one with no features, and
			// true only when a tab was added. A tab starts hidden when IsVisible is false or no
			// feature is selected.
			if (index < 0 || c == null)
				return false;

			// Ignore categories which have zero configurable features
			if (c.FeatureCount > 0)
			{
				TabItem newTab = new TabItem();
				newTab.Name = "CategoryTab" + index;
				newTab.Text = c.CategoryName;
				newTab.Visible = IsVisible;

				if (c.SelectedFeatureCount == 0)
					newTab.Visible = false;

				configTabStrip.Tabs.Add(newTab);
			}
			else
				return false;

			return true;
		}

		/// <summary>
		/// This function shows a specific tab in the tab strip
		/// </summary>
		/// <param name="categoryName">The name of the category</param>
		/// <param name="IsNewTab">True if the IsVisible property was changed</param>
		private bool ShowTab(string categoryName, ref bool IsNewTab)
		{
			// Makes the tab with the matching name visible and selected; IsNewTab reports whether
			// it was hidden. It returns true whether or not a tab matched.
			IsNewTab = false;

			foreach (TabItem tab in configTabStrip.Tabs)
			{
				if (tab.Text.Equals(categoryName))
				{
					if (!tab.Visible)
					{
						tab.Visible = true;
						IsNewTab = true;
					}

					configTabStrip.SelectedTab = tab;
					break;
				}
			}

			return true;
		}

		/// <summary>
		/// This function updates the list of active categories in the
		/// context menu and ListView
		/// </summary>
		private bool UpdateCategoryContextMenu()
		{
			// The menu is rebuilt from visible tabs in tab order. List items are checked only when
			// a visible tab bears their name, so categories with hidden or no tabs end unchecked.
			configContextMenuStrip.Items.Clear();

			// Reset checked flags
			foreach (ListViewItem lvItem in cheatListView.Items)
				lvItem.Checked = false;

			// Add active categories to the context menu strip
			foreach (TabItem tab in configTabStrip.Tabs)
				if (tab.Visible)
				{
					configContextMenuStrip.Items.Add(tab.Text);

					foreach (ListViewItem lvItem in cheatListView.Items)
						if (lvItem.Text.Equals(tab.Text))
						{
							lvItem.Checked = true;
							break;
						}
				}

			return true;
		}
		#endregion

		#region Events
		private void MeasurementConfigPanel_Load(object sender, EventArgs e)
		{
			// MouseMove hands focus to the parent, so Ctrl and Shift are also tracked from the
			// parent's key events. This needs a parent when Load fires.
			this.Parent.KeyUp += new KeyEventHandler(this.MeasurementConfigPanel_KeyUp);
			this.Parent.KeyDown += new KeyEventHandler(this.MeasurementConfigPanel_KeyDown);
		}

		/// <summary>
		/// A checked item that becomes selected selects its tab. An unchecked item shows and
		/// selects its tab on selection and hides it on deselection.
		/// </summary>
		private void cheatListView_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			if (e.Item.Checked)
			{
				if (e.IsSelected)
					foreach (TabItem t in configTabStrip.Tabs)
						if (t.Text.Equals(e.Item.Text)) { configTabStrip.SelectedTab = t; break; }
			}
			else
			{
				// The tab is found by its category name, since categories without features have
				// no tab.
				TabItem tab = null;
				foreach (TabItem t in configTabStrip.Tabs)
					if (t.Text.Equals(e.Item.Text)) { tab = t; break; }
				if (tab == null)
					return;
				TabControlPanel tabPanel = (TabControlPanel)tab.AttachedControl;

				if (e.IsSelected)
				{
					tab.Visible = true;
					configTabStrip.SelectedTab = tab;
				}
				else
					tab.Visible = false;
			}
		}

		/// <summary>
		/// Select or toggle components
		/// </summary>
		private void configPictureBox_MouseClick(object sender, MouseEventArgs e)
		{
			// Toggle visibility of the category list
			if (e.Button == MouseButtons.Right)
			{
				// A right click hides the list if shown, otherwise shows it only when it fits
				// inside the picture box.
				if (cheatListView.Visible)
				{
					cheatListView.Visible = false;
					return;
				}

				if (cheatListView.Width < configPictureBox.Width &&
					cheatListView.Height < configPictureBox.Height)
				{
					cheatListView.Visible = true;
					return;
				}
			}
			else
			{
				// Blocks repeated clicks until the mouse moves, so one click configures once.
				if (postSelection)
					return;

				if (template.IsReadOnly)
					return;     // Don't allow configuration changes on read-only files

				// Without Shift a single component is configured. With Shift, the first click
				// stores a relatable component in preSel and the second configures the pair. A
				// click outside the image (sel 0) fails silently.
				if (!shiftDown)
				{
					if (!Config(sel) && sel != 0)
					{
						hoverLabel.Text = "Configuration not supported.";
						return;
					}
				}
				else if (preSel == 0)
				{
					if (CanRelate(sel))
						preSel = sel;
				}
				else
				{
					// On failure preSel is kept, so another Shift-click can try a different second
					// component.
					if (!Config(preSel, sel) && sel != 0)
					{
						hoverLabel.Text = "Configuration not supported.";
						return;
					}

					preSel = 0;
				}
			}
		}

		private void configPictureBox_MouseMove(object sender, MouseEventArgs e)
		{
			// Focus goes to the parent so its key events reach the handlers wired in Load.
			if (!this.ContainsFocus)
				this.Parent.Focus(); // Put keyboard focus on the parent

			// Only a real move counts. It clears postSelection so the selection highlight gives
			// way to hover colors.
			if (e.Location != lastLoc)
			{
				lastLoc = e.Location;
				postSelection = false;
				UpdateMask();
			}
		}

		private void configPictureBox_MouseLeave(object sender, EventArgs e)
		{
			lastLoc = DrawUtil.NaPoint;
			postSelection = false;
			UpdateMask();
		}

		/// <summary>
		/// A list that now overflows the picture box is hidden, and UpdateMask recomputes maskDest
		/// for the new size.
		/// </summary>
		private void configPictureBox_Resize(object sender, EventArgs e)
		{
			// Close ListView because of resize
			if (cheatListView.Bottom > configPictureBox.Bottom)
				cheatListView.Visible = false;
			UpdateMask();

			// The hover label sits at y 3 in a box under 150 pixels high, otherwise at y 34.
			int hoverY = configPictureBox.Height < 150 ? 3 : 34;
			hoverLabel.Location = new Point(hoverLabel.Left, hoverY);
		}

		private void MeasurementConfigPanel_KeyDown(object sender, KeyEventArgs e)
		{
			// The flags guard against key auto-repeat. Ctrl clears postSelection so the value of
			// 15 it causes shows at once.
			if (e.KeyCode == Keys.ControlKey)
			{
				if (!ctrlDown)
				{
					ctrlDown = true; postSelection = false; UpdateMask();
				}
			}
			else if (e.KeyCode == Keys.ShiftKey)
			{
				if (!shiftDown)
				{
					shiftDown = true; UpdateMask();
				}
			}
		}

		private void MeasurementConfigPanel_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				TabItem tabItem = configTabStrip.SelectedTab;
				if (tabItem != null)
				{
					// The item is deselected while still checked, so ItemSelectionChanged takes
					// its checked branch and does nothing. The tab is then hidden here directly.
					int index = Array.IndexOf(ConfigList, tabItem.Text);
					// The list item is found by the tab's category name. The item is unchecked and
					// the tab is hidden.
					if (index >= 0 && index < cheatListView.Items.Count)
					{
						cheatListView.Items[index].Selected = false;
						cheatListView.Items[index].Checked = false;
						tabItem.Visible = false;
					}
				}
			}
			else if (e.KeyCode == Keys.ControlKey)
			{
				ctrlDown = false; UpdateMask();
			}
			else if (e.KeyCode == Keys.ShiftKey)
			{
				// Releasing Shift cancels a pending pair.
				preSel = 0; shiftDown = false; UpdateMask();
			}
		}

		/// <summary>
		/// Draws the overlay in maskDest as last computed by SenseComponent.
		/// </summary>
		private void configPictureBox_Paint(object sender, PaintEventArgs e)
		{
			//Draw transparent overlay
			if (mask != null)
				mask.Draw(e.Graphics, maskDest);
		}

		/// <summary>
		/// Maps the list position of the selected tab's category back to the component flags it
		/// highlights. This is the inverse of the ConfigTab calls in Config, and for non-cell
		/// templates both stay 0.
		/// </summary>
		private void SelectedTabChanged(object sender, TabStripTabChangedEventArgs e)
		{
			selectedMask1 = 0;
			selectedMask2 = 0;
			// A null tab name or a name not in the list gives -1, and positions above 14 also
			// leave both flags 0.
			int selectedTabIndex = Array.IndexOf(ConfigList, configTabStrip.SelectedTab?.Text);

			if (template.ConfigType == MeasurementConfigType.Cell)
			{
				switch (selectedTabIndex)
				{
					case 0:
						selectedMask1 = (int)CellComponents.Boundary;
						break;
					case 1:
						selectedMask1 = (int)CellComponents.Cytoplasm;
						break;
					case 2:
						selectedMask1 = (int)CellComponents.Cell;
						break;
					case 3:
						selectedMask1 = (int)CellComponents.Nucleus;
						break;
					case 4:
						selectedMask1 = (int)CellComponents.Bodies;
						break;
					case 5:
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
				}
			}

			UpdateMask();
		}

		private void pullDownMenuButton_Click(object sender, EventArgs e)
		{
			Button button = sender as Button;
			// Opens the category menu just below the button.
			configContextMenuStrip.Show(button, new Point(0, button.Height));
		}

		private void configContextMenuStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			// Figure out what tab was clicked
			if (e.ClickedItem != null)
			{
				// Selecting the matching tab raises configTabStrip_SelectedTabChanged, which
				// updates the tree view and mask.
				string name = e.ClickedItem.Text;

				foreach (TabItem tab in configTabStrip.Tabs)
					if (tab.Text.Equals(name))
					{
						configTabStrip.SelectedTab = tab;
						break;
					}
			}
		}

		private void configTabStrip_TabIndexChanged(object sender, EventArgs e)
		{
			string catName = configTabStrip.SelectedTab.Text;
			foreach (MeasurementCategory c in template.Config.Categories)
				if (c.CategoryName.Equals(catName))
				{
					measTreeView.UpdateCategory(c, template.IsReadOnly);
					return;
				}
		}

		private void configTabStrip_SelectedTabChanged(object sender, TabStripTabChangedEventArgs e)
		{
			if (template != null)
			{
				// The tab is made visible, the menu and list checks are rebuilt and the tree view
				// shows the category. SelectedTabChanged then recomputes the mask flags even when
				// no category name matched.
				string catName = configTabStrip.SelectedTab.Text;
				foreach (MeasurementCategory c in template.Config.Categories)
					if (c.CategoryName.Equals(catName))
					{
						bool tmp = false;
						ShowTab(catName, ref tmp);
						UpdateCategoryContextMenu();

						measTreeView.UpdateCategory(c, template.IsReadOnly);
						break;
					}

				SelectedTabChanged(sender, e);
			}
		}
		#endregion

		#region Public Members
		/// <summary>
		/// Resizes the components accordingly
		/// </summary>
		public void AutoResize(int width, int height)
		{
			// The tree view takes three fifths of the given width; for example, a width of 700
			// gives 420.
			tabStripPanelEx.Height = 27; // 27 to accommodate the controls
			measTreeView.Width = 3 * width / 5;
		}

		/// <summary>
		/// Sets the heading shown above the picture.
		/// </summary>
		public void SetTemplateName(string tmplName)
		{
			configLabel.Text = tmplName;
		}

		private void MeasurementConfigPanel_VisibleChanged(object sender, EventArgs e)
		{
			// Refreshes the tree view for the selected tab's category whenever the panel is shown
			// or hidden.
			if (configTabStrip == null || configTabStrip.SelectedTab == null)
				return;

			string categoryName = configTabStrip.SelectedTab.Text;
			foreach (MeasurementCategory c in template.Config.Categories)
				if (c.CategoryName.Equals(categoryName))
				{
					measTreeView.UpdateCategory(c, template.IsReadOnly);
					return;
				}
		}
		#endregion
	}
}
