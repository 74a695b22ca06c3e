// Stands in for Syncfusion.Grid.Windows' GridControl: the DataGridView (virtual mode) that shows a GridModel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Syncfusion.Styles;

namespace Syncfusion.Windows.Forms.Grid
{
    public class GridControl : DataGridView
    {
        private readonly GridModel model;
        private readonly GridModelSelections selections;
        private readonly GridCellRenderer renderer;
        private readonly ChildControls children;
        private GridSelectionFlags allowSelection = GridSelectionFlags.Any;
        private GridResizeCellsBehavior resizeCols = GridResizeCellsBehavior.ResizeAll, resizeRows = GridResizeCellsBehavior.ResizeAll;
        private Rectangle? gridBounds;
        private bool syncing, pendingChange;
        private int lastLeftCol = 1, lastTopRow = 1;
        internal int UpdateDepth;
        private readonly HashSet<int> touchedRows = new HashSet<int>();

        public GridControl()
        {
            model = new GridModel(this);
            selections = new GridModelSelections(this);
            renderer = new GridCellRenderer(this);
            children = new ChildControls(this);
            VirtualMode = true;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            AllowUserToOrderColumns = false;
            SelectionMode = DataGridViewSelectionMode.CellSelect;
            ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            ShowCellToolTips = true;
            WantTabKey = WantEnterKey = true;
            SyncView();
        }

        public GridModel Model { get { return model; } }
        public GridData Data { get { return model.Data; } }
        public GridProperties Properties { get { return model.Properties; } }
        public GridCommandStack CommandStack { get { return model.CommandStack; } }
        public GridModelHideRowColsIndexer HideRows { get { return model.HideRows; } }
        public GridModelHideRowColsIndexer HideCols { get { return model.HideCols; } }
        public GridModelRowColSizeIndexer RowHeights { get { return model.RowHeights; } }
        public GridModelRowColSizeIndexer ColWidths { get { return model.ColWidths; } }
        public new GridModelRowColOperations Rows { get { return model.Rows; } }
        public GridModelRowColOperations Cols { get { return model.Cols; } }
        public GridRowColStyles RowStyles { get { return model.RowStyles; } }
        public GridRowColStyles ColStyles { get { return model.ColStyles; } }
        public GridModelSelections Selections { get { return selections; } }
        public GridCoveredRangesCollection CoveredRanges { get { return model.CoveredRanges; } }
        public GridScrollBar HScrollBar { get { return new GridScrollBar(this, true); } }
        public GridScrollBar VScrollBar { get { return new GridScrollBar(this, false); } }

        public GridBaseStylesMap BaseStylesMap
        {
            get { return model.BaseStylesMap; }
            set { model.BaseStylesMap = value; ModelChanged(); }
        }

        public GridHiddenCollection<GridColHidden> ColHiddenEntries
        {
            get { return new GridHiddenCollection<GridColHidden>(h => HideCols[h.Index] = true, () => HideCols.Clear()); }
        }

        public GridHiddenCollection<GridRowHidden> RowHiddenEntries
        {
            get { return new GridHiddenCollection<GridRowHidden>(h => HideRows[h.Index] = true, () => HideRows.Clear()); }
        }

        public GridRowHeightCollection RowHeightEntries { get { return new GridRowHeightCollection(model); } }
        public GridColWidthCollection ColWidthEntries { get { return new GridColWidthCollection(model); } }

        public GridStyleInfo this[int rowIndex, int colIndex] { get { return model[rowIndex, colIndex]; } }

        public new int RowCount
        {
            get { return model.RowCount; }
            set { model.RowCount = value; }
        }

        public int ColCount
        {
            get { return model.ColCount; }
            set { model.ColCount = value; }
        }

        public int DefaultRowHeight
        {
            get { return model.DefaultRowHeight; }
            set { model.DefaultRowHeight = value; }
        }

        public int DefaultColWidth
        {
            get { return model.DefaultColWidth; }
            set { model.DefaultColWidth = value; }
        }

        public int GetColWidth(int colIndex) { return ColWidths[colIndex]; }

