// Stands in for Syncfusion.XlsIO charts: a chart keeps its series values and settings; when the workbook
// is saved the values are written beside the sheet's data and an EPPlus chart is drawn from them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using OfficeOpenXml;
using OfficeOpenXml.Drawing.Chart;

namespace Syncfusion.XlsIO
{
    /// <summary>
    /// Imitates the XlsIO chart classes. Each chart keeps its series and settings in plain objects,
    /// and the sheet's shape list later draws every chart as an EPPlus chart.
    /// </summary>
    public enum ExcelChartType { Column_Clustered, Bar_Clustered, Line, Line_Markers, Pie, Scatter_Markers, Scatter_Line, Scatter_Line_Markers, Scatter_SmoothedLine }
    public enum ExcelChartMarkerType { None, Square, Diamond, Triangle, X, Star, DowJones, StandardDeviation, Circle, PlusSign }
    public enum ExcelTickMark { TickMark_None, TickMark_Inside, TickMark_Outside, TickMark_Cross }
    public enum ExcelCategoryType { Automatic, Category, Time }

    /// <summary>Colour indices of the workbook palette (the first 8 are the fixed colours).</summary>
    public enum ExcelKnownColors
    {
        Black = 8, White = 9, Red = 10, Bright_green = 11, Blue = 12, Yellow = 13, Pink = 14, Turquoise = 15,
        Grey_25_percent = 22, Grey_50_percent = 23, Grey_40_percent = 55, Grey_80_percent = 63
    }

    /// <summary>
    /// Border, fill, font, grid line and text rotation settings are only stored. They never reach
    /// the drawn chart, unlike XlsIO, which applies them.
    /// </summary>
    public class ChartBorder
    {
        public ExcelKnownColors ColorIndex { get; set; }
        public Color LineColor { get; set; }
    }

    public class ChartFill
    {
        public Color ForeColor { get; set; }
    }

    public class ChartFont
    {
        public string FontName { get; set; }
    }

    public class ChartFrameFormat
    {
        public ChartFrameFormat() { Border = new ChartBorder(); Fill = new ChartFill(); }
        public ChartBorder Border { get; private set; }
        public ChartFill Fill { get; private set; }
    }

    public class ChartGridLine
    {
        public ChartGridLine() { Border = new ChartBorder(); }
        public ChartBorder Border { get; private set; }
    }

    public class ChartTextArea
    {
        public int TextRotationAngle { get; set; }
    }

    public class ChartAxis
    {
        public ChartAxis() { Font = new ChartFont(); Border = new ChartBorder(); MajorGridLines = new ChartGridLine(); TitleArea = new ChartTextArea(); }
        public string Title { get; set; }
        public ChartFont Font { get; private set; }
        public ChartBorder Border { get; private set; }
        public bool HasMajorGridLines { get; set; }
        public ChartGridLine MajorGridLines { get; private set; }
        public ChartTextArea TitleArea { get; private set; }
        public ExcelTickMark MajorTickMark { get; set; }
        public ExcelCategoryType CategoryType { get; set; }
        public bool IsLogScale { get; set; }
        public double? MinimumValue { get; set; }
        public double? MaximumValue { get; set; }
        public double? MajorUnit { get; set; }
        public string NumberFormat { get; set; }
    }

    public class ChartLineProperties { public Color LineColor { get; set; } }
    public class ChartAreaProperties { public Color ForegroundColor { get; set; } }
    public class ChartCommonSerieOptions { public int GapWidth { get; set; } }

    public class ChartSerieFormat
    {
        public ChartSerieFormat()
        {
            LineProperties = new ChartLineProperties();
            AreaProperties = new ChartAreaProperties();
            CommonSerieOptions = new ChartCommonSerieOptions();
            IsAutoMarker = true;
        }

        public ChartLineProperties LineProperties { get; private set; }
        public ChartAreaProperties AreaProperties { get; private set; }
        public ChartCommonSerieOptions CommonSerieOptions { get; private set; }
        public ExcelChartMarkerType MarkerStyle { get; set; }
        public bool IsAutoMarker { get; set; }
        public Color MarkerBackgroundColor { get; set; }
        public Color MarkerForegroundColor { get; set; }
    }

    public interface IChartSerie
    {
        string Name { get; set; }
        object[] EnteredDirectlyCategoryLabels { get; set; }
        object[] EnteredDirectlyValues { get; set; }
        ChartSerieFormat SerieFormat { get; }
    }

    public interface IChartSeries : IEnumerable<IChartSerie>
    {
        int Count { get; }
        IChartSerie this[int index] { get; }
        IChartSerie Add(string name);
    }

    public interface IChart
    {
        ExcelChartType ChartType { get; set; }
        string ChartTitle { get; set; }
        IChartSeries Series { get; }
        ChartFrameFormat ChartArea { get; }
        ChartFrameFormat PlotArea { get; }
        ChartAxis PrimaryCategoryAxis { get; }
        ChartAxis PrimaryValueAxis { get; }
    }

    public interface IChartShape : IChart { }

    public interface IChartShapes : IEnumerable<IChartShape>
    {
        int Count { get; }
        IChartShape Add();
    }

    internal class XlsChartSerie : IChartSerie
    {
        public XlsChartSerie(string name) { Name = name; SerieFormat = new ChartSerieFormat(); }
        public string Name { get; set; }
        public object[] EnteredDirectlyCategoryLabels { get; set; }
        public object[] EnteredDirectlyValues { get; set; }
        public ChartSerieFormat SerieFormat { get; private set; }
    }

    internal class XlsChartSeries : List<IChartSerie>, IChartSeries
    {
        public IChartSerie Add(string name)
        {
            var s = new XlsChartSerie(name);
            base.Add(s);
            return s;
        }
    }

