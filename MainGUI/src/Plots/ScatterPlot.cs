/*
 * Plots one measurement against another as colored point markers, one chart series per group, and
 * keeps the chart in step with selections and gating rules shared across the frame. PopulateSeries
 * pads series that have no usable X values, lets the base class chart them, then tags each point
 * with its object id, reapplies user-assigned colors by that id, enlarges the markers and
 * reselects the linked samples. Selection moves chosen points to the end of their series so they
 * draw over the rest, while the idOffsets and ptOffsets maps are kept as inverses of each other.
 * Gating limits arrive through the frame's gating rule linker and are drawn as lines after the
 * chart paints. A mouse drag that starts on a limit line moves that limit, and the new range is
 * sent back through the linker. The context menu can lock either axis to its current bounds, reset
 * the axes, or clear the assigned colors.
 */
namespace ValbeVio.MainGUI.Plots
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using Dundas.Charting.WinControl;
    using ValbeVio.MainGUI.Utility;
    using DravoNia.Imaging;
    using DravoNia.Modeling;
    using DravoNia.Modeling.Documentation;
    using DravoNia.Utility;
    using Axis = Dundas.Charting.WinControl.Axis;

    /// <summary>
    /// Represents a ScatterPlot.
    /// </summary>
    [DocumentationAttribute("Dot Plot", Category = "Charts",
    Summary = "===Colored Data Markers===\r\n" +
    "\r\n" +
    "Dot Plot data point markers may be assigned unique colors to aid in visual tracking. The markers will retain their colors for all T frames, and when the axis measurements are changed.\r\n" +
    "\r\n" +
    "[[File:DotPlotColorsAxisChange.png]]\r\n",
    Actions = "===Changing Data Marker Colors===\r\n" +
    "To change data marker colors, select the data points to be given a color. Click the color picker icon [[File:Icon_ChartColorPicker.png]] in the upper right of the chart area. Then select a color from the color picker dropdown.\r\n" +
    "\r\n" +
    "[[File:DotPlotColorAssignPart1.png]]\r\n" +
    "\r\n" +
    "The selected points will still have the red selection border around them. To clearly see the color difference, deselect the points by dragging in an empty space.\r\n" +
    "\r\n" +
    "[[File:DotPlotColorAssignPart2.png]]\r\n",
    Misc = "")]
    [Spec(84)]
    [Spec(85)]
    [Spec(86)]
    public class ScatterPlot : GVPlot
    {
        /// <summary>
        /// Context menu item text used to lock the X axis.
        /// </summary>
        protected const string ItemTextLockX = "Lock X axis";

        /// <summary>
        /// Context menu item text used to lock the Y axis.
        /// </summary>
        protected const string ItemTextLockY = "Lock Y axis";

        /// <summary>
        /// Context menu item text used to reset X and Y axes bounds.
        /// </summary>
        protected const string ItemTextResetAxesBounds = "Reset axes";
        protected const string ItemTextAssignColor = "Assign color...";
        /// <summary>
        /// This text is also the item's Name, which is how UpdateColoringMenuItems finds the item
        /// to enable or disable it.
        /// </summary>
        protected const string ItemTextResetColors = "Reset colors";

        /// <summary>
        /// Point attribute holding the point's assigned color as a decimal ARGB integer string;
        /// ApplyPointColors reads it back when a point is deselected.
        /// </summary>
        private const string POINT_ATTRIBUTE_COLOR = "baseColor";
        /// <summary>
        /// Point attribute holding the point's object id as a string; it is the key into
        /// pointColors, so colors follow the object rather than the point's position in the series.
        /// </summary>
        private const string POINT_ATTRIBUTE_ID = "id";

        /// <summary>
        /// Display mode and value of each of the four gating limits, with values in axis data
        /// units. Hide means the limit is neither drawn nor hit-tested, so its value is ignored.
        /// </summary>
        private LimitDisplayType xLowerLimitType;
        private double xLowerLimit;
        private LimitDisplayType xUpperLimitType;
        private double xUpperLimit;
        private LimitDisplayType yLowerLimitType;
        private double yLowerLimit;
        private LimitDisplayType yUpperLimitType;
        private double yUpperLimit;
        /// <summary>
        /// Which limit line the current mouse drag started on. While it is not None, base
        /// mouse-move handling is skipped and OnChartMouseUp moves that limit instead of ending a
        /// selection.
        /// </summary>
        private LimitHitTestType limitHitType = LimitHitTestType.None;
        /// <summary>
        /// Maps an object id string to its assigned ARGB string. It outlives repopulation, so
        /// colors survive Z/T changes and measure changes, and it is emptied only by
        /// resetPointColors.
        /// </summary>
        private Dictionary<string, string> pointColors = new Dictionary<string, string>();
        /// <summary>
        /// Becomes true once this plot has subscribed to the frame's gating rule linker, which
        /// keeps the subscription to one even though the setup is retried on every populate.
        /// </summary>
        private bool gatingRuleLinkingReady = false;

        /// <summary>
        /// Sets point-chart defaults, enables rectangle selection and builds the context menu. The
        /// chart tooltip and post-paint events are wired here, so tooltips and limit lines work
        /// from the first paint.
        /// </summary>
        public ScatterPlot()
        {
            Text = "Dot Plot - ";

            // Setup the series
            defaultSeriesProperties.ChartType = "Point";
            defaultSeriesProperties.MarkerStyle = MarkerStyle.Circle;
            defaultSeriesProperties.MarkerSize = 4;

            // Set axes properties
            CursorEffect = CursorEffects.None;
            rectSelector.Enabled = true;

            // Setup measurements and axes
            xMeasurementSelection = MeasurementsAllowed.Single;
            yMeasurementSelection = MeasurementsAllowed.Single;
            // Turns on major grid lines, tick marks and labels on each of the first four axes of
            // the chart area.
            for (int i = 0; i < 4; ++i)
            {
                Axis axis = area.Axes[i];
                axis.MajorGrid.Enabled = true;
                axis.MajorTickMark.Enabled = true;
                axis.LabelStyle.Enabled = true;
            }

            // Setup context menu
            contextMenu = new ContextMenuStrip();
            contextMenu.ShowCheckMargin = true;
            contextMenu.ShowImageMargin = false;
            contextMenu.AutoClose = true;
            contextMenu.Opacity = .8;
            // The fourth argument is the item Name; ShowContextMenu looks up the lock items
            // through Items[name] with these same strings.
            contextMenu.Items.Add(new ToolStripMenuItem(ItemTextLockX, null, HandleXLockChanged, ItemTextLockX));
            contextMenu.Items.Add(new ToolStripMenuItem(ItemTextLockY, null, HandleYLockChanged, ItemTextLockY));
            contextMenu.Items.Add(new ToolStripMenuItem(ItemTextResetAxesBounds, null, (o, e) => ClearCustomBounds(), ItemTextResetAxesBounds));
            contextMenu.Items.Add(new ToolStripMenuItem(ItemTextResetColors, null, HandleResetColorsItemClick, ItemTextResetColors));

            // Tooltips are built on demand from the hit-test result, and the gating limit lines
            // are drawn on top of the finished chart after each paint.
            Chart.GetToolTipText += HandleGetToolTipText;
            Chart.PostPaint += HandleChartPostPaint;
        }

        /// <summary>
        /// Overide TurnOffGVMode and restore samples to selected groups.
        /// </summary>
        public override void TurnOffGVMode()
        {
            // Leaving GV mode makes the plot show the groups currently selected in the frame's
            // data control again. When the control is not hosted in a form, FindForm gives null
            // and the plot keeps its current data.
            base.TurnOffGVMode();
            MainGUI.Views.Imaging.RecognitionFrame rangeFrame = (MainGUI.Views.Imaging.RecognitionFrame)this.FindForm();
            if (rangeFrame == null)
                return;
            object[] list;
            int[][] selectedGroupSamples;
            rangeFrame.DataControl.GetSelectedGroups(out list, out selectedGroupSamples);
            Repopulate(selectedGroupSamples);
        }

        /// <summary>
        /// Overide TurnOnGVMode and restores chart on toggle button.
        /// </summary>
        public override void TurnOnGVMode()
        {
            base.TurnOnGVMode();
            // Sets this chart type's toggle button on the active recognition frame to its on
            // state.
            MainForm.Instance.ActiveRecognitionFrame.Charts.ToggleButtonForChartType(GetType(), true);

            MainGUI.Views.Imaging.RecognitionFrame rangeFrame = (MainGUI.Views.Imaging.RecognitionFrame)this.FindForm();
            // Only in group view is the data replaced. All linked selected samples are then placed
            // in one group, so the plot shows a single series.
            if (rangeFrame != null && rangeFrame.CurrentViewMode == ViewMode.GroupView)
            {
                int[][] selectedGroupSamples = new int[1][];
                selectedGroupSamples[0] = DataLinker.Instance.GetSelectedSamples();
                Repopulate(selectedGroupSamples);
            }
        }

        protected void InitializeGatingRuleLinker()
        {
            // A plot can be populated before it is placed on a frame, when FindForm still returns
            // null. The flag then stays false and the next PopulateSeries tries again.
            if (!gatingRuleLinkingReady)
            {
                var frame = this.FindForm() as MainGUI.Views.Imaging.RecognitionFrame;
                if (frame != null && frame.gatingRuleLinker != null)
                {
                    frame.gatingRuleLinker.GatingRuleChanged += HandleGatingRuleChanged;
                    gatingRuleLinkingReady = true;
                    // Replays the last rule the linker raised, so a plot that subscribes after a
                    // rule change still shows the current limits.
                    if (frame.gatingRuleLinker.LastGatingRuleChangedEvent != null)
                    {
                        UpdateGatingRule(frame.gatingRuleLinker.LastGatingRuleChangedEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Populates data series
        /// </summary>
        /// <param name="xData"></param>
        /// <param name="yData"></param>
        /// <param name="series"></param>
        protected override void PopulateSeries(double[][] xData, double[][] yData, Series[] series)
        {
            // Make sure the xs and ys have the same shape.
            if (ArrayUtil.IsNullOrEmpty(xData) || ArrayUtil.IsNullOrEmpty(yData))
                return;
            // Each X array pairs with the Y array at the same index, one pair per group, so the
            // outer lengths must match. The inner lengths are not compared here.
            if (xData.Length != yData.Length)
            {
                throw new ArgumentException("X data does not match Y data.");
            }
            // Runs on every populate so the linker subscription is made as soon as the plot sits
            // on a frame that has a linker.
            InitializeGatingRuleLinker();

            // A full data plot can't handle empty series.
            // This is the trick to make sure that each series has at least 1 point with non-zero X and Y values.
            bool[] nonEmpty = new bool[xData.Length];
            for (int j = 0; j < xData.Length; ++j)
            {
                bool ynan = Array.TrueForAll(yData[j], num => Double.IsNaN(num));
                for (int i = 0; i < xData[j].Length; ++i)
                {
                    if (xData[j][i] != 0 && !Double.IsNaN(xData[j][i]))
                    {
                        nonEmpty[j] = true;
                        break;
                    }
                }
                // The input arrays are changed in place, so the caller's data carries the padding
                // afterwards. Example: X {0, NaN, 0} becomes {Epsilon, NaN, Epsilon}, and Y {NaN,
                // NaN, NaN} becomes {0, NaN, NaN}, which gives the series one plottable point.
                if (!nonEmpty[j])
                {
                    for (int i = 0; i < xData[j].Length; ++i)
                    {
                        if (xData[j][i] == 0)
                            xData[j][i] = Double.Epsilon;
                    }
                    // Only the first Y is set to 0, and only when all of them were NaN. That is
                    // enough for the point to be plotted at a real value.
                    if (ynan && !ArrayUtil.IsNullOrEmpty(yData[j]))
                        yData[j][0] = 0;
                }
            }

            base.PopulateSeries(xData, yData, series);

            // The legend tooltip carries EmptySeriesTag for padded series. HandleGetToolTipText
            // checks for it and reports X as 0 instead of Epsilon.
            if (chart.Series.Count == xData.Length)               // Only update the selection after successfully refreshing the chart
            {
                for (int i = 0; i < xData.Length; ++i)
                {
                    chart.Series[i].ToolTip = "";
                    chart.Series[i].LegendToolTip = nonEmpty[i] ? "" : EmptySeriesTag;
                    // Legend text is taken from the groups only when there is exactly one group
                    // per series, so a mismatch leaves the base legend text in place.
                    if (groups != null && groups.Length == xData.Length)
                        chart.Series[i].LegendText = groups[i].ToString();
                }
            }
            // Checks only the first series. When it has no points, the id, color and selection
            // steps below are skipped.
            if (chart.Series.Count == 0 || chart.Series[0].Points.Count == 0) return;

            // Order matters: RestorePointColors finds colors by the id attribute, so ids must be
            // assigned first. selectFocusedPt comes last so that BringToFront reorders points that
            // already carry their final colors.
            AssignObjectIDs();
            RestorePointColors();
            // Marker size is one more than the first point's current size; a first point of size 4
            // makes every point size 5.
            SetDataMarkerSize(chart.Series[0].Points[0].MarkerSize + 1);
            selectFocusedPt();
        }

        /// <summary>
        /// Displays custom context menu.
        /// </summary>
        /// <param name="loc">Position of context menu.</param>
        /// <returns>Context menu.</returns>
        protected override ContextMenuStrip ShowContextMenu(System.Drawing.Point loc)
        {
            // Check the axis locks
            ((ToolStripMenuItem)contextMenu.Items[ItemTextLockX]).Checked = customBounds[0] != null && !double.IsNaN(customBounds[0].Min) && !double.IsNaN(customBounds[0].Max);
            ((ToolStripMenuItem)contextMenu.Items[ItemTextLockY]).Checked = customBounds[1] != null && !double.IsNaN(customBounds[1].Min) && !double.IsNaN(customBounds[1].Max);

            return base.ShowContextMenu(loc);
        }

        /// <summary>
        /// Removes specified samples from displayed data set.
        /// </summary>
        /// <param name="samples">Sample to remove.</param>
        protected override void remove(IList<int> samples)
        {
            // Rebuilds the plot without the given sample ids, keeping the same groups, series
            // objects, Z, T and X/Y measures. Example: group ids {5, 7, 9} with samples {7}
            // becomes {5, 9}.
            if (IsEmpty)
                return;

            int groupsCount = this.ids.Length;

            int[][] idList = new int[groupsCount][];
            Series[] seriesList = new Series[groupsCount];

            // One ArrayList is reused for each group and cleared at the start of each pass.
            ArrayList list = new ArrayList();

            for (int i = 0; i < groupsCount; i++)
            {
                list.Clear();
                for (int j = 0; j < this.ids[i].Length; j++)
                {
                    // IList.IndexOf is a linear search, so the cost grows with the number of
                    // displayed ids times the number of removed samples.
                    if (samples.IndexOf(this.ids[i][j]) == -1)
                    {
                        list.Add(this.ids[i][j]);
                    }
                }
                idList[i] = (int[])list.ToArray(typeof(int));
                // Assumes chart.Series has at least one series per group in ids.
                seriesList[i] = chart.Series[i];
            }

            Populate(Z, T, idList, groups, seriesList,
                new Measure[] { XMeasure, YMeasure });
        }

        /// <summary>
        /// Sets datapoint selection state.
        /// </summary>
        /// <param name="points">Datapoints</param>
        /// <param name="selected">Selection state</param>
        internal override void SetSelection(DataPointInfo[] points, bool selected, bool notify)
        {
            base.SetSelection(points, selected, notify);
            // Selected points are moved to the end of their series so they are drawn over
            // unselected ones. Deselected points get back the color stored in their color
            // attribute.
            if (selected)
                BringToFront(points);
            else
                ApplyPointColors(points);
            // Runs after every selection change so the reset-colors item reflects the current
            // color map.
            UpdateColoringMenuItems();
        }

        private void UpdateColoringMenuItems()
        {
            // Reset colors is enabled only while at least one object has an assigned color.
            FormsUtil.Find(contextMenu, ItemTextResetColors).Enabled = pointColors.Count > 0;
        }

        /// <summary>
        /// Moves the given points to the end of their series, keeping their relative order.
        /// idOffsets[s][pos] gives the index into ids[s] for a displayed position, and
        /// ptOffsets[s][index] gives the position back, so both maps are rewritten as points move.
        /// </summary>
        private void BringToFront(DataPointInfo[] points)
        {
            if (ArrayUtil.IsNullOrEmpty(points))
                return;

            List<int>[] indexesByGroup = GetIndexesByGroup(points);

            for (int serie = 0; serie < indexesByGroup.Length; serie++)
            {
                List<int> indexes = indexesByGroup[serie];
                if (indexes.Count < 1)
                    continue;

                DataPointCollection dtp = chart.Series[serie].Points;

                // Positions are sorted so the gaps between selected points can be walked in order.
                // dtp.Count is appended as a sentinel that ends the last gap.
                indexes.Sort();
                int len = indexes.Count;
                indexes.Add(dtp.Count);

                // This local holds indexes into ids[serie] for the selected points, not object
                // ids, and hides the field of the same name inside this method.
                int[] ids = new int[len];
                int offset_offset = indexes[0];
                int pt;
                // Saves each selected point's id index. Each unselected point after the pt-th
                // selected one shifts left by pt+1, the number of selected points before it.
                // Example: 5 points with {1, 3} selected: the point at 2 moves to 1, and the point
                // at 4 moves to 2.
                for (pt = 0; pt < len; pt++)
                {
                    ids[pt] = idOffsets[serie][offset_offset++];
                    for (; offset_offset < indexes[pt + 1]; offset_offset++)
                        UpdateOffsets(serie, offset_offset - (pt + 1), idOffsets[serie][offset_offset]);
                }

                // Selected points take the last len positions, in sorted order; in the example
                // they get positions 3 and 4.
                offset_offset = dtp.Count - len;

                for (pt = 0; pt < len; pt++)
                {
                    UpdateOffsets(serie, offset_offset, ids[pt]);
                    // Each earlier removal shifts later points left by one, so the pt-th selected
                    // point is found at indexes[pt] - pt. In the example, the point first at 3 is
                    // taken from index 2 on the second pass, which gives the order p0, p2, p4, p1,
                    // p3.
                    DataPoint pt2 = dtp[indexes[pt] - pt];
                    dtp.RemoveAt(indexes[pt] - pt);
                    dtp.Add(pt2);
                    offset_offset++;
                }
            }
        }

        /// <summary>
        /// Writes both directions of the position and id-index mapping for one series, so the two
        /// maps stay inverse.
        /// </summary>
        private void UpdateOffsets(int serie, int pt, int id)
        {
            ptOffsets[serie][id] = pt;
            idOffsets[serie][pt] = id;
        }

        /// <summary>
        /// Groups the displayed positions of the given points by series. Entries with an
        /// out-of-range series or position are dropped, as are points whose two maps disagree
        /// (ptOffsets[s][idOffsets[s][p]] != p), so point infos from an earlier layout do not move
        /// the wrong point.
        /// </summary>
        private List<int>[] GetIndexesByGroup(DataPointInfo[] points)
        {
            List<int>[] result = new List<int>[ids.Length];
            for (int i = 0; i < result.Length; i++)
                result[i] = new List<int>(ids[i].Length);

            for (int i = 0; i < points.Length; i++)
            {
                int index = points[i].SeriesIndex;
                int point = points[i].Index;
                if (index < 0 || index >= result.Length || point < 0 || point >= idOffsets[index].Length)
                    continue;
                int group_i = idOffsets[index][point];
                if (group_i < 0 || group_i >= ptOffsets[index].Length || ptOffsets[index][group_i] != point)
                    continue;

                result[index].Add(point);
            }

            return result;
        }

        /// <summary>
        /// Switches to new Z position.
        /// </summary>
        /// <param name="z">New Z position.</param>
        /// <param name="t">New T position.</param>
        /// <returns>True if new Z and T were set.</returns>
        protected override bool SetZTCore(int z, int t)
        {
            bool result = base.SetZTCore(z, t);
            // The color map is kept across a Z/T change, so only the menu state needs refreshing.
            if (result)
                UpdateColoringMenuItems();
            return result;
        }

        /// <summary>
        /// Assigns the object id attribute to each point.
        /// </summary>
        private void AssignObjectIDs()
        {
            // Stores the object id of each point as ids[i][idOffsets[i][j]]. It needs idOffsets to
            // cover every displayed position of each series.
            for (int i = 0; i < chart.Series.Count; i++)
            {
                for (int j = 0; j < chart.Series[i].Points.Count; j++)
                {
                    chart.Series[i].Points[j].SetAttribute(POINT_ATTRIBUTE_ID, ids[i][idOffsets[i][j]].ToString());
                }
            }
        }

        /// <summary>
        /// Sets the marker size of each point and also resets each point's marker style to the
        /// series default.
        /// </summary>
        public virtual void SetDataMarkerSize(int size)
        {
            for (int i = 0; i < chart.Series.Count; i++)
            {
                for (int j = 0; j < chart.Series[i].Points.Count; j++)
                {
                    chart.Series[i].Points[j].MarkerStyle = defaultSeriesProperties.MarkerStyle;
                    chart.Series[i].Points[j].MarkerSize = size;
                }
            }
        }

        /// <summary>
        /// Gives the chosen color to each currently selected point through AddPointColor.
        /// </summary>
        public virtual void AssignColorToSelected(Color color)
        {
            DataPointInfo[] sel = SelectedPoints;
            foreach (var p in sel)
            {
                AddPointColor(p.DataPoint, color);
            }
        }

        protected virtual void AddPointColor(DataPoint point, Color color)
        {
            // An id that already has a color keeps it, so a new color takes effect only after
            // Reset colors. The color is stored as a decimal ARGB integer: opaque red gives
            // "-65536".
            string key = point.GetAttribute(POINT_ATTRIBUTE_ID);
            if (pointColors.ContainsKey(key))
                return;
            point.Color = color;
            point.SetAttribute(POINT_ATTRIBUTE_COLOR, color.ToArgb().ToString());
            pointColors.Add(key, color.ToArgb().ToString());
        }

        /// <summary>
        /// Reapplies stored colors to newly populated points by matching their id attribute. It
        /// does nothing when nothing has been assigned, and it relies on AssignObjectIDs having run
        /// first.
        /// </summary>
        protected virtual void RestorePointColors()
        {
            if (chart == null || ArrayUtil.IsNullOrEmpty(chart.Series) || pointColors.Count == 0)
                return;
            for (int i = 0; i < chart.Series.Count; i++)
            {
                for (int j = 0; j < chart.Series[i].Points.Count; j++)
                {
                    string key = chart.Series[i].Points[j].GetAttribute(POINT_ATTRIBUTE_ID);
                    string colorValue;
                    if (pointColors.TryGetValue(key, out colorValue))
                    {
                        chart.Series[i].Points[j].SetAttribute(POINT_ATTRIBUTE_COLOR, colorValue);
                        // Parses the decimal ARGB string written by AddPointColor; a value that is
                        // not a valid integer makes Int32.Parse throw.
                        chart.Series[i].Points[j].Color = Color.FromArgb(Int32.Parse(colorValue));
                    }
                }
            }
        }

        /// <summary>
        /// Points without a color attribute are left as they are; points with one get that color
        /// back.
        /// </summary>
        protected virtual void ApplyPointColors(DataPointInfo[] points)
        {
            for (int i = 0; i < points.Length; i++)
            {
                if (points[i].DataPoint.IsAttributeSet(POINT_ATTRIBUTE_COLOR))
                {
                    points[i].DataPoint.Color = Color.FromArgb(Int32.Parse(points[i].DataPoint.GetAttribute(POINT_ATTRIBUTE_COLOR)));
                }
            }
        }

        /// <summary>
        /// Selects focused point.
        /// </summary>
        private void selectFocusedPt()
        {
            // Maps the linked samples to chart points, clears the current selection and selects
            // those points. Passing false for notify keeps this update from being broadcast as a
            // new selection.
            DataPointInfo[] focusedDataPoints = GetPoints(GVSelectedSamples);
            ClearSelection();
            SetSelection(focusedDataPoints, true, false);
        }

        public override void ResetZoom()
        {
            // Resetting the zoom also drops all assigned colors, and the plot is repopulated when
            // any existed.
            base.ResetZoom();
            resetPointColors();
        }

        /// <summary>
        /// Override: Gets called when ever a selection is made by dragging the mouse
        /// </summary>
        /// <param name="sender">Object that raised the event</param>
        /// <param name="e">Extra information about the event</param>
        protected override void HandleRectSelectionMade(object sender, SelectionEventArgs e)
        {
            try
            {
                // Both cursors take the dragged rectangle in pixels, from its top-left corner to
                // its bottom-right corner.
                PointF to = new PointF(e.SelectionRect.Right, e.SelectionRect.Bottom);
                CursorX.SetSelectionPixelPosition(e.SelectionRect.Location, to, true);
                CursorY.SetSelectionPixelPosition(e.SelectionRect.Location, to, true);

                if (isInChartRegion())
                {
                    // Selection mode is zoom off, or zoom and selection both on; it raises
                    // RegionSelected with the axis labels and cursors. With zoom on and selection
                    // off, the rectangle becomes the new zoom.
                    if (!zoomEnabled || (zoomEnabled && selectionEnabled))
                    {
                        // Fire a custom event informing of the regional selection
                        //
                        OnRegionSelected(new RegionSelectedArgs(XLabel, CursorX, YLabel, CursorY));
                    }
                    else if (zoomEnabled && !selectionEnabled)
                    {
                        // In Zoom mode, therefore zoom onto the selected rectangle
                        setZoom();
                    }
                }

                if (ClearCursorAfterSelection)
                    ClearCursor();

            }
            catch (Exception ex)
            {
                // Exceptions while handling the rectangle are written to the debug log and not
                // passed on.
                Plot.Msg.Debug(ex);
            }
        }
        private void resetPointColors()
        {
            // Repopulating only when something was cleared avoids a redraw when there are no
            // colors. The new points then get no stored color because the map is empty.
            if (pointColors.Count > 0)
            {
                pointColors.Clear();
                Repopulate();
            }
        }

        private void HandleResetColorsItemClick(object sender, EventArgs e)
        {
            resetPointColors();
        }

        /// <summary>
        /// Overridden: Primary interface to define how a plot is to respond to changes in sample selection.
        /// Look for new samples, to select, to clear, and to highlight from IGVDataLinkBroadcaster event.
        /// </summary>
        /// <param name="sender">IGVDataLinkBroadcaster implementor.  Should be the calling plot.</param>
        /// <param name="arg">Contains selected/clear/highlight sample lists.</param>
        public override void HandleGVModelSelectionChanged(object sender, DataLinkEventArgs arg)
        {
            // Ignores updates while GV link listening is off, updates from senders that are not
            // broadcasters, and this plot's own broadcasts, which stops a selection from echoing
            // back.
            if (!GVModeLinkListeningEnabled)
                return;
            IGVDataLinkBroadcaster broadcast = sender as IGVDataLinkBroadcaster;

            if (broadcast == null || broadcast == this)
                return;
            GVSelectedSamples = broadcast.GVSelectedSamples;
            // A null sample list leaves the current selection unchanged.
            if (GVSelectedSamples != null)
                selectFocusedPt();
        }

        /// <summary>
        /// Changes availability of alternate axes based on whether the axis is locked.
        /// </summary>
        /// <param name="sender">Object that fired the event.</param>
        /// <param name="e">Associated event arguments.</param>
        protected void HandleXLockChanged(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            if (item == null)
                return;
            // The check state is toggled here by hand. Checking freezes the current X minimum,
            // maximum and label interval as custom bounds, and does not redraw because the axis
            // already shows those bounds.
            item.Checked = !item.Checked;
            if (item.Checked)
            {
                this.customBounds[0] = new Range<double>(AxisX.Minimum, AxisX.Maximum, AxisX.LabelStyle.Interval);
            }
            else
            {
                // Unlocking removes the custom bound, then recomputes the axes and redraws, so X
                // follows the data again.
                this.customBounds[0] = null;
                UpdateAxes();
                TryRefresh();
            }
        }

        /// <summary>
        /// Changes availability of alternate axes based on whether the axis is locked.
        /// </summary>
        /// <param name="sender">Object that fired the event.</param>
        /// <param name="e">Associated event arguments.</param>
        protected void HandleYLockChanged(object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            if (item == null)
                return;
            // Same as the X lock, using customBounds[1] and the Y axis.
            item.Checked = !item.Checked;
            if (item.Checked)
            {
                this.customBounds[1] = new Range<double>(AxisY.Minimum, AxisY.Maximum, AxisY.LabelStyle.Interval);
            }
            else
            {
                this.customBounds[1] = null;
                UpdateAxes();
                TryRefresh();
            }
        }

        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // A cross cursor shows only over the plotting area while no mouse button is pressed;
            // elsewhere or during a drag the default cursor is used. Comparing first avoids
            // setting the same cursor on every move.
            HitTestResult result = this.chart.HitTest(e.X, e.Y, ChartElementType.PlottingArea);

            if (result.ChartElementType == ChartElementType.PlottingArea && e.Button == System.Windows.Forms.MouseButtons.None)
            {
                if (this.Cursor != System.Windows.Forms.Cursors.Cross)
                    this.Cursor = System.Windows.Forms.Cursors.Cross;
            }
            else
            {
                if (this.Cursor != System.Windows.Forms.Cursors.Default)
                    this.Cursor = System.Windows.Forms.Cursors.Default;
            }
        }

        //===================================================
        // Gating limits drawing & mouse drag to adjust limits
        //===================================================
        protected LimitHitTestType HitTestLimits(ChartMouseEventArgs e)
        {
            // Returns the shown limit line within 3 pixels of the pointer, and only while the
            // pointer is inside the visible axis ranges. Limits are checked in the order X lower,
            // X upper, Y lower, Y upper, and the first match wins. Any exception gives None.
            ChartArea area = e.HTR.ChartArea;
            if (area == null || IsEmpty)
                return LimitHitTestType.None;

            try
            {
                double viewMinX = area.AxisX.View.GetViewMinimum();
                double viewMaxX = area.AxisX.View.GetViewMaximum();
                double viewMinY = area.AxisY.View.GetViewMinimum();
                double viewMaxY = area.AxisY.View.GetViewMaximum();

                double mousePosX = area.AxisX.PixelPositionToValue(e.X);
                double mousePosY = area.AxisY.PixelPositionToValue(e.Y);

                if ((mousePosX >= viewMinX) && (mousePosX <= viewMaxX) && (mousePosY >= viewMinY) && (mousePosY <= viewMaxY))
                {
                    //Find x control limit location (lower)
                    if (this.xLowerLimitType != LimitDisplayType.Hide)
                    {
                        double pos = area.AxisX.ValueToPixelPosition(this.xLowerLimit);
                        double checkDist = e.X - pos;
                        // The window is strict: with the line at pixel 100, pointers at 98 to 102
                        // hit it and pointer 103 does not.
                        if (checkDist > -3.0 && checkDist < 3.0)
                        {
                            return LimitHitTestType.xLowerLimit;
                        }
                    }

                    //Find x control limit location (upper)
                    if (this.xUpperLimitType != LimitDisplayType.Hide)
                    {
                        double pos = area.AxisX.ValueToPixelPosition(this.xUpperLimit);
                        double checkDist = e.X - pos;
                        if (checkDist > -3.0 && checkDist < 3.0)
                        {
                            return LimitHitTestType.xUpperLimit;
                        }
                    }

                    //Find y control limit location (lower)
                    if (this.yLowerLimitType != LimitDisplayType.Hide)
                    {
                        double pos = area.AxisY.ValueToPixelPosition(this.yLowerLimit);
                        double checkDist = e.Y - pos;
                        if (checkDist > -3.0 && checkDist < 3.0)
                        {
                            return LimitHitTestType.yLowerLimit;
                        }
                    }

                    //Find y control limit location (upper)
                    if (this.yUpperLimitType != LimitDisplayType.Hide)
                    {
                        double pos = area.AxisY.ValueToPixelPosition(this.yUpperLimit);
                        double checkDist = e.Y - pos;
                        if (checkDist > -3.0 && checkDist < 3.0)
                        {
                            return LimitHitTestType.yUpperLimit;
                        }
                    }
                }
            }
            catch
            {
                return LimitHitTestType.None;
            }

            return LimitHitTestType.None;
        }

        protected override void OnChartMouseMove(ChartMouseEventArgs e)
        {
            // While a limit is being dragged, base mouse-move handling is skipped for the whole
            // drag.
            if (this.limitHitType != LimitHitTestType.None)
            {
                //Don't do anything
            }
            else
            {
                base.OnChartMouseMove(e);
            }
        }

        protected override void OnChartMouseDown(ChartMouseEventArgs e)
        {
            // A press on a limit line starts a limit drag and turns rubber-band selection off, so
            // the drag does not also draw a selection rectangle.
            LimitHitTestType hitType = HitTestLimits(e);

            if (hitType == LimitHitTestType.None)
            {
                //mouse pointer is not on a limit
                base.OnChartMouseDown(e);
            }
            else
            {
                //mouse pointer is on a limit
                limitHitType = hitType;
                EnableRubberbandSelection = false;
            }
        }

        protected override bool OnChartMouseUp(ChartMouseEventArgs e)
        {
            // The drop position becomes the new value of the limit being dragged, rounded to two
            // decimals and clamped to the visible range, which is also rounded to two decimals.
            // Afterwards the chart is redrawn and the resulting rule is sent to the frame's
            // linker.
            if (limitHitType != LimitHitTestType.None)
            {
                //MouseDown originated on limit
                ChartArea area = e.HTR.ChartArea;
                // With no chart area under the pointer, the drag ends and no limit changes.
                if (area == null)
                {
                    this.limitHitType = LimitHitTestType.None;
                    EnableRubberbandSelection = true;
                    return true;
                }
                double viewMinX = Math.Round(area.AxisX.View.GetViewMinimum(), 2);
                double viewMaxX = Math.Round(area.AxisX.View.GetViewMaximum(), 2);
                double viewMinY = Math.Round(area.AxisY.View.GetViewMinimum(), 2);
                double viewMaxY = Math.Round(area.AxisY.View.GetViewMaximum(), 2);

                double val = 0.0;
                switch (limitHitType)
                {
                    case LimitHitTestType.xLowerLimit:
                        val = Math.Round(area.AxisX.PixelPositionToValue(e.X), 2);
                        // A lower limit cannot pass a shown upper limit. Example: upper 10 and a
                        // drop at 12.345 rounds to 12.35 and is rejected, so the limit stays put.
                        // A drop at 3.456 with a view minimum of 5 becomes 5.
                        if (this.xUpperLimitType != LimitDisplayType.Hide && val > this.xUpperLimit)
                        {
                            //Do not allow lower limt to be greater than upper limit.
                            //Do Nothing
                        }
                        else
                        {
                            this.xLowerLimit = val;
                            if (this.xLowerLimit < viewMinX)
                                this.xLowerLimit = viewMinX;
                            if (this.xLowerLimit > viewMaxX)
                                this.xLowerLimit = viewMaxX;
                        }
                        break;

                    case LimitHitTestType.xUpperLimit:
                        val = Math.Round(area.AxisX.PixelPositionToValue(e.X), 2);
                        // An upper limit cannot go below a shown lower limit; otherwise the same
                        // rounding and clamping as for the lower limit applies.
                        if (this.xLowerLimitType != LimitDisplayType.Hide && val < this.xLowerLimit)
                        {
                            //Do not allow upper limit to be lower than lower limit.
                            //Do Nothing
                        }
                        else
                        {
                            this.xUpperLimit = val;
                            if (this.xUpperLimit < viewMinX)
                                this.xUpperLimit = viewMinX;
                            if (this.xUpperLimit > viewMaxX)
                                this.xUpperLimit = viewMaxX;
                        }
                        break;

                    case LimitHitTestType.yLowerLimit:
                        val = Math.Round(area.AxisY.PixelPositionToValue(e.Y), 2);
                        if (this.yUpperLimitType != LimitDisplayType.Hide && val > this.yUpperLimit)
                        {
                            //Do not allow lower limt to be greater than upper limit.
                            //Do Nothing
                        }
                        else
                        {
                            this.yLowerLimit = val;
                            if (this.yLowerLimit < viewMinY)
                                this.yLowerLimit = viewMinY;
                            if (this.yLowerLimit > viewMaxY)
                                this.yLowerLimit = viewMaxY;
                        }
                        break;

                    case LimitHitTestType.yUpperLimit:
                        val = Math.Round(area.AxisY.PixelPositionToValue(e.Y), 2);
                        if (this.yLowerLimitType != LimitDisplayType.Hide && val < this.yLowerLimit)
                        {
                            //Do not allow upper limit to be lower than lower limit.
                            //Do Nothing
                        }
                        else
                        {
                            this.yUpperLimit = val;
                            if (this.yUpperLimit < viewMinY)
                                this.yUpperLimit = viewMinY;
                            if (this.yUpperLimit > viewMaxY)
                                this.yUpperLimit = viewMaxY;
                        }
                        break;
                }

                this.limitHitType = LimitHitTestType.None;

                // Redraws with the moved limit before the linked parties are notified.
                UpdateAxes();
                TryRefresh();

                //Notify linking parties that the gating values changed
                GatingChangedEventArgs eArg = new GatingChangedEventArgs();
                if (this.xLowerLimitType != LimitDisplayType.Hide)
                {
                    eArg.XAxisRule = new GatingRuleEventArgs();
                    if (this.xUpperLimitType == LimitDisplayType.Hide)
                    {
                        eArg.XAxisRule.LowerLimit = xLowerLimit;
                        eArg.XAxisRule.UpperLimit = 0.0;
                        eArg.XAxisRule.MeasureName = XMeasure.Name;
                        eArg.XAxisRule.GatingType = MainGUI.Utility.GatingComparisonType.Equal;
                    }
                    else
                    {
                        eArg.XAxisRule.LowerLimit = xLowerLimit;
                        eArg.XAxisRule.UpperLimit = xUpperLimit;
                        eArg.XAxisRule.MeasureName = XMeasure.Name;
                        eArg.XAxisRule.GatingType = MainGUI.Utility.GatingComparisonType.Between;
                    }
                }
                if (this.yLowerLimitType != LimitDisplayType.Hide)
                {
                    eArg.YAxisRule = new GatingRuleEventArgs();
                    if (this.yUpperLimitType == LimitDisplayType.Hide)
                    {
                        eArg.YAxisRule.LowerLimit = yLowerLimit;
                        eArg.YAxisRule.UpperLimit = 0.0;
                        eArg.YAxisRule.MeasureName = YMeasure.Name;
                        eArg.YAxisRule.GatingType = MainGUI.Utility.GatingComparisonType.Equal;
                    }
                    else
                    {
                        eArg.YAxisRule.LowerLimit = yLowerLimit;
                        eArg.YAxisRule.UpperLimit = yUpperLimit;
                        eArg.YAxisRule.MeasureName = YMeasure.Name;
                        eArg.YAxisRule.GatingType = MainGUI.Utility.GatingComparisonType.Between;
                    }
                }
                var frame = this.FindForm() as MainGUI.Views.Imaging.RecognitionFrame;
                // This plot is passed as the sender; no notice is sent when the plot is not on a
                // frame with a linker.
                if (frame != null && frame.gatingRuleLinker != null)
                    frame.gatingRuleLinker.NotifyGatingRangeChanged(this, eArg);
            }
            else
            {
                //MouseDown originated outside limit
                base.OnChartMouseUp(e);
            }

            // Rubber-band selection is turned back on after any mouse-up, and true is returned in
            // both branches.
            EnableRubberbandSelection = true;

            return true;
        }

        //===================================================
        // Tooltip
        //===================================================
        protected void HandleGetToolTipText(object sender, ToolTipEventArgs e)
        {
            ChartArea area = e.HitTestResult.ChartArea;
            Series series = e.HitTestResult.Series;
            // No tooltip when there is no area, when over whitespace with whitespace tooltips
            // turned off, when over a tooltip element, or while any mouse button is pressed.
            if (area == null || ((series == null && !Settings.ShowChartTooltipInWhitespace) || e.HitTestResult.ChartElementType == ChartElementType.ToolTip || Control.MouseButtons != MouseButtons.None))
            {
                e.Text = "";
                return;
            }
            try
            {
                string name = "";
                double xValue;
                double yValue;

                // Values come from the point only when the index is valid and there is one series
                // per group. Otherwise they come from the pointer position through the axes.
                if (series != null && e.HitTestResult.PointIndex >= 0 && e.HitTestResult.PointIndex < series.Points.Count && Chart.Series.Count == ids.Length)
                {
                    // Padded series hold Epsilon in place of zero, so 0 is shown instead.
                    if (series.LegendToolTip == EmptySeriesTag)
                        xValue = 0;
                    else
                        xValue = series.Points[e.HitTestResult.PointIndex].XValue;
                    yValue = series.Points[e.HitTestResult.PointIndex].YValues[0];

                    // With one group the series index is taken as 0 without a search; otherwise
                    // the series' position in the chart is used.
                    int serie = (idOffsets.Length == 1) ? 0 : Chart.Series.IndexOf(series);
                    int offset = e.HitTestResult.PointIndex;
                    if (serie >= 0 && serie < idOffsets.Length && offset >= 0 && offset < idOffsets[serie].Length)
                    {
                        // The object name is looked up through the point's id and shown on its own
                        // line when it is not blank.
                        Feature obj = DataManager.Instance.GetObject(ids[serie][idOffsets[serie][offset]]);
                        if (obj != null && !String.IsNullOrWhiteSpace(obj.Name))
                            name = obj.Name + "\n";
                    }
                }
                else
                {
                    xValue = area.AxisX.PixelPositionToValue(e.X);
                    yValue = area.AxisY.PixelPositionToValue(e.Y);
                }
                // G5 gives five significant digits: an X of 12.3456 shows as 12.346. The measures
                // are formatted with their ToString.
                e.Text = String.Format("{0}{1} = {2:G5}\n{3} = {4:G5}", name, XMeasure, xValue, YMeasure, yValue);
            }
            catch (Exception)
            {
            }
        }

        //===================================================
        // Gating limits drawing separately
        //===================================================
        protected void HandleChartPostPaint(object sender, ChartPaintEventArgs e)
        {
            // The handler runs only for ChartArea senders; other paint senders are ignored.
            ChartArea area = sender as ChartArea;
            if (area == null || IsEmpty)
                return;

            try
            {
                // The visible range edges are turned into the chart's relative positions. X limits
                // are drawn as lines spanning the visible Y range, and Y limits as lines spanning
                // the visible X range.
                double minX = area.AxisX.View.GetViewMinimum();
                double maxX = area.AxisX.View.GetViewMaximum();
                double minY = area.AxisY.View.GetViewMinimum();
                double maxY = area.AxisY.View.GetViewMaximum();

                double x1 = e.ChartGraphics.GetPositionFromAxis(area.Name, AxisName.X, minX);
                double x2 = e.ChartGraphics.GetPositionFromAxis(area.Name, AxisName.X, maxX);
                double y1 = e.ChartGraphics.GetPositionFromAxis(area.Name, AxisName.Y, minY);
                double y2 = e.ChartGraphics.GetPositionFromAxis(area.Name, AxisName.Y, maxY);

                if (this.xLowerLimitType != LimitDisplayType.Hide)
                {
                    //Purple
                    if (this.xLowerLimit >= minX && this.xLowerLimit <= maxX)
                    {
                        double diff = e.ChartGraphics.GetPositionFromAxis(area.Name, AxisName.X, this.xLowerLimit);
                        if (!Double.IsNaN(diff))
                        {
                            PointF p1 = new PointF((float)diff, (float)y1);
                            PointF p2 = new PointF((float)diff, (float)y2);
                            // GetAbsolutePoint converts the chart's relative coordinates to
                            // pixels, which is what GDI+ drawing needs.
                            p1 = e.ChartGraphics.GetAbsolutePoint(p1);
                            p2 = e.ChartGraphics.GetAbsolutePoint(p2);

                            using (Pen pen = new Pen(Color.Purple))
                            {
                                e.ChartGraphics.Graphics.DrawLine(pen, p1, p2);
                                // Marks are two-segment chevrons at the p2 end. The MarkLess one
                                // points left, toward lower X, and the MarkMore one points right.
                                // Lower limits are purple and upper limits are green.
                                if (this.xLowerLimitType == LimitDisplayType.Show_MarkBoth || this.xLowerLimitType == LimitDisplayType.Show_MarkLess)
                                {
                                    PointF a1 = new PointF(p2.X - 1, p2.Y + 1);
                                    PointF a2 = new PointF(p2.X - 4, p2.Y + 4);
                                    PointF a3 = new PointF(p2.X - 1, p2.Y + 7);
                                    e.ChartGraphics.Graphics.DrawLine(pen, a1, a2);
                                    e.ChartGraphics.Graphics.DrawLine(pen, a2, a3);
                                }
                                if (this.xLowerLimitType == LimitDisplayType.Show_MarkBoth || this.xLowerLimitType == LimitDisplayType.Show_MarkMore)
                                {
                                    PointF b1 = new PointF(p2.X + 1, p2.Y + 1);
                                    PointF b2 = new PointF(p2.X + 4, p2.Y + 4);
                                    PointF b3 = new PointF(p2.X + 1, p2.Y + 7);
                                    e.ChartGraphics.Graphics.DrawLine(pen, b1, b2);
                                    e.ChartGraphics.Graphics.DrawLine(pen, b2, b3);
                                }
                            }

                            //String
                            string str = xLowerLimit.ToString("0.00");
                            SizeF strSize = e.ChartGraphics.Graphics.MeasureString(str, highlightMeasFont);
                            // The value label has two decimals and is centered horizontally just
                            // above the p2 end of the line.
                            PointF strPt = new PointF(p2.X - strSize.Width / 2, p2.Y - strSize.Height);
                            e.ChartGraphics.Graphics.DrawString(xLowerLimit.ToString("0.00"), highlightMeasFont, Brushes.Purple, strPt);
                        }
                    }
                }
                if (this.xUpperLimitType != LimitDisplayType.Hide)
                {
                    if (this.xUpperLimit >= minX && this.xUpperLimit <= maxX)
                    {
                        double diff = e.ChartGraphics.GetPositionFromAxis(area.Name, AxisName.X, this.xUpperLimit);
                        if (!Double.IsNaN(diff))
                        {
                            PointF p1 = new PointF((float)diff, (float)y1);
                            PointF p2 = new PointF((float)diff, (float)y2);
                            p1 = e.ChartGraphics.GetAbsolutePoint(p1);
                            p2 = e.ChartGraphics.GetAbsolutePoint(p2);

                            using (Pen pen = new Pen(Color.Green))
                            {
                                e.ChartGraphics.Graphics.DrawLine(pen, p1, p2);
                                if (this.xUpperLimitType == LimitDisplayType.Show_MarkBoth || this.xUpperLimitType == LimitDisplayType.Show_MarkLess)
                                {
                                    PointF a1 = new PointF(p2.X - 1, p2.Y + 1);
                                    PointF a2 = new PointF(p2.X - 4, p2.Y + 4);
                                    PointF a3 = new PointF(p2.X - 1, p2.Y + 7);
                                    e.ChartGraphics.Graphics.DrawLine(pen, a1, a2);
                                    e.ChartGraphics.Graphics.DrawLine(pen, a2, a3);
                                }
                                if (this.xUpperLimitType == LimitDisplayType.Show_MarkBoth || this.xUpperLimitType == LimitDisplayType.Show_MarkMore)
                                {
                                    PointF b1 = new PointF(p2.X + 1, p2.Y + 1);
                                    PointF b2 = new PointF(p2.X + 4, p2.Y + 4);
                                    PointF b3 = new PointF(p2.X + 1, p2.Y + 7);
                                    e.ChartGraphics.Graphics.DrawLine(pen, b1, b2);
                                    e.ChartGraphics.Graphics.DrawLine(pen, b2, b3);
                                }

                                //String
                                string str = xUpperLimit.ToString("0.00");
                                SizeF strSize = e.ChartGraphics.Graphics.MeasureString(str, highlightMeasFont);
                                PointF strPt = new PointF(p2.X - strSize.Width / 2, p2.Y - strSize.Height);
                                e.ChartGraphics.Graphics.DrawString(xUpperLimit.ToString("0.00"), highlightMeasFont, Brushes.Green, strPt);
                            }
                        }
                    }
                }

                if (this.yLowerLimitType != LimitDisplayType.Hide)
                {
                    if (this.yLowerLimit >= minY && this.yLowerLimit <= maxY)
                    {
                        double diff = e.ChartGraphics.GetPositionFromAxis(area.Name, AxisName.Y, this.yLowerLimit);
                        if (!Double.IsNaN(diff))
                        {
                            PointF p1 = new PointF((float)x1, (float)diff);
                            PointF p2 = new PointF((float)x2, (float)diff);
                            p1 = e.ChartGraphics.GetAbsolutePoint(p1);
                            p2 = e.ChartGraphics.GetAbsolutePoint(p2);

                            using (Pen pen = new Pen(Color.Purple))
                            {
                                e.ChartGraphics.Graphics.DrawLine(pen, p1, p2);
                                // For Y limits the chevrons sit just left of the p2 end. The
                                // MarkLess one opens downward and the MarkMore one opens upward.
                                if (this.yLowerLimitType == LimitDisplayType.Show_MarkBoth || this.yLowerLimitType == LimitDisplayType.Show_MarkLess)
                                {
                                    PointF a1 = new PointF(p2.X - 1, p2.Y + 1);
                                    PointF a2 = new PointF(p2.X - 4, p2.Y + 4);
                                    PointF a3 = new PointF(p2.X - 7, p2.Y + 1);
                                    e.ChartGraphics.Graphics.DrawLine(pen, a1, a2);
                                    e.ChartGraphics.Graphics.DrawLine(pen, a2, a3);
                                }
                                if (this.yLowerLimitType == LimitDisplayType.Show_MarkBoth || this.yLowerLimitType == LimitDisplayType.Show_MarkMore)
                                {
                                    PointF b1 = new PointF(p2.X - 1, p2.Y - 1);
                                    PointF b2 = new PointF(p2.X - 4, p2.Y - 4);
                                    PointF b3 = new PointF(p2.X - 7, p2.Y - 1);
                                    e.ChartGraphics.Graphics.DrawLine(pen, b1, b2);
                                    e.ChartGraphics.Graphics.DrawLine(pen, b2, b3);
                                }

                                //String
                                string str = yLowerLimit.ToString("0.00");
                                SizeF strSize = e.ChartGraphics.Graphics.MeasureString(str, highlightMeasFont);
                                // The label's right edge sits 20 pixels right of p2.X, and the
                                // label sits just above the line.
                                PointF strPt = new PointF(p2.X + 20 - strSize.Width, p2.Y - strSize.Height);
                                e.ChartGraphics.Graphics.DrawString(yLowerLimit.ToString("0.00"), highlightMeasFont, Brushes.Purple, strPt);

                            }
                        }
                    }
                }
                if (this.yUpperLimitType != LimitDisplayType.Hide)
                {
                    if (this.yUpperLimit >= minY && this.yUpperLimit <= maxY)
                    {
                        double diff = e.ChartGraphics.GetPositionFromAxis(area.Name, AxisName.Y, this.yUpperLimit);
                        if (!Double.IsNaN(diff))
                        {
                            PointF p1 = new PointF((float)x1, (float)diff);
                            PointF p2 = new PointF((float)x2, (float)diff);
                            p1 = e.ChartGraphics.GetAbsolutePoint(p1);
                            p2 = e.ChartGraphics.GetAbsolutePoint(p2);

                            using (Pen pen = new Pen(Color.Green))
                            {
                                e.ChartGraphics.Graphics.DrawLine(pen, p1, p2);
                                if (this.yUpperLimitType == LimitDisplayType.Show_MarkBoth || this.yUpperLimitType == LimitDisplayType.Show_MarkLess)
                                {
                                    PointF a1 = new PointF(p2.X - 1, p2.Y + 1);
                                    PointF a2 = new PointF(p2.X - 4, p2.Y + 4);
                                    PointF a3 = new PointF(p2.X - 7, p2.Y + 1);
                                    e.ChartGraphics.Graphics.DrawLine(pen, a1, a2);
                                    e.ChartGraphics.Graphics.DrawLine(pen, a2, a3);
                                }
                                if (this.yUpperLimitType == LimitDisplayType.Show_MarkBoth || this.yUpperLimitType == LimitDisplayType.Show_MarkMore)
                                {
                                    PointF b1 = new PointF(p2.X - 1, p2.Y - 1);
                                    PointF b2 = new PointF(p2.X - 4, p2.Y - 4);
                                    PointF b3 = new PointF(p2.X - 7, p2.Y - 1);
                                    e.ChartGraphics.Graphics.DrawLine(pen, b1, b2);
                                    e.ChartGraphics.Graphics.DrawLine(pen, b2, b3);
                                }
                                //String
                                string str = yUpperLimit.ToString("0.00");
                                SizeF strSize = e.ChartGraphics.Graphics.MeasureString(str, highlightMeasFont);
                                PointF strPt = new PointF(p2.X + 20 - strSize.Width, p2.Y - strSize.Height);
                                e.ChartGraphics.Graphics.DrawString(yUpperLimit.ToString("0.00"), highlightMeasFont, Brushes.Green, strPt);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Plot.Msg.Debug(ex);
            }
        }

        //===================================================
        // Functions when external gating change event is received
        //===================================================
        protected LimitDisplayType GetLimitMarkType1(bool isLowerLimit, GatingComparisonType type)
        {
            switch (type)
            {
                case GatingComparisonType.Equal:
                    {
                        return LimitDisplayType.Show_NoMark;
                    }
                case GatingComparisonType.NotEqual:
                    {
                        return LimitDisplayType.Show_MarkBoth;
                    }
                case GatingComparisonType.GreaterThan:
                    {
                        return LimitDisplayType.Show_MarkMore;
                    }
                case GatingComparisonType.LessThan:
                    {
                        return LimitDisplayType.Show_MarkLess;
                    }
                case GatingComparisonType.Between:
                    {
                        if (isLowerLimit)
                        {
                            return LimitDisplayType.Show_MarkMore;
                        }
                        else
                        {
                            return LimitDisplayType.Show_MarkLess;
                        }
                    }
                case GatingComparisonType.NotBetween:
                    {
                        if (isLowerLimit)
                        {
                            return LimitDisplayType.Show_MarkLess;
                        }
                        else
                        {
                            return LimitDisplayType.Show_MarkMore;
                        }
                    }
                default:
                    {
                        return LimitDisplayType.Show_NoMark;
                    }
            }
        }

        /// <summary>
        /// Applies a rule from the linker. When both rules are null, all limits are hidden. When
        /// one is null, that axis's limits are hidden. When a rule names a different measure, the
        /// plot switches to it and repopulates before the limits are set. Finally the axes are
        /// recomputed and the chart is redrawn.
        /// </summary>
        protected void UpdateGatingRule(GatingChangedEventArgs e)
        {
            if (e.XAxisRule == null && e.YAxisRule == null)
            {
                this.xLowerLimitType = LimitDisplayType.Hide;
                this.xUpperLimitType = LimitDisplayType.Hide;
                this.yLowerLimitType = LimitDisplayType.Hide;
                this.yUpperLimitType = LimitDisplayType.Hide;
            }
            else
            {
                //If one of the gating limits was removed
                //make sure it's set to hide
                if (e.XAxisRule == null &&
                    e.YAxisRule != null)
                {
                    this.xLowerLimitType = LimitDisplayType.Hide;
                    this.xUpperLimitType = LimitDisplayType.Hide;
                }
                if (e.XAxisRule != null &&
                    e.YAxisRule == null)
                {
                    this.yLowerLimitType = LimitDisplayType.Hide;
                    this.yUpperLimitType = LimitDisplayType.Hide;
                }

                bool update = false;
                // The measure is switched only when the name differs, so repeating a rule on the
                // same measure does not repopulate.
                if (e.XAxisRule != null && !XMeasure.Name.Equals(e.XAxisRule.MeasureName))
                {
                    XMeasure = GetXMeasureByName(e.XAxisRule.MeasureName);
                    update = true;
                }
                if (e.YAxisRule != null && !YMeasure.Name.Equals(e.YAxisRule.MeasureName))
                {
                    YMeasure = GetXMeasureByName(e.YAxisRule.MeasureName);
                    update = true;
                }
                if (update)
                    Repopulate(new Measure[][] { XMeasures, yMeasures });


                if (e.XAxisRule != null)
                {
                    // Both ends are set from the rule, then the upper end is hidden for types
                    // other than Between and NotBetween. Example: GreaterThan with lower 2.5 shows
                    // one line at 2.5 marked More.
                    this.xLowerLimitType = GetLimitMarkType1(true, e.XAxisRule.GatingType);
                    this.xLowerLimit = e.XAxisRule.LowerLimit;
                    this.xUpperLimitType = GetLimitMarkType1(false, e.XAxisRule.GatingType);
                    this.xUpperLimit = e.XAxisRule.UpperLimit;
                    if (e.XAxisRule.GatingType != GatingComparisonType.Between &&
                        e.XAxisRule.GatingType != GatingComparisonType.NotBetween)
                    {
                        this.xUpperLimitType = LimitDisplayType.Hide;
                    }
                }

                if (e.YAxisRule != null)
                {
                    this.yLowerLimitType = GetLimitMarkType1(true, e.YAxisRule.GatingType);
                    this.yLowerLimit = e.YAxisRule.LowerLimit;
                    this.yUpperLimitType = GetLimitMarkType1(false, e.YAxisRule.GatingType);
                    this.yUpperLimit = e.YAxisRule.UpperLimit;
                    if (e.YAxisRule.GatingType != GatingComparisonType.Between &&
                        e.YAxisRule.GatingType != GatingComparisonType.NotBetween)
                    {
                        this.yUpperLimitType = LimitDisplayType.Hide;
                    }
                }
            }

            UpdateAxes();
            TryRefresh();
        }

        /// <summary>
        /// Handler for the linker's GatingRuleChanged event, attached in
        /// InitializeGatingRuleLinker.
        /// </summary>
        protected void HandleGatingRuleChanged(object sender, GatingChangedEventArgs e)
        {
            UpdateGatingRule(e);
        }

        //===================================================
        // Overridable override properties
        //===================================================
        public override bool CanZoom
        {
            get { return true; }
        }
        /// <summary>
        /// Reports zoom as off when there is no chart. Setting it acts only on a real change and
        /// when a chart exists.
        /// </summary>
        public override bool ZoomActive
        {
            get
            {
                if (chart == null)
                    return false;
                return zoomEnabled;
            }
            set
            {
                if (zoomEnabled != value && chart != null)
                {
                    // Zoom mode turns axis editing and point selection off and restyles the
                    // rectangle selector; leaving zoom mode turns them back on and resets the
                    // zoom, which also clears assigned colors. Rubber-band selection stays on in
                    // both modes.
                    zoomEnabled = value;
                    CanEditAxes = !zoomEnabled;
                    EnableRubberbandSelection = true;
                    SelectionEnabled = !zoomEnabled;
                    RectSelectorColor(zoomEnabled);
                    if (!zoomEnabled)
                        ResetZoom();
                }
            }
        }

        public override bool CanResetZoom
        {
            get { return true; }
        }
    }
}
