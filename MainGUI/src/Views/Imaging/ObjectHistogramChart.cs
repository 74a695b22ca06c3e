using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Dundas.Charting.WinControl;
using DravoNia.Imaging;
using DravoNia.Utility;

using ValbeVio.MainGUI.ViewModels;

namespace ValbeVio.MainGUI.Views.Imaging
{
    public class ObjectHistogramChart : UserControl
    {
        protected const int MIN_CHART_SIZE = 200;
        protected const float CHART_HEIGHTWIDTH_RATIO = 0.85f;
        protected const int DEFAULT_XRES = 100;
        protected const int MIN_ZOOM_WIDTH = 30;
        public const string SCALE_LINEAR = " - Linear";
        public const string SCALE_LOG_E = " - Log e";
        public const string SCALE_LOG_2 = " - Log 2";
        public const string SCALE_LOG_10 = " - Log 10";
        public const string SCALE_LOG = " - Logarithmic";
        protected const string SYNCHRONIZE_CHARTS = " - Synchronize Charts";
        protected const int MIN_Y_VAL = 1;
        protected const int MAX_Y_VAL = 100;
        protected const double NORMALIZATION_TOTAL = 100.0;

        protected class LineData
        {
            public PixelStats Line { get; set; }
            public PixelStats Secondary { get; set; }
            public Color Color { get; set; }
            public string Name { get; set; }

            public LineData()
            {
                Line = null;
                Color = Color.White;
                Name = string.Empty;
                Secondary = null;
            }

            public LineData(PixelStats line, Color color, string name, PixelStats secondary = null)
            {
                Line = line;
                Color = color;
                Name = name;
                Secondary = secondary;
            }
        }

        public class SeriesDataTable
        {
            private string name;
            private Dictionary<int, double> values; // <X per object, Y per object>

            public string Name
            {
                get { return name; }
                set { name = value; }
            }
            public Dictionary<int, double> XYValues
            {
                get { return values; }
                set
                {
                    if (value == null)
                    {
                        values = new Dictionary<int, double>();
                        return;
                    }
                    values = value;
                }
            }
            public SeriesDataTable()
            {
                name = string.Empty;
                values = new Dictionary<int, double>();
            }
        }

        // Histogram stuff
        protected Dictionary<object, LineData> lines; // <key, data>
        protected Dictionary<LineData, Series> lineSeries; // <data, series>
        protected Dictionary<LineData, Series> rawValues; // <data, series>
        protected Chart chart;
        protected ChartArea chartArea;
        protected string title;
        protected int zFrame;
        protected int tFrame;

        // Zoom
        protected double maxPeakValue;
        protected bool zoomActive;
        protected bool isZooming;
        protected System.Drawing.Point zoomStart;
        protected System.Drawing.Rectangle zoomRect;
        protected System.Drawing.Rectangle zoomLeftRect;
        protected System.Drawing.Rectangle zoomRightRect;
        protected int zoomXMin;
        protected int zoomXMax;
        protected string xScaleType;
        protected string yScaleType;
        protected int preferredXMin;
        protected int preferredXMax;
        protected ObjectHistogramSettingsViewModel settings;
        protected bool showLegend;
        protected List<ToolStripItem> xScaleItems;
        protected List<ToolStripItem> yScaleItems;
        protected ToolStripMenuItem syncButton;

