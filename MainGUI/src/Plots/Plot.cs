/*
 * Hosts a chart control inside a panel and adds point selection, rubber-band and cursor region
 * selection, click-to-edit axis bounds, a floating legend window, and clipboard copy of the chart
 * image or its data. Adding or clearing series goes through UpdateAxes. It applies user-fixed
 * bounds from customBounds, clamps points against them, adjusts the automatic ends, records
 * savedBounds, and then recomputes the axis-edit hot spots through CalcPanelBounds and
 * UpdateLayout. Mouse events from the chart are wrapped in ChartMouseEventArgs and passed to
 * overridable OnChart* methods. A selected point is marked by its marker border color, which
 * IsSelected compares against SelectedColor. Zoom state lives in zoomEnabled, isZooming and the
 * saved axis values, and ZoomActive switches it on and off.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Hashtable = System.Collections.Hashtable;
using System.IO;

using DravoNia.Utility;
using DravoNia.Modeling.Documentation;
using ValbeVio.MainGUI.Utility;
using ValbeVio.Presentation.Support;

using Dundas.Charting.WinControl;

namespace ValbeVio.MainGUI.Plots {
	// ***************************************************************************************************
	/// <summary>
	/// A general-use plot container.
	/// </summary>
	// ***************************************************************************************************
	public class Plot : Panel, ValbeVio.MainGUI.Examination.Magnifier.IMagnifiable, ICustomRefresher, ICornerChart {
		#region VARIABLES
		/// <summary>
		/// The documentation attribute for the legend feature is attached to the logger field. Msg
		/// itself is the logger that the catch blocks below use to record exceptions they swallow.
		/// </summary>
		[Documentation("Chart Legend", Category = "Common Chart Features",
			Summary = "The Chart Legend identifies which measurements correspond to which lines in the Trace Plot chart and Trace Plots chart. \r\n\r\n[[File:TrackAndField.png]]\r\n\r\nFor field measurements, the legend displays a list of measurments along with their corresponding line colors. For track measurements, the legend displays a list of track/measurement pairs along with their corresponding line colors.",
			Actions = "The legend is viewable from either the Trace Plot or Trace Plots tab, and is on by default. It may be toggled on or off with the Show/Hide Legend button.\r\n\r\n[[File:ShowHideLegend.png]]\r\n\r\nWhen the mouse is hovered over an entry in the legend, the Y axis measurement will change to match the measurement in the legend.",
			Misc = "While the legend is visible, it will be included in the image created by the 'Copy Chart to Clipboard' button.")]
		internal static LogMessenger Msg = new LogMessenger("Plot");
		/// <summary>
		/// GetChartDataString treats a series whose LegendToolTip equals this tag the same as one
		/// with no tooltip, and uses YLabel as that column's header instead.
		/// </summary>
		public static String EmptySeriesTag = "<Empty>";
		/// <summary>
		/// Initial value of SelectedColor. Selection state is read back by comparing a point's
		/// marker border color with SelectedColor, so the two must stay consistent.
		/// </summary>
		public static Color DefaultSelectedColor = Color.OrangeRed;
		
		[DocumentCategory( "Charts", Summary = "Charts are those controls which are found under the [[Charts Tab]] of the recognition frame information panel.", Categories = "Data Views")]
		public const string ChartsCategory = "Charts";
		[DocumentCategory( "Common Chart Features", Summary = "A number of interactive features are shared by multiple chart types.", Categories = "Charts")]
		public const string CommonChartFeaturesCategory = "Common Chart Features";
		/// <summary>
		/// Indices into area.Axes and into axisEnabled, customBounds, savedBounds and editCorners.
		/// UpdateAxes treats even indices as horizontal and odd ones as vertical. Indices below AX2
		/// pair with series on the primary axis type.
		/// </summary>
		public const int AX1 = 0, AY1 = 1, AX2 = 2, AY2 = 3;
		/// <summary>
		/// Which axes should show once the chart has data. UpdateAxis and ClearAxes combine it with
		/// !IsEmpty, and UpdateLayout gives edit hot spots only to enabled axes.
		/// </summary>
		protected bool[] axisEnabled = new bool[] {
			false, false, // X1, Y1
			false, false  // X2, Y2
		};
		public const int ALEFT = 1, ARIGHT = 3, ATOP = 2, ABOTTOM = 0;
		
		protected SelectionMode _selectionMode = SelectionMode.Multiple;
		protected System.ComponentModel.Container lg = null;
		protected Chart chart = null;
		protected ChartArea area = null;
		bool showLegend = false;
		bool legendHasDragged = false;
		/// <summary>
		/// Created on first demand in UpdateLegendVisibility; Dispose closes it and sets it back to
		/// null.
		/// </summary>
		protected FloatingLegendWindow chartLegend = null;
		/// <summary>
		/// Template for new series. The DefaultSeriesProperties getter hands out a duplicate, so
		/// each PrepSeries call starts from an unshared copy.
		/// </summary>
		protected Series defaultSeriesProperties;
		/// <summary>
		/// All-NaN range used by FinishEdit as the starting point when an axis has no custom bounds
		/// yet. A NaN end means that end stays automatic.
		/// </summary>
		protected static readonly Range<double> rNaN = new Range<double>(Double.NaN, Double.NaN, Double.NaN);
	
		/// <summary>
		/// Set when both cursors select, because the selection-range event then fires twice for one
		/// drag. The handler swallows the second event and clears the flag.
		/// </summary>
		protected bool ignoreNextCursorEvent = false;
		/// <summary>
		/// Location of the last mouse press. OnChartMouseUp compares it with the release point to
		/// tell a plain click from a drag.
		/// </summary>
		protected System.Drawing.Point mouseDown;
		protected static readonly double MIN_ZOOM_PERCENT = 0.01f;
		public String DefaultLabelFormat = "g5";
		public Color DefaultLineColor = Color.Gainsboro;
		protected bool allowUserSelection = true;
		public Color SelectedColor = DefaultSelectedColor;
		
		/// <summary>
		/// Private backing field for the public RegionSelected event. OnRegionSelected raises it
		/// after performing the selection action.
		/// </summary>
		private event EventHandler<RegionSelectedArgs> regionSelected;
		
		protected RegionSelectedArgs lastRegionSelected;

		/// <summary>
		/// Created disabled in the constructor. It is enabled only while zoom is active, through
		/// ZoomActive and EnableRubberbandSelection.
		/// </summary>
		protected RubberbandSelector rectSelector = null;
		
		protected Hashtable regionData = new Hashtable();
		/// <summary>
		/// One text box is reused for every axis-bound edit. It stays hidden except between
		/// StartEdit and FinishEditCore.
		/// </summary>
		private TextBox editbox = null;
		/// <summary>
		/// Hot-spot rectangles indexed [axis, end], where end 0 is the minimum and end 1 the
		/// maximum. Setting the whole array to null (CanEditAxes = false) turns axis editing off.
		/// </summary>
		private Rectangle[,] editCorners = new Rectangle[4, 2];
		/// <summary>
		/// X is how far a hot spot reaches past the plot corner, and Y is the vertical inset used
		/// to place the box on Y axes. Width and Height (40×20) are the hot-spot size.
		/// </summary>
		private Rectangle editCornerDims = new Rectangle(5, 5, 40, 20);
		/// <summary>
		/// Pixel gap between a hot spot's edge next to the plot and the edit box.
		/// </summary>
		private const int editboxgap = 4;
		/// <summary>
		/// Axis title hidden while its bound is edited. FinishEditCore puts it back.
		/// </summary>
		private string editTitle = "";
		/// <summary>
		/// Holds {axis, end} of the bound being edited, or null when no edit is open. FinishEdit
		/// returns at once on null, so extra calls from LostFocus or mouse presses do nothing.
		/// </summary>
		private int[] editing = null;
		/// <summary>
		/// User-fixed bounds per axis. A null entry means the axis is fully automatic; a NaN Min or
		/// Max leaves only that end automatic.
		/// </summary>
		protected Range<double>[] customBounds = new Range<double>[4];
		/// <summary>
		/// Last concrete bounds and interval per axis, starting at 0..1 with a NaN interval.
		/// Whenever a new value is NaN, the old value here is kept in its place.
		/// </summary>
		protected Range<double>[] savedBounds = new Range<double>[4];
		/// <summary>
		/// Axis limits captured by UpdateAxesOriginal at the end of every UpdateAxes, that is, the
		/// view right after data or bounds changed.
		/// </summary>
		protected double AxisXMin_Original;
		protected double AxisXMax_Original;
		protected double AxisYMin_Original;
		protected double AxisYMax_Original;
		/// <summary>
		/// Written by StoreCurrentAxes only while zoom is on and no reset is pending.
		/// ZoomToSavedState replays them.
		/// </summary>
		protected double savedXMin = 0;
		protected double savedXMax = 0;
		protected double savedYMin = 0;
		protected double savedYMax = 0;
		/// <summary>
		/// Both flags gate StoreCurrentAxes and ZoomToSavedState. ZoomToSavedState clears
		/// changedChartAxis after every call.
		/// </summary>
		protected bool resetChart = false;
		protected bool changedChartAxis = false;
		
		/// <summary>
		/// zoomEnabled follows ZoomActive. isZooming is true only inside a mouse-up that ends a
		/// drag while zoom is on, and blocks point selection unless selectionEnabled is set.
		/// </summary>
		protected bool zoomEnabled = false;
		protected bool isZooming = false;
		protected bool selectionEnabled = false;

		/// <summary>
		/// Counter that gives each prepared series a distinct name ("1", "2", …). Clear does not
		/// reset it, so names stay distinct across repopulations.
		/// </summary>
		protected int nextSeriesId = 1;
		[Browsable(false)]
		public bool ClearCursorAfterSelection = true;
		private static KeyEventHandler handleEditboxKeyDown;

		#endregion VARIABLES

		#region EVENT_HANDLERS
		/// <summary>
		/// Public accessor that forwards subscriptions to the private regionSelected field.
		/// </summary>
		public event EventHandler<RegionSelectedArgs> RegionSelected {
			add { regionSelected += value; }
			remove { regionSelected -= value; }
		}
		#endregion EVENT_HANDLERS
		#region PROPERTIES
		/// <summary>
		/// Reads false and ignores writes while there is no chart. performSelectAction reads the
		/// field to decide whether a zoom drag may also select points.
		/// </summary>
		public virtual bool SelectionEnabled {
			get {
				if (this.chart == null) return false;
				return selectionEnabled;
			}
			set {
				if (this.chart == null) return;
				selectionEnabled = value;
			}
		}
		
		/// <summary>
		/// Uses a blue pen while zooming and a gray one otherwise. ZoomActive calls this on every
		/// toggle.
		/// </summary>
		public virtual void RectSelectorColor(bool ZoomPen) {
			if (rectSelector == null) return;
			
			if (ZoomPen) {
				rectSelector.SelectionPen(Color.CornflowerBlue);
			} else {
				rectSelector.SelectionPen(Color.Gray);
			}
		}

		/// <summary>
		/// Multiple allows the Ctrl (toggle) and Shift (add) modifiers in performSelectAction.
		/// Single keeps only the first hit point, and None clears without selecting anything.
		/// </summary>
		public virtual SelectionMode SelectionMode {
			get { return _selectionMode; }
			set {
				if (_selectionMode != value) {
					_selectionMode = value;
				}
			}
		}

		/// <summary>
		/// True exactly when editCorners exists. Setting it true reallocates the array and
		/// recomputes the hot spots from the current plot bounds.
		/// </summary>
		[Browsable(false),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden)]
		public bool CanEditAxes {
			get { return editCorners != null; }
			set {
				if (value) {
					editCorners = new Rectangle[4, 2];
					UpdateLayout(CalcPanelBounds());
				} else {
					editCorners = null;
				}
			}
		}
		
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual Rectangle ChartAreaBounds {
			// area.Position is in percent of the control, so each value is scaled by size/100.
			// Example: Position.X 2 on a 500-pixel-wide plot gives 2/100*500 = 10 pixels.
			get { return ((area==null) ? Rectangle.Empty : new Rectangle(
				(int)(area.Position.X/100*Width),
				(int)(area.Position.Y/100*Height),
				(int)(area.Position.Width/100*Width),
				(int)(area.Position.Height/100*Height))); }
			// The setter turns off automatic positioning and converts the pixel values back to
			// percent.
			set { if (area==null) return;
				  area.Position.Auto = false;
				  area.Position.FromRectangleF(new RectangleF(
					  value.X*100f/Width,
					  value.Y*100f/Height,
					  value.Width*100f/Width,
					  value.Height*100f/Height));
				}
		}
		[Browsable(false),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden)]
		public virtual Rectangle ChartPlotBounds {
			// InnerPlotPosition is a percent of the area, which is itself a percent of the
			// control, hence the /10000. Example: inner X 23, area width 98, Width 500 gives
			// 23*98/10000*500 = 112.7, truncated to 112.
			get { return ((area==null) ? Rectangle.Empty : new Rectangle(
				(int)(area.InnerPlotPosition.X*area.Position.Width/10000*Width),
				(int)(area.InnerPlotPosition.Y*area.Position.Height/10000*Height),
				(int)(area.InnerPlotPosition.Width*area.Position.Width/10000*Width),
				(int)(area.InnerPlotPosition.Height*area.Position.Height/10000*Height))); }
			set { if (area==null) return;
				  area.InnerPlotPosition.Auto = false;
				  area.InnerPlotPosition.FromRectangleF(new RectangleF(
					  value.X*10000/(area.Position.Width*Width),
					  value.Y*10000/(area.Position.Height*Height),
					  value.Width*10000/(area.Position.Width*Width),
					  value.Height*10000/(area.Position.Height*Height)));
				}
		}
		[Browsable(false)]
		public Hashtable RegionData {
			[DebuggerStepThrough]
			get { return regionData; }
		}
		[Browsable(false)]
		public virtual bool EnableRubberbandSelection {
			get { return rectSelector != null && rectSelector.Enabled; }
			set { if (rectSelector != null) rectSelector.Enabled = value; }
		}
		[Browsable(false)]
		public int NumSeries {
			[DebuggerStepThrough]
			get { return Chart == null ? 0 : Chart.Series.Count; }
		}
		[Browsable(false)]
		public virtual bool IsEmpty {
			[DebuggerStepThrough]
			get { return Chart == null || Chart.Series.Count == 0; }
		}
		
		[Category( "Chart Settings")]
		public virtual Chart Chart {
			[DebuggerStepThrough]
			get { return chart; }
		}
		[Category( "Chart Settings")]
		public Series DefaultSeriesProperties {
			get { return DundasUtil.Duplicate(defaultSeriesProperties); }
			set { defaultSeriesProperties = DundasUtil.Duplicate(value); }
		}

		// Get series axis configuration commands
		[Browsable(false)]
		public Axis AxisX {
			[DebuggerStepThrough]
			get { return (area == null) ? null : area.AxisX; }
		}
		[Browsable(false)]
		public Axis AxisY {
			[DebuggerStepThrough]
			get { return (area == null) ? null : area.AxisY; }
		}
		[Browsable(false)]
		public Dundas.Charting.WinControl.Cursor CursorX {
			[DebuggerStepThrough]
			get { return (area == null) ? null : area.CursorX; }
		}
		[Browsable(false)]
		public Dundas.Charting.WinControl.Cursor CursorY {
			[DebuggerStepThrough]
			get { return (area == null) ? null : area.CursorY; }
		}
		[Browsable(false),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden)]
		public double AxisXMinimum {
			[DebuggerStepThrough]
			get { return (area==null) ? Double.NaN : area.AxisX.Minimum; }
			set { if (area==null) return;
				AxisX.Minimum = value; }
		}
		[Browsable(false),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden)]
		public double AxisXMaximum {
			[DebuggerStepThrough]
			get { return (area==null) ? Double.NaN : area.AxisX.Maximum; }
			set { if (area==null) return;
				AxisX.Maximum = value; }
		}
		[Browsable(false),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden)]
		public double AxisYMinimum {
			[DebuggerStepThrough]
			get { return (area==null) ? Double.NaN : area.AxisY.Minimum; }
			set { if (area==null) return;
				AxisY.Minimum = value; }
		}
		[Browsable(false),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden)]
		public double AxisYMaximum {
			[DebuggerStepThrough]
			get { return (area==null) ? Double.NaN : area.AxisY.Maximum; }
			set { if (area==null) return;
				AxisY.Maximum = value; }
		}
		[Browsable(false),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden)]
		public virtual string XLabel {
			[DebuggerStepThrough]
			get { return (area==null) ? String.Empty : AxisX.Title; }
			set { if (area==null) return;
				  AxisX.Title = value; }
		}
		[Browsable(false),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden)]
		public virtual string YLabel {
			[DebuggerStepThrough]
			get { return (area==null) ? String.Empty : AxisY.Title; }
			set { if (area==null) return;
				  AxisY.Title = value; }
		}

		// Get the current cursor location in axis coordinates
		[Browsable(false),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden)]
		public PointF CursorPosition {
			// Cursor position in axis values, narrowed to float.
			[DebuggerStepThrough]
			get { return new PointF((float)CursorX.Position, (float)CursorY.Position); }
			set { CursorX.Position = value.X; CursorY.Position = value.Y; }
		}
		[Browsable(false),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden)]
		public RectangleF CursorRectangle {
			// Normalized cursor selection in axis values. If an axis has a NaN end, that dimension
			// keeps the DrawUtil.NaRectF value. Example: X dragged 5→2 and Y 1→4 gives X=2,
			// Width=3, Y=1, Height=3.
			get {
				if (area == null) return DrawUtil.NaRectF;
				double x0, y0, x1, y1;
				GetRegion(out x0, out y0, out x1, out y1);
				RectangleF rect = DrawUtil.NaRectF;
				if (!Double.IsNaN(x0) && !Double.IsNaN(x1)) { rect.X = Convert.ToSingle(x0); rect.Width = Convert.ToSingle(x1-x0); }
				if (!Double.IsNaN(y0) && !Double.IsNaN(y1)) { rect.Y = Convert.ToSingle(y0); rect.Height = Convert.ToSingle(y1-y0); }
				return rect;
			}
			// The setter writes the start and start+size straight into the cursors without
			// normalizing.
			set {
				if (area != null) {
					CursorX.SelectionStart = value.X;
					CursorX.SelectionEnd = value.X + value.Width;
					CursorY.SelectionStart = value.Y;
					CursorY.SelectionEnd = value.Y + value.Height;
				}
			}
		}

		// Get or set the state of the chart cursor
		[Category( "Chart Settings")]
		public CursorEffects CursorEffect {
			get {
				CursorEffects res = CursorEffects.None;
				if (CursorX.UserEnabled) res |= CursorEffects.MarkX;
				if (CursorY.UserEnabled) res |= CursorEffects.MarkY;
				if (CursorX.UserSelection) res |= CursorEffects.SelectX;
				if (CursorY.UserSelection) res |= CursorEffects.SelectY;
				if (AxisX.View.Zoomable) res |= CursorEffects.ZoomX;
				if (AxisY.View.Zoomable) res |= CursorEffects.ZoomY;
				return res;
			} 
			set {
				CursorX.UserEnabled = (value & CursorEffects.MarkX) != CursorEffects.None;
				CursorY.UserEnabled = (value & CursorEffects.MarkY) != CursorEffects.None;
				CursorX.UserSelection = ((value & CursorEffects.SelectX) != CursorEffects.None)
					|| ((value & CursorEffects.ZoomX) != CursorEffects.None);
				CursorY.UserSelection = ((value & CursorEffects.SelectY) != CursorEffects.None)
					|| ((value & CursorEffects.ZoomY) != CursorEffects.None);
				AxisX.View.Zoomable = (value & CursorEffects.ZoomX) != CursorEffects.None;
				AxisY.View.Zoomable = (value & CursorEffects.ZoomY) != CursorEffects.None;
			}
		}
		protected bool MarkingX {
			get { return CursorX.UserEnabled; }
		}
		protected bool MarkingY {
			get { return CursorY.UserEnabled; }
		}
		protected bool ZoomingX {
			get { return AxisX.View.Zoomable; }
		}
		protected bool ZoomingY {
			get { return AxisY.View.Zoomable; }
		}
		/// <summary>
		/// Counts as selecting only when user selection is on and the axis is not zoomable. This
		/// keeps a zoom drag from being taken as a region selection in
		/// HandleChartSelectionRangeChanged.
		/// </summary>
		protected bool SelectingX {
			get { return CursorX.UserSelection && !AxisX.View.Zoomable; }
		}
		protected bool SelectingY {
			get { return CursorY.UserSelection && !AxisY.View.Zoomable; }
		}
		[Browsable(false)]
		public virtual bool AllowSelection {
			get { return true; }
		}
		[Browsable(false)]
		public virtual bool HasSelections {
			// Scans only visible series and stops at the first selected point found.
			get {
				for (int i = 0; i < Chart.Series.Count; i++) 
					if (IsSeriesVisible(i)) { 
						Series series = Chart.Series[i];
						for (int j = 0; j < series.Points.Count; j++)
							if (IsSelected(series.Points[j])) return true;
					} 
					
				return false;
			}
		}
		[Browsable(false)]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden)]
		public virtual DataPointInfo[] SelectedPoints {
			// Collects points from visible series only. The setter adds the given points to the
			// selection without clearing existing ones.
			get {
				List<DataPointInfo> points = new List<DataPointInfo>();
				for (int i = 0; i < Chart.Series.Count; i++) 
					if (IsSeriesVisible(i)) { 
						Series series = Chart.Series[i];
						for (int j = 0; j < series.Points.Count; j++)
							if (IsSelected(series.Points[j]))
								points.Add(new DataPointInfo(Chart, series, j));
					} 
				return points.ToArray(); 
			}
			set {
				SetSelection(value, true); 
			}
		}
		[Browsable(false),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden)]
		public virtual RegionSelectedArgs LastRegionSelected {
			[DebuggerStepThrough]
			get { return lastRegionSelected; }
			[DebuggerStepThrough]
			set { lastRegionSelected = value; }
		}
		#endregion PROPERTIES

		#region CONSTRUCTORS

		/// <summary>
		/// Builds the chart with a single area named "Default" and wires up the edit box, the
		/// legend style, the rubber-band selector and the mouse and key handlers.
		/// </summary>
		public Plot() : base() {
			this.SuspendLayout();
			
			this.chart = new SafeChart(this);
			// BeginInit and EndInit bracket the chart configuration; settings made after EndInit
			// apply immediately.
			chart.BeginInit();
			chart.Name = "chart";
			chart.Font = new System.Drawing.Font("Arial", 9F);
			chart.Legend.Enabled = false;
			
			this.area = new ChartArea();
			area.Name = "Default";
			
			// Interval 0 keeps cursor and selection positions from snapping to an interval.
			area.CursorX.Interval = 0;
			area.CursorX.UserSelection = true;
			
			area.CursorY.Interval = 0;
			area.CursorY.UserSelection = true;

			area.BorderColor = DefaultLineColor;
			area.BorderStyle = ChartDashStyle.Solid;
			area.BorderWidth = 1;
			
			// All four axes get the same light styling with grids and tick marks off. They start
			// disabled; UpdateAxis enables them once data exists.
			for (int i = 0; i < 4; ++i) {
				Axis axis = area.Axes[i];
				axis.TitleFont = chart.Font;
				axis.LineColor = DefaultLineColor;
				axis.MajorGrid.LineColor = DefaultLineColor;
				axis.MajorGrid.Enabled = false;
				axis.MinorGrid.Enabled = false;
				axis.MajorTickMark.LineColor = DefaultLineColor;
				axis.MajorTickMark.Style = TickMarkStyle.None;
				axis.MajorTickMark.Enabled = false;
				axis.MinorTickMark.Enabled = false;
				axis.LabelsAutoFit = true;
				axis.LabelsAutoFitMinFontSize = 6;
				axis.LabelsAutoFitMaxFontSize = 8;
				axis.LabelsAutoFitStyle = LabelsAutoFitStyle.IncreaseFont | LabelsAutoFitStyle.DecreaseFont
										| LabelsAutoFitStyle.WordWrap | LabelsAutoFitStyle.LabelsAngleStep30;
				axis.LabelStyle.Format = DefaultLabelFormat;
				axis.Margin = true;
				axis.Enabled = AxisEnabled.False;
			}
			
			// Only the primary X and Y axes show by default; derived plots can enable the
			// secondary ones.
			axisEnabled[AX1] = true;
			axisEnabled[AY1] = true;
			axisEnabled[AX2] = false;
			axisEnabled[AY2] = false;
			
			for (int i = 0; i < 4; ++i) savedBounds[i] = new Range<double>(0, 1, Double.NaN);
			
			// Fixed layout in percent: the area covers 98×98 of the control at (2,0), and the
			// inner plot covers 67×67 of the area at (23,10). This leaves margins for axis labels
			// and the edit hot spots.
			area.Position.Auto = false;
			area.Position.X = 2;
			area.Position.Y = 0;
			area.Position.Width = 98;
			area.Position.Height = 98;
			
			area.InnerPlotPosition.Auto = false;
			area.InnerPlotPosition.X = 23;
			area.InnerPlotPosition.Y = 10;
			area.InnerPlotPosition.Width = 67;
			area.InnerPlotPosition.Height = 67;

			this.chart.ChartAreas.Add(area);

			this.chart.Dock = DockStyle.Fill;
			Controls.Add(this.chart);


			// Losing focus commits the edit. Return is committed in PreviewKeyDown and suppressed
			// in KeyDown so the key is not also handled as input by the box; Escape cancels.
			this.editbox = new TextBox();
			editbox.Size = new Size(40, 24);
			editbox.TextAlign = HorizontalAlignment.Right;
			editbox.Visible = false;
			editbox.LostFocus += delegate { FinishEdit(true); };
			editbox.KeyDown += delegate(Object sender, KeyEventArgs e) {
				if (e.KeyCode == Keys.Return) { e.SuppressKeyPress = true; }
			};
			editbox.PreviewKeyDown += delegate(Object sender, PreviewKeyDownEventArgs e) {
				if (e.KeyCode == Keys.Return) { FinishEdit(true); }
				else if (e.KeyCode == Keys.Escape) { FinishEdit(false); }
			};
			Controls.Add(this.editbox);

			this.Text = "Chart";
			
			chart.EndInit();
			this.ResumeLayout(false);            
			
			// Template for PrepSeries: a line series placed in the "Default" area, which is what
			// IsSeriesVisible counts as visible.
			defaultSeriesProperties = new Series();
			defaultSeriesProperties.ChartType = "Line";
			defaultSeriesProperties.ChartArea = "Default";
			
			// Styles the chart's built-in legend, which the constructor leaves disabled; the
			// floating legend window is what the user sees.
			chart.Legend.Docking = LegendDocking.Right;
			chart.Legend.LegendStyle = LegendStyle.Column;
			chart.Legend.BorderStyle = ChartDashStyle.Solid;
			chart.Legend.BorderColor = Color.Gainsboro;
			chart.Legend.BorderWidth = 1;
			chart.Legend.ShadowColor = Color.DarkGray;
			chart.Legend.ShadowOffset = 2;

			// Must come after the area is added, since the CursorEffect setter reads CursorX,
			// CursorY, AxisX and AxisY from the area.
			this.CursorEffect = CursorEffects.Zoom;
			rectSelector = new RubberbandSelector(chart);
			rectSelector.Enabled = false;
			rectSelector.SelectionMade += HandleRectSelectionMade;

			// All chart mouse events go through thin wrappers into the overridable OnChart*
			// methods.
			chart.MouseMove += this.HandleChartMouseMove;
			chart.MouseDown += this.HandleChartMouseDown;
			chart.MouseUp += this.HandleChartMouseUp;
			chart.MouseEnter += this.HandleChartMouseEnter;
			chart.MouseLeave += this.HandleChartMouseLeave;
			chart.SelectionRangeChanged += this.HandleChartSelectionRangeChanged;
			chart.KeyUp += this.HandleChartKeyUp;
			chart.SuppressExceptions = true;
		}
		
		#endregion CONSTRUCTORS

		#region Dispose / ToString

		/// <summary>
		/// Clears the series, unhooks the key handler from the active recognition frame, removes
		/// this plot from DataLinker, and closes the floating legend window.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				chart.Series.Clear();

				var frame = MainForm.Instance.ActiveRecognitionFrame;
				if (frame != null) frame.KeyUp -= HandleChartKeyUp;

				if(DataLinker.Instance!=null)
 				DataLinker.Instance.Remove( this);

				if (lg!=null) lg.Dispose();

				if (chartLegend != null) {
					chartLegend.Close();
					chartLegend = null;
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Example: a plot of this class with the default Text gives Plot:"Chart".
		/// </summary>
		public override string ToString() {
			return String.Format("{0}:\"{1}\"", GetType().Name, Text);
		}

		#endregion Dispose / ToString

		#region Populating chart

		/// <summary>
		/// Hook for derived plots to rebuild their series. FinishEdit and ClearCustomBounds call it
		/// after bounds change so the data is laid out against the new bounds.
		/// </summary>
		public virtual void Repopulate() { }
		protected Series PrepSeries(int i) {
			return PrepSeries(i, i.ToString());
		}
		/// <summary>
		/// Takes a fresh copy of the template and gives it the next counter name. The tooltip is
		/// set only when non-empty, and the color comes from DrawUtil.GetContrastColor by index
		/// with SelectedColor passed in. The series is not added to the chart; the caller does
		/// that.
		/// </summary>
		protected virtual Series PrepSeries(int i, string tooltip) {
			Series series = DefaultSeriesProperties;
			series.Name = (nextSeriesId++).ToString();
			if (!String.IsNullOrEmpty(tooltip)) series.ToolTip = tooltip;
			series.Color = DrawUtil.GetContrastColor(i, false, SelectedColor);
			return series;
		}

		/// <summary>
		/// Adds a series to the plot given a set of data values
		/// </summary>
		/// <param name="xData">X-Values of data</param>
		/// <param name="yData">Y-Values of data</param>
		/// <param name="name">Name of the series to add</param>
		/// <returns>Series added</returns>
		public virtual Series AddSeries(Array xData, Array yData, string name) {
			// Throws on null yData. Without xData only Y values are bound. The color index is
			// NumSeries before the add, so the first series gets index 0.
			if (yData == null) throw new ArgumentNullException("yData");
			Series series = PrepSeries(NumSeries, name);
			if (xData != null) series.Points.DataBindXY(xData, yData);
			else series.Points.DataBindY(yData);
			Chart.Series.Add(series);
			// UpdateAxes runs after the add so custom bounds, clamping and edit hot spots account
			// for the new data.
			UpdateAxes();
			TryRefresh();
			return series;
		}

		/// <summary>
		/// Adds a series to the plot given a set of data values and fields
		/// </summary>
		/// <param name="xData">X-Values of data</param>
		/// <param name="xField">Name of the X-value field</param>
		/// <param name="yData">Y-Values of data</param>
		/// <param name="yFields">Y-Values of data field(s) separated by commas</param>
		/// <param name="name">Name of series to add</param>
		/// <returns>Series added</returns>
		public virtual Series AddSeries(IEnumerable xData, string xField, IEnumerable yData, string yFields, string name) {
			// X values are bound only when both xData and xField are given; otherwise only Y is
			// bound from the comma-separated yFields.
			if (yData == null) throw new ArgumentNullException("yData");
			Series series = PrepSeries(NumSeries, name);
			if (xData != null && xField != null)
				series.Points.DataBindXY(xData, xField, yData, yFields);
			else
				series.Points.DataBindY(yData, yFields);
			Chart.Series.Add(series);
			UpdateAxes();
			TryRefresh();
			return series;
		}

		protected virtual void UpdateAxes() {
			// Clearing automatic values makes the chart recompute automatic axis ends from the
			// current data.
			chart.ResetAutoValues();
			
			for (int i = 0; i < 4; ++i)
				UpdateAxis(i);
	
			// TryRecalc clears all custom bounds on failure, and the rest is skipped because the
			// axis limits would not be valid.
			if (!TryRecalc()) return; 
			
			SeriesCollection all = Chart.Series;

			// isHorz flips at the top of each pass, so axis 0 is horizontal, 1 vertical, 2
			// horizontal and 3 vertical.
			bool isHorz = false;
			for (int axis = 0; axis < 4; ++axis) {
				isHorz = !isHorz;
				Range<double> customRange = customBounds[axis];
				if (customRange == null) continue;
				Axis a = area.Axes[axis];
				// NaN (automatic) ends of the custom range are filled with the axis limits just
				// recalculated.
				Range<double> custom = new Range<double>(
					Double.IsNaN(customRange.Min) ? a.Minimum : customRange.Min,
					Double.IsNaN(customRange.Max) ? a.Maximum : customRange.Max
				);
				// eps is the span scaled by 10000 over the axis length in pixels. Example: span 10
				// on a 500-pixel-wide plot gives eps = 10*20 = 200, so X values are clamped to
				// [Min-200, Min+200].
				double val = isHorz ? custom.Min : custom.Max;
				double eps = (custom.Max - custom.Min) * (10000.0 / (isHorz ? Width : Height));
				if (Double.IsNaN(eps)) continue;
				Range<double> clip = new Range<double>(val - eps, val + eps);
				int[] adjusted = new int[all.Count];
				for (int i = 0; i < all.Count; ++i) {
					// Primary axes (index below AX2) clamp only series on the primary axis type;
					// secondary axes clamp only the others.
					if ((axis < AX2) != ((isHorz ? all[i].XAxisType : all[i].YAxisType) == AxisType.Primary)) continue;
					for (int j = 0; j < all[i].Points.Count; ++j) {
						DataPoint dp = all[i].Points[j];
						if (isHorz) {
							if (dp.XValue < clip.Min) { dp.XValue = clip.Min; ++adjusted[i]; }
							else if (dp.XValue > clip.Max) { dp.XValue = clip.Max; ++adjusted[i]; }
						} else {
							if (dp.YValues[0] < clip.Min) { dp.YValues[0] = clip.Min; ++adjusted[i]; }
							else if (dp.YValues[0] > clip.Max) { dp.YValues[0] = clip.Max; ++adjusted[i]; }
						}
					}
				}
				// Every Spline series is switched to Line whenever an axis has custom bounds.
				for (int i = all.Count-1; i >= 0; --i) {
					if (all[i].ChartType == "Spline") all[i].ChartType = "Line";
				}
			}
			
			// After clamping, AdjustAxes adjusts the automatic ends. savedBounds then records the
			// resulting limits, keeping the old value wherever the axis reports NaN.
			if (!IsEmpty) {
				AdjustAxes();
				for (int axis = 0; axis < 4; ++axis) {
					Axis a = area.Axes[axis];
					Range<double> old = savedBounds[axis];
					savedBounds[axis] = new Range<double>(
						Double.IsNaN(a.Minimum) ? old.Min : a.Minimum,
						Double.IsNaN(a.Maximum) ? old.Max : a.Maximum,
						Double.IsNaN(a.LabelStyle.Interval) ? old.Interval : a.LabelStyle.Interval
					);
				}
			}
			// Axis labels can move the plot, so the edit hot spots are recomputed from the new
			// plot bounds.
			UpdateLayout(CalcPanelBounds());
			UpdateAxesOriginal();
		}
		protected virtual void UpdateAxis(int i) {
			// With custom bounds, custom labels are cleared and the custom limits applied. A NaN
			// interval becomes 0 on the axis but stays NaN on grid, ticks and labels, and
			// savedBounds merges the non-NaN custom values. Without custom bounds the axis
			// intervals are reset.
			Axis axis = area.Axes[i];
			Range<double> custom = customBounds[i];
			Range<double> old = savedBounds[i];
			if (custom != null) {
				axis.CustomLabels.Clear();
				axis.Minimum = custom.Min;
				axis.Maximum = custom.Max;
				axis.Interval = Double.IsNaN(custom.Interval) ? 0 : custom.Interval;
				axis.MajorGrid.Interval = custom.Interval;
				axis.MajorTickMark.Interval = custom.Interval;
				axis.LabelStyle.Interval = custom.Interval;
				savedBounds[i] = new Range<double>(
					Double.IsNaN(custom.Min) ? old.Min : custom.Min,
					Double.IsNaN(custom.Max) ? old.Max : custom.Max,
					Double.IsNaN(custom.Interval) ? old.Interval : custom.Interval
				);
			} else {
				DundasUtil.ResetIntervals(axis);
			}
			// An axis is shown only when the chart has data and axisEnabled allows it.
			axis.Enabled = !IsEmpty && axisEnabled[i] ? AxisEnabled.True : AxisEnabled.False;
		}
		protected virtual void HideAxes() {
			// Closes any open edit without applying it, then clears titles and disables all four
			// axes. They stay hidden until axisEnabled is set again.
			FinishEditCore();
			chart.ResetAutoValues();
			for (int i = 0; i < 4; ++i) {
				Axis axis = area.Axes[i];
				DundasUtil.ResetIntervals(axis);
				axis.Title = "";
				axis.Enabled = AxisEnabled.False;
				axisEnabled[i] = false;
			}
		}
		protected virtual void AdjustAxes() {
			// Empty charts are skipped; there is no data range to adjust.
			if (IsEmpty) return;
			for (int i = 0; i < 4; ++i) {
				Ends fixedEnds = Ends.None;
				Range<double> custom = customBounds[i];
				// An end goes into fixedEnds when the user has not fixed it: the axis has no
				// custom range or that end is NaN. Example: custom (NaN, 50) gives Ends.Min only.
				if (custom == null || Double.IsNaN(custom.Min)) fixedEnds |= Ends.Min;
				if (custom == null || Double.IsNaN(custom.Max)) fixedEnds |= Ends.Max;
				DundasUtil.SnapToOrigin(area.Axes[i], fixedEnds, 0.2);
			}
		}
		protected virtual void ClearAxes() {
			// Drops every custom bound and resets savedBounds to 0..1. Any exception is swallowed,
			// since TryRefresh and TryRecalc call this while recovering from failures.
			try {
				if (this.chart == null || area == null) return;
				FinishEditCore();
				chart.ResetAutoValues();
				customBounds = new Range<double>[4];
				for (int i = 0; i < 4; ++i) {
					savedBounds[i] = new Range<double>(0, 1, Double.NaN);
					Axis axis = area.Axes[i];
					DundasUtil.ResetIntervals(axis);
					axis.Enabled = !IsEmpty && axisEnabled[i] ? AxisEnabled.True : AxisEnabled.False;
				}
			} catch (Exception) {
			}
		}
		public void ClearConfig() {
			ClearAxes();
			TryRefresh();
		}
		public void ClearCustomBounds() {
			// Closes any edit, drops the custom bounds and calls Repopulate so the data is rebuilt
			// against automatic axes. ResetZoom goes through here.
			FinishEditCore();
			customBounds = new Range<double>[4];
			Repopulate();
			TryRefresh();
		}

		public virtual Series RemoveSeries(string name) {
			// The series is looked up by name before removal so it can be returned. Axes are not
			// recomputed.
			Series result = Chart.Series[name];
			Chart.Series.Remove(name);
			return result;
		}
		
		public void UpdateAxesOriginal()
		{
			AxisXMin_Original = this.AxisXMinimum;
			AxisXMax_Original = this.AxisXMaximum;
			AxisYMin_Original = this.AxisYMinimum;
			AxisYMax_Original = this.AxisYMaximum;
		}
		
		public virtual void setZoom()
		{
			//get properties from Dundas Chart
			if (area == null) return;
			// Copies the normalized cursor selection into the axis limits, but only while zoom is
			// on.
			if (zoomEnabled)
			{
				double pointX1; double pointX2; double pointY1; double pointY2;
				GetRegion(out pointX1, out pointY1, out pointX2, out pointY2);
				this.AxisXMinimum = pointX1;
				this.AxisYMinimum = pointY1;			
				this.AxisXMaximum = pointX2;
				this.AxisYMaximum = pointY2;
			}
		}
		public virtual void setZoom(double xMin, double xMax, double yMin, double yMax)
		{
			this.AxisXMinimum = xMin;
			this.AxisYMinimum = yMin;			
			this.AxisXMaximum = xMax;
			this.AxisYMaximum = yMax;
		}
		
		
		/// <summary>
		/// Picks the first step in the table that leaves more than 30 pixels per step. Example:
		/// Width 600 and span 10: step 0.5 gives 600/20 = 30 (not enough), step 1 gives 60, so the
		/// interval is 1. If no step qualifies, the local keeps the axis maximum.
		/// </summary>
		private void UpdateChartIntervals(bool resetting)
		{
			double AxisXMaximum = this.AxisXMaximum;
			double[] chartAxisXScale = new double[] {0.000005d, 0.00005d, 0.0005d, 0.005d, 0.05d, 0.1d, 0.125d, 0.25d, 0.5d, 1d, 5d, 10d, 20d, 50d, 100d, 200d, 500d, 1000d, 5000d, 10000d, 50000d};
			for (int i=0; i < chartAxisXScale.Length; i++)
			{
				if (this.Width / ((this.AxisXMaximum - this.AxisXMinimum) / chartAxisXScale[i]) > 30)
				{
					AxisXMaximum = chartAxisXScale[i];
					break;
				}
			}
			// The offset lines labels up with multiples of the step. Example: minimum 2.3 with
			// step 1 gives offset -0.3. When resetting, the offset is 0.
			double startingPoint = resetting ? 0 : -(this.AxisXMinimum%AxisXMaximum);
			AxisX.LabelStyle.Interval = AxisXMaximum;
			AxisX.LabelStyle.IntervalOffset = startingPoint;
			AxisX.MajorGrid.Interval = AxisXMaximum;
		}
		
		#endregion Populating chart

		#region Series Visibility
		public bool IsSeriesVisible(Series series) {
			// A series counts as visible when it belongs to a chart area. Selection and region
			// queries skip series whose ChartArea is null or empty.
			return series.ChartArea != null && series.ChartArea != "";
		}
		public bool IsSeriesVisible(int i) {
			return IsSeriesVisible(Chart.Series[i]);
		}
		#endregion Series Visibility

		#region Selection
		public bool IsSelected(int series, int point) {
			return IsSelected(Chart.Series[series].Points[point]);
		}
		public bool IsSelected(DataPointInfo point) {
			return IsSelected(point.DataPoint);
		}
		public virtual bool IsSelected(DataPoint point) {
			// A point counts as selected when its marker border color matches SelectedColor by
			// RGB. Points marked before SelectedColor changes no longer count as selected.
			return DrawUtil.AssertRgbEqual(point.MarkerBorderColor, SelectedColor);
		}
		/// <summary>
		/// Without a point it returns the selected color or the base color (the series color when
		/// the base is empty). With a point it keeps the point's alpha. Example: alpha 128 and
		/// selected gives SelectedColor at alpha 128.
		/// </summary>
		protected virtual Color GetDataColor(Series series, DataPoint point, Color baseColor, bool selected) {
			if (point == null) {
				if (series == null) {
					return selected ? SelectedColor : baseColor;
				}
				if (!selected) {
					return baseColor.IsEmpty ? series.Color : baseColor;
				}
				return SelectedColor;
			}
			Color color = point.Color;
			byte alpha = color.A;
			Color target = selected ?
				SelectedColor :
				(baseColor.IsEmpty ? series.Color : baseColor);
			return Color.FromArgb(alpha, target);
		}
		
		public void SetSelection(int series, int point, bool selected) {
			SetSelection(new DataPointInfo(Chart, series, point), selected);
		}
		public void SetSelection(DataPointInfo point, bool selected) {
			SetSelection(new DataPointInfo[] { point }, selected);
		}
		/// <summary>
		/// Each call changes MarkerSize by one whatever the point's current state. Callers
		/// therefore select only unselected points and deselect only selected ones, as
		/// ToggleSelection does.
		/// </summary>
		public virtual void SetSelection(DataPointInfo[] points, bool selected) {
			if (!AllowSelection) return;
			for (int i = 0; i < points.Length; i++) {
				if (selected) {
					points[i].DataPoint.MarkerBorderColor = SelectedColor;
					points[i].DataPoint.MarkerSize++;
				} else {
					points[i].DataPoint.MarkerBorderColor = Color.Empty;
					points[i].DataPoint.MarkerSize--;
				}
			}
		}
		public void ToggleSelection(DataPointInfo point) {
			if (!AllowSelection) return;
			SetSelection(new DataPointInfo[] { point }, !IsSelected(point));
		}
		public void ToggleSelection(DataPointInfo[] points) {
			if (!AllowSelection) return;
			// Deselections run before selections, each as one batch.
			List<DataPointInfo> toSelect = new List<DataPointInfo>(points.Length);
			List<DataPointInfo> toDeselect = new List<DataPointInfo>(points.Length);
			for (int i = 0; i < points.Length; i++) {
				if (IsSelected(points[i])) toDeselect.Add(points[i]);
				else toSelect.Add(points[i]);
			}
			SetSelection(toDeselect.ToArray(), false);
			SetSelection(toSelect.ToArray(), true);
		}
		public virtual void ClearSelection() {
			if (!AllowSelection) return;
			// Deselects every selected point in visible series.
			SetSelection(SelectedPoints, false);
		}
		
		#endregion Selection

		#region Clearing data or replacing points
		public void Clear() { this.Clear(false, true); }
		/// <summary>
		/// DundasUtil.ClearData decides from preserveSeries whether the series objects are kept.
		/// The axes are then recomputed, and refreshing is optional.
		/// </summary>
		public virtual void Clear(bool preserveSeries, bool refresh) {
			DundasUtil.ClearData(Chart, preserveSeries);
			UpdateAxes();
			if (refresh) TryRefresh();
		}
		public void Remove(DataPointInfo point) {
			Remove(new DataPointInfo[] { point });
		}
		public virtual void Remove(DataPointInfo[] points) {
			// Every DataPoint is fetched before the first removal, so no removal runs between the
			// lookups.
			DataPoint[] dataPoints = new DataPoint[points.Length];
			for (int i = 0; i < dataPoints.Length; i++)
				dataPoints[i] = points[i].DataPoint;
			for (int i = 0; i < dataPoints.Length; i++)
				points[i].Series.Points.Remove(dataPoints[i]);
		}

		#endregion Clearing data

		#region Querying data
		/// <summary>
		/// Includes hidden series, unlike the region query below.
		/// </summary>
		public virtual DataPointInfo[] GetPoints() {
			List<DataPointInfo> list = new List<DataPointInfo>();
			for (int s = 0; s < Chart.Series.Count; s++) {
				Series series = Chart.Series[s];
				for (int p = 0; p < series.Points.Count; p++)
					list.Add(new DataPointInfo(Chart, series, p));
			}
			return list.ToArray();
		}
		/// <summary>
		/// One array per series index, hidden series included; a series with no points gives an
		/// empty array.
		/// </summary>
		public virtual DataPointInfo[][] GetPointsBySeries() {
			DataPointInfo[][] retval = new DataPointInfo[Chart.Series.Count][];
			for (int i = 0; i < Chart.Series.Count; i++) {
				Series series = Chart.Series[i];
				List<DataPointInfo> list = new List<DataPointInfo>();
				for (int p = 0; p < series.Points.Count; p++)
					list.Add(new DataPointInfo(Chart, series, p));
				retval[i] = list.ToArray();
			}
			return retval;
		}

		/// <summary>
		/// Orders each pair so that x0 ≤ x1 and y0 ≤ y1 whatever the drag direction. Note the
		/// output order: x0, y0, x1, y1.
		/// </summary>
		protected void GetRegion(out double x0, out double y0, out double x1, out double y1) {
			x0 = Math.Min(CursorX.SelectionStart, CursorX.SelectionEnd);
			y0 = Math.Min(CursorY.SelectionStart, CursorY.SelectionEnd);
			x1 = Math.Max(CursorX.SelectionStart, CursorX.SelectionEnd);
			y1 = Math.Max(CursorY.SelectionStart, CursorY.SelectionEnd);
		}
		/// <summary>
		/// When both ends of an axis are NaN, that axis does not filter. Otherwise the test is
		/// inclusive. If only one end is NaN, the comparison fails and no point matches.
		/// </summary>
		public DataPointInfo[] GetPoints(double x0, double y0, double x1, double y1) {
			List<DataPointInfo> result = new List<DataPointInfo>();
			for (int s = 0; s < Chart.Series.Count; s++) {
				if (IsSeriesVisible(s)) {
					Series series = Chart.Series[s];
					for (int p = 0; p < series.Points.Count; p++) {
						DataPointInfo point = new DataPointInfo(Chart, series, p);
						if ((Double.IsNaN(x0) && Double.IsNaN(x1)) || (point.XValue >= x0 && point.XValue <= x1))
							if ((Double.IsNaN(y0) && Double.IsNaN(y1)) || (point.YValue >= y0 && point.YValue <= y1))
								result.Add(point);
					}
				}
			}
			return result.ToArray();
		}
		public DataPointInfo[] GetPoints(RegionSelectedArgs args) {
			// Returns null for null args; performSelectAction treats null as nothing to select.
			if (args == null) return null;
			return GetPoints(Math.Min(args.StartX, args.EndX), Math.Min(args.StartY, args.EndY),
					Math.Max(args.StartX, args.EndX), Math.Max(args.StartY, args.EndY));
		}

		/// <summary>
		/// Calculates the bounds of the area of the down-sampled chart area in screen client coordinates.
		/// </summary>
		/// <returns>The bounding box of the chart area in client coordinates.</returns>
		protected Rectangle CalcPanelBounds() {
			// Returns an empty rectangle when the chart has no size or any step throws.
			if (area == null || this.chart.Width == 0 || this.chart.Height == 0)
				return Rectangle.Empty;
			
			// A chart must have at least one data series before recalculating and resizing the axes.
			// Otherwise, the area repaint and resize will fail with a null exception!
			Series temp = null;
			bool wasEmpty = false;
			Rectangle bounds;
			try {
				// An empty chart gets a transparent two-point series. Recalculating and rendering
				// to Stream.Null then lays out the axes so pixel positions can be read.
				if (IsEmpty) {
					temp = new Series();
					temp.ChartType = "Line";
					temp.Color = Color.Transparent;
					temp.Points.AddXY(0, 0);
					temp.Points.AddXY(1, 1);
					chart.Series.Add(temp);
					area.ReCalc();
					chart.SaveAsImage(Stream.Null, ImageFormat.Bmp);
					wasEmpty = true;
				}
				bounds = Rectangle.Empty;
				// Y maximum maps to the top pixel, so it gives the rectangle's top edge. Chart
				// offsets turn chart pixels into this panel's client coordinates.
				if (!Double.IsNaN(AxisXMinimum) && !Double.IsNaN(AxisYMinimum))
					bounds = Rectangle.FromLTRB(
						(int)Math.Round(AxisX.ValueToPixelPosition(AxisXMinimum)) + this.chart.Location.X,
						(int)Math.Round(AxisY.ValueToPixelPosition(AxisYMaximum)) + this.chart.Location.Y,
						(int)Math.Round(AxisX.ValueToPixelPosition(AxisXMaximum)) + this.chart.Location.X,
						(int)Math.Round(AxisY.ValueToPixelPosition(AxisYMinimum)) + this.chart.Location.Y);
			} catch {
				bounds = Rectangle.Empty;
			} finally {
				// Clearing all series is right only here, because an empty chart held nothing but
				// the temporary series.
				if (wasEmpty) this.chart.Series.Clear();
			}
			return bounds;
		}
		/// <summary>
		/// Captures an Image of the current chart.
		/// </summary>
		/// <returns>A Bitmap containing the chart image.</returns>
		public virtual Bitmap CaptureImage() {
			// Renders the chart to an in-memory bitmap. A shown floating legend is added to the
			// image, positioned from the chart's screen origin.
			MemoryStream s = new MemoryStream();
			Chart.SaveAsImage(s, ImageFormat.Bmp);
			var bitmap = new Bitmap(s);

			if (ShowLegend && chartLegend != null)
				bitmap = chartLegend.AppendLegendImage(Chart.PointToScreen(new System.Drawing.Point(0, 0)), bitmap);

			return bitmap;
		}
		#endregion Querying data

		#region Editing axes

		[Documentation("Chart Axis Range Editing", Category = "Common Chart Features",
			Summary = @"Changing the bounds of an axis can be useful for excluding outliers or adjusting the interval of axis labels.

[[File:Chart_Axis_Range_Editing.png]]

Each bound of every axis starts in '''Auto''' mode.  This mode automatically changes the lower or upper bound to match the corresponding minimum or maximum data value whenever the chart’s data changes, with automatic rounding in some cases.  If the user edits a bound it changes to '''Fixed''' mode.  It will not change when chart data changes, unless the user enters a blank value to reset it (described below).

When an axis supports range editing the mouse cursor will change to a text caret when hovering at either end, in line with the axis labels.  When the cursor is in this state the user may click once to begin editing.  A text box will appear under the cursor.

The text box will contain the current value of the bound being edited.  At any point the user may press the Escape key to stop editing and revert to the old value, or press the Enter key to stop editing and apply the new value.  If the value is not a valid axis bound then the old value will be preserved, unless the text box is empty in which case the axis bound will revert to '''Auto''' mode."),]
		protected void StartEdit(Point loc) {
			// The first hot spot containing the click opens an edit.
			for (int axis = 0; axis < 4; ++axis) {
				for (int end = 0; end < 2; ++end) {
					Rectangle edit = editCorners[axis, end];
					if (edit.Contains(loc)) {
						Axis a = area.Axes[axis];
						// The title is hidden while editing and the labels are replaced by a
						// single custom label at the opposite end. The edited end therefore shows
						// only the edit box.
						editTitle = a.Title;
						a.Title = "";
						a.CustomLabels.Clear();
						DundasUtil.AddCustomLabel(a, (end == 0) ? a.Maximum : a.Minimum);
						// The box starts with the current limit in the axis label format, fully
						// selected so typing replaces it.
						editbox.Text = ((end == 0) ? a.Minimum : a.Maximum)
							.ToString(a.LabelStyle.Format);
						// Placement per axis: on the bottom X axis the box sits at the hot spot's
						// top edge, on the top X axis at its bottom edge. On the left Y axis it is
						// right-aligned in the hot spot, on the right Y axis left-aligned. In each
						// case it is inset toward the plot corner.
						switch (axis) {
							case AX1: editbox.Location =
								(end == 1)
								? new Point(edit.Right - editCornerDims.X - editbox.Width, edit.Y + editboxgap)
								: new Point(edit.X + editCornerDims.X, edit.Y + editboxgap);
								break;
							case AY1: editbox.Location =
								(end == 1)
								? new Point(edit.Right - editbox.Width - editboxgap, edit.Y + editCornerDims.Y)
								: new Point(edit.Right - editbox.Width - editboxgap, edit.Bottom - editCornerDims.Y - editbox.Height);
								break;
							case AX2: editbox.Location =
								(end == 1)
								? new Point(edit.Right - editCornerDims.X - editbox.Width, edit.Bottom - editboxgap - editbox.Height)
								: new Point(edit.X + editCornerDims.X, edit.Bottom - editboxgap - editbox.Height);
								break;
							case AY2: editbox.Location =
								(end == 1)
								? new Point(edit.X + editboxgap, edit.Y + editCornerDims.Y)
								: new Point(edit.X + editboxgap, edit.Bottom - editCornerDims.Y - editbox.Height);
								break;
						}
						editbox.BringToFront();
						editbox.Visible = true;
						editbox.Focus();
						editbox.SelectAll();
						var recognitionFrm = FindForm() as Views.Imaging.RecognitionFrame;
						// Keys typed into the box are kept from reaching the recognition frame
						// until FinishEdit turns this back off.
						if (recognitionFrm != null) recognitionFrm.SuppressKeyInput = true;
						// editing is set last, so FinishEdit ignores the box until it is fully set
						// up.
						editing = new int[] { axis, end };
						return;
					}
				}
			}
		}
		protected void FinishEdit(bool apply) {
			if (editing == null) return;
			var recognitionFrm = FindForm() as Views.Imaging.RecognitionFrame;
			if (recognitionFrm != null) recognitionFrm.SuppressKeyInput = false;
			int axis = editing[0];
			Bound end = (editing[1] == 0) ? Bound.Min : Bound.Max;
			Axis a = area.Axes[axis];
			double value = Double.NaN;
			// An empty box applies NaN, making that end automatic. Other text must parse and fit
			// within decimal's range, or apply becomes false and the old value stays.
			apply &= (editbox.Text == "")
				|| (TryParseBound(axis, end, editbox.Text, out value) && value.Between((double)Decimal.MinValue, (double)Decimal.MaxValue));
			if (apply) {
				Range<double> custom = customBounds[axis] ?? rNaN;
				// A new minimum must stay below the current maximum and a new maximum above the
				// current minimum; otherwise the value is ignored but the edit still closes. Any
				// applied edit resets the custom interval to NaN.
				if (end == Bound.Min) {
					if (value < a.Maximum || Double.IsNaN(value)) {
						a.Minimum = value;
						custom = new Range<double>(value, custom.Max, Double.NaN);
					}
				} else {
					if (value > a.Minimum || Double.IsNaN(value)) {
						a.Maximum = value;
						custom = new Range<double>(custom.Min, value, Double.NaN);
					}
				}
				// Example: custom (0, 50) with the minimum cleared becomes (NaN, 50). Clearing the
				// maximum next leaves all NaN, so the entry becomes null and the axis is fully
				// automatic again.
				customBounds[axis] = (Double.IsNaN(custom.Min) && Double.IsNaN(custom.Max)
					&& Double.IsNaN(custom.Interval)) ? null : custom;
			}
			FinishEditCore();
			Repopulate();
		}
		/// <summary>
		/// Restores the title and hides the box without applying anything.
		/// </summary>
		protected void FinishEditCore() {
			if (editing != null) {
				area.Axes[editing[0]].Title = editTitle;
				editing = null;
				editbox.Visible = false;
			}
		}
		protected virtual bool TryParseBound(int axis, Bound end, string s, out double result) {
			// Base parsing uses Double.TryParse with the current culture; derived plots can parse
			// their own formats per axis and end.
			return Double.TryParse(s, out result);
		}
		#endregion Editing axes

		#region Common utility methods
		/// <summary>
		/// If a refresh fails, all custom bounds are cleared so the chart falls back to automatic
		/// axes.
		/// </summary>
		protected bool TryRefresh() {
			try {
				FormsUtil.Refresh(Chart);
				return true;
			} catch (Exception ex) {
				Msg.Debug(ex); ClearAxes();
				return false;
			}
		}
		protected bool TryRecalc() {
			try {
				area.ReCalc();
				return true;
			} catch (Exception) {
				ClearAxes();
				return false;
			}
		}

		#endregion Common utility methods
		
		public virtual string GetChartDataString()
		{
			return GetChartDataString(Chart.Series.Cast<Series>().ToList());
		}
		
        /// <summary>
        /// Turns some chart data into tab-separated text.
        /// </summary>
        /// <param name="data">The chart data to save/export.</param>
		protected virtual string GetChartDataString(List<Series> data) {
			var dataString = new StringBuilder();

			foreach (Series s in data) {
				// Newlines and tabs in axis labels become spaces so the header stays one
				// tab-separated line. The Y header is the series' LegendToolTip unless it is empty
				// or EmptySeriesTag.
				dataString.Append(s.LegendText)
					.Append(String.Format("\n{0}\t{1}\n", String.IsNullOrEmpty(XLabel) ? "X" : XLabel.Replace('\n', ' ').Replace('\t', ' '), String.IsNullOrEmpty(s.LegendToolTip) || s.LegendToolTip.Equals(EmptySeriesTag)? YLabel.Replace('\n', ' ').Replace('\t', ' ') : s.LegendToolTip));
				for (int z = 0; z < s.Points.Count; z++) {
					dataString.AppendFormat("{0}\t {1}", s.Points[z].XValue, s.Points[z].YValues[0]);
					if (s.Points[z].YValues.Length == 2)
						dataString.Append("\t Y2: ").Append(s.Points[z].YValues[1]);
					dataString.Append("\n");
				}
				dataString.Append("\n");
			}

			return dataString.ToString();
		}

		#region Control interface methods
		public virtual void HandleControlTabChanged(object sender, EventArgs e) {
			UpdateVisibility();
		}
		protected override void OnSizeChanged(EventArgs e) {
			base.OnSizeChanged(e);
			UpdateVisibility();
		}
		protected virtual void UpdateVisibility() {
			// A hidden or zero-sized plot turns zoom off. Through ZoomActive this also resets the
			// zoom and drops custom bounds.
			if (!Visible || Width <= 0 || Height <= 0) ZoomActive = false;
			UpdateLegendVisibility();
			UpdateLegendAutoPosition();
		}
		protected virtual void UpdateLegendVisibility() {
			// The legend shows only when requested and the plot is visible with a width.
			if (ShowLegend && Visible && Width > 0) {
				if (chartLegend == null) {
					chartLegend = new FloatingLegendWindow();
					// The first drag stops automatic positioning; see HandleLegendDragged.
					chartLegend.MouseDragged += HandleLegendDragged;
					UpdateLegendContent();
					var form = FindForm();
					// Sorting out some alignment glitches
					System.Drawing.Point anchor = GetLegendAnchorPosition();
					chartLegend.Show();
					// Left is set after Show, from the window's Width at that point, so the
					// legend's right edge lines up with the plot's top-right corner.
					chartLegend.Left = anchor.X - chartLegend.Width;
					chartLegend.Top = anchor.Y;
					// The legend window is pinned to the owning form (when there is one) and the
					// main form, and kept inside the main form.
					var windows = new List<object>();
					if (form != null) {
						WPFUtil.SetOwner(chartLegend, form);
						windows.Add(form);
					}
					windows.Add(MainForm.Instance);
					chartLegend.PinWindow(this, windows);
					chartLegend.ConstrainWindow(MainForm.Instance);
				} else {
					chartLegend.Show();
				}
			}
			else {
				if (chartLegend != null && chartLegend.IsVisible)
					chartLegend.Hide();
			}
		}
		protected virtual void UpdateLegendContent() {
			// Rebuilds the legend entries from all chart series, then repositions the legend to
			// fit its new size.
			if (chartLegend != null) {
				chartLegend.Legend.ClearChartData();
				if (this.Chart != null)
					chartLegend.Legend.AddChartData(Chart);
				chartLegend.UpdateLayout();
				UpdateLegendAutoPosition();
			}
		}
		protected virtual void UpdateLegendAutoPosition() {
			// Once the user has dragged the legend, it no longer follows the plot.
			if (!legendHasDragged && chartLegend != null && ShowLegend) {
				var anchor = GetLegendAnchorPosition();
				chartLegend.Left = anchor.X - chartLegend.Width;
				chartLegend.Top = anchor.Y;
			}
		}
		
		protected virtual System.Drawing.Point GetLegendAnchorPosition() {
			// Top-right corner of this panel in screen coordinates.
			var anchor = PointToScreen(new System.Drawing.Point(Width, 0));
			return anchor;
		}
		
		#endregion Control interface methods

		#region Chart Mouse and Keyboard event handlers
		
		protected void HandleChartMouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			OnChartMouseMove(new ChartMouseEventArgs(this, e));
		}
		protected void HandleChartMouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
			OnChartMouseDown(new ChartMouseEventArgs(this, e));
		}
		protected void HandleChartMouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
			OnChartMouseUp(new ChartMouseEventArgs(this, e));
		}
		protected void HandleChartMouseEnter(object sender, EventArgs e) {
			OnChartMouseEnter(new ChartMouseEventArgs(this));
		}
		protected void HandleChartMouseLeave(object sender, EventArgs e) {
			OnChartMouseLeave(new ChartMouseEventArgs(this));
		}
		
		protected virtual void OnChartMouseMove(ChartMouseEventArgs e) {
			// Shows the I-beam over a hot spot only when there is data. OnChartMouseUp uses the
			// I-beam cursor as its signal to start an edit.
			if (editCorners != null) {
				for (int axis = 0; axis < 4; ++axis) {
					for (int end = 0; end < 2; ++end) {
						if (editCorners[axis, end].Contains(e.Location) && !IsEmpty) {
							Cursor = Cursors.IBeam;
							return;
						}
					}
				}
			}
			Cursor = Cursors.Default;
		}
		protected virtual void OnChartMouseDown(ChartMouseEventArgs e) {
			// Any press on the chart commits an open edit.
			mouseDown = e.Location;
			FinishEdit(true);
		}
		/// <returns>True when event handled and no need to propagate to parent</returns>
		protected virtual bool OnChartMouseUp(ChartMouseEventArgs e) {
			// Only left-button releases are handled. A drag with zoom on marks a zoom, a hit on a
			// point or its label runs the selection action, and a plain single click on a hot spot
			// starts an edit. isZooming is reset on every exit.
			if (e.Button != MouseButtons.Left) return false;
			try {
				// Begin a zoom action if the mouse is currently at the mouse-up location.
				if (e.Location != mouseDown && zoomEnabled) isZooming = true; // Mouse location has changed
				// Left-click on a data point makes a selection action.
				if (!FindForm().Focused && e.Clicks == 1) FindForm().Focus();
				if (this.allowUserSelection) {
					if (e.HTR.ChartElementType == ChartElementType.DataPoint || e.HTR.ChartElementType == ChartElementType.DataPointLabel) {
						DataPointInfo hitPointGlobal = new DataPointInfo(this.chart, e.HTR.Series, e.HTR.PointIndex);
						var result = performSelectAction(hitPointGlobal);
						isZooming = false;
						return result;
					}
				}
				// Only a single click that did not move can start an axis edit.
				if (e.Location != mouseDown || e.Clicks != 1) {isZooming = false; return false;}

				// Left-click on an axis makes a value edit action
				if (this.Cursor == Cursors.IBeam && e.Button == MouseButtons.Left) {
					Cursor = Cursors.Default;
					StartEdit(e.Location);
					isZooming = false;
					return true;
				}
			} catch (Exception ex) {
				Msg.Debug(ex);
			}
			isZooming = false;
			return false;
		}
		/// <returns>True if match or toggle action occured</returns>
		protected virtual bool performSelectAction( params DataPointInfo[] points) {
			if (this.chart != null) {
				// Selection runs when no zoom drag is in progress, or when selection is allowed
				// during zoom. It returns true whenever it acted, even in None mode.
				if (!isZooming || (isZooming && selectionEnabled)) {
					if (points == null) return false;
					// Ctrl toggles and Shift adds, both only in Multiple mode. Otherwise the old
					// selection is cleared and the mode decides what is selected.
					if ((Control.ModifierKeys & Keys.Control) != 0 && SelectionMode == SelectionMode.Multiple)
						ToggleSelection(points);
					else if ((Control.ModifierKeys & Keys.Shift) != 0 && SelectionMode == SelectionMode.Multiple)
						SetSelection(points, true);
					else {
						ClearSelection();
						DataPointInfo[] selectPoints = points;
						switch ((SelectionMode)_selectionMode) {
							case SelectionMode.Single:
								selectPoints = (selectPoints.Length > 0 ? new DataPointInfo[] { selectPoints[0] } : selectPoints);
								break;
							case SelectionMode.None:
								selectPoints = new DataPointInfo[] {};
								break;
						}
						SetSelection(selectPoints, true);
					}
					return true;
				}
			}
			
			return false;
		}

		protected virtual void OnChartMouseEnter(ChartMouseEventArgs e) {}
		protected virtual void OnChartMouseLeave(ChartMouseEventArgs e) {}

		protected virtual void OnRegionSelected(RegionSelectedArgs args) {
			// Stores the args, selects the points inside the region (honoring the modifier keys),
			// then raises RegionSelected.
			this.lastRegionSelected = args;
			performSelectAction(GetPoints(args));
			if (regionSelected != null) regionSelected(this, args);
		}
		protected virtual bool isInChartRegion() {
			double x0; double x1; double y0; double y1;
			GetRegion(out x0, out y0, out x1, out y1);
			// True only when the selection has positive extent on both axes; NaN extents give
			// false.
			if ((x0 < x1) && (y0 < y1)) return true;
			return false;
		}
		protected virtual void HandleRectSelectionMade(object sender, SelectionEventArgs e) {
			try {
				// Turns the rubber-band pixel rectangle into cursor selections on both axes, then
				// follows the same path as a cursor drag.
				PointF screenPoint = new PointF(e.SelectionRect.Right, e.SelectionRect.Bottom);
				CursorX.SetSelectionPixelPosition(e.SelectionRect.Location, screenPoint, true);
				CursorY.SetSelectionPixelPosition(e.SelectionRect.Location, screenPoint, true);
				// Create the selection rectangle argument and invoke the event.
				OnRegionSelected(new RegionSelectedArgs(XLabel, CursorX, YLabel, CursorY));
				// Clear the temporary selection cursor bounds.
				if (ClearCursorAfterSelection)
					ClearCursor();
			} catch (Exception ex) {
				Msg.Debug(ex);
			}
		}
		#endregion
		#region Clipboard actions

		private void exportButton_Click(object sender, EventArgs e) {
			try {
				// Saves the chart image in the format matching the chosen file's extension.
				if (CommonFileDialog.SaveFile("Save Chart As", "Image formats", "jpg", "png")) {
					string file = (string)CommonFileDialog.SaveFileName;
					string ext = FileUtil.GetLastExtensionLower(file);
					Chart.SaveAsImage(file, (ImageFormat)ImageFormatUtil.GetGdiFormat(ImageFormatUtil.FormatOfExtension(ext)));
				}
			} catch (Exception ex) {
				Msg.Debug(ex);
			}
		}

		#endregion
		#region Misc.
		
		protected override void OnVisibleChanged(EventArgs e) {
			base.OnVisibleChanged(e);
			// Subscriptions are skipped while disposing; Dispose handles unhooking.
			if (Disposing) return;
			var form = FindForm();
			if (form == null) return;
			if (Visible) {
				// Removing before adding keeps one subscription however often visibility toggles.
				form.KeyUp -= HandleChartKeyUp; // only subscribe once
				form.KeyUp += HandleChartKeyUp;
			} else {
				form.KeyUp -= HandleChartKeyUp;
			}
			UpdateVisibility();
		}

		private void HandleChartKeyUp(object sender, KeyEventArgs e)
		{ 
			try {
				// ignore events fired by child controls
				if (!ClientRectangle.Contains(PointToClient(Control.MousePosition))) return; 
				Chart current = sender as Chart ?? Chart;

				// Check for copy chart image shortcut
				if (current != null && e.KeyCode == Keys.C && e.Modifiers == Keys.Control) {
					CopyChart();
					return;
				} 
				
				// Delete and Backspace do nothing. Escape resets the zoom views when any zoom
				// effect is on and otherwise cancels an edit; Return commits an edit.
				switch (e.KeyCode) {
					case Keys.Delete:
					case Keys.Back:
						break;
					case Keys.Escape:
						if ((CursorEffect & CursorEffects.Zoom) != 0) {
							AxisX.View.ZoomReset(0);
							AxisY.View.ZoomReset(0);
						} else {
							FinishEdit(false);
						}
						break;
					case Keys.Return:
						FinishEdit(true);
						break;
				}
			} catch (Exception ex) {
				Msg.Debug(ex);
			}
		}

		
		private void HandleChartSelectionRangeChanged(object sender, CursorEventArgs e) {
			try {
				if (ignoreNextCursorEvent) {
					ignoreNextCursorEvent = false;
					return;
				}
				// With both axes selecting, the event fires twice per drag. The first is handled
				// and the flag drops the second, even when the first was a plain click.
				if (SelectingX && SelectingY) {
					ignoreNextCursorEvent = true; // fires for a second time
					if (CursorX.SelectionEnd == CursorX.SelectionStart && CursorY.SelectionEnd == CursorY.SelectionStart)
						return; // mouse-up only, no selection made
				} else if ((SelectingX && CursorX.SelectionEnd == CursorX.SelectionStart)
					|| (SelectingY && CursorY.SelectionEnd == CursorY.SelectionStart)) {
					return; // mouse-up only, no selection made
				}
				
				OnRegionSelected(new RegionSelectedArgs(XLabel, CursorX, YLabel, CursorY));
				// Clear the temporary selection cursor bounds.
				if (ClearCursorAfterSelection)
					ClearCursor();
			} catch (Exception ex) {
				Msg.Debug(ex);
			}
		}
		public void ClearCursor() {
			// Setting both ends to 0 on each cursor removes the selection highlight.
			CursorX.SetSelectionPosition(0, 0);
			CursorY.SetSelectionPosition(0, 0);
		}

		protected override void OnLayout(LayoutEventArgs e) {
			// Hidden plots skip layout; OnVisibleChanged calls UpdateVisibility once the plot
			// shows again.
			if (!Visible) return;
			base.OnLayout(e);
			UpdateLayout(CalcPanelBounds());
		}
		protected override void OnResize(EventArgs e) {
			if (!Visible) return;
			base.OnResize(e);
			UpdateLayout(CalcPanelBounds());
		}
		protected virtual void UpdateLayout(Rectangle plotBounds) {
			// Places two hot spots per enabled axis just outside the plot corners, each reaching
			// editCornerDims.X past the corner. Example: plot (100,20,300,200) gives X1 min at
			// (95,220), X1 max at (365,220), Y1 min at (60,205) and Y1 max at (60,15), each 40×20.
			if (area == null || editCorners == null) return;

			int width = editCornerDims.Width;
			int height = editCornerDims.Height;
			int offset = editCornerDims.X;
			
			if(axisEnabled[AX1]) {
				editCorners[AX1, 0] = new Rectangle(plotBounds.X-offset, plotBounds.Bottom, width, height);
				editCorners[AX1, 1] = new Rectangle(plotBounds.Right-width+offset, plotBounds.Bottom, width, height);
			} else {
				editCorners[AX1, 0] = Rectangle.Empty;
				editCorners[AX1, 1] = Rectangle.Empty;
			}
			if(axisEnabled[AY1]) {
				editCorners[AY1, 0] = new Rectangle(plotBounds.X-width, plotBounds.Bottom-height+offset, width, height);
				editCorners[AY1, 1] = new Rectangle(plotBounds.X-width, plotBounds.Y-offset, width, height);
			} else {
				editCorners[AY1, 0] = Rectangle.Empty;
				editCorners[AY1, 1] = Rectangle.Empty;
			}
			if(axisEnabled[AX2]) {
				editCorners[AX2, 0] = new Rectangle(plotBounds.X-offset, plotBounds.Top-height, width, height);
				editCorners[AX2, 1] = new Rectangle(plotBounds.Right-width+offset, plotBounds.Top-height, width, height);
			} else {
				editCorners[AX2, 0] = Rectangle.Empty;
				editCorners[AX2, 1] = Rectangle.Empty;
			}
			if(axisEnabled[AY2]) {
				editCorners[AY2, 0] = new Rectangle(plotBounds.Right, plotBounds.Bottom-height+offset, width, height);
				editCorners[AY2, 1] = new Rectangle(plotBounds.Right, plotBounds.Y-offset, width, height);
			} else {
				editCorners[AY2, 0] = Rectangle.Empty;
				editCorners[AY2, 1] = Rectangle.Empty;
			}
		}
		private void HandleLegendDragged(object sender, EventArgs e) {
			// Only the first drag matters, so the handler unhooks itself after marking the legend
			// as placed by the user.
			chartLegend.MouseDragged -= HandleLegendDragged;
			legendHasDragged = true;
		}
		#endregion Misc.
		#region IMagnifiable members

		public bool PointInMagnifyRegion(System.Drawing.Point screenPoint) {
			// Tests the screen point against this panel's Bounds mapped to screen through the
			// chart.
			return Chart.RectangleToScreen(Bounds).Contains(screenPoint);
		}
		public Bitmap GetMagnifyImage(Rectangle screenRect, ref Rectangle actualMagnifyImageScreenRect) {
			// Clips the requested screen rectangle to the chart; returns null when nothing
			// overlaps. Otherwise it draws the whole chart, crops the overlap into a new bitmap
			// owned by the caller, and reports the screen rectangle actually covered.
			Rectangle clientRect = Chart.RectangleToClient(screenRect);
			clientRect.Intersect(Chart.ClientRectangle);
			if (clientRect.Width <= 0 || clientRect.Height <= 0) return null;
			Bitmap bitmapMagnifyImage = null;
			using (Bitmap bitmap = new Bitmap(Chart.Width, Chart.Height)) {
				Chart.DrawToBitmap(bitmap, new Rectangle(0, 0, Chart.Width, Chart.Height));
				bitmapMagnifyImage = new Bitmap(clientRect.Width, clientRect.Height);
				Graphics g = Graphics.FromImage(bitmapMagnifyImage);
				g.DrawImage(bitmap, new Rectangle(0, 0, bitmapMagnifyImage.Width, bitmapMagnifyImage.Height), clientRect, GraphicsUnit.Pixel);
				actualMagnifyImageScreenRect = RectangleToScreen(clientRect);
			}
			return bitmapMagnifyImage;
		}

		public Bitmap GetMagnifyImageUnscaled(System.Drawing.Point screenPoint, System.Drawing.Size imageSize,
				ref Rectangle actualMagnifyImageScreenRect) {
			// No unscaled image is provided, and the scale factor is fixed at 1.
			return null;
		}
		public float ScaleFactor {
			get { return 1.0f; }
		}
		#endregion

		#region IClearable members

		public virtual new void Invalidate() {
			// Invalidates the panel with and without children, then the chart itself.
			base.Invalidate(true); base.Invalidate(false);
			var chart = Chart;
			if (chart != null) { chart.Invalidate(); }
		}
		/// <summary>
		/// Update paints synchronously right after the invalidation.
		/// </summary>
		public virtual new void Refresh() {
			Invalidate();
			Update();
		}

		#endregion

		#region Zoom controls
		public virtual void ResetChart() { }
		/// <summary>
		/// Stores the current graph axes before executing an operation that might modify them.
		/// This prevents the "reset chart" and "zoom" toolbar widgets from messing up
		/// the axes if a zoom on the chart occurs while they are disabled.
		/// </summary>
		public virtual void StoreCurrentAxes() {
			if (this.chart == null) return;
			// Saves only while zoom is on and no reset is pending.
			if (resetChart == false && zoomEnabled == true) {
				savedXMin = AxisXMinimum;
				savedXMax = AxisXMaximum;
				savedYMin = AxisYMinimum;
				savedYMax = AxisYMaximum;
			}
		}
		/// <summary>
		/// Resets the current graph axes to their latest saved state.
		/// </summary>
		protected virtual void ZoomToSavedState() {
			// The skip caused by changedChartAxis lasts one call, since the flag is cleared every
			// time.
			if (resetChart == false && changedChartAxis == false && zoomEnabled == true)
				setZoom(savedXMin, savedXMax, savedYMin, savedYMax);
			changedChartAxis = false;
		}
		public virtual bool HasLegend {
			get { return false; }
		}
		public virtual bool ShowLegend {
			get { return showLegend; }
			// Legend visibility is updated only when the value actually changes.
			set { if (showLegend != value) { showLegend = value; UpdateLegendVisibility(); } }
		}
		public virtual bool CanZoom {
			get { return false; }
		}
		public virtual bool ZoomActive {
			get { return this.chart != null && zoomEnabled; }
			// Turning zoom on enables the rubber band with the blue pen. Turning it off also
			// disables selection during zoom and calls ResetZoom, which drops all custom bounds
			// and repopulates.
			set {
				if (this.chart == null) return;
				zoomEnabled = value;
				EnableRubberbandSelection = zoomEnabled;
				RectSelectorColor(zoomEnabled);
				if (!zoomEnabled) {
					SelectionEnabled = zoomEnabled;
					ResetZoom();
				}
			}
		}
		public virtual bool CanResetZoom {
			get { return false; }
		}
		public virtual void ResetZoom() {
			ClearCustomBounds();
		}
		public virtual bool CanCopyChart {
			get { return true; }
		}
		public virtual void CopyChart() {
			try {
				// Passing true keeps the image on the clipboard after the application exits.
				Clipboard.SetDataObject(CaptureImage(), true);
				Msg.Note("Chart image copied to clipboard");
			} catch (Exception ex) {
				Msg.ErrorWithData("Unable to copy chart image to clipboard", ex);
			}
		}
		public virtual bool CanCopyData {
			get { return true; }
		}
		public virtual void CopyData() {
			try {
				var chartData = GetChartDataString();
				var data = new DataObject();
				// Empty or whitespace-only data is replaced by a single newline, with a note that
				// no data was copied.
				if (!string.IsNullOrWhiteSpace(chartData)) {
					data.SetData(DataFormats.UnicodeText, chartData);
					MainForm.Note("Chart data copied to clipboard");
				} else {
					data.SetData(DataFormats.UnicodeText, "\n");
					MainForm.Note("No chart data copied to clipboard");
				}
				Clipboard.SetDataObject(data, true);
			} catch (Exception ex) {
				Msg.Debug(ex);
			}
		}
		public virtual bool CanExportChart {
			get { return false; }
		}
		public virtual void ExportChart() { }
		public virtual bool CanExportData {
			get { return false; }
		}
		public virtual void ExportData() { }
		#endregion Zoom controls
		/// <summary>
		/// Routes the interface's Update to the control's synchronous paint.
		/// </summary>
		void ICustomRefresher.Update() { Update(); }
	}
	#region ChartMouseEventArgs + Delegate
	/// <summary>
	/// Handler signature for the ChartMouseEventArgs that the chart mouse wrappers create.
	/// </summary>
	public delegate void ChartMouseEventHandler(object sender, ChartMouseEventArgs e);
	#endregion ChartMouseEventArgs + Delegate
}
