using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.Plots.Containers;
using ValbeVio.Presentation.Support;
using Dundas.Charting.WinControl;
using DravoNia.Utility;
using Microsoft.Win32;
using System.Xml.Serialization;
using DravoNia.Modeling.Documentation;
using DravoNia.Imaging;

namespace ValbeVio.MainGUI.Plots
{
    /// <summary>
    /// Draws two Dundas charts: the inherited "bg" chart supplies only the frame, and "fg"
    /// (gridChart) holds one ChartArea per grid cell inside a scrolling panel.
    /// </summary>
    [Spec(91)]
    [Spec(90)]
    public class TraceGrid : TracePlot
    {
        // Width in px of the Rows and Cols numeric up/down.
        private const int updownwidth = 40;

        // GUI components.
        protected Panel gridPanel;
        protected Panel controlPanel;
        protected ComboBox modeBox;
        protected QuietNumericUpDown rowsBox, colsBox;

        // Grid data.
        protected int rows, cols;
        
        // XML properties.
        public GridMode Mode
        {
            // The enum's order must match the order of the items added to modeBox in the
            // constructor, because the selected index is cast straight to GridMode.
            get { return (GridMode)modeBox.SelectedIndex; }
            set { modeBox.SelectedIndex = (int)value; }
        }

        // Sizing/layout data.
        protected Chart gridChart = new Chart();
        /// <summary>
        /// Minimum pixel size of one cell; when the panel is smaller, the chart grows past it and
        /// gridPanel scrolls instead of shrinking the cells.
        /// </summary>
        protected int minChartSize = 100;
        /// <summary>
        /// Gap between cells, as a fraction of the smaller cell dimension in percent units.
        /// </summary>
        protected float chartGap = .08f;

        /// <summary>
        /// Initializes a new instance of the <see cref="TraceGrid"/> class.
        /// </summary>
        public TraceGrid()
        {
            // Layout stays suspended while child controls are built, so UpdatePanel does not run
            // against a half-built grid.
            SuspendLayout();
            // setup the background chart
            // ie. the one whose existence is mandatory and inherited from TracePlot.
            chart.Name = "bg";
            chart.BorderLineColor = Color.Transparent;
            area.BorderColor = Color.Transparent;
            // The frame chart gets no axes, grid or cursor, so only the foreground chart's areas
            // are visible.
            area.InnerPlotPosition.FromRectangleF(new RectangleF(12, 12, 78, 76));
            AxisX.LineColor = AxisY.LineColor = Color.Transparent;
            AxisX.Margin = AxisY.Margin = false;
            AxisX.MajorGrid.Enabled = AxisY.MajorGrid.Enabled = false;
            AxisX.MajorTickMark.Enabled = AxisY.MajorTickMark.Enabled = false;
            AxisX.LabelStyle.Enabled = AxisY.LabelStyle.Enabled = false;
            CursorEffect = CursorEffects.None;

            // Create a subsidiary panel that hosts the foreground chart.
            gridPanel = new Panel();
            gridPanel.Name = "gridPanel";
            gridPanel.AutoScroll = true;
            // Panel is added after the frame chart and brought to the front so the cells paint
            // over it.
            gridPanel.Parent = this;
            gridPanel.BringToFront();
            // Setup the foreground chart, to which we will add series.
            gridChart.Name = "fg";
            gridChart.BorderLineColor = Color.Transparent;
            gridChart.Legend.Enabled = false;

            gridChart.Parent = gridPanel;
            gridChart.MouseMove += HandleChartMouseMove;
            gridChart.MouseDown += HandleChartMouseDown;
            gridChart.MouseUp += HandleChartMouseUp;
            
            //setup the panel that hosts the controls
            controlPanel = new Panel();
            controlPanel.Name = "controlPanel";
            controlPanel.Dock = DockStyle.Top;
            controlPanel.Parent = this;
            {
                // The items are added in GridMode order; see Mode.
                modeBox = new System.Windows.Forms.ComboBox();
                modeBox.Items.Add("Single Column");
                modeBox.Items.Add("Single Row");
                modeBox.Items.Add("Custom");
                modeBox.DropDownStyle = ComboBoxStyle.DropDownList;
                // Setting SelectedIndex here comes before the handler is attached, so
                // HandleModeChanged does not run during construction.
                modeBox.SelectedIndex = 0;
                modeBox.Location = new Point(2, 2);
                modeBox.Dock = DockStyle.Fill;
                modeBox.Parent = controlPanel;
                modeBox.SelectedIndexChanged += HandleModeChanged;

                rowsBox = new QuietNumericUpDown();
                rowsBox.Maximum = 20;
                rowsBox.Minimum = 1;
                rowsBox.TextAlign = HorizontalAlignment.Right;
                // Rows and columns can only be edited by hand in Custom mode; the other modes
                // derive them.
                rowsBox.Enabled = Mode == GridMode.Custom;
                rowsBox.Width = updownwidth;
                rowsBox.Dock = DockStyle.Right;
                rowsBox.Parent = controlPanel;
                rowsBox.ValueChanged += HandleRowsChanged;

                colsBox = new QuietNumericUpDown();
                colsBox.Maximum = 20;
                colsBox.Minimum = 1;
                colsBox.TextAlign = HorizontalAlignment.Right;
                colsBox.Enabled = Mode == GridMode.Custom;
                colsBox.Width = updownwidth;
                colsBox.Dock = DockStyle.Right;
                colsBox.Parent = controlPanel;
                colsBox.ValueChanged += HandleColsChanged;

                // Matches the strip height to the combo box so the up/down controls fit on one
                // line.
                controlPanel.Height = modeBox.Height;
            }
            ResumeLayout(true);
            
            // control user-mode options
            TimePolicy = TimeStampPolicy.AlignAllForced; // don't align overall but align within each group.
            CanEditAxes = false;
            contextMenu.Items.RemoveByKey(ItemTextAxis2);
            contextMenu.Items.RemoveByKey(ItemTextAxis2Style);
        }