        public string Title 
        { 
            get { return title; }
            set 
            {
                title = value;
                if (chart != null) 
                {
                    chart.Titles.Clear();
                    chart.Titles.Add(title, Docking.Top, this.Font, ChartForeColor);
                }
            }
        }
        public bool ShowLegend
        {
            get { return showLegend; }
            set
            {
                if (showLegend != value)
                {
                    showLegend = value;
                    chart.Legend.Enabled = value;
                }
            }
        }
        public bool ZoomActive
        {
            get { return zoomActive; }
            set
            {
                if (zoomActive != value)
                {
                    zoomActive = value;
                }
            }
        }
        public int ZoomLowerX
        {
            get { return zoomXMin; }
            private set { }
        }
        public int ZoomUpperX
        {
            get { return zoomXMax; }
            private set { }
        }
        public string XScaleType
        {
            get { return xScaleType; }
            set
            {
                if (xScaleType != value && IsValidScale(value))
                {
                    xScaleType = value;
                    // Lines are rebuilt before the axis is switched, so the binning reads the new
                    // scale. The X axis is adjusted last, once Logarithmic is set.
                    DisplayLines(Z, T);
                    // Update display properties
                    foreach (ToolStripItem item in xScaleItems)
                    {
                        ToolStripMenuItem asButton = item as ToolStripMenuItem;
                        if (asButton != null)
                            asButton.Checked = asButton.Text == value;
                    }

                    switch (xScaleType)
                    {
                        case SCALE_LINEAR:
                            chartArea.AxisX.Logarithmic = false;
                            break;

                        case SCALE_LOG_E:
                            // Log axes cannot start at 0, so the minimum is set to 1 before
                            // enabling Logarithmic.
                            chartArea.AxisX.Minimum = 1.0;
                            chartArea.AxisX.LogarithmBase = Math.E;
                            chartArea.AxisX.Logarithmic = true;
                            break;

                        case SCALE_LOG_2:
                            chartArea.AxisX.Minimum = 1.0;
                            chartArea.AxisX.LogarithmBase = 2.0;
                            chartArea.AxisX.Logarithmic = true;
                            break;

                        case SCALE_LOG_10:
                            chartArea.AxisX.Minimum = 1.0;
                            chartArea.AxisX.LogarithmBase = 10.0;
                            chartArea.AxisX.Logarithmic = true;
                            break;

                        default:
                            break;
                    }
                    AdjustXAxis();
                }
            }
        }
        public string YScaleType
        {
            get { return yScaleType; }
            set
            {
                if (yScaleType != value)
                {
                    if (value == SCALE_LINEAR || value == SCALE_LOG)
                    {
                        yScaleType = value;
                        DisplayLines(Z, T);
                        AdjustYAxis();
                        // Update display properties
                        foreach (ToolStripItem item in yScaleItems)
                        {
                            ToolStripMenuItem asButton = item as ToolStripMenuItem;
                            if (asButton != null)
                                asButton.Checked = asButton.Text == value;
                        }
                    }
                }
            }
        }
        public EventHandler ScaleChanged { get; set; }
        public Color ChartBackColor { get; set; }
        public Color ChartForeColor { get; set; }
        public int T
        {
            get { return tFrame; }
            set
            {
                if (value >= 0 && tFrame != value)
                {
                    tFrame = value;
                    DisplayLines(Z, T);
                    TriggerScaleChangedEvent();
                }
            }
        }
        public int Z
        {
            get { return zFrame; }
            set
            {
                if (value >= 0 && zFrame != value)
                {
                    zFrame = value;
                    DisplayLines(Z, T);
                    TriggerScaleChangedEvent();
                }
            }
        }
        public int XResolution { get; set; }
        public ObjectHistogramSettingsViewModel Settings 
        {
            get
            {
                // Settings are created lazily. AdjustYAxis reads them during InitializeChart,
                // before anything else has set them.
                if (settings == null)
                {
                    settings = new ObjectHistogramSettingsViewModel();
                    settings.GeneralSettingsChanged += HandleNormalizeModeChanged;
                }
                return settings; 
            }
            set
            {
                if (settings != value)
                {
                    if (settings != null)
                        settings.GeneralSettingsChanged -= HandleNormalizeModeChanged;
                    settings = value;
                    // A null value throws here. The handler is moved from the old settings object
                    // to the new one, so only the current settings trigger a redraw.
                    settings.GeneralSettingsChanged += HandleNormalizeModeChanged;
                }
            }
        }

        internal Chart DundasChart
        {
            get { return chart; }
            private set { }
        }

        public ObjectHistogramChart()
        {
            title = "Object-based Histogram";

            this.ZoomActive = false;
            this.isZooming = false;
            this.zoomRect = Rectangle.Empty;
            this.zoomLeftRect = Rectangle.Empty;
            this.zoomRightRect = Rectangle.Empty;
            this.zoomXMin = -1;
            this.zoomXMax = -1;
            this.preferredXMin = -1;
            this.preferredXMax = -1;
            this.xScaleType = SCALE_LINEAR;
            this.maxPeakValue = 0.0;
            this.ChartBackColor = Color.Black;
            this.ChartForeColor = Color.White;
            this.XResolution = DEFAULT_XRES;
            // Z and T already start at 0, so the setters skip DisplayLines here. They would also
            // run before chart exists.
            this.Z = 0;
            this.T = 0;
            this.AutoSize = false;

            InitializeChart();
            InitializeContextMenu();
        }

        private void InitializeContextMenu()
        {
            xScaleItems = new List<ToolStripItem>();
            yScaleItems = new List<ToolStripItem>();

            ContextMenuStrip menu = new ContextMenuStrip();
            ToolStripMenuItem button = null;

            // X axis options
            ToolStripLabel head = new ToolStripLabel("X Axis Scale");
            head.Font = new Font(head.Font, FontStyle.Bold);
            menu.Items.Add(head);
            button = new ToolStripMenuItem(SCALE_LINEAR, null, new EventHandler(HandleXScaleContextMenuClick));
            button.Checked = true;
            menu.Items.Add(button);
            xScaleItems.Add(button);
            button = new ToolStripMenuItem(SCALE_LOG_E, null, new EventHandler(HandleXScaleContextMenuClick));
            menu.Items.Add(button);
            xScaleItems.Add(button);
            button = new ToolStripMenuItem(SCALE_LOG_2, null, new EventHandler(HandleXScaleContextMenuClick));
            menu.Items.Add(button);
            xScaleItems.Add(button);
            button = new ToolStripMenuItem(SCALE_LOG_10, null, new EventHandler(HandleXScaleContextMenuClick));
            menu.Items.Add(button);
            xScaleItems.Add(button);
            menu.Items.Add(new ToolStripSeparator()); 

            // Y axis options
            head = new ToolStripLabel("Y Axis Scale");
            head.Font = new Font(head.Font, FontStyle.Bold);
            menu.Items.Add(head);
            button = new ToolStripMenuItem(SCALE_LINEAR, null, new EventHandler(HandleYScaleContextMenuClick));
            button.Checked = true;
            menu.Items.Add(button);
            yScaleItems.Add(button);
            button = new ToolStripMenuItem(SCALE_LOG, null, new EventHandler(HandleYScaleContextMenuClick));
            menu.Items.Add(button);
            yScaleItems.Add(button);
            menu.Items.Add(new ToolStripSeparator()); 

            // General chart options
            head = new ToolStripLabel("Chart Options");
            head.Font = new Font(head.Font, FontStyle.Bold);
            menu.Items.Add(head);
            button = new ToolStripMenuItem(SYNCHRONIZE_CHARTS, null, new EventHandler(HandleContextMenuClick));
            button.Checked = true;
            syncButton = button;
            menu.Items.Add(button);

            this.ContextMenuStrip = menu;
        }