        public GridSelectionFlags AllowSelection
        {
            get { return allowSelection; }
            set
            {
                allowSelection = value;
                MultiSelect = (value & (GridSelectionFlags.Multiple | GridSelectionFlags.Shift)) != 0;
                SelectionMode = (value & GridSelectionFlags.Cell) == 0 && (value & GridSelectionFlags.Row) != 0
                    ? DataGridViewSelectionMode.FullRowSelect : DataGridViewSelectionMode.CellSelect;
            }
        }

        public SelectionMode ListBoxSelectionMode
        {
            get { return model.Options.ListBoxSelectionMode; }
            set
            {
                model.Options.ListBoxSelectionMode = value;
                if (value != System.Windows.Forms.SelectionMode.None) SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                MultiSelect = value == System.Windows.Forms.SelectionMode.MultiSimple || value == System.Windows.Forms.SelectionMode.MultiExtended;
            }
        }

        public Color AlphaBlendSelectionColor
        {
            get { return DefaultCellStyle.SelectionBackColor; }
            // The alpha channel is dropped here, so selected cells are painted in an opaque color,
            // unlike Syncfusion's GridControl, which blends this color translucently over the
            // cell.
            set { DefaultCellStyle.SelectionBackColor = value.A < 255 ? Color.FromArgb(255, value) : value; }
        }

        public GridResizeCellsBehavior ResizeColsBehavior
        {
            get { return resizeCols; }
            set { resizeCols = value; AllowUserToResizeColumns = value != GridResizeCellsBehavior.None; }
        }

        public GridResizeCellsBehavior ResizeRowsBehavior
        {
            get { return resizeRows; }
            set { resizeRows = value; AllowUserToResizeRows = value != GridResizeCellsBehavior.None; }
        }

        /// <summary>
        /// Any mode other than Disabled only turns the bar on, and the getter reports only
        /// Automatic or Disabled, unlike Syncfusion's GridControl, which keeps and acts on the
        /// distinct scrollbar modes.
        /// </summary>
        public GridScrollbarMode HScrollBehavior
        {
            get { return (ScrollBars & ScrollBars.Horizontal) != 0 ? GridScrollbarMode.Automatic : GridScrollbarMode.Disabled; }
            set { ScrollBars = value == GridScrollbarMode.Disabled ? ScrollBars & ~ScrollBars.Horizontal : ScrollBars | ScrollBars.Horizontal; }
        }

        public GridScrollbarMode VScrollBehavior
        {
            get { return (ScrollBars & ScrollBars.Vertical) != 0 ? GridScrollbarMode.Automatic : GridScrollbarMode.Disabled; }
            set { ScrollBars = value == GridScrollbarMode.Disabled ? ScrollBars & ~ScrollBars.Vertical : ScrollBars | ScrollBars.Vertical; }
        }

        /// <summary>
        /// In this stub this property and the six after it are only stored and never read. Setting
        /// them changes nothing here, unlike Syncfusion's GridControl, where for example
        /// EnterKeyBehavior sets which way the current cell moves when Enter is pressed.
        /// </summary>
        public bool ThemesEnabled { get; set; }
        public bool SmartSizeBox { get; set; }
        public bool HorizontalThumbTrack { get; set; }
        public bool VerticalThumbTrack { get; set; }
        public bool FillSplitterPane { get; set; }
        public GridSerializeCellsBehavior SerializeCellsBehavior { get; set; }
        public GridDirectionType EnterKeyBehavior { get; set; }

        /// <summary>The area the cells are drawn in; the program shrinks it to make room for overlays.</summary>
        public Rectangle GridBounds
        {
            get { return gridBounds ?? ClientRectangle; }
            set { gridBounds = value; }
        }

        public void ResetGridBounds() { gridBounds = null; }

        /// <summary>The grid's own child controls (overlays), not the DataGridView's scroll bars and editing panel.</summary>
        public new ChildControls Controls { get { return children; } }

        public class ChildControls : IEnumerable
        {
            private readonly GridControl owner;
            private readonly List<Control> list = new List<Control>();

            internal ChildControls(GridControl owner) { this.owner = owner; }

            public int Count { get { return list.Count; } }
            public Control this[int index] { get { return list[index]; } }

            public void Add(Control c)
            {
                list.Add(c);
                ((Control)owner).Controls.Add(c);
                c.BringToFront();
            }

            public void AddRange(Control[] controls) { foreach (var c in controls) Add(c); }

