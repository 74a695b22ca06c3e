/*
 * Displays tracked trajectories as a timeline grid, with one row per plotted trajectory and one
 * column per frame, and turns mouse and key input into selection changes and track or lineage
 * edits. Row 0 and column 0 are headers, so grid indices are one more than the zero-based plot row
 * and frame time. Each row comes from a TrackPlotLine in plotManaging, and each frame that has a
 * feature is drawn as a colored circle joined to its neighbors. A drag uses shared fields: mouse
 * down records baseCell and starts a timer, mouse move updates cellToConnectTo, paint draws the
 * line between them, and mouse up commits the edit through trackActions. Edits and selection
 * callbacks from trackActions end in updateTracks, which rebuilds the plot lines before the grid
 * repaints.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;

using DravoNia.Imaging;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.CellManaged;
using ValbeVio.Data;
using ValbeVio.Examination;

using PowerCollections;

using Syncfusion.Windows.Forms.Grid;
using DravoNia.Modeling.Documentation;

namespace ValbeVio.SVTracking.TrackEditing
{
    /// <summary>
    /// Implements IFrameSynced so playback seeks can trigger a repaint. All drag, mode and
    /// selection state lives in instance fields shared by the event handlers below.
    /// </summary>
    [Spec(1589)]
    [Spec(1605)]
    public class TrackEditGrid : GridControl, DravoNia.Imaging.IFrameSynced
    {
        /// <summary>
        /// Holds the plotted rows in display order (plotLines), a lookup by trajectory head label
        /// (plotDict), committed and pending lineage links, and the pin default. updateTracks
        /// clears and refills it.
        /// </summary>
        public TrackEditPlotManaging plotManaging;
        private TrackEditActions trackActions;
        protected MainGUI.Utility.Polygon editPoly;
        /// <summary>
        /// Set in the constructor to half the default row height, so 15 / 2 = 7 px in integer math.
        /// Used for circle size and for line offsets.
        /// </summary>
        protected int circleDiameter;
        private bool lineageLinesDrawn = false;

        /// <summary>
        /// Frame cursor whose T is set to the clicked frame when a header cell is clicked. May be
        /// null, and clicks then leave the frame alone.
        /// </summary>
        private IFrameCursor guide;
        /// <summary>
        /// Created on the first right-click and reused afterwards. Its items are rebuilt each time
        /// it is shown.
        /// </summary>
        private ContextMenuStrip cellContextMenu;

        /// <summary>
        /// Becomes true only when mouseDownTimer ticks, 250 ms after a press on a track cell. A
        /// quick click therefore never counts as a drag. Mouse up resets it.
        /// </summary>
        private bool mouseDown = false;
        /// <summary>
        /// Start cell of a drag. In cut mode it is the cell after which the trajectory is split.
        /// unlinkTracks, connectTracks and connectLineage all read it and expect it to be set.
        /// </summary>
        private TrackPlotCell baseCell = null;
        /// <summary>
        /// Track cell under the pointer during a drag. It is null when the hovered cell has no
        /// feature, and paint then draws a black line to the hovered cell instead.
        /// </summary>
        private TrackPlotCell cellToConnectTo = null;
        /// <summary>
        /// Zero-based plot row and frame of the last hovered cell. Mouse move recomputes the target
        /// only when one of them changes.
        /// </summary>
        private int lastRowHovered = 0;
        private int lastColHovered = 0;
        private Point basePoint = Point.Empty;
        private Point currentMousePoint = Point.Empty;
        /// <summary>
        /// iconCellHover shows a tooltip only once this stopwatch reports more than 1000 ms.
        /// </summary>
        private Stopwatch timeHoveredInIconCell = new Stopwatch();
        private System.Drawing.Graphics mouseGraphics;
        private bool lineageMode = false;
        /// <summary>
        /// Cursors built from icon resources. The plain one is shown over cells that hold a feature
        /// while cut mode is on, and the disabled one everywhere else.
        /// </summary>
        public static Cursor cutCursor = new Cursor(ValbeVio.SVTracking.Properties.Resources.CutTraj_Large.ToBitmap().GetHicon());
        public static Cursor cutCursorDisabled = new Cursor(ValbeVio.SVTracking.Properties.Resources.CutTraj_Large_Disabled.ToBitmap().GetHicon());
        /// <summary>
        /// When true, a left click on a track cell splits the trajectory instead of changing the
        /// selection.
        /// </summary>
        private bool cutMode = false;
        /// <summary>
        /// Pin state for all tracks and the default for new plot lines. Pinned lines are kept by
        /// updateTracks even when their trajectory is not selected.
        /// </summary>
        private bool pinTracks = true;
        /// <summary>
        /// Cursor put back on the parent, the grid and the buttons when cut mode is turned off, and
        /// returned by CellCursor outside cut mode.
        /// </summary>
        private Cursor oldCursor;

        private ToolTip toolTip;
        /// <summary>
        /// Stops the tooltip being shown again while one is up. A 1650 ms timer clears it after
        /// each show.
        /// </summary>
        private bool toolTipBeingShown = false;
        private TrackEditButtons buttons;

        public static readonly int MAX_SHOWN_TRACKS = 9999;
        public static readonly int MAX_CONNECTION_TRACKS = 20;
        /// <summary>
        /// Width of column 0, set in the constructor. The pixel math in getCellCenter, findCell and
        /// the clipping code offsets by this header column.
        /// </summary>
        public static readonly int FIRST_COL_HEADER_WIDTH = 155;

        // Icons on Upper Left
        private static readonly Size ICON_SIZE = new Size(16, 16);
        /// <summary>
        /// Toolbar icons in the top-left header cell sit at x = 5 + index * 18 and y = 2, each
        /// 16x16, which leaves 2 px between neighbors. For example, the redo icon at index 4 starts
        /// at x = 77.
        /// </summary>
        private const int ICON_BASE_X = 5;
        private const int ICON_SPACING = 18;
        private const int ICON_Y = 2;

        private Rectangle trackEditIconRect = new Rectangle(new Point(ICON_BASE_X, ICON_Y), ICON_SIZE);
        private const int TRACKEDIT_ICON_INDEX = 0;

        private Rectangle lineageIconRect = new Rectangle(new Point(ICON_BASE_X + 1 * ICON_SPACING, ICON_Y), ICON_SIZE);
        private const int LINEAGE_ICON_INDEX = 1;

        private Rectangle snapIconRect = new Rectangle(new Point(ICON_BASE_X + 2 * ICON_SPACING, ICON_Y), ICON_SIZE);
        private const int SNAP_ICON_INDEX = 2;

        private Rectangle undoIconRect = new Rectangle(new Point(ICON_BASE_X + 3 * ICON_SPACING, ICON_Y), ICON_SIZE);
        private const int UNDO_ICON_INDEX = 3;

        private Rectangle redoIconRect = new Rectangle(new Point(ICON_BASE_X + 4 * ICON_SPACING, ICON_Y), ICON_SIZE);
        private const int REDO_ICON_INDEX = 4;

        private Rectangle doublePinIconRect = new Rectangle(new Point(ICON_BASE_X + 5 * ICON_SPACING, ICON_Y), ICON_SIZE);
        private const int DOUBLEPIN_ICON_INDEX = 5;

        private Rectangle cutTrajIconRect = new Rectangle(new Point(ICON_BASE_X + 5 * ICON_SPACING, ICON_Y), ICON_SIZE);
        private const int CUT_TRAJ_ICON_INDEX = 5;

        /// <summary>
        /// Single 2 px pen for the drag line and the lineage lines. Its color is changed before
        /// each use, so the color it carries depends on the last drawing step.
        /// </summary>
        private Pen mousePen;
        /// <summary>
        /// Set by the double-click handler so that the click event which follows does not clear the
        /// selection it just made. The plain-click branch of gridControl_CellClick resets it.
        /// </summary>
        private bool mouseDoubleClicked = false;
        /// <summary>
        /// A new timer is created on each qualifying mouse down, and mouse up disposes it.
        /// </summary>
        private Timer mouseDownTimer;
        /// <summary>
        /// Supplies the active field of view (the column count and the image used when connecting),
        /// the coloring mode and the guide used for timeframe sync.
        /// </summary>
        private FieldGallery gallery;

        #region Properties
        public IFrameCursor Guide
        {
            [DebuggerStepThrough]
            get { return guide; }
            set
            {
                this.guide = value;
            }
        }

        public bool LineageMode
        {
            get { return lineageMode; }
            // Going through repaintAndUpdate rebuilds the plot lines, so the row order switches
            // between organizeLineage and organizeByLabelList.
            set
            {
                lineageMode = value;
                repaintAndUpdate();
            }
        }

        public bool CutMode
        {
            get { return cutMode; }
            // Swaps the cursors on the parent, the grid and the buttons, so Parent and Buttons
            // must be set before this property is written.
            set
            {
                cutMode = value;
                refreshCutModeCursor();
            }
        }

        public bool SnapToTrajectories
        {
            // Delegates to trackActions, so the grid keeps no copy and the two cannot drift apart.
            get { return trackActions.SnapToTrajectories; }
            set { trackActions.SnapToTrajectories = value; }
        }

        public bool PinTracks
        {
            get { return pinTracks; }
            set
            {
                // Acts only on a real change. It stores the new value as the default for future
                // plot lines, applies it to every existing line, then repaints so the pin icons
                // update.
                if (value != pinTracks)
                {
                    pinTracks = value;
                    plotManaging.pinTracksByDefault = pinTracks;
                    foreach (TrackPlotLine line in plotManaging.plotLines)
                    {
                        line.Pinned = pinTracks;
                    }
                    repaint();
                }
            }
        }

        public TrackEditActions TrackActions
        {
            get { return trackActions; }
            set { trackActions = value; }
        }

        public TrackEditButtons Buttons
        {
            get { return buttons; }
            set { buttons = value; }
        }
        #endregion Properties

        #region Control Constructor
        /// <summary>
        /// Order matters here. trackActions and plotManaging must exist before updateTracks reads
        /// the selected features, and gallery.ActiveFov must be non-null for the column count.
        /// </summary>
        public TrackEditGrid(TrackEditActions inputTrackActions, FieldGallery inputGallery)
        {
            gallery = inputGallery;
            trackActions = inputTrackActions;
            plotManaging = new TrackEditPlotManaging();
            updateTracks();
            // Assigned with = rather than +=, so this grid replaces any earlier SelectionChange
            // handler on the shared trackActions.
            trackActions.SelectionChange = new SelectionChangeHandler(this.TrackEditGrid_SelectionChangedHandler);

            mouseGraphics = this.CreateGraphics();
            mousePen = new Pen(Color.Black);
            mousePen.Width = 2.0f;
            // The row count is fixed at 300 whatever the number of plot lines. Rows past
            // plotLines.Count draw as empty cells with a blank header.
            RowCount = 300;
            // One column per frame: grid columns 1 to BaseSpan show frames 0 to BaseSpan - 1,
            // because column 0 is the name header.
            ColCount = gallery.ActiveFov.BaseSpan;
            DefaultColWidth = 30;
            DefaultRowHeight = 15;
            // With a default row height of 15, circles are 7 px across.
            circleDiameter = DefaultRowHeight / 2;

            // The handlers below split the work. QueryCellInfo supplies header text, DrawCell
            // draws circles and pins, the mouse handlers run the drag, and Paint overlays the drag
            // and lineage lines.
            DrawCell += new GridDrawCellEventHandler(gridControl1_DrawCell);
            CellClick += new GridCellClickEventHandler(gridControl_CellClick);
            CellDoubleClick += new GridCellClickEventHandler(TrackEditGrid_CellDoubleClick);
            QueryCellInfo += new GridQueryCellInfoEventHandler(TrackEditGrid_QueryCellInfo);
            GridControlMouseMove += new Syncfusion.Windows.Forms.CancelMouseEventHandler(TrackEditGrid_GridControlMouseMove);
            CurrentCellStartEditing += new CancelEventHandler(TrackEditGrid_CurrentCellStartEditing);
            CurrentCellMoving += new GridCurrentCellMovingEventHandler(TrackEditGrid_CurrentCellMoving);
            SelectionChanging += new GridSelectionChangingEventHandler(TrackEditGrid_SelectionChanging);
            Paint += new PaintEventHandler(gridControl_onPaint);
            Disposed += new EventHandler(TrackEditGrid_Disposed);
            CellHitTest += new GridCellHitTestEventHandler(TrackEditGrid_CellHitTest);
            CellMouseUp += new GridCellMouseEventHandler(TrackEditGrid_CellMouseUp);
            CellMouseDown += new GridCellMouseEventHandler(TrackEditGrid_CellMouseDown);
            SelectionDragged += new GridSelectionDragEventHandler(TrackEditGrid_SelectionDragged);
            CellCursor += new GridCellCursorEventHandler(TrackEditGrid_CellCursor);

            // Keyboard navigation and resizing are switched off because the pixel math in
            // getCellCenter, findCell and getCellCenterVisibleLocation assumes every data column
            // is DefaultColWidth wide and every row DefaultRowHeight high.
            EnterKeyBehavior = GridDirectionType.None;
            WantTabKey = false;
            WantEnterKey = false;
            ResizeColsBehavior = GridResizeCellsBehavior.None;
            ResizeRowsBehavior = GridResizeCellsBehavior.None;
            // Grid lines are hidden both on screen and in print, so only the circles and
            // connectors mark the tracks.
            this.Model.Properties.PrintVertLines = false;
            this.Model.Properties.PrintHorzLines = false;
            this.Model.Properties.PrintColHeader = false;
            this.Model.Properties.PrintFrame = false;
            this.Model.Properties.DisplayHorzLines = false;
            this.Model.Properties.DisplayVertLines = false;
            // Only single cells can be selected. deleteSelection and doRangeSelection read only
            // the top-left cell of each selected range.
            AllowSelection = GridSelectionFlags.Cell;
            this.Model.Options.ShowCurrentCellBorderBehavior = GridShowCurrentCellBorder.HideAlways;
            this.ColWidthEntries[0].Width = FIRST_COL_HEADER_WIDTH;
        }

        /// <summary>
        /// Keeps header cells out of Selections, so selected ranges map to plot row and frame
        /// simply by subtracting one.
        /// </summary>
        void TrackEditGrid_SelectionChanging(object sender, GridSelectionChangingEventArgs e)
        {
            // If the first row of headers, or the first column are selected, cancel the event
            if (e.Range.Left == 0 || e.Range.Top == 0)
            {
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Stops the current cell from landing on a header, where subtracting one would give row or
        /// frame -1.
        /// </summary>
        void TrackEditGrid_CurrentCellMoving(object sender, GridCurrentCellMovingEventArgs e)
        {
            // If the first row of headers, or the first column are selected, cancel the event
            if (e.ColIndex == 0 || e.RowIndex == 0)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Built-in selection dragging is cancelled so that press, move and release are handled
        /// only by the custom connect and unlink logic.
        /// </summary>
        void TrackEditGrid_SelectionDragged(object sender, GridSelectionDragEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// A new delegate for the same method on this instance compares equal to the one added, so
        /// each -= removes the handler that was subscribed. Removing a handler that was never
        /// added, as for the three hover events, has no effect.
        /// </summary>
        void TrackEditGrid_Disposed(object sender, EventArgs e)
        {
            DrawCell -= new GridDrawCellEventHandler(gridControl1_DrawCell);
            CellClick -= new GridCellClickEventHandler(gridControl_CellClick);
            CellDoubleClick -= new GridCellClickEventHandler(TrackEditGrid_CellDoubleClick);
            QueryCellInfo -= new GridQueryCellInfoEventHandler(TrackEditGrid_QueryCellInfo);
            GridControlMouseMove -= new Syncfusion.Windows.Forms.CancelMouseEventHandler(TrackEditGrid_GridControlMouseMove);
            CurrentCellStartEditing -= new CancelEventHandler(TrackEditGrid_CurrentCellStartEditing);
            Paint -= new PaintEventHandler(gridControl_onPaint);
            Disposed -= new EventHandler(TrackEditGrid_Disposed);
            CellHitTest -= new GridCellHitTestEventHandler(TrackEditGrid_CellHitTest);
            CellMouseUp -= new GridCellMouseEventHandler(TrackEditGrid_CellMouseUp);
            CellMouseDown -= new GridCellMouseEventHandler(TrackEditGrid_CellMouseDown);
            CellMouseHover -= new GridCellMouseEventHandler(TrackEditGrid_CellMouseHover);
            CellMouseHoverEnter -= new GridCellMouseEventHandler(TrackEditGrid_CellMouseHoverEnter);
            CellMouseHoverLeave -= new GridCellMouseEventHandler(TrackEditGrid_CellMouseHoverLeave);
            CellCursor -= new GridCellCursorEventHandler(TrackEditGrid_CellCursor);
            Paint -= new PaintEventHandler(gridControl_onPaint);
            this.Controls.Clear();
            this.Dispose();
        }

        #endregion Control Constructor

        /// <summary>
        /// Moves each newly selected trajectory head label to the front of lastSelectedLabels,
        /// removing its earlier entry so that each label appears once, most recent first. For
        /// example, [7, 3] becomes [3, 7] when a feature of trajectory 3 is selected.
        /// updateSelection then mirrors the change in the grid.
        /// </summary>
        [Spec(1603)]
        protected void TrackEditGrid_SelectionChangedHandler(object sender, TrackSelectionArgs e)
        {
            if (e.newFeaturesSelected != null && e.newFeaturesSelected.Count > 0)
            {
                foreach (Feature f in e.newFeaturesSelected)
                {
                    if (plotManaging.lastSelectedLabels.Contains(f.TrajectoryHeadCached.Label))
                    {
                        plotManaging.lastSelectedLabels.Remove(f.TrajectoryHeadCached.Label);
                    }
                    plotManaging.lastSelectedLabels.Insert(0, f.TrajectoryHeadCached.Label);
                }
            }
            this.updateSelection(e);
        }

        void TrackEditGrid_CellHitTest(object sender, GridCellHitTestEventArgs e)
        {
            e.Result = 1;
        }

        /// <summary>
        /// Runs after the grid has painted. During a drag it draws a line from the base cell center
        /// to the target. The line takes the base color (slate gray in lineage mode) only when the
        /// target lies later in time, which matches connectTracks accepting only first.T &lt;
        /// second.T. Otherwise the line is black.
        /// </summary>
        [Spec(1615), Spec(1616)]
        private void gridControl_onPaint(object sender, PaintEventArgs e)
        {
            if (mouseDown)
            {
                if (baseCell != null)
                {
                    Point msPt = Point.Empty;
                    Color baseColor = lineageMode ? Color.SlateGray : baseCell.ParentFeature.Color;

                    Point cellCenterPt = getCellCenterVisibleLocation(baseCell.Row, baseCell.Col);
                    if (cellToConnectTo != null)
                    {
                        msPt = getCellCenterVisibleLocation(cellToConnectTo.Row, cellToConnectTo.Col);
                        mousePen.Color = baseCell.ParentFeature.T < cellToConnectTo.ParentFeature.T ? baseColor : Color.Black;
                        e.Graphics.DrawLine(mousePen, cellCenterPt, msPt);
                    }
                    else
                    {
                        // With no valid target the line goes to the last hovered cell, which mouse
                        // move keeps up to date.
                        msPt = getCellCenterVisibleLocation(lastRowHovered, lastColHovered);
                        mousePen.Color = Color.Black;
                        e.Graphics.DrawLine(mousePen, cellCenterPt, msPt);
                    }
                }
            }

            // Lineage links are redrawn on every paint while lineage mode is on, since the grid's
            // own cell drawing does not include them.
            if (lineageMode)
            {
                drawLineageLines(e);
            }
        }

        /// <summary>
        /// Committed lineage links are drawn solid in slate gray. Pending ones are drawn dashed
        /// with a copy of mousePen, so they take whatever color the pen last carried. Each pending
        /// link gets its own copy so the dash style never leaks into the shared pen.
        /// </summary>
        private void drawLineageLines(PaintEventArgs e)
        {
            if (plotManaging.lineageConnections.Count > 0)
            {
                foreach (PlotCellsToConnect connection in plotManaging.lineageConnections)
                {
                    mousePen.Color = Color.SlateGray;
                    drawConnectionLineClipped(e, connection, mousePen);
                }
            }

            if (plotManaging.pendingLineageConnections.Count > 0)
            {
                Pen dottedPen;
                foreach (PlotCellsToConnect connection in plotManaging.pendingLineageConnections)
                {
                    dottedPen = mousePen.Clone() as Pen;
                    dottedPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                    drawConnectionLineClipped(e, connection, dottedPen);
                }
            }
        }

        /// <summary>
        /// Draws one lineage link in visible client coordinates, so it follows scrolling. Nothing
        /// is drawn when both ends lie outside the data area. When one end lies outside, that end
        /// is moved to where the line crosses a band along the top or left edge of the data area.
        /// </summary>
        private void drawConnectionLineClipped(PaintEventArgs e, PlotCellsToConnect connection, Pen inputPen)
        {
            PointF location1 = (PointF)getCellCenterVisibleLocation(connection.first.Row, connection.first.Col);
            PointF location2 = (PointF)getCellCenterVisibleLocation(connection.second.Row, connection.second.Col);
            PointF intercept1Horizontal = PointF.Empty;
            PointF intercept2Horizontal = PointF.Empty;
            PointF intercept1Vertical = PointF.Empty;
            PointF intercept2Vertical = PointF.Empty;

            // Pulls location1 right and location2 left by half a circle diameter (7 / 2 = 3 px),
            // so the line meets the circle edges rather than their centers. This assumes the first
            // cell lies left of the second.
            location1.X += circleDiameter / 2;
            // Adjust location2 toward location 1
            location2.X -= circleDiameter / 2;

            // The visible bounds are moved down and right past the header row and header column,
            // so the test below treats the headers as outside.
            Rectangle visibleRectangle = GetVisibleBounds();
            visibleRectangle.Y += this.RowHeightEntries[0].Height;
            visibleRectangle.X += this.ColWidthEntries[0].Width;

            // visibleClientRect is a band along the top edge of the moved rectangle, as tall as
            // the header row. busVerticalRect is a band along its left edge, as wide as the header
            // column. Outside endpoints are clipped to these two bands.
            RectangleF visibleClientRect = new RectangleF(new PointF(visibleRectangle.X, visibleRectangle.Y), new Size(visibleRectangle.Width, this.RowHeightEntries[0].Height));
            RectangleF busVerticalRect = new RectangleF(new PointF( visibleRectangle.X, visibleRectangle.Y), new Size(ColWidthEntries[0].Width, visibleRectangle.Height));
            // pointIntersectsRect returns true for points outside the rectangle, so the negation
            // is true for an endpoint inside the data area.
            bool location1InRect = !pointIntersectsRect(visibleRectangle, location1);
            bool location2InRect = !pointIntersectsRect(visibleRectangle, location2);
            if (location1InRect || location2InRect)
            {
                // If the line crosses into the rectangle, clip it
                Line line = new Line(location1, location2);
                line.GetIntersection(visibleClientRect, out intercept1Horizontal, out intercept2Horizontal);
                line.GetIntersection(busVerticalRect, out intercept1Vertical, out intercept2Vertical);
                // Only one endpoint is moved, and location1 is checked first. Intercepts are tried
                // in order: second then first, top band before left band. If none is valid, the
                // endpoint stays where it is.
                if (!location1InRect)
                {
                    if (isValidPointF(intercept2Horizontal))
                    {
                        location1 = intercept2Horizontal;
                    }
                    else if (isValidPointF(intercept1Horizontal))
                    {
                        location1 = intercept1Horizontal;
                    }
                    else if (isValidPointF(intercept2Vertical))
                    {
                        location1 = intercept2Vertical;
                    }
                    else if (isValidPointF(intercept1Vertical))
                    {
                        location1 = intercept1Vertical;
                    }
                }
                else if (!location2InRect)
                {
                    if (isValidPointF(intercept2Horizontal))
                    {
                        location2 = intercept2Horizontal;
                    }
                    else if (isValidPointF(intercept1Horizontal))
                    {
                        location2 = intercept1Horizontal;
                    }
                    else if (isValidPointF(intercept2Vertical))
                    {
                        location2 = intercept2Vertical;
                    }
                    else if (isValidPointF(intercept1Vertical))
                    {
                        location2 = intercept1Vertical;
                    }
                }
                e.Graphics.DrawLine(inputPen, location1, location2);
            }
        }

        /// <summary>
        /// An intercept counts as found only when neither coordinate is NaN.
        /// </summary>
        private bool isValidPointF(PointF inputPointF)
        {
            return !float.IsNaN(inputPointF.X) && !float.IsNaN(inputPointF.Y);
        }

        /// <summary>
        /// Returns true when the point lies strictly beyond any edge, that is, outside the
        /// rectangle. A point exactly on an edge counts as inside.
        /// </summary>
        private bool pointIntersectsRect(Rectangle clipRect, PointF pointToClip)
        {
            bool result = false;
            // Disregard points above the top
            result |= pointToClip.Y < clipRect.Top;
            result |= pointToClip.Y > clipRect.Bottom;
            result |= pointToClip.X < clipRect.Left;
            result |= pointToClip.X > clipRect.Right;
            return result;
        }

        /// <summary>
        /// Strict interior test, so boundary pixels miss. For the snap icon, spanning x 41 to 57, a
        /// click at x = 41 does not count.
        /// </summary>
        private bool pointWithinRect(Rectangle clipRect, PointF pointToClip)
        {
            return pointToClip.X > clipRect.Left && pointToClip.X < clipRect.Right && pointToClip.Y > clipRect.Top && pointToClip.Y < clipRect.Bottom;
        }

        private void gridControl_CellMouseHandler(object sender, GridCellMouseEventArgs e)
        {
           
        }

        /// <summary>
        /// Column index minus one is the frame and row index minus one is the plot row. DrawPins
        /// runs first because it owns column 0. Header cells then return and keep the default
        /// drawing. Data cells get the active-frame tint, and cells with a feature get a circle
        /// plus connector stubs toward adjacent frames.
        /// </summary>
        private void gridControl1_DrawCell(object sender, GridDrawCellEventArgs e)
        {           
            // Handle drawing of normal cell - when a feature is present in a plotline
            GridControl gc = sender as GridControl;
            GridRangeInfo coveredRange;
            gc.Model.CoveredRanges.Find(e.RowIndex, e.ColIndex, out coveredRange);

            int displayTime = e.ColIndex - 1;
            int baseRow = e.RowIndex - 1;

            DrawPins(e, baseRow);
            
            
            if (e.ColIndex == 0 || e.RowIndex == 0)
                return;

            // Overlays a translucent green (alpha 45 of 255) on every data cell in the column of
            // the active recognition frame, marking the current frame down the whole grid.
            if (MainForm.Instance.ActiveRecognitionFrame != null && MainForm.Instance.ActiveRecognitionFrame.T == displayTime)
            {
                Brush brush = new SolidBrush(Color.FromArgb(45, 0, 220, 90));
                e.Graphics.FillRectangle(brush, e.Bounds);
            }
            
            // A circle is drawn only when the row has a plot line with a feature at this frame and
            // the covered-range lookup returned a non-empty range.
            if (baseRow < plotManaging.plotLines.Count && plotManaging.plotLines[baseRow].hasCol(displayTime) && coveredRange != null && coveredRange != GridRangeInfo.Empty)
            {                
                System.Drawing.Color c = DravoNia.Imaging.TrackColoring.GetSegmentColor(plotManaging.plotLines[baseRow].getCol(displayTime).ParentFeature, gallery.TracksController.ColoringMode);
                ((CancelEventArgs)e).Cancel = true;                
                e.Renderer.Draw(e.Graphics, e.Bounds, e.RowIndex, e.ColIndex, e.Style);

                Brush myBrush = new SolidBrush(c);
                Pen myPen = new Pen(Color.Black);
                int diameterOv2 = circleDiameter / 2;

                Point middleLeftPoint = new Point(e.Bounds.Left, (e.Bounds.Top + e.Bounds.Bottom) / 2);
                // Top-left corner of the circle, which is the cell center minus half the diameter.
                // For a 30x15 cell at the origin the center is (15, 7), so the circle box starts
                // at (12, 4) and spans 7 px.
                Point middleMiddlePoint = new Point(((e.Bounds.Left + e.Bounds.Right) / 2) - diameterOv2, ((e.Bounds.Top + e.Bounds.Bottom) / 2) - diameterOv2);
                

                Point middleRightPoint = new Point(e.Bounds.Right, (e.Bounds.Top + e.Bounds.Bottom) / 2);

                Rectangle EllipseRectangle = new Rectangle(middleMiddlePoint, new Size(circleDiameter, circleDiameter));

                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias; 
                e.Graphics.FillEllipse(myBrush, EllipseRectangle);

                e.Graphics.DrawEllipse(myPen, EllipseRectangle);

                // The stubs run from the circle's edge out to the cell's left or right border at
                // the circle's vertical center. They meet the stub from the neighboring cell and
                // so form a continuous track.
                Point rightOfEllipse = new Point(middleRightPoint.X, (EllipseRectangle.Top + EllipseRectangle.Bottom) / 2);
                Point rightOfEllipse2 = new Point(EllipseRectangle.Right, (EllipseRectangle.Top + EllipseRectangle.Bottom) / 2);
                Point leftOfEllipse2 = new Point(EllipseRectangle.Left, (EllipseRectangle.Top + EllipseRectangle.Bottom) / 2);

                Pen pen = new Pen(c);
                pen.Width = 1.0f;

                //Draw Lines
                if (plotManaging.plotLines[baseRow].hasCol(displayTime - 1))
                {
                 // draw Line to the left from ellipseleft2 to middle left
                    e.Graphics.DrawLine(pen, leftOfEllipse2, middleLeftPoint);
                    // The colored 1 px line sits between black lines one pixel above and below,
                    // which gives a 3 px outlined bar.
                    e.Graphics.DrawLine(myPen, new Point(leftOfEllipse2.X, leftOfEllipse2.Y + 1), new Point(middleLeftPoint.X, middleLeftPoint.Y + 1));
                    e.Graphics.DrawLine(myPen, new Point(leftOfEllipse2.X, leftOfEllipse2.Y - 1), new Point(middleLeftPoint.X, middleLeftPoint.Y - 1));
                }
                // The right stub is drawn only if the next frame also has a feature, so a
                // trajectory's last frame ends at its circle.
                if (plotManaging.plotLines[baseRow].hasCol(displayTime + 1))
                {
                    // draw Line to the right
                    e.Graphics.DrawLine(pen, rightOfEllipse2, rightOfEllipse);
                    e.Graphics.DrawLine(myPen, new Point(rightOfEllipse2.X, rightOfEllipse2.Y+1), new Point(rightOfEllipse.X, rightOfEllipse.Y + 1));
                    e.Graphics.DrawLine(myPen, new Point(rightOfEllipse2.X, rightOfEllipse2.Y-1), new Point(rightOfEllipse.X, rightOfEllipse.Y-1));
                }
            }
            
        }

        /// <summary>
        /// Handles only column 0 cells of rows that have a plot line. It cancels default drawing,
        /// renders a header cell with the trajectory head name, then draws a 12x12 pin icon showing
        /// that line's Pinned state.
        /// </summary>
        private void DrawPins(GridDrawCellEventArgs e, int baseRow)
        {
            if (e.ColIndex == 0 && e.RowIndex != 0 && plotManaging.plotLines.Count > baseRow)
            {
                // Draw pins only in the first column, in cells that can contain text. This prevents excessive redrawing
                CancelEventArgs canceler = e as CancelEventArgs;
                canceler.Cancel = true;

                e.Style.CellType = "Header";

                e.Style.Text = plotManaging.plotLines[baseRow].head.Name;

                e.Renderer.Draw(e.Graphics, e.Bounds, e.RowIndex, e.ColIndex, e.Style);
                double pinXLocation;
                double pinYLocation;
                Point pinPoint;
                Rectangle pinRectangle;
                Icon pinIcon;

                // The pin sits 20% of the cell width in from the right edge and 1 px below the
                // top. For a 155 px cell starting at x = 0 that is x = 155 - 31 = 124.
                pinXLocation = e.Bounds.Right - e.Bounds.Width * 0.2;
                pinYLocation = e.Bounds.Top + 1;
                pinPoint = new Point((int)pinXLocation, (int)pinYLocation);
                pinRectangle = new Rectangle(pinPoint, new Size(12, 12));

                pinIcon = plotManaging.plotLines[baseRow].Pinned ? ValbeVio.SVTracking.Properties.Resources.Pinned_Small : ValbeVio.SVTracking.Properties.Resources.Unpinned_Small;
                e.Graphics.DrawIcon(pinIcon, pinRectangle);
            }
        }

        /// <summary>
        /// Renders the top-left header cell as a toolbar. Each icon shows its state: the active
        /// mode, snap on or off, and pin all or unpin all. The rectangles match those hit-tested in
        /// iconCellClick.
        /// </summary>
        private void DrawIconsOnHeader(GridDrawCellEventArgs e)
        {
            if (e.ColIndex == 0 && e.RowIndex == 0)
            {
                CancelEventArgs canceler = e as CancelEventArgs;
                canceler.Cancel = true;

                e.Style.CellType = "Header";

                e.Renderer.Draw(e.Graphics, e.Bounds, e.RowIndex, e.ColIndex, e.Style);
                
                Icon icon = !lineageMode ? ValbeVio.SVTracking.Properties.Resources.ObjectTracking : ValbeVio.SVTracking.Properties.Resources.ObjectTracking_Disabled;
                e.Graphics.DrawIcon(icon, trackEditIconRect);

                Icon editLineageIcon = lineageMode ? ValbeVio.SVTracking.Properties.Resources.EditLineageIcon : ValbeVio.SVTracking.Properties.Resources.EditLineageDisabled;
                e.Graphics.DrawIcon(editLineageIcon, lineageIconRect);

                Icon snapIcon = trackActions.SnapToTrajectories ? ValbeVio.SVTracking.Properties.Resources.Magnet_Small: ValbeVio.SVTracking.Properties.Resources.Magnet_Disabled_Small;
                e.Graphics.DrawIcon(snapIcon, snapIconRect);

                Icon undoIcon = ValbeVio.SVTracking.Properties.Resources.undo;
                e.Graphics.DrawIcon(undoIcon, undoIconRect);

                Icon redoIcon = ValbeVio.SVTracking.Properties.Resources.redo;
                e.Graphics.DrawIcon(redoIcon, redoIconRect);

                Icon doubPinIcon = PinTracks ? ValbeVio.SVTracking.Properties.Resources.PinDouble_Small : ValbeVio.SVTracking.Properties.Resources.UnpinDouble_Small;
                e.Graphics.DrawIcon(doubPinIcon, this.doublePinIconRect);

                Icon cutTrajIcon = cutMode ? ValbeVio.SVTracking.Properties.Resources.PinDouble_Small : ValbeVio.SVTracking.Properties.Resources.UnpinDouble_Small;
                e.Graphics.DrawIcon(cutTrajIcon, this.cutTrajIconRect);
            }
        }

        /// <summary>
        /// Returns the top of a circle in unscrolled pixel coordinates: x = col * 30 + 15 + column
        /// 0 width and y = (row + 2) * 15 - 3. With a 155 px header column, col 2 and row 0 give
        /// (230, 27).
        /// </summary>
        public Point getCirclePointTop(int col, int row)
        {
            int x = col * DefaultColWidth + (DefaultColWidth / 2) + this.GetColWidth(0);
            int y = (row + 2) * DefaultRowHeight - circleDiameter / 2;
            return new Point(x, y);
        }

        /// <summary>
        /// Same as getCirclePointTop except y is offset by +3 instead of -3, which gives the bottom
        /// of the circle.
        /// </summary>
        public Point getCirclePointBottom(int col, int row)
        {
            int x = col * DefaultColWidth + (DefaultColWidth / 2) + this.GetColWidth(0);
            int y = (row + 2) * DefaultRowHeight + circleDiameter / 2;
            return new Point(x, y);
        }
        /// <summary>
        /// Repaints only for playback seeks. Other seek contexts leave the grid as it is.
        /// </summary>
        void IFrameSynced.Sync(FrameDims dims, SeekContext context)
        {
            if (context != SeekContext.Playback)
                return;
            this.repaint();
        }

        #region Events

        /// <summary>
        /// Click order matters. A header-row click first moves the guide. Header cells then return,
        /// with column 0 toggling a row's pin. Cut mode consumes any other click. After that come
        /// right-click for the menu, Ctrl-click to toggle, Shift-click for a range, and a plain
        /// click that replaces the selection.
        /// </summary>
        [Spec(1602), Spec(1606), Spec(1607), Spec(1608), Spec(1609), Spec(1610)]
        private void gridControl_CellClick(object sender, GridCellClickEventArgs e)
        {
            // Handle header, mouse down, drag, etc.
            if (e.RowIndex == 0 && e.ColIndex != 0)
            {
                if (this.guide != null)
                {
                    this.guide.T = e.ColIndex - 1;
                }
            }

            // Handle column 0 or row 0 clicks: toggling pin of an item, or nothing
            if (e.ColIndex == 0 || e.RowIndex == 0)
            {
                ((CancelEventArgs)e).Cancel = true;
                // Toggles the pin only when the clicked row has a plot line. With 3 lines,
                // clicking grid row 3 toggles plotLines[2], while row 4 and the corner cell do
                // nothing.
                if (plotManaging.plotLines.Count > 0 && plotManaging.plotLines.Count > e.RowIndex - 1 && e.RowIndex != 0)
                {
                    plotManaging.plotLines[e.RowIndex - 1].Pinned = !plotManaging.plotLines[e.RowIndex - 1].Pinned;
                }
                return;
            }

            // A click left of the circle center, with a feature in the previous frame, cuts the
            // link to that frame. Otherwise the link to the next frame is cut, if there is one.
            // For a track spanning frames 4 to 6, a left-half click at frame 5 gives pieces ending
            // at 4 and starting at 5, and a right-half click gives pieces ending at 5 and starting
            // at 6.
            if (this.cutMode)
            {
                if (ValidTrackCell(e.RowIndex - 1, e.ColIndex - 1))
                {
                    if (ValidTrackCell(e.RowIndex - 1, e.ColIndex - 2) && e.MouseEventArgs.X < this.getCellCenterVisibleLocation(e.RowIndex - 1, e.ColIndex - 1).X)
                    {
                        //cutting the previous segment
                        baseCell = plotManaging.plotLines[e.RowIndex - 1].getCol(e.ColIndex - 2);
                        unlinkTracks();
                    }
                    else if (ValidTrackCell(e.RowIndex - 1, e.ColIndex - 0))
                    {
                        //cutting the current segment
                        baseCell = plotManaging.plotLines[e.RowIndex - 1].getCol(e.ColIndex - 1);
                        unlinkTracks();
                    }
                }
                return;
            }

            // Right click shows the context menu
            else if (e.MouseEventArgs.Button == MouseButtons.Right)
            {
                // Show the context menu of potential lineage rows
                showCellContextMenu(sender, e);
                return;
            }
            else if ((Control.ModifierKeys & Keys.Control) == Keys.Control && e.RowIndex != 0 && e.ColIndex != 0)
            {
                if (!addSelectionByRowCol(e.RowIndex, e.ColIndex))
                {
                    removeSelectionByRowCol(e.RowIndex, e.ColIndex);
                    ((CancelEventArgs)e).Cancel = true;
                    return;
                }                
            }
            else if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift && e.RowIndex != 0 && e.ColIndex != 0)
            {
                doRangeSelection(e);
                return;
            }
            else
            {
                if (mouseDoubleClicked)
                {
                    mouseDoubleClicked = false;
                }
                else
                {
                    trackActions.clearSelectedTrajectories(false);
                }
                addSelectionByRowCol(e.RowIndex, e.ColIndex);
            }            
        }

        void TrackEditGrid_CellMouseHover(object sender, GridCellMouseEventArgs e)
        {
            
        }

        /// <summary>
        /// In cut mode the cut cursor shows only over cells that hold a feature. Both branches
        /// cancel the default cursor logic so these assignments stick.
        /// </summary>
        void TrackEditGrid_CellCursor(object sender, GridCellCursorEventArgs e)
        {
            if (this.cutMode)
            {
                int baseRow = e.RowIndex - 1;
                int baseCol = e.ColIndex - 1;
                if (ValidTrackCell(baseRow, baseCol))
                {
                    e.Cursor = cutCursor;
                }
                else
                {
                    e.Cursor = cutCursorDisabled;
                }
                ((CancelEventArgs)e).Cancel = true;
            }
            else
            {
                e.Cursor = oldCursor;
                ((CancelEventArgs)e).Cancel = true;
            }
        }

        /// <summary>
        /// Takes zero-based plot row and frame. The bounds checks come before hasCol, so negative
        /// or out-of-range rows return false without indexing plotLines.
        /// </summary>
        private bool ValidTrackCell(int baseRow, int baseCol)
        {
            return plotManaging.plotLines.Count > baseRow && baseCol >= 0 && baseRow >= 0
                && plotManaging.plotLines[baseRow].hasCol(baseCol);
        }

        void TrackEditGrid_CellMouseHoverLeave(object sender, GridCellMouseEventArgs e)
        {
            
        }

        void TrackEditGrid_CellMouseHoverEnter(object sender, GridCellMouseEventArgs e)
        {
            
        }

        /// <summary>
        /// Offers "Show Children" only in lineage mode, on a cell whose trajectory head has both
        /// children. The click handler captures this click's grid arguments and passes them on, so
        /// ShowChildren_Click can find the cell again.
        /// </summary>
        private void showCellContextMenu(object sender, GridCellClickEventArgs e)
        {
            if (cellContextMenu == null)
            {
                cellContextMenu = new System.Windows.Forms.ContextMenuStrip();
            }
            TrackPlotCell cell = plotManaging.getRowCol(e.RowIndex - 1, e.ColIndex - 1);
            if (lineageMode && cell != null && cell.ParentFeature.TrajectoryHead.Child1 != null && cell.ParentFeature.TrajectoryHead.Child2 != null)
            {
                cellContextMenu.Items.Clear();
                cellContextMenu.Items.Add("Show Children");
                cellContextMenu.Items[0].Image = ValbeVio.SVTracking.Properties.Resources.LineageTracking.ToBitmap();
                cellContextMenu.Show(sender as Control, e.MouseEventArgs.Location);
                cellContextMenu.Items[0].Click += (sender2, e2) => ShowChildren_Click(sender, e);                
            }            
        }

        /// <summary>
        /// Ignores calls whose arguments are not grid click arguments. Otherwise it appends both
        /// children as plot lines, reorders by lineage and recomputes pending connections. It does
        /// not go through updateTracks, so existing rows are kept.
        /// </summary>
        void ShowChildren_Click(object sender, System.EventArgs args)
        {
            GridCellClickEventArgs e = args as GridCellClickEventArgs;
            if (e == null)
            {
                return;
            }
            TrackPlotCell cell = plotManaging.getRowCol(e.RowIndex - 1, e.ColIndex - 1);
            Feature lvl = cell != null ? cell.ParentFeature.TrajectoryHead : null;
            if (lvl != null && lvl.Child1 != null && lvl.Child2 != null)
            {
                plotManaging.addNewPlotLineToEnd(lvl.Child1);
                plotManaging.addNewPlotLineToEnd(lvl.Child2);
                plotManaging.organizeLineage();
                plotManaging.refreshPendingLineageConnections();
                repaint();
            }
        }        

        /// <summary>
        /// Hit-tests the header toolbar with the strict interior test. The lineage and track-edit
        /// icons act only when they change the mode. The lineage icon also drops pending lineage
        /// links. The remaining icons toggle snap, run undo or redo, or flip pinning for all lines.
        /// </summary>
        private void iconCellClick(object sender, GridCellClickEventArgs e)
        {
            // Lineage Icon
            if (pointWithinRect(lineageIconRect, e.MouseEventArgs.Location))
            {
                // Edit Lineage Mode
                if (!lineageMode)
                {
                    plotManaging.pendingLineageConnections.Clear();
                    this.lineageMode = !this.lineageMode;                    
                    repaintAndUpdate();
                }
            }
            else if (pointWithinRect(trackEditIconRect, e.MouseEventArgs.Location))
            {
                // Track Edit Mode
                if (lineageMode)
                {
                    repaintAndUpdate();
                    this.lineageMode = !this.lineageMode;
                }
            }
            else if (pointWithinRect(snapIconRect, e.MouseEventArgs.Location))
            {
                // Snap Mode
                trackActions.SnapToTrajectories = !trackActions.SnapToTrajectories;
                // Invalidates only the header corner cell, which is enough to redraw the snap
                // icon.
                this.Invalidate(new Rectangle(new Point(0, 0), new Size(this.ColWidthEntries[0].Width, this.RowHeightEntries[0].Height)));
            }
            else if (pointWithinRect(undoIconRect, e.MouseEventArgs.Location))
            {
                // Undo
                trackActions.Undo();
            }
            else if (pointWithinRect(redoIconRect, e.MouseEventArgs.Location))
            {
                // Redo
                trackActions.Redo();
            }
            else if (pointWithinRect(doublePinIconRect, e.MouseEventArgs.Location))
            {
                // Pin or unpin all tracks
                this.pinTracks = !this.pinTracks;
                // Applies the same pin logic as the PinTracks setter but writes the field
                // directly.
                plotManaging.pinTracksByDefault = pinTracks;
                foreach (TrackPlotLine line in plotManaging.plotLines)
                {
                    line.Pinned = pinTracks;
                }
                repaint();
            }
        }

        /// <summary>
        /// Chooses the tooltip text from the icon under the pointer. The tooltip is shown after
        /// more than 1000 ms of hover and stays up for 1550 ms. A 1650 ms timer then allows it
        /// again, so it can reappear 100 ms after it auto-hides. While none is showing, each hover
        /// calls Hide.
        /// </summary>
        private void iconCellHover(object sender, GridCellMouseEventArgs e)
        {
            if (toolTip == null)
            {
                toolTip = new ToolTip();
                toolTip.InitialDelay = 0;
            }

            string toolTipMessage = "";
            // Lineage Icon
            if (pointWithinRect(trackEditIconRect, e.MouseEventArgs.Location))
            {
                toolTipMessage = "Track Editing Mode";
            }
            if (pointWithinRect(lineageIconRect, e.MouseEventArgs.Location))
            {
                toolTipMessage = "Lineage Editing Mode. Connect Lineages.";                
            }

            else if (pointWithinRect(snapIconRect, e.MouseEventArgs.Location))
            {
                toolTipMessage = "Snap When Moving Points";                
            }
            else if (pointWithinRect(undoIconRect, e.MouseEventArgs.Location))
            {
                toolTipMessage = "Undo action.";
            }
            else if (pointWithinRect(redoIconRect, e.MouseEventArgs.Location))
            {
                toolTipMessage = "Redo action.";
            }
            else if (pointWithinRect(doublePinIconRect, e.MouseEventArgs.Location))
            {
                toolTipMessage = "Pin/Unpin tracks";
            }

            if (timeHoveredInIconCell.ElapsedMilliseconds > 1000 && !toolTipBeingShown && toolTipMessage != "")
            {
                toolTip.Show(toolTipMessage, sender as IWin32Window, 1550);
                toolTipBeingShown = true;
                Timer mouseHoverTimer = new Timer();
                mouseHoverTimer.Interval = 1650;
                mouseHoverTimer.Start();
                mouseHoverTimer.Tick += (sender2, e2) => { toolTipBeingShown = false; };                
            }
            if (!toolTipBeingShown)
            {
                toolTip.Hide(sender as IWin32Window);
            }
        }

        /// <summary>
        /// Selects a run of features along one trajectory row. Rows without a plot line are
        /// ignored. With nothing selected, it acts as a single add. Otherwise it finds the leftmost
        /// other selected cell in the same grid row and walks Successor links from the earlier
        /// frame to the later one.
        /// </summary>
        public void doRangeSelection(GridCellClickEventArgs e)
        {
            int baseRow = e.RowIndex - 1;
            int baseCol = e.ColIndex - 1;
            if (plotManaging.plotLines.Count <= baseRow)
            {
                // do nothing
                return;
            }
            if (trackActions.SelectedFeatures.Count == 0)
            {
                addSelectionByRowCol(e.RowIndex, e.ColIndex);
                return;
            }

            GridRangeInfoList selectedRangeInfoList;
            List<Feature> newSelectionRange = new List<Feature>();
            if (this.Selections.GetSelectedRanges(out selectedRangeInfoList, false))
            {
                int selectionLeft = int.MaxValue;
                foreach (GridRangeInfo range in selectedRangeInfoList)
                {                     
                    // Only single-cell ranges in the clicked grid row are considered, and the
                    // clicked cell itself is excluded. If none remain, selectionLeft stays at
                    // int.MaxValue and nothing is added.
                    if (range.RangeType == GridRangeInfoType.Cells && range.Top == e.RowIndex && (range.Top != e.RowIndex || range.Left != e.ColIndex))                        
                    {
                        selectionLeft = Math.Min(selectionLeft, range.Left);                        
                    }
                }
                if (selectionLeft != int.MaxValue)
                {
                    // Subtract one for the selection column
                    selectionLeft = selectionLeft - 1 > plotManaging.plotLines[baseRow].tail.T ? plotManaging.plotLines[baseRow].tail.T : selectionLeft - 1;
                    int first = Math.Min(baseCol, selectionLeft);
                    int last = Math.Max(baseCol, selectionLeft);
                    Feature feat = null;
                    // If the earlier frame has no feature, feat stays null and an empty list is
                    // passed on.
                    if (plotManaging.plotLines[baseRow].hasCol(first))
                    {
                        feat = plotManaging.plotLines[baseRow].getCol(first).ParentFeature;
                    }
                    
                    while (feat != null && feat.T <= last)
                    {
                        newSelectionRange.Add(feat);
                        feat = feat.Successor;
                    }

                    trackActions.addSelectedTrajList(newSelectionRange, true);  
                }
            }
        }

        /// <summary>
        /// Takes grid coordinates. It returns true only when it added a feature not already
        /// selected. It returns false for an empty cell, a row with no plot line, or an already
        /// selected feature. The Ctrl-click branch reads false as "toggle off".
        /// </summary>
        protected bool addSelectionByRowCol(int row, int col)
        {            
            bool success = false;
            int baseRow = row - 1;
            int baseCol = col - 1;
            if (plotManaging.plotLines.Count > baseRow &&
                plotManaging.plotLines[baseRow].hasCol(baseCol) &&
                (!trackActions.SelectedFeatures.Contains(plotManaging.plotLines[baseRow].getCol(baseCol).ParentFeature)))
            {
                trackActions.addSelectedTrajectory(plotManaging.plotLines[baseRow].getCol(baseCol).ParentFeature, true);
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Mirror of addSelectionByRowCol. It returns true only when the cell's feature was
        /// selected and has been removed.
        /// </summary>
        protected bool removeSelectionByRowCol(int row, int col)
        {
            bool success = false;
            int baseRow = row - 1;
            int baseCol = col - 1;
            if (plotManaging.plotLines.Count > baseRow &&
                plotManaging.plotLines[baseRow].hasCol(baseCol) &&
                trackActions.SelectedFeatures.Contains(plotManaging.plotLines[baseRow].getCol(baseCol).ParentFeature))
            {
                Feature feat = plotManaging.plotLines[baseRow].getCol(baseCol).ParentFeature;
                trackActions.removeSelectedTrajectory(feat, true);
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Selects the whole trajectory of the row's head when the cell holds a feature. The flag
        /// is set for any data cell, even an empty one, and the next plain click consumes it.
        /// </summary>
        [Spec(1613)]
        private void TrackEditGrid_CellDoubleClick(object sender, GridCellClickEventArgs e)
        {
            int baseRow = e.RowIndex - 1;
            int baseCol = e.ColIndex - 1;
            if (baseCol < 0 || baseRow < 0)
            {
                return;
            }
            if (plotManaging.plotLines.Count > baseRow && plotManaging.plotLines[baseRow].hasCol(baseCol))
            {
                trackActions.addEntireTrajectory(plotManaging.plotLines[baseRow].head, true);
            }

            // Set a flag here, so that the default event handling does not reset the selection (In gridControl_CellClick)
            mouseDoubleClicked = true;
        }

        /// <summary>
        /// Delete removes the selected features and repaints. Ctrl+Z and Ctrl+Y run undo and redo.
        /// The base method is always called, so the grid's own key handling still runs.
        /// </summary>
        protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Delete:
                    deleteSelection();
                    repaint();
                    break;
                case Keys.Z:
                    if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
                    {
                        trackActions.Undo();
                    }
                    break;
                case Keys.Y:
                    if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
                    {
                        trackActions.Redo();
                    }
                    break;
            }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Collects the feature under the top-left cell of each selected single-cell range,
        /// skipping header and empty cells. It commits the deletion through trackActions, so it can
        /// be undone. An empty list is still passed to DeleteTrajectories and committed.
        /// </summary>
        [Spec(1611)]
        protected void deleteSelection()
        {
            GridRangeInfoList selectedRangeInfoList;
            if (this.Selections.GetSelectedRanges(out selectedRangeInfoList, false))
            {
                List<Feature> trajsToDelete = new List<Feature>();
                foreach (GridRangeInfo gridInfo in selectedRangeInfoList)
                {
                    int baseRow = gridInfo.Top - 1;
                    int baseCol = gridInfo.Left - 1;
                    if (gridInfo.RangeType == GridRangeInfoType.Cells && baseRow != -1 && baseCol != -1 && plotManaging.plotLines.Count > baseRow && plotManaging.plotLines[baseRow].hasCol(baseCol))
                    {
                        trajsToDelete.Add(plotManaging.plotLines[baseRow].getCol(baseCol).ParentFeature);                        
                    }
                }
                TrackAddRemoveArgs args = TrackEditUtil.DeleteTrajectories(trajsToDelete);
                trackActions.OnCommit(args);
            }
        }

        /// <summary>
        /// Cells are never put into text editing. The grid is only a visual editor.
        /// </summary>
        void TrackEditGrid_CurrentCellStartEditing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
        }

        void TrackEditGrid_CellMouseDown(object sender, GridCellMouseEventArgs e)
        {
            if (e.ColIndex == 0 || e.RowIndex == 0)
            {
                return;
            }            
            // featureRow holds the zero-based frame (from the column) and featureCol the
            // zero-based plot row (from the row). The rest of this handler and CellMouseUp use
            // them that way.
            int featureRow = e.ColIndex - 1;
            int featureCol = e.RowIndex - 1;

            basePoint = e.MouseEventArgs.Location;

            // With Shift or Ctrl held, no drag is set up and the selection is left as it is, so
            // the click handler can extend or toggle it.
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift || (Control.ModifierKeys & Keys.Control) == Keys.Control)
            {
                // Don't assign a selection here on mouse down
                return;
            }
            this.Selections.Clear();            

            // A drag is prepared only on a cell that holds a feature. The hovered position starts
            // at the base cell, and the timer decides after 250 ms whether the press is a drag.
            if (!mouseDown && plotManaging.plotLines.Count > featureCol && plotManaging.plotLines[featureCol].hasCol(featureRow))
            {
                baseCell = plotManaging.plotLines[featureCol].getCol(featureRow);
                cellToConnectTo = null;
                lastRowHovered = featureCol;
                lastColHovered = featureRow;

                mouseDownTimer = new Timer();
                mouseDownTimer.Interval = 250;
                mouseDownTimer.Start();
                mouseDownTimer.Tick += new EventHandler(mouseDownTimer_Tick);
            }
        }

        /// <summary>
        /// Sets mouseDown on every tick until mouse up disposes the timer.
        /// </summary>
        void mouseDownTimer_Tick(object sender, EventArgs e)
        {
            mouseDown = true;
        }

        /// <summary>
        /// Disposing the timer first stops later ticks from turning the press into a drag. A
        /// release over a header returns before mouseDown is reset. The edit is committed only if a
        /// drag was active and the release cell holds a feature.
        /// </summary>
        [Spec(1617), Spec(1618), Spec(1619)]
        void TrackEditGrid_CellMouseUp(object sender, GridCellMouseEventArgs e)
        {
            if (mouseDownTimer != null)
            {
                mouseDownTimer.Dispose();
            }
            if (e.ColIndex == 0 || e.RowIndex == 0)
            {
                return;
            }
            int featureRow = e.ColIndex - 1;
            int featureCol = e.RowIndex - 1;

            if (mouseDown && plotManaging.plotLines.Count > featureCol && plotManaging.plotLines[featureCol].hasCol(featureRow))
            {
                // Connect tracks or lineages
                if (lineageMode)
                {
                    connectLineage();
                }
                else if (lastColHovered == baseCell.Col && baseCell.Row != lastRowHovered && baseCell.ParentFeature.TrajectoryHead.T != lastColHovered && baseCell.ParentFeature.TrajectoryTail.T != lastColHovered)
                {
                    unlinkTracks();
                }
                else if (cellToConnectTo != null && baseCell != null && baseCell.Row != cellToConnectTo.Row)
                {
                    connectTracks();
                }
            }
            // mouseDown is reset and the grid repainted on every non-header release, which erases
            // the drag line.
            mouseDown = false;
            this.repaint();
        }
        /// <summary>
        /// Connects only forward in time, from the earlier feature to the later one, passing the
        /// active channel image of the current field of view. A backward drag does nothing.
        /// </summary>
        private void connectTracks()
        {
            Feature first = baseCell.ParentFeature;
            Feature second = cellToConnectTo.ParentFeature;
            if (first.T < second.T)
            {
                DravoNia.Imaging.Image image = ImagingUtility.GetChannel(this.gallery.ActiveFov, this.gallery.ActiveChannel);
                trackActions.connectTrajectories(first, second, true, image);
                updateTracks();
            }
        }

        /// <summary>
        /// Records an Unlink edit at baseCell.Col. The whole trajectory is removed and replaced by
        /// two copies: head to baseCell.Col, and baseCell.Col + 1 to tail. For head 2, tail 9 and a
        /// cut at 5, that gives 2 to 5 and 6 to 9. Committing through OnCommit keeps the edit
        /// undoable.
        /// </summary>
        private void unlinkTracks()
        {
            Feature cellToUnlink = baseCell.ParentFeature;

            TrackAddRemoveArgs args = new TrackAddRemoveArgs();
            args.type = TrackEditActionType.Unlink;
            args.Track1Involved = cellToUnlink.TrajectoryHead;
            args.EditTimeframe = baseCell.Col;
            args.completeFeatureToRemove.Add(cellToUnlink.TrajectoryHead);

            // Replace the track with copies of the parts before and after the cut
            Feature headTrajCopy = TrackEditUtil.CopyTrajectories(cellToUnlink.TrajectoryHead, cellToUnlink.TrajectoryHead.T, baseCell.Col, true, true, args.featureHeadsToAdd);
            args.featureHeadsToAdd.Add(headTrajCopy);
            Feature tailTrajCopy = TrackEditUtil.CopyTrajectories(cellToUnlink.TrajectoryHead, baseCell.Col + 1, cellToUnlink.TrajectoryTail.T, false, true, args.featureHeadsToAdd);
            args.featureHeadsToAdd.Add(tailTrajCopy);

            trackActions.OnCommit(args);
            updateTracks();
        }

        /// <summary>
        /// Tries three outcomes in order. First it links an unparented child whose head falls
        /// within the base trajectory's span. Next it handles a tail-to-next-frame division, which
        /// needs two drags: the first is stored as pending and the second commits both children.
        /// Otherwise it detaches the base trajectory from its parent.
        /// </summary>
        [Spec(1618), Spec(1619)]
        private void connectLineage()
        {
            Feature lineageToEdit = baseCell.ParentFeature;
            // childLineage is null when the drag ended on no feature, which skips both connection
            // cases and leads to a disconnect.
            Feature childLineage = cellToConnectTo == null || cellToConnectTo.ParentFeature == null ? null : cellToConnectTo.ParentFeature.TrajectoryHead;
            TrackAddRemoveArgs returnArgs;

            // If the hovered cell is valid, being an unparented track that's frame lies within the bounds of the initial parent track - make child connection
            // Optionally - filter down to track heads only
            if (childLineage != null && childLineage.Parent == null &&
                cellToConnectTo.ParentFeature == childLineage.TrajectoryHead &&
                childLineage.TrajectoryHead.T >= lineageToEdit.TrajectoryHead.T &&
                childLineage.TrajectoryHead.T <= lineageToEdit.TrajectoryTail.T)
            {
                returnArgs = TrackEditUtil.connectLineage(lineageToEdit.TrajectoryHead, childLineage, childLineage.TrajectoryHead.T);
                trackActions.OnCommit(returnArgs);
                return;
            }
            // check if lineage is valid for making parentage possible
            // - being an unparented track that starts the frame after the basetrack's tail
            // - basetrack has the tail as the selected cell
            // - target track has the head as the selected cell
            if (childLineage != null && lineageToEdit.TrajectoryTail.T == lineageToEdit.T &&
                lineageToEdit.T == childLineage.T - 1 && childLineage.Parent == null)
            {
                // The division case also needs the base trajectory to lack at least one child.
                if (lineageToEdit.Child1 == null || lineageToEdit.Child2 == null)
                {
                    // The division case also requires the drag to start on the tail frame and end
                    // on the child's head frame.
                    if (baseCell.Col == lineageToEdit.TrajectoryTail.T && childLineage.TrajectoryHead.T == cellToConnectTo.Col)
                    {

                        // Check if a existing lineage has to be broken and reconnected. 
                        PlotCellsToConnect pendingReconnectionPair = null;
                        bool sentTargetAlreadyUsed = false;
                        foreach (PlotCellsToConnect pair in plotManaging.pendingLineageConnections)
                        {
                            if (pair.first.ParentFeature.TrajectoryHead.Label == lineageToEdit.TrajectoryHead.Label)
                            {
                                pendingReconnectionPair = pair;
                            }
                            // The target cell counts as used if any pending pair already points to
                            // it. The check compares cell references.
                            sentTargetAlreadyUsed |= pair.second == cellToConnectTo;
                        }

                        // The division is also refused when this trajectory's pending pair points
                        // to a feature whose label matches the new child's tail label.
                        sentTargetAlreadyUsed |= (pendingReconnectionPair != null && pendingReconnectionPair.second.ParentFeature.Label == childLineage.TrajectoryTail.Label);

                        // do not allow any second frame in a trajectory to be used twice in pending lineage connections
                        if (sentTargetAlreadyUsed)
                        {
                            // Do not allow this to happen. 
                            return;
                        }

                        // Run immediate reconnection to the new parent
                        if (pendingReconnectionPair != null)
                        {
                            // A pending pair already exists for this parent, so the earlier child
                            // and the new one are committed together as its two children, and the
                            // pending entry is removed.
                            TrackAddRemoveArgs retconnectionArgs = TrackEditUtil.connectLineage(lineageToEdit.TrajectoryHead, pendingReconnectionPair.second.ParentFeature.TrajectoryHead, childLineage);

                            trackActions.OnCommit(retconnectionArgs);
                            plotManaging.pendingLineageConnections.Remove(pendingReconnectionPair);
                            return;
                        }
                        // Create new lineage connection
                        PlotCellsToConnect linkage = new PlotCellsToConnect(baseCell, cellToConnectTo);
                        plotManaging.pendingLineageConnections.Add(linkage);
                        return;
                    }
                }
            }

            // Disconnect this cell from its parent.
            TrackAddRemoveArgs disconnectArgs = TrackEditUtil.disconnectLineage(lineageToEdit.TrajectoryHead);
            if (disconnectArgs != null && (disconnectArgs.completeFeatureToRemove.Count != 0 || disconnectArgs.featureHeadsToAdd.Count != 0))
            {
                trackActions.OnCommit(disconnectArgs);
                updateTracks();
            }
        }

        /// <summary>
        /// Updates the drag target. PointToRowCol returns the grid row and column, which are
        /// shifted to zero-based plot row and frame. Headers are ignored. The grid repaints only
        /// when the hovered cell changes, not for every pixel moved.
        /// </summary>
        [Spec(1615), Spec(1616)]
        void TrackEditGrid_GridControlMouseMove(object sender, Syncfusion.Windows.Forms.CancelMouseEventArgs e)
        {
            // Track the hovered cell while the mouse is held down
            if (!mouseDown)
                return;
            int featureXPosition;
            int featureYPosition;
            PointToRowCol(e.MouseEventArgs.Location, out featureYPosition, out featureXPosition);
            featureXPosition--;
            featureYPosition--;
            if (featureYPosition < 0 || featureXPosition < 0)
            {
                return;
            }

            if (featureXPosition != lastColHovered || featureYPosition != lastRowHovered)
            {
                if (plotManaging.plotLines.Count > featureYPosition && plotManaging.plotLines[featureYPosition].hasCol(featureXPosition))
                {
                    cellToConnectTo = plotManaging.plotLines[featureYPosition].getCol(featureXPosition);
                }
                else
                {
                    cellToConnectTo = null;
                }
                lastColHovered = featureXPosition;
                lastRowHovered = featureYPosition;
                // Draw line of mousepos to last selected item
                // Clear and overwrite the whole client area. 
                
                repaint();
            }
        }
        /// <summary>
        /// Maps an unscrolled pixel point to a track cell. With a 155 px header column and a 15 px
        /// header row, the point (200, 50) gives row (50 - 15) / 15 = 2 and frame (200 - 155) / 30
        /// = 1. It returns null where there is no feature.
        /// </summary>
        private TrackPlotCell findCell(Point inputPt)
        {
            TrackPlotCell result = null;

            int baseRow = (inputPt.Y - RowHeightEntries[0].Height) / DefaultRowHeight;
            int baseCol = (inputPt.X - ColWidthEntries[0].Width) / DefaultColWidth; ;

            if (baseRow >= 0 && baseCol >= 0 && plotManaging.plotLines.Count > baseRow && plotManaging.plotLines[baseRow].hasCol(baseCol))
            {
                result = plotManaging.plotLines[baseRow].getCol(baseCol);
            }
            return result;
        }

        /// <summary>
        /// Cell center in unscrolled pixels. With a 155 px header column and a 15 px header row,
        /// row 0 and frame 0 give x = 155 + 30 - 15 = 170 and y = 15 + 15 - 7 = 23.
        /// </summary>
        private Point getCellCenter(int inputRow, int inputCol)
        {
            Point p = Point.Empty;
            p.X = ColWidthEntries[0].Width + ((inputCol+1) * DefaultColWidth) - DefaultColWidth/2;
            p.Y = RowHeightEntries[0].Height + (inputRow+1) * DefaultRowHeight - DefaultRowHeight/2;
            return p;
        }

        /// <summary>
        /// Like getCellCenter but subtracts the first visible grid cell, so the point is in current
        /// client coordinates. The paint code relies on this for its lines. For example, with
        /// LeftVisibleCell = 5, frame 6 lands (6 + 2 - 5) * 30 - 15 = 75 px past the header column.
        /// </summary>
        private Point getCellCenterVisibleLocation(int inputRow, int inputCol)
        {
            int TopVisibleCell = 0;
            int LeftVisibleCell = 0;
            this.ViewLayout.VisibleCellsRange.GetFirstCell(ref TopVisibleCell, ref LeftVisibleCell);
            Point p = Point.Empty;
            p.X = ColWidthEntries[0].Width + ((inputCol + 2 - LeftVisibleCell) * DefaultColWidth) - DefaultColWidth / 2;
            p.Y = RowHeightEntries[0].Height + (inputRow + 2 - TopVisibleCell) * DefaultRowHeight - DefaultRowHeight / 2;
            return p;
        }

        /// <summary>
        /// Supplies header text on demand. Column headers show the frame index, so column 1 reads
        /// "0". Column 0 shows the trajectory head name for rows with a plot line, and every other
        /// column 0 cell, the corner included, becomes a blank header.
        /// </summary>
        void TrackEditGrid_QueryCellInfo(object sender, GridQueryCellInfoEventArgs e)
        {
            if (e.RowIndex == 0 && e.ColIndex > 0)
            {
                // Header row - display the frame index
                e.Style.CellType = "Header";
                e.Style.Text = (e.ColIndex - 1).ToString();
            }
            else if (e.ColIndex == 0)
            {
                if (e.RowIndex > 0 && plotManaging != null && e.RowIndex <= plotManaging.plotLines.Count)
                {
                    e.Style.Text = plotManaging.plotLines[e.RowIndex - 1].head.Name;
                }
                else
                {
                    // First Column with no tracks
                    // Should be a border:
                    e.Style.CellType = "Header";
                    e.Style.Text = " ";
                }
            }


        }
        #endregion Events

        #region Custom Methods
        /// <summary>
        /// Applies the cut-mode cursor to the parent, the grid and the buttons together, so the
        /// cursor stays the same across the whole editor. CellCursor then refines it per cell.
        /// </summary>
        private void refreshCutModeCursor()
        {
            if (cutMode)
            {
                this.Parent.Cursor = cutCursorDisabled;
                this.Cursor = cutCursorDisabled;
                buttons.Cursor = cutCursorDisabled;
            }
            else
            {
                this.Parent.Cursor = oldCursor;
                this.Cursor = oldCursor;
                buttons.Cursor = oldCursor;
            }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // This extended window style makes Windows paint the window and its children in
                // one double-buffered pass, which reduces flicker during the frequent full
                // repaints.
                cp.ExStyle |= 0x02000000;  // WS_EX_COMPOSITED
                return cp;
            }
        }

        /// <summary>
        /// Takes a zero-based frame and plot row. If that row's line holds a feature at the frame,
        /// it removes the entire trajectory of the line's head and rebuilds. It returns whether
        /// anything was removed.
        /// </summary>
        public bool deleteTracks(int col, int row)
        {
            bool success = false;
            if (plotManaging.plotLines.Count > 0 && plotManaging.plotLines.Count > row && row >= 0 && plotManaging.plotLines[row].hasCol(col))
            {
                success = true;
                this.trackActions.RemoveCompleteTrajectory(plotManaging.plotLines[row].head);
                repaintAndUpdate();
            }
            return success;
        }

        /// <summary>
        /// Rebuilds the plotted rows. Pinned lines that are not currently selected are kept if
        /// their head still resolves by label to a track of the same sample. Lines with a null head
        /// or label 0 are dropped. Every selected trajectory head is then appended after them.
        /// lineageConnections are cleared, but pendingLineageConnections are kept.
        /// </summary>
        [Spec(1612)]
        public void updateTracks()
        {
            List<Feature> existingList = TrackEditUtil.GetTrajHeadList(trackActions.SelectedFeatures);
            // Save a duplicate of the existing tracks- clean it for errors
            List<TrackPlotLine> existingSaves = new List<TrackPlotLine>();
            foreach (TrackPlotLine plotLine in plotManaging.plotLines)
            {
                // Eliminate tracks with erroneous lines
                // Only allow pinned trajectories
                // Only allow selected trajectories
                if (plotLine.Pinned && !existingList.Contains(plotLine.head))
                {
                    Feature saveTrajectory = null;
                    if (plotLine.head != null && plotLine.head.Label != 0)
                    {
                        saveTrajectory = DataManager.Instance.GetTrackByLabel(plotLine.head.Field.ID, plotLine.head.Label) as Feature;
                        // Guard against cached modified stale track references that still have an old label, but point to a new sample and new traj
                        if (saveTrajectory != null && saveTrajectory.SampleID == plotLine.head.SampleID)
                        {
                            existingSaves.Add(plotLine);
                        }
                    }
                }
            }
            // Reload all selected items- once
            plotManaging.plotLines.Clear();
            plotManaging.plotDict.Clear();
            plotManaging.lineageConnections.Clear();

            plotManaging.addPlotLines(existingSaves);
            foreach (Feature feat in existingList)
            {
                plotManaging.addNewPlotLineToEnd(feat);
            }
            // Row order depends on the mode: lineage mode groups rows by parentage, otherwise by
            // label list.
            if (lineageMode)
            {
                plotManaging.organizeLineage();
            }
            else
            {
                plotManaging.organizeByLabelList();
            }
        }

        /// <summary>
        /// Mirrors a trackActions selection change in the grid. If any new feature's trajectory is
        /// not plotted, the rows are rebuilt once. Each selected feature maps to grid cell (plot
        /// row + 1, T + 1).
        /// </summary>
        protected void updateSelection(TrackSelectionArgs args)
        {
            foreach (Feature select in args.newFeaturesSelected)
            {
                if (!plotManaging.plotDict.ContainsKey(select.TrajectoryHead.Label))
                {
                    repaintAndUpdate();
                    break;
                }
            }

            if (args.newFeaturesSelected.Count > 0)
            {
                foreach (Feature select in args.newFeaturesSelected)
                {
                    if (plotManaging.plotDict.ContainsKey(select.TrajectoryHead.Label))
                    {
                        // For example, a feature at T = 10 in a trajectory plotted at row 2
                        // selects grid cell (3, 11).
                        this.Selections.Add(GridRangeInfo.Cell(plotManaging.plotDict[select.TrajectoryHead.Label].Row + 1, select.T + 1));
                    }
                }
            }
            else
            {
                // No new features means a deselection. The grid selection is rebuilt from every
                // remaining selected feature, skipping those just deselected, then the rows are
                // rebuilt and repainted.
                Selections.Clear();
                for (int x = 0; x < trackActions.SelectedFeatures.Count; x++)
                {
                    if (plotManaging.plotDict.ContainsKey(trackActions.SelectedFeatures[x].TrajectoryHead.Label) && !args.featuresDeselected.Contains(trackActions.SelectedFeatures[x]))
                    {
                        this.Selections.Add(GridRangeInfo.Cell(plotManaging.plotDict[trackActions.SelectedFeatures[x].TrajectoryHead.Label].Row + 1, trackActions.SelectedFeatures[x].T + 1));
                    }
                }
                ClearCells(GridRangeInfo.Col(0), false);
                repaintAndUpdate();
            }

            // With exactly one selected range, the current cell moves to it so it scrolls into
            // view without losing the selection.
            if (Selections.Count == 1)
            {
                GridRangeInfoList rangeList;
                Selections.GetSelectedRanges(out rangeList, false);
                if (rangeList != null && rangeList.Count > 0)
                {
                    int firstRow = 1;
                    int firstCol = 1;
                    rangeList[0].GetFirstCell(ref firstRow, ref firstCol);
                    this.CurrentCell.MoveTo(GridRangeInfo.Cell(firstRow, firstCol), GridSetCurrentCellOptions.ScrollInView | GridSetCurrentCellOptions.KeepSelection);
                }
            }
        }

        /// <summary>
        /// Scrolls horizontally so that the guide's frame, which is grid column T + 1, comes into
        /// view. The scroll happens only when the column count reaches T.
        /// </summary>
        [Spec(1601)]
        public void SyncTimeframeToGallery()
        {
            if (ColCount >= gallery.Model.Guide.T)
            {
                this.HScrollBar.Value = gallery.Model.Guide.T + 1;
            }      
        }        

        public void clearSelection()
        {
            Selections.Clear();
        }

        /// <summary>
        /// Rebuilds the rows before painting, so the repaint shows the current plot lines.
        /// </summary>
        public void repaintAndUpdate()
        {
            updateTracks();
            repaint();
        }

        /// <summary>
        /// Paints immediately with a new Graphics over the visible bounds instead of waiting for an
        /// invalidate, so the drag line follows the pointer at once.
        /// </summary>
        public void repaint()
        {
            // Clear and overwrite the whole client area. 
            Rectangle clipRect = GetVisibleBounds();
            Graphics g = CreateGraphics();
            InvokePaint(this, new PaintEventArgs(g, clipRect));
        }

        /// <summary>
        /// Unlike repaint, Invalidate only queues a normal repaint of the control.
        /// </summary>
        public void stateChangedHandler(object sender, EventArgs e)
        {
            this.Invalidate();
        }
        #endregion
    }
}