    internal class XlsChart : IChartShape
    {
        private readonly XlsChartSeries series = new XlsChartSeries();

        public XlsChart()
        {
            ChartArea = new ChartFrameFormat();
            PlotArea = new ChartFrameFormat();
            PrimaryCategoryAxis = new ChartAxis();
            PrimaryValueAxis = new ChartAxis();
        }

        public ExcelChartType ChartType { get; set; }
        public string ChartTitle { get; set; }
        public IChartSeries Series { get { return series; } }
        public ChartFrameFormat ChartArea { get; private set; }
        public ChartFrameFormat PlotArea { get; private set; }
        public ChartAxis PrimaryCategoryAxis { get; private set; }
        public ChartAxis PrimaryValueAxis { get; private set; }

        private eChartType EpplusType
        {
            get
            {
                switch (ChartType)
                {
                    case ExcelChartType.Bar_Clustered: return eChartType.BarClustered;
                    case ExcelChartType.Line: return eChartType.Line;
                    case ExcelChartType.Line_Markers: return eChartType.LineMarkers;
                    case ExcelChartType.Pie: return eChartType.Pie;
                    case ExcelChartType.Scatter_Markers: return eChartType.XYScatter;
                    case ExcelChartType.Scatter_Line: return eChartType.XYScatterLinesNoMarkers;
                    case ExcelChartType.Scatter_Line_Markers: return eChartType.XYScatterLines;
                    case ExcelChartType.Scatter_SmoothedLine: return eChartType.XYScatterSmoothNoMarkers;
                    default: return eChartType.ColumnClustered;
                }
            }
        }

        /// <summary>Writes the series values from column firstCol on and draws the chart at row top.</summary>
        internal void Draw(ExcelWorksheet ws, string name, int firstCol, int top)
        {
            var chart = ws.Drawings.AddChart(name, EpplusType);
            chart.SetPosition(top, 0, firstCol - 1, 0);
            chart.SetSize(640, 400);
            int col = firstCol;
            foreach (var s in series)
            {
                // Directly entered labels and values are written into sheet cells under a header
                // row, and the series points at those cells. XlsIO keeps such values inside the
                // chart without filling any cells.
                var cats = s.EnteredDirectlyCategoryLabels ?? new object[0];
                var vals = s.EnteredDirectlyValues ?? new object[0];
                int n = Math.Max(1, Math.Max(cats.Length, vals.Length));
                ws.Cells[1, col].Value = s.Name + " X";
                ws.Cells[1, col + 1].Value = s.Name;
                for (int i = 0; i < cats.Length; i++) ws.Cells[2 + i, col].Value = cats[i];
                for (int i = 0; i < vals.Length; i++) ws.Cells[2 + i, col + 1].Value = vals[i];
                var serie = chart.Series.Add(ws.Cells[2, col + 1, 1 + n, col + 1], ws.Cells[2, col, 1 + n, col]);
                serie.Header = s.Name;
                var fmt = s.SerieFormat;
                var scatter = serie as ExcelScatterChartSerie;
                if (scatter != null)
                {
                    if (!fmt.LineProperties.LineColor.IsEmpty) scatter.LineColor = fmt.LineProperties.LineColor;
                    // Only the circle marker is carried over. Other marker styles, the marker
                    // foreground colour and the gap width are dropped, while XlsIO applies them.
                    if (!fmt.IsAutoMarker && fmt.MarkerStyle == ExcelChartMarkerType.Circle) scatter.Marker = eMarkerStyle.Circle;
                    if (!fmt.MarkerBackgroundColor.IsEmpty) scatter.MarkerColor = fmt.MarkerBackgroundColor;
                }
                else if (!fmt.AreaProperties.ForegroundColor.IsEmpty)
                {
                    serie.Fill.Color = fmt.AreaProperties.ForegroundColor;
                }
                col += 2;
            }
            if (!string.IsNullOrEmpty(ChartTitle)) chart.Title.Text = ChartTitle;
            Apply(chart.XAxis, PrimaryCategoryAxis);
            Apply(chart.YAxis, PrimaryValueAxis);
        }

        private static void Apply(ExcelChartAxis axis, ChartAxis from)
        {
            if (axis == null) return;
            if (!string.IsNullOrEmpty(from.Title)) axis.Title.Text = from.Title;
            if (from.MinimumValue.HasValue) axis.MinValue = from.MinimumValue;
            if (from.MaximumValue.HasValue) axis.MaxValue = from.MaximumValue;
            if (from.MajorUnit.HasValue) axis.MajorUnit = from.MajorUnit;
            if (from.IsLogScale) axis.LogBase = 10;
            if (!string.IsNullOrEmpty(from.NumberFormat)) axis.Format = from.NumberFormat;
            // Only TickMark_None changes the axis. Other tick marks and the category type are
            // ignored, whereas XlsIO applies them.
            if (from.MajorTickMark == ExcelTickMark.TickMark_None) axis.MajorTickMark = eAxisTickMark.None;
        }
    }

    internal class XlsChartShapes : List<IChartShape>, IChartShapes
    {
        public IChartShape Add()
        {
            var c = new XlsChart();
            base.Add(c);
            return c;
        }

        /// <summary>Draws the sheet's charts, each one's values written right of the sheet's data.</summary>
        internal void Draw(ExcelWorksheet ws)
        {
            int col = (ws.Dimension == null ? 0 : ws.Dimension.End.Column) + 2, k = 0;
            foreach (XlsChart c in this)
            {
                c.Draw(ws, ws.Name + " Chart " + (++k), col, 1);
                col += 2 * Math.Max(1, c.Series.Count) + 1;
            }
            // The list is emptied once the charts are drawn, so Count reads zero afterwards,
            // whereas XlsIO keeps the charts in the sheet.
            Clear();
        }
    }
}
