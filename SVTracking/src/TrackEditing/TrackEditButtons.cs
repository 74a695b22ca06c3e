/*
 * Builds a strip of eight 19-pixel buttons that drive a TrackEditGrid handed to the constructor:
 * undo, redo, lineage or track-edit mode, snap, pin, cut and timeframe sync. Each handler changes
 * grid state first and then redraws its own icon from that grid state, so the icons show the
 * grid's flags and not the controls' Checked values. Shared 12x12 bitmaps are built once from
 * resource icons. SnapPoint holds a candidate location with integer bounds and an area, and scores
 * it against a base point for snapping.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using ValbeVio.SVMeasurement;
using ValbeVio.SVTracking.Results;
using DravoNia.Model.Common.Algorithms.Tracking;
using ValbeVio.SVTracking.Controls;
using System.ComponentModel;
using System.Xml.Serialization;
using SVCell.Exams;
using ValbeVio.MainGUI;
using DravoNia.Utility.GUI.List;
using ValbeVio.MainGUI.Views.Imaging;
using System.Drawing.Imaging;
using Image = System.Drawing.Image;
using SVCell.Recipe;
using ValbeVio.SVTracking.Experiments;
using ValbeVio.SVTracking.Recipe;
using Syncfusion.GridHelperClasses;
using ValbeVio.SVAnalysis;
using ValbeVio.MainGUI.Utility;
using DravoNia.Imaging;
using ValbeVio.MainGUI.Reports;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Utility.VolumeRendering;


using DravoNia.Modeling.Documentation;
namespace ValbeVio.SVTracking.TrackEditing
{
    [Spec(1600)]
    [Spec(1601)]
    [Spec(1602)]
    [Spec(1604)]
    [Spec(1606)]
    [Spec(1620)]
    public class TrackEditButtons : UserControl
    {
        #region Variables

        /// <summary>
        /// This field is declared above the image fields because static initializers run in text
        /// order and iconToBitmap reads this size. Moved below them, it would still hold an empty
        /// size when they are built.
        /// </summary>
        public static readonly Size SIZE_OF_IMAGE_ICON = new Size(12, 12);

        /// <summary>
        /// Each pair gives the on and off look of one toggle. The Refresh methods below choose
        /// between the two from grid state.
        /// </summary>
        public static readonly Image PinDouble_Small_Image = TrackEditButtons.iconToBitmap(Properties.Resources.PinDouble_Small);
        public static readonly Image UnpinDouble_Small_Image = TrackEditButtons.iconToBitmap(Properties.Resources.UnpinDouble_Small);
        public static readonly Image Magnet_Small_Image = TrackEditButtons.iconToBitmap(Properties.Resources.Magnet_Small);
        public static readonly Image Magnet_Disabled_Small_Image = TrackEditButtons.iconToBitmap(Properties.Resources.Magnet_Disabled_Small);

        public static readonly Image EditLineageIcon_Image = TrackEditButtons.iconToBitmap(Properties.Resources.EditLineageIcon);
        public static readonly Image EditLineageDisabled_Image = TrackEditButtons.iconToBitmap(Properties.Resources.EditLineageDisabled);
        public static readonly Image ObjectTracking_Image = TrackEditButtons.iconToBitmap(Properties.Resources.ObjectTracking);
        public static readonly Image ObjectTracking_Disabled_Image = TrackEditButtons.iconToBitmap(Properties.Resources.ObjectTracking_Disabled);
        public static readonly Image CutTraj_Large_Image = TrackEditButtons.iconToBitmap(Properties.Resources.CutTraj_Large);
        public static readonly Image CutTraj_Large_Disabled_Image = TrackEditButtons.iconToBitmap(Properties.Resources.CutTraj_Large_Disabled);
        /// <summary>
        /// Sync has a single image because it is a push button with no state.
        /// </summary>
        public static readonly Image SyncFrame_Image = TrackEditButtons.iconToBitmap(Properties.Resources.SyncFrame);

        private Panel panelTopTrackEditTools;
        private Button btnTrackRedo;
        private Button btnTrackUndo;
        private CheckBox checkbox_cutTraj;
        private CheckBox checkBox_PinTracks;
        private CheckBox checkBox_SnapToTracks;
        private RadioButton rb_Lineage;
        private RadioButton rb_TrackEditMode;
        private Button btnSyncFrame;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Backing delegates for the custom events below. Their add and remove accessors forward to
        /// these fields.
        /// </summary>
        private TrackEditStateChangeHandler TrackEditStateChanged;
        private TrackEditUndoHandler UndoEventHandler;
        private TrackEditUndoHandler RedoEventHandler;
        /// <summary>
        /// Every handler and Refresh method acts on this grid. It is assigned in the constructor
        /// after InitializeComponent.
        /// </summary>
        private TrackEditGrid grid;

        #endregion
        /// <summary>
        /// Cleans up any resources that are being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be
        /// disposed; otherwise, false.</param>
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
        /// Lays the controls out left to right in 19-pixel steps: track-edit mode at 0, lineage at
        /// 19, snap at 38, undo at 57, redo at 76, pin at 95, cut at 114 and sync at 133. Together
        /// they fill the 154x19 panel.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TrackEditButtons));
            this.panelTopTrackEditTools = new System.Windows.Forms.Panel();
            this.checkbox_cutTraj = new System.Windows.Forms.CheckBox();
            this.checkBox_PinTracks = new System.Windows.Forms.CheckBox();
            this.checkBox_SnapToTracks = new System.Windows.Forms.CheckBox();
            this.rb_Lineage = new System.Windows.Forms.RadioButton();
            this.btnTrackRedo = new System.Windows.Forms.Button();
            this.btnTrackUndo = new System.Windows.Forms.Button();
            this.rb_TrackEditMode = new System.Windows.Forms.RadioButton();
            this.btnSyncFrame = new System.Windows.Forms.Button();
            this.panelTopTrackEditTools.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelTopTrackEditTools
            // 
            this.panelTopTrackEditTools.Controls.Add(this.btnSyncFrame);
            this.panelTopTrackEditTools.Controls.Add(this.checkbox_cutTraj);
            this.panelTopTrackEditTools.Controls.Add(this.checkBox_PinTracks);
            this.panelTopTrackEditTools.Controls.Add(this.checkBox_SnapToTracks);
            this.panelTopTrackEditTools.Controls.Add(this.rb_Lineage);
            this.panelTopTrackEditTools.Controls.Add(this.btnTrackRedo);
            this.panelTopTrackEditTools.Controls.Add(this.btnTrackUndo);
            this.panelTopTrackEditTools.Controls.Add(this.rb_TrackEditMode);
            this.panelTopTrackEditTools.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelTopTrackEditTools.Location = new System.Drawing.Point(0, 0);
            this.panelTopTrackEditTools.Name = "panelTopTrackEditTools";
            this.panelTopTrackEditTools.Size = new System.Drawing.Size(154, 19);
            this.panelTopTrackEditTools.TabIndex = 2;
            // 
            // checkbox_cutTraj
            // 
            this.checkbox_cutTraj.Appearance = System.Windows.Forms.Appearance.Button;
            this.checkbox_cutTraj.Location = new System.Drawing.Point(114, -1);
            this.checkbox_cutTraj.Name = "checkbox_cutTraj";
            this.checkbox_cutTraj.Size = new System.Drawing.Size(19, 19);
            this.checkbox_cutTraj.TabIndex = 24;
            this.checkbox_cutTraj.UseVisualStyleBackColor = true;
            this.checkbox_cutTraj.CheckedChanged += new System.EventHandler(this.checkbox_cutTraj_CheckedChanged);
            // 
            // checkBox_PinTracks
            // 
            this.checkBox_PinTracks.Appearance = System.Windows.Forms.Appearance.Button;
            this.checkBox_PinTracks.Location = new System.Drawing.Point(95, -1);
            this.checkBox_PinTracks.Name = "checkBox_PinTracks";
            this.checkBox_PinTracks.Size = new System.Drawing.Size(19, 19);
            this.checkBox_PinTracks.TabIndex = 23;
            this.checkBox_PinTracks.UseVisualStyleBackColor = true;
            this.checkBox_PinTracks.CheckedChanged += new System.EventHandler(this.checkBox_PinTracks_CheckedChanged);
            // 
            // checkBox_SnapToTracks
            // 
            this.checkBox_SnapToTracks.Appearance = System.Windows.Forms.Appearance.Button;
            this.checkBox_SnapToTracks.Location = new System.Drawing.Point(38, -1);
            this.checkBox_SnapToTracks.Name = "checkBox_SnapToTracks";
            this.checkBox_SnapToTracks.Size = new System.Drawing.Size(19, 19);
            this.checkBox_SnapToTracks.TabIndex = 22;
            this.checkBox_SnapToTracks.UseVisualStyleBackColor = true;
            this.checkBox_SnapToTracks.CheckedChanged += new System.EventHandler(this.checkBox_SnapToTracks_CheckedChanged);
            // 
            // rb_Lineage
            // 
            this.rb_Lineage.Appearance = System.Windows.Forms.Appearance.Button;
            this.rb_Lineage.Image = Properties.Resources.EditLineage;
            this.rb_Lineage.Location = new System.Drawing.Point(19, -1);
            this.rb_Lineage.Name = "rb_Lineage";
            this.rb_Lineage.Size = new System.Drawing.Size(19, 19);
            this.rb_Lineage.TabIndex = 20;
            this.rb_Lineage.UseVisualStyleBackColor = true;
            this.rb_Lineage.CheckedChanged += new System.EventHandler(this.rb_Lineage_CheckedChanged);
            // 
            // btnTrackRedo
            // 
            this.btnTrackRedo.FlatAppearance.BorderSize = 0;
            this.btnTrackRedo.Image = ((System.Drawing.Image)(resources.GetObject("btnTrackRedo.Image")));
            this.btnTrackRedo.Location = new System.Drawing.Point(76, -1);
            this.btnTrackRedo.Name = "btnTrackRedo";
            this.btnTrackRedo.Size = new System.Drawing.Size(19, 19);
            this.btnTrackRedo.TabIndex = 6;
            this.btnTrackRedo.UseVisualStyleBackColor = true;
            this.btnTrackRedo.Click += new System.EventHandler(this.btnTrackRedo_Click);
            // 
            // btnTrackUndo
            // 
            this.btnTrackUndo.FlatAppearance.BorderSize = 0;
            this.btnTrackUndo.Image = ((System.Drawing.Image)(resources.GetObject("btnTrackUndo.Image")));
            this.btnTrackUndo.Location = new System.Drawing.Point(57, -1);
            this.btnTrackUndo.Name = "btnTrackUndo";
            this.btnTrackUndo.Size = new System.Drawing.Size(19, 19);
            this.btnTrackUndo.TabIndex = 5;
            this.btnTrackUndo.UseVisualStyleBackColor = true;
            this.btnTrackUndo.Click += new System.EventHandler(this.btnTrackUndo_Click);
            // 
            // rb_TrackEditMode
            // 
            this.rb_TrackEditMode.Appearance = System.Windows.Forms.Appearance.Button;
            this.rb_TrackEditMode.Location = new System.Drawing.Point(0, -1);
            this.rb_TrackEditMode.Name = "rb_TrackEditMode";
            this.rb_TrackEditMode.Size = new System.Drawing.Size(19, 19);
            this.rb_TrackEditMode.TabIndex = 25;
            this.rb_TrackEditMode.UseVisualStyleBackColor = true;
            // 
            // btnSyncFrame
            // 
            this.btnSyncFrame.FlatAppearance.BorderSize = 0;
            this.btnSyncFrame.Location = new System.Drawing.Point(133, -1);
            this.btnSyncFrame.Name = "btnFrameSync";
            this.btnSyncFrame.Size = new System.Drawing.Size(19, 19);
            this.btnSyncFrame.TabIndex = 26;
            this.btnSyncFrame.UseVisualStyleBackColor = true;
            this.btnSyncFrame.Click += new System.EventHandler(this.btnFrameSync_Click);
            // 
            // TrackEditButtons
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.panelTopTrackEditTools);
            this.Name = "TrackEditButtons";
            this.Size = new System.Drawing.Size(154, 19);
            this.panelTopTrackEditTools.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region Events

        /// <summary>
        /// Button to undo track edit
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTrackUndo_Click(object sender, EventArgs e)
        {
            // Undo and redo go straight to the grid's TrackActions, and this control keeps no edit
            // history of its own.
            grid.TrackActions.Undo();
        }

        /// <summary>
        /// Button to redo track edit
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnTrackRedo_Click(object sender, EventArgs e)
        {
            grid.TrackActions.Redo();
        }


        /// <summary>
        /// Handler for Lineage/TrackEditing mode change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rb_TrackEditMode_CheckedChanged(object sender, EventArgs e)
        {
            grid.LineageMode = !rb_TrackEditMode.Checked;
            RefreshLineageIcon();
            RefreshTrackEditIcon();
        }

        /// <summary>
        /// Handler for Lineage/TrackEditing mode change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rb_Lineage_CheckedChanged(object sender, EventArgs e)
        {
            // Radio buttons in the same panel uncheck each other, so this handler also runs when
            // the user picks track-edit mode, and LineageMode then becomes false. Both mode icons
            // are refreshed because the same grid flag drives both of them.
            grid.LineageMode = rb_Lineage.Checked;
            RefreshLineageIcon();
            RefreshTrackEditIcon();
        }

        /// <summary>
        /// Handler for Lineage SnapToTracks change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkBox_SnapToTracks_CheckedChanged(object sender, EventArgs e)
        {
            // Flips the grid flag instead of copying Checked, so every CheckedChanged, whether
            // from the user or from code, toggles the grid exactly once.
            grid.SnapToTrajectories = !grid.SnapToTrajectories;
            RefreshSnapToIcon();
        }

        /// <summary>
        /// Handler for Lineage PinTracks change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkBox_PinTracks_CheckedChanged(object sender, EventArgs e)
        {
            // Uses the same toggle rule as snap: each CheckedChanged flips grid.PinTracks once.
            grid.PinTracks = !grid.PinTracks;
            RefreshPinTracksIcon();
        }

        private void RefreshPinTracksIcon()
        {
            // The pin icon follows grid.PinTracks, not the checkbox's Checked value.
            checkBox_PinTracks.Image = this.grid.PinTracks ? PinDouble_Small_Image : UnpinDouble_Small_Image;
        }
        private void RefreshSnapToIcon()
        {
            checkBox_SnapToTracks.Image = this.grid.SnapToTrajectories ? Magnet_Small_Image : Magnet_Disabled_Small_Image;
        }

        private void RefreshLineageIcon()
        {
            rb_Lineage.Image = this.grid.LineageMode ? EditLineageIcon_Image : EditLineageDisabled_Image;
        }

        private void RefreshTrackEditIcon()
        {
            // This is the inverse of the lineage icon: when LineageMode is true, the track-edit
            // icon shows as disabled.
            rb_TrackEditMode.Image = this.grid.LineageMode ? ObjectTracking_Disabled_Image : ObjectTracking_Image;
        }

        private void RefreshCutTrackIcon()
        {
            checkbox_cutTraj.Image = this.grid.CutMode ? CutTraj_Large_Image : CutTraj_Large_Disabled_Image;
        }
        private void RefreshSyncFrameIcon()
        {
            // The image is fixed, but it is set here so the constructor can treat every button the
            // same way.
            btnSyncFrame.Image = SyncFrame_Image;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for the edit buttons that create an editing event for the analysis session
        /// </summary>
        /// <param name="inputGrid"></param>
        public TrackEditButtons(TrackEditGrid inputGrid)
        {
            // InitializeComponent sets no Checked values, so no handler runs before grid is
            // assigned. The Refresh calls must stay after that assignment because they read grid.
            InitializeComponent();
            this.grid = inputGrid;
            RefreshTrackEditIcon();
            RefreshLineageIcon();
            RefreshSnapToIcon();
            RefreshPinTracksIcon();
            RefreshCutTrackIcon();
            RefreshSyncFrameIcon();
            // Selects track-edit as the default mode of the radio pair.
            rb_TrackEditMode.Checked = true;

            // Replaces the designer's transparent background with a fixed color, and sets
            // ForeColor to the same value.
            this.BackColor = Color.FromArgb(212, 208, 192);
            this.ForeColor = Color.FromArgb(212, 208, 192);
            setUpTooltips();

        }
        #endregion

        #region Icons

        /// <summary>
        /// Asks for the icon image nearest 12x12, converts it to a bitmap and draws it scaled into
        /// a new 12x12 bitmap. The result is therefore exactly 12x12 even when the icon has no
        /// image of that size; for example, a 16x16 image is shrunk to 12x12.
        /// </summary>
        public static Bitmap iconToBitmap(Icon icon)
        {
            var sizedIcon = new Icon(icon, TrackEditButtons.SIZE_OF_IMAGE_ICON);
            var iconAsBitmap = sizedIcon.ToBitmap();

            var myBitmap = new Bitmap(SIZE_OF_IMAGE_ICON.Width, SIZE_OF_IMAGE_ICON.Height);

            // The using block disposes the Graphics object, and the returned bitmap passes to the
            // caller.
            using (var g = Graphics.FromImage(myBitmap))
            {
                g.DrawImage(iconAsBitmap, 0, 0, SIZE_OF_IMAGE_ICON.Width, SIZE_OF_IMAGE_ICON.Height);
            }
            return myBitmap;

        }

        #endregion
        /// <summary>
        /// Creates a new ToolTip on each call. Delays are in milliseconds: a tip appears after 1000
        /// ms of hover, hides after 2000 ms, and appears for the next control after 500 ms.
        /// </summary>
        private void setUpTooltips()
        {
            ToolTip toolTip1 = new ToolTip();

            // Set up the delays for the ToolTip.
            toolTip1.AutoPopDelay = 2000;
            toolTip1.InitialDelay = 1000;
            toolTip1.ReshowDelay = 500;

            toolTip1.SetToolTip(this.checkBox_PinTracks, "Pin tracks");
            toolTip1.SetToolTip(this.rb_Lineage, "Enter Lineage Mode");
            toolTip1.SetToolTip(this.rb_TrackEditMode, "Enter Track Editing Mode (Default)");
            toolTip1.SetToolTip(this.checkBox_SnapToTracks, "Snap to peaks when moving points");
            toolTip1.SetToolTip(this.btnTrackRedo, "Redo");
            toolTip1.SetToolTip(this.btnTrackUndo, "Undo"); 
            toolTip1.SetToolTip(this.checkbox_cutTraj, "Toggle Cut Trajectory Mode");
            toolTip1.SetToolTip(this.btnSyncFrame, "Sync Timeframe To Image");
        }
        #region Events

        /// <summary>
        /// Change state in parent with the track editing event
        /// </summary>
        public event TrackEditStateChangeHandler StateChanged
        {
            add
            {
                TrackEditStateChanged += value;
            }
            remove
            {
                TrackEditStateChanged -= value;
            }
        }

        /// <summary>
        /// Change state in parent with the track editing event
        /// </summary>
        public event TrackEditUndoHandler UndoHandler
        {
            add
            {
                UndoEventHandler += value;
            }
            remove
            {
                UndoEventHandler -= value;
            }
        }

        /// <summary>
        /// Change state in parent with the track editing event
        /// </summary>
        public event TrackEditUndoHandler RedoHandler
        {
            add
            {
                RedoEventHandler += value;
            }
            remove
            {
                RedoEventHandler -= value;
            }
        }

        /// <summary>
        /// Create event for track editing
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnChanged(EventArgs e)
        {
            // Raises the event to subscribers with this control as the sender; when nobody has
            // subscribed, nothing happens.
            if (TrackEditStateChanged != null)
            {
                TrackEditStateChanged(this, e);
            }
        }
        #endregion

        private void checkbox_cutTraj_CheckedChanged(object sender, EventArgs e)
        {
            // Uses the same toggle rule as snap and pin: the cut flag flips on every
            // CheckedChanged.
            grid.CutMode = !grid.CutMode;
            RefreshCutTrackIcon();
        }

        private void btnFrameSync_Click(object sender, EventArgs e)
        {
            // The grid does the syncing, and this button only forwards the click.
            this.grid.SyncTimeframeToGallery();
        }

    }

    /// <summary>
    /// A point which can be snapped together to a point.
    /// </summary>
    public class SnapPoint
    {
        #region Constants

        /// <summary>
        /// The score given to a point lying within the bounds.
        /// </summary>
        private const int SCORE_WITHIN_BOUNDS = 1000;

        /// <summary>
        /// The score given to a point lying outside the bounds is offset by this multiple of area.
        /// </summary>
        private const int SCORE_AREA_SCALE = 1;

        /// <summary>
        /// The number of pixels outside the bounds the a point remains during a drag.
        /// </summary>
        private const int SCORE_FEATHER_AREA = 2;
        #endregion

        /// <summary>
        /// Location.
        /// </summary>
        public PointF Location
        {
            get { return location; }
            set { location = value; }
        }

        /// <summary>
        /// Location.
        /// </summary>
        private PointF location = PointF.Empty;

        /// <summary>
        /// The area for the candidate
        /// </summary>
        private int area;

        /// <summary>
        /// Area of the candidate.
        /// </summary>
        public int Area
        {
            get { return area; }
        }

        /// <summary>
        /// Position of Left Limit.
        /// </summary>
        private int leftLimitBound;

        /// <summary>
        /// Position of Right Limit.
        /// </summary>
        private int rightLimitBound;

        /// <summary>
        /// Position of Top Limit.
        /// </summary>
        private int topLimitBound;

        /// <summary>
        /// Position of Bottom Limit.
        /// </summary>
        private int bottomLimitBound;

        /// <summary>
        /// Constructor with no parameters.
        /// </summary>
        public SnapPoint()
        {
        }

        /// <summary>
        /// Initializes a new instance of the SVCell.SVTracking.TrackEditing.SnapPoint class.</summary>
        /// <param name="input">Location.</param>
        public SnapPoint(PointF input)
        {
            // Only the location is set here, so the bounds and area stay 0. Score's box then
            // becomes -2 to 2 on each axis once widened.
            location = input;
        }

        /// <summary>
        /// Constructor for the SnapPoint.
        /// </summary>
        /// <param name="leftLimitBoundInput">Left boundary limit.</param>
        /// <param name="rightLimitBoundInput">Right boundary limit.</param>
        /// <param name="topLimitBoundInput">Top boundary limit.</param>
        /// <param name="bottomLimitBoundInput">Bottom boundary limit.</param>
        /// <param name="areaInput">Area.</param>
        public SnapPoint(int leftLimitBoundInput, int rightLimitBoundInput, int topLimitBoundInput, int bottomLimitBoundInput, int areaInput)
        {
            // The area is stored as given, and Score adds it unscaled.
            this.area = areaInput;

            leftLimitBound = leftLimitBoundInput;
            rightLimitBound = rightLimitBoundInput;
            topLimitBound = topLimitBoundInput;
            bottomLimitBound = bottomLimitBoundInput;
            // Places the point at the center of the bounds plus 0.5 on each axis; for example,
            // left 10, right 14, bottom 20, top 30 gives (12.5, 25.5).
            location = new PointF(
                ((float)(leftLimitBound + rightLimitBound) / (float)2) + 0.5f,
                ((float)(bottomLimitBound + topLimitBound) / (float)2) + 0.5f);
        }

        /// <summary>
        /// Tells how much we like using this candidate.
        /// </summary>
        /// <param name="basePoint">Base point.</param>
        /// <returns>The score of this candidate for the base point.</returns>
        public double Score(PointF basePoint)
        {
            // A NaN in either coordinate makes the score 0 straight away, skipping the distance,
            // bounds and area terms.
            if (float.IsNaN(basePoint.X) || float.IsNaN(basePoint.Y))
            {
                return 0;
            }
            
            // The score adds three terms: minus the distance, plus 1000 inside the bounds widened
            // by 2 on each side, plus the area. With the bounds above and area 40, base point (13,
            // 25.5) lies in X 8 to 16 and Y 18 to 32, so at a distance of 0.5 the score is -0.5 +
            // 1000 + 40 = 1039.5.
            double myScore = 0;

            // Always higher score for shorter distances.
            myScore -= SnapUtil.Distance(location, basePoint);

            // Higher score for those within the bounds.
            if (basePoint.X >= leftLimitBound - SCORE_FEATHER_AREA
                && basePoint.X <= rightLimitBound + SCORE_FEATHER_AREA
                && basePoint.Y >= bottomLimitBound - SCORE_FEATHER_AREA
                && basePoint.Y <= topLimitBound + SCORE_FEATHER_AREA)
            {
                // The bonus is a flat 1000, no matter how far inside the widened box the point
                // lies.
                myScore += SCORE_WITHIN_BOUNDS;
            }

            // Add the spot area to the score.
            myScore += area;

            // Done.
            return myScore;
        }

    }

}