        /// <summary>
        /// Gets the graphics that this plot is drawn on.  The background chart should be drawn behind foreground charts.
        /// </summary>
        /// <value>The graphics this plot is drawn on.</value>
        [Browsable(false)]
        public override Chart Chart { get { return gridChart ?? chart; } }

        /// <summary>
        /// Gets the <see cref="Dundas.Charting.WinControl.ChartArea">ChartArea</see> at cell indicated by the row and column.
        /// </summary>
        /// <value>The <see cref="Dundas.Charting.WinControl.ChartArea">ChartArea</see>.</value>
        public ChartArea this[int row, int col]
        {
            get
            {
                // Cells are numbered row by row, so with cols = 3, cell (1, 2) is area 5. A cell
                // past the last area throws even when it is inside rows × cols.
                int index = row * cols + col;
                if (index < 0 || index >= gridChart.ChartAreas.Count)
                    throw new IndexOutOfRangeException();
                return gridChart.ChartAreas[index];
            }
        }

        /// <summary>
        /// Gets the number of unique sample groups; includes empty/null groups.
        /// </summary>
        /// <value>The number of unique sample groups; includes empty/null groups.</value>
        public int NumSampleGroups { get { return System.Math.Max(1, groups != null ? groups.Length : 0); } }

        /// <summary>
        /// Gets the number of rows in the grid.
        /// </summary>
        /// <value>The number of rows in the grid.</value>
        [Browsable(false)]
        public int GridRows { get { return rows; } }

        /// <summary>
        /// Gets the number of columns in the grid.
        /// </summary>
        /// <value>The number of columns in the grid.</value>
        [Browsable(false)]
        public int GridCols { get { return cols; } }

        /// <summary>
        /// Gets the size in cell of the grid.
        /// </summary>
        /// <value>The size in cell of the grid.</value>
        [Browsable(false)]
        public int GridSize { get { return rows * cols; } }

        /// <summary>
        /// Gets the client bounds of the plot.
        /// </summary>
        /// <value>The bounds of the chart.</value>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override Rectangle ChartPlotBounds 
        { 
            get
            {
                // Uses the panel bounds once the layout has a size; before that it falls back to
                // the base bounds.
                var p = CalcPanelBounds();
                if (!p.Size.IsEmpty)
                    return p;
                else
                    return base.ChartPlotBounds;
            }
        }

        /// <summary> Updates the bounds of the grid panel and its layout. </summary>
        protected void UpdatePanel()
        {
            if (gridPanel != null)
            {
                var r = ChartPlotBounds;
                // Moves the left edge 10 px right of the plot bounds so the horizontal scroll bar
                // stays hidden.
                var p = Rectangle.FromLTRB(
                    r.Left  + 10/*HOTFIX to get rid of scroll bar :(*/, 
                    ChartPlotBounds.Top, 
                    ChartPlotBounds.Right,
                    ChartPlotBounds.Bottom);
                gridPanel.Bounds = p;
                UpdateLayout();
            }
        }
        