        private void InitializeChart()
        {
            chart = new Chart();
            chartArea = new ChartArea();

            chart.BorderWidth = 0;
            chart.Margin = new Padding(0);
            chartArea.BorderStyle = ChartDashStyle.Solid;
            chartArea.BorderWidth = 1; 
            chartArea.Position = new ElementPosition(5, 10, 90, 90);
            chartArea.AxisX.Enabled = AxisEnabled.True;
            chartArea.AxisX.LineWidth = 1;
            chartArea.AxisX.LabelsAutoFit = false;
            chartArea.AxisX.LabelsAutoFitStyle = LabelsAutoFitStyle.None;
            chartArea.AxisX.LabelStyle.Enabled = true;
            chartArea.AxisX.LabelStyle.Font = new Font(this.Font.FontFamily, 6);
            chartArea.AxisX.Margin = false;
            chartArea.AxisX.StartFromZero = true;
            chartArea.AxisX.View.Zoomable = false;
            chartArea.AxisX.MajorTickMark.Enabled = true;
            chartArea.AxisX.MajorTickMark.LineWidth = 1;
            chartArea.AxisX.MajorTickMark.Style = TickMarkStyle.Outside;
            chartArea.AxisX.MajorTickMark.Size = 3;
            chartArea.AxisX.MinorTickMark.Enabled = true;
            chartArea.AxisX.MinorTickMark.LineWidth = 1;
            chartArea.AxisX.MinorTickMark.Style = TickMarkStyle.Outside;
            chartArea.AxisX.MinorTickMark.Size = 2;
            chartArea.AxisX.MajorGrid.Enabled = false;

            // Y-axis
            chartArea.AxisY.Enabled = AxisEnabled.False;
            AdjustYAxis();

            chart.Legend.Enabled = false;
            chart.ChartAreas.Add(chartArea);
            this.Controls.Add(chart);

            ReInitChart();

            // Register events
            chart.MouseDown += HandleMouseDown;
            chart.MouseMove += HandleMouseMove;
            chart.MouseUp += HandleMouseUp;
            chart.MouseDoubleClick += HandleMouseDoubleClick;
            chart.PostPaint += HandleChartPostPaint;
        }

        public void ReInitChart()
        {
            // Clear rebuilds the line maps, so ReInitChart also drops all lines.
            Clear();
            
            this.BackColor = ChartBackColor;
            chart.BackColor = ChartBackColor;
            chart.BackGradientEndColor = ChartBackColor;
            chartArea.BackColor = ChartBackColor;
            chartArea.BackGradientEndColor = ChartBackColor;
            chartArea.BorderColor = Color.FromArgb(100, ChartForeColor.R, ChartForeColor.G, ChartForeColor.B);

            chartArea.Name = "Default";
            chart.ChartData = "";

            chartArea.AxisX.LabelStyle.FontColor = ChartForeColor;
            chartArea.AxisX.LineColor = ChartForeColor;
            chartArea.AxisX.MajorTickMark.LineColor = ChartForeColor;
            chartArea.AxisX.MinorTickMark.LineColor = ChartForeColor;
            chart.Titles.Clear();
            chart.Titles.Add(Title, Docking.Top, this.Font, ChartForeColor);
        }

        public void Clear()
        {
            lines = new Dictionary<object, LineData>();
            ClearChartLines();
            TriggerScaleChangedEvent();
        }

        protected void ClearChartLines()
        {
            lineSeries = new Dictionary<LineData, Series>();
            rawValues = new Dictionary<LineData, Series>();
            chart.Series.Clear();
            maxPeakValue = 0.0;
        }

        public void AddLine(PixelStats line, object lineKey, Color lineColor, string lineName, PixelStats secondaryLine = null)
        {
            if (line == null || lineKey == null || lines.Keys.Contains(lineKey))
                return;

            lines[lineKey] = new LineData(line, lineColor, lineName, secondaryLine);
            // Peak normalization depends only on the line itself, so a new series can be appended.
            // Total and object modes change the shared maxPeakValue and Y axis, so every line is
            // rebuilt.
            if (Settings.NormalizeModePeak)
            {
                // Only peak normalization can be incrementally added this way
                Series rawSeries = GetSeriesFromStats(line, XResolution, Z, T);
                rawSeries.Color = lineColor;
                rawSeries.Name = lineName;
                rawSeries.Type = SeriesChartType.Spline;
                rawSeries.ToolTip = rawSeries.Name;

                Series preppedSeries = GetPreppedChartSeries(rawSeries);

                lineSeries.Add(lines[lineKey], preppedSeries);
                rawValues.Add(lines[lineKey], rawSeries);
                chart.Series.Add(preppedSeries);
                AdjustXAxis();
            }
            else
            {
                DisplayLines(Z, T);
            }
            TriggerScaleChangedEvent();
        }

