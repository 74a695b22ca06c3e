// Stands in for Syncfusion.XlsIO: the spreadsheet calls the program makes, handed on to EPPlus 4.5.3.3.
// Workbooks are always written in the .xlsx format (EPPlus writes no .xls), and only .xlsx files open.
// Written from the program's callers; not the vendor's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using OfficeOpenXml;

namespace Syncfusion.XlsIO
{
    public enum ExcelVersion { Excel97to2003, Excel2007, Excel2010, Excel2013 }
    public enum ExcelHAlign { HAlignGeneral, HAlignLeft, HAlignCenter, HAlignRight, HAlignFill, HAlignJustify }

    /// <summary>Entry point: holds the application object.</summary>
    public class ExcelEngine : IDisposable
    {
        public ExcelEngine() { Excel = new XlsApplication(); }

        public IApplication Excel { get; private set; }

        public void Dispose() { ((XlsApplication)Excel).Close(); }
    }

    public interface IApplication
    {
        bool UseNativeStorage { get; set; }
        ExcelVersion DefaultVersion { get; set; }
        int SheetsInNewWorkbook { get; set; }
        IWorkbooks Workbooks { get; }
        /// <summary>The worksheets of the active (last added or opened) workbook.</summary>
        IWorksheets Worksheets { get; }
    }

    public interface IWorkbooks : IEnumerable<IWorkbook>
    {
        int Count { get; }
        IWorkbook this[int index] { get; }
        IWorkbook Add();
        IWorkbook Add(ExcelVersion version);
        IWorkbook Open(Stream stream);
    }

    public interface IWorkbook
    {
        IWorksheets Worksheets { get; }
        /// <summary>The palette colours; ExcelKnownColors index it.</summary>
        Color[] Palette { get; }
        void SetPaletteColor(int index, Color color);
        IStyles Styles { get; }
        IApplication Application { get; }
        void SaveAs(string fileName);
        void SaveAs(Stream stream);
        void Close();
    }

    public interface IWorksheets : IEnumerable<IWorksheet>
    {
        int Count { get; }
        IWorksheet this[int index] { get; }
        IWorksheet this[string name] { get; }
        IWorksheet Create();
        IWorksheet Create(string name);
        void Remove(int index);
    }

    public interface ITabSheet
    {
        string Name { get; set; }
        IApplication Application { get; }
        void Remove();
    }

    public interface IWorksheet : ITabSheet
    {
        IChartShapes Charts { get; }
        /// <summary>The used rows (0-based here), each as a range.</summary>
        IRange[] Rows { get; }
        IRange[] Columns { get; }
        IRange this[int row, int column] { get; }
        IRange Range { get; }
        void SetColumnWidth(int column, double width);
        string GetText(int row, int column);
        double GetNumber(int row, int column);
        int ImportArray(object[,] array, int firstRow, int firstColumn);
        int ImportArray(string[,] array, int firstRow, int firstColumn);
        void ClearData();
    }

    /// <summary>A cell (or the whole sheet, indexed by row and column).</summary>
    public interface IRange
    {
        IRange this[int row, int column] { get; }
        string Text { get; set; }
        string Value { get; set; }
        object Value2 { get; set; }
        string CellStyleName { get; set; }
        IStyle CellStyle { get; }
    }

    public interface IFont
    {
        bool Bold { get; set; }
        bool Italic { get; set; }
        string FontName { get; set; }
    }

    public interface IStyle
    {
        string Name { get; }
        /// <summary>Background fill taken from the workbook palette.</summary>
        ExcelKnownColors ColorIndex { get; set; }
        IFont Font { get; }
        ExcelHAlign HorizontalAlignment { get; set; }
    }

    public interface IStyles
    {
        bool Contains(string name);
        IStyle Add(string name);
    }

    internal class XlsApplication : IApplication
    {
        private readonly XlsWorkbooks workbooks;

        public XlsApplication()
        {
            workbooks = new XlsWorkbooks(this);
            SheetsInNewWorkbook = 3;
            DefaultVersion = ExcelVersion.Excel2007;
        }

        public bool UseNativeStorage { get; set; }
        public ExcelVersion DefaultVersion { get; set; }
        public int SheetsInNewWorkbook { get; set; }
        public IWorkbooks Workbooks { get { return workbooks; } }
        internal XlsWorkbook Active { get; set; }

        public IWorksheets Worksheets
        {
            get
            {
                if (Active == null) throw new InvalidOperationException("No workbook is open.");
                return Active.Worksheets;
            }
        }

        internal void Close() { foreach (var wb in workbooks.ToList()) wb.Close(); }
    }