        /// <summary>
        /// Updates the layout.
        /// </summary>
        protected void UpdateLayout()
        {
            // The chart is never smaller than the panel or smaller than minChartSize per cell;
            // with 4 rows that is at least 400 px tall.
            gridChart.Width = System.Math.Max(cols * minChartSize, gridPanel.ClientSize.Width);
            gridChart.Height = System.Math.Max(rows * minChartSize, gridPanel.ClientSize.Height);

            // Cell size in Dundas percent units. Example: with cols = 4 and rows = 2, w = 25 and h
            // = 50, so the gap is 25 × 0.08 = 2.
            float w = 100 / (float)cols, h = 100 / (float)rows;
            // A single column or single row gets no gap, so its cells fill the full width or
            // height.
            float wgap = cols == 1 ? 0 : System.Math.Min(w, h) * chartGap;
            float hgap = rows == 1 ? 0 : System.Math.Min(w, h) * chartGap;
            for(int i = 0; i < gridChart.ChartAreas.Count; i++)
            {
                int r = i / cols, c = i % cols;
                // Each cell is also shifted 5 units right and made 5 units narrower to leave room
                // on the left.
                gridChart.ChartAreas[i].Position.FromRectangleF(new RectangleF(c * w + 5, r * h, w - wgap - 5, h - hgap));
            }

            FormsUtil.Refresh(gridChart);
        }

        
        /// <summary>
        /// Updates the content of the legend.
        /// </summary>
        protected override void UpdateLegendContent()
        {
            if (chartLegend != null)
            {
                chartLegend.Legend.ClearChartData();
                if (gridChart != null)
                {
                    chartLegend.Legend.AddChartData(gridChart);
                }

                chartLegend.UpdateLayout();
                UpdateLegendAutoPosition();
            }
        }

        /// <summary>
        /// Gets the screen position of the legend.
        /// </summary>
        /// <returns>Point.</returns>
        protected override Point GetLegendAnchorPosition()
        {
            // the the top right corner position
            var p = this.PointToScreen(new Point(Width, controlPanel.Height));
            return p;
        }

        /// <summary>
        /// Populate the chart with series and their associated SampleGroup ID.
        /// The ids array should have the same length as the series array.
        /// </summary>
        /// <param name="z">the focal sample group for the series, used to update the cursors.</param>
        /// <param name="t">the focal sample for the series, used to update the cursors.</param>
        /// <param name="ids">group ids; each int[] is the set of ids for the associated series.</param>
        /// <param name="groups">groups in the order that they should be added.</param>
        /// <param name="series">series to add; each series within ids should be non-null and be included in series.</param>
        public override void Populate(int z, int t, int[][] ids, object[] groups, Series[] series, params Measure[][] measures)
        {
            base.Populate(z, t, ids, groups, series, measures);

            // Areas that have not been sized yet can throw on ReCalc; that one area is skipped.
            // Any other failure clears the plot instead of ending the populate.
            try // because the canvas may be flushed/not ready yet
            {
                foreach (ChartArea a in gridChart.ChartAreas)
                    try { a.ReCalc(); }
                    catch { } // may not have yet been sized
            }
            catch (Exception e) { Msg.Debug(e); Clear(false, false); } // On error during writing to a stream, etc.

            UpdatePanel();
        }

        protected override void AddSeries(Series s, int id, int group, int insert)
        {
            // The series is bound to an area by name, so the group index must match an area
            // created by PrepArea, whose name is its index.
            s.ChartArea = group.ToString();
            base.AddSeries(s, id, group, insert);

            // only expand the grid if addinfs subregion/region initially.
            if (Mode != GridMode.Custom) 
                InflateGrid(group + 1);
        }

        /// <summary>
        /// Increase or maintain the size of the grid.
        /// </summary>
        /// <param name="count"></param>
        protected void InflateGrid(int count)
        {
            // If count fits within GridSize, the grid is only brought in sync with UpdateGrid.
            if (count < 1)
                return;

            if (cols == 0)
                cols = 1;

            if (count > GridSize)
            {
                // Adds only as many whole rows as the extra cells need. Example: 7 groups in a 2 ×
                // 2 grid gives ceil(3 / 2) = 2 more rows. The result is limited to the range of
                // rowsBox.
                rows += (int)Math.Ceiling((float)(count - GridSize) / cols);
                rows = MathUtil.Clamp(rows, (int)rowsBox.Minimum, (int)rowsBox.Maximum);
            }
            UpdateGrid();
        }