        public void RemoveLine(object lineKey)
        {
            if (lines.Keys.Contains(lineKey))
            {
                // Mirrors the two paths in AddLine. In peak mode the three maps and the chart
                // series are removed directly, and the line key must be removed last because the
                // lookups go through it.
                if (Settings.NormalizeModePeak)
                {
                    chart.Series.Remove(lineSeries[lines[lineKey]]);
                    lineSeries.Remove(lines[lineKey]);
                    rawValues.Remove(lines[lineKey]);
                    lines.Remove(lineKey);
                    AdjustXAxis();
                }
                else
                {
                    lines.Remove(lineKey);
                    DisplayLines(Z, T);
                }
                TriggerScaleChangedEvent();
            }
        }

        /// <summary>
        /// Rebuilds every series from scratch for the given frame. This also resets maxPeakValue,
        /// which AdjustYAxis reads afterwards, so AdjustYAxis has to run after the loop.
        /// </summary>
        protected void DisplayLines(int z, int t)
        {
            ClearChartLines();
            // Add lines from current data
            foreach (LineData data in lines.Values)
            {
                double obTotal = -1.0;
                if (Settings.NormalizeModeObject && data.Secondary != null)
                {
                    double savedPeak = maxPeakValue;
                    obTotal = GetTotalFromStats(data.Secondary, XResolution, z, t);
                    maxPeakValue = savedPeak;
                }
                Series rawSeries = GetSeriesFromStats(data.Line, XResolution, z, t, obTotal);
                rawSeries.Type = SeriesChartType.Spline;
                rawSeries.Color = data.Color;
                rawSeries.Name = data.Name;
                rawSeries.ToolTip = rawSeries.Name;

                Series preppedSeries = GetPreppedChartSeries(rawSeries);

                lineSeries.Add(data, preppedSeries);
                rawValues.Add(data, rawSeries);
                chart.Series.Add(preppedSeries);
            }
            
            AdjustYAxis();
            AdjustXAxis();
        }

        /// <summary>
        /// Resamples the histogram at (z, t) into xResolution points over the current zoom range
        /// and X scale, then normalizes them by the active mode. When no normalize mode is set, the
        /// returned series has no points.
        /// </summary>
        protected Series GetSeriesFromStats(PixelStats line, int xResolution, int z, int t, double obTotal = -1.0)
        {
            Series series = new Series();

            uint[] statHist = line.GetHistogram(z, t);

            double maxPeak = 0.0;
            double totalCount = 0.0;

            int min = line.GetMin(z, t);
            int max = line.GetMax(z, t);
            // The interval is the bin width over the full data range. It uses max, not the zoom
            // span, so zoomed bins average over the same width as unzoomed ones. With xResolution
            // = 1 it divides by zero and gives infinity.
            double interval = xResolution < 1 ? 0 : (double)max / (double)(xResolution - 1);

            // A preferred range is used only when its maximum is above its minimum. Otherwise the
            // range falls back to the full data span, starting at 1 on log axes, where 0 cannot be
            // plotted.
            int aX = Math.Max(XScaleType == SCALE_LINEAR ? 0 : 1, preferredXMin);
            int bX = preferredXMax;
            if (bX <= aX)
            {
                aX = XScaleType == SCALE_LINEAR ? 0 : 1;
                bX = max;
            }

            List<System.Drawing.PointF> intermediate = new List<System.Drawing.PointF>();
            for (int i=0; i<xResolution; i++)
            {
                int startX;
                int endX;
                double startVal;

                if (XScaleType == SCALE_LINEAR)
                {
                    // Bins are spaced evenly from aX to bX, and each covers about ±interval/2
                    // around startVal. For example, aX = 0, bX = 1000 and 100 bins put bin 10 at
                    // 100.
                    startVal = aX + (((double)i / (double)xResolution) * (bX - aX));
                    startX = Math.Max(0, (int)(startVal - interval / 2.0));
                    endX = Math.Min(statHist.Length - 1, (int)(startVal + interval / 2.0 + 1));
                }
                else
                {
                    // The exponent runs from log10(aX) to log10(bX), so the bins go from aX to bX.
                    // For example, aX = 1, bX = 1000 with 100 bins gives bin 50
                    // starting at 10^1.5, about 31.
                    startX = (int)Math.Pow(10, Math.Log10(aX) + ((double)i / (double)xResolution) * ((Math.Log10(bX) - Math.Log10(aX))));
                    endX = (int)Math.Pow(10, Math.Log10(aX) + ((double)(i + 1) / (double)xResolution) * ((Math.Log10(bX) - Math.Log10(aX))));
                    startX = Math.Max(1, startX);
                    endX = Math.Min(statHist.Length - 1, endX);
                    // On log scales the plotted X is the bin midpoint, while the linear branch
                    // plots the bin's start value.
                    startVal = (startX + endX) / 2.0;
                }

                double val = 0.0;
                if (startVal <= max)
                {
                    for (int j = startX; j < endX; j++)
                    {
                        // Bins past the histogram's maximum stay at zero, and indices are clamped
                        // to [0, max], so a bin can never read beyond the last recorded intensity.
                        // When startX equals endX the loop body never runs, which avoids a
                        // division by zero.
                        val += ((double)statHist[MathUtil.Clamp(j, 0, max)] / (double)(endX - startX));
                    }
                }
                // Log Y is applied before normalization, so peak and total are computed on the
                // logged values. log(v+1) keeps empty bins at 0.
                if (YScaleType == SCALE_LOG)
                    val = Math.Log10(val + 1.0);

                intermediate.Add(new System.Drawing.PointF((float)startVal, (float)val));
                maxPeak = Math.Max(maxPeak, val);
                totalCount += val;
            }

            double normalizedY;
            foreach (var point in intermediate)
            {
                normalizedY = point.Y;
                if (Settings.NormalizeModePeak)
                {
                    // Peak mode scales the highest bin to 100. If every bin is 0, the points stay
                    // at 0.
                    if (maxPeak > 0.0)
                        normalizedY = normalizedY * NORMALIZATION_TOTAL / maxPeak;
                    series.Points.AddXY(point.X, normalizedY);
                }
                else if (Settings.NormalizeModeTotal || Settings.NormalizeModeObject)
                {
                    // Object mode divides by the secondary stats' total when one is supplied and
                    // positive. Otherwise it falls back to this line's own total, which makes it
                    // the same as total mode.
                    if (Settings.NormalizeModeObject && obTotal > 0.0)
                        normalizedY = normalizedY * NORMALIZATION_TOTAL / obTotal;
                    else if (totalCount > 0.0)
                        normalizedY = normalizedY * NORMALIZATION_TOTAL / totalCount;
                    series.Points.AddXY(point.X, normalizedY);
                }
            }
            // maxPeakValue only grows between ClearChartLines calls, so it holds the tallest
            // total- or object-normalized peak across all lines. AdjustYAxis uses it as the axis height. It
            // is computed even in peak mode.
            double normTotal = (Settings.NormalizeModeObject && obTotal > 0.0) ? obTotal : totalCount;
            if (normTotal > 0.0)
                maxPeakValue = Math.Max((maxPeak * NORMALIZATION_TOTAL / normTotal), maxPeakValue);

            return series;
        }

