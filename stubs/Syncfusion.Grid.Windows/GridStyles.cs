// Stands in for Syncfusion.Grid.Windows: cell styles, base styles and ranges of the grid stand-in.
// Written from the program's callers; not the vendor's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Syncfusion.Drawing;
using Syncfusion.Styles;

namespace Syncfusion.Grid
{
    /// <summary>The program imports this namespace without using a type of it.</summary>
    internal static class NamespaceAnchor { }
}

namespace Syncfusion.Windows.Forms.Grid
{
    public enum GridHorizontalAlignment { Left, Center, Right }
    public enum GridVerticalAlignment { Top, Middle, Bottom }
    public enum GridBorderStyle { None, Solid, Dotted, Dashed }

    public class GridBorder
    {
        public GridBorder(GridBorderStyle style) : this(style, Color.Black) { }
        public GridBorder(GridBorderStyle style, Color color) { Style = style; Color = color; }
        public GridBorderStyle Style { get; private set; }
        public Color Color { get; private set; }
    }

    public class GridBordersInfo
    {
        public GridBorder Top { get; set; }
        public GridBorder Bottom { get; set; }
        public GridBorder Left { get; set; }
        public GridBorder Right { get; set; }
        public GridBorder All { set { Top = Bottom = Left = Right = value; } }
    }

    /// <summary>The values of a grid style.</summary>
    public class GridStyleInfoStore : StyleInfoStore
    {
        public static readonly StyleInfoProperty CellValueProperty = new StyleInfoProperty("CellValue");
        public static readonly StyleInfoProperty TagProperty = new StyleInfoProperty("Tag");
        public static readonly StyleInfoProperty TextProperty = new StyleInfoProperty("Text");
        internal static readonly StyleInfoProperty FormatProperty = new StyleInfoProperty("Format");
        internal static readonly StyleInfoProperty BaseStyleProperty = new StyleInfoProperty("BaseStyle");
        internal static readonly StyleInfoProperty InteriorProperty = new StyleInfoProperty("Interior");
        internal static readonly StyleInfoProperty TextColorProperty = new StyleInfoProperty("TextColor");
        internal static readonly StyleInfoProperty FontProperty = new StyleInfoProperty("Font");
        internal static readonly StyleInfoProperty ReadOnlyProperty = new StyleInfoProperty("ReadOnly");
        internal static readonly StyleInfoProperty EnabledProperty = new StyleInfoProperty("Enabled");
        internal static readonly StyleInfoProperty HAlignProperty = new StyleInfoProperty("HorizontalAlignment");
        internal static readonly StyleInfoProperty VAlignProperty = new StyleInfoProperty("VerticalAlignment");
        internal static readonly StyleInfoProperty TrimmingProperty = new StyleInfoProperty("Trimming");
        internal static readonly StyleInfoProperty WrapTextProperty = new StyleInfoProperty("WrapText");
        internal static readonly StyleInfoProperty CellTypeProperty = new StyleInfoProperty("CellType");
        internal static readonly StyleInfoProperty CellTipTextProperty = new StyleInfoProperty("CellTipText");
        internal static readonly StyleInfoProperty BordersProperty = new StyleInfoProperty("Borders");

        public GridStyleInfoStore Clone()
        {
            var copy = new GridStyleInfoStore();
            copy.ModifyStyle(this, StyleModifyType.Copy);
            return copy;
        }
    }

    /// <summary>
    /// A cell's style: its value and look. A style read from a grid cell writes its changes back to
    /// that cell's stored values.
    /// </summary>
    public class GridStyleInfo : StyleInfoBase
    {
        private readonly Action<StyleInfoProperty, object> writeBack;

        public GridStyleInfo() : this(new GridStyleInfoStore(), null) { }

        public GridStyleInfo(GridStyleInfo other) : this(((GridStyleInfoStore)other.Store).Clone(), null) { }

        public GridStyleInfo(GridStyleInfoStore store) : this(store, null) { }

        internal GridStyleInfo(GridStyleInfoStore store, Action<StyleInfoProperty, object> writeBack) : base(store)
        {
            this.writeBack = writeBack;
        }