        protected void UpdateGrid()
        {
            // Writing these values can raise ValueChanged; the callers here either detach the
            // handlers first or set values that already match rows and cols, so the handlers do
            // nothing.
            rowsBox.Value = rows;
            colsBox.Value = cols;

            ChartArea a;
            // dsize > 0 adds areas and dsize < 0 removes areas from the end, so the surviving area
            // names still equal their indices.
            int size = gridChart.ChartAreas.Count, dsize = GridSize - size;

            // add
            for (int i = 0; i < dsize; i++)
            {
                a = PrepArea(size);
                gridChart.ChartAreas.Add(a);
                size++;
            }

            // remove
            for (int i = dsize; i < 0; i++)
            {
                a = gridChart.ChartAreas[size - 1];
                gridChart.ChartAreas.Remove(a);
                size--;
            }

            // Tick length shrinks as the number of rows grows, keeping ticks short in proportion
            // to the cell height.
            for (int i = 0; i < gridChart.ChartAreas.Count; i++)
                gridChart.ChartAreas[i].AxisX.MajorTickMark.Size = 2 / (float)rows;
        }

        /// <summary>
        /// Creates a Holder ChartArea for a chart in the grid.
        /// </summary>
        /// <param name="i">index of the area the grid.</param>
        /// <returns>ChartArea.</returns>
        protected ChartArea PrepArea(int i)
        {
            ChartArea caa = new ChartArea();
            caa.Name = "" + i;
            caa.InnerPlotPosition.FromRectangleF(new RectangleF(0, 0, 100, 100));

            caa.AxisX.View.Zoomable = caa.AxisY.View.Zoomable = false;
            caa.CursorX.UserEnabled = caa.CursorY.UserEnabled = false;
            caa.CursorX.UserSelection = caa.CursorY.UserSelection = false;

            caa.AxisX.Enabled = AxisEnabled.True;
            caa.AxisX.LabelStyle.Enabled = false;
            caa.AxisX.MajorTickMark.Enabled = true;
            caa.AxisX.MajorTickMark.Style = TickMarkStyle.Inside;
            caa.AxisX.MajorTickMark.IntervalOffset = 0;
            caa.AxisX.MajorGrid.Enabled = false;
            caa.AxisX.Margin = false;

            caa.AxisY.Enabled = AxisEnabled.False;
            caa.AxisY.Margin = true;

            caa.BorderColor = Color.Gainsboro;
            caa.AxisX.LineColor = Color.Gainsboro;

            return caa;
        }

        /// <summary>
        /// Toggles the <see cref="controlPanel"/> by adding/removing it from the parent.
        /// </summary>
        protected void ToggleControlPanel()
        {
            SuspendLayout();
            // Ctrl + left click in OnMouseClick calls this to show or hide the control strip.
            if (controlPanel.Parent == null)
                controlPanel.Parent = this;
            else
                controlPanel.Parent = null;
            ResumeLayout(true);
        }

        /// <summary>
        /// Gets each unique chart area in the chart, and the series that draw to each one.
        /// </summary>
        /// <param name="areas">output array of unique ChartAreas.</param>
        /// <param name="areaSeries">output jagged array of series that draw to each area.</param>
        public void GetAreaSeries(out ChartArea[] areas, out Series[][] areaSeries)
        {
            areas = new ChartArea[Chart.ChartAreas.Count];
            Chart.ChartAreas.CopyTo(areas, 0);

            var aa = new List<Series>[areas.Length];
            // Only series whose ChartArea name parses as an index are counted. An index at or past
            // the area count would throw here.
            foreach (Series s in gridChart.Series)
            {
                int ind; // use the forefround chart's series only to maintain TracePlot correspondence with areas
                if (int.TryParse(s.ChartArea, out ind))
                {
                    if (aa[ind] == null)
                        aa[ind] = new List<Series>();
                    aa[ind].Add(s);
                }
            }

            areaSeries = new Series[areas.Length][];
            for (int i = 0; i < areas.Length; i++)
                areaSeries[i] = aa[i] == null ? new Series[0] : aa[i].ToArray();
        }

        /// <summary>
        /// Draw the chart to an image. Slower than <see cref="BaseChart">BaseChart's</see> implementation,
        /// but renders images that include all visible series.  Do NOT assume that the height and width are same as
        /// that of the components <see cref="Size">Size</see>.
        /// </summary>
        /// <returns>Bitmap.</returns>
        public override Bitmap CaptureImage()
        {
            // The cells are drawn over the frame image, offset by the panel's position relative to
            // the frame chart, so scrolled-off cells also appear.
            Bitmap b = DundasUtil.SaveAsImage(chart);
            using (Bitmap fg = DundasUtil.SaveAsImage(gridChart))
            using (Graphics g = Graphics.FromImage(b))
                g.DrawImageUnscaled(fg, DrawUtil.Subtract(gridPanel.Location, chart.Location));
            return b;
        }