        /// <summary>
        /// Mirrors GetSeriesFromStats' binning exactly and returns only the summed bin values, so
        /// object normalization divides by a total taken on the same bins. Any change to the
        /// binning must be made in both places.
        /// </summary>
        protected double GetTotalFromStats(PixelStats line, int xResolution, int z, int t)
        {
            Series series = new Series();

            uint[] statHist = line.GetHistogram(z, t);

            double maxPeak = 0.0;
            double totalCount = 0.0;

            int min = line.GetMin(z, t);
            int max = line.GetMax(z, t);
            double interval = xResolution < 1 ? 0 : (double)max / (double)(xResolution - 1);

            int aX = Math.Max(XScaleType == SCALE_LINEAR ? 0 : 1, preferredXMin);
            int bX = preferredXMax;
            if (bX <= aX)
            {
                aX = XScaleType == SCALE_LINEAR ? 0 : 1;
                bX = max;
            }

            for (int i = 0; i < xResolution; i++)
            {
                int startX;
                int endX;
                double startVal;

                if (XScaleType == SCALE_LINEAR)
                {
                    startVal = aX + (((double)i / (double)xResolution) * (bX - aX));
                    startX = Math.Max(0, (int)(startVal - interval / 2.0));
                    endX = Math.Min(statHist.Length - 1, (int)(startVal + interval / 2.0 + 1));
                }
                else
                {
                    startX = (int)Math.Pow(10, Math.Log10(aX) + ((double)i / (double)xResolution) * ((Math.Log10(bX) - Math.Log10(aX))));
                    endX = (int)Math.Pow(10, Math.Log10(aX) + ((double)(i + 1) / (double)xResolution) * ((Math.Log10(bX) - Math.Log10(aX))));
                    startX = Math.Max(1, startX);
                    endX = Math.Min(statHist.Length - 1, endX);
                    startVal = (startX + endX) / 2.0;
                }

                double val = 0.0;
                if (startVal <= max)
                {
                    for (int j = startX; j < endX; j++)
                    {
                        val += ((double)statHist[MathUtil.Clamp(j, 0, max)] / (double)(endX - startX));
                    }
                }
                if (YScaleType == SCALE_LOG)
                    val = Math.Log10(val + 1.0);

                maxPeak = Math.Max(maxPeak, val);
                totalCount += val;
            }
            maxPeakValue = Math.Max((maxPeak * NORMALIZATION_TOTAL / totalCount), maxPeakValue);

            return totalCount;
        }