        protected override void Set(StyleInfoProperty property, object value)
        {
            base.Set(property, value);
            if (writeBack != null) writeBack(property, value);
        }

        public object CellValue
        {
            get { return GetValue(GridStyleInfoStore.CellValueProperty); }
            set { Set(GridStyleInfoStore.CellValueProperty, value); }
        }

        /// <summary>The cell value as text, formatted with Format when it is a number or date.</summary>
        public string Text
        {
            get
            {
                object v = CellValue;
                var f = v as IFormattable;
                if (f != null && !string.IsNullOrEmpty(Format)) return f.ToString(Format, CultureInfo.CurrentCulture);
                return Convert.ToString(v, CultureInfo.CurrentCulture) ?? string.Empty;
            }
            set { CellValue = value; }
        }

        public object Tag
        {
            get { return GetValue(GridStyleInfoStore.TagProperty); }
            set { Set(GridStyleInfoStore.TagProperty, value); }
        }

        public string Format
        {
            get { return Get<string>(GridStyleInfoStore.FormatProperty, null); }
            set { Set(GridStyleInfoStore.FormatProperty, value); }
        }

        /// <summary>Name of the base style (GridBaseStylesMap) this cell takes its defaults from.</summary>
        public string BaseStyle
        {
            get { return Get<string>(GridStyleInfoStore.BaseStyleProperty, null); }
            set { Set(GridStyleInfoStore.BaseStyleProperty, value); }
        }

        public BrushInfo Interior
        {
            get { return Get<BrushInfo>(GridStyleInfoStore.InteriorProperty, null); }
            set { Set(GridStyleInfoStore.InteriorProperty, value); }
        }

        public Color BackColor
        {
            get { var i = Interior; return i == null ? Color.Empty : i.BackColor; }
            set { Interior = new BrushInfo(value); }
        }

        public Color TextColor
        {
            get { return Get(GridStyleInfoStore.TextColorProperty, Color.Empty); }
            set { Set(GridStyleInfoStore.TextColorProperty, value); }
        }

        public GridFontInfo Font
        {
            get
            {
                var f = Get<GridFontInfo>(GridStyleInfoStore.FontProperty, null);
                if (f == null) { f = new GridFontInfo(); Set(GridStyleInfoStore.FontProperty, f); }
                return f;
            }
            set { Set(GridStyleInfoStore.FontProperty, value); }
        }

        public bool ReadOnly
        {
            get { return Get(GridStyleInfoStore.ReadOnlyProperty, false); }
            set { Set(GridStyleInfoStore.ReadOnlyProperty, value); }
        }

        public bool Enabled
        {
            get { return Get(GridStyleInfoStore.EnabledProperty, true); }
            set { Set(GridStyleInfoStore.EnabledProperty, value); }
        }

        public GridHorizontalAlignment HorizontalAlignment
        {
            get { return Get(GridStyleInfoStore.HAlignProperty, GridHorizontalAlignment.Left); }
            set { Set(GridStyleInfoStore.HAlignProperty, value); }
        }

        public GridVerticalAlignment VerticalAlignment
        {
            get { return Get(GridStyleInfoStore.VAlignProperty, GridVerticalAlignment.Top); }
            set { Set(GridStyleInfoStore.VAlignProperty, value); }
        }

        public StringTrimming Trimming
        {
            get { return Get(GridStyleInfoStore.TrimmingProperty, StringTrimming.None); }
            set { Set(GridStyleInfoStore.TrimmingProperty, value); }
        }

        public bool WrapText
        {
            get { return Get(GridStyleInfoStore.WrapTextProperty, true); }
            set { Set(GridStyleInfoStore.WrapTextProperty, value); }
        }

        public string CellType
        {
            get { return Get<string>(GridStyleInfoStore.CellTypeProperty, "TextBox"); }
            set { Set(GridStyleInfoStore.CellTypeProperty, value); }
        }

        public string CellTipText
        {
            get { return Get<string>(GridStyleInfoStore.CellTipTextProperty, string.Empty); }
            set { Set(GridStyleInfoStore.CellTipTextProperty, value); }
        }

