/*
 * Draws a histogram of one value per sample for one or more groups, with each group shown as two
 * stacked series: the even chart series holds counts of unselected samples and the odd one counts
 * of samples in the shared selection. Data arrives through PopulateSeries or remove.
 * UpdateBinLayout then asks the layout calculator for the value range and bin count, and
 * UpdateChart runs GetHistogram and fills the series and axes from its counts, bin centers and
 * per-bin id lists. The id lists in idbins let GetSamples and GetSamplesByGroup turn clicked
 * points back into sample ids, which SetSelection hands to the object explorer. Context menu
 * items, the mouse wheel and a ctrl double-click change style, scale and bin count, and most
 * setters end in UpdateChart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using Dundas.Charting.WinControl;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Imaging;
using DravoNia.Utility;
using DravoNia.Modeling.Documentation;
using Axis = Dundas.Charting.WinControl.Axis;

namespace ValbeVio.MainGUI.Plots
{
	/// <summary>
	/// Displays a graphical histogram of single-valued Measures. It allows user-editable settings such as selecting which measure to show, logarithmic scaling, and data filtering.
	/// </summary>
	[Spec(81)]
	[Spec(82)]
	[Spec(83)]
	public class HistogramPlot : GVPlot, IHistogramPlot
	{
		#region Constants

		/// <summary>
		/// Bin count restored by a ctrl double-click on the chart, see OnChartMouseUp.
		/// </summary>
		public const int DefaultBinCount = 13;
		/// <summary>
		/// Menu item texts double as the items' Name keys, so contextMenu.Items[text] lookups and
		/// the switch on item.Text in the scale handlers find items by these strings.
		/// </summary>
		private const string ItemTextLineStyle = "Line style";
		private const string ItemTextTrendMode = "Trend";
		private const string ItemTextIntegerMode = "Integer mode";
		private const string ItemTextOptions = "Options...";
		private const string ItemTextXAxis = "X axis";
		private const string ItemTextYAxis = "Y axis";
		private const string ItemTextScaleLinear = "Linear";
		private const string ItemTextScaleLogE = "Log e";
		private const string ItemTextScaleLog2 = "Log 2";
		private const string ItemTextScaleLog10 = "Log 10";
		private const int LOG_CONST_TEN = 10;
		private const int LOG_CONST_TWO = 2;
		private const double LOG_CONST_E = Math.E;

		#endregion

		#region Private Properties

		/// <summary>
		/// When non-null, the set of allowed bin counts that the mouse wheel steps through instead
		/// of fixed increments; like the other range properties it forwards to the current
		/// BinLayout, which UpdateBinLayout replaces as a whole.
		/// </summary>
		private SortedSet<int> valid
		{
			get
			{
				return layout.valid;
			}
		}

		private double min
		{
			get
			{
				return layout.min;
			}
		}

		private double max
		{
			get
			{
				return layout.max;
			}
		}

		/// <summary>
		/// Used for log scales: UpdateChart draws nothing on a non-linear x scale when this is not
		/// numeric, and GetHistogram takes logarithms of minN and maxN.
		/// </summary>
		private double minN
		{
			get
			{
				return layout.minN;
			}
		}

		private double maxN
		{
			get
			{
				return layout.maxN;
			}
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// A plot counts as empty when the layout minimum is not a number, which stops UpdateChart
		/// before any histogram is computed.
		/// </summary>
		public override bool IsEmpty
		{
			get
			{
				return !MathUtil.IsNumeric(min);
			}
		}

		/// <summary>
		/// Reads the last row of selectedCounts, which holds selected totals summed over all
		/// groups, so any selected sample in any bin makes this true.
		/// </summary>
		public override bool HasSelections
		{
			get
			{
				return GetMaxCount(selectedCounts, -1) > 0;
			}
		}

		/// <summary>
		/// Values of 1 or less and unchanged values are ignored, since GetHistogram needs at least
		/// two bins; an accepted change redraws but does not recompute the layout.
		/// </summary>
		public int Bins
		{
			get
			{
				return layout.numBins;
			}
			set
			{
				if (layout.numBins != value && value > 1)
				{
					layout.numBins = value;
					UpdateChart();
				}
			}
		}

		public int MaxTickCount
		{
			get
			{
				return maxTickCount;
			}
			set
			{
				maxTickCount = value;
				UpdateChart();
			}
		}

		public string Label
		{
			get
			{
				if (area != null)
					return AxisX.Title;
				return string.Empty;
			}
		}

		/// <summary>
		/// Line style is stored as the chart type of the default series properties and copied onto
		/// every existing series; switching to line first deselects the current points, since
		/// AllowSelection is false in that style.
		/// </summary>
		public bool LineStyle
		{
			get
			{
				return defaultSeriesProperties.ChartType == "Line";
			}
			set
			{
				if (value == LineStyle)
					return;

				if (value)
					SetSelection(SelectedPoints, false, false);
				string t = value ? "Line" : "StackedColumn";
				defaultSeriesProperties.ChartType = t;
				foreach (Series s in chart.Series)
					s.ChartType = t;
				UpdateChart();
			}
		}

		public override bool AllowSelection
		{
			get
			{
				return !LineStyle;
			}
		}

		/// <summary>
		/// Linear is refused while LogScaleRequired holds, so the x axis stays logarithmic for
		/// ranges wider than 1e16.
		/// </summary>
		public PlotScale AxisXScale
		{
			get
			{
				return scaleX;
			}
			set
			{
				if (value == scaleX)
					return;
				if (value == PlotScale.Linear && LogScaleRequired)
					return;

				scaleX = value;
				SetScale(AxisX, value);
				UpdateChart();
			}
		}

		public PlotScale AxisYScale
		{
			get
			{
				return scaleY;
			}
			set
			{
				if (value == scaleY)
					return;

				scaleY = value;
				SetScale(AxisY, value);
				UpdateChart();
			}
		}

		/// <summary>
		/// For example min 0 and max 1e17 span more than 1e16, and UpdateBinLayout then forces
		/// Log10.
		/// </summary>
		public bool LogScaleRequired
		{
			get
			{
				return (max - min > 1e16);
			}
		}

		public bool Trend
		{
			get
			{
				return trend;
			}
			set
			{
				if (value == trend)
					return;

				trend = value;
				UpdateChart();
			}
		}

		/// <summary>
		/// Assigning a calculator recomputes layout and chart only once data has been set; before
		/// that the calculator is used by the next UpdateBinLayout.
		/// </summary>
		public IBinLayoutCalculator LayoutCalculator
		{
			get
			{
				return layoutCalculator;
			}
			set
			{
				layoutCalculator = value;
				if (data != null)
				{
					UpdateBinLayout();
					UpdateChart();
				}
			}
		}

		/// <summary>
		/// Choosing Dynamic always installs a fresh decimal calculator, which drops integer mode;
		/// choosing Static keeps an existing static calculator and otherwise seeds a new one with
		/// the current layout ranges.
		/// </summary>
		public BinLayoutMode BinMode
		{
			get
			{
				if (LayoutCalculator is DynamicBinLayoutCalculator)
					return BinLayoutMode.Dynamic;
				return BinLayoutMode.Static;
			}
			set
			{
				switch (value)
				{
					case BinLayoutMode.Dynamic:
						LayoutCalculator = new DynamicBinLayoutCalculator(DynamicModeType.Decimal);
						break;
					case BinLayoutMode.Static:
					default:
						if (!(LayoutCalculator is StaticBinLayoutCalculator))
						{
							LayoutCalculator = new StaticBinLayoutCalculator(min, max, minN, maxN);
						}
						break;
				}
			}
		}

		double IHistogramPlot.LastMin
		{
			get { return min; }
		}

		double IHistogramPlot.LastMax
		{
			get { return max; }
		}

		#endregion

		#region Private Fields

		/// <summary>
		/// One value array per group, parallel to ids so that ids[i][k] identifies data[i][k].
		/// </summary>
		protected double[][] data;
		/// <summary>
		/// Indexed as [chart series][bin] and holding sample ids per bin; series 2i is group i
		/// unselected and 2i+1 its selected part.
		/// </summary>
		protected int[][][] idbins;
		protected bool trend;
		protected PlotScale scaleX;
		protected PlotScale scaleY;
		/// <summary>
		/// Bin centers in data units, shared by every series.
		/// </summary>
		protected double[] offsets;
		/// <summary>
		/// Both count arrays have one row per group plus a final row with totals across groups.
		/// </summary>
		protected int[][] unselectedCounts;
		protected int[][] selectedCounts;
		private ToolStripMenuItem integerModeMenuItem;

		protected int maxTickCount = 5;

		private IBinLayoutCalculator layoutCalculator = new DynamicBinLayoutCalculator(DynamicModeType.Decimal);

		private BinLayout layout = new BinLayout();

		#endregion

		/// <summary>
		/// Builds the context menu; each axis submenu holds radio items in the order Linear, LogE,
		/// Log2, Log10, which UpdateScaleItems relies on when it checks the item at index
		/// (int)scale.
		/// </summary>
		public HistogramPlot()
		{
			Text = "Histogram - ";
			defaultSeriesProperties.ChartType = "StackedColumn";
			defaultSeriesProperties.CustomAttributes = "PointWidth=0.8";
			xMeasurementSelection = MeasurementsAllowed.Single;
			yMeasurementSelection = MeasurementsAllowed.None;
			area.InnerPlotPosition.X = 15;
			area.InnerPlotPosition.Width = 70;
			CursorEffect = CursorEffects.None;
			CanEditAxes = false;
			contextMenu = new ContextMenuStrip();
			contextMenu.ShowCheckMargin = true;
			contextMenu.ShowImageMargin = false;
			contextMenu.AutoClose = true;
			contextMenu.Items.Add(new ToolStripMenuItem(ItemTextLineStyle, null, HandleLineOptionClicked, ItemTextLineStyle));
			contextMenu.Items.Add(new ToolStripMenuItem(ItemTextTrendMode, null, HandleTrendOptionClicked, ItemTextTrendMode));
			integerModeMenuItem = new ToolStripMenuItem(ItemTextIntegerMode, null, HandleIntegerModeOptionClicked, ItemTextIntegerMode);
			// Under one product configuration the integer mode and options items are left out of
			// the menu, though integerModeMenuItem is still created and updated by UpdateChart.
			if (GlobalInfo.ProductConfiguration != ProductConfig.CellQuant)
			{
				contextMenu.Items.Add(integerModeMenuItem);
				contextMenu.Items.Add(new ToolStripMenuItem(ItemTextOptions, null, HandleOptionsOptionClicked, ItemTextOptions));
			}
			ToolStripMenuItem key = new ToolStripMenuItem(ItemTextXAxis, null, null, ItemTextXAxis);
			key.DropDownItems.Add(new RadioToolStripMenuItem(ItemTextScaleLinear, HandleXScaleOptionClicked) { Name = ItemTextScaleLinear });
			key.DropDownItems.Add(new RadioToolStripMenuItem(ItemTextScaleLogE, HandleXScaleOptionClicked) { Name = ItemTextScaleLogE });
			key.DropDownItems.Add(new RadioToolStripMenuItem(ItemTextScaleLog2, HandleXScaleOptionClicked) { Name = ItemTextScaleLog2 });
			key.DropDownItems.Add(new RadioToolStripMenuItem(ItemTextScaleLog10, HandleXScaleOptionClicked) { Name = ItemTextScaleLog10 });
			key.DropDownOpening += (sender, e) => UpdateScaleItems(ItemTextXAxis, scaleX);
			contextMenu.Items.Add(key);
			var subItem = new ToolStripMenuItem(ItemTextYAxis, null, null, ItemTextYAxis);
			subItem.DropDownItems.Add(new RadioToolStripMenuItem(ItemTextScaleLinear, HandleYScaleOptionClicked) { Name = ItemTextScaleLinear });
			subItem.DropDownItems.Add(new RadioToolStripMenuItem(ItemTextScaleLogE, HandleYScaleOptionClicked) { Name = ItemTextScaleLogE });
			subItem.DropDownItems.Add(new RadioToolStripMenuItem(ItemTextScaleLog2, HandleYScaleOptionClicked) { Name = ItemTextScaleLog2 });
			subItem.DropDownItems.Add(new RadioToolStripMenuItem(ItemTextScaleLog10, HandleYScaleOptionClicked) { Name = ItemTextScaleLog10 });
			subItem.DropDownOpening += (sender, e) => UpdateScaleItems(ItemTextYAxis, scaleY);
			contextMenu.Items.Add(subItem);
			contextMenu.Opacity = 0.8;
		}

		/// <summary>
		/// Applies a rectangle zoom to the x axis only. On a logarithmic axis the region bounds are
		/// treated as exponents and raised to the axis base before comparing with the original
		/// range, so Log10 bounds 1 and 3 give a width of 1000 - 10 = 990. Zooms narrower than
		/// MIN_ZOOM_PERCENT of the original range are ignored, and the negated comparison also
		/// drops a NaN ratio.
		/// </summary>
		public override void setZoom()
		{
            if (area == null)
				return;
			if (zoomEnabled) {
				double min, max, minY, maxY;
				GetRegion(out min, out minY, out max, out maxY);

				double originalRange = AxisXMax_Original - AxisXMin_Original;
				double originalRangeY = AxisYMax_Original - AxisYMin_Original;

				// A zero original range would make the ratio infinite or NaN, so no zoom is
				// applied.
				if (originalRange == 0 || originalRangeY == 0)
					return;

				double zoomPercent = 0;
				switch (AxisXScale)
				{
				case PlotScale.Log10:					
					zoomPercent = (Math.Pow(10, max) - Math.Pow(10, min)) / originalRange;
					break;
				case PlotScale.Log2:					
					zoomPercent = (Math.Pow(2, max) - Math.Pow(2, min)) / originalRange;					
					break;
				case PlotScale.LogE:					
					zoomPercent = (Math.Pow(Math.E, max) - Math.Pow(Math.E, min)) / originalRange;
					break;
				default:
					zoomPercent = (max - min) / originalRange;
					break;
				}

				if (!(zoomPercent >= MIN_ZOOM_PERCENT))
					return;

				switch (AxisXScale)
				{
				case PlotScale.Log10:					
					AxisXMinimum = Math.Pow(10, min);
					AxisXMaximum = Math.Pow(10, max);
					break;
				case PlotScale.Log2:					
					AxisXMinimum = Math.Pow(2, min);
					AxisXMaximum = Math.Pow(2, max);
					break;
				case PlotScale.LogE:					
					AxisXMinimum = Math.Pow(Math.E, min);
					AxisXMaximum = Math.Pow(Math.E, max);
					break;
				default:
					AxisXMinimum = min;
					AxisXMaximum = max;
					break;
				}		
			}
		}

		/// <summary>
		/// After leaving this mode the plot is rebuilt from the groups currently selected in the
		/// frame's data control; without a RecognitionFrame nothing is repopulated.
		/// </summary>
		public override void TurnOffGVMode()
		{
			base.TurnOffGVMode();
			RecognitionFrame recFrame = (RecognitionFrame)FindForm();
			if (recFrame == null)
				return;
			object[] o; int[][] s;
			recFrame.DataControl.GetSelectedGroups(out o, out s);
			Repopulate(s);
		}

		/// <summary>
		/// On entry, in object-set view, the plot is repopulated with one group made of the
		/// currently selected samples.
		/// </summary>
		public override void TurnOnGVMode() 
		{ 
			base.TurnOnGVMode();
			MainForm.Instance.ActiveRecognitionFrame.Charts.ToggleButtonForChartType(this.GetType(), true);
			{
				RecognitionFrame recFrame = (RecognitionFrame)FindForm();
				if (recFrame != null)
				{
					if (recFrame.CurrentViewMode == ViewMode.ObjectSet)
					{
						ValbeVio.MainGUI.Utility.DataLinker.Instance.GetSelectedSamples();
						var samples = new int[][] { ValbeVio.MainGUI.Utility.DataLinker.Instance.GetSelectedSamples() };
						Repopulate(samples);
					}
				}
			}
		}

		/// <summary>
		/// Runs before an axis submenu opens: clears all check marks and checks the current scale.
		/// For the x axis, when minN is not numeric only Linear stays enabled, since log bins are
		/// computed from minN and maxN.
		/// </summary>
		private void UpdateScaleItems(string axis, PlotScale scale)
		{
			bool disableLinear = axis == ItemTextXAxis && !MathUtil.IsNumeric(minN);

			var tsi = (ToolStripMenuItem)contextMenu.Items[axis];
			foreach (RadioToolStripMenuItem item in tsi.DropDownItems)
			{
				item.Enabled = !disableLinear || item.Name == ItemTextScaleLinear;
				item.Checked = false;
			}
			((RadioToolStripMenuItem)tsi.DropDownItems[(int)scale]).Checked = true;
		}

		/// <summary>
		/// Empties the data and histogram results and clears the layout ranges before the base
		/// clear, and hides both axes.
		/// </summary>
		public override void Clear(bool preserveSeries, bool refresh)
		{
			this.data = new double[0][];
			this.idbins = null;
			this.unselectedCounts = null;
			this.offsets = null;
			this.layout.ClearRanges();
			this.AxisX.Enabled = this.AxisY.Enabled = AxisEnabled.False;
			base.Clear(preserveSeries, refresh);
		}

		/// <summary>
		/// Wraps a single group of samples and its measure into the one-element arrays the base
		/// Populate expects.
		/// </summary>
		public void Populate(int z, int t, int[] samples, object group, Measure meas)
		{
			base.Populate(z, t, new int[][] { samples }, new object[] { group }, new Measure[] { meas });
		}

		public void Populate(int z, int t, int[] samples, object group, Series series, Measure meas)
		{
			base.Populate(z, t, new int[][] { samples }, new object[] { group }, new Series[] { series }, new Measure[] { meas });
		}

		/// <summary>
		/// Creates two chart series per group, reusing supplied ones only when the array has
		/// exactly twice as many entries as xData; only the even, unselected series gets the
		/// group's legend text. It then stores xData and recomputes layout and chart.
		/// </summary>
		protected override void PopulateSeries(double[][] xData, double[][] yData, Series[] series)
		{
			if (xData == null)
				return;
			if (series == null || series.Length != xData.Length * 2)
				series = new Series[xData.Length * 2];
			for (int i = 0; i < xData.Length; i++)
			{
				int c = i * 2;
				Series s = series[c];
				if (s == null)
					s = PrepSeries(c);
				if (groups != null && groups.Length == xData.Length)
					s.LegendText = groups[i].ToString();
				chart.Series.Add(s);

				s = series[c + 1];
				if (s == null)
					s = PrepSeries(c + 1);
				chart.Series.Add(s);
			}
			data = xData;
			UpdateBinLayout();
			UpdateChart();
		}

		/// <summary>
		/// Odd series show the selected overlay in SelectedColor; even series get a color derived
		/// from their index that contrasts with SelectedColor.
		/// </summary>
		protected override Series PrepSeries(int i, string tooltip)
		{
			Series s = base.PrepSeries(i, tooltip);
			if (i % 2 == 1)
				s.Color = SelectedColor;
			else
				s.Color = DrawUtil.GetContrastColor(i, false, SelectedColor);
			return s;
		}

		/// <summary>
		/// Rebuilds all points and axes from data and the current layout. The order matters: axes
		/// are saved and cleared first, GetHistogram yields counts, centers and id bins, the series
		/// are filled, then axis ranges, intervals and point widths are set, and the saved zoom is
		/// reapplied at the end.
		/// </summary>
		protected void UpdateChart()
		{
			StoreCurrentAxes();
			Chart.ClearData(true);
			ClearAxes();

			// Nothing is drawn when there is no numeric range, or when a log x scale has no
			// numeric minN to take logarithms of; the chart is only refreshed.
			if (IsEmpty || (scaleX != PlotScale.Linear && !MathUtil.IsNumeric(minN)))
			{
				TryRefresh();
				return;
			}

			InitMeasSelectors(); // necessary to support dynamically setting morpho values

			double outermin, outermax;
			try
			{
				GetHistogram(ids, data, min, minN, max, maxN, Bins, scaleX, trend, out offsets,
					out outermin, out outermax, out unselectedCounts, out selectedCounts, out idbins);
			}
			catch (Exception err)
			{
				Plot.Msg.DebugWithData("Unable to calculate histogram.", err);
				TryRefresh();
				return;
			}
			// outermin lies one bin below min, so on a linear axis this is the bin width: min 0
			// and size 1 give outermin -1 and step 1.
			double step = min - outermin;
			bool overlay = HasSelections;

			Axis xAxis = AxisX;
			Axis yAxis = AxisY;
			// Selected overlay series stay empty when no sample is selected in any bin.
			for (int i = 0; i < NumSeries; i++)
			{
				if (i % 2 == 0)
					UpdateSeries(outermin, outermax, step, xAxis, chart.Series[i], unselectedCounts[i / 2]);
				else if (overlay)
					UpdateSeries(outermin, outermax, step, xAxis, chart.Series[i], selectedCounts[i / 2]);
			}
			xAxis.Enabled = AxisEnabled.True;
			xAxis.MajorGrid.Enabled = true;
			xAxis.MajorTickMark.Enabled = true;
			xAxis.LabelStyle.Enabled = true;
			xAxis.Title = xMeasSelector.Text;

			// On a linear axis the range spans one extra bin on each side, with grid, ticks and
			// labels offset so they fall on bin centers.
			if (!xAxis.Logarithmic)
			{
				xAxis.Minimum = xAxis.Crossing = outermin;
				xAxis.Maximum = outermax;
				xAxis.MajorGrid.IntervalOffset = step;
				xAxis.MajorTickMark.IntervalOffset = step;
				xAxis.LabelStyle.IntervalOffset = step;

				double interval = step * DundasUtil.GetInterval(maxTickCount - 1, Bins - 1);
				xAxis.MajorGrid.Interval = interval;
				xAxis.MajorTickMark.Interval = interval;
				xAxis.LabelStyle.Interval = interval;
				xAxis.LabelStyle.Format = interval < 1 ? DefaultLabelFormat : "f0";

				// Places the cursor grid on bin edges, shifted up by whole bins until it is not
				// negative: outermin -1 and step 1 give -0.5, which moves to 0.5.
				double offset = xAxis.Minimum + step / 2;
				CursorX.IntervalOffset = (offset >= 0) ? offset : offset + Math.Ceiling(-offset / step) * step;
				CursorX.Interval = step;
			}
			else
			{
				CursorX.IntervalOffset = double.NaN;
				CursorX.Interval = double.NaN;
			}

			yAxis.Enabled = AxisEnabled.True;
			// With a log y axis in line style the axis starts at 1 and gets 50% headroom; on a
			// linear y axis the recalculated intervals are rounded up, since counts are whole
			// numbers.
			if (yAxis.Logarithmic)
			{
				if (LineStyle)
				{
					yAxis.Minimum = 1;
					if (TryRecalc())
						yAxis.Maximum *= 1.5;
				}
			}
			else if (TryRecalc())
			{
				// make interval integers
				yAxis.MajorGrid.Interval = Math.Ceiling(yAxis.MajorGrid.Interval);
				yAxis.MajorTickMark.Interval = Math.Ceiling(yAxis.MajorTickMark.Interval);
				yAxis.LabelStyle.Interval = Math.Ceiling(yAxis.LabelStyle.Interval);
			}
			// Trend counts are weighted sums rather than raw counts, so y labels, ticks and grid
			// are hidden in trend mode.
			yAxis.MajorGrid.Enabled = !trend;
			yAxis.MajorTickMark.Enabled = !trend;
			yAxis.LabelStyle.Enabled = !trend;

			string customAttributes = Bins < 21 ? "PointWidth=0.8" : "PointWidth=1.5";

			if (defaultSeriesProperties.ChartType != "Line")
			{
				// On a logarithmic x axis an absolute pixel width is computed instead of
				// PointWidth: a 400 pixel span between minN and maxN with 13 bins gives 400/12 ×
				// 0.8, rounded up to 27. If the span is under 10 pixels the method returns here,
				// skipping every later step including the final refresh.
				if (xAxis.Logarithmic)
				{
					// make bar charts wide enough to show
					double pixels = xAxis.ValueToPixelPosition(maxN)
						- xAxis.ValueToPixelPosition(minN);
					if (pixels < 10)
						return;
					pixels = (pixels / (Bins - 1)) * (Bins < 21 ? .8 : 1.5);
					pixels = Math.Ceiling(pixels);
					customAttributes = string.Format("MaxPixelPointWidth={0}, MinPixelPointWidth={1}",
						(int)pixels, (int)pixels);
				}
				for (int i = 0; i < NumSeries; i++)
					chart.Series[i].CustomAttributes = customAttributes;
			}

			// Keeps the integer mode check mark in step with the dynamic calculator's mode.
			if (layoutCalculator is DynamicBinLayoutCalculator)
				integerModeMenuItem.Checked = ((DynamicBinLayoutCalculator)layoutCalculator).Mode == DynamicModeType.Integer;

			TryRecalc();
			UpdateAxesOriginal();
			ZoomToSavedState();
			TryRefresh();
		}

		protected override void UpdateAxes()
		{
			//AxisEnabled isn't reverting to None after clearing an axis, so override this.
		}

		/// <summary>
		/// Adds one point per bin at its center with its count. On log axes or in line style a zero
		/// point is added at outermin before the bins and at outermax after them, which shifts bin
		/// i to point i+1; GetSamples and GetSamplesByGroup undo that shift.
		/// </summary>
		void UpdateSeries(double outermin, double outermax, double step, Axis ax,
			Series series, int[] counts)
		{
			if (ax.Logarithmic || series.ChartType == "Line")
			{
				series.Points.AddXY(outermin, 0);
			}
			string tooltip;
			for (int i = 0; i < counts.Length; i++)
			{
				double y = counts[i];
				DataPoint point = new DataPoint(offsets[i], y);
				point.ToolTip = string.Empty;

				if (y > 0 && !trend)
				{
					// Tooltips give a bin's bounds as its center plus or minus half a step. The
					// first bin names only its upper bound and the last only its lower bound, and
					// whether a bound is inclusive is chosen from its sign.
					if (Bins < 1000)
					{
						double left = offsets[i] - step / 2;
						double right = offsets[i] + step / 2;
						string c1 = left >= 0 ? "greater than or equal to" : "greater than";
						string c2 = right > 0 ? "less than" : "less than or equal to";
						string c3 = y == 1 ? "is" : "are";
						if (i == 0)
							tooltip = string.Format("{0} {1} {2} {3:G5}", y, c3, c2, right);
						else if (i == counts.Length - 1)
							tooltip = string.Format("{0} {1} {2} {3:G5}", y, c3, c1, left);
						else
							tooltip = string.Format("{0} {1} {2} {3:G5} and {4} {5:G5}", y, c3, c1, left, c2, right);
						point.ToolTip = tooltip;
					}
					// Under 21 bins each nonempty bar gets its count as a small label, white on
					// stacked columns and gray otherwise.
					if (Bins < 21)
					{
						point.Label = y.ToString();
						point.FontColor = series.ChartType.StartsWith("Stacked") ? Color.White : Color.Gray;
						point.Font = new Font(point.Font.Name, 7);
					}
				}
				series.Points.Add(point);
			}
			if (ax.Logarithmic || series.ChartType == "Line")
			{
				series.Points.AddXY(outermax, 0);
			}
		}

		/// <summary>
		/// Splits [min, max] into bins centered on evenly spaced offsets with width size = (max -
		/// min)/(bins - 1), so min 0, max 12 and 13 bins give size 1, centers 0..12 and outer
		/// limits -1 and 13. For log scales the same is done on logarithms of minN, maxN and each
		/// value, and centers and limits are raised back to data units at the end. Values that are
		/// NaN or outside [min, max] are skipped; the rest go to bin round((x - min)/size) away
		/// from zero, so 2.5 lands in bin 3.
		/// </summary>
		static void GetHistogram(int[][] ids, double[][] data, double min, double minN, double max, double maxN,
			int bins, PlotScale scale, bool overlap, out double[] offsets,
			out double outermin, out double outermax,
			out int[][] outUnselectedCounts, out int[][] outSelectedCounts, out int[][][] idbins)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			if (!MathUtil.IsNumeric(min) || !MathUtil.IsNumeric(max))
				throw new ArgumentException("min/max");
			if (bins < 2)
				throw new ArgumentOutOfRangeException("bins", "The bin count must be greater than or equal to 2.");
			if (scale != PlotScale.Linear)
				if (!MathUtil.IsNumeric(minN) || !MathUtil.IsNumeric(maxN))
					throw new ArgumentException("minN/maxN");

			switch (scale)
			{
				case PlotScale.LogE:
					min = Math.Log(minN);
					max = Math.Log(maxN);
					break;
				case PlotScale.Log2:
					min = Math.Log(minN, 2);
					max = Math.Log(maxN, 2);
					break;
				case PlotScale.Log10:
					min = Math.Log10(minN);
					max = Math.Log10(maxN);
					break;
			}
			double size = (max - min) / (bins - 1);
			// When all values are equal size is zero; a width of 1 keeps the division finite and
			// puts every value in bin 0.
			if (size == 0)
				size = 1;

			offsets = new double[bins];
			offsets[0] = min;
			for (int i = 1; i < bins; i++)
				offsets[i] = offsets[i - 1] + size;

			// Initialize the starts and ends:
			outermin = min - size;
			outermax = max + size;
			int n = data.Length;
			// Row n of each count array accumulates totals over all groups.
			outUnselectedCounts = new int[n + 1][];
			outUnselectedCounts[n] = new int[bins];
			outSelectedCounts = new int[n + 1][];
			outSelectedCounts[n] = new int[bins];

			// Iterate over each set of bins input:
			HashSet<int> selectedSet = new HashSet<int>(DataLinker.Instance.GetSelectedSamples());
			idbins = new int[n * 2][][];
			int t = -1;
			for (int i = 0; i < n; i++)
			{
				outUnselectedCounts[i] = new int[bins];
				outSelectedCounts[i] = new int[bins];
				int ui = i * 2;
				idbins[ui] = new int[bins][];
				int si = i * 2 + 1;
				idbins[si] = new int[bins][];
				List<int>[] Lists = new List<int>[bins];
				List<int>[] selList = new List<int>[bins];
				double[] tdata = null;
				// Logarithms of zero give negative infinity and of negative values NaN; both are
				// then dropped by the range check below.
				switch (scale)
				{
					case PlotScale.Linear:
						tdata = data[i];
						break;
					case PlotScale.LogE:
						tdata = new double[data[i].Length];
						for (int k = 0; k < tdata.Length; k++)
							tdata[k] = Math.Log(data[i][k]);
						break;
					case PlotScale.Log2:
						tdata = new double[data[i].Length];
						for (int k = 0; k < tdata.Length; k++)
							tdata[k] = Math.Log(data[i][k], 2);
						break;
					case PlotScale.Log10:
						tdata = new double[data[i].Length];
						for (int k = 0; k < tdata.Length; k++)
							tdata[k] = Math.Log10(data[i][k]);
						break;
				}
				for (int k = 0; k < tdata.Length; k++)
				{
					double x = tdata[k];
					if (double.IsNaN(x) || x < min || x > max)
						continue;
					t = (int)Math.Round((x - min) / size, MidpointRounding.AwayFromZero);
					if (t == -1)
						t = 0;
					else if (t == bins)
						t = bins - 1;

					int[][] chosenCounts;
					List<int>[] chosenLists;
					if (selectedSet.Contains(ids[i][k]))
					{
						chosenCounts = outSelectedCounts;
						chosenLists = selList;
					}
					else
					{
						chosenCounts = outUnselectedCounts;
						chosenLists = Lists;
					}

					// Increment count and overlap counts
					if (overlap)
					{
						// In trend mode a value adds 2 to its bin and 1 to each neighbor that
						// exists, in its own group's row; the totals row gets only the 2.
						chosenCounts[i][t] += 2; // point falls in this bin
						chosenCounts[n][t] += 2; // point falls in this bin
						if (t > 0)
							chosenCounts[i][t - 1] += 1; // point falls in previous bin
						if (t < bins - 1)
							chosenCounts[i][t + 1] += 1; // point falls in next bin
					}
					else
					{
						chosenCounts[i][t] += 1; // point falls in this bin
						chosenCounts[n][t] += 1; // point falls in this bin
					}

					// Add index to bin's list
					if (chosenLists[t] == null)
						chosenLists[t] = new List<int>(); // create list if empty
					// Relies on ids being parallel to data, one id per value.
					chosenLists[t].Add(ids[i][k]); // add sample ID to bin's list
				}
				// Store IDs in their corresponding bins
				for (t = 0; t < bins; t++)
				{
					if (selList[t] == null || selList[t].Count == 0)
						idbins[si][t] = new int[0];
					else
						idbins[si][t] = selList[t].ToArray();
					if (Lists[t] == null || Lists[t].Count == 0)
						idbins[ui][t] = new int[0];
					else
						idbins[ui][t] = Lists[t].ToArray();
				}
			}
			switch (scale)
			{
				case PlotScale.LogE:
					outermin = Math.Pow(Math.E, outermin);
					outermax = Math.Pow(Math.E, outermax);
					for (int i = 0; i < bins; i++)
						offsets[i] = Math.Pow(Math.E, offsets[i]);
					break;
				case PlotScale.Log2:
					outermin = Math.Pow(2, outermin);
					outermax = Math.Pow(2, outermax);
					for (int i = 0; i < bins; i++)
						offsets[i] = Math.Pow(2, offsets[i]);
					break;
				case PlotScale.Log10:
					outermin = Math.Pow(10, outermin);
					outermax = Math.Pow(10, outermax);
					for (int i = 0; i < bins; i++)
						offsets[i] = Math.Pow(10, offsets[i]);
					break;
			}
		}

		/// <summary>
		/// Collects sample ids from idbins for each clicked point, using the point's series index
		/// and bin index. In line style or on a log x axis point 0 is the leading zero point and
		/// point bins+1 the trailing one, both skipped, while other points map to bin index - 1:
		/// with 13 bins point 1 is bin 0 and point 14 is skipped.
		/// </summary>
		public override int[] GetSamples(IList points)
		{
			if (idbins == null)
				return new int[0];
			var idList = new List<int>();
			if (defaultSeriesProperties.ChartType == "Line"
				|| AxisX.Logarithmic)
			{
				// first bin is artificial zero point
				for (int i = 0; i < points.Count; i++)
				{
					var info = (DataPointInfo)points[i];
					var id = idbins[info.SeriesIndex];
					if (info.Index == 0 || info.Index > id.Length)
						continue;
					idList.AddRange(id[info.Index - 1]);
				}
			}
			else
				for (int i = 0; i < points.Count; i++)
				{
					var info = (DataPointInfo)points[i];
					idList.AddRange(idbins[info.SeriesIndex][info.Index]);
				}
			return idList.ToArray();
		}

		/// <summary>
		/// Uses the same point-to-bin mapping as GetSamples but keeps one id array per chart
		/// series, empty where nothing was picked; each list is sized from its group's id count.
		/// </summary>
		public override int[][] GetSamplesByGroup(IList points)
		{
			List<int>[] points1 = new List<int>[chart.Series.Count];
			if (idbins != null)
			{
				int i;
				if (defaultSeriesProperties.ChartType == "Line"
					|| AxisX.Logarithmic)
				{
					// first bin is artificial zero point
					for (i = 0; i < points.Count; i++)
					{
						var info = (DataPointInfo)points[i];
						int series = info.SeriesIndex;
						var id = idbins[series];
						if (info.Index == 0 || info.Index > id.Length)
							continue;
						if (points1[series] == null)
							points1[series] = new List<int>(ids[series / 2].Length);
						points1[series].AddRange(idbins[info.SeriesIndex][info.Index - 1]);
					}
				}
				else
					for (i = 0; i < points.Count; i++)
					{
						var info = (DataPointInfo)points[i];
						int series = info.SeriesIndex;
						if (points1[series] == null)
							points1[series] = new List<int>(ids[series / 2].Length);
						points1[series].AddRange(idbins[info.SeriesIndex][info.Index]);
					}
			}

			int[][] samps = new int[points1.Length][];
			for (int i = 0; i < samps.Length; i++)
			{
				if (points1[i] == null || points1[i].Count == 0)
					samps[i] = new int[0];
				else
					samps[i] = points1[i].ToArray();
			}
			return samps;
		}

		/// <summary>
		/// Always returns an empty array; the selected overlay is drawn from the selected counts in
		/// GetHistogram instead.
		/// </summary>
		public override DataPointInfo[] GetPoints(IList<int> samples)
		{
			return new DataPointInfo[0];
		}

		/// <summary>
		/// Returns the x values of the first series' points, which include the two zero points in
		/// line style or on a log x axis.
		/// </summary>
		public double[] GetBins()
		{
			// Load axis values:
			if (chart.Series.Count == 0)
				return new double[0];
			var points = chart.Series[0].Points;
			double[] xVals = new double[points.Count];
			for (int i = 0; i < xVals.Length; i++)
				xVals[i] = points[i].XValue;
			return xVals;
		}

		/// <param name="counts">Bin counts, one array per series.</param>
		/// <param name="n">The negative index, so -1 is last index.</param>
		/// <returns>The maximum bin count in the specified series.</returns>
		private int GetMaxCount(int[][] counts, int n)
		{
			// Scans the first Bins entries of the chosen row, so Bins must not exceed the row
			// length from the last histogram.
			if (ArrayUtil.IsNullOrEmpty(counts))
				return 0;
			if (n < 0)
				n += counts.Length;
			int max = 0;
			for (int i = 0; i < Bins; i++)
				if (counts[n][i] > max)
					max = counts[n][i];
			return max;
		}

		/// <summary>
		/// Selection is held by the object explorer's tree view rather than the chart, so clearing
		/// and setting both go through it.
		/// </summary>
		public override void ClearSelection()
		{
			MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectedObjects = null;
		}

		/// <summary>
		/// Converts the points to sample ids, then to features, and marks those in the tree view.
		/// </summary>
		public override void SetSelection(DataPointInfo[] points, bool selected)
		{
			var tempIds = GetSamples(points);
			Feature[] feats = DataManager.Instance.GetObjects(tempIds);
			MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SetSelected(feats, selected);
		}

		/// <summary>
		/// Rebuilds ids and data without the given sample ids, keeping both parallel per group,
		/// then recomputes layout and chart; each membership test is a linear IndexOf on samples.
		/// </summary>
		protected override void remove(IList<int> samples)
		{
			int n = ids.Length;
			int[][] newIds = new int[n][];
			double[][] newData = new double[n][];
			List<double> dataSet = new List<double>();
			List<int> idSet = new List<int>();
			for (int z = 0; z < n; z++)
			{
				dataSet.Clear();
				idSet.Clear();
				for (int t = 0; t < this.ids[z].Length; t++)
				{
					if (samples.IndexOf(this.ids[z][t]) == -1)
					{
						idSet.Add(this.ids[z][t]);
						double value = this.data[z][t];
						dataSet.Add(value);
					}
				}
				newData[z] = dataSet.ToArray();
				newIds[z] = idSet.ToArray();
			}
			this.ids = newIds;
			this.data = newData;
			UpdateBinLayout();
			UpdateChart();
		}

		/// <summary>
		/// Replaces the layout with the calculator's result for the current data and bin count; a
		/// range wider than 1e16 switches the x axis to Log10, which redraws through the AxisXScale
		/// setter.
		/// </summary>
		private void UpdateBinLayout()
		{
			layout = LayoutCalculator.CalculateBins(data, Bins);
			if (LogScaleRequired)
				AxisXScale = PlotScale.Log10;
			changedChartAxis = true;
		}

		/// <summary>
		/// Integer mode only applies to the dynamic calculator, so in static mode its item is
		/// disabled and unchecked.
		/// </summary>
		protected override ContextMenuStrip ShowContextMenu(Point loc)
		{
			if (BinMode == BinLayoutMode.Static)
			{
				for (int i = 0; i < contextMenu.Items.Count; i++)
				{
					if (contextMenu.Items[i].Name == ItemTextIntegerMode)
					{
						contextMenu.Items[i].Enabled = false;
						((ToolStripMenuItem)contextMenu.Items[i]).Checked = false;
					}
				}
			}
			else
			{
				for (int i = 0; i < contextMenu.Items.Count; i++)
				{
					if (contextMenu.Items[i].Name == ItemTextIntegerMode)
					{
						contextMenu.Items[i].Enabled = true;
					}
				}
			}

			return base.ShowContextMenu(loc);
		}

		/// <summary>
		/// Returns a static layout to the default dynamic decimal one and redraws, with resetChart
		/// set only for the duration of this call.
		/// </summary>
		public override void ResetChart()
		{
			resetChart = true;
			if (layoutCalculator is StaticBinLayoutCalculator)
			{
				layoutCalculator = new DynamicBinLayoutCalculator(DynamicModeType.Decimal);
				UpdateBinLayout();
			}
			UpdateChart();
			resetChart = false;
		}

		#region Event Handlers

		/// <summary>
		/// Turns the drawn rectangle into cursor selections on both axes from its top-left and
		/// bottom-right pixels, zooms when zoom is enabled and the selection lies in the chart
		/// region, and ends zooming; any error is logged and dropped.
		/// </summary>
		protected override void HandleRectSelectionMade(object sender, SelectionEventArgs e)
		{
			try
			{
				PointF point = new PointF(e.SelectionRect.Right,
					e.SelectionRect.Bottom);
				CursorX.SetSelectionPixelPosition(e.SelectionRect.Location, point, true);

				CursorY.SetSelectionPixelPosition(e.SelectionRect.Location, point, true);
				if (isInChartRegion() && zoomEnabled)
				{
					setZoom();
				}
				
				isZooming = false;
				if (ClearCursorAfterSelection)
				{
						ClearCursor();
				}
			}
			catch (Exception err)
			{
				Plot.Msg.Debug(err);
			}
		}

		/// <summary>
		/// Flips the check mark first and then applies its new state, so the menu item and
		/// LineStyle agree.
		/// </summary>
		protected void HandleLineOptionClicked(object sender, EventArgs e)
		{
			ToolStripMenuItem item = sender as ToolStripMenuItem;
			if (item == null)
				return;
			item.Checked = !item.Checked;
			LineStyle = item.Checked;
		}

		protected void HandleTrendOptionClicked(object sender, EventArgs e)
		{
			ToolStripMenuItem item = sender as ToolStripMenuItem;
			if (item == null)
				return;
			item.Checked = !item.Checked;
			Trend = item.Checked;
		}

		/// <summary>
		/// Acts only with a dynamic calculator; assigning a new one with the toggled mode
		/// recomputes layout and chart through the LayoutCalculator setter.
		/// </summary>
		protected void HandleIntegerModeOptionClicked(object sender, EventArgs e)
		{
			ToolStripMenuItem item = sender as ToolStripMenuItem;
			DynamicBinLayoutCalculator dynamic = LayoutCalculator as DynamicBinLayoutCalculator;
			if (item == null || dynamic == null)
				return;
			item.Checked = !item.Checked;
			LayoutCalculator = new DynamicBinLayoutCalculator(item.Checked ? DynamicModeType.Integer : DynamicModeType.Decimal);
		}

		private void HandleOptionsOptionClicked(object sender, EventArgs e)
		{
			HistogramOptionsPresenter.ShowInDialog(this);
		}

		/// <summary>
		/// Ignored while the plot is hidden; the item's text picks the scale, and Linear may still
		/// be refused by AxisXScale.
		/// </summary>
		protected void HandleXScaleOptionClicked(object sender, EventArgs e)
		{
			var item = sender as ToolStripMenuItem;
			if (item == null || !this.Visible)
			{
				return;
			}
			switch (item.Text)
			{
				case ItemTextScaleLinear:
					AxisXScale = PlotScale.Linear;
					break;
				case ItemTextScaleLogE:
					AxisXScale = PlotScale.LogE;
					break;
				case ItemTextScaleLog2:
					AxisXScale = PlotScale.Log2;
					break;
				case ItemTextScaleLog10:
					AxisXScale = PlotScale.Log10;
					break;
			}
		}

		protected void HandleYScaleOptionClicked(object sender, EventArgs e)
		{
			var item = sender as ToolStripMenuItem;
			if (item == null || !this.Visible)
			{
				return;
			}
			switch (item.Text)
			{
				case ItemTextScaleLinear:
					AxisYScale = PlotScale.Linear;
					break;
				case ItemTextScaleLogE:
					AxisYScale = PlotScale.LogE;
					break;
				case ItemTextScaleLog2:
					AxisYScale = PlotScale.Log2;
					break;
				case ItemTextScaleLog10:
					AxisYScale = PlotScale.Log10;
					break;
			}
		}

		protected override void HandleDataSelectionChanged(object sender, DataLinkEventArgs2 e)
		{
			UpdateChart();
		}

		/// <summary>
		/// Listens to the containing form's MouseWheel only while visible; removing the handler
		/// before adding it prevents a second subscription when visibility toggles.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);

			var form = this.FindForm();
			if (form == null)
				return;

			if (this.Visible)
			{
				form.MouseWheel -= HandleMouseWheel;
				form.MouseWheel += HandleMouseWheel;
			}
			else
			{
				form.MouseWheel -= HandleMouseWheel;
			}
		}

		/// <summary>
		/// Changes the bin count when the wheel turns over this plot. With a valid set it moves to
		/// the next larger or smaller allowed count; otherwise steps are 1 below 10 bins and max(5,
		/// round(Bins/50) × 10) above, so 13 bins step by 5 and 130 by 30. Growth stops at 1000
		/// bins or when the y maximum floors to 1 or less, and shrinking stops at 2.
		/// </summary>
		private void HandleMouseWheel(object sender, MouseEventArgs e)
		{
			if (IsDisposed)
				return;

			if (!ClientRectangle.Contains(PointToClient(Control.MousePosition)) ||
				e.Delta == 0)
				return;

			if (this.valid != null)
			{ // non-contiguous
				if (e.Delta > 0)
				{
					if (Bins >= this.valid.Max)
						return;
					var view = this.valid.GetViewBetween(Bins + 1, this.valid.Max);
					if (view.Count > 0)
						Bins = view.Min;
				}
				else if (e.Delta < 0)
				{
					// Going down stops when Bins - 1 is at or below the smallest allowed count.
					if (Bins - 1 <= this.valid.Min)
						return;
					var view = this.valid.GetViewBetween(this.valid.Min, Bins - 1);
					if (view.Count > 0)
						Bins = view.Max;
				}
			}
			else
			{
				int increment = 1;
				if (Bins >= 10)
					increment = Math.Max(5, (int)Math.Round(Bins / 50d) * 10);
				if (e.Delta > 0)
				{
					if (Bins < 1000 && Math.Floor(AxisYMaximum) > 1) // disable zoom in if y range is too small, implying low resolution
						Bins += increment;
				}
				else
				{
					Bins = Math.Max(2, Bins - increment);
				}
			}
			UpdateChart();
		}

		/// <summary>
		/// A ctrl double-click resets the bin count to the default; any other click goes to the
		/// base handler.
		/// </summary>
		protected override bool OnChartMouseUp(ChartMouseEventArgs e)
		{
			if (e.Clicks == 2 && (Control.ModifierKeys & Keys.Control) != 0)
			{
				// ctrl-double-click sets bin layout to default
				Bins = DefaultBinCount;
				return true;
			}
			return base.OnChartMouseUp(e);
		}

		#endregion Event Handlers

		#region Private Methods

		/// <summary>
		/// Maps a scale to the axis' logarithmic flag and base; for Linear the base is left
		/// unchanged.
		/// </summary>
		private static void SetScale(Axis axis, PlotScale scale)
		{
			switch (scale)
			{
				case PlotScale.Linear:
					axis.Logarithmic = false;
					break;
				case PlotScale.LogE:
					axis.Logarithmic = true;
					axis.LogarithmBase = Math.E;
					break;
				case PlotScale.Log2:
					axis.Logarithmic = true;
					axis.LogarithmBase = 2;
					break;
				case PlotScale.Log10:
					axis.Logarithmic = true;
					axis.LogarithmBase = 10;
					break;
			}
		}

		public override bool CanZoom
		{
			get
			{
				return true;
			}
		}

		public override bool CanResetZoom
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Resets the base zoom and then the chart, which also returns a static layout to the
		/// dynamic default.
		/// </summary>
		public override void ResetZoom()
		{
			base.ResetZoom();
			ResetChart();
		}
		#endregion Private Methods
	}
}