    internal class XlsWorkbooks : IWorkbooks
    {
        private readonly XlsApplication app;
        private readonly List<IWorkbook> list = new List<IWorkbook>();

        public XlsWorkbooks(XlsApplication app) { this.app = app; }

        public int Count { get { return list.Count; } }
        public IWorkbook this[int index] { get { return list[index]; } }

        public IWorkbook Add() { return Add(app.DefaultVersion); }

        public IWorkbook Add(ExcelVersion version)
        {
            var wb = new XlsWorkbook(app, new ExcelPackage());
            for (int i = 1; i <= Math.Max(1, app.SheetsInNewWorkbook); i++) wb.Worksheets.Create("Sheet" + i);
            return Register(wb);
        }

        public IWorkbook Open(Stream stream) { return Register(new XlsWorkbook(app, new ExcelPackage(stream))); }


        private IWorkbook Register(XlsWorkbook wb)
        {
            list.Add(wb);
            app.Active = wb;
            return wb;
        }

        internal void Remove(XlsWorkbook wb)
        {
            list.Remove(wb);
            if (app.Active == wb) app.Active = list.LastOrDefault() as XlsWorkbook;
        }

        public IEnumerator<IWorkbook> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    internal class XlsWorkbook : IWorkbook
    {
        private readonly XlsApplication app;
        internal readonly ExcelPackage Package;
        private readonly XlsWorksheets sheets;
        private readonly XlsStyles styles;

        public XlsWorkbook(XlsApplication app, ExcelPackage package)
        {
            this.app = app;
            Package = package;
            sheets = new XlsWorksheets(this);
            styles = new XlsStyles(this);
        }

        public IWorksheets Worksheets { get { return sheets; } }
        public IStyles Styles { get { return styles; } }
        public Color[] Palette { get { return palette; } }

        private readonly Color[] palette = DefaultPalette();

        /// <summary>56 entries after the 8 fixed ones: a grey ramp the program overwrites with its own colours.</summary>
        private static Color[] DefaultPalette()
        {
            var p = new Color[64];
            for (int i = 0; i < p.Length; i++) { int g = 255 - i * 4; p[i] = Color.FromArgb(g, g, g); }
            p[(int)ExcelKnownColors.Black] = Color.Black;
            p[(int)ExcelKnownColors.White] = Color.White;
            p[(int)ExcelKnownColors.Red] = Color.Red;
            p[(int)ExcelKnownColors.Bright_green] = Color.Lime;
            p[(int)ExcelKnownColors.Blue] = Color.Blue;
            p[(int)ExcelKnownColors.Yellow] = Color.Yellow;
            p[(int)ExcelKnownColors.Grey_25_percent] = Color.FromArgb(192, 192, 192);
            p[(int)ExcelKnownColors.Grey_50_percent] = Color.FromArgb(128, 128, 128);
            return p;
        }

        public void SetPaletteColor(int index, Color color) { palette[index] = color; }

        private void DrawCharts()
        {
            foreach (XlsWorksheet ws in sheets) ws.DrawCharts();
        }
        public IApplication Application { get { return app; } }

        public void SaveAs(string fileName)
        {
            var fi = new FileInfo(fileName);
            if (fi.Exists) fi.Delete();
            DrawCharts();
            Package.SaveAs(fi);
        }

        public void SaveAs(Stream stream)
        {
            DrawCharts();
            Package.SaveAs(stream);
        }

        public void Close()
        {
            ((XlsWorkbooks)app.Workbooks).Remove(this);
            Package.Dispose();
        }
    }

    internal class XlsWorksheets : IWorksheets
    {
        private readonly XlsWorkbook book;

        public XlsWorksheets(XlsWorkbook book) { this.book = book; }

        private ExcelWorksheets Sheets { get { return book.Package.Workbook.Worksheets; } }

        public int Count { get { return Sheets.Count; } }

        /// <summary>Zero-based, as in the replaced library (EPPlus counts from 1).</summary>
        public IWorksheet this[int index]
        {
            get
            {
                if (index < 0 || index >= Count) throw new ArgumentOutOfRangeException("index");
                // Each call wraps the sheet in a new object, so two lookups of the same sheet give
                // objects that are unequal by reference, while Syncfusion hands back the same
                // worksheet object each time.
                return new XlsWorksheet(book, Sheets[index + 1]);
            }
        }

        /// <summary>The sheet of that name, null when there is none.</summary>
        public IWorksheet this[string name]
        {
            get
            {
                ExcelWorksheet ws = Sheets[name];
                return ws == null ? null : new XlsWorksheet(book, ws);
            }
        }