        public GridBordersInfo Borders
        {
            get
            {
                var b = Get<GridBordersInfo>(GridStyleInfoStore.BordersProperty, null);
                if (b == null) { b = new GridBordersInfo(); Set(GridStyleInfoStore.BordersProperty, b); }
                return b;
            }
        }

        internal Font GetFont(Font fallback)
        {
            var f = Get<GridFontInfo>(GridStyleInfoStore.FontProperty, null);
            return f == null ? fallback : f.ToFont(fallback);
        }
    }

    public class GridFontInfo
    {
        public string Facename { get; set; }
        public float Size { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }

        internal Font ToFont(Font fallback)
        {
            var style = (Bold ? FontStyle.Bold : 0) | (Italic ? FontStyle.Italic : 0) | 0;
            return new Font(Facename ?? fallback.FontFamily.Name, Size > 0 ? Size : fallback.Size, style);
        }
    }

    /// <summary>A named style that cells name as their BaseStyle.</summary>
    public class GridBaseStyle
    {
        public GridBaseStyle() { StyleInfo = new GridStyleInfo(); }

        public GridBaseStyle(string name, bool system) : this() { Name = name; System = system; }

        public string Name { get; set; }
        public bool System { get; set; }
        public GridStyleInfo StyleInfo { get; set; }
    }

    /// <summary>The grid's named base styles ("Standard", "Header", ...).</summary>
    public class GridBaseStylesMap : IEnumerable<GridBaseStyle>
    {
        private readonly List<GridBaseStyle> styles = new List<GridBaseStyle>();

        public GridBaseStylesMap()
        {
            foreach (var n in new[] { "Standard", "Header", "Row Header", "Column Header" })
                styles.Add(new GridBaseStyle(n, true));
        }

        /// <summary>The style of that name; it is created when missing.</summary>
        public GridBaseStyle this[string name]
        {
            get
            {
                var s = styles.FirstOrDefault(x => x.Name == name);
                if (s == null) styles.Add(s = new GridBaseStyle(name, false));
                return s;
            }
        }

        internal GridBaseStyle Find(string name) { return styles.FirstOrDefault(x => x.Name == name); }

        public void Add(GridBaseStyle style)
        {
            styles.RemoveAll(x => x.Name == style.Name);
            styles.Add(style);
        }

        public void AddRange(GridBaseStyle[] range) { foreach (var s in range) Add(s); }

        public object Clone()
        {
            var copy = new GridBaseStylesMap();
            copy.styles.Clear();
            foreach (var s in styles)
                copy.styles.Add(new GridBaseStyle(s.Name, s.System) { StyleInfo = new GridStyleInfo(s.StyleInfo) });
            return copy;
        }

