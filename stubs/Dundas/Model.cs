// Stands in for Dundas Chart for Windows Forms (Dundas.Charting.WinControl): the chart's object model
// (series, points, chart areas, axes, cursors, legend, titles) that the Chart control draws.
// Written from the program's callers; not the vendor's code.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace Dundas.Charting.WinControl
{
	/// <summary>A collection whose changes redraw the chart that owns it.</summary>
	public class ChartCollection<T> : Collection<T>
	{
		internal Chart Owner;
		internal Action<T> Attach;

		protected override void InsertItem(int index, T item)
		{
			if (Attach != null) Attach(item);
			base.InsertItem(index, item);
			Changed();
		}

		protected override void SetItem(int index, T item)
		{
			if (Attach != null) Attach(item);
			base.SetItem(index, item);
			Changed();
		}

		protected override void RemoveItem(int index) { base.RemoveItem(index); Changed(); }
		protected override void ClearItems() { base.ClearItems(); Changed(); }
		internal void Changed() { if (Owner != null) Owner.Invalidate(); }
	}

	/// <summary>Appearance values shared by series and data points (a point's unset values come from its series).</summary>
	public class DataPointAttributes
	{
		private readonly Dictionary<string, string> attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public Color Color { get; set; }
		public Color BorderColor { get; set; }
		public int BorderWidth { get; set; }
		public ChartDashStyle BorderStyle { get; set; }
		public MarkerStyle MarkerStyle { get; set; }
		public int MarkerSize { get; set; }
		public Color MarkerColor { get; set; }
		public Color MarkerBorderColor { get; set; }
		public int MarkerBorderWidth { get; set; }
		public Color ShadowColor { get; set; }
		public int ShadowOffset { get; set; }
		public string ToolTip { get; set; }
		public string Label { get; set; }
		public string LegendText { get; set; }
		public Font Font { get; set; }
		public Color FontColor { get; set; }
		public object Tag { get; set; }

		internal DataPointAttributes()
		{
			BorderWidth = 1;
			MarkerSize = 5;
			ToolTip = Label = LegendText = string.Empty;
			FontColor = Color.Black;
		}

		/// <summary>A named custom value, e.g. ["PointWidth"].</summary>
		public string this[string name] { get { return GetAttribute(name); } set { SetAttribute(name, value); } }

		/// <summary>Named custom values ("Name=value, ..." as a whole in CustomAttributes).</summary>
		public string GetAttribute(string name) { string v; return attributes.TryGetValue(name, out v) ? v : string.Empty; }
		public void SetAttribute(string name, string value) { attributes[name] = value; }
		public bool IsAttributeSet(string name) { return attributes.ContainsKey(name); }

		public string CustomAttributes
		{
			get { return string.Join(", ", attributes.Select(kv => kv.Key + "=" + kv.Value)); }
			set
			{
				attributes.Clear();
				foreach (var part in (value ?? string.Empty).Split(','))
				{
					int eq = part.IndexOf('=');
					if (eq > 0) attributes[part.Substring(0, eq).Trim()] = part.Substring(eq + 1).Trim();
				}
			}
		}
	}

	public class DataPoint : DataPointAttributes
	{
		public DataPoint() { YValues = new double[1]; }

		public DataPoint(double xValue, double yValue) { XValue = xValue; YValues = new[] { yValue }; }

		public double XValue { get; set; }
		public double[] YValues { get; set; }
		public bool Empty { get; set; }
		internal Series Series;

		/// <summary>Numbers and dates become values (dates as OLE automation dates); a string X is kept as the label.</summary>
		internal static double ToValue(object v)
		{
			if (v == null || v is DBNull) return double.NaN;
			if (v is DateTime) return ((DateTime)v).ToOADate();
			if (v is TimeSpan) return ((TimeSpan)v).TotalDays;
			if (v is string)
			{
				double d;
				return double.TryParse((string)v, NumberStyles.Float, CultureInfo.CurrentCulture, out d) ? d : double.NaN;
			}
			return Convert.ToDouble(v, CultureInfo.InvariantCulture);
		}

		public void SetValueXY(object xValue, params object[] yValue)
		{
			XValue = ToValue(xValue);
			if (xValue is string && double.IsNaN(XValue)) { Label = (string)xValue; XValue = 0; }
			SetValueY(yValue);
		}

		public void SetValueY(params object[] yValue)
		{
			YValues = yValue.Select(ToValue).ToArray();
			if (YValues.Length == 0) YValues = new double[1];
		}

		/// <summary>The point's own colour, or its series' colour.</summary>
		internal Color EffectiveColor { get { return !Color.IsEmpty ? Color : Series != null ? Series.Color : Color.Black; } }
	}

	/// <summary>The points of a series.</summary>
	public class DataPointCollection : ChartCollection<DataPoint>
	{
		internal DataPointCollection(Series series) { Attach = p => p.Series = series; }

		public int AddXY(double xValue, double yValue) { Add(new DataPoint(xValue, yValue)); return Count - 1; }

		public int AddXY(object xValue, params object[] yValue)
		{
			var p = new DataPoint();
			p.SetValueXY(xValue, yValue);
			Add(p);
			return Count - 1;
		}

		public int AddY(double yValue) { Add(new DataPoint(Count + 1, yValue)); return Count - 1; }

		public int AddY(params object[] yValue)
		{
			var p = new DataPoint { XValue = Count + 1 };
			p.SetValueY(yValue);
			Add(p);
			return Count - 1;
		}

		/// <summary>Replaces the points with one per value pair.</summary>
		public void DataBindXY(System.Collections.IEnumerable xValues, params System.Collections.IEnumerable[] yValues)
		{
			Clear();
			var xs = xValues.Cast<object>().ToList();
			var ys = yValues.Select(y => y.Cast<object>().ToList()).ToList();
			for (int i = 0; i < xs.Count; i++) AddXY(xs[i], ys.Select(y => y[i]).ToArray());
		}

		public void DataBindY(params System.Collections.IEnumerable[] yValues)
		{
			Clear();
			var ys = yValues.Select(y => y.Cast<object>().ToList()).ToList();
			int n = ys.Count == 0 ? 0 : ys.Min(y => y.Count);
			for (int i = 0; i < n; i++) AddY(ys.Select(y => y[i]).ToArray());
		}
	}

	public class Series : DataPointAttributes
	{
		private string chartType = "Column";

		public Series() : this(string.Empty) { }

		public Series(string name)
		{
			Name = name;
			Points = new DataPointCollection(this);
			ChartArea = "Default";
			Enabled = true;
			ShowInLegend = true;
			LegendToolTip = string.Empty;
		}

		public string Name { get; set; }
		public DataPointCollection Points { get; private set; }
		public string ChartArea { get; set; }
		public bool Enabled { get; set; }
		public bool ShowInLegend { get; set; }
		public bool XValueIndexed { get; set; }
		public string LegendToolTip { get; set; }
		public ChartValueTypes XValueType { get; set; }
		public AxisType XAxisType { get; set; }
		public AxisType YAxisType { get; set; }

		/// <summary>The chart type by name, e.g. "Line", "Point", "Spline".</summary>
		public string ChartType
		{
			get { return chartType; }
			set
			{
				SeriesChartType t;
				// The stub checks names against its short SeriesChartType list, so a chart type
				// that the library accepts, such as "Radar", throws an ArgumentException here.
				if (!Enum.TryParse(value, true, out t)) throw new ArgumentException("Unknown chart type: " + value);
				chartType = t.ToString();
			}
		}

		public SeriesChartType Type
		{
			get { return (SeriesChartType)Enum.Parse(typeof(SeriesChartType), chartType); }
			set { chartType = value.ToString(); }
		}

		public override string ToString() { return Name; }
	}

	public class SeriesCollection : ChartCollection<Series>
	{
		/// <summary>
		/// An unknown name gives null in this stub, unlike the library, which throws an
		/// ArgumentException.
		/// </summary>
		public Series this[string name] { get { return this.FirstOrDefault(s => s.Name == name); } }
		/// <summary>
		/// This stub does not check for a series that already has the same name, unlike the
		/// library, which throws an ArgumentException for a duplicate name.
		/// </summary>
		public Series Add(string name) { var s = new Series(name); Add(s); return s; }
		public bool Remove(string name) { int i = GetIndex(name); if (i < 0) return false; RemoveAt(i); return true; }
		public int GetIndex(string name) { for (int i = 0; i < Count; i++) if (this[i].Name == name) return i; return -1; }
	}

	public class ChartAreaCollection : ChartCollection<ChartArea>
	{
		/// <summary>
		/// An unknown name gives null in this stub, unlike the library, which throws an
		/// ArgumentException.
		/// </summary>
		public ChartArea this[string name] { get { return this.FirstOrDefault(a => a.Name == name); } }
		public ChartArea Add(string name) { var a = new ChartArea { Name = name }; Add(a); return a; }
		public int GetIndex(string name) { for (int i = 0; i < Count; i++) if (this[i].Name == name) return i; return -1; }
	}

	/// <summary>A position in percent of the chart (or of the chart area for inner plot positions); Auto when not set.</summary>
	public class ElementPosition
	{
		public ElementPosition() { Auto = true; }
		public ElementPosition(float x, float y, float width, float height) { X = x; Y = y; Width = width; Height = height; }

		public float X { get; set; }
		public float Y { get; set; }
		public float Width { get; set; }
		public float Height { get; set; }
		public bool Auto { get; set; }
		public float Right { get { return X + Width; } }
		public float Bottom { get { return Y + Height; } }
		public void FromRectangleF(RectangleF r) { X = r.X; Y = r.Y; Width = r.Width; Height = r.Height; Auto = false; }
	}

	public class CustomLabel
	{
		public CustomLabel() { Text = string.Empty; }
		public CustomLabel(double fromPosition, double toPosition, string text, int labelRow, LabelMark markStyle)
		{
			From = fromPosition; To = toPosition; Text = text; RowIndex = labelRow; LabelMark = markStyle;
		}
		public double From { get; set; }
		public double To { get; set; }
		public string Text { get; set; }
		public int RowIndex { get; set; }
		public LabelMark LabelMark { get; set; }
	}

	public class Grid
	{
		internal Grid(bool enabled) { Enabled = enabled; LineColor = Color.Black; LineWidth = 1; LineStyle = ChartDashStyle.Solid; }
		public bool Enabled { get; set; }
		public double Interval { get; set; }
		public double IntervalOffset { get; set; }
		public DateTimeIntervalType IntervalType { get; set; }
		public Color LineColor { get; set; }
		public int LineWidth { get; set; }
		public ChartDashStyle LineStyle { get; set; }
	}

	public class TickMark : Grid
	{
		internal TickMark(bool enabled) : base(enabled) { Size = 1; Style = TickMarkStyle.Outside; }
		public float Size { get; set; }
		public TickMarkStyle Style { get; set; }
	}

	public class LabelStyle
	{
		internal LabelStyle() { Enabled = true; Format = string.Empty; FontColor = Color.Black; Font = new Font(FontFamily.GenericSansSerif, 8f); }
		public bool Enabled { get; set; }
		public double Interval { get; set; }
		public double IntervalOffset { get; set; }
		public DateTimeIntervalType IntervalType { get; set; }
		public string Format { get; set; }
		public Color FontColor { get; set; }
		public Font Font { get; set; }
	}

	/// <summary>The visible (zoomed) part of an axis; earlier views are kept for ZoomReset.</summary>
	public class AxisView
	{
		private readonly Stack<Tuple<double, double>> history = new Stack<Tuple<double, double>>();
		private readonly Axis axis;

		internal AxisView(Axis axis) { this.axis = axis; Position = Size = double.NaN; }

		public bool Zoomable { get; set; }
		public double Position { get; set; }
		public double Size { get; set; }
		public bool IsZoomed { get { return !double.IsNaN(Position) && !double.IsNaN(Size); } }

		public double GetViewMinimum() { return IsZoomed ? Position : axis.Minimum; }
		public double GetViewMaximum() { return IsZoomed ? Position + Size : axis.Maximum; }

		public void Zoom(double viewStart, double viewEnd)
		{
			history.Push(Tuple.Create(Position, Size));
			Position = Math.Min(viewStart, viewEnd);
			Size = Math.Abs(viewEnd - viewStart);
			axis.Changed();
		}

		/// <summary>Undoes that many zoom steps; 0 undoes them all.</summary>
		public void ZoomReset(int numberOfViews)
		{
			int n = numberOfViews <= 0 ? history.Count : Math.Min(numberOfViews, history.Count);
			Tuple<double, double> v = Tuple.Create(double.NaN, double.NaN);
			for (int i = 0; i < n; i++) v = history.Pop();
			if (numberOfViews <= 0) v = Tuple.Create(double.NaN, double.NaN);
			Position = v.Item1;
			Size = v.Item2;
			axis.Changed();
		}

		public void ZoomReset() { ZoomReset(1); }
	}

	/// <summary>The cursor and selection along one axis of a chart area.</summary>
	public class Cursor
	{
		internal readonly ChartArea Area;
		internal readonly bool IsX;

		internal Cursor(ChartArea area, bool isX)
		{
			Area = area; IsX = isX;
			Position = SelectionStart = SelectionEnd = double.NaN;
			SelectionColor = Color.FromArgb(90, Color.LightSteelBlue);
			LineColor = Color.Red;
		}

		public bool UserEnabled { get; set; }
		public bool UserSelection { get; set; }
		public double Interval { get; set; }
		public double IntervalOffset { get; set; }
		public double Position { get; set; }
		public double SelectionStart { get; set; }
		public double SelectionEnd { get; set; }
		public Color SelectionColor { get; set; }
		public Color LineColor { get; set; }

		internal Axis Axis { get { return IsX ? Area.AxisX : Area.AxisY; } }

		public void SetSelectionPosition(double start, double end)
		{
			SelectionStart = start; SelectionEnd = end;
			Area.Changed();
		}

		/// <summary>Sets the selection from two pixel points (rounded to the cursor interval when asked).</summary>
		public void SetSelectionPixelPosition(PointF start, PointF end, bool roundToBoundary)
		{
			double a = Axis.PixelPositionToValue(IsX ? start.X : start.Y), b = Axis.PixelPositionToValue(IsX ? end.X : end.Y);
			if (roundToBoundary) { a = Round(a); b = Round(b); }
			SetSelectionPosition(a, b);
		}

		internal double Round(double v)
		{
			if (Interval <= 0) return v;
			return Math.Round((v - IntervalOffset) / Interval) * Interval + IntervalOffset;
		}
	}

	/// <summary>One axis: range (set, or computed from the data), labels, grid and the mapping between values and pixels.</summary>
	public class Axis
	{
		private double minimum = double.NaN, maximum = double.NaN;
		internal readonly ChartArea Area;
		internal readonly AxisName AxisName;
		internal RectangleF PlotRect;

		internal Axis(ChartArea area, AxisName name)
		{
			Area = area; AxisName = name;
			bool primary = name == AxisName.X || name == AxisName.Y;
			MajorGrid = new Grid(primary);
			MinorGrid = new Grid(false);
			MajorTickMark = new TickMark(primary);
			MinorTickMark = new TickMark(false);
			LabelStyle = new LabelStyle();
			CustomLabels = new List<CustomLabel>();
			View = new AxisView(this);
			Title = string.Empty;
			TitleColor = Color.Black;
			TitleFont = new Font(FontFamily.GenericSansSerif, 8f);
			LineColor = Color.Black;
			LineWidth = 1;
			LogarithmBase = 10;
			Margin = true;
			StartFromZero = IsY;
			LabelsAutoFit = true;
			Crossing = double.NaN;
		}

		internal bool IsY { get { return AxisName == AxisName.Y || AxisName == AxisName.Y2; } }
		internal void Changed() { Area.Changed(); }

		public string Name { get { return AxisName + " axis"; } }
		public Grid MajorGrid { get; private set; }
		public Grid MinorGrid { get; private set; }
		public TickMark MajorTickMark { get; private set; }
		public TickMark MinorTickMark { get; private set; }
		public LabelStyle LabelStyle { get; private set; }
		public List<CustomLabel> CustomLabels { get; private set; }
		public AxisView View { get; private set; }
		public AxisEnabled Enabled { get; set; }
		public double Interval { get; set; }
		public double IntervalOffset { get; set; }
		public DateTimeIntervalType IntervalType { get; set; }
		public double Crossing { get; set; }
		public bool Logarithmic { get; set; }
		public double LogarithmBase { get; set; }
		public bool Margin { get; set; }
		public bool MarksNextToAxis { get; set; }
		public bool StartFromZero { get; set; }
		public bool LabelsAutoFit { get; set; }
		public int LabelsAutoFitMaxFontSize { get; set; }
		public int LabelsAutoFitMinFontSize { get; set; }
		public LabelsAutoFitStyle LabelsAutoFitStyle { get; set; }
		public Color LineColor { get; set; }
		public int LineWidth { get; set; }
		public string Title { get; set; }
		public Color TitleColor { get; set; }
		public Font TitleFont { get; set; }

		/// <summary>The set minimum, or the one computed from the data (NaN sets it back to automatic).</summary>
		public double Minimum { get { return double.IsNaN(minimum) ? AutoRange().Item1 : minimum; } set { minimum = value; Changed(); } }
		public double Maximum { get { return double.IsNaN(maximum) ? AutoRange().Item2 : maximum; } set { maximum = value; Changed(); } }

		/// <summary>The series drawn against this axis.</summary>
		internal IEnumerable<Series> Series()
		{
			var chart = Area.Chart;
			if (chart == null) return Enumerable.Empty<Series>();
			return chart.Series.Where(s => s.Enabled && (s.ChartArea == Area.Name || (chart.ChartAreas.Count == 1 && chart.ChartAreas.GetIndex(s.ChartArea) < 0))
				&& (AxisName == AxisName.X ? s.XAxisType == AxisType.Primary : AxisName == AxisName.X2 ? s.XAxisType == AxisType.Secondary
					: AxisName == AxisName.Y ? s.YAxisType == AxisType.Primary : s.YAxisType == AxisType.Secondary));
		}

		internal static bool IsStacked(Series s) { return s.ChartType.StartsWith("Stacked", StringComparison.Ordinal); }
		internal static bool IsBar(Series s) { return s.ChartType.Contains("Column") || s.ChartType.Contains("Bar"); }

		/// <summary>Data range rounded out to a nice interval; [0, 1] without data.</summary>
		internal Tuple<double, double> AutoRange()
		{
			double lo = double.PositiveInfinity, hi = double.NegativeInfinity;
			bool bars = false;
			var stacks = new Dictionary<double, double[]>();
			foreach (var s in Series())
			{
				bars |= IsBar(s);
				for (int i = 0; i < s.Points.Count; i++)
				{
					var p = s.Points[i];
					if (p.Empty) continue;
					double v;
					if (!IsY) v = s.XValueIndexed ? i + 1 : p.XValue;
					else if (IsStacked(s))
					{
						double[] acc;
						if (!stacks.TryGetValue(p.XValue, out acc)) stacks[p.XValue] = acc = new double[2];
						double y = p.YValues.Length > 0 ? p.YValues[0] : 0;
						if (y >= 0) acc[0] += y; else acc[1] += y;
						v = y >= 0 ? acc[0] : acc[1];
					}
					else v = p.YValues.Length > 0 ? p.YValues[0] : double.NaN;
					if (double.IsNaN(v) || double.IsInfinity(v) || (Logarithmic && v <= 0)) continue;
					lo = Math.Min(lo, v); hi = Math.Max(hi, v);
				}
			}
			if (double.IsInfinity(lo)) return Tuple.Create(double.IsNaN(minimum) ? 0d : minimum, double.IsNaN(maximum) ? (Logarithmic ? 10d : 1d) : maximum);
			if (Logarithmic)
			{
				double b = LogarithmBase > 1 ? LogarithmBase : 10;
				return Tuple.Create(Math.Pow(b, Math.Floor(Math.Log(lo, b))), Math.Pow(b, Math.Ceiling(Math.Log(hi, b) + 1e-12)));
			}
			if (IsY && StartFromZero) { lo = Math.Min(lo, 0); hi = Math.Max(hi, 0); }
			if (!double.IsNaN(minimum)) lo = minimum;
			if (!double.IsNaN(maximum)) hi = maximum;
			if (hi <= lo) { hi = lo + 1; lo -= 1; }
			double step = NiceStep((hi - lo) / 5);
			double min = Math.Floor(lo / step) * step, max = Math.Ceiling(hi / step) * step;
			// Values on the top (or a negative bottom) edge get one more interval, so their markers show whole.
			if (IsY && max == hi && hi != 0) max += step;
			if (IsY && min == lo && lo < 0) min -= step;
			if (!IsY && (Margin || bars)) { min = Math.Min(min, lo - step / 2); max = Math.Max(max, hi + step / 2); }
			return Tuple.Create(double.IsNaN(minimum) ? min : minimum, double.IsNaN(maximum) ? max : maximum);
		}

		internal static double NiceStep(double raw)
		{
			if (raw <= 0 || double.IsNaN(raw) || double.IsInfinity(raw)) return 1;
			double mag = Math.Pow(10, Math.Floor(Math.Log10(raw)));
			double f = raw / mag;
			return (f <= 1 ? 1 : f <= 2 ? 2 : f <= 5 ? 5 : 10) * mag;
		}

		/// <summary>The interval between labels: the set one, or a nice one for about five intervals.</summary>
		internal double EffectiveInterval
		{
			get
			{
				if (LabelStyle.Interval > 0) return LabelStyle.Interval;
				if (Interval > 0) return Interval;
				return NiceStep((ViewMax - ViewMin) / 5);
			}
		}

		internal double ViewMin { get { return View.GetViewMinimum(); } }
		internal double ViewMax { get { return View.GetViewMaximum(); } }

		private double Scale(double v)
		{
			if (!Logarithmic) return v;
			double b = LogarithmBase > 1 ? LogarithmBase : 10;
			return v > 0 ? Math.Log(v, b) : double.NaN;
		}

		private double Unscale(double v)
		{
			if (!Logarithmic) return v;
			return Math.Pow(LogarithmBase > 1 ? LogarithmBase : 10, v);
		}

		/// <summary>Pixel position (in the chart control) of an axis value.</summary>
		public double ValueToPixelPosition(double value)
		{
			// The stub lays the chart out on demand when no layout exists yet, so this conversion
			// also gives values outside paint events, while the library's conversion is only meant
			// to be called from its paint events.
			Area.EnsureLayout();
			double lo = Scale(ViewMin), hi = Scale(ViewMax), v = Scale(value);
			double f = hi == lo ? 0 : (v - lo) / (hi - lo);
			return IsY ? PlotRect.Bottom - f * PlotRect.Height : PlotRect.Left + f * PlotRect.Width;
		}

		public double PixelPositionToValue(double position)
		{
			Area.EnsureLayout();
			double lo = Scale(ViewMin), hi = Scale(ViewMax);
			double f = IsY ? (PlotRect.Height == 0 ? 0 : (PlotRect.Bottom - position) / PlotRect.Height)
				: (PlotRect.Width == 0 ? 0 : (position - PlotRect.Left) / PlotRect.Width);
			return Unscale(lo + f * (hi - lo));
		}

		/// <summary>Relative position (percent of the chart) of an axis value.</summary>
		internal double ValueToRelative(double value, Size chartSize)
		{
			double px = ValueToPixelPosition(value);
			double total = IsY ? chartSize.Height : chartSize.Width;
			return total <= 0 ? 0 : px * 100.0 / total;
		}

		/// <summary>Values at which labels, grid lines and tick marks are drawn.</summary>
		internal IEnumerable<double> Ticks(double interval, double offset)
		{
			double lo = ViewMin, hi = ViewMax;
			if (Logarithmic)
			{
				double b = LogarithmBase > 1 ? LogarithmBase : 10;
				for (double e = Math.Floor(Math.Log(lo, b)); e <= Math.Ceiling(Math.Log(hi, b)) && e < 400; e++)
				{
					double v = Math.Pow(b, e);
					if (v >= lo * (1 - 1e-9) && v <= hi * (1 + 1e-9)) yield return v;
				}
				yield break;
			}
			if (interval <= 0 || hi <= lo || (hi - lo) / interval > 1000) yield break;
			double start = Math.Ceiling((lo - offset) / interval - 1e-9) * interval + offset;
			for (double v = start; v <= hi + interval * 1e-9; v += interval) yield return Math.Abs(v) < interval * 1e-9 ? 0 : v;
		}

		internal string FormatLabel(double v)
		{
			if (!string.IsNullOrEmpty(LabelStyle.Format))
			{
				try { return v.ToString(LabelStyle.Format, CultureInfo.CurrentCulture); } catch (FormatException) { }
			}
			return v.ToString("G6", CultureInfo.CurrentCulture);
		}

		internal bool Visible
		{
			get
			{
				if (Enabled == AxisEnabled.True) return true;
				if (Enabled == AxisEnabled.False) return false;
				return AxisName == AxisName.X || AxisName == AxisName.Y || Series().Any();
			}
		}
	}

	public class ChartArea
	{
		internal Chart Chart;

		public ChartArea()
		{
			Name = "Default";
			AxisX = new Axis(this, AxisName.X);
			AxisY = new Axis(this, AxisName.Y);
			AxisX2 = new Axis(this, AxisName.X2);
			AxisY2 = new Axis(this, AxisName.Y2);
			CursorX = new Cursor(this, true);
			CursorY = new Cursor(this, false);
			Position = new ElementPosition();
			InnerPlotPosition = new ElementPosition();
			BackColor = Color.Transparent;
			BorderColor = Color.Black;
			BorderWidth = 1;
			Visible = true;
		}

		public string Name { get; set; }
		public Axis AxisX { get; private set; }
		public Axis AxisY { get; private set; }
		public Axis AxisX2 { get; private set; }
		public Axis AxisY2 { get; private set; }
		public Axis[] Axes { get { return new[] { AxisX, AxisY, AxisX2, AxisY2 }; } }
		public Cursor CursorX { get; private set; }
		public Cursor CursorY { get; private set; }
		public ElementPosition Position { get; set; }
		public ElementPosition InnerPlotPosition { get; set; }
		public Color BackColor { get; set; }
		public Color BackGradientEndColor { get; set; }
		public Color BorderColor { get; set; }
		public int BorderWidth { get; set; }
		public ChartDashStyle BorderStyle { get; set; }
		public bool Visible { get; set; }

		/// <summary>Where the area and its plot were last laid out, in pixels of the chart.</summary>
		internal RectangleF AreaRect, PlotRect;

		internal void Changed() { if (Chart != null) Chart.Invalidate(); }

		/// <summary>Recomputes the axis scales and layout from the current data.</summary>
		public void ReCalc() { if (Chart != null) Chart.LayoutChart(); Changed(); }

		internal void EnsureLayout() { if (Chart != null && PlotRect.IsEmpty) Chart.LayoutChart(); }
	}

	public class Legend
	{
		internal Chart Chart;

		internal Legend()
		{
			Enabled = true;
			Docking = LegendDocking.Right;
			BorderColor = Color.Black;
			Font = new Font(FontFamily.GenericSansSerif, 8f);
			BackColor = Color.White;
			InsideChartArea = string.Empty;
		}

		public bool Enabled { get; set; }
		public LegendDocking Docking { get; set; }
		public LegendStyle LegendStyle { get; set; }
		public ChartDashStyle BorderStyle { get; set; }
		public Color BorderColor { get; set; }
		public int BorderWidth { get; set; }
		public Color ShadowColor { get; set; }
		public int ShadowOffset { get; set; }
		public Font Font { get; set; }
		public Color BackColor { get; set; }
		public string InsideChartArea { get; set; }
		internal RectangleF Rect;
	}

	public class Title
	{
		public Title() : this(string.Empty) { }
		public Title(string text) : this(text, Docking.Top, new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Bold), Color.Black) { }
		public Title(string text, Docking docking, Font font, Color color) { Text = text; Docking = docking; Font = font; Color = color; Visible = true; }
		public string Text { get; set; }
		public Docking Docking { get; set; }
		public Font Font { get; set; }
		public Color Color { get; set; }
		public bool Visible { get; set; }
	}

	public class TitleCollection : ChartCollection<Title>
	{
		public Title Add(string text) { var t = new Title(text); Add(t); return t; }
		public Title Add(string text, Docking docking, Font font, Color color) { var t = new Title(text, docking, font, color); Add(t); return t; }
	}
}
