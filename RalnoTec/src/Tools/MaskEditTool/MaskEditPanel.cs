/*
 * Keeps a grid in step with the mask edit tool's shapes for the current channel, Z-plane and
 * timeframe, and lets the user pick a drawing mode, copy drawn shapes to other timeframes, and add
 * or remove the selected shapes from the mask. populateList rebuilds the grid from
 * tool.CurrentMaskOverlays, which updateCurrentOverlays reloads from the tool's mask manager using
 * the guide's Z and T. Each row carries its overlay in Tag, and mapOverlayToListIndex maps each
 * overlay back to its row. Selection flows both ways, grid to tool through SetSelectionList and
 * tool to grid through the CommitSelection event, with two flags stopping each side from echoing
 * the other. The tool must be set before init runs, because init hooks events and reads tool
 * state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;
using System.Drawing.Drawing2D;
using DravoNia.Modeling.Documentation;
using ValbeVio.MainGUI.Views.Imaging;

namespace ValbeVio.RalnoTec.Tools.MaskEditTool
{
    [Spec(458)]
    [Spec(463)]
    [Spec(464)]
    [Spec(462)]
    [Spec(459)]
    [Spec(461)]
    [Spec(466)]
    [Spec(467)]
    [Spec(465)]
    public partial class MaskEditPanel : System.Windows.Forms.UserControl, IFrameSynced
    {
        /// <summary>
        /// Stays null when built with the parameterless constructor; in that case populateList
        /// returns at once and the grid stays empty.
        /// </summary>
        private MaskEditTool tool = null;

        /// <summary>
        /// True while the panel itself changes grid rows or selection, so
        /// dataGrid_actionList_SelectionChanged does not push those changes back to the tool.
        /// </summary>
        bool respondingToSelectionChangedEvent = false;
        /// <summary>
        /// True while the grid's selection is being pushed to the tool, so HandleSelectionChanged
        /// ignores the event the tool raises in response.
        /// </summary>
        bool pushingSelectionEvent = false;
        int lastDisplayedChannel = -1;
        /// <summary>
        /// Rebuilt on every populateList; rownum is the index Rows.Add returned after the grid was
        /// cleared, so it matches the row's position.
        /// </summary>
        private Dictionary<MaskEditOverlay, int> mapOverlayToListIndex = new Dictionary<MaskEditOverlay, int>();

        /// <summary>
        /// With no tool, init only calls populateList, which returns immediately, so no events are
        /// hooked and no rows are shown.
        /// </summary>
        public MaskEditPanel() {
            InitializeComponent();

            setupTooltips();

            init();
        }

        public MaskEditPanel(MaskEditTool toolRef)
        {
            InitializeComponent();

            setupTooltips();

            // Assigned before init, which needs the tool to hook events and set the radio buttons.
            tool = toolRef;

            init();
        }

        private void setupTooltips()
        {
            //Let's add some tooltips
            setupTooltipHelper(5000, 1000, 500, true, rb_FreeForm, "Freehand Region");
            setupTooltipHelper(5000, 1000, 500, true, rb_Polygon, "Polygon");
            setupTooltipHelper(5000, 1000, 500, true, rb_FreeFormLine, "Freehand Curve");
            setupTooltipHelper(5000, 1000, 500, true, rb_Line, "Line");
        }
        /// <summary>
        /// Each control gets its own ToolTip; the delays are in milliseconds, so these calls show
        /// the tip after 1000, keep it for 5000 and wait 500 when moving between controls.
        /// </summary>
        private void setupTooltipHelper(int autoPopDelay, int initDelay, int reshowDelay, bool alwaysShow, Control control, string tooltip)
        {
            ToolTip tip = new ToolTip();
            tip.AutoPopDelay = autoPopDelay;
            tip.InitialDelay = initDelay;
            tip.ReshowDelay = reshowDelay;
            tip.ShowAlways = alwaysShow;

            tip.SetToolTip(control, tooltip);
        }

        public void init()
        {
            if(tool == null)
            {
                populateList();
                return;
            }

            // Hooks events before the list is filled, so tool events raised from here on update
            // the grid.
            HookupEvents(true);

            // Setting Checked here fires the radio buttons' CheckedChanged handlers, which call
            // switchEditingMode with modes taken from the buttons.
            refreshDrawMode();

            //Register guide
            if (tool.CachedRF.ActiveFov != null)
            {
                // Registered at UI priority only when a field of view is active; after that, frame
                // changes reach Sync, which rebuilds the list.
                tool.CachedRF.Guide.Add(this, SyncPriority.UI);

                //Register to get notified of changes to polygon drawings
                tool.CachedRF.Viewer.DisplayModel.MaskDisplayModelChanged += this.MaskDisplayModelChanged;
            }

            //Set selection state for the shape list
            dataGrid_actionList.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGrid_actionList.AllowUserToResizeRows = false;
            dataGrid_actionList.AllowUserToResizeColumns = false;

            populateList();

            // Copy Selected stays off until setBtnCopySelectedState finds a selected shape in the
            // Drawn state.
            btnCopySelectedToNextT.Enabled = false;

            setBtnAddRemoveState();

            //Set the default for the radio button
            rb_NextTimeframe.Checked = true;
        }

        /// <summary>
        /// A mode not listed leaves the radio buttons as they are.
        /// </summary>
        public void refreshDrawMode()
        {
            switch (tool.DrawMode)
            {
                case MaskEditDrawMode.FreeFormPolygon:
                    rb_FreeForm.Checked = true;
                    break;
                case MaskEditDrawMode.Polygon:
                    rb_Polygon.Checked = true;
                    break;
                case MaskEditDrawMode.Line:
                    rb_Line.Checked = true;
                    break;
                case MaskEditDrawMode.FreeFormLine:
                    rb_FreeFormLine.Checked = true;
                    break;
                default: break;
            }
        }

        public MaskEditTool Tool
        {
            get { return tool; }
            set { tool = value; }
        }

        /// <summary>
        /// Each call with true adds one more subscription to each event, so calls must be paired
        /// with a call passing false, or handlers run more than once.
        /// </summary>
        public void HookupEvents(bool on)
        {
            if (tool == null) return;

            if (on)
            {
                tool.MaskActions.CommitVisibleChanged += HandleVisibleChanged;
                tool.MaskActions.CommitSelection += HandleSelectionChanged;
                //We don't currently hookup to TimeOrZChanged here, because we don't support moving between timepoints/z-planes

                tool.PolygonEdited += HandlePolygonModified;
            }
            else
            {
                tool.MaskActions.CommitVisibleChanged -= HandleVisibleChanged;
                tool.MaskActions.CommitSelection -= HandleSelectionChanged;

                tool.PolygonEdited -= HandlePolygonModified;
            }
        }

        private void MaskDisplayModelChanged(DisplayModel model)
        {
            populateList();
        }

        #region IFrameSynced Members

        public IFrameCursor Guide { get; set; }

        /// <summary>
        /// The same value that the copy button handlers pass to the tool: true for all timeframes,
        /// false for the next one only.
        /// </summary>
        public bool AllFramesCopy
        {
            get { return rb_AllTimeframes.Checked; }
        }

        /// <summary>
        /// Ignores dims and context; the rebuild reads the guide's current Z and T.
        /// </summary>
        public void Sync(FrameDims dims, SeekContext context)
        {
            populateList();
        }

        #endregion

        /// <summary>
        /// Off the UI thread, the rebuild is queued with BeginInvoke and the call returns before it
        /// has run.
        /// </summary>
        public void populateList()
        {
            if (this.InvokeRequired)
            {
                Proc pop = null;
                if (null == pop)
                    pop = delegate { this.populateList(); };

                this.BeginInvoke(pop);
                return;
            }

            if (tool == null) return;

            // Set so that clearing rows and deselecting new rows does not push an empty selection
            // to the tool.
            respondingToSelectionChangedEvent = true;

            dataGrid_actionList.Rows.Clear();
            mapOverlayToListIndex.Clear();

            updateCurrentOverlays();

            bool requiredChannelFound = false;

            if (tool.Gallery.Model.MaskModel.Layers != null)
            {
                foreach (ChannelMaskPair channelMask in tool.Gallery.Model.MaskModel.Layers)
                {
                    // Rows are shown only if some mask layer belongs to the active channel while
                    // layers are on; with layers for channels 1 and 2 and active channel 2, this
                    // is true, but with LayersOn false it stays false and the grid stays empty
                    // with Copy All disabled.
                    requiredChannelFound |= channelMask.Channel == tool.Gallery.ActiveChannel && tool.Gallery.Model.MaskModel.LayersOn;
                }
            }

            if (requiredChannelFound && tool.CurrentMaskOverlays != null)
            {
                btn_copyAllToNextT.Enabled = tool.CurrentMaskOverlays.Count > 0;

                foreach (MaskEditOverlay shape in tool.CurrentMaskOverlays)
                {
                    int rownum = dataGrid_actionList.Rows.Add();

                    dataGrid_actionList.Rows[rownum].SetValues(new string[] { shape.Shape.Operation.ToString(), getDetailStringForShape(shape.Shape) });

                    // The shape's colour is refreshed from its state first, so the row background
                    // is a lighter version of the current polygon colour.
                    shape.Shape.UpdateColorBasedOnState();

                    dataGrid_actionList.Rows[rownum].DefaultCellStyle.BackColor = ControlPaint.Light(shape.Shape.Poly.Color);

                    dataGrid_actionList.Rows[rownum].Tag = shape;
                    dataGrid_actionList.Rows[rownum].Selected = false;

                    mapOverlayToListIndex[shape] = rownum;
                }
            }
            else
            {
                btn_copyAllToNextT.Enabled = false;
                return;
            }

            setBtnAddRemoveState();

            respondingToSelectionChangedEvent = false;
        }

        /// <summary>
        /// Rewrites the text of existing rows in place, leaving selection and mapOverlayToListIndex
        /// untouched; used when a polygon is edited but the set of shapes is the same.
        /// </summary>
        private void updateDataGridValues()
        {
            for(int i = 0; i < dataGrid_actionList.Rows.Count; i++)
            {
                DataGridViewRow row = dataGrid_actionList.Rows[i];
                MaskEditOverlay shape = row.Tag as MaskEditOverlay;

                dataGrid_actionList.Rows[i].SetValues(new string[] { shape.Shape.Operation.ToString(), getDetailStringForShape(shape.Shape) });
            }
        }

        /// <summary>
        /// A polygon with exactly two points is shown as its end points, anything else by its
        /// centroid; points (10.04, 3) and (20, 5.96) give "Line: (X:10, Y:3) To (X:20, Y:6)".
        /// </summary>
        private string getDetailStringForShape(MaskEditShape shape)
        {
            if(shape.Poly.Points.Count() == 2)
            {
                return "Line: " + formatPt(shape.Poly.Points[0]) + " To " + formatPt(shape.Poly.Points[1]);
            }
            else
            {
                return "Centroid: " + formatPt(shape.Poly.GetCentroidOrCenter());
            }
        }

        private string formatPt(PointF input)
        {
            // Each coordinate is rounded to one decimal place.
            return string.Format("(X:{0}, Y:{1})", Math.Round(input.X, 1), Math.Round(input.Y, 1));
        }

        /// <summary>
        /// Clears the grid's selection, updates the buttons from the tool's own selection, then
        /// selects the row of each selected overlay found in mapOverlayToListIndex; overlays with
        /// no row are skipped.
        /// </summary>
        public void HandleSelectionChanged(object sender, MaskEditSelectionArgs args)
        {
            if (pushingSelectionEvent)
                return; // ignore this update if it's our own

            respondingToSelectionChangedEvent = true;

            dataGrid_actionList.ClearSelection();

            setBtnCopySelectedState();
            setBtnAddRemoveState();

            if (args.selectedShapes.Count == 0)
            {
                respondingToSelectionChangedEvent = false;
                return;
            }

            foreach (MaskEditOverlay shape in args.selectedShapes)
            {
                if (mapOverlayToListIndex.ContainsKey(shape))
                {
                    dataGrid_actionList.Rows[mapOverlayToListIndex[shape]].Selected = true;
                }
            }

            respondingToSelectionChangedEvent = false;
        }

        /// <summary>
        /// Add and Remove are enabled only while the tool has at least one selected drawing.
        /// </summary>
        private void setBtnAddRemoveState()
        {
            bool hasShapeSelections = tool.CurrentlySelectedPolyDrawings != null && tool.CurrentlySelectedPolyDrawings.Count > 0;

            btn_AddRegion.Enabled = hasShapeSelections;

            btn_RemoveRegion.Enabled = hasShapeSelections;
        }

        /// <summary>
        /// Enabled only when the tool's single selected drawing is a MaskEditOverlay still in the
        /// Drawn state; shapes already added to or removed from the mask, and other drawing types,
        /// disable it.
        /// </summary>
        private void setBtnCopySelectedState()
        {
            MaskEditOverlay overlay = null;
            if (tool.CurrentlySelectedPolyDrawing != null)
                overlay = tool.CurrentlySelectedPolyDrawing.drawing as MaskEditOverlay;

            btnCopySelectedToNextT.Enabled = (overlay != null && overlay.Shape.Operation == EditShapeState.Drawn);
        }

        /// <summary>
        /// A visibility change can alter which shapes exist, so the whole list is rebuilt.
        /// </summary>
        public void HandleVisibleChanged(object sender, MaskEditVisibleShapeArgs args)
        {
            populateList();
        }

        public void HandlePolygonModified(object sender, EventArgs args)
        {
            updateDataGridValues();
        }

        /// <summary>
        /// This runs when the button is unchecked as well as when it is checked, since it does not
        /// read Checked.
        /// </summary>
        private void rb_FreeForm_CheckedChanged(object sender, EventArgs e)
        {
            if (tool == null) return;
            tool.switchEditingMode(MaskEditDrawMode.FreeFormPolygon);
        }

        private void rb_Polygon_CheckedChanged(object sender, EventArgs e)
        {
            if (tool == null) return;
            tool.switchEditingMode(MaskEditDrawMode.Polygon);
        }

        private void rb_Line_CheckedChanged(object sender, EventArgs e)
        {
            if (tool == null) return;
            tool.switchEditingMode(MaskEditDrawMode.Line);
        }

        private void rb_FreeFormLine_CheckedChanged(object sender, EventArgs e)
        {
            if (tool == null) return;
            tool.switchEditingMode(MaskEditDrawMode.FreeFormLine);
        }


        private void btnCopySelectedToNextT_Click(object sender, EventArgs e)
        {
            if (tool == null) return;
            // Passing false copies to the next timeframe only.
            tool.CopySelectedShapeToNextFrame(rb_AllTimeframes.Checked);
        }

        private void btn_copyAllToNextT_Click(object sender, EventArgs e)
        {
            if (tool == null) return;
            tool.CopyAllOverlaysToNextT(rb_AllTimeframes.Checked);
        }

        private void btn_AddRegion_Click(object sender, EventArgs e)
        {
            tool.AddSelectedToMask();
        }

        private void btn_RemoveRegion_Click(object sender, EventArgs e)
        {
            tool.RemoveSelectedFromMask();
        }

        /// <summary>
        /// Pushes the grid's selected overlays to the tool; an empty grid selection is not pushed,
        /// so the tool keeps its previous selection.
        /// </summary>
        private void dataGrid_actionList_SelectionChanged(object sender, EventArgs e)
        {
            if (respondingToSelectionChangedEvent)
                return;

            //Don't push null selections
            if (dataGrid_actionList.SelectedRows.Count == 0)
                return;

            List<MaskEditOverlay> selections = new List<MaskEditOverlay>();

            foreach (DataGridViewRow row in dataGrid_actionList.SelectedRows)
            {
                selections.Add(row.Tag as MaskEditOverlay);
            }

            // Held around the push so the tool's resulting CommitSelection event does not reset
            // the grid.
            pushingSelectionEvent = true;

            if (selections.Count == 0)
                tool.SetSelection(null, false);
            else
                tool.SetSelectionList(selections, false);

            pushingSelectionEvent = false;

            setBtnCopySelectedState();

            setBtnAddRemoveState();
        }

        /// <summary>
        /// Loads the mask image for the active field of view and channel mask, then asks the mask
        /// manager for the objects on that image at the guide's Z and T.
        /// </summary>
        private void updateCurrentOverlays()
        {
            if (tool == null) return;

            // If any of these is missing, CurrentMaskOverlays keeps its previous value.
            if (tool.Gallery == null || tool.Gallery.ActiveChannelMask == null) return;
            if (tool.Gallery.ActiveFov == null) return;

            DravoNia.Imaging.Image img = ImagingUtility.GetMask(tool.Gallery.ActiveFov, tool.Gallery.ActiveChannelMask.Channel, tool.Gallery.ActiveChannelMask.Mask);

            if (img == null) return;

            tool.CurrentMaskOverlays = tool.maskManager.GetObjectsAtZTM(img.ID, Guide.Z, Guide.T);
        }

        /// <summary>
        /// Key presses while Remove from Mask has focus go to the tool's key handling.
        /// </summary>
        private void btn_RemoveRegion_KeyDown(object sender, KeyEventArgs e)
        {
            tool.HandleKeyDown(sender, e);
        }
    }
}