            public void Remove(Control c)
            {
                list.Remove(c);
                ((Control)owner).Controls.Remove(c);
            }

            public void Clear() { foreach (var c in list.ToList()) Remove(c); }

            public bool Contains(Control c) { return list.Contains(c); }

            public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
        }

        #region events
        public event GridQueryCellInfoEventHandler QueryCellInfo;
        public event GridRowColCountEventHandler QueryRowCount;
        public event GridRowColCountEventHandler QueryColCount;
        public event GridDrawCellEventHandler DrawCell;
        public new event GridCellClickEventHandler CellClick;
        public new event GridCellClickEventHandler CellDoubleClick;
        public new event GridCellMouseEventHandler CellMouseDown;
        public new event GridCellMouseEventHandler CellMouseUp;
        public event GridCellMouseEventHandler CellMouseHoverEnter;
        public event GridCellMouseEventHandler CellMouseHoverLeave;
        public event GridCellMouseEventHandler CellMouseHover;
        public event GridCellCursorEventHandler CellCursor;
        public event GridCellHitTestEventHandler CellHitTest;
        public event CancelMouseEventHandler GridControlMouseMove;
        public event GridCurrentCellActivatingEventHandler CurrentCellActivating;
        public event GridCurrentCellMovingEventHandler CurrentCellMoving;
        public event CancelEventHandler CurrentCellStartEditing;
        public event GridActivateToolTipEventHandler ActivateToolTip;
        public event GridResizingColumnsEventHandler ResizingColumns;
        public event GridResizingRowsEventHandler ResizingRows;
        public event GridSelectionChangingEventHandler SelectionChanging;
        public new event GridSelectionChangedEventHandler SelectionChanged;
        public event GridSelectionDragEventHandler SelectionDragged;
        public event GridRowColIndexChangedEventHandler LeftColChanged;
        public event GridRowColIndexChangedEventHandler TopRowChanged;
        public event GridRowColIndexChangingEventHandler TopRowChanging;
        #endregion

        internal int QueryCount(bool rows, int stored)
        {
            var handler = rows ? QueryRowCount : QueryColCount;
            if (handler == null) return stored;
            var e = new GridRowColCountEventArgs(stored);
            handler(this, e);
            return e.Handled ? e.Count : stored;
        }

        internal void QueryCell(int row, int col, GridStyleInfo style)
        {
            var handler = QueryCellInfo;
            if (handler == null) return;
            // Row and column styles first (the other index -1), as the cell's defaults.
            if (row > 0 && col > 0)
            {
                handler(this, new GridQueryCellInfoEventArgs(row, -1, style));
                handler(this, new GridQueryCellInfoEventArgs(-1, col, style));
            }
            handler(this, new GridQueryCellInfoEventArgs(row, col, style));
        }

        #region update
        public void BeginUpdate() { UpdateDepth++; }

        public void EndUpdate() { EndUpdate(true); }

        public void EndUpdate(bool update)
        {
            if (UpdateDepth > 0) UpdateDepth--;
            if (UpdateDepth == 0 && (update || pendingChange)) SyncView();
        }

        internal void ModelChanged()
        {
            if (UpdateDepth > 0 || syncing) { pendingChange = true; return; }
            SyncView();
        }

        /// <summary>Forgets cached values: the view is rebuilt from the model and events.</summary>
        public void ResetVolatileData() { SyncView(); }

        public override void Refresh()
        {
            SyncView();
            base.Refresh();
        }

        public void Clear(bool clearStyles)
        {
            model.Data.Clear(GridRangeInfo.Table());
            if (clearStyles) { model.RowStyles.Clear(); model.ColStyles.Clear(); }
            ModelChanged();
        }

        /// <summary>
        /// The clearStyle argument is ignored in this stub, so both values give the same result.
        /// Syncfusion's GridControl uses it to choose between clearing only cell values and
        /// clearing the cells' styles too.
        /// </summary>
        public void ClearCells(GridRangeInfo range, bool clearStyle)
        {
            model.Data.Clear(range);
            ModelChanged();
        }

        /// <summary>Applies the style to every cell of the range (to the column/row style for whole columns/rows).</summary>
        public void ChangeCells(GridRangeInfo range, GridStyleInfo style) { ChangeCells(range, style, StyleModifyType.Override); }

