/*
 * Lists the tracks of one channel in a grid and lets the user hide or show the selected ones in
 * the 3D rendering. Each grid row is bound to a TrackBinding that wraps a track feature. The Show
 * and Hide buttons edit trackModel.SampleIDsToHide, shade the rows, and then call ModelChanged. A
 * track's colour cannot be bound, so RefreshTrackDataGrid paints it into the cell background of
 * the "Color" column. UpdateTracks rebuilds the rows. ToggleTracks flips settings.Shown and pushes
 * the change to the volume renderer of the active recognition frame. The channel is fixed when the
 * panel is built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DravoNia.Imaging;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Tools.Localization;
using DravoNia.Modeling.Documentation;
using ValbeVio.MainGUI.Views.ImageAnalysis;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Controls.RenderingTreeControls
{
    [Documentation("Track Rendering Settings Panel", Category = "Controls",
        Summary = @"
This control gives a detailed view of the tracks being rendered and the ability to edit them.

How to access: [[File:Icon_TrackRenderingSettings.png]]

[[File:TrackRenderingSettings_Example.png]]",
		Actions = @"
*Using this control:
*# Show/Hide enables or disables the rendering of the given tracks
*Track Values
*# Centroid gives the center location of the given mask
*# Color shows the current color of the given mask
",
		Misc = @"
"
        )]
    public class TrackRenderingSettingsPanel : UserControl
    {
        private const string DIALOG_ICON = "[[File:Icon_TrackRenderingSettings.png]]";
        private const string DIALOG_EXAMPLE = "[[File:TrackRenderingSettings_Example.png]]";

        /// <summary>
        /// The grid's data source; clearing or refilling it rebuilds the rows.
        /// </summary>
        private BindingList<TrackBinding> trackObjects;
        /// <summary>
        /// Obtained only after the grid is bound, so RefreshTrackDataGrid ignores RowsAdded events
        /// raised during binding while this is still null.
        /// </summary>
        private CurrencyManager currManager;
        private RenderSettingsModel settings;
        private TrackingDisplayModel trackModel;
        /// <summary>
        /// The -2 default is always replaced by the constructor's channel index.
        /// </summary>
        private int channelIndex = -2;
        /// <summary>
        /// Grid column for TrackBinding.Color, which is painted from each track's colour instead of
        /// showing text.
        /// </summary>
        private int colorColumnIndex;

        private IContainer components;
        private GroupBox trackRenderingGroup;
        private TableLayoutPanel tableLayoutPanel1;
        private DataGridView trackDataGrid;
        private Button showButton;
        private Button hideButton;

        /// <summary>
        /// Changes the settings model passed in, marking it as a Tracks node that is not shown. The
        /// initial rows come from the contacts at the given time frame.
        /// </summary>
        public TrackRenderingSettingsPanel(Field fov, int chanIndex, int maskIndex, int tFrame, RenderSettingsModel set, TrackingDisplayModel model)
        {
            InitializeComponent();

            trackObjects = new BindingList<TrackBinding>();

            channelIndex = chanIndex;
            settings = set;
            settings.Type = NodeTag.NodeTypes.Tracks;
            settings.Shown = false;
            trackModel = model;

            List<ContactFeature> contactList = ImagingUtility.GetContacts(fov, channelIndex, maskIndex, tFrame);
            foreach (Feature feat in contactList)
            {
                trackObjects.Add(new TrackBinding(feat));
            }
            trackDataGrid.DataSource = trackObjects;

            currManager = (CurrencyManager)trackDataGrid.BindingContext[trackObjects];

            // The colour column is sized to its header while all other columns fill the remaining
            // width.
            for (int i = 0; i < trackDataGrid.Columns.Count; i++)
            {
                if (trackDataGrid.Columns[i].DataPropertyName.Equals("Color"))
                {
                    colorColumnIndex = i;
                    trackDataGrid.Columns[i].AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
                }
                else
                {
                    trackDataGrid.Columns[i].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                }
            }

            // Needed here because the RowsAdded events raised while binding arrived before
            // currManager was set and did nothing.
            RefreshTrackDataGrid();

            trackRenderingGroup.Text = "Track Rendering Settings: " + trackDataGrid.Rows.Count + " tracks";
        }

        public RenderSettingsModel Settings
        {
            get
            {
                return settings;
            }
            set
            {
                settings = value;
            }
        }

        /// <summary>
        /// Does nothing without an active recognition frame. Otherwise it drops each selected
        /// track's SampleID from the hide set and restores the row to white, except the colour
        /// cell, which gets the track colour back.
        /// </summary>
        private void showButton_Click(object sender, EventArgs e)
        {
            RecognitionFrame rframe = MainForm.Instance.ActiveRecognitionFrame;
            if (rframe == null)
                return;

            for (int i = 0; i < trackDataGrid.SelectedRows.Count; i++)
            {
                trackModel.SampleIDsToHide.Remove((((TrackBinding)trackDataGrid.SelectedRows[i].DataBoundItem).GetTrack()).SampleID);
                
                for (int j = 0; j < trackDataGrid.SelectedRows[i].Cells.Count; j++)
                {
                    trackDataGrid.SelectedRows[i].Cells[j].Style.BackColor = (trackDataGrid.SelectedRows[i].Cells[j].ColumnIndex == colorColumnIndex ?
                        ((TrackBinding)trackDataGrid.SelectedRows[i].DataBoundItem).GetColor() : Color.White);
                }
            }

            // A single ModelChanged call after the loop covers every selected row.
            trackModel.ModelChanged(trackModel);
        }

        /// <summary>
        /// Does nothing without an active recognition frame. Otherwise it adds each selected
        /// track's SampleID to the hide set and greys the whole row, colour cell included; Show
        /// restores that colour.
        /// </summary>
        private void hideButton_Click(object sender, EventArgs e)
        {
             RecognitionFrame rframe = MainForm.Instance.ActiveRecognitionFrame;
             if (rframe == null)
                 return;

             for (int i = 0; i < trackDataGrid.SelectedRows.Count; i++)
            {
                trackModel.SampleIDsToHide.Add((((TrackBinding)trackDataGrid.SelectedRows[i].DataBoundItem).GetTrack()).SampleID);

                for (int j = 0; j < trackDataGrid.SelectedRows[i].Cells.Count; j++)
                {
                    trackDataGrid.SelectedRows[i].Cells[j].Style.BackColor = trackDataGrid.SelectedRows[i].Cells[j].Style.BackColor = Color.LightGray;
                }
            }

            trackModel.ModelChanged(trackModel);
        }

        /// <summary>
        /// Updates track rendering in GL.
        /// </summary>
        /// <returns> </returns>
        public void UpdateGlobalTrack()
        {
            RecognitionFrame rframe = MainForm.Instance.ActiveRecognitionFrame;
            if (rframe == null)
                return;

            // Only the channel this panel was built for is updated.
            rframe.Viewer.VolumeRenderer.TrackGlobalUpdate(channelIndex);
        }

		/// <summary>
		/// Toggles the rendering of the current tracking selection
		/// </summary>
		/// <param name="on"></param>
		public void ToggleTracks(bool on)
		{
			// OnlyEditShow is true only while this update runs, and is reset afterwards.
			settings.OnlyEditShow = true;
			settings.Shown = on;
			UpdateGlobalTrack();
			settings.OnlyEditShow = false;
		}

        /// <summary>
        /// Returns channel index
        /// </summary>
        /// <returns></returns>
        public int GetChannelIndex()
        {
            return channelIndex;
        }

        /// <summary>
        /// Updates all objects that are viewed and are the given channel, which is the current index that was set when this panel was created.
        /// Does not alter what objects are - and are not - being rendered, only affects the contents of the table.
        /// </summary>
        public void UpdateTracks(Field fov, int maskIndex, int tFrame)
        {
            // Unlike the constructor, which loads contacts for one time frame, this refills the
            // grid from GetTracks and does not use tFrame; a null result leaves the grid empty.
            List<Feature> tracks = ImagingUtility.GetTracks(false, true, fov, channelIndex, maskIndex);

            // Suspend currency manager until all rows are updated.
            currManager.SuspendBinding();
            trackObjects.Clear();
            if (tracks != null)
            {
                foreach (Feature feat in tracks)
                {
                    trackObjects.Add(new TrackBinding(feat));
                }
            }
            currManager.ResumeBinding();

            // Update color cell style.
            RefreshTrackDataGrid();

            trackRenderingGroup.Text = "Track Rendering Settings: " + trackDataGrid.Rows.Count + " tracks";
        }

        // Update color cell style when additional objects are added to the DataGrid. (Cannot override DataGridView.RowsAdded.)
        void trackDataGrid_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            RefreshTrackDataGrid();

            trackRenderingGroup.Text = "Track Rendering Settings: " + trackDataGrid.Rows.Count + " tracks";
        }

        /// <summary>
        /// Iterates through each row in the datagrid, and sets the color of the correct cell as this
        /// is not directly bindable. 
        /// </summary>
        public void RefreshTrackDataGrid()
        {
            if (currManager == null)
                return;

            // Suspend currency manager until all rows are updated.
            currManager.SuspendBinding();
            for (int i = 0; i < trackDataGrid.Rows.Count; i++)
            {
                Color newColor = ((TrackBinding)trackDataGrid.Rows[i].DataBoundItem).GetColor();
                trackDataGrid[colorColumnIndex, i].Style.BackColor = newColor;
                trackDataGrid[colorColumnIndex, i].Style.SelectionBackColor = newColor;
            }
            currManager.ResumeBinding();

            // Make sure that the row count of the table is reset at this point because the edit may occur before
            // the relationship has been made aware of the newly added object (this function is usually called
            // through an event attached to a model, but many times, the function will be called before the
            // rendering relationship link is made.
            trackRenderingGroup.Text = "Track Rendering Settings: " + trackDataGrid.Rows.Count + " tracks";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// FullRowSelect makes SelectedRows hold whole rows, as both button handlers need. The grid
        /// spans both button columns, and RowsAdded is wired to trackDataGrid_RowsAdded here.
        /// </summary>
        private void InitializeComponent()
        {
            this.trackRenderingGroup = new GroupBox();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.trackDataGrid = new DataGridView();
            this.showButton = new Button();
            this.hideButton = new Button();
            this.trackRenderingGroup.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((ISupportInitialize)(this.trackDataGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // trackRenderingGroup
            // 
            this.trackRenderingGroup.Controls.Add(this.tableLayoutPanel1);
            this.trackRenderingGroup.Location = new Point(3, 3);
            this.trackRenderingGroup.Name = "trackRenderingGroup";
            this.trackRenderingGroup.Size = new Size(254, 464);
            this.trackRenderingGroup.TabIndex = 0;
            this.trackRenderingGroup.TabStop = false;
            this.trackRenderingGroup.Text = "Track Render Settings";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.trackDataGrid, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.showButton, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.hideButton, 1, 1);
            this.tableLayoutPanel1.Location = new Point(7, 20);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new Size(241, 438);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // trackDataGrid
            // 
            this.trackDataGrid.AllowUserToAddRows = false;
            this.trackDataGrid.AllowUserToDeleteRows = false;
            this.trackDataGrid.AllowUserToResizeColumns = false;
            this.trackDataGrid.AllowUserToResizeRows = false;
            this.trackDataGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.tableLayoutPanel1.SetColumnSpan(this.trackDataGrid, 2);
            this.trackDataGrid.Location = new Point(3, 3);
            this.trackDataGrid.Name = "trackDataGrid";
            this.trackDataGrid.RowHeadersVisible = false;
            this.trackDataGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.trackDataGrid.Size = new Size(227, 352);
            this.trackDataGrid.TabIndex = 0;
            this.trackDataGrid.RowsAdded += new DataGridViewRowsAddedEventHandler(this.trackDataGrid_RowsAdded);
            // 
            // showButton
            // 
            this.showButton.Location = new Point(3, 361);
            this.showButton.Name = "showButton";
            this.showButton.Size = new Size(43, 25);
            this.showButton.TabIndex = 1;
            this.showButton.Text = "Show";
            this.showButton.UseVisualStyleBackColor = true;
            this.showButton.Click += new EventHandler(this.showButton_Click);
            // 
            // hideButton
            // 
            this.hideButton.Location = new Point(52, 361);
            this.hideButton.Name = "hideButton";
            this.hideButton.Size = new Size(43, 25);
            this.hideButton.TabIndex = 2;
            this.hideButton.Text = "Hide";
            this.hideButton.UseVisualStyleBackColor = true;
            this.hideButton.Click += new EventHandler(this.hideButton_Click);
            // 
            // TrackRenderingSettingsPanel
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.trackRenderingGroup);
            this.Name = "TrackRenderingSettingsPanel";
            this.Size = new Size(260, 470);
            this.trackRenderingGroup.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            ((ISupportInitialize)(this.trackDataGrid)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// This is a small class to bind the track/color/centroid states. 
        /// </summary>
        private class TrackBinding
        {
            /// <summary>
            /// The wrapped track feature; its colour is read and written directly, without a copy.
            /// </summary>
            private Feature track;
            private Point3F tempCentroid;

            public TrackBinding(Feature inTrack)
            {
                track = inTrack;
                // The centroid is set to the origin here and is not updated anywhere in this
                // class.
                tempCentroid = new Point3F(0, 0, 0);
            }

            public Feature GetTrack()
            {
                return track;
            }


            public Point3F Centroid
            {
                get
                {
                    return tempCentroid;
                }
            }

            /// <summary>
            /// Exists only so that the grid creates a "Color" column, which the constructor finds
            /// by name; it shows no text and ignores edits.
            /// </summary>
            public String Color
            {
                get
                {
                    return "";
                }
                set
                {
                }
            }

            public Color GetColor()
            {
                return track.Color;
            }
            public void SetColor(Color c)
            {
                track.Color = c;
            }

        }
    }
}
