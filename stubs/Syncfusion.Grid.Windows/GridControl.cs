// Stands in for Syncfusion.Grid.Windows' GridControl and GridModel: a grid built on WinForms DataGridView
// in virtual mode. Grid row 0 is the column header row and grid column 0 the row header column; data cells
// are rows 1..RowCount and columns 1..ColCount. A cell's look and text come from its stored style, its
// row and column styles, and the QueryCellInfo event. Written from the program's callers.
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
    /// <summary>The stored cell values (styles) of a grid.</summary>
    public class GridData
    {
        private readonly Dictionary<long, GridStyleInfoStore> cells = new Dictionary<long, GridStyleInfoStore>();
        private readonly GridModel model;

        internal GridData(GridModel model) { this.model = model; }

        public int RowCount { get; set; }
        public int ColCount { get; set; }

        private static long Key(int row, int col) { return ((long)row << 32) | (uint)col; }

        /// <summary>The stored style of a cell, or null when nothing was stored there.</summary>
        public GridStyleInfoStore this[int row, int col]
        {
            get { GridStyleInfoStore s; return cells.TryGetValue(Key(row, col), out s) ? s : null; }
            set
            {
                if (value == null) cells.Remove(Key(row, col)); else cells[Key(row, col)] = value;
                model.Changed();
            }
        }

        internal GridStyleInfoStore GetOrCreate(int row, int col)
        {
            GridStyleInfoStore s;
            if (!cells.TryGetValue(Key(row, col), out s)) cells[Key(row, col)] = s = new GridStyleInfoStore();
            return s;
        }

        internal void Clear(GridRangeInfo range)
        {
            foreach (var k in cells.Keys.ToList())
                if (range.Contains((int)(k >> 32), (int)(uint)k)) cells.Remove(k);
        }
    }

    /// <summary>
    /// Only WrapCell and ListBoxSelectionMode take effect in this stub, through the grid's
    /// formatting and selection code; the other options are only stored, whereas in Syncfusion each
    /// one changes how the grid behaves.
    /// </summary>
    public class GridModelOptions
    {
        public bool DisplayEmptyColumns { get; set; }
        public bool DisplayEmptyRows { get; set; }
        public bool ExcelLikeCurrentCell { get; set; }
        public MouseButtons SelectCellsMouseButtonsMask { get; set; }
        public SelectionMode ListBoxSelectionMode { get; set; }
        public bool MulitExtendedArrowKeySelect { get; set; }
        public bool WrapCell { get; set; }
        public GridShowCurrentCellBorder ShowCurrentCellBorderBehavior { get; set; }
    }

    /// <summary>Grid-wide drawing settings; grid line colour and line display go to the DataGridView.</summary>
    public class GridProperties
    {
        private readonly GridControl grid;

        internal GridProperties(GridControl grid) { this.grid = grid; }

        public Color GridLineColor
        {
            get { return grid.GridColor; }
            set { grid.GridColor = value; }
        }

        public bool DisplayHorzLines
        {
            get { return grid.CellBorderStyle == DataGridViewCellBorderStyle.Single || grid.CellBorderStyle == DataGridViewCellBorderStyle.SingleHorizontal; }
            set { grid.SetLines(value, DisplayVertLines); }
        }

        public bool DisplayVertLines
        {
            get { return grid.CellBorderStyle == DataGridViewCellBorderStyle.Single || grid.CellBorderStyle == DataGridViewCellBorderStyle.SingleVertical; }
            set { grid.SetLines(DisplayHorzLines, value); }
        }

        public Color BackgroundColor
        {
            get { return grid.BackgroundColor; }
            set { grid.BackgroundColor = value; }
        }

        /// <summary>
        /// The print settings are only stored, since this stub does not print; in Syncfusion they
        /// control what a printed grid shows.
        /// </summary>
        public bool PrintVertLines { get; set; }
        public bool PrintHorzLines { get; set; }
        public bool PrintColHeader { get; set; }
        public bool PrintFrame { get; set; }
    }

    /// <summary>
    /// Enabled is only stored, and no change is recorded; Syncfusion's command stack records cell
    /// changes for undo and redo.
    /// </summary>
    public class GridCommandStack
    {
        public bool Enabled { get; set; }
    }

    /// <summary>Which rows (or columns) are hidden.</summary>
    public class GridModelHideRowColsIndexer : IEnumerable<int>
    {
        private readonly SortedSet<int> hidden = new SortedSet<int>();
        private readonly GridModel model;

        internal GridModelHideRowColsIndexer(GridModel model) { this.model = model; }

        public bool this[int index]
        {
            get { return hidden.Contains(index); }
            set
            {
                if (value ? hidden.Add(index) : hidden.Remove(index)) model.Changed();
            }
        }

        public void SetRange(int from, int to, bool hide)
        {
            for (int i = from; i <= to; i++) { if (hide) hidden.Add(i); else hidden.Remove(i); }
            model.Changed();
        }

        public void ResetRange(int from, int to) { SetRange(from, to, false); }

        internal void Clear() { hidden.Clear(); model.Changed(); }

        public IEnumerator<int> GetEnumerator() { return hidden.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Row heights or column widths; unset ones take the default size.</summary>
    public class GridModelRowColSizeIndexer
    {
        private readonly Dictionary<int, int> sizes = new Dictionary<int, int>();
        private readonly GridModel model;
        private readonly bool rows;

        internal GridModelRowColSizeIndexer(GridModel model, bool rows) { this.model = model; this.rows = rows; }

        public int this[int index]
        {
            get { int v; return sizes.TryGetValue(index, out v) ? v : (rows ? model.DefaultRowHeight : model.DefaultColWidth); }
            set { sizes[index] = value; model.Changed(); }
        }

        /// <summary>Sizes the columns (or rows) of the range to fit the text of their cells.</summary>
        public void ResizeToFit(GridRangeInfo range)
        {
            var grid = model.Grid;
            using (var g = grid.CreateGraphics())
            {
                int first = rows ? range.Top : range.Left, last = rows ? range.Bottom : range.Right;
                if (range.IsTable || (rows ? range.IsCols : range.IsRows)) { first = 0; last = rows ? model.RowCount : model.ColCount; }
                for (int i = first; i <= last; i++)
                {
                    int best = 0;
                    int count = rows ? model.ColCount : model.RowCount;
                    for (int j = 0; j <= count; j++)
                    {
                        var style = rows ? model[i, j] : model[j, i];
                        var size = g.MeasureString(style.Text, style.GetFont(grid.Font));
                        best = Math.Max(best, (int)Math.Ceiling(rows ? size.Height : size.Width) + 6);
                    }
                    if (best > 0) sizes[i] = best;
                }
            }
            model.Changed();
        }

        internal IEnumerable<KeyValuePair<int, int>> Set { get { return sizes; } }
    }

    public class GridModelRowColOperations
    {
        private readonly GridModel model;
        private int frozenCount;

        internal GridModelRowColOperations(GridModel model) { this.model = model; }

        public int FrozenCount
        {
            get { return frozenCount; }
            set { frozenCount = value; model.Changed(); }
        }
    }

    public class GridRowColStyles
    {
        private readonly Dictionary<int, GridStyleInfo> styles = new Dictionary<int, GridStyleInfo>();

        public GridStyleInfo this[int index]
        {
            get
            {
                GridStyleInfo s;
                if (!styles.TryGetValue(index, out s)) styles[index] = s = new GridStyleInfo();
                return s;
            }
        }

        internal GridStyleInfo Find(int index) { GridStyleInfo s; return styles.TryGetValue(index, out s) ? s : null; }
        internal void Clear() { styles.Clear(); }
    }

    public class GridColHidden
    {
        public GridColHidden(int index) { Index = index; }
        public int Index { get; set; }
    }

    public class GridRowHidden
    {
        public GridRowHidden(int index) { Index = index; }
        public int Index { get; set; }
    }

    /// <summary>A row's height; read and written through to the grid.</summary>
    public class GridRowHeight
    {
        private GridModel model;
        private int height;

        public GridRowHeight(int index, int height) { Index = index; this.height = height; }
        internal GridRowHeight(GridModel model, int index) { this.model = model; Index = index; }

        public int Index { get; set; }
        public int Height
        {
            get { return model == null ? height : model.RowHeights[Index]; }
            set { if (model == null) height = value; else model.RowHeights[Index] = value; }
        }
        internal int StoredHeight { get { return height; } }
    }

    /// <summary>A column's width; read and written through to the grid.</summary>
    public class GridColWidth
    {
        private GridModel model;
        private int width;

        public GridColWidth(int index, int width) { Index = index; this.width = width; }
        internal GridColWidth(GridModel model, int index) { this.model = model; Index = index; }

        public int Index { get; set; }
        public int Width
        {
            get { return model == null ? width : model.ColWidths[Index]; }
            set { if (model == null) width = value; else model.ColWidths[Index] = value; }
        }
        internal int StoredWidth { get { return width; } }
    }

    /// <summary>Designer-style lists of hidden rows/columns and sizes; each entry goes to the grid.</summary>
    public class GridHiddenCollection<T>
    {
        private readonly Action<T> add;
        private readonly Action clear;

        internal GridHiddenCollection(Action<T> add, Action clear) { this.add = add; this.clear = clear; }

        public void Add(T item) { add(item); }
        public void AddRange(T[] items) { foreach (var i in items) add(i); }
        public void Clear() { clear(); }
    }

    public class GridRowHeightCollection : GridHiddenCollection<GridRowHeight>
    {
        private readonly GridModel model;
        internal GridRowHeightCollection(GridModel model) : base(h => model.RowHeights[h.Index] = h.StoredHeight, () => { }) { this.model = model; }
        public GridRowHeight this[int index] { get { return new GridRowHeight(model, index); } }
    }

    public class GridColWidthCollection : GridHiddenCollection<GridColWidth>
    {
        private readonly GridModel model;
        internal GridColWidthCollection(GridModel model) : base(w => model.ColWidths[w.Index] = w.StoredWidth, () => { }) { this.model = model; }
        public GridColWidth this[int index] { get { return new GridColWidth(model, index); } }
    }

    /// <summary>Covered (merged) ranges. The DataGridView draws no merged cells, so none is kept.</summary>
    public class GridCoveredRangesCollection
    {
        /// <summary>
        /// In this stub Find always returns false and an empty range; Syncfusion returns true and
        /// the covered range when the cell lies inside one.
        /// </summary>
        public bool Find(int rowIndex, int colIndex, out GridRangeInfo range)
        {
            range = GridRangeInfo.Empty;
            return false;
        }
    }

    /// <summary>The selected ranges, read from and written to the DataGridView's selection.</summary>
    public class GridModelSelections
    {
        private readonly GridControl grid;

        internal GridModelSelections(GridControl grid) { this.grid = grid; }

        public GridRangeInfoList Ranges { get { return grid.GetSelectedRanges(false); } }

        public int Count { get { return Ranges.Count; } }

        public void Add(GridRangeInfo range) { grid.SelectRange(range, true); }

        public void Remove(GridRangeInfo range) { grid.SelectRange(range, false); }

        public void Clear() { Clear(true); }

        /// <summary>
        /// notify is ignored in this stub; in Syncfusion, passing false clears the selection
        /// without raising the selection events.
        /// </summary>
        public void Clear(bool notify) { grid.ClearSelection(); }

        public void SelectRange(GridRangeInfo range, bool select) { grid.SelectRange(range, select); }

        /// <summary>The columns that hold a selected cell, as column ranges.</summary>
        public GridRangeInfoList GetSelectedCols(bool bRangeColsOnly, bool considerCurrentCell) { return grid.GetSelectedColumnRanges(); }

        public GridRangeInfoList GetSelectedCols() { return grid.GetSelectedColumnRanges(); }

        /// <summary>The selected ranges; false when nothing is selected.</summary>
        public bool GetSelectedRanges(out GridRangeInfoList ranges, bool considerCurrentCell)
        {
            ranges = grid.GetSelectedRanges(false);
            if (ranges.Count == 0 && considerCurrentCell && grid.CurrentCell.RowIndex > 0)
                ranges.Add(GridRangeInfo.Cell(grid.CurrentCell.RowIndex, grid.CurrentCell.ColIndex));
            return ranges.Count > 0;
        }

        /// <summary>The rows that hold a selected cell, as row ranges.</summary>
        public GridRangeInfoList GetSelectedRows(bool bRangeRowsOnly, bool considerCurrentCell)
        {
            return grid.GetSelectedRanges(true);
        }
    }

    /// <summary>The data and layout of a grid.</summary>
    public class GridModel
    {
        public static bool AllowNewGridVolatileData { get; set; }

        private readonly GridControl grid;
        private int defaultRowHeight = 20, defaultColWidth = 65;

        internal GridModel(GridControl grid)
        {
            this.grid = grid;
            Data = new GridData(this);
            Options = new GridModelOptions();
            Properties = new GridProperties(grid);
            CommandStack = new GridCommandStack();
            HideRows = new GridModelHideRowColsIndexer(this);
            HideCols = new GridModelHideRowColsIndexer(this);
            RowHeights = new GridModelRowColSizeIndexer(this, true);
            ColWidths = new GridModelRowColSizeIndexer(this, false);
            Rows = new GridModelRowColOperations(this);
            Cols = new GridModelRowColOperations(this);
            RowStyles = new GridRowColStyles();
            ColStyles = new GridRowColStyles();
            BaseStylesMap = new GridBaseStylesMap();
            CoveredRanges = new GridCoveredRangesCollection();
            TableStyle = new GridStyleInfo();
            Data.RowCount = 10;
            Data.ColCount = 10;
        }

        internal GridControl Grid { get { return grid; } }
        public GridData Data { get; private set; }
        public GridModelOptions Options { get; private set; }
        public GridProperties Properties { get; private set; }
        public GridCommandStack CommandStack { get; private set; }
        public GridModelHideRowColsIndexer HideRows { get; private set; }
        public GridModelHideRowColsIndexer HideCols { get; private set; }
        public GridModelRowColSizeIndexer RowHeights { get; private set; }
        public GridModelRowColSizeIndexer ColWidths { get; private set; }
        public GridModelRowColOperations Rows { get; private set; }
        public GridModelRowColOperations Cols { get; private set; }
        public GridRowColStyles RowStyles { get; private set; }
        public GridRowColStyles ColStyles { get; private set; }
        public GridStyleInfo TableStyle { get; private set; }
        public GridBaseStylesMap BaseStylesMap { get; set; }
        public GridCoveredRangesCollection CoveredRanges { get; private set; }
        public GridModelSelections Selections { get { return grid.Selections; } }

        public int DefaultRowHeight
        {
            get { return defaultRowHeight; }
            set { defaultRowHeight = value; Changed(); }
        }

        public int DefaultColWidth
        {
            get { return defaultColWidth; }
            set { defaultColWidth = value; Changed(); }
        }

        /// <summary>Data rows; the QueryRowCount event may give another count.</summary>
        public int RowCount
        {
            get { return grid.QueryCount(true, Data.RowCount); }
            set { Data.RowCount = value; Changed(); }
        }

        public int ColCount
        {
            get { return grid.QueryCount(false, Data.ColCount); }
            set { Data.ColCount = value; Changed(); }
        }

        /// <summary>
        /// The cell's style: base styles, table, column and row styles, the stored cell style, then what
        /// QueryCellInfo adds. Values set on it are stored in the cell.
        /// </summary>
        public GridStyleInfo this[int rowIndex, int colIndex]
        {
            get
            {
                var store = new GridStyleInfoStore();
                var composed = new GridStyleInfo(store);
                var stored = Data[rowIndex, colIndex];
                var rowStyle = RowStyles.Find(rowIndex);
                var colStyle = ColStyles.Find(colIndex);
                composed.ModifyStyle(TableStyle, StyleModifyType.Override);
                if (colStyle != null) composed.ModifyStyle(colStyle, StyleModifyType.Override);
                if (rowStyle != null) composed.ModifyStyle(rowStyle, StyleModifyType.Override);
                if (stored != null) store.ModifyStyle(stored, StyleModifyType.Override);
                grid.QueryCell(rowIndex, colIndex, composed);
                // Defaults from the named base style, then from "Standard" (headers from "Header").
                var baseStyle = composed.BaseStyle != null ? BaseStylesMap.Find(composed.BaseStyle) : null;
                if (baseStyle != null) composed.ModifyStyle(baseStyle.StyleInfo, StyleModifyType.ApplyNew);
                if (rowIndex == 0 || colIndex == 0)
                {
                    var header = BaseStylesMap.Find(rowIndex == 0 ? "Column Header" : "Row Header");
                    if (header != null) composed.ModifyStyle(header.StyleInfo, StyleModifyType.ApplyNew);
                    header = BaseStylesMap.Find("Header");
                    if (header != null) composed.ModifyStyle(header.StyleInfo, StyleModifyType.ApplyNew);
                }
                var standard = BaseStylesMap.Find("Standard");
                if (standard != null) composed.ModifyStyle(standard.StyleInfo, StyleModifyType.ApplyNew);
                return new GridStyleInfo(store, (p, v) => { Data.GetOrCreate(rowIndex, colIndex).SetValue(p, v); Changed(); });
            }
        }

        internal void Changed() { grid.ModelChanged(); }
    }

    /// <summary>Draws a cell: background, then text, as the style says.</summary>
    public class GridCellRenderer
    {
        private readonly GridControl grid;

        internal GridCellRenderer(GridControl grid) { this.grid = grid; }

        public void Draw(Graphics g, Rectangle bounds, int rowIndex, int colIndex, GridStyleInfo style)
        {
            Color back = style.BackColor;
            if (back.IsEmpty) back = rowIndex == 0 || colIndex == 0 ? SystemColors.Control : grid.DefaultCellStyle.BackColor;
            using (var b = new SolidBrush(back)) g.FillRectangle(b, bounds);
            Color fore = style.TextColor.IsEmpty ? grid.ForeColor : style.TextColor;
            using (var b = new SolidBrush(fore))
            using (var sf = new StringFormat())
            {
                sf.Alignment = style.HorizontalAlignment == GridHorizontalAlignment.Center ? StringAlignment.Center
                    : style.HorizontalAlignment == GridHorizontalAlignment.Right ? StringAlignment.Far : StringAlignment.Near;
                sf.LineAlignment = style.VerticalAlignment == GridVerticalAlignment.Middle ? StringAlignment.Center
                    : style.VerticalAlignment == GridVerticalAlignment.Bottom ? StringAlignment.Far : StringAlignment.Near;
                sf.Trimming = style.Trimming;
                g.DrawString(style.Text, style.GetFont(grid.Font), b, bounds, sf);
            }
            using (var p = new Pen(grid.GridColor))
                g.DrawRectangle(p, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
        }
    }

    /// <summary>The current cell; it follows the DataGridView's current cell.</summary>
    public class GridCurrentCell
    {
        private readonly GridControl grid;

        internal GridCurrentCell(GridControl grid) { this.grid = grid; }

        public int RowIndex { get { var c = ((DataGridView)grid).CurrentCell; return c == null ? -1 : c.RowIndex + 1; } }
        public int ColIndex { get { var c = ((DataGridView)grid).CurrentCell; return c == null ? -1 : c.ColumnIndex + 1; } }
        public bool IsEditing { get { return grid.IsCurrentCellInEditMode; } }

        /// <summary>Ends editing (discarding the edit when asked) and leaves no current cell.</summary>
        public bool Deactivate(bool discardChanges)
        {
            if (grid.IsCurrentCellInEditMode) { if (discardChanges) grid.CancelEdit(); else grid.EndEdit(); }
            try { ((DataGridView)grid).CurrentCell = null; } catch (InvalidOperationException) { return false; }
            return true;
        }

        public bool MoveTo(int rowIndex, int colIndex) { return MoveTo(GridRangeInfo.Cell(rowIndex, colIndex), GridSetCurrentCellOptions.None); }

        public bool MoveTo(GridRangeInfo cell, GridSetCurrentCellOptions options)
        {
            int r = cell.Top - 1, c = cell.Left - 1;
            if (r < 0 || c < 0 || r >= ((DataGridView)grid).RowCount || c >= grid.ColumnCount) return false;
            var keep = (options & GridSetCurrentCellOptions.KeepSelection) != 0 ? grid.SelectedCells.Cast<DataGridViewCell>().ToList() : null;
            ((DataGridView)grid).CurrentCell = ((DataGridView)grid).Rows[r].Cells[c];
            if (keep != null) foreach (var k in keep) k.Selected = true;
            if ((options & GridSetCurrentCellOptions.ScrollInView) != 0) grid.ScrollCellInView(cell.Top, cell.Left);
            return true;
        }
    }

    /// <summary>What part of the grid is on screen.</summary>
    public class GridViewLayout
    {
        private readonly GridControl grid;

        internal GridViewLayout(GridControl grid) { this.grid = grid; }

        public GridRangeInfo VisibleCellsRange
        {
            get
            {
                int top = grid.TopRowIndex, left = grid.LeftColIndex;
                int bottom = top + Math.Max(0, ((DataGridView)grid).DisplayedRowCount(true) - 1);
                int right = left + Math.Max(0, grid.DisplayedColumnCount(true) - 1);
                return GridRangeInfo.Cells(top, left, bottom, right);
            }
        }
    }

    /// <summary>The state of a scroll bar of the grid.</summary>
    public class GridScrollBar
    {
        private readonly GridControl grid;
        private readonly bool horizontal;

        internal GridScrollBar(GridControl grid, bool horizontal) { this.grid = grid; this.horizontal = horizontal; }

        /// <summary>True while the grid's drawing is suspended (BeginUpdate).</summary>
        public bool Locked { get { return grid.UpdateDepth > 0; } }

        public int Minimum { get { return 0; } }

        /// <summary>Recomputes the scroll bar from the grid's current size and contents.</summary>
        public void InitScrollBar() { grid.PerformLayout(); }

        public int Maximum
        {
            get { return horizontal ? Math.Max(0, grid.ColCount) : Math.Max(0, grid.RowCount); }
        }

        /// <summary>The first scrolled-in column (or row) index.</summary>
        public int Value
        {
            get { return horizontal ? grid.LeftColIndex : grid.TopRowIndex; }
            set { if (horizontal) grid.LeftColIndex = value; else grid.TopRowIndex = value; }
        }
    }
}