        public IWorksheet Create()
        {
            int n = Count + 1;
            while (Sheets[("Sheet" + n)] != null) n++;
            return Create("Sheet" + n);
        }

        public IWorksheet Create(string name) { return new XlsWorksheet(book, Sheets.Add(name)); }

        public void Remove(int index) { Sheets.Delete(index + 1); }


        public IEnumerator<IWorksheet> GetEnumerator()
        {
            return Sheets.Select(ws => (IWorksheet)new XlsWorksheet(book, ws)).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    internal class XlsWorksheet : IWorksheet
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ExcelWorksheet, XlsChartShapes> charts =
            new System.Runtime.CompilerServices.ConditionalWeakTable<ExcelWorksheet, XlsChartShapes>();
        private readonly XlsWorkbook book;
        internal readonly ExcelWorksheet Sheet;

        public IChartShapes Charts { get { return charts.GetOrCreateValue(Sheet); } }

        internal void DrawCharts() { charts.GetOrCreateValue(Sheet).Draw(Sheet); }

        public IRange[] Rows
        {
            get
            {
                int n = Sheet.Dimension == null ? 0 : Sheet.Dimension.End.Row, w = Math.Max(1, Sheet.Dimension == null ? 1 : Sheet.Dimension.End.Column);
                return Enumerable.Range(1, n).Select(r => (IRange)new XlsRange(this, r, 1, r, w)).ToArray();
            }
        }

        public IRange[] Columns
        {
            get
            {
                int n = Sheet.Dimension == null ? 0 : Sheet.Dimension.End.Column, h = Math.Max(1, Sheet.Dimension == null ? 1 : Sheet.Dimension.End.Row);
                return Enumerable.Range(1, n).Select(c => (IRange)new XlsRange(this, 1, c, h, c)).ToArray();
            }
        }

        public XlsWorksheet(XlsWorkbook book, ExcelWorksheet sheet)
        {
            this.book = book;
            Sheet = sheet;
        }

        public string Name
        {
            get { return Sheet.Name; }
            set { Sheet.Name = value; }
        }

        public int Index { get { return Sheet.Index - 1; } }
        internal IWorkbook Workbook { get { return book; } }
        public IApplication Application { get { return book.Application; } }
        public IRange this[int row, int column] { get { return new XlsRange(this, row, column, row, column); } }

        /// <summary>The whole sheet; index it with a row and column (1-based) for a cell.</summary>
        public IRange Range { get { return new XlsRange(this, 1, 1, ExcelPackage.MaxRows, ExcelPackage.MaxColumns); } }

        public void Remove() { book.Package.Workbook.Worksheets.Delete(Sheet); }

        public void SetColumnWidth(int column, double width) { Sheet.Column(column).Width = width; }

        public string GetText(int row, int column)
        {
            object v = Sheet.Cells[row, column].Value;
            return v == null ? null : Convert.ToString(v, CultureInfo.CurrentCulture);
        }

        public double GetNumber(int row, int column)
        {
            object v = Sheet.Cells[row, column].Value;
            if (v == null) return double.NaN;
            if (v is string)
            {
                double d;
                return double.TryParse((string)v, NumberStyles.Float, CultureInfo.CurrentCulture, out d) ? d : double.NaN;
            }
            try { return Convert.ToDouble(v, CultureInfo.InvariantCulture); }
            catch (Exception) { return double.NaN; }
        }


        public int ImportArray(object[,] array, int firstRow, int firstColumn)
        {
            for (int r = 0; r < array.GetLength(0); r++)
                for (int c = 0; c < array.GetLength(1); c++)
                    Sheet.Cells[firstRow + r, firstColumn + c].Value = array[r, c];
            return array.GetLength(0);
        }

        public int ImportArray(string[,] array, int firstRow, int firstColumn)
        {
            for (int r = 0; r < array.GetLength(0); r++)
                for (int c = 0; c < array.GetLength(1); c++)
                    Sheet.Cells[firstRow + r, firstColumn + c].Value = array[r, c];
            return array.GetLength(0);
        }

        public void ClearData()
        {
            if (Sheet.Dimension != null) Sheet.Cells[Sheet.Dimension.Address].Clear();
        }
    }

    internal class XlsRange : IRange
    {
        private readonly XlsWorksheet sheet;
        private readonly int top, left, bottom, right;

        public XlsRange(XlsWorksheet sheet, int top, int left, int bottom, int right)
        {
            this.sheet = sheet;
            this.top = top; this.left = left; this.bottom = bottom; this.right = right;
        }

        private ExcelRange Cells { get { return sheet.Sheet.Cells[top, left, bottom, right]; } }