        public void ChangeCells(GridRangeInfo range, GridStyleInfo style, StyleModifyType type)
        {
            switch (range.RangeType)
            {
                case GridRangeInfoType.Cols:
                    for (int c = range.Left; c <= range.Right; c++) model.ColStyles[c].ModifyStyle(style, type);
                    break;
                case GridRangeInfoType.Rows:
                    for (int r = range.Top; r <= range.Bottom; r++) model.RowStyles[r].ModifyStyle(style, type);
                    break;
                case GridRangeInfoType.Table:
                    model.TableStyle.ModifyStyle(style, type);
                    break;
                case GridRangeInfoType.Cells:
                    for (int r = range.Top; r <= range.Bottom; r++)
                        for (int c = range.Left; c <= range.Right; c++)
                            model.Data.GetOrCreate(r, c).ModifyStyle(style.Store, type);
                    break;
            }
            ModelChanged();
        }

        /// <summary>Ends the mouse action or edit in progress.</summary>
        public void NotifyCancelMode()
        {
            if (IsCurrentCellInEditMode) CancelEdit();
            Capture = false;
        }

        public new GridCurrentCell CurrentCell { get { return new GridCurrentCell(this); } }
        public GridViewLayout ViewLayout { get { return new GridViewLayout(this); } }

        public void SetRowHidden(int from, int to, bool hide) { HideRows.SetRange(from, to, hide); }

        internal void SetLines(bool horz, bool vert)
        {
            CellBorderStyle = horz && vert ? DataGridViewCellBorderStyle.Single
                : horz ? DataGridViewCellBorderStyle.SingleHorizontal
                : vert ? DataGridViewCellBorderStyle.SingleVertical : DataGridViewCellBorderStyle.None;
        }

        /// <summary>Makes the DataGridView's rows, columns, sizes, hidden and frozen parts match the model.</summary>
        private void SyncView()
        {
            if (syncing) return;
            syncing = true;
            pendingChange = false;
            try
            {
                int cols = Math.Max(0, model.ColCount), rows = cols == 0 ? 0 : Math.Max(0, model.RowCount);
                if (ColumnCount != cols)
                {
                    base.Rows.Clear();
                    touchedRows.Clear();
                    ColumnCount = cols;
                }
                if (base.RowCount != rows) { base.RowCount = rows; touchedRows.RemoveWhere(r => r >= rows); }
                ColumnHeadersVisible = !HideRows[0];
                RowHeadersVisible = !HideCols[0];
                ColumnHeadersHeight = Math.Max(4, RowHeights[0]);
                if (RowHeadersVisible) RowHeadersWidth = Math.Max(4, ColWidths[0]);
                RowTemplate.Height = Math.Max(2, model.DefaultRowHeight);
                for (int c = 0; c < cols; c++)
                {
                    var column = Columns[c];
                    column.SortMode = DataGridViewColumnSortMode.NotSortable;
                    column.Width = Math.Max(2, ColWidths[c + 1]);
                    column.Visible = !HideCols[c + 1];
                    column.Frozen = c < Cols.FrozenCount;
                }
                // Only rows that differ from the template are touched, so virtual rows stay shared.
                var special = new SortedSet<int>(touchedRows);
                foreach (int r in HideRows) special.Add(r - 1);
                foreach (var kv in RowHeights.Set) special.Add(kv.Key - 1);
                for (int r = 0; r < Math.Min(rows, Rows.FrozenCount); r++) special.Add(r);
                touchedRows.Clear();
                foreach (int r in special)
                {
                    if (r < 0 || r >= rows) continue;
                    var row = base.Rows[r];
                    row.Height = Math.Max(2, RowHeights[r + 1]);
                    bool visible = !HideRows[r + 1];
                    if (row.Visible != visible) row.Visible = visible;
                    row.Frozen = r < Rows.FrozenCount;
                    touchedRows.Add(r);
                }
                Invalidate();
            }
            finally { syncing = false; }
        }
        #endregion

        #region view events
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            SyncView();
        }

        protected override void OnCellValueNeeded(DataGridViewCellValueEventArgs e)
        {
            base.OnCellValueNeeded(e);
            e.Value = model[e.RowIndex + 1, e.ColumnIndex + 1].Text;
        }