        public IEnumerator<GridBaseStyle> GetEnumerator() { return styles.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public enum GridRangeInfoType { Empty, Cells, Rows, Cols, Table }

    /// <summary>A rectangular range of cells, whole rows, whole columns or the whole table.</summary>
    public class GridRangeInfo
    {
        public static readonly GridRangeInfo Empty = new GridRangeInfo(GridRangeInfoType.Empty, 0, 0, 0, 0);

        private GridRangeInfo(GridRangeInfoType type, int top, int left, int bottom, int right)
        {
            RangeType = type;
            Top = Math.Min(top, bottom);
            Bottom = Math.Max(top, bottom);
            Left = Math.Min(left, right);
            Right = Math.Max(left, right);
        }

        public GridRangeInfoType RangeType { get; private set; }
        public int Top { get; private set; }
        public int Bottom { get; private set; }
        public int Left { get; private set; }
        public int Right { get; private set; }
        public bool IsEmpty { get { return RangeType == GridRangeInfoType.Empty; } }
        public bool IsRows { get { return RangeType == GridRangeInfoType.Rows; } }
        public bool IsCols { get { return RangeType == GridRangeInfoType.Cols; } }
        public bool IsTable { get { return RangeType == GridRangeInfoType.Table; } }
        public bool IsCells { get { return RangeType == GridRangeInfoType.Cells; } }
        public int Height { get { return Bottom - Top + 1; } }
        public int Width { get { return Right - Left + 1; } }

        public static GridRangeInfo Cell(int row, int col) { return new GridRangeInfo(GridRangeInfoType.Cells, row, col, row, col); }
        public static GridRangeInfo Cells(int top, int left, int bottom, int right) { return new GridRangeInfo(GridRangeInfoType.Cells, top, left, bottom, right); }
        public static GridRangeInfo Row(int row) { return Rows(row, row); }
        public static GridRangeInfo Rows(int top, int bottom) { return new GridRangeInfo(GridRangeInfoType.Rows, top, 0, bottom, 0); }
        public static GridRangeInfo Col(int col) { return Cols(col, col); }
        public static GridRangeInfo Cols(int left, int right) { return new GridRangeInfo(GridRangeInfoType.Cols, 0, left, 0, right); }
        public static GridRangeInfo Table() { return new GridRangeInfo(GridRangeInfoType.Table, 0, 0, 0, 0); }

        /// <summary>The top-left cell of the range.</summary>
        public void GetFirstCell(ref int row, ref int col)
        {
            row = RangeType == GridRangeInfoType.Cols || RangeType == GridRangeInfoType.Table ? 1 : Top;
            col = RangeType == GridRangeInfoType.Rows || RangeType == GridRangeInfoType.Table ? 1 : Left;
        }

        public bool ContainsRow(int row)
        {
            return RangeType == GridRangeInfoType.Table || RangeType == GridRangeInfoType.Cols || (!IsEmpty && row >= Top && row <= Bottom);
        }

        public bool ContainsCol(int col)
        {
            return RangeType == GridRangeInfoType.Table || RangeType == GridRangeInfoType.Rows || (!IsEmpty && col >= Left && col <= Right);
        }

        public bool Contains(int row, int col) { return ContainsRow(row) && ContainsCol(col); }

        public bool IntersectsWith(GridRangeInfo other)
        {
            if (IsEmpty || other.IsEmpty) return false;
            bool rows = RangeType == GridRangeInfoType.Cols || RangeType == GridRangeInfoType.Table
                || other.RangeType == GridRangeInfoType.Cols || other.RangeType == GridRangeInfoType.Table
                || (Top <= other.Bottom && other.Top <= Bottom);
            bool cols = RangeType == GridRangeInfoType.Rows || RangeType == GridRangeInfoType.Table
                || other.RangeType == GridRangeInfoType.Rows || other.RangeType == GridRangeInfoType.Table
                || (Left <= other.Right && other.Left <= Right);
            return rows && cols;
        }

        public override bool Equals(object obj)
        {
            var o = obj as GridRangeInfo;
            return o != null && o.RangeType == RangeType && o.Top == Top && o.Bottom == Bottom && o.Left == Left && o.Right == Right;
        }

        public override int GetHashCode() { return ((int)RangeType * 397) ^ (Top * 31 + Left) ^ (Bottom * 17 + Right); }

        public override string ToString()
        {
            switch (RangeType)
            {
                case GridRangeInfoType.Rows: return "R" + Top + ":R" + Bottom;
                case GridRangeInfoType.Cols: return "C" + Left + ":C" + Right;
                case GridRangeInfoType.Table: return "T";
                case GridRangeInfoType.Cells: return "R" + Top + "C" + Left + ":R" + Bottom + "C" + Right;
                default: return "Empty";
            }
        }
    }

    /// <summary>A range together with a style for it.</summary>
    public class GridRangeStyle
    {
        public GridRangeStyle() { Range = GridRangeInfo.Empty; StyleInfo = new GridStyleInfo(); }
        public GridRangeStyle(GridRangeInfo range, GridStyleInfo style) { Range = range; StyleInfo = style; }
        public GridRangeInfo Range { get; set; }
        public GridStyleInfo StyleInfo { get; set; }
    }

    public class GridRangeInfoList : List<GridRangeInfo>
    {
        public GridRangeInfoList() { }
        public GridRangeInfoList(IEnumerable<GridRangeInfo> ranges) : base(ranges) { }

        public bool AnyRangeIntersects(GridRangeInfo range) { return this.Any(r => r.IntersectsWith(range)); }

    }
}