        public IRange this[int row, int column] { get { return new XlsRange(sheet, row, column, row, column); } }

        public int Row { get { return top; } }
        public int Column { get { return left; } }

        public string Text
        {
            get { return sheet.Sheet.Cells[top, left].Text; }
            set { Cells.Value = value; }
        }

        /// <summary>Setting a text that reads as a number or date stores that number or date.</summary>
        public string Value
        {
            get { return sheet.GetText(top, left); }
            set
            {
                double d;
                DateTime t;
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out d)) Cells.Value = d;
                else if (!string.IsNullOrEmpty(value) && DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out t)) Cells.Value = t;
                else Cells.Value = value;
            }
        }

        public object Value2
        {
            get { return sheet.Sheet.Cells[top, left].Value; }
            set { Cells.Value = value; }
        }

        public string CellStyleName
        {
            get { return Cells.StyleName; }
            set { Cells.StyleName = value; }
        }

        /// <summary>
        /// Each call builds a new style with no name whose ColorIndex reads White whatever the
        /// cell's fill is, so reading a cell's colour index back does not give the colour that was
        /// set, unlike Syncfusion, which reports the cell's own style and fill index.
        /// </summary>
        public IStyle CellStyle { get { return new XlsStyle(null, Cells.Style, (XlsWorkbook)sheet.Workbook); } }

    }

    internal class XlsFont : IFont
    {
        private readonly OfficeOpenXml.Style.ExcelFont font;
        public XlsFont(OfficeOpenXml.Style.ExcelFont font) { this.font = font; }
        public bool Bold { get { return font.Bold; } set { font.Bold = value; } }
        public bool Italic { get { return font.Italic; } set { font.Italic = value; } }
        public string FontName { get { return font.Name; } set { font.Name = value; } }
    }

    internal class XlsStyle : IStyle
    {
        private readonly OfficeOpenXml.Style.ExcelStyle style;

        private readonly XlsWorkbook book;
        private ExcelKnownColors colorIndex = ExcelKnownColors.White;

        public XlsStyle(string name, OfficeOpenXml.Style.ExcelStyle style, XlsWorkbook book)
        {
            Name = name;
            this.style = style;
            this.book = book;
        }

        public ExcelKnownColors ColorIndex
        {
            get { return colorIndex; }
            set { colorIndex = value; SetFill(book.Palette[(int)value]); }
        }

        public string Name { get; private set; }
        public IFont Font { get { return new XlsFont(style.Font); } }

        public ExcelHAlign HorizontalAlignment
        {
            get
            {
                switch (style.HorizontalAlignment)
                {
                    case OfficeOpenXml.Style.ExcelHorizontalAlignment.Left: return ExcelHAlign.HAlignLeft;
                    case OfficeOpenXml.Style.ExcelHorizontalAlignment.Center: return ExcelHAlign.HAlignCenter;
                    case OfficeOpenXml.Style.ExcelHorizontalAlignment.Right: return ExcelHAlign.HAlignRight;
                    case OfficeOpenXml.Style.ExcelHorizontalAlignment.Fill: return ExcelHAlign.HAlignFill;
                    case OfficeOpenXml.Style.ExcelHorizontalAlignment.Justify: return ExcelHAlign.HAlignJustify;
                    default: return ExcelHAlign.HAlignGeneral;
                }
            }
            set
            {
                var map = new[]
                {
                    OfficeOpenXml.Style.ExcelHorizontalAlignment.General, OfficeOpenXml.Style.ExcelHorizontalAlignment.Left,
                    OfficeOpenXml.Style.ExcelHorizontalAlignment.Center, OfficeOpenXml.Style.ExcelHorizontalAlignment.Right,
                    OfficeOpenXml.Style.ExcelHorizontalAlignment.Fill, OfficeOpenXml.Style.ExcelHorizontalAlignment.Justify,
                };
                style.HorizontalAlignment = map[(int)value];
            }
        }

        private void SetFill(Color color)
        {
            style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
            style.Fill.BackgroundColor.SetColor(color);
        }
    }

    /// <summary>Named styles of a workbook, which cells take by CellStyleName.</summary>
    internal class XlsStyles : IStyles
    {
        private readonly XlsWorkbook book;

        public XlsStyles(XlsWorkbook book) { this.book = book; }

        public IStyle Add(string name)
        {
            var named = book.Package.Workbook.Styles.CreateNamedStyle(name);
            return new XlsStyle(name, named.Style, book);
        }

        public bool Contains(string name) { return book.Package.Workbook.Styles.NamedStyles.Any(s => s.Name == name); }
    }
}