        protected override bool ShouldMouseChangeChart(ChartMouseEventArgs e)
        {
            // Prevent changing cursor from y-axis selector's drag-and-drop.
            int px = PointToClient(MousePosition).X;
            // Clicks at or left of the y-measure selector's right edge do not move the cursor.
            return base.ShouldMouseChangeChart(e) && (yMeasSelector == null || yMeasSelector.Right < px);
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            // Layout is skipped while hidden; the next visible layout brings the panel up to date.
            if (!Visible) return;

            // layout the parent container
            base.OnLayout(e);

            UpdatePanel();
        }
        
        protected override void OnMouseClick(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && (ModifierKeys & Keys.Control) != Keys.None)
                ToggleControlPanel();
            else
                base.OnMouseClick(e);
        }
        
        private void HandleModeChanged(object sender, EventArgs e)
        {
            // The handlers are detached for the whole mode change so the value writes below do not
            // come back through HandleRowsChanged or HandleColsChanged.
            beginUpdateRowColNumerics();
            rowsBox.Enabled = colsBox.Enabled = Mode == GridMode.Custom;
            if (Mode == GridMode.Custom) {
                setMinimumRowColSizeToFit();
                UpdateGrid();
                rowsBox.Focus();
            }else
                gridChart.Focus();

            // always keep rows and columns nums reset
            if (Mode == GridMode.SingleCol)
                colsBox.Value = (cols = 1);
            else if (this.Mode == GridMode.SingleRow)
                rowsBox.Value = (rows = 1);

            // The single dimension is at least the number of groups, keeps any larger grid size,
            // and is at most 20.
            if (Mode == GridMode.SingleCol)
                rowsBox.Value = (rows = MathUtil.Clamp(GridSize, NumSampleGroups, (int)rowsBox.Maximum));
            else if (Mode == GridMode.SingleRow)
                colsBox.Value = (cols = MathUtil.Clamp(GridSize, NumSampleGroups, (int)colsBox.Maximum));
            endUpdateRowColNumerics();
            UpdateLayout();
        }

        private void setMinimumRowColSizeToFit()
        {
            cols = 1;
            rows = NumSampleGroups;
            colsBox.Value = cols;
            rowsBox.Value = rows;
        }

        private void HandleRowsChanged(object sender, EventArgs e)
        {
            if (rowsBox.Value != rows || colsBox.Value != cols)
            {
                beginUpdateRowColNumerics();
                // Rows never exceed the group count, and columns are the ceiling that still fits
                // every group. Example: 7 groups and 3 rows give 3 columns.
                rows = (int)Math.Min(rowsBox.Value, NumSampleGroups);
                cols = NumSampleGroups / rows + (NumSampleGroups % rows == 0 ? 0 : 1);
                UpdateGrid();
                UpdateLayout();
                endUpdateRowColNumerics();
            }
        }

        private void HandleColsChanged(object sender, EventArgs e)
        {
            if (rowsBox.Value != rows || colsBox.Value != cols)
            {
                beginUpdateRowColNumerics();
                // Same rule as for rows, with the roles of rows and columns swapped.
                cols = (int)Math.Min(colsBox.Value, NumSampleGroups);
                rows = NumSampleGroups / cols + (NumSampleGroups % cols == 0 ? 0 : 1);
                UpdateGrid();
                UpdateLayout();
                endUpdateRowColNumerics();
            }
        }
        /// <summary>
        /// Always paired with endUpdateRowColNumerics; an unpaired call would add the handlers
        /// twice or leave them off.
        /// </summary>
        private void beginUpdateRowColNumerics()
        {
            rowsBox.ValueChanged -= HandleRowsChanged;
            colsBox.ValueChanged -= HandleColsChanged;
        }
        private void endUpdateRowColNumerics()
        {
            rowsBox.ValueChanged += HandleRowsChanged;
            colsBox.ValueChanged += HandleColsChanged;
        }

        /// <summary>
        /// Gets a value indicating whether this instance can zoom.
        /// </summary>
        /// <value><c>true</c> if this instance can zoom; otherwise, <c>false</c>.</value>
        public override bool CanZoom
        {
            get
            {
                // zooming does not yet operate on each chart individually
                return false;
            }
        }
    }
}