        protected override void OnCellValuePushed(DataGridViewCellValueEventArgs e)
        {
            base.OnCellValuePushed(e);
            model[e.RowIndex + 1, e.ColumnIndex + 1].CellValue = e.Value;
        }

        protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
        {
            base.OnCellFormatting(e);
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;
            var style = model[e.RowIndex + 1, e.ColumnIndex + 1];
            if (!style.BackColor.IsEmpty) e.CellStyle.BackColor = style.BackColor;
            if (!style.TextColor.IsEmpty) e.CellStyle.ForeColor = style.TextColor;
            e.CellStyle.Font = style.GetFont(Font);
            e.CellStyle.WrapMode = style.WrapText && model.Options.WrapCell ? DataGridViewTriState.True : DataGridViewTriState.False;
            e.CellStyle.Alignment = Align(style.HorizontalAlignment, style.VerticalAlignment);
        }

        private static DataGridViewContentAlignment Align(GridHorizontalAlignment h, GridVerticalAlignment v)
        {
            int hi = (int)h, vi = (int)v;
            var table = new[,]
            {
                { DataGridViewContentAlignment.TopLeft, DataGridViewContentAlignment.TopCenter, DataGridViewContentAlignment.TopRight },
                { DataGridViewContentAlignment.MiddleLeft, DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleRight },
                { DataGridViewContentAlignment.BottomLeft, DataGridViewContentAlignment.BottomCenter, DataGridViewContentAlignment.BottomRight },
            };
            return table[vi, hi];
        }

        /// <summary>Headers show the text of grid row 0 / column 0; DrawCell may draw any cell itself.</summary>
        protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
        {
            base.OnCellPainting(e);
            if (e.Handled) return;
            int row = e.RowIndex + 1, col = e.ColumnIndex + 1;
            bool header = row == 0 || col == 0;
            if (!header && DrawCell == null) return;
            var style = model[row, col];
            var args = new GridDrawCellEventArgs(e.Graphics, renderer, e.CellBounds, row, col, style);
            if (DrawCell != null) DrawCell(this, args);
            if (!args.Cancel)
            {
                if (!header) return;
                renderer.Draw(e.Graphics, e.CellBounds, row, col, style);
            }
            e.Handled = true;
        }

        protected override void OnCellToolTipTextNeeded(DataGridViewCellToolTipTextNeededEventArgs e)
        {
            base.OnCellToolTipTextNeeded(e);
            var style = model[e.RowIndex + 1, e.ColumnIndex + 1];
            var args = new GridActivateToolTipEventArgs(e.RowIndex + 1, e.ColumnIndex + 1, style);
            if (ActivateToolTip != null) ActivateToolTip(this, args);
            e.ToolTipText = args.Cancel ? string.Empty : style.CellTipText;
        }

        protected override void OnCellBeginEdit(DataGridViewCellCancelEventArgs e)
        {
            base.OnCellBeginEdit(e);
            if (ReadOnly || model[e.RowIndex + 1, e.ColumnIndex + 1].ReadOnly) { e.Cancel = true; return; }
            if (CurrentCellStartEditing != null)
            {
                var ce = new CancelEventArgs();
                CurrentCellStartEditing(this, ce);
                e.Cancel = ce.Cancel;
            }
        }

        protected override void OnCellMouseDown(DataGridViewCellMouseEventArgs e)
        {
            int row = e.RowIndex + 1, col = e.ColumnIndex + 1;
            var me = new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
            var down = new GridCellMouseEventArgs(row, col, me);
            if (CellMouseDown != null) CellMouseDown(this, down);
            if (down.Cancel) return;
            if (row > 0 && col > 0)
            {
                var activating = new GridCurrentCellActivatingEventArgs(row, col);
                if (CurrentCellActivating != null) CurrentCellActivating(this, activating);
                var moving = new GridCurrentCellMovingEventArgs(row, col);
                if (!activating.Cancel && CurrentCellMoving != null) CurrentCellMoving(this, moving);
                if (activating.Cancel || moving.Cancel) return;
                col = activating.ColIndex;
            }
            var clicked = row == 0 && col == 0 ? GridRangeInfo.Table() : row == 0 ? GridRangeInfo.Col(col)
                : col == 0 || SelectionMode == DataGridViewSelectionMode.FullRowSelect ? GridRangeInfo.Row(row) : GridRangeInfo.Cell(row, col);
            var changing = new GridSelectionChangingEventArgs(clicked, clicked, GridSelectionReason.MouseDown);
            if (SelectionChanging != null) SelectionChanging(this, changing);
            if (changing.Cancel) return;
            base.OnCellMouseDown(e);
            if (col == 0 && row > 0 && e.ColumnIndex >= 0) SelectRange(GridRangeInfo.Row(row), true);
        }

