/*
 * Shows the masks of one channel at one time point in a grid and lets the user change their
 * visibility, opacity and color. The constructor and RepopulateGrid wrap each VolumeObject in a
 * VolumeObjectBinding. These bindings sit in a BindingList that the grid is bound to, and
 * RefreshVolumeDataGrid paints each row's color cell from its volume. The radio buttons choose one
 * of two paths for each edit. One path makes per-mask calls to the active frame's volume renderer
 * for the selected rows at tFrame. The other changes the shared RenderSettingsModel, which
 * UpdateGlobalMask pushes for the whole channel.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;

using DravoNia.Imaging;

namespace ValbeVio.MainGUI.Controls.RenderingTreeControls 
{
	/// <summary>
	/// The Summary and Actions texts are built from literal strings and the DIALOG_ICON and
	/// DIALOG_EXAMPLE constants, so those must stay compile-time constants to be usable in an
	/// attribute argument.
	/// </summary>
	[DravoNia.Modeling.Documentation.Documentation("Mask Rendering Settings Panel",
		Category="Controls",
		Summary="\r\n" +
		@"This control gives a detailed view of the masks being rendered and the ability to edit them." + "\r\n\r\n" +
		"How to access: " + DIALOG_ICON + "\r\n\r\n" +
		DIALOG_EXAMPLE,
		Actions="\r\n"+
		"*Using this control:\r\n" +
		"*# Apply to...\r\n" +
		"*#* Selected : Applies the changes from Show/Hide and Opacity to only the selected masks\r\n" +
		"*#* All T : Applies the changes from Show/Hide and Opactity to all masks on all T's of the given channel\r\n" +
		"*# Show/Hide enables or disables the rendering of the given masks\r\n" +
		"*# Opacity sets the transparency of the given masks defaults to 65 with a range from {0..100}" + "\r\n"+
		@"*# Mask Color sets the color of the given masks" +"\r\n"+
		@"*Mask Values" + "\r\n" +
		@"*# Centroid gives the center location of the given mask" + "\r\n" +
	    "*# Opacity gives the transparency value of the given mask\r\n" +
		"*# Color shows the current color of the given mask\r\n" ,
		Misc="\r\n\r\n"
	)]
	public class MaskRenderingSettingsPanel : System.Windows.Forms.UserControl
	{
		private const string DIALOG_ICON = @"[[File:Icon_MaskRenderingSettings.png]]";
		private const string DIALOG_EXAMPLE = @"[[File:MaskRenderingSettings_Example.png]]";
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox groupBox;
		private System.Windows.Forms.ColorDialog colorDialog1;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.RadioButton applyToAllTRadio;
		private System.Windows.Forms.DataGridView volumeDataGrid;
		private System.Windows.Forms.HScrollBar transSlider;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.RadioButton applyToSelectedRadio;
		private System.Windows.Forms.Button showButton;
		private System.Windows.Forms.Button hideButton;
		private System.Windows.Forms.Button maskColorButton;
		/// <summary>
		/// Rows shown by the grid; clearing or refilling it while bound is wrapped in
		/// currManager.SuspendBinding and ResumeBinding.
		/// </summary>
		private System.ComponentModel.BindingList<VolumeObjectBinding> volumeObjects;
		/// <summary>
		/// Taken from the grid's BindingContext for volumeObjects in the constructor; the editing
		/// methods suspend it before touching many rows and resume it afterwards.
		/// </summary>
		private CurrencyManager currManager;
		/// <summary>
		/// Shared model for the channel-wide path; the constructor forces its Type to MASK, and the
		/// opacity, color and show handlers write to it before UpdateGlobalMask pushes it to the
		/// renderer.
		/// </summary>
		private RenderSettingsModel settings;
		/// <summary>
		/// Column positions found by DataPropertyName in the constructor; colorColumnIndex picks
		/// the cell whose background shows each mask's color.
		/// </summary>
		private int colorColumnIndex, opacityColumnIndex;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBox = new System.Windows.Forms.GroupBox();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.applyToAllTRadio = new System.Windows.Forms.RadioButton();
			this.volumeDataGrid = new System.Windows.Forms.DataGridView();
			this.transSlider = new System.Windows.Forms.HScrollBar();
			this.label1 = new System.Windows.Forms.Label();
			this.applyToSelectedRadio = new System.Windows.Forms.RadioButton();
			this.showButton = new System.Windows.Forms.Button();
			this.hideButton = new System.Windows.Forms.Button();
			this.maskColorButton = new System.Windows.Forms.Button();
			this.colorDialog1 = new System.Windows.Forms.ColorDialog();
			this.groupBox.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.volumeDataGrid)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBox
			// 
			this.groupBox.Controls.Add(this.tableLayoutPanel1);
			this.groupBox.Location = new System.Drawing.Point(4, 4);
			this.groupBox.Name = "groupBox";
			this.groupBox.Size = new System.Drawing.Size(253, 462);
			this.groupBox.TabIndex = 0;
			this.groupBox.TabStop = false;
			this.groupBox.Text = "Mask Rendering Settings";
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 4;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(this.applyToAllTRadio, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.volumeDataGrid, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.transSlider, 1, 3);
			this.tableLayoutPanel1.Controls.Add(this.label1, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.applyToSelectedRadio, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.showButton, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.hideButton, 1, 2);
			this.tableLayoutPanel1.Controls.Add(this.maskColorButton, 2, 2);
			this.tableLayoutPanel1.Location = new System.Drawing.Point(6, 19);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 5;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(235, 434);
			this.tableLayoutPanel1.TabIndex = 3;
			// 
			// applyToAllTRadio
			// 
			this.applyToAllTRadio.AutoSize = true;
			this.applyToAllTRadio.Location = new System.Drawing.Point(121, 361);
			this.applyToAllTRadio.Name = "applyToAllTRadio";
			this.applyToAllTRadio.Size = new System.Drawing.Size(91, 17);
			this.applyToAllTRadio.TabIndex = 6;
			this.applyToAllTRadio.Text = "Apply To All T";
			this.applyToAllTRadio.UseVisualStyleBackColor = true;
			// 
			// volumeDataGrid
			// 
			this.volumeDataGrid.AllowUserToAddRows = false;
			this.volumeDataGrid.AllowUserToDeleteRows = false;
			this.volumeDataGrid.AllowUserToResizeColumns = false;
			this.volumeDataGrid.AllowUserToResizeRows = false;
			this.volumeDataGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.tableLayoutPanel1.SetColumnSpan(this.volumeDataGrid, 3);
			this.volumeDataGrid.Location = new System.Drawing.Point(3, 3);
			this.volumeDataGrid.Name = "volumeDataGrid";
			this.volumeDataGrid.RowHeadersVisible = false;
			this.volumeDataGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.volumeDataGrid.Size = new System.Drawing.Size(227, 352);
			this.volumeDataGrid.TabIndex = 0;
			this.volumeDataGrid.SelectionChanged += new System.EventHandler(this.volumeDataGrid_SelectionChanged);
			// 
			// transSlider
			// 
			this.tableLayoutPanel1.SetColumnSpan(this.transSlider, 2);
			this.transSlider.Location = new System.Drawing.Point(49, 412);
			this.transSlider.Maximum = 109;
			this.transSlider.Name = "transSlider";
			this.transSlider.Size = new System.Drawing.Size(163, 17);
			this.transSlider.TabIndex = 2;
			this.transSlider.Value = 65;
			this.transSlider.Scroll += new System.Windows.Forms.ScrollEventHandler(this.transSlider_Scroll);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(3, 412);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(43, 13);
			this.label1.TabIndex = 7;
			this.label1.Text = "Opacity";
			// 
			// applyToSelectedRadio
			// 
			this.applyToSelectedRadio.AutoSize = true;
			this.applyToSelectedRadio.Checked = true;
			this.tableLayoutPanel1.SetColumnSpan(this.applyToSelectedRadio, 2);
			this.applyToSelectedRadio.Location = new System.Drawing.Point(3, 361);
			this.applyToSelectedRadio.Name = "applyToSelectedRadio";
			this.applyToSelectedRadio.Size = new System.Drawing.Size(112, 17);
			this.applyToSelectedRadio.TabIndex = 5;
			this.applyToSelectedRadio.TabStop = true;
			this.applyToSelectedRadio.Text = "Apply To Selected";
			this.applyToSelectedRadio.UseVisualStyleBackColor = true;
			// 
			// showButton
			// 
			this.showButton.Location = new System.Drawing.Point(3, 384);
			this.showButton.Name = "showButton";
			this.showButton.Size = new System.Drawing.Size(43, 25);
			this.showButton.TabIndex = 8;
			this.showButton.Text = "Show";
			this.showButton.UseVisualStyleBackColor = true;
			this.showButton.Click += new System.EventHandler(this.showButton_Click);
			// 
			// hideButton
			// 
			this.hideButton.Location = new System.Drawing.Point(52, 384);
			this.hideButton.Name = "hideButton";
			this.hideButton.Size = new System.Drawing.Size(43, 25);
			this.hideButton.TabIndex = 9;
			this.hideButton.Text = "Hide";
			this.hideButton.UseVisualStyleBackColor = true;
			this.hideButton.Click += new System.EventHandler(this.hideButton_Click);
			// 
			// maskColorButton
			// 
			this.tableLayoutPanel1.SetColumnSpan(this.maskColorButton, 2);
			this.maskColorButton.Location = new System.Drawing.Point(121, 384);
			this.maskColorButton.Name = "maskColorButton";
			this.maskColorButton.Size = new System.Drawing.Size(96, 25);
			this.maskColorButton.TabIndex = 3;
			this.maskColorButton.Text = "Mask Color";
			this.maskColorButton.UseVisualStyleBackColor = true;
			this.maskColorButton.Click += new System.EventHandler(this.maskColorButton_Click);
			// 
			// MaskRenderingSettingsPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.groupBox);
			this.Name = "MaskRenderingSettingsPanel";
			this.Size = new System.Drawing.Size(260, 470);
			this.groupBox.ResumeLayout(false);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.volumeDataGrid)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		
		/// <summary>
		/// Placeholder values until the constructor assigns the real channel and time point; tFrame
		/// is what NeedsUpdate compares against and what per-mask renderer calls target.
		/// </summary>
		private int channelIndex = -2;
		private int tFrame = -1;

		/// <summary>
		/// Initializes a new instance of the mask rendering settings panel for
		/// a list of masks.
		/// </summary>
		public MaskRenderingSettingsPanel(List<VolumeObject> inVolumeObjs, int chanIndex, int t, RenderSettingsModel set)
		{
			// InitializeComponent must run first so that volumeDataGrid exists before it is bound
			// below.
			InitializeComponent();
			channelIndex = chanIndex;
			settings = set;
			// Changes the caller's model, so any other holder of the same RenderSettingsModel now
			// sees it typed as a mask setting.
			settings.Type = NodeTag.NodeTypes.MASK;
			tFrame = t;
			
			volumeObjects = new BindingList<VolumeObjectBinding>();
			foreach(VolumeObject vol in inVolumeObjs)
			{
				volumeObjects.Add(new VolumeObjectBinding(vol));
			}
			
			// Binding generates a column for each public property of VolumeObjectBinding (Opacity,
			// Center, Color), which the loop below then configures.
			volumeDataGrid.DataSource = volumeObjects;
			// The CurrencyManager is fetched after DataSource is set so it refers to the list the
			// grid now shows.
			currManager = (CurrencyManager)volumeDataGrid.BindingContext[volumeObjects];
			// Color and Opacity columns size to their headers and any other column fills the
			// remaining width; every column is read-only, so values change only through the
			// buttons and the slider.
			for(int i = 0; i < volumeDataGrid.Columns.Count; ++i)
			{
				if(volumeDataGrid.Columns[i].DataPropertyName.Equals("Color"))
				{
					colorColumnIndex = i;
					volumeDataGrid.Columns[i].AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
				}
				else if (volumeDataGrid.Columns[i].DataPropertyName.Equals("Opacity"))
				{
					opacityColumnIndex = i;
					volumeDataGrid.Columns[i].AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
				}
				else
				{
					volumeDataGrid.Columns[i].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
				}
				volumeDataGrid.Columns[i].ReadOnly = true;
			}
			// Paints each row's color cell from its volume once the rows exist.
			RefreshVolumeDataGrid();
			groupBox.Text = "Mask Rendering Settings: " + volumeDataGrid.Rows.Count + " masks";
		}
		
		public int ChannelIndex
		{
			get
			{
				return channelIndex;
			}
			set{
				channelIndex = value;
			}
		}
		
		public RenderSettingsModel Settings
		{
			get
			{
				return settings;
			}
			set{
				settings = value;
			}
		}
		
		/// <summary>
		/// If the first new volume is == to the first bound one, the list is treated as unchanged:
		/// only colors are repainted, and tFrame keeps its old value. Otherwise tFrame is updated
		/// and the bindings are rebuilt, which resets every row's opacity to 65. An empty input
		/// list always takes the rebuild path and leaves an empty grid.
		/// </summary>
		public void RepopulateGrid(List<VolumeObject> volumes, int t)
		{
			if( volumes.Count > 0 &&
			   volumeObjects.Count > 0 && 
			   volumes[0] == volumeObjects[0].GetVolume())
			{
				RefreshVolumeDataGrid();
				return;
			}
			tFrame = t;
			currManager.SuspendBinding();
			volumeObjects.Clear();

			foreach(VolumeObject vol in volumes)
			{
				volumeObjects.Add(new VolumeObjectBinding(vol));
			}
			
			RefreshVolumeDataGrid();
			currManager.ResumeBinding();
			groupBox.Text = "Mask Rendering Settings: " + volumeDataGrid.Rows.Count + " masks";
		}
		
		public HScrollBar GetOpacityScroll()
		{
			return transSlider;
		}
		
		/// <summary>
		/// True whenever the panel was built or last rebuilt for another time point; for example,
		/// tFrame 3 and currentT 4 gives true.
		/// </summary>
		public bool NeedsUpdate(int currentT)
		{
			return (currentT != tFrame);
		}
		
		/// <summary>
		/// Scroll is raised by the user moving the slider, and e.NewValue is the position being
		/// moved to. Nothing happens when there is no active frame or the frame has no viewer.
		/// </summary>
		public void transSlider_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			ValbeVio.MainGUI.Views.Imaging.RecognitionFrame frame = MainForm.Instance.ActiveRecognitionFrame;
			if(frame != null && frame.Viewer != null)
			{
				UpdateOpacity(frame, e.NewValue);
			}
		}
		
		public void DoAllTOpacityChange(int newOpacity)
		{
			// This maps the slider position to a 0..1 range by dividing by the reachable range
			// (Maximum - LargeChange + 1). For example, with Minimum 0, Maximum 109 and LargeChange
			// 10, a value of 65 gives 65/100.
			settings.Opacity = (float)(newOpacity - transSlider.Minimum) / (float)(transSlider.Maximum - transSlider.LargeChange + 1 - transSlider.Minimum);
			// DontEditShow is raised only around UpdateGlobalMask, so the renderer sees it during
			// this push and not in later ones.
			settings.DontEditShow = true;
			UpdateGlobalMask();
			settings.DontEditShow = false;
			// Rows store the raw slider position, not the 0..1 fraction, so SelectionChanged can
			// put it straight back into the slider.
			for(int i = 0; i < volumeDataGrid.Rows.Count; ++i)
			{
				((VolumeObjectBinding)volumeDataGrid.Rows[i].DataBoundItem).Opacity = newOpacity;
			}
		}
		
		/// <summary>
		/// When checkAll is set, every row is selected first, so the per-mask branch then covers
		/// all masks at tFrame. With All T checked, the selection plays no part in the renderer
		/// update and the channel-wide path is taken.
		/// </summary>
		public void UpdateOpacity(ValbeVio.MainGUI.Views.Imaging.RecognitionFrame frame, int newValue, bool checkAll = false)
		{
			if(checkAll)
				volumeDataGrid.SelectAll();
			currManager.SuspendBinding();
			if(applyToAllTRadio.Checked)
			{
				DoAllTOpacityChange(newValue);
			}
			else
			{
				for(int i  = 0; i < volumeDataGrid.SelectedRows.Count; ++i)
				{
					// Same slider-to-fraction mapping as DoAllTOpacityChange, applied here only to
					// this mask at tFrame.
					float opacity = (float)(newValue - transSlider.Minimum) / (float)(transSlider.Maximum - transSlider.LargeChange + 1 - transSlider.Minimum);
					frame.Viewer.VolumeRenderer.SetOpacityForMask(opacity, ((VolumeObjectBinding)volumeDataGrid.SelectedRows[i].DataBoundItem).GetVolume().ID.ToString(), tFrame);
					((VolumeObjectBinding)volumeDataGrid.SelectedRows[i].DataBoundItem).Opacity = newValue;
				}
			}
			
			currManager.ResumeBinding();
			// Redraws the grid because binding was suspended while the row values changed.
			volumeDataGrid.Refresh();
		}
		
		/// <summary>
		/// Does nothing if there is no active frame or if the dialog is not confirmed with OK.
		/// </summary>
		private void maskColorButton_Click(object sender, System.EventArgs e)
		{
			ValbeVio.MainGUI.Views.Imaging.RecognitionFrame frame = MainForm.Instance.ActiveRecognitionFrame;
			if(frame == null)
				return;
			if(colorDialog1.ShowDialog() != DialogResult.OK)
				return;
			System.Drawing.Color c = colorDialog1.Color;
			currManager.SuspendBinding();
			if(applyToAllTRadio.Checked)
			{
				// The channel-wide color goes into the shared model, while only the selected rows'
				// volumes get the new color for the grid display.
				settings.Color = c;
				settings.DontEditShow = true;
				UpdateGlobalMask();
				settings.DontEditShow = false;
				for(int i = 0; i < volumeDataGrid.SelectedRows.Count; ++i)
				{
					((VolumeObjectBinding)volumeDataGrid.SelectedRows[i].DataBoundItem).SetColor(c);
				}
			}
			else
			{
				// The renderer takes color components as 0..1 floats; for example, R 255 becomes
				// 1.0 and R 51 becomes 0.2.
				float r = (float)c.R / 255.0f;
				float g = (float)c.G / 255.0f;
				float b = (float)c.B / 255.0f;
				for(int i = 0; i < volumeDataGrid.SelectedRows.Count; ++i)
				{
					frame.Viewer.VolumeRenderer.SetColorForMask(r,g,b, ((VolumeObjectBinding)volumeDataGrid.SelectedRows[i].DataBoundItem).GetVolume().ID.ToString(), tFrame);
					((VolumeObjectBinding)volumeDataGrid.SelectedRows[i].DataBoundItem).SetColor(c);
				}
			}
			currManager.ResumeBinding();
			// Repaints the color cells so the new colors show in the grid.
			RefreshVolumeDataGrid();
		}
		
		/// <summary>
		/// Sets the channel-wide Shown flag with OnlyEditShow raised, asks the renderer to refresh
		/// its managed renderables, then pushes the model; there is no per-mask path here.
		/// </summary>
		public void ToggleMask(bool on)
		{
			ValbeVio.MainGUI.Views.Imaging.RecognitionFrame frame = MainForm.Instance.ActiveRecognitionFrame;
			if(frame == null)
				return;
			settings.OnlyEditShow = true;
			settings.Shown = on;
			frame.Viewer.VolumeRenderer.RefreshManagedRenderables();
			UpdateGlobalMask();
			settings.OnlyEditShow = false;
		}
		
		/// <summary>
		/// Pushes this channel's settings first and only then requests the mask update at tFrame,
		/// so settings changed just before the call take effect; it returns quietly without an
		/// active frame.
		/// </summary>
		public void UpdateGlobalMask()
		{
			ValbeVio.MainGUI.Views.Imaging.RecognitionFrame frame = MainForm.Instance.ActiveRecognitionFrame;
			if(frame == null)
				return;
			frame.Viewer.VolumeRenderer.SetGlobalSetting(settings, NodeTag.NodeTypes.MASK, channelIndex);
			frame.Viewer.VolumeRenderer.MaskGlobalUpdate(channelIndex, tFrame, 0, NodeTag.NodeTypes.MASK);
		}
		
		/// <summary>
		/// Paints both the normal and the selected background of the color cell, so the mask color
		/// stays visible on a selected row, then refreshes the title with the row count.
		/// </summary>
		public void RefreshVolumeDataGrid()
		{
			currManager.SuspendBinding();
			for(int i = 0; i < volumeDataGrid.Rows.Count; ++i)
			{
				System.Drawing.Color c = ((VolumeObjectBinding)volumeDataGrid.Rows[i].DataBoundItem).GetColor();
				volumeDataGrid[colorColumnIndex, i].Style.BackColor = c;
				volumeDataGrid[colorColumnIndex, i].Style.SelectionBackColor = c;
			}
			currManager.ResumeBinding();
			groupBox.Text = "Mask Rendering Settings: " + volumeDataGrid.Rows.Count + " masks";
		}
		
		/// <summary>
		/// With All T checked, the channel-wide Shown flag is set, every cell turns white except
		/// the color cell, which keeps the mask color, and all rows get selected. Otherwise only
		/// the selected rows are sent to the renderer and repainted the same way.
		/// </summary>
		private void showButton_Click(object sender, System.EventArgs e)
		{
			ValbeVio.MainGUI.Views.Imaging.RecognitionFrame frame = MainForm.Instance.ActiveRecognitionFrame;
			if(frame == null)
				return;
			if(applyToAllTRadio.Checked)
			{
				settings.OnlyEditShow = true;
				settings.Shown = true;
				UpdateGlobalMask();
				settings.OnlyEditShow = false;
				for(int i = 0; i < volumeDataGrid.Rows.Count; ++i)
				{
					for(int j = 0; j < volumeDataGrid.Rows[i].Cells.Count; ++j)
					{
						System.Drawing.Color c = (volumeDataGrid.Rows[i].Cells[j].ColumnIndex == colorColumnIndex) ?
							((VolumeObjectBinding)volumeDataGrid.Rows[i].DataBoundItem).GetColor() :
							System.Drawing.Color.White;
						volumeDataGrid.Rows[i].Cells[j].Style.BackColor = c;
					}
				}
				volumeDataGrid.SelectAll();
			}else
			{
				for(int i = 0; i < volumeDataGrid.SelectedRows.Count; ++i)
				{
					frame.Viewer.VolumeRenderer.SetShowForMask(false, ((VolumeObjectBinding)volumeDataGrid.SelectedRows[i].DataBoundItem).GetVolume().ID.ToString(), tFrame);
					for(int j = 0; j < volumeDataGrid.SelectedRows[i].Cells.Count; ++j)
					{
						System.Drawing.Color c = (volumeDataGrid.SelectedRows[i].Cells[j].ColumnIndex == colorColumnIndex) ?
							((VolumeObjectBinding)volumeDataGrid.SelectedRows[i].DataBoundItem).GetColor() :
							System.Drawing.Color.White;
						volumeDataGrid.SelectedRows[i].Cells[j].Style.BackColor = c;
					}
				}
			}
		}
		
		/// <summary>
		/// Follows the same two paths as showButton_Click, but here every cell, the color cell
		/// included, turns light gray to mark hidden masks.
		/// </summary>
		private void hideButton_Click(object sender, System.EventArgs e)
		{
			ValbeVio.MainGUI.Views.Imaging.RecognitionFrame frame = MainForm.Instance.ActiveRecognitionFrame;
			if(frame == null)
				return;
			if(applyToAllTRadio.Checked)
			{
				settings.OnlyEditShow = true;
				settings.Shown = false;
				UpdateGlobalMask();
				settings.OnlyEditShow = false;
				for(int i = 0; i < volumeDataGrid.Rows.Count; ++i)
				{
					for(int j = 0; j < volumeDataGrid.Rows[i].Cells.Count; ++j)
					{
						volumeDataGrid.Rows[i].Cells[j].Style.BackColor = System.Drawing.Color.LightGray;
					}
				}
				volumeDataGrid.SelectAll();
			}else
			{
				for(int i = 0; i < volumeDataGrid.SelectedRows.Count; ++i)
				{
					frame.Viewer.VolumeRenderer.SetShowForMask(true, ((VolumeObjectBinding)volumeDataGrid.SelectedRows[i].DataBoundItem).GetVolume().ID.ToString(), tFrame);
					for(int j = 0; j < volumeDataGrid.SelectedRows[i].Cells.Count; ++j)
					{
						volumeDataGrid.SelectedRows[i].Cells[j].Style.BackColor = System.Drawing.Color.LightGray;
					}
				}
			}
		}
		
		/// <summary>
		/// The last entry of SelectedRows decides the slider position. Setting Value does not raise
		/// Scroll, so no renderer call is made here.
		/// </summary>
		private void volumeDataGrid_SelectionChanged(object sender, System.EventArgs e)
		{
			if(volumeDataGrid.SelectedRows.Count > 0)
			{
				transSlider.Value = ((VolumeObjectBinding)volumeDataGrid.SelectedRows[volumeDataGrid.SelectedRows.Count-1].DataBoundItem).Opacity;
			}
		}
		
		/// <summary>
		/// Row object for the grid: each public property becomes a column, and GetColor and
		/// SetColor read and write the wrapped volume's color directly.
		/// </summary>
		private class VolumeObjectBinding
		{
			private VolumeObject volume;
			private int opacity;
			private DravoNia.Utility.Point3F center;

			public VolumeObjectBinding(VolumeObject inVolume)
			{
				volume = inVolume;
				center = inVolume.Center;
				// 65 matches the slider's starting Value, so a new row and the slider agree before
				// any change is made.
				opacity = 65;
			}

			public VolumeObject GetVolume()
			{
				return volume;
			}
			
			public int Opacity
			{
				get
				{
					return opacity;
				}
				set{
					opacity = value;
				}
			}
			
			public DravoNia.Utility.Point3F Center
			{
				get
				{
					return center;
				}
				set{
					center = value;
				}
			}
			
			/// <summary>
			/// Exists so the grid generates a Color column; it shows empty text and ignores writes,
			/// while the cell background set by RefreshVolumeDataGrid carries the color.
			/// </summary>
			public string Color
			{
				get{
					return "";
				}
				set{
				}
			}
			public System.Drawing.Color GetColor()
			{
				return this.volume.Color;
			}
			public void SetColor(System.Drawing.Color c)
			{
				this.volume.Color = c;
			}
		}
	}
}