        protected Series GetPreppedChartSeries(Series rawSeries)
        {
            Series series = new Series();
            if (rawSeries != null)
            {
                series.Name = rawSeries.Name;
                series.Color = rawSeries.Color;
                series.Type = rawSeries.Type;
                series.ToolTip = rawSeries.ToolTip;

                // There is a weird rendering bug with Spline lines when the series has less than 3 points
                // We cannot visualize it otherwise, since it will be off in the chart
                // Solution: add 1 pixel line to each end of line.
                if (rawSeries.Points.Count > 0)
                {
                    series.Points.AddXY(rawSeries.Points[0].XValue - 1, 1);
                    foreach (DataPoint point in rawSeries.Points)
                        series.Points.AddXY(point.XValue, point.YValues[0] + 1);
                    series.Points.AddXY(rawSeries.Points[rawSeries.Points.Count - 1].XValue + 1, 1);
                }
                else
                {
                    // An empty series still gets two baseline points, so the chart never holds a
                    // series with fewer than two points.
                    series.Points.AddXY(0, 1);
                    series.Points.AddXY(1, 1);
                }
            }
            return series;
        }

        protected void AdjustYAxis()
        {
            if (Settings.NormalizeModeTotal || Settings.NormalizeModeObject)
            {
                chartArea.AxisY.Minimum = MIN_Y_VAL;
                // The axis maximum is never below 2, so it stays above the minimum of 1 even when
                // nothing is plotted.
                chartArea.AxisY.Maximum = Math.Max(2, maxPeakValue + 1);
            }
            else
            {
                chartArea.AxisY.Minimum = MIN_Y_VAL;
                // The +1 matches the offset added in GetPreppedChartSeries, so a peak of 100
                // reaches the top.
                chartArea.AxisY.Maximum = MAX_Y_VAL + 1;
            }
        }

        protected void AdjustXAxis()
        {
            chartArea.AxisX.Minimum = preferredXMin >= 0 ? preferredXMin : (chartArea.AxisX.Logarithmic ? 1.0 : 0.0);
            // A preferred maximum counts only when it exceeds the preferred minimum. Otherwise the
            // axis spans up to the largest intensity across all lines.
            chartArea.AxisX.Maximum = preferredXMax >= 0 && preferredXMax > preferredXMin ? preferredXMax : GetMaximumIntensity();

            if (chartArea.AxisX.Logarithmic)
            {
                double log = chartArea.AxisX.LogarithmBase;
                float[] incrementOptions = { 0.001f, 0.01f, 0.1f, 0.2f, 0.5f, 1f, 2f, 3f, 4f, 5f };
                double increment = incrementOptions[0];
                for (int i = 1; i < incrementOptions.Length; i++)
                {
                    // Picks the smallest label step, in log units, that gives each label more than
                    // 60 px. For example, a range of 3 decades on a 600 px control fails at 0.001
                    // to 0.02, then takes 0.05.
                    float labelWidth = ((float)(Math.Log(chartArea.AxisX.Maximum, log) / increment))
                        - ((float)(Math.Log(chartArea.AxisX.Minimum, log) / increment));
                    if (labelWidth > 0f && (this.Width) / labelWidth > 60f)
                        break;
                    increment = incrementOptions[i];
                }

                chartArea.AxisX.LabelStyle.Interval = increment;
                chartArea.AxisX.LabelStyle.IntervalOffset = 0.0;
                chartArea.AxisX.LabelStyle.Format = "#.##";
                chartArea.AxisX.MajorTickMark.Interval = increment;
                chartArea.AxisX.MajorTickMark.IntervalOffset = 0.0;
                chartArea.AxisX.MinorTickMark.Enabled = false;
            }
            else
            {
                int intv = (int)chartArea.AxisX.Maximum;
                int[] intvOptions = { 5, 10, 20, 50, DEFAULT_XRES, MIN_CHART_SIZE, 500, 1000, 5000, 10000, 50000 };
                for (int i = 0; i < intvOptions.Length; i++)
                {
                    // Chooses the smallest tick interval that leaves more than 30 px between
                    // labels. If none fits, the interval becomes the axis maximum.
                    if ((this.Width) / ((chartArea.AxisX.Maximum - chartArea.AxisX.Minimum) / intvOptions[i]) > 30.0)
                    {
                        intv = intvOptions[i];
                        break;
                    }
                }
                // The offset aligns ticks to multiples of intv even when the axis starts at a
                // zoomed minimum.
                double offset = -(chartArea.AxisX.Minimum % intv);
                chartArea.AxisX.LabelStyle.Interval = intv;
                chartArea.AxisX.LabelStyle.IntervalOffset = offset;
                chartArea.AxisX.MajorTickMark.Interval = intv;
                chartArea.AxisX.MajorTickMark.IntervalOffset = offset;
                chartArea.AxisX.MinorTickMark.Enabled = true;
                chartArea.AxisX.MinorTickMark.Interval = intv / 2.0;
                chartArea.AxisX.MinorTickMark.IntervalOffset = offset;
            }

            // Tick sizes are given as a percentage of chart height, so dividing by the height
            // keeps them at roughly a fixed number of pixels.
            chartArea.AxisX.MajorTickMark.Size = 500f / chart.Height;
            chartArea.AxisX.MinorTickMark.Size = 300f / chart.Height;
        }

