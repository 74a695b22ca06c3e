// Stands in for Syncfusion.Grid.Windows: the grid's event arguments and small enums.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Grid
{
    [Flags]
    public enum GridSelectionFlags
    {
        None = 0, Row = 1, Column = 2, Table = 4, Cell = 8, Multiple = 16, Shift = 32, Keyboard = 64, AlphaBlend = 128,
        Any = Row | Column | Table | Cell | Multiple | Shift | Keyboard
    }

    public enum GridSerializeCellsBehavior { SerializeAsRangeStylesIntoCode, SerializeIntoCode, SerializeIntoResource }
    [Flags] public enum GridResizeCellsBehavior { None = 0, ResizeAll = 1, ResizeSingle = 2, InsideGrid = 4, OutlineHeaders = 8, OutlineBounds = 16, ResizeByColumnHeader = 32 }
    public enum GridResizeCellsReason { MouseMove, MouseUp, ResizeToFit, CancelMode }
    public enum GridSelectionReason { SetCurrentCell, MouseDown, MouseMove, MouseUp, SelectRange, SelectionClear, KeyPressed, Other }
    [Flags] public enum GridSetCurrentCellOptions { None = 0, SetFocus = 1, ScrollInView = 2, KeepSelection = 4 }
    public enum GridScrollbarMode { Automatic, Enabled, Disabled, Shared }
    public enum GridDirectionType { None, Left, Right, Top, Bottom }
    public enum GridShowCurrentCellBorder { AlwaysVisible, HideAlways, WhenGridActive, GrayWhenLostFocus }

    public class GridCellEventArgsBase : EventArgs
    {
        public GridCellEventArgsBase(int rowIndex, int colIndex) { RowIndex = rowIndex; ColIndex = colIndex; }
        public int RowIndex { get; private set; }
        public int ColIndex { get; private set; }
    }

    public class GridCellCancelEventArgs : CancelEventArgs
    {
        public GridCellCancelEventArgs(int rowIndex, int colIndex) { RowIndex = rowIndex; ColIndex = colIndex; }
        public int RowIndex { get; private set; }
        public int ColIndex { get; protected set; }
    }

    public class GridQueryCellInfoEventArgs : GridCellEventArgsBase
    {
        public GridQueryCellInfoEventArgs(int rowIndex, int colIndex, GridStyleInfo style) : base(rowIndex, colIndex) { Style = style; }
        public GridStyleInfo Style { get; private set; }
        public bool Handled { get; set; }
    }
    public delegate void GridQueryCellInfoEventHandler(object sender, GridQueryCellInfoEventArgs e);

    public class GridRowColCountEventArgs : EventArgs
    {
        public GridRowColCountEventArgs(int count) { Count = count; }
        public int Count { get; set; }
        public bool Handled { get; set; }
    }
    public delegate void GridRowColCountEventHandler(object sender, GridRowColCountEventArgs e);

    public class GridCellClickEventArgs : GridCellCancelEventArgs
    {
        public GridCellClickEventArgs(int rowIndex, int colIndex, MouseEventArgs e) : base(rowIndex, colIndex) { MouseEventArgs = e; }
        public MouseEventArgs MouseEventArgs { get; private set; }
    }
    public delegate void GridCellClickEventHandler(object sender, GridCellClickEventArgs e);

    public class GridCellMouseEventArgs : GridCellCancelEventArgs
    {
        public GridCellMouseEventArgs(int rowIndex, int colIndex, MouseEventArgs e) : base(rowIndex, colIndex) { MouseEventArgs = e; }
        public MouseEventArgs MouseEventArgs { get; private set; }
    }
    public delegate void GridCellMouseEventHandler(object sender, GridCellMouseEventArgs e);

    public class GridCellCursorEventArgs : GridCellCancelEventArgs
    {
        public GridCellCursorEventArgs(int rowIndex, int colIndex, Cursor cursor) : base(rowIndex, colIndex) { Cursor = cursor; }
        public Cursor Cursor { get; set; }
    }
    public delegate void GridCellCursorEventHandler(object sender, GridCellCursorEventArgs e);

    public class GridCellHitTestEventArgs : GridCellEventArgsBase
    {
        public GridCellHitTestEventArgs(int rowIndex, int colIndex, Point point) : base(rowIndex, colIndex) { Point = point; }
        public Point Point { get; private set; }
        public int Result { get; set; }
    }
    public delegate void GridCellHitTestEventHandler(object sender, GridCellHitTestEventArgs e);

    public class GridActivateToolTipEventArgs : GridCellCancelEventArgs
    {
        public GridActivateToolTipEventArgs(int rowIndex, int colIndex, GridStyleInfo style) : base(rowIndex, colIndex) { Style = style; }
        public GridStyleInfo Style { get; private set; }
    }
    public delegate void GridActivateToolTipEventHandler(object sender, GridActivateToolTipEventArgs e);

    public class GridCurrentCellActivatingEventArgs : GridCellCancelEventArgs
    {
        public GridCurrentCellActivatingEventArgs(int rowIndex, int colIndex) : base(rowIndex, colIndex) { }
        /// <summary>A handler may move the activation to another column (0: the row header, whole row).</summary>
        public new int ColIndex { get { return base.ColIndex; } set { base.ColIndex = value; } }
    }
    public delegate void GridCurrentCellActivatingEventHandler(object sender, GridCurrentCellActivatingEventArgs e);

    public class GridCurrentCellMovingEventArgs : GridCellCancelEventArgs
    {
        public GridCurrentCellMovingEventArgs(int rowIndex, int colIndex) : base(rowIndex, colIndex) { }
    }
    public delegate void GridCurrentCellMovingEventHandler(object sender, GridCurrentCellMovingEventArgs e);

    public class GridDrawCellEventArgs : CancelEventArgs
    {
        public GridDrawCellEventArgs(Graphics graphics, GridCellRenderer renderer, Rectangle bounds, int rowIndex, int colIndex, GridStyleInfo style)
        {
            Graphics = graphics; Renderer = renderer; Bounds = bounds; RowIndex = rowIndex; ColIndex = colIndex; Style = style;
        }
        public Graphics Graphics { get; private set; }
        public GridCellRenderer Renderer { get; private set; }
        public Rectangle Bounds { get; private set; }
        public int RowIndex { get; private set; }
        public int ColIndex { get; private set; }
        public GridStyleInfo Style { get; private set; }
    }
    public delegate void GridDrawCellEventHandler(object sender, GridDrawCellEventArgs e);

    public class GridResizingColumnsEventArgs : CancelEventArgs
    {
        public GridResizingColumnsEventArgs(GridResizeCellsReason reason) { Reason = reason; }
        public GridResizeCellsReason Reason { get; private set; }
    }
    public delegate void GridResizingColumnsEventHandler(object sender, GridResizingColumnsEventArgs e);

    public class GridResizingRowsEventArgs : CancelEventArgs
    {
        public GridResizingRowsEventArgs(GridResizeCellsReason reason) { Reason = reason; }
        public GridResizeCellsReason Reason { get; private set; }
    }
    public delegate void GridResizingRowsEventHandler(object sender, GridResizingRowsEventArgs e);

    public class GridSelectionChangingEventArgs : CancelEventArgs
    {
        public GridSelectionChangingEventArgs(GridRangeInfo range, GridRangeInfo clickRange, GridSelectionReason reason)
        {
            Range = range; ClickRange = clickRange; Reason = reason;
        }
        public GridRangeInfo Range { get; private set; }
        public GridRangeInfo ClickRange { get; private set; }
        public GridSelectionReason Reason { get; private set; }
    }
    public delegate void GridSelectionChangingEventHandler(object sender, GridSelectionChangingEventArgs e);

    public class GridSelectionChangedEventArgs : EventArgs
    {
        public GridSelectionChangedEventArgs(GridRangeInfo range, GridSelectionReason reason) { Range = range; Reason = reason; }
        public GridRangeInfo Range { get; private set; }
        public GridSelectionReason Reason { get; private set; }
    }
    public delegate void GridSelectionChangedEventHandler(object sender, GridSelectionChangedEventArgs e);

    public class GridSelectionDragEventArgs : CancelEventArgs
    {
        public GridSelectionDragEventArgs(GridRangeInfo range) { Range = range; }
        public GridRangeInfo Range { get; private set; }
    }
    public delegate void GridSelectionDragEventHandler(object sender, GridSelectionDragEventArgs e);

    public class GridRowColIndexChangedEventArgs : EventArgs
    {
        public GridRowColIndexChangedEventArgs(int index) { Index = index; }
        public int Index { get; private set; }
    }
    public delegate void GridRowColIndexChangedEventHandler(object sender, GridRowColIndexChangedEventArgs e);

    public class GridRowColIndexChangingEventArgs : CancelEventArgs
    {
        public GridRowColIndexChangingEventArgs(int index) { Index = index; }
        public int Index { get; private set; }
    }
    public delegate void GridRowColIndexChangingEventHandler(object sender, GridRowColIndexChangingEventArgs e);
}
