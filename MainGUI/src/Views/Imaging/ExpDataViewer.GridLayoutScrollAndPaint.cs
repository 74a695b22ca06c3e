/*
 * Lays out each data grid with a left strip and an optional bottom statistics grid, keeps a sort
 * order and a scroll position for each data source, and paints sort arrows and a highlight border
 * over the grids. A data grid's Tag is an index into grids, and sorting and scrolls are keyed by
 * that source's Name, so state is found again for whichever grid shows the source. The statistics
 * grid is child control 2 of its data grid and fills its cells on demand from the source's numeric
 * columns. Showing the control suspends painting, reconfigures and restores scroll, then an idle
 * callback reapplies Z/T and the active tab before painting resumes; hiding it saves scroll. Z/T
 * changes from Sync or SetZT end in SetZTCore, which refills only when the frame really changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using GalaSoft.MvvmLight.Messaging;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;
using Syncfusion.Windows.Forms.Grid;

namespace ValbeVio.MainGUI.Views.Imaging
{
    public sealed partial class ExpDataViewer : UserControl, IFrameSynced, Interfaces.GalleryViewer.IGVControl, Utility.IGVDataLinkBroadcaster
    {
        #region Methods

        /// <summary>
        /// With one pane the grid keeps three children: control 0 is a full-height strip GutterSize
        /// wide at the left, 1 is a thin margin strip and 2 is the statistics grid. With more panes
        /// every child is hidden and the grid keeps the bounds from ResetGridBounds.
        /// </summary>
        private void LayoutGrid(GridControl grid)
        {
            grid.ResetGridBounds();

            const int statMargin = 3;

            if (PaneCount == 1)
            {
                // Any child count other than three rebuilds the children; with exactly three only
                // visibility is updated, and the margin and statistics controls follow the stats
                // toggle.
                if (grid.Controls.Count != 3) InitGridChildren(grid);
                else
                {
                    grid.Controls[0].Visible = true;
                    grid.Controls[1].Visible = toggleStatsButton.Checked;
                    grid.Controls[2].Visible = toggleStatsButton.Checked;
                }
            }
            else
            {
                foreach (Control c in grid.Controls) c.Visible = false;
                return;
            }

            // Without stats the cell area only moves right by GutterSize to clear the left strip.
            if (!toggleStatsButton.Checked) grid.GridBounds = new Rectangle(grid.GridBounds.X + GutterSize, grid.GridBounds.Y, grid.GridBounds.Width - GutterSize, grid.GridBounds.Height);
            else
            {
                // With stats the cell area also loses one default row height per bottom stat plus
                // the 3-pixel margin; for example, 20-pixel rows and 4 stats take 83 pixels.
                grid.GridBounds = new Rectangle(grid.GridBounds.X + GutterSize, grid.GridBounds.Y, grid.GridBounds.Width - GutterSize, grid.GridBounds.Height - grid.DefaultRowHeight * bottomStats.Length - statMargin);
                // The margin strip and the statistics grid below it take the shrunken
                // GridBounds.Height as their top, so they stack under the cells; the statistics
                // grid width comes from ClientSize, not GridBounds.
                grid.Controls[1].Bounds = new Rectangle(GutterSize, grid.GridBounds.Height, grid.GridBounds.Width, statMargin);
                grid.Controls[2].Bounds = new Rectangle(GutterSize, grid.GridBounds.Height + statMargin, grid.ClientSize.Width - GutterSize, grid.DefaultRowHeight * bottomStats.Length);
            }
            grid.Controls[0].Bounds = new Rectangle(0, 0, GutterSize, grid.ClientSize.Height);

            tabControl.Refresh();
        }

        /// <summary>
        /// Creates the statistics grid when the reference is null, otherwise clears it for reuse,
        /// then copies the data grid's column count, frozen columns, hidden first column, styles
        /// and widths so each stats column lines up under its data column.
        /// </summary>
        private void InitStatsGrid(GridControl dataGrid, ref GridControl grid)
        {
            bool create = grid == null;
            if (create) grid = new GridControl();
            else grid.Clear(true);

            // With no bottom stats, the method returns before Tag, layout and handlers are set, so
            // a newly created grid stays blank.
            if (bottomStats.Length == 0) return;

            // The data grid's Tag is an index into grids, but the statistics grid's Tag holds the
            // source object itself, which HandleStatsQueryCellInfo casts back.
            AGridSource dataSource = grids[(int)dataGrid.Tag];
            grid.Tag = dataSource;

            int cols = dataSource.ColCount;

            using (new GridUpdateScope(grid))
            {
                grid.ThemesEnabled = false;

                grid.Properties.GridLineColor = dataGrid.Properties.GridLineColor;
                grid.AlphaBlendSelectionColor = dataGrid.AlphaBlendSelectionColor;

                grid.Data.ColCount = cols;
                // Row 0 is hidden below, so rows 1..n hold the n stats.
                grid.Data.RowCount = bottomStats.Length + 1;
                grid.ColHiddenEntries.Clear();
                grid.RowHiddenEntries.Clear();

                if (dataGrid.HideCols[0])
                    grid.HideCols[0] = true;
                grid.HideRows[0] = true;

                grid.Cols.FrozenCount = dataGrid.Cols.FrozenCount;
                grid.Model.Options.DisplayEmptyColumns = true;

                // Selection, scrolling, focus and input are all turned off, so the grid only
                // displays values.
                grid.AllowSelection = GridSelectionFlags.None;
                grid.VScrollBehavior = GridScrollbarMode.Disabled;
                grid.HScrollBehavior = GridScrollbarMode.Disabled;

                grid.Enabled = false;
                grid.TabStop = false;

                // A clone is needed because the Standard format is changed next, and changing a
                // shared map would also reformat the data grid.
                grid.BaseStylesMap = (GridBaseStylesMap)dataGrid.BaseStylesMap.Clone();
                grid.BaseStylesMap["Standard"].StyleInfo.Format = format;

                ApplyStyle(grid, GridRangeInfo.Table(), "Stats");
                ApplyStyle(grid, GridRangeInfo.Col(1), "Name");

                // Column 1 of each stats row shows the stat's name in the Special font.
                for (int i = 0; i < bottomStats.Length; i++)
                {
                    GridStyleInfo style = grid[i + 1, 1];
                    style.Font = grid.BaseStylesMap["Special"].StyleInfo.Font;
                    style.CellValue = bottomStats[i].ToString();
                }

                for (int col = 1; col <= cols; col++) grid.ColWidths[col] = dataGrid.ColWidths[col];
            }

            grid.ReadOnly = true;
            // Handlers are attached only when the grid is created, so repeated calls from
            // RefreshVolatile do not attach duplicates.
            if (create)
            {
                grid.QueryCellInfo += HandleStatsQueryCellInfo;
                // Cancelling top-row changes and forcing the vertical scrollbar back to 0 keeps
                // the statistics grid pinned at its first row.
                grid.TopRowChanging += (sender, e) => { e.Cancel = true; };
                grid.TopRowChanged += (sender, e) => ((GridControl)sender).VScrollBar.Value = 0;
            }
        }

        /// <summary>
        /// For one numeric data column, computes every bottom stat at once from source rows 2 to
        /// RowCount, writes each into its stats row, then shows the requested row's value.
        /// </summary>
        private void HandleStatsQueryCellInfo(object sender, GridQueryCellInfoEventArgs e)
        {
            int row = e.RowIndex, col = e.ColIndex;

            GridControl grid = (GridControl)sender;
            AGridSource source = (AGridSource)grid.Tag;

            // Skips out-of-range cells, the name column 1, cells that already hold a string value,
            // a missing source and non-numeric columns.
            if (row <= 0 || row > grid.RowCount || col <= 1 || col > grid.ColCount
                || !string.IsNullOrEmpty(e.Style.CellValue as string)
                || source == null || !source.IsColNumeric(col)) return;

            // Row 1 of the source is the header, so vals[i] comes from row i+2; with RowCount 5,
            // the four values come from rows 2, 3, 4 and 5.
            double[] vals = new double[source.RowCount - 1];
            for (int i = 0; i < vals.Length; i++) vals[i] = source.GetCellValue(i + 2, col);
            Statistics s = new Statistics(vals, true);
            for (int i = 0; i < bottomStats.Length; i++)
            {
                double v = s[bottomStats[i]];
                // A NaN statistic is shown as an empty cell instead of the text NaN.
                SetValue(grid, i + 1, col, Double.IsNaN(v) ? "" : v.ToString(format));
            }

            e.Style.Text = GetValue<string>(grid, e.RowIndex, col);
            e.Handled = true;
        }

        /// <summary>
        /// On show, painting is turned off until HandleIdleAfterVisibleChanged runs. Removing the
        /// idle handler before adding it keeps a single subscription if the control is shown twice
        /// before the idle callback runs.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            if (Visible)
            {
                FormsUtil.AllowPaint(this, false);

                Application.Idle -= HandleIdleAfterVisibleChanged;
                Application.Idle += HandleIdleAfterVisibleChanged;

                Reconfigure();
                RestoreScroll(ActiveGrid);
            }
            else
            {
                SaveScroll(ActiveGrid);
            }

            // Data-link messages are handled only while the control is visible.
            this.dataLinkListeningEnabled = Visible;
        }

        /// <summary>
        /// Runs once per show because it unsubscribes itself first. If the control is hidden again
        /// or has no handle, painting stays suspended until the next show sets up a new callback.
        /// </summary>
        private void HandleIdleAfterVisibleChanged(object sender, EventArgs e)
        {
            Application.Idle -= HandleIdleAfterVisibleChanged;
            if (!Visible || !IsHandleCreated) return;

            if (guide != null) SetZTCore(guide.Z, guide.T);
            if (tabControl.ActivePageIndex != lastActivePage) tabControl.ActivePageIndex = lastActivePage;

            FormsUtil.AllowPaint(this, true);
            Refresh();
        }

        /// <summary>
        /// Each source keeps a primary and a secondary sort column. Clicking the primary reverses
        /// it, clicking the secondary swaps the two, and any other column becomes the ascending
        /// primary while the old primary becomes secondary; with (3 asc, 5), clicking 7 gives (7
        /// asc, 3 asc).
        /// </summary>
        private void ToggleSort(GridControl grid, int col)
        {
            if (grid == null || grid.Tag == null || grid == summaryGrid) return;

            AGridSource source = grids[(int)grid.Tag];

            SortColumns s;
            if (sorting.TryGetValue(source.Name, out s))
            {
                if (s.Col == col) s = s.Reversed;
                else if (s.Col2 == col) s = s.Swapped;
                else s = new SortColumns(col, ListSortDirection.Ascending, s.Col, s.Dir);
            }
            else s = new SortColumns(col, ListSortDirection.Ascending);
            sorting[source.Name] = s;

            // The new sort order is stored even when SendSelectedToTop returns true, but then the
            // source is not sorted here.
            if (SendSelectedToTop()) return;
            source.Sort(s);

            // Sorting moves rows, so the selection is rebuilt by mapping each selected id to its
            // new row index through GetRowLookup, with updatingSelection set during the rebuild.
            using (new GridUpdateScope(grid, true))
            {
                updatingSelection = true;
                grid.Selections.Clear(false);
                if (source.Sel.Count > 0 && (grid.AllowSelection & GridSelectionFlags.Row) != 0)
                {
                    Dictionary<int, int> lookup = source.GetRowLookup();
                    List<int> sel = source.Sel.ToList();
                    foreach (int id in sel)
                        grid.Selections.Add(GridRangeInfo.Row(lookup[id]));
                }
                updatingSelection = false;
            }

            if (toggleSorted != null)
            {
                // The event carries the header text of the sorted column, or Object_ID when it has
                // none.
                string meas = source.GetCellText(1, col) ?? "Object_ID";
                toggleSorted(this, new EventArg<string>(meas));
            }
        }

        /// <summary>
        /// Refuses a null grid, locked scrollbars unless force is set, and a Tag that does not
        /// index a source. The saved point counts hidden columns, and hidden rows only for the
        /// summary grid, matching what RestoreScroll subtracts.
        /// </summary>
        internal bool SaveScroll(GridControl grid, bool force = false)
        {
            if (grid == null || (!force && (grid.HScrollBar.Locked || grid.VScrollBar.Locked))
                || (int)grid.Tag >= grids.Count || grids[(int)grid.Tag] == null) return false;

            scrolls[grids[(int)grid.Tag].Name] = GetScroll(grid, true, grid == summaryGrid);
            return true;
        }

        /// <summary>
        /// Does the reverse of SaveScroll: looks up the point saved under the source's Name and
        /// converts it back to scrollbar values; it returns false when nothing was saved.
        /// </summary>
        internal bool RestoreScroll(GridControl grid)
        {
            if (grid == null || grid.HScrollBar.Locked || grid.VScrollBar.Locked
                || (int)grid.Tag >= grids.Count || grids[(int)grid.Tag] == null) return false;

            Point p;
            if (!scrolls.TryGetValue(grids[(int)grid.Tag].Name, out p)) return false;
            SetScroll(grid, p, true, grid == summaryGrid);

            tabControl.Refresh();
            return true;
        }

        /// <summary>
        /// Keeps the saved horizontal position, or the current one if none was saved, and only
        /// replaces the vertical position with row.
        /// </summary>
        private void ScrollToRow(GridControl grid, int row)
        {
            Point p;
            if (!scrolls.TryGetValue(grids[(int)grid.Tag].Name, out p)) p = GetScroll(grid, true, grid == summaryGrid);

            p.Y = row;
            SetScroll(grid, p, true, grid == summaryGrid);
        }

        /// <summary>
        /// Turns scrollbar values into positions that include hidden rows or columns, so a saved
        /// point stays meaningful when hidden entries change.
        /// </summary>
        private static Point GetScroll(GridControl grid, bool addHiddenCols, bool addHiddenRows)
        {
            int hPos = grid.HScrollBar.Value, vPos = grid.VScrollBar.Value;
            if (addHiddenCols) ShiftByHidden(ref hPos, 1, grid.Cols.FrozenCount, grid.HideCols);
            if (addHiddenRows) ShiftByHidden(ref vPos, 1, grid.Rows.FrozenCount, grid.HideRows);
            return new Point(hPos, vPos);
        }

        private static void SetScroll(GridControl grid, Point scroll, bool subtractHiddenCols, bool subtractHiddenRows)
        {
            int hPos = scroll.X, vPos = scroll.Y;
            if (subtractHiddenCols) ShiftByHidden(ref hPos, -1, grid.Cols.FrozenCount, grid.HideCols);
            if (subtractHiddenRows) ShiftByHidden(ref vPos, -1, grid.Rows.FrozenCount, grid.HideRows);

            // The scrollbars are set up again before the positions are clamped into their
            // Minimum..Maximum range.
            grid.HScrollBar.InitScrollBar();
            grid.VScrollBar.InitScrollBar();
            grid.HScrollBar.Value = Math.Min(Math.Max(hPos, grid.HScrollBar.Minimum), grid.HScrollBar.Maximum);
            grid.VScrollBar.Value = Math.Min(Math.Max(vPos, grid.VScrollBar.Minimum), grid.VScrollBar.Maximum);
        }

        /// <summary>
        /// Moves pos by amt for each hidden entry: first over the frozen entries 1..frozen,
        /// counting visible ones in last, then over the entries after them up to index min(pos, 5),
        /// with pos updated as the loop goes. With frozen 2, entry 1 hidden, entry 2 visible, pos 3
        /// and amt +1, the first loop gives pos 4 and last 1.
        /// </summary>
        private static void ShiftByHidden(ref int pos, int amt, int frozen, GridModelHideRowColsIndexer hidden)
        {
            int i = 1, last = 0;
            while (i <= frozen)
            {
                if (hidden[i++]) pos += amt;
                else last++;
            }
            // Hidden rows/cols within non-frozen region
            while (i <= Math.Min(pos, 5)) if (hidden[i++]) pos += amt;
            // if only hiding rows/cols, the top row or leftmost column could become hidden
            if (amt < 0) pos = Math.Max(pos, last);
        }

        /// <summary>
        /// Ignores syncs while hidden, while suspendZT is set, or for any seek context other than
        /// None. A colour change refills the whole view; otherwise only a Z or T change is applied.
        /// </summary>
        public void Sync(FrameDims dims, SeekContext context)
        {
            if (!Visible || suspendZT || context != SeekContext.None) return;

            if ((dims & FrameDims.Color) != FrameDims.None)
            {
                Refill();
                return;
            }
            if ((dims & FrameDims.ZT) == FrameDims.None) return;

            SetZTCore(guide.Z, guide.T);
        }

        /// <summary>
        /// With a guide the change goes through guide.Set with this control as the sender; without
        /// one it is applied directly.
        /// </summary>
        public void SetZT(int z, int t)
        {
            if (guide != null) guide.Set(z, t, this);
            else SetZTCore(z, t);
        }

        private void SetZTCore(int z, int t)
        {
            // Returning early when Z and T are unchanged avoids a Refill.
            if (t == this.t && z == this.z) return;
            this.z = z; this.t = t;
            toolStripLabel1.Text = $"T {this.t}  Z {this.z}  ";
            toolStripLabel1.Visible = true;
            Refill();
        }

        /// <summary>
        /// Uses the first field of view, which may be null when fovs is empty.
        /// </summary>
        internal double Scale(double val, string meas)
        {
            return ScaleXYZT(fovs.FirstOrDefault(), val, scaleBy, zScaleBy, timeScaleBy, meas);
        }

        /// <summary>
        /// Returns val unchanged when all three factors are 1 or the measure is neck or spine
        /// length; otherwise it scales by the degree of the measurement's original name.
        /// </summary>
        internal static double ScaleXYZT(Field fov, double val, double xyFactor, double zFactor, double tFactor, string meas)
        {
            if (xyFactor != 1.0 || tFactor != 1.0 || zFactor != 1.0)
            {
                // Spine/Neck length check
                if (meas != ScaleConverter.NeckLengthName && meas != ScaleConverter.SpineLengthName)
                    return ScaleConverter.Scale(val, xyFactor, zFactor, tFactor, DataManager.Instance.GetDegree(GlobalOperations.LookupOriginalMeasurementName(fov, meas)));
            }
            return val;
        }

        internal string FormatMeasureName(string measure)
        {
            Field fov = fovs.FirstOrDefault();
            FourRes res = fov?.BaseRes;
            return GlobalOperations.FormatMeasurementNamesWithCalibration(fov, measure, res, true);
        }

        /// <summary>
        /// Rebuilds each attached statistics grid in place after resetting volatile data, so stats
        /// are computed again from the current values.
        /// </summary>
        internal void RefreshVolatile()
        {
            foreach (AGridSource source in grids)
            {
                if (source == null || source.Grid == null) continue;
                source.Grid.ResetVolatileData();
                if (source.Grid.Controls.Count > 2)
                {
                    GridControl statsGrid = (GridControl)source.Grid.Controls[2];
                    InitStatsGrid(source.Grid, ref statsGrid);
                }
            }
            FormsUtil.Refresh(this);
        }

        /// <summary>
        /// Does nothing in summary mode or when no measure is active; otherwise it reports
        /// statistics of the selected samples for the active measure.
        /// </summary>
        private void UpdateStatsPreview()
        {
            if (InSummary || activeMeas == -1) return;
            double[] vals = DataManager.Instance.GetValues(ObjMeasures[activeMeas], SelectedSamples);
            Msg.Info("{0}:  {1}", FormatMeasureName(ObjMeasures[activeMeas]), new Statistics(vals, true));
        }

        private void EditValue(AGridSource info, int col, int row)
        {
            if (info.Grid == null || info.Grid == summaryGrid) return;
            // The active cell editor is closed first so the dialog is the only editor.
            info.Grid.CurrentCell.Deactivate(false);

            int id = info.GetId(row);
            if (id < 1) return;  // Statistics row

            double v = info.GetCellValue(row, col);
            string m = info.GetCellText(1, col);  // headers row
            EditValueDialog dialog = new EditValueDialog(info.GetCellText(row, 1), m, row, col, v) { StartPosition = FormStartPosition.CenterParent };
            dialog.ShowDialog(this);
            if (dialog.IsOK)
            {
                double d = dialog.NewValue;
                // For a trajectory head, 0 removes the Gated tag and 1 sets it to the head's T;
                // other values change only the stored stat.
                if (info.GetModel(row) is Feature f && f.IsTrajectoryHead)
                {
                    if (Math.Abs(d - 0) < double.Epsilon) { if (f.Tags.Contains("Gated")) f.Tags.Remove("Gated"); }
                    else if (Math.Abs(d - 1) < double.Epsilon) f.Tags["Gated"] = f.T;
                }
                // The edited value is stored under the header name with a #% suffix, then the view
                // is refilled.
                m = m + "#%";
                DataManager.Instance.AddStat(m, id, d);
                Refill();
            }

            dialog.Dispose();
        }

        /// <summary>
        /// Draws a 4-pixel, partly transparent light-blue frame around the cell area.
        /// </summary>
        private void DrawBorder(GridControl grid, Graphics g)
        {
            using (Pen p = new Pen(Color.FromArgb(200, Color.LightBlue), 4f))
            {
                g.DrawRectangle(p, grid.GridBounds);
            }
        }

        /// <summary>
        /// Skips the summary grid and grids with fewer than two rows. The primary sort column gets
        /// a filled arrow and the secondary an outline.
        /// </summary>
        private void DrawSortArrows(GridControl grid, Graphics g)
        {
            if (grid == null || grid.Tag == null || grid == summaryGrid || grid.RowCount < 2) return;

            AGridSource source = grids[(int)grid.Tag];
            SortColumns s;
            if (!sorting.TryGetValue(source.Name, out s))
                return;

            if (s.Col > 0) DrawSortArrow(g, grid, s.Col, s.Dir, true);
            if (s.Col2 > 0) DrawSortArrow(g, grid, s.Col2, s.Dir2, false);
        }

        private void DrawSortArrow(Graphics g, GridControl grid, int col, ListSortDirection dir, bool fill)
        {
            // The arrow sits between the pixel positions of two neighbouring columns, shifted by
            // LeftColIndex for horizontal scroll, and 5 pixels above the bottom of header row 1.
            int left = grid.ColIndexToHScrollPixelPos(col + 1 + 1 - grid.LeftColIndex) + 5;
            int right = grid.ColIndexToHScrollPixelPos(col + 1 + 2 - grid.LeftColIndex) + 4;
            int mid = (left + right) / 2, bottom = grid.RowHeightEntries[1].Height - 5;
            const int halfWidth = 3, height = 5;
            PointF[] points;
            // Ascending points up, with the apex height pixels above the base; descending puts the
            // apex at the bottom.
            if (dir == ListSortDirection.Ascending)
                points = new[] { new PointF(mid - halfWidth, bottom), new PointF(mid, bottom - height), new PointF(mid + halfWidth, bottom) };
            else
                points = new[] { new PointF(mid - halfWidth, bottom - height), new PointF(mid, bottom), new PointF(mid + halfWidth, bottom - height) };

            using (Pen p = new Pen(Color.FromArgb(120, Color.Gray)))
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddLines(points);
                path.CloseFigure();
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.DrawPath(p, path);

                if (fill) g.FillPath(Brushes.Gray, path);
            }
        }

        /// <summary>
        /// A Ctrl+left-click on the header makes that column the active measure, using the offset
        /// e.ColIndex - 2; a plain left-click on the header toggles sorting and repaints the grid.
        /// </summary>
        private void HandleCellClick(object sender, GridCellClickEventArgs e)
        {
            ClickedCol = e.ColIndex;
            ClickedRow = e.RowIndex;

            if (e.MouseEventArgs.Button == MouseButtons.Left)
            {
                if ((Control.ModifierKeys & Keys.Control) != 0 && e.RowIndex == 1 && e.ColIndex > 0)
                {
                    ActiveMeasure = e.ColIndex - 2;
                    return;
                }

                if (e.RowIndex == 1)
                {
                    ToggleSort(ActiveGrid, e.ColIndex);
                    ActiveGrid.Invalidate();
                }
            }
        }

        /// <summary>
        /// Delete removes the selected objects; Z zooms the active recognition frame's gallery to
        /// them.
        /// </summary>
        private void HandleKeyPress(object sender, KeyEventArgs e)
        {
            if (ActiveGrid == null) return;

            switch (e.KeyCode)
            {
                case Keys.Delete:
                    HandleMenuDeleteSelected(this, null);
                    break;

                case Keys.Z:
                    FieldGallery g = MainForm.Instance.ActiveRecognitionFrame?.Gallery;
                    g?.ZoomToSelectedObjects();
                    break;
            }
        }

        /// <summary>
        /// Sort arrows are painted first, then the border when borderActive is set.
        /// </summary>
        private void HandleGridPaint(object sender, PaintEventArgs e)
        {
            DrawSortArrows((GridControl)sender, e.Graphics);
            if (borderActive) DrawBorder((GridControl)sender, e.Graphics);
        }

        /// <summary>
        /// The clicked row and column are recorded before a right-click opens the context menu.
        /// </summary>
        private void HandleGridMouseDown(object sender, MouseEventArgs e)
        {
            var grid = (GridControl)sender;
            grid.PointToRowCol(e.Location, out ClickedRow, out ClickedCol);
            if (e.Button == MouseButtons.Right) ShowContextMenu(grid, e.Location);
        }

        /// <summary>
        /// Only works inside a RecognitionFrame and within the source's rows and columns. Over the
        /// header it shows the measure name as a tooltip and in the status text; over a data cell
        /// it hides the tooltip and shows measure = value.
        /// </summary>
        private void HandleGridMouseMove(object sender, GridCellMouseEventArgs e)
        {
            var form = this.FindForm() as RecognitionFrame;
            if (form == null) return;

            var grid = (GridControl)sender;
            var src = grids[(int)grid.Tag];

            if (!MathUtil.Between(e.RowIndex, 1, src.RowCount) || !MathUtil.Between(e.ColIndex, 1, src.ColCount)) return;

            var measure = src.GetCellText(1, e.ColIndex);
            if (e.RowIndex == 1)
            {
                headerTip.Hide(grid);
                headerTip.Active = true;
                headerTip.Show(measure, grid);
                form.MiddleStatusText = measure;
            }
            else
            {
                headerTip.Hide(grid);
                headerTip.Active = false;
                form.MiddleStatusText = $"{measure} = {src.GetCellText(e.RowIndex, e.ColIndex)}";
            }
        }

        #endregion Methods
    }
}