        private void TriggerScaleChangedEvent()
        {
            EventHandler handler = ScaleChanged;
            if (handler != null)
                handler(this, null);
        }

        public int GetMaximumIntensity()
        {
            int max = 0;
            int candidate;
            foreach (LineData data in lines.Values)
            {
                candidate = data.Line.GetMax();
                max = Math.Max(max, candidate);
            }
            return max;
        }

        public void AdjustSize(int width)
        {
            width = Math.Max(width, MIN_CHART_SIZE);
            this.Size = new Size(width, (int)(width * CHART_HEIGHTWIDTH_RATIO));
            chart.Size = this.Size;
            AdjustXAxis();
        }

        private Rectangle GetInnerChartRectangle()
        {
            // ElementPosition values are percentages, and InnerPlotPosition is relative to the
            // area, so the two are multiplied together.
            return new Rectangle((int)((chartArea.Position.X * 0.01f + chartArea.InnerPlotPosition.X * 0.01f) * this.Width),
                                 (int)((chartArea.Position.Y * 0.01f + chartArea.InnerPlotPosition.Y * 0.01f) * this.Height),
                                 (int)(chartArea.Position.Width * chartArea.InnerPlotPosition.Width * this.Width * 0.0001f),
                                 (int)(chartArea.Position.Height * chartArea.InnerPlotPosition.Height * this.Height * 0.0001f));
        }

        private void ZoomToHighlightedRegion()
        {
            if (zoomRect.Width == 0)
                return;

            Rectangle chartRect = GetInnerChartRectangle();
            // Converts pixel edges into fractions of the plot area, then maps them to axis values.
            // On log axes the fraction is interpolated in log space, so it matches what is on
            // screen.
            float left = (float)(zoomRect.X - chartRect.X) / (float)chartRect.Width;
            float right = (float)((zoomRect.X + zoomRect.Width) - chartRect.X) / (float)chartRect.Width;

            if (chartArea.AxisX.Logarithmic)
            {
                double logBase = chartArea.AxisX.LogarithmBase;
                double min = Math.Log(chartArea.AxisX.Minimum, logBase);
                double max = Math.Log(chartArea.AxisX.Maximum, logBase);
                zoomXMin = (int)Math.Pow(logBase, min + left * (max - min));
                zoomXMax = (int)Math.Pow(logBase, min + right * (max - min));
            }
            else
            {
                zoomXMin = (int)(chartArea.AxisX.Minimum + left * (chartArea.AxisX.Maximum - chartArea.AxisX.Minimum));
                zoomXMax = (int)(chartArea.AxisX.Minimum + right * (chartArea.AxisX.Maximum - chartArea.AxisX.Minimum));
            }

            preferredXMin = zoomXMin;
            preferredXMax = zoomXMax;
            ZoomToSelectedRange();
            TriggerScaleChangedEvent();
        }

        private void ZoomToSelectedRange()
        {
            if (preferredXMin >= 0 || preferredXMax >= 0)
            {
                // Ranges narrower than 30 are widened around their centre. For example, 100..110
                // becomes 90..120. The minimum can go negative, and a negative minimum then falls
                // back to the default.
                if ((preferredXMax - preferredXMin) < MIN_ZOOM_WIDTH)
                {
                    int diff = preferredXMin + (preferredXMax - preferredXMin) / 2;
                    preferredXMin = diff - (MIN_ZOOM_WIDTH / 2);
                    preferredXMax = preferredXMin + MIN_ZOOM_WIDTH;
                }
            }
            DisplayLines(Z, T);
        }

        /// <summary>
        /// Sets the preferred axes for X in the current display.
        /// </summary>
        /// <param name="xMin">Minimum value for the X axis. Use negative values for default minimum.</param>
        /// <param name="xMax">Maximum value for the X axis. Use negative values for default maximum. 
        /// If 0 or less than Lower Bound X, use Max value in current visible line data as default to reset.</param>
        public void SetPreferredZoom(int xMin, int xMax)
        {
            if (preferredXMin != xMin || preferredXMax != xMax)
            {
                preferredXMin = xMin;
                preferredXMax = xMax;
                zoomXMin = -1;
                zoomXMax = -1;

                ZoomToSelectedRange();
            }
        }

        /// <summary>
        /// Clears the preferred axes values and resets the X axis
        /// to the current visible line data.
        /// </summary>
        public void ResetZoom()
        {
            zoomXMin = -1;
            zoomXMax = -1;
            preferredXMin = -1;
            preferredXMax = -1;
            DisplayLines(Z, T);
            TriggerScaleChangedEvent();
        }

        private bool IsValidScale(string scaleType)
        {
            switch (scaleType)
            {
                case SCALE_LINEAR:
                case SCALE_LOG_E:
                case SCALE_LOG_2:
                case SCALE_LOG_10:
                    return true;
                default:
                    break;
            }
            return false;
        }

        public virtual Bitmap CaptureImage()
        {
            // The stream stays open because a Bitmap needs its source stream for the Bitmap's
            // lifetime.
            MemoryStream ms = new MemoryStream();
            chart.SaveAsImage(ms, ImageFormat.Bmp);
            return new Bitmap(ms);
        }