        protected override void OnCellMouseUp(DataGridViewCellMouseEventArgs e)
        {
            base.OnCellMouseUp(e);
            if (CellMouseUp != null)
                CellMouseUp(this, new GridCellMouseEventArgs(e.RowIndex + 1, e.ColumnIndex + 1, new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta)));
        }

        protected override void OnCellMouseClick(DataGridViewCellMouseEventArgs e)
        {
            base.OnCellMouseClick(e);
            if (CellClick != null)
                CellClick(this, new GridCellClickEventArgs(e.RowIndex + 1, e.ColumnIndex + 1, new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta)));
        }

        protected override void OnCellMouseDoubleClick(DataGridViewCellMouseEventArgs e)
        {
            base.OnCellMouseDoubleClick(e);
            if (CellDoubleClick != null)
                CellDoubleClick(this, new GridCellClickEventArgs(e.RowIndex + 1, e.ColumnIndex + 1, new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta)));
        }

        protected override void OnCellMouseEnter(DataGridViewCellEventArgs e)
        {
            base.OnCellMouseEnter(e);
            if (CellMouseHoverEnter != null)
                CellMouseHoverEnter(this, new GridCellMouseEventArgs(e.RowIndex + 1, e.ColumnIndex + 1, new MouseEventArgs(MouseButtons, 0, 0, 0, 0)));
        }

        protected override void OnCellMouseLeave(DataGridViewCellEventArgs e)
        {
            base.OnCellMouseLeave(e);
            if (CellMouseHoverLeave != null)
                CellMouseHoverLeave(this, new GridCellMouseEventArgs(e.RowIndex + 1, e.ColumnIndex + 1, new MouseEventArgs(MouseButtons, 0, 0, 0, 0)));
        }

        protected override void OnCellMouseMove(DataGridViewCellMouseEventArgs e)
        {
            base.OnCellMouseMove(e);
            if (CellMouseHover != null)
                CellMouseHover(this, new GridCellMouseEventArgs(e.RowIndex + 1, e.ColumnIndex + 1, new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta)));
        }

        /// <summary>With false the Tab (Enter) key leaves the grid instead of moving between cells.</summary>
        public bool WantTabKey { get; set; }
        public bool WantEnterKey { get; set; }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            Keys key = keyData & Keys.KeyCode;
            if ((key == Keys.Tab && !WantTabKey) || (key == Keys.Enter && !WantEnterKey))
                return FindForm() != null && key == Keys.Tab ? FindForm().SelectNextControl(this, (keyData & Keys.Shift) == 0, true, true, true) : false;
            return base.ProcessDialogKey(keyData);
        }

        /// <summary>The client area that holds the cells actually shown (headers included).</summary>
        public Rectangle GetVisibleBounds()
        {
            int w = RowHeadersVisible ? RowHeadersWidth : 0, h = ColumnHeadersVisible ? ColumnHeadersHeight : 0;
            for (int c = 0; c < ColumnCount; c++) if (Columns[c].Displayed) w += Columns[c].Width;
            for (int r = 0; r < ((DataGridView)this).RowCount; r++)
                if (((DataGridView)this).Rows.GetRowState(r).HasFlag(DataGridViewElementStates.Displayed)) h += ((DataGridView)this).Rows.SharedRow(r).Height;
            return new Rectangle(0, 0, Math.Min(w, ClientSize.Width), Math.Min(h, ClientSize.Height));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (GridControlMouseMove != null)
            {
                var ce = new CancelMouseEventArgs(e);
                GridControlMouseMove(this, ce);
                if (ce.Cancel) return;
            }
            base.OnMouseMove(e);
            var hit = HitTest(e.X, e.Y);
            if (CellHitTest != null)
                CellHitTest(this, new GridCellHitTestEventArgs(hit.RowIndex + 1, hit.ColumnIndex + 1, e.Location));
            if (CellCursor != null)
            {
                var ce = new GridCellCursorEventArgs(hit.RowIndex + 1, hit.ColumnIndex + 1, Cursors.Default);
                CellCursor(this, ce);
                if (ce.Cursor != null) Cursor = ce.Cursor;
            }
        }

        /// <summary>
        /// ResizingColumns is raised here only for a double-click on a column divider, never while
        /// a divider is dragged, unlike Syncfusion's GridControl, which also raises it during a
        /// drag resize. OnRowDividerDoubleClick below does the same for ResizingRows.
        /// </summary>
        protected override void OnColumnDividerDoubleClick(DataGridViewColumnDividerDoubleClickEventArgs e)
        {
            var args = new GridResizingColumnsEventArgs(GridResizeCellsReason.ResizeToFit);
            if (ResizingColumns != null) ResizingColumns(this, args);
            if (args.Cancel) { e.Handled = true; return; }
            base.OnColumnDividerDoubleClick(e);
        }

        protected override void OnRowDividerDoubleClick(DataGridViewRowDividerDoubleClickEventArgs e)
        {
            var args = new GridResizingRowsEventArgs(GridResizeCellsReason.ResizeToFit);
            if (ResizingRows != null) ResizingRows(this, args);
            if (args.Cancel) { e.Handled = true; return; }
            base.OnRowDividerDoubleClick(e);
        }

        protected override void OnColumnWidthChanged(DataGridViewColumnEventArgs e)
        {
            base.OnColumnWidthChanged(e);
            if (!syncing && ColWidths[e.Column.Index + 1] != e.Column.Width) ColWidths[e.Column.Index + 1] = e.Column.Width;
        }

        /// <summary>
        /// The range passed is always GridRangeInfo.Empty in this stub, and the reason is only
        /// SelectionClear or Other. Syncfusion's GridControl reports the range that actually
        /// changed.
        /// </summary>
        protected override void OnSelectionChanged(EventArgs e)
        {
            base.OnSelectionChanged(e);
            if (!syncing && SelectionChanged != null)
                SelectionChanged(this, new GridSelectionChangedEventArgs(GridRangeInfo.Empty,
                    SelectedCells.Count == 0 ? GridSelectionReason.SelectionClear : GridSelectionReason.Other));
        }

        /// <summary>
        /// LeftColChanged and TopRowChanged are raised only from scroll events here, so setting
        /// LeftColIndex or TopRowIndex in code raises neither. Syncfusion's GridControl raises them
        /// whenever the top row or left column changes.
        /// </summary>
        protected override void OnScroll(ScrollEventArgs e)
        {
            base.OnScroll(e);
            if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
            {
                int left = LeftColIndex;
                if (left != lastLeftCol && LeftColChanged != null) LeftColChanged(this, new GridRowColIndexChangedEventArgs(lastLeftCol));
                lastLeftCol = left;
            }
            else
            {
                int top = TopRowIndex;
                if (top != lastTopRow)
                {
                    var changing = new GridRowColIndexChangingEventArgs(top);
                    if (TopRowChanging != null) TopRowChanging(this, changing);
                    if (changing.Cancel) { TopRowIndex = lastTopRow; return; }
                    if (TopRowChanged != null) TopRowChanged(this, new GridRowColIndexChangedEventArgs(lastTopRow));
                }
                lastTopRow = top;
            }
        }
        #endregion

        #region positions and selection
        /// <summary>The first scrolled-in (not frozen) column, in grid numbering.</summary>
        public int LeftColIndex
        {
            get { return FirstDisplayedScrollingColumnIndex + 1; }
            set
            {
                int c = value - 1;
                if (c >= 0 && c < ColumnCount && Columns[c].Visible && !Columns[c].Frozen) FirstDisplayedScrollingColumnIndex = c;
            }
        }

        public int TopRowIndex
        {
            get { return FirstDisplayedScrollingRowIndex + 1; }
            set
            {
                int r = value - 1;
                if (r >= 0 && r < base.RowCount && base.Rows[r].Visible && !base.Rows[r].Frozen) FirstDisplayedScrollingRowIndex = r;
            }
        }

        /// <summary>Pixel position of a column's left edge, counting the visible columns before it.</summary>
        public int ColIndexToHScrollPixelPos(int colIndex)
        {
            int x = 0;
            for (int c = 1; c < colIndex; c++)
                if (!HideCols[c]) x += ColWidths[c];
            return x;
        }

        public bool PointToRowCol(Point pt, out int rowIndex, out int colIndex)
        {
            var hit = HitTest(pt.X, pt.Y);
            rowIndex = hit.RowIndex + 1;
            colIndex = hit.ColumnIndex + 1;
            return hit.Type != DataGridViewHitTestType.None;
        }

        public bool ScrollCellInView(int rowIndex, int colIndex)
        {
            if (rowIndex > 0 && rowIndex <= base.RowCount && base.Rows[rowIndex - 1].Visible && !base.Rows[rowIndex - 1].Frozen)
                FirstDisplayedScrollingRowIndex = rowIndex - 1;
            if (colIndex > 0 && colIndex <= ColumnCount && Columns[colIndex - 1].Visible && !Columns[colIndex - 1].Frozen)
                FirstDisplayedScrollingColumnIndex = colIndex - 1;
            return true;
        }

        public bool ScrollCellInView(GridRangeInfo range) { return ScrollCellInView(Math.Max(1, range.Top), Math.Max(1, range.Left)); }

        internal void SelectRange(GridRangeInfo range, bool select)
        {
            if (range.IsTable) { if (select) SelectAll(); else ClearSelection(); return; }
            int rows = base.RowCount, cols = ColumnCount;
            for (int r = 0; r < rows; r++)
            {
                if (!range.ContainsRow(r + 1)) continue;
                if (SelectionMode == DataGridViewSelectionMode.FullRowSelect || range.IsRows) { base.Rows[r].Selected = select; continue; }
                for (int c = 0; c < cols; c++)
                    if (range.ContainsCol(c + 1)) base.Rows[r].Cells[c].Selected = select;
            }
        }

        internal GridRangeInfoList GetSelectedColumnRanges()
        {
            var list = new GridRangeInfoList();
            foreach (int c in new SortedSet<int>(SelectedCells.Cast<DataGridViewCell>().Select(x => x.ColumnIndex + 1)))
            {
                if (list.Count > 0 && list[list.Count - 1].Right == c - 1) list[list.Count - 1] = GridRangeInfo.Cols(list[list.Count - 1].Left, c);
                else list.Add(GridRangeInfo.Col(c));
            }
            return list;
        }

        /// <summary>
        /// Selected rows as row ranges (merged when consecutive; a row counts when all its visible cells are
        /// selected, or with rowsOnly when any is), and the other selected cells as cell ranges.
        /// </summary>
        internal GridRangeInfoList GetSelectedRanges(bool rowsOnly)
        {
            var list = new GridRangeInfoList();
            var cells = SelectedCells.Cast<DataGridViewCell>().ToList();
            int visibleCols = Columns.Cast<DataGridViewColumn>().Count(c => c.Visible);
            var byRow = cells.GroupBy(c => c.RowIndex).ToDictionary(g => g.Key, g => g.Count(c => c.Visible));
            var rowSet = new SortedSet<int>(byRow.Where(kv => rowsOnly || kv.Value >= visibleCols).Select(kv => kv.Key + 1));
            foreach (DataGridViewRow r in SelectedRows) rowSet.Add(r.Index + 1);
            int start = -1, prev = -1;
            foreach (int r in rowSet)
            {
                if (start < 0) start = r;
                else if (r != prev + 1) { list.Add(GridRangeInfo.Rows(start, prev)); start = r; }
                prev = r;
            }
            if (start >= 0) list.Add(GridRangeInfo.Rows(start, prev));
            if (!rowsOnly)
                foreach (var c in cells.Where(c => !rowSet.Contains(c.RowIndex + 1)).OrderBy(c => c.RowIndex).ThenBy(c => c.ColumnIndex))
                    list.Add(GridRangeInfo.Cell(c.RowIndex + 1, c.ColumnIndex + 1));
            return list;
        }
        #endregion
    }
}