        public virtual List<SeriesDataTable> GetDataTable()
        {
            List<SeriesDataTable> dataTable = new List<SeriesDataTable>();

            List<Series> raw = rawValues.Values.ToList();
            // Series are ordered by name. Duplicate X values after truncation to int keep the last
            // Y.
            raw.Sort(delegate (Series x, Series y) { return x.Name.CompareTo(y.Name); });
            foreach (Series raw_s in raw)
            {
                SeriesDataTable objData = new SeriesDataTable();
                objData.Name = raw_s.Name;
                Dictionary<int, double> objDict = new Dictionary<int, double>();
                foreach (DataPoint point in raw_s.Points)
                {
                    objDict[(int)point.XValue] = point.YValues[0];
                }
                objData.XYValues = objDict;
                dataTable.Add(objData);
            }
            
            return dataTable;
        }

        private void HandleMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && ZoomActive && lines.Count > 0)
            {
                // The legend is hidden while dragging so it does not cover the selection. MouseUp
                // restores it from ShowLegend.
                isZooming = true;
                zoomStart = e.Location;
                chart.Legend.Enabled = false;
            }
        }

        private void HandleMouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && isZooming)
            {
                Size boundSize = this.Bounds.Size;
                if (DrawUtil.Contains(new System.Drawing.Size(boundSize.Width, this.Bounds.Height), e.Location))
                {
                    System.Drawing.Point start = System.Drawing.Point.Empty;
                    System.Drawing.Point end = System.Drawing.Point.Empty;
                    if (zoomStart.X > e.Location.X)
                    {
                        start = e.Location;
                        end = zoomStart;
                    }
                    else
                    {
                        start = zoomStart;
                        end = e.Location;
                    }
                    Rectangle chartRect = GetInnerChartRectangle();
                    int rectLeft = Math.Max(chartRect.X, start.X);
                    // The selection is clipped to the plot area. The side rectangles cover the
                    // rest of the plot for shading.
                    int rectWidth = Math.Min(end.X - rectLeft, chartRect.Right - rectLeft);
                    zoomRect = new Rectangle(rectLeft, chartRect.Y, rectWidth, chartRect.Height);
                    zoomLeftRect = new Rectangle(chartRect.X, chartRect.Y, rectLeft - chartRect.X, chartRect.Height);
                    zoomRightRect = new Rectangle(rectLeft + rectWidth, chartRect.Y,
                                                  (chartRect.X + chartRect.Width) - (rectLeft + rectWidth), chartRect.Height);

                    chart.Invalidate();
                }
            }
        }

        private void HandleMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // The sync check is refreshed before the context menu shows, since Settings can
                // change elsewhere.
                syncButton.Checked = Settings.Synchronized;
                return;
            }
            if (e.Button == MouseButtons.Left && isZooming)
            {
                isZooming = false;
                ZoomToHighlightedRegion();
                zoomRect = Rectangle.Empty;
                zoomLeftRect = Rectangle.Empty;
                zoomRightRect = Rectangle.Empty;
                chart.Legend.Enabled = ShowLegend;
            }
        }

        private void HandleMouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                ResetZoom();
            }
        }

        private void HandleContextMenuClick(object sender, EventArgs e)
        {
            ToolStripMenuItem button = sender as ToolStripMenuItem;
            if (button == null)
                return;

            if (button.Text == SYNCHRONIZE_CHARTS)
            {
                Settings.Synchronized = !Settings.Synchronized;
                button.Checked = Settings.Synchronized;
            }
        }

        private void HandleXScaleContextMenuClick(object sender, EventArgs e)
        {
            ToolStripMenuItem button = sender as ToolStripMenuItem;
            if (button == null)
                return;

            // Clicking the item that is already checked is ignored, so no redundant rebuild or
            // event occurs.
            if (button.Checked != true)
            {
                XScaleType = button.Text;
                TriggerScaleChangedEvent();
            }
        }

        private void HandleYScaleContextMenuClick(object sender, EventArgs e)
        {
            ToolStripMenuItem button = sender as ToolStripMenuItem;
            if (button == null)
                return;

            if (button.Checked != true)
            {
                YScaleType = button.Text;
                TriggerScaleChangedEvent();
            }
        }

        private void HandleNormalizeModeChanged(object sender, EventArgs e)
        {
            DisplayLines(Z, T);
        }

        private void HandleChartPostPaint(object sender, ChartPaintEventArgs e)
        {
            ChartArea area = sender as ChartArea;
            if (area == null)
                return;

            if (isZooming)
            {
                // The area outside the selection is shaded with 15% foreground blended into the
                // background, while the selection itself gets a faint foreground tint.
                Color fillColor = Color.FromArgb(180, (int)(ChartForeColor.R * 0.15f + ChartBackColor.R * 0.85f),
                                                      (int)(ChartForeColor.G * 0.15f + ChartBackColor.G * 0.85f),
                                                      (int)(ChartForeColor.B * 0.15f + ChartBackColor.B * 0.85f));
                e.ChartGraphics.Graphics.FillRectangles(new SolidBrush(fillColor), new Rectangle[] { zoomLeftRect, zoomRightRect });
                e.ChartGraphics.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(60, ChartForeColor)), zoomRect);
            }
        }
    }
}
