/*
 * Draws time series in a chart control: one series per Y measure for each group and for each
 * selected sample, with a context menu for coloring, normalization, time-stamp handling and a
 * secondary Y axis. Populate rebuilds everything in order: it clears the chart, sorts the group
 * and object ids, picks the measures, gathers time stamps, builds the color index table
 * (UpdateColoring, then InitColoring), adds the group series and then inserts series for the
 * currently selected samples. Group series come first in the chart and gseries records them; the
 * series of selected samples follow, tracked by the sorted selIds and by selIdSeries, which holds
 * each selection's first series index plus one trailing end entry. Setters and menu handlers
 * change state and call Repopulate; mouse handlers map pixels to T through MapT, and the paint
 * handlers hide points after the cursor and draw a red time line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using DundasWinChart = Dundas.Charting.WinControl;
using Series = Dundas.Charting.WinControl.Series;
using DataPoint = Dundas.Charting.WinControl.DataPoint;
using SV = DravoNia.Imaging;
using SVU = DravoNia.Utility;
using WF = System.Windows.Forms;
using DravoNia.Imaging;
using DravoNia.Utility;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Modeling.Documentation;

namespace ValbeVio.MainGUI.Plots
{
  
  /// <summary>
  /// Plots good vs. time.
  /// </summary>
  [Spec(88)]
  [Spec(89)]
  [Spec(87)]
  [Documentation("Trace Plot", Category = "Charts", Summary = @"=== Secondary Axis ===

By default a trace plot has a single Y axis enabled that all data series share.  A second Y axis may be enabled by checking the '''Secondary axis''' item in the right-click context menu.

[[File:Trace_Plot_Secondary_Axis_Menu.png]]

After enabling the secondary axis all series will still be on the first axis.  To show series on the secondary axis click on the secondary axis title to show a measure list menu.  Then click on any unchecked item to display it on the selected axis.  Series currently displayed on the opposite axis are shown in parentheses.  Click on items in parenthesis to remove them from the opposite axis, and click them again to add them to the selected axis.

[[File:Trace_Plot_Secondary_Axis_Example.png]]

By default the series on the secondary axis have a dashed style to distinguish them from the primary axis.  You may change this style be checking a different item in the '''Secondary data style''' menu within the context menu.

You may remove the secondary axis by unchecking the '''Secondary axis''' context menu item.")]
  public class TracePlot : GVPlot
  {
    /// <summary>
    /// Chooses how series are placed when time stamps exist. With AlignAllForced, Populate builds
    /// no shared stamp set, so x values fall back to index times timeScaleBy. With ExcludeMissing,
    /// AddSeries drops any series that has no stamps of its own. With AlignMissing, such a series
    /// is plotted against the shared sorted stamps instead.
    /// </summary>
    public enum TimeStampPolicy { ExcludeMissing, AlignMissing, AlignAllForced }
    /// <summary>
    /// Applied in AddSeries only to series on the secondary axis. Dashed and Dotted set a width-2
    /// border, Darker halves each RGB channel, Lighter doubles each channel capped at 255, and
    /// Ambient leaves the series unchanged.
    /// </summary>
    public enum Axis2Style { Ambient, Dashed, Dotted, Lighter, Darker }
    /// <summary>
    /// Maps an object id to its feature color. InitColoring fills it for trajectory-head cell
    /// objects when coloring includes Object, and AddSeries applies it only when coloring is
    /// exactly Object and the series is not a group series.
    /// </summary>
    protected Dictionary<int, Color> colorMapOverride = new Dictionary<int, Color>();

    /// <summary>
    /// Milliseconds, compared against Environment.TickCount differences in ShouldMouseChangeChart,
    /// so the click that closes a context menu does not also move the time cursor.
    /// </summary>
    protected const long TimeFrozenAfterMenuClose = 150;

    public const bool XIndexed = false;
    public static int SplineMax = 100; //for performance reasons splines are only used for series with less than SplineMax points
    /// <summary>
    /// When true, each new series gets ResetPointsVisibility in AddSeries, and HandleChartPrePaint
    /// hides or shows points whenever T changes between paints.
    /// </summary>
    public static bool HideAfterCursor = false;

    /// <summary>
    /// A series is skipped when RetrieveTimeData yields fewer than this many values, so with the
    /// default of 2 a single-value series is never plotted.
    /// </summary>
    public int MinimumSpan = 2;

    /// <summary>
    /// Indexed as [measure][group][object] and holds color indices that PrepSeries turns into
    /// colors. When groups are present, each group's inner array has one extra last slot holding
    /// the color index of the group's own series.
    /// </summary>
    protected int[][][] colorMap;
    protected const string ItemTextNormalize = "Normalize";
    protected const string ItemTextIgnoreCsvStamps = "Ignore micro.csv timestamps";
    protected const string ItemTextAlignMissing = "Align missing";
    protected const string ItemTextExcludeMissing = "Exclude missing";
    protected const string ItemTextAxis2 = "Secondary axis";
    protected const string ItemTextAxis2Style = "Secondary data style";
    protected const string ItemTextAxis2StyleAmbient = "Same as primary";
    protected const string ItemTextAxis2StyleDashed = "Dashed";
    protected const string ItemTextAxis2StyleDotted = "Dotted";
    protected const string ItemTextAxis2StyleLighter = "Lighter";
    protected const string ItemTextAxis2StyleDarker = "Darker";
    protected const string ItemTextColorByMeasure = "Color by measure";
    protected const string ItemTextColorByObject = "Color by object";
    protected const string ItemTextColorByGroup = "Color by group";
    protected const string ItemTextColorAllDifferent = "All different colors";
    protected const string ItemTextColorAllOne = "All one color";
    protected const string ItemTextResetAxesBounds = "Reset axes";

    /// <summary>
    /// Sorted ids of selected samples shown as extra series. It must stay sorted because insertion,
    /// removal and lookup all use BinarySearch on it.
    /// </summary>
    protected List<int> selIds = new List<int>();
    /// <summary>
    /// Entry k is the chart series index where selection k's series start, and one extra final
    /// entry gives the end, so selection k owns series [selIdSeries[k], selIdSeries[k+1]). {0}
    /// means no group series and no selections.
    /// </summary>
    protected List<int> selIdSeries = new List<int>() { 0 };
    /// <summary>
    /// For each group series, in chart order, the index into groupIds it belongs to. A group that
    /// produced two measure series appears twice.
    /// </summary>
    protected int[] gseries;
    protected ColorBy coloring;
    /// <summary>
    /// Set once ColorSeriesBy receives a new value. After that, UpdateColoring keeps the chosen
    /// coloring unless group coloring was checked and groups are no longer available.
    /// </summary>
    protected bool coloringAssigned;
    protected bool normalizeSeries;
    protected TimeStampPolicy timePolicy = TimeStampPolicy.AlignMissing;
    protected Axis2Style y2Style = Axis2Style.Dashed;
    /// <summary>
    /// Sorted union of time stamps across the shown data, or null when there are none. In that case
    /// x values are index times timeScaleBy.
    /// </summary>
    protected double[] timestamps;
    protected CustomSelectLabel y2MeasSelector;
    /// <summary>
    /// One bit per yMeasures entry. A set bit puts that measure's series on the secondary Y axis
    /// and makes the measure appear bracketed in the primary selector menu.
    /// </summary>
    protected BitArray y2Measures;
    protected WF.Timer tripTimer = new WF.Timer();
    protected long lastContextMenuClosedTime;
    /// <summary>
    /// Ensures Populate turns the legend on automatically only once, the first time it is populated
    /// with a measure.
    /// </summary>
    private bool legendHasShown;

    #region Constructors
    /// <summary>
    /// Sets spline as the default series type and allows several Y measures but no X measure. It
    /// builds the context menu, whose radio groups are tied to coloring, the time policy and the
    /// secondary style through their tags, and it creates the one-second timer that ends an
    /// axis-title highlight.
    /// </summary>
    public TracePlot()
    {
      Text = "Trace";
      defaultSeriesProperties.ChartType = "Spline";
      defaultSeriesProperties["LineTension"] = "0.1";
      defaultSeriesProperties.Color = Color.Blue;
      xMeasurementSelection = MeasurementsAllowed.None;
      yMeasurementSelection = MeasurementsAllowed.Multiple;
      // Axes 0 to 3 of the plot area all lose their major grid and show ticks and labels. Only the
      // X axis grid is turned back on below.
      for (int i = 0; i < 4; i++)
      {
        var axis = area.Axes[i];
        axis.MajorGrid.Enabled = false;
        axis.MajorTickMark.Enabled = true;
        axis.LabelStyle.Enabled = true;
      }
      AxisX.MajorGrid.Enabled = true;
      AxisX.Margin = false;
      CursorEffect = CursorEffects.None;
      allowUserSelection = false;
      // Pre-paint updates point visibility as T moves, and post-paint draws the red time cursor
      // line.
      Chart.PrePaint += new DundasWinChart.PaintEventHandler(HandleChartPrePaint);
      Chart.PostPaint += new DundasWinChart.PaintEventHandler(HandleChartPostPaint);
      ShowTimeCursor = true;

      contextMenu = new ContextMenuStrip();
      contextMenu.ShowCheckMargin = true;
      contextMenu.ShowImageMargin = false;
      // The close time is recorded so ShouldMouseChangeChart can ignore left clicks for a short
      // time after the menu disappears.
      contextMenu.VisibleChanged += (sender, e) =>
      {
        if (!contextMenu.Visible) { lastContextMenuClosedTime = Environment.TickCount; }
      };

      // Each radio item carries its Axis2Style as a tag, which HandleContextMenuItemClick reads.
      // The submenu is named so it can be found by its text.
      var axis2StyleMenu = new ToolStripMenuItem(ItemTextAxis2Style, null, new ToolStripItem[]
        {
        new RadioToolStripMenuItem(ItemTextAxis2StyleAmbient,ItemTextAxis2Style,Axis2Style.Ambient,y2Style,true,HandleContextMenuItemClick),
        new RadioToolStripMenuItem(ItemTextAxis2StyleDashed,ItemTextAxis2Style,Axis2Style.Dashed,y2Style,true,HandleContextMenuItemClick),
        new RadioToolStripMenuItem(ItemTextAxis2StyleDotted,ItemTextAxis2Style,Axis2Style.Dotted,y2Style,true,HandleContextMenuItemClick),
        new RadioToolStripMenuItem(ItemTextAxis2StyleDarker,ItemTextAxis2Style,Axis2Style.Darker,y2Style,true,HandleContextMenuItemClick),
        new RadioToolStripMenuItem(ItemTextAxis2StyleLighter,ItemTextAxis2Style,Axis2Style.Lighter,y2Style,true,HandleContextMenuItemClick)
        });
      axis2StyleMenu.Name = ItemTextAxis2Style;

      // Items are named by their text, so YMeasurementSelection and EnableSecondaryAxisCore can
      // look up the secondary-axis item with contextMenu.Items[ItemTextAxis2].
      contextMenu.Items.AddRange(new ToolStripItem[]
        {
        new ToolStripMenuItem(ItemTextNormalize,null,HandleContextMenuItemClick,ItemTextNormalize),
        new ToolStripMenuItem(ItemTextResetAxesBounds,null,(o,e)=>ClearCustomBounds(),ItemTextResetAxesBounds),

        new ToolStripSeparator(),

        new RadioToolStripMenuItem(ItemTextIgnoreCsvStamps,"Time",TimeStampPolicy.AlignAllForced,timePolicy,true,HandleContextMenuItemClick),
        new RadioToolStripMenuItem(ItemTextAlignMissing,"Time",TimeStampPolicy.AlignMissing,timePolicy,true,HandleContextMenuItemClick),
        new RadioToolStripMenuItem(ItemTextExcludeMissing,"Time",TimeStampPolicy.ExcludeMissing,timePolicy,true,HandleContextMenuItemClick),

        new ToolStripMenuItem(ItemTextAxis2,null,HandleContextMenuItemClick,ItemTextAxis2),
        axis2StyleMenu,

        new ToolStripSeparator(),

        new RadioToolStripMenuItem(ItemTextColorByMeasure,"Color",ColorBy.Measure,coloring,false,HandleContextMenuItemClick),
        new RadioToolStripMenuItem(ItemTextColorByObject,"Color",ColorBy.Object,coloring,false,HandleContextMenuItemClick),
        new RadioToolStripMenuItem(ItemTextColorByGroup ,"Color",ColorBy.Group,coloring,false,HandleContextMenuItemClick),
        new RadioToolStripMenuItem(ItemTextColorAllDifferent, "Color",ColorBy.Measure | ColorBy.Group | ColorBy.Object,coloring,false,HandleContextMenuItemClick),//all different colors
        new RadioToolStripMenuItem(ItemTextColorAllOne, "Color",ColorBy.None,coloring,false,HandleContextMenuItemClick)//all one color
        });

      Chart.GetToolTipText += HandleGetToolTipText;
      // Each Trip call restarts this one-second timer. When it fires, it stops itself and restores
      // the regular font on any Y axis title that is not currently in the highlight color.
      tripTimer = new WF.Timer();
      tripTimer.Interval = 1000;
      tripTimer.Tick += (sender, e) =>
      {
        tripTimer.Stop();
        if (AxisY.TitleColor != highlightMeasColor)
        {
          AxisY.TitleFont = regularMeasFont;
        }
        if (AxisY2.TitleColor != highlightMeasColor)
        {
          AxisY2.TitleFont = regularMeasFont;
        }
        TryRefresh();
      };
    }
    #endregion Constructors

    #region Public Properties

    /// <summary>
    /// Gets or sets whether and how data series are colored by object/measure
    /// </summary>
    [Browsable(false)]
    public ColorBy ColorSeriesBy
    {
      get { return coloring; }
      set
      {
        // Assigning the current value does nothing, so it neither marks the coloring as
        // user-chosen nor triggers a repopulate.
        if (coloring == value) { return; }
        coloringAssigned = true;
        coloring = value;
        // The menu is synced before Repopulate so UpdateColoring, which runs inside Populate, sees
        // the new checked item.
        RadioToolStripMenuItem.SetChecked((ContextMenuStrip)contextMenu, value, true);//check its radio button, and uncheck the rest
        Repopulate();
      }
    }

    /// <summary>
    /// Gets or sets how missing data points are handled
    /// </summary>
    [Browsable(false)]
    public TimeStampPolicy TimePolicy
    {
      get { return timePolicy; }
      set
      {
        if (timePolicy == value) { return; }
        timePolicy = value;
        RadioToolStripMenuItem.SetChecked((ContextMenuStrip)contextMenu, value, true);//check its radio button, and uncheck the rest
        Repopulate();
      }
    }

    /// <summary>
    /// Gets or sets whether linear (false default) or spline (true) interpolation is used on the data points
    /// </summary>
    [Category("Chart Settings")]
    public bool Smooth
    {
      // Derived from the default series type string, so any type other than "Spline" reads as
      // false.
      get { return defaultSeriesProperties.ChartType == "Spline"; }
      set
      {
        if (value == Smooth) { return; }
        var s = value ? "Spline" : "Line";
        defaultSeriesProperties.ChartType = s;//set the default
        defaultSeriesProperties["LineTension"] = "0.1";
        foreach (var series in Chart.Series)
        {
          // Series longer than SplineMax stay as lines even when smoothing is turned on, matching
          // the rule AddSeries applies when it builds a series.
          series.ChartType = series.Points.Count > SplineMax ? "Line" : s;//update all existing with similar rules as in AddSeries()
        }
        TryRefresh();
      }
    }

    /// <summary>
    /// Gets or sets the ids of the data series indicated by the cursor(s) location(s)
    /// </summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public override int[] SelectedSamples
    {
      get { return selIds.ToArray(); }
      set
      {
        // ClearSelection notifies listeners of the removed ids before the new selection is applied
        // and announced.
        ClearSelection();
        SetSelection(GetPoints(value), true);
      }
    }


    /// <summary>
    /// Gets or sets the position value of the cursor
    /// </summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public virtual double TCursorValue
    {
      get
      {
        // Without time stamps, this returns ln itself. With stamps, it returns the stamp at ln,
        // limited by Clamp to the last stamp index.
        return timestamps == null ?
            ln : timestamps[SVU.MathUtil.Clamp(ln, timestamps.Length - 1)];
      }
      set
      {
        // Passing ln as the old position makes MapT round toward the direction of movement from
        // ln.
        T = MapT(value, ln);
      }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool HasTimeStamps
    {
      get { return timestamps != null; }
    }

    /// <summary>
    /// Gets the trace plot's secondary axis object
    /// </summary>
    [Browsable(false)]
    public DundasWinChart.Axis AxisY2
    {
      [System.Diagnostics.DebuggerStepThrough]
      get { return area.AxisY2; }
    }

    /// <summary>
    /// Gets or sets whether the chart contains a secondary y axis (only for Y/Y-T mode)
    /// </summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool SecondaryAxis
    {
      // Axis slot 3 in axisEnabled serves as the secondary-axis flag. EnableSecondaryAxisCore is
      // the only code shown that changes it.
      get { return axisEnabled[3]; }
      set
      {
        // EnableSecondaryAxisCore resets the series styling and the menu check, and Repopulate
        // then rebuilds series and selector menus for the new axis layout.
        if (SecondaryAxis == value) { return; }
        EnableSecondaryAxisCore(value);
        Repopulate();
      }
    }

    /// <summary>
    /// Gets or sets how the series ordinally associated with the secondary axis will be displayed
    /// </summary>
    public Axis2Style SecondaryAxisStyle
    {
      get { return y2Style; }
      set
      {
        if (value == y2Style) { return; }
        y2Style = value;
        RadioToolStripMenuItem.SetChecked((ContextMenuStrip)contextMenu, value, true);//check its radio button, and uncheck the rest
        Repopulate();
      }
    }

    [Category("Chart Settings")]
    public override MeasurementsAllowed YMeasurementSelection
    {
      [System.Diagnostics.DebuggerStepThrough]
      get { return yMeasurementSelection; }
      [System.Diagnostics.DebuggerStepThrough]
      set
      {
        // The secondary-axis menu item is shown only when several Y measures may be chosen, since
        // one measure cannot be split across two axes.
        yMeasurementSelection = value;
        ((ToolStripMenuItem)contextMenu.Items[ItemTextAxis2]).Visible = value == MeasurementsAllowed.Multiple;
      }
    }

    protected override Measure YMeasure
    {
      get { return yMeasures.First(); }
      set
      {
        // When no measures exist yet, y2Measures is created alongside yMeasures so both stay one
        // entry long.
        if (yMeasures.IsNullOrEmpty())
        {
          yMeasures = new Measure[] { value };
          y2Measures = new BitArray(1);
        }
        else
        {
          yMeasures[0] = value;
        }
      }
    }
    #endregion Public Properties

    #region Private Methods

    /// <summary>
    /// Fills colorMap with color indices by combining three counters. mci advances per measure when
    /// coloring includes Measure, gci advances per group when it includes Group, and cid is a
    /// per-id index taken from dictionary m when it includes Object. Because m lives across all
    /// measures, an id keeps the same cid for every measure. For example, with Object coloring
    /// only, one group holding objects 7, 8 and 9 gets group slot 0 and objects 1, 2, 3, and both
    /// measures reuse them.
    /// </summary>
    private void InitColoring(bool haveGroups)
    {
      var m = new Dictionary<int, int>();
      int mci = 0;
      colorMap = new int[yMeasures.Length][][];
      for (int mi = 0; mi < yMeasures.Length; mi++)
      {
        int gci = 0;
        int cid = 0;
        colorMap[mi] = new int[ids.Length][];
        for (int idi = 0; idi < ids.Length; idi++)
        {
          if (haveGroups)
          {
            colorMap[mi][idi] = new int[ids[idi].Length + 1];
            // The group id enters m before its objects, so the group series and its objects get
            // different indices under Object coloring.
            if ((coloring & ColorBy.Object) > 0 && !m.TryGetValue(groupIds[idi], out cid)) { m[groupIds[idi]] = cid = m.Count; }
            colorMap[mi][idi][ids[idi].Length] = mci + gci + cid;
          }
          else
          {
            colorMap[mi][idi] = new int[ids[idi].Length];
          }
          if (ids[idi] != null)
          {
            for (int gi = 0; gi < ids[idi].Length; gi++)
            {
              if ((coloring & ColorBy.Object) > 0)
              {
                var id = ids[idi][gi];
                var feat = SV.DataManager.Instance.GetFeatureObject(id);
                if (feat != null && feat.Type == FeatureType.Cell && feat.IsTrajectoryHead)
                {
                  colorMapOverride[id] = feat.Color;
                }
                // First sight of an id assigns it the next index m.Count; later measures and
                // groups reuse it.
                if (!m.TryGetValue(ids[idi][gi], out cid)) { m[ids[idi][gi]] = cid = m.Count; }
              }
              colorMap[mi][idi][gi] = mci + gci + cid;
            }
          }
          // Each following group is shifted past every id index handed out so far, with at least
          // 1, so groups do not share colors under Group coloring.
          if ((coloring & ColorBy.Group) > 0) { gci += Math.Max(m.Count, 1); }
        }
        // Each measure is shifted past the largest group or id offset used, with at least 1. With
        // Measure coloring only, two measures get indices 0 and 1 for everything.
        if ((coloring & ColorBy.Measure) > 0) { mci += Math.Max(Math.Max(gci, m.Count), 1); }
      }
    }

    /// <summary>
    /// Sets <see cref="coloring"/> based on the current data being displayed
    /// </summary>
    protected void UpdateColoring()
    {
      //the defaut behavior is to color by measure if there are multiple samples
      //if there is one sample, but it is an object, default to coloring by object
      var c = ColorBy.Measure;
      Feature firstObj;
      // The default is coloring by measure. When the first object of the first id array is a cell,
      // the default becomes coloring by object instead.
      if (ids != null && ids.Length > 0 && ids[0] != null && ids[0].Length > 0 && (firstObj = DataManager.Instance.GetObject(ids[0][0])) != null && firstObj.Type == FeatureType.Cell)
      { c = ColorBy.Object; }

      var grouped = ids != null && ids.Length > 1;
      if (!grouped && c == ColorBy.Group) { c = ColorBy.None; }

      //setup menu options
      bool oldHasGroupColoring = false;
      ToolStripMenuItem defaultColoringItem = null;
      // Group coloring makes sense only with more than one id array. Otherwise its item is
      // unchecked, disabled and relabeled.
      foreach (ToolStripItem item in contextMenu.Items)
      {
        ToolStripMenuItem tsmi = item as ToolStripMenuItem;
        if (tsmi != null && tsmi.Tag is ColorBy)
        {
          if ((ColorBy)tsmi.Tag == ColorBy.Group)
          {
            oldHasGroupColoring = tsmi.Checked;
            if (grouped) { tsmi.Text = ItemTextColorByGroup; }
            else { tsmi.Checked = false; tsmi.Text = "Color by group (multipoint/subsets)"; }
            tsmi.Enabled = grouped;
          }
          else if ((ColorBy)tsmi.Tag == c) { defaultColoringItem = tsmi; }
        }
      }
      // The default coloring is applied on first use, or when group coloring was checked but
      // groups disappeared. Otherwise the coloring chosen through ColorSeriesBy stays.
      if (!coloringAssigned || oldHasGroupColoring && !grouped)
      {
        if (defaultColoringItem != null)
        {
          defaultColoringItem.Checked = true;
          foreach (ToolStripItem item in contextMenu.Items)
          {
            ToolStripMenuItem tsmi = item as ToolStripMenuItem;
            if (tsmi != null && tsmi.Tag is ColorBy && tsmi != defaultColoringItem) { tsmi.Checked = false; }
          }
        }
        coloring = c;
      }
    }

    /// <summary>
    /// Constructs and populates all needed series and adds them to the chart. Returns the number of new series.
    /// </summary>
    private int AddSeries(AddSeriesMemoizer memo)
    {
      // Adds one series per measure for the group or object currently set on memo and returns how
      // many were actually added, which can be fewer than the measure count. Populate and
      // InsertSelections use this count to keep gseries and selIdSeries in step with the chart.
      int addCount = 0;
      for (int i = 0; i < colorMap.Length; i++)
      {
        //null means invalid z,t location
        if (!colorMap[i].IsNullOrEmpty())
        {
          // For a group, the color comes from the extra last slot of the group's map. For an
          // object, it comes from the object's own position.
          int[] map = colorMap[i][memo.GroupIndex];
          int col = memo.IsGroup ? map[map.Length - 1] : map[memo.ObjectIndex];
          Color overrideColor = Color.Empty;
          if (!memo.IsGroup && coloring == ColorBy.Object && colorMapOverride.ContainsKey(memo.ID))
          {
            overrideColor = colorMapOverride[memo.ID];
          }
          if (AddSeries(i, col, memo.ID, memo.SeriesNameBase, memo, overrideColor)) { addCount++; }
        }
      }
      return addCount;
    }

    /// <summary>
    /// Builds and adds one series for measure m and sample id. The retrieved values are walked over
    /// the sample's time range, and the x value of each point comes either from time stamps or from
    /// the index scaled by timeScaleBy. It returns false when nothing was added, either because the
    /// data was too short or because the series was excluded by the time-stamp policy.
    /// </summary>
    private bool AddSeries(int m, int c, int id, string tip, AddSeriesMemoizer memo, System.Drawing.Color overrideColor)
    {
      SV.ZTRange zt;
      var ys = RetrieveTimeData(yMeasures[m], id, normalizeSeries, scaleBy, timeScaleBy, out zt);
      if (ys == null || ys.Length < MinimumSpan) { return false; }

      // By default every value is plotted at its own index: x runs 0..Length-1 and y index equals
      // x.
      int start = 0, end = ys.Length - 1, intvl = 1, ystart = 0, yintvl = 1;

      // An infinite range means that dimension does not restrict the data. A finite T range sets
      // the first and last index and the step. A finite Z range makes the loop read every Count-th
      // value starting at Z / Interval; for example, Z = 1, Interval 1 and Count 3 read ys[1],
      // ys[4], ys[7], and so on.
      if (zt != null)
      {
        if (!zt.T.IsInfinite)
        {
          start = zt.T.Min;
          end = zt.T.Max;
          intvl = zt.T.Interval;
        }
        if (!zt.Z.IsInfinite)
        {
          ystart = Z / zt.Z.Interval;
          yintvl = zt.Z.Count;
        }
      }
      var s = PrepSeries(c, tip);
      if (overrideColor != Color.Empty) { s.Color = overrideColor; }
      s.LegendToolTip = GetDisplayName(yMeasures[m]);
      var feat = DataManager.Instance.GetObject(id);
      var fld = DataManager.Instance.GetObject<Field>(id);
      // Objects are labeled with their field and name, fields with their name, and anything else
      // with just the measure display name.
      if (feat != null)
      {
        s.LegendText = feat.Field.Name + " - " + feat.Name + ": " + s.LegendToolTip;
      }
      else if (fld != null)
      {
        s.LegendText = fld.Name + ": " + s.LegendToolTip;
      }
      else { s.LegendText = s.LegendToolTip; }
      s.XValueIndexed = XIndexed;
      // Darker maps (200,100,50) to (100,50,25). Lighter maps (200,100,50) to (255,200,100),
      // because each channel doubles and is capped at 255.
      if (y2Measures[m])
      {
        s.YAxisType = DundasWinChart.AxisType.Secondary;
        switch (y2Style)
        {
          case Axis2Style.Dashed:
            s.BorderStyle = DundasWinChart.ChartDashStyle.Dash;
            s.BorderWidth = 2;
            break;
          case Axis2Style.Dotted:
            s.BorderStyle = DundasWinChart.ChartDashStyle.Dot;
            s.BorderWidth = 2;
            break;
          case Axis2Style.Darker:
            s.Color = System.Drawing.Color.FromArgb(s.Color.A, s.Color.R / 2, s.Color.G / 2, s.Color.B / 2);
            break;
          case Axis2Style.Lighter:
            s.Color = System.Drawing.Color.FromArgb(s.Color.A, Math.Min(255, s.Color.R * 2), Math.Min(255, s.Color.G * 2), Math.Min(255, s.Color.B * 2));
            break;
        }
      }
      // With shared stamps, the x axis is a date-time axis. Each series prefers its own stamps
      // from memo and otherwise uses the shared sorted set, unless the ExcludeMissing policy drops
      // it.
      if (timestamps != null)
      {
        s.XValueType = DundasWinChart.ChartValueTypes.DateTime;
        var tstamps = memo.GetStamps();
        if (tstamps == null)
        {
          if (TimePolicy == TimeStampPolicy.ExcludeMissing) { return false; }
          tstamps = timestamps;
        }
        // The loop counter only decides how many points are taken. The x value is the stamp at the
        // y index, and the loop ends early when either stamps or values run out.
        for (int t = start, yi = ystart; t <= end; t += intvl, yi += yintvl)
        {
          if (yi >= tstamps.Length || yi >= ys.Length) { break; }
          AddPoint(s, s.Color, tstamps[yi], ys[yi]);
        }
      }
      else
      {
        s.XValueType = DundasWinChart.ChartValueTypes.Auto;
        // Without stamps, x is the time index scaled by timeScaleBy.
        for (int t = start, yi = ystart; t <= end; t += intvl, yi += yintvl)
        {
          if (yi >= ys.Length) { break; }
          AddPoint(s, s.Color, t * timeScaleBy, ys[yi]);
        }
      }
      // Starts the series with only the points up to the current T visible.
      if (HideAfterCursor)
      {
        ResetPointsVisibility(s, T, false, timestamps);
      }
      // Many points drawn as a spline are slow, so longer series are drawn as plain lines.
      if (s.Points.Count > SplineMax) { s.ChartType = "Line"; }

      // memo.InsertionPoint is -1 for group series, which appends them. Selections pass a position
      // so their series land inside the selection block.
      AddSeries(s, id, memo.GroupIndex, memo.InsertionPoint);
      return true;
    }

    /// <summary>
    /// Fetches a measure's series for an id and optionally rescales, normalizes and blanks extreme
    /// values. The array from GetSeries is copied once before the first element write, so this
    /// method does not modify it in place. A null result means there is no data, and AddSeries then
    /// skips the series.
    /// </summary>
    protected static double[] RetrieveTimeData(Measure meas, int id, bool norm, double scaleBy, double timeScaleBy, out SV.ZTRange zt)
    {
      var array = DataManager.Instance.GetSeries(meas.Name, id, out zt);
      if (array == null) { return null; }
      var v = array;
      // Unit scaling is skipped when either factor is NaN, when normalizing (which would undo it
      // anyway), or when the measure's Degree is empty.
      if (scaleBy != 1 || timeScaleBy != 1)
      {
        if (!scaleBy.IsNaN() && !timeScaleBy.IsNaN() && !norm)
        {
          var deg = meas.Degree;
          if (!deg.IsEmpty)
          {
            if (v == array) { v = (double[])v.Clone(); }
            for (int i = 0; i < v.Length; i++)
            {
              v[i] = DravoNia.Utility.ScaleConverter.Scale(v[i], scaleBy, timeScaleBy, deg);
            }
          }
        }
      }
      // Normalization runs after any scaling and replaces the array with Normalize's result.
      if (norm) { v = DravoNia.Utility.Statistics.Normalize(v); }
      // Values at or beyond plus or minus the bound become NaN, and AddPoint later leaves them out
      // of the series.
      if (Settings.HideExtremeValues)
      {
        var maxint = 3.961408125713217e+28;
        var minint = -3.961408125713217e+28;
        for (int i = 0; i < v.Length; i++)
        {
          if (v[i] >= maxint || v[i] <= minint)
          {
            if (v == array) { v = (double[])v.Clone(); }
            v[i] = double.NaN;
          }
        }
      }
      return v;
    }

    #endregion Private Methods

    #region Protected Methods

    /// <summary>
    /// Applies the dragged rectangle to both cursors and zooms only when it lies in the chart
    /// region and zoom mode is on. Errors are logged rather than raised.
    /// </summary>
    protected override void HandleRectSelectionMade(object sender, SelectionEventArgs e)
    {
      try
      {
        var end = new PointF(e.SelectionRect.Right, e.SelectionRect.Bottom);
        CursorX.SetSelectionPixelPosition(e.SelectionRect.Location, end, true);
        CursorY.SetSelectionPixelPosition(e.SelectionRect.Location, end, true);
        bool inRegion = isInChartRegion();
        if (inRegion && zoomEnabled) { setZoom(); }
        if (ClearCursorAfterSelection) { ClearCursor(); }
      }
      catch (Exception ex) { Plot.Msg.Debug(ex); }
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
      // The secondary selector's menu is disposed and detached through the helper used here for
      // that menu.
      if (disposing && y2MeasSelector != null)
      {
        SystemEventsLeakFixer.DisposeAndDetach(y2MeasSelector.ContextMenuStrip);
      }
    }

    /// <summary>
    /// After leaving the mode, the plot is repopulated with whatever groups and ids the owning
    /// frame's data control has selected. Without an owning frame, nothing more happens.
    /// </summary>
    public override void TurnOffGVMode()
    {
      base.TurnOffGVMode();
      var frame = (RecognitionFrame)FindForm();
      if (frame == null) { return; }
      object[] selectedGroups;
      int[][] selectedIds;
      frame.DataControl.GetSelectedGroups(out selectedGroups, out selectedIds);
      base.Repopulate(selectedIds);
    }

    /// <summary>
    /// Selection series are dropped without notifying listeners, since entering the mode replaces
    /// the shown data.
    /// </summary>
    public override void TurnOnGVMode()
    {
      base.TurnOnGVMode();
      ClearSelectionCore();
      UpdateLegendContent();
      MainForm.Instance.ActiveRecognitionFrame.Charts.ToggleButtonForChartType(GetType(), true);
    }

    /// <summary>
    /// All Repopulate overloads reuse the current lm, ln, ids and groups and only vary the
    /// measures.
    /// </summary>
    public override void Repopulate(Measure[] measures)
    {
      Populate(Z, T, ids, groups, (Series[])null, measures);
    }

    public override void Repopulate(Measure[][] measures)
    {
      Populate(Z, T, ids, groups, null, measures);
    }

    /// <summary>
    /// Both the X and Y measure arrays are passed. Populate takes measures.FirstNotNull(), so
    /// yMeasures is used when xMeasures is null.
    /// </summary>
    public override void Repopulate()
    {
      Populate(Z, T, ids, groups, null, new Measure[][] { xMeasures, yMeasures });
    }

    /// <summary>
    /// Besides the base reset, this drops the selection series, color map, stamps and prevT, and
    /// restores automatic date intervals and the default label format, so a later Populate without
    /// stamps starts from the defaults.
    /// </summary>
    public override void Clear(bool preserveSeries, bool refresh)
    {
      ClearSelectionCore();
      colorMap = null;
      prevT = 0;
      timestamps = null;
      AxisX.LabelStyle.Format = DefaultLabelFormat;
      AxisX.LabelStyle.IntervalType = DundasWinChart.DateTimeIntervalType.Auto;
      AxisX.MajorGrid.IntervalType = DundasWinChart.DateTimeIntervalType.Auto;
      AxisX.MajorTickMark.IntervalType = DundasWinChart.DateTimeIntervalType.Auto;
      base.Clear(preserveSeries, refresh);
    }

    /// <summary>
    /// Turning the secondary axis off here also resets each series to the primary axis and clears
    /// y2Measures.
    /// </summary>
    protected override void ClearAxes()
    {
      SecondaryAxis = false;
      base.ClearAxes();
    }

    /// <summary>
    /// Lists the measures offered for selection, gathered only when a group is a Field. It includes
    /// FOV measures of the groups, series FOV measures of the objects, and series measures of any
    /// trajectory-head cells in the fields, sorted together.
    /// </summary>
    protected override Measure[] GetMeasures()
    {
      var dm = DataManager.Instance;
      var list = new List<Measure>();
      if (groups != null)
      {
        var heads = new List<Feature>();
        Field field = null;
        foreach (object g in groups)
        {
          if (g is Field)
          {
            field = g as Field;
            foreach (Feature f in field.Objects)
            {
              if (f.IsTrajectoryHead && f.Type == FeatureType.Cell) { heads.Add(f); }
            }
          }
        }
        // field holds the last Field seen, and only its presence matters here.
        if (field != null)
        {
          list.AddRange(dm.GetMeasuresFromIDs(groupIds).Where(name => name.ForFovs));
          list.AddRange(dm.GetMeasuresFromIDs(ArrayUtil.Flatten(ids)).Where(name => name.IsSeries && name.ForFovs));
        }
        if (heads.Count > 0)
        {
          var headIds = new List<int>();
          foreach (var head in heads) { headIds.Add(head.SampleID); }
          list.AddRange(dm.GetMeasuresFromIDs(headIds.ToArray()).Where(meas => meas.IsSeries));
        }
      }
      list.Sort();
      return list.ToArray();
    }

    /// <summary>
    /// This plot builds its series in Populate and AddSeries from measures, not from x/y arrays, so
    /// this entry point throws.
    /// </summary>
    protected override void PopulateSeries(double[][] xData, double[][] yData, Series[] series)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Wraps each measure in a one-element array and forwards to the array-of-arrays overload.
    /// </summary>
    public override void Populate(int z, int t, int[][] ids, object[] groups, Series[] series, params Measure[] measures)
    {
      Populate(z, t, ids, groups, series, Array.ConvertAll(measures, input => new[] { input }));
    }

    /// <summary>
    /// Rebuilds the chart for position (z, t), the given id arrays and groups. It chooses the Y
    /// measures, works out the shared time stamps and the menu state for the time policy, assigns
    /// colors, and adds the group series and then the selection series.
    /// </summary>
    public override void Populate(int z, int t, int[][] ids, object[] groups,Series[] series, params Measure[][] measures)
    {
      var cursor = TCursorValue;
      // Clearing first removes all series and selection bookkeeping, so every later step starts
      // from an empty chart.
      Clear(false, false);
      lm = z;
      ln = t;
      this.groups = groups;
      groupIds = SV.DataManager.Instance.GetSampleIDs<object>(this.groups);

      bool groupsCompatible = !groupIds.IsNullOrEmpty();
      // groupIds and each id array are sorted because InsertSelections, GetPoints and remove look
      // ids up with BinarySearch.
      if (groupsCompatible) { Array.Sort(groupIds); }
      this.ids = ids ?? new int[0][];
      for (int i = 0; i < this.ids.Length; i++) { Array.Sort(this.ids[i]); }

      // Without explicit measures, the current Y measures whose names are still available are
      // kept. If none remain, only the first available measure is used, or none at all. Explicit
      // measures are filtered to non-null series measures.
      if (measures.IsNullOrEmpty())
      {
        measures = new[] { GetMeasures() };
        yMeasures = Array.FindAll(yMeasures ?? new Measure[0], (m) => (measures.FirstNotNull() ?? new Measure[0]).FindIndex(n => n != null && n.Name.Equals(m.Name)) >= 0);
        if (yMeasures.IsNullOrEmpty()) { yMeasures = measures.FirstNotNull().FirstNotNull() == null ? new Measure[0] : new[] { measures.FirstNotNull().FirstNotNull() }; }
      }
      else
      {
        yMeasures = Array.FindAll(measures.FirstNotNull() ?? new Measure[0], (n) => n != null && n.IsSeries);
      }

      // A change in measure count resets every measure to the primary axis, since the old bits no
      // longer line up with the measures.
      if (y2Measures == null || y2Measures.Length != yMeasures.Length)
      {
        y2Measures = new BitArray(yMeasures.Length);
      }

      // stamps holds the stamps of each group, and stampses the stamps of each object in each
      // group. An object without its own stamps borrows its group's.
      var stamps = new double[this.ids.Length][];
      var stampses = new double[this.ids.Length][][];
      bool haveTS = true;
      bool forceT = false;
      bool policed = false;
      // Time stamps are considered only for at most one group and one id array. haveTS ends true
      // only if every group and object has stamps, and forceT ends true if any of them has.
      if (groupIds != null && groupIds.Length <= 1 && ids != null && ids.GetLength(0) <= 1)
      {
        for (int i = 0; i < ids.Length; i++)
        {
          if (groupsCompatible)
          {
            stamps[i] = DataManager.Instance.GetTimeStamps(groupIds[i]);
            policed = stamps[i] != null;
            haveTS &= policed;
            forceT |= policed;
          }
          stampses[i] = new double[this.ids[i].Length][];
          for (int j = 0; j < this.ids[i].Length; j++)
          {
            stampses[i][j] = DataManager.Instance.GetTimeStamps(this.ids[i][j]);
            if (stampses[i][j] == null && stamps != null) { stampses[i][j] = stamps[i]; }
            policed = stampses[i][j] != null;
            haveTS &= policed;
            forceT |= policed;
          }
        }
        // Any group or object whose stamps are all NaN turns time stamps off for the plot.
        for (int i = 0; i < ids.Length; i++)
        {
          if (groupsCompatible && stamps[i]!=null) 
          {
            if (stamps[i].All(d => double.IsNaN(d)))
            {
              forceT = false;
              haveTS = false;
              break;
            }
          }
          for (int j = 0; j < this.ids[i].Length; j++)
          {
            if (stampses[i][j] != null)
            {
              if (stampses[i][j].All(d => double.IsNaN(d)))
              {
                forceT = false;
                haveTS = false;
                break;
              }
            }
          }
        }
      }
      else
      {
        forceT = false;
        haveTS = false;
      }
      // The ignore-stamps item is enabled whenever any stamps exist. The align and exclude items
      // are shown only when some, but not all, data has stamps, since the choice matters only
      // then.
      foreach (ToolStripItem tsi in contextMenu.Items)
      {
        if (tsi.Tag is TimeStampPolicy)
        {
          var tsiPolicy = (TimeStampPolicy)tsi.Tag;
          if (tsiPolicy == TimeStampPolicy.AlignAllForced)
          {
            tsi.Enabled = forceT;
          }
          else if (tsiPolicy == TimeStampPolicy.AlignMissing || tsiPolicy == TimeStampPolicy.ExcludeMissing)
          {
            tsi.Visible = forceT && !haveTS;
          }
        }
      }

      // Builds the union of stamps unless the policy ignores them. A group without stamps of its
      // own gets the sorted union of its objects' stamps; for example, objects with {1,2} and
      // {2,3} give the group and the shared set {1,2,3}.
      HashSet<double> times = new HashSet<double>();
      if (forceT && TimePolicy != TimeStampPolicy.AlignAllForced)
      {
        if (groupsCompatible)
        {
          for (int i = 0; i < ids.Length; i++)
          {
            if (stamps[i] != null)
            {
              times.UnionWith(stamps[i]);
            }
            else
            {
              var tset = new HashSet<double>();
              for (int j = 0; j < stampses[i].Length; j++)
              {
                if (stampses[i][j] != null)
                {
                  tset.UnionWith(stampses[i][j]);
                }
              }
              times.UnionWith(tset);
              stamps[i] = tset.ToArray();
              Array.Sort(stamps[i]);
            }
          }
        }
        else
        {
          for (int i = 0; i < ids.Length; i++)
          {
            for (int j = 0; j < stampses[i].Length; j++)
            {
              if (stampses[i][j] != null)
              {
                times.UnionWith(stampses[i][j]);
              }
            }
          }
        }
      }
      // An empty union means index-based x values. Otherwise, the sorted stamps drive a date-time
      // axis labeled as month/day hour:minute.
      if (times.Count == 0)
      {
        timestamps = null;
      }
      else
      {
        timestamps = times.ToArray();
        Array.Sort(timestamps);
        AxisX.LabelStyle.Format = "M/d HH:mm";
      }
      
      // UpdateColoring must run first because InitColoring reads the coloring it settles on.
      UpdateColoring();//this may inform the coloring
      InitColoring(groupsCompatible);
      // The memo carries the stamp tables built above, so AddSeries does not have to look stamps
      // up again.
      var memo = new AddSeriesMemoizer(this,stamps,stampses);
      if (groupsCompatible)
      {
        var list = new List<int>();
        for (int gi = 0; gi < groupIds.Length; gi++)
        {
          // Each group index is recorded once per series actually added, so gseries[k] names the
          // group of chart series k.
          for (int add = AddSeries(memo.WithGroup(gi)), i = 0; i < add; i++) { list.Add(gi); }
        }
        gseries = list.Count > 0 ? list.ToArray() : null;
        // Selection series start right after the group series.
        selIdSeries = new List<int>() { list.Count };
      }
      // Samples already selected elsewhere get their series after the groups, reusing the same
      // memo and its stamp tables.
      InsertSelections(ValbeVio.MainGUI.Utility.DataLinker.Instance.GetSelectedSamples(), memo);

      AxisX.Title = xTimeUnitLabel != "" ? string.Format("time ({0})", xTimeUnitLabel) : "time";

      UpdateAxes();
      InitMeasSelectors();
      TryRefresh();

      UpdateLegendContent();
      
      // The legend is switched on automatically only the first time measures exist, so a user who
      // hides it later is not overridden.
      if (!legendHasShown && measures.FirstNotNull().FirstNotNull() != null)
      {
        legendHasShown = true;
        ShowLegend = true;
      }
    }

    /// <summary>
    /// Placement hook. A negative insert appends the series, and any other value inserts it at that
    /// chart index.
    /// </summary>
    protected virtual void AddSeries(Series s, int id, int group, int insert)
    {
      if (insert > -1) { Chart.Series.Insert(insert, s); }
      else { Chart.Series.Add(s); }
    }

    private static void AddPoint(Series s, Color c, double t, double val)
    {
      if (val.IsNaN()) { return; }//they didn't for whatever reason add a missing point
      // Each point is colored individually so that its alpha channel can later hide it, make it
      // faint or show it.
      var dp = new DataPoint(t, val);
      dp.Color = c;
      s.Points.Add(dp);
    }

    /// <summary>
    /// Object coloring takes a color from GetRandomColor with the index, and every other mode takes
    /// a contrast color. PrepSeries runs before any override or secondary-axis styling is applied.
    /// </summary>
    protected override Series PrepSeries(int i, string tooltip)
    {
      Series baseSeries = DefaultSeriesProperties;
      baseSeries.Name = (nextSeriesId++).ToString();//Guarantee uniqueness
      if (!string.IsNullOrEmpty(tooltip)) { baseSeries.ToolTip = tooltip; }
      if (coloring == ColorBy.Object)
      {
        baseSeries.Color = DrawUtil.GetRandomColor(i);
      }
      else
      {
        baseSeries.Color = DrawUtil.GetContrastColor(i, false);
      }
      return baseSeries;
    }

    /// <summary>
    /// Maps each hit point to a sample id. Series below gc give groupIds[gseries[m]], and later
    /// series give the selection whose range holds them. A negative series index gives -1.
    /// </summary>
    public override int[] GetSamples(IList points)
    {
      int mc, gc;
      if (!GetCounts(out mc, out gc)) { return new int[0]; }

      var arr = new int[points.Count];
      for (int i = 0; i < points.Count; i++)
      {
        DataPointInfo p = (DataPointInfo)points[i];
        // Series indices below gc are group series. Later ones map to the selection slot whose
        // series range, as recorded in selIdSeries, contains them.
        int m = p.SeriesIndex;
        if (m < 0) { arr[i] = -1; }
        else if (m < gc) { arr[i] = groupIds[gseries[m]]; }
        else
        {
          // For example, with gc = 2, selIdSeries {2,4,5} and selIds {10,20}: series 3 finds entry
          // 0 (10), and series 4 finds entry 1 (20). Series 5 finds the trailing end entry, which
          // has no selection, so its slot stays 0.
          int k = selIdSeries.FindLastIndex(s => s <= m);
          if (k >= 0 && k < selIds.Count) { arr[i] = selIds[k]; }
        }
      }
      return arr;
    }

    /// <summary>
    /// One point per group series and one per selection, taken at the first series of that
    /// selection.
    /// </summary>
    public override DataPointInfo[] GetPoints()
    {
      int mc, gc;
      if (!GetCounts(out mc, out gc)) { return new DataPointInfo[0]; }

      var arr = new DataPointInfo[gc + selIds.Count];
      for (int i = 0; i < gc; i++) { arr[i] = new DataPointInfo(chart, i, 0, groups == null ? null : groups[gseries[i]]); }
      for (int i = 0; i < selIds.Count; i++) { arr[gc + i] = new DataPointInfo(chart, selIdSeries[i], 0); }
      return arr;
    }

    /// <summary>
    /// Group samples are found through their index in groupIds and then their first series in
    /// gseries. Other samples are found by binary search in selIds. Samples that match nothing
    /// leave a null entry.
    /// </summary>
    public override DataPointInfo[] GetPoints(IList<int> samples)
    {
      var pts = new DataPointInfo[samples.Count];
      int ix, mc, gc;
      if (!GetCounts(out mc, out gc)) { return pts; }

      for (int i = 0; i < samples.Count; i++)
      {
        if (gc > 0)
        {
          ix = Array.IndexOf(gseries, Array.IndexOf(groupIds, samples[i]));//0 best case, len worst
          if (ix > -1) { pts[i] = new DataPointInfo(chart, ix, 0, groups == null ? null : groups[gseries[ix]]); continue; }
        }
        ix = selIds.BinarySearch(samples[i]);
        if (ix > -1) { pts[i] = new DataPointInfo(chart, selIdSeries[ix], 0); }
      }
      return pts;
    }

    /// <summary>
    /// Drops each sample from the first id array that holds it, and if it is selected, also removes
    /// its series and selection entry. Since only the id array is edited here, the group series
    /// themselves stay until the next Populate.
    /// </summary>
    protected override void remove(IList<int> samples)
    {
      var remove = new List<int>();
      for (int i = 0; i < samples.Count; i++)
      {
        for (int j = 0; j < ids.Length; j++)
        {
          int x = Array.BinarySearch(ids[j], samples[i]);
          if (x >= 0)
          {
            ids[j] = ids[j].Remove(x);
            x = selIds.BinarySearch(samples[i]);
            if (x <= -1) { break; }
            remove.Add(x);
            break;
          }

        }
      }
      if (remove.Count > 0) { RemoveSelections(remove); }
    }

    /// <summary>
    /// Builds the clickable Y-axis title labels and their measure menus and sets the axis titles.
    /// It returns false when measure selection is off or there is nothing to choose from.
    /// </summary>
    public override bool InitMeasSelectors()
    {
      if (yMeasurementSelection == MeasurementsAllowed.None) { return false; }
      availableMeasures = GetMeasures();
      if (availableMeasures == null || availableMeasures.Length == 0) { return false; }
      SuspendLayout();


      // The current first Y measure keeps its place if it is still available; otherwise the first
      // available measure is used.
      var initIx = YMeasure == null ? 0 : Math.Max(0, availableMeasures.FindIndex(m => m.Name.Equals(YMeasure.Name)));
      YMeasure = availableMeasures[initIx];
      // In the primary menu, measures on the secondary axis are shown in parentheses. The
      // secondary menu below shows the reverse. HandleYMeasSelection reads these parentheses back
      // to decide each measure's axis.
      yMeasSelector = new CustomSelectLabel(MakeMeasureMenu(yMeasures, (i, name) => y2Measures[i] ? SVU.StringUtil.With("({})", name) : name, HandleYMeasSelection, closeAfterClick: true, checkMeasurements: true));
      yMeasSelector.Parent = this;
      yMeasSelector.SendToBack();
      // The name suffix lets HandleYMeasSelection tell which axis menu a click came from.
      yMeasSelector.ContextMenuStrip.Name += "[AY1]";
      if (SecondaryAxis)
      {
        y2MeasSelector = new CustomSelectLabel(MakeMeasureMenu(yMeasures, (i, name) => y2Measures[i] ? name : SVU.StringUtil.With("({})", name), HandleYMeasSelection, closeAfterClick: true, checkMeasurements: true));
        y2MeasSelector.Parent = this;
        y2MeasSelector.SendToBack();
        y2MeasSelector.ContextMenuStrip.Name += "[AY2]";
        // Scanning from the end leaves a at the lowest primary index and b at the lowest secondary
        // index. For example, bits {false,true,true} give a = 0 and b = 1.
        int a = -1, b = -1;
        for (int i = y2Measures.Count - 1; i >= 0; --i)
        {
          if (y2Measures[i]) { b = i; }
          else { a = i; }
        }
        // An axis with no measures of its own shows the other axis's first measure in parentheses,
        // or nothing when there are no measures at all.
        setAxisTitle(AxisY, a != -1 ? GetDisplayName(yMeasures[a]) : b != -1 ? SVU.StringUtil.With("({})", GetDisplayName(yMeasures[b])) : "", true, true);
        setAxisTitle(AxisY2, b != -1 ? GetDisplayName(yMeasures[b]) : a != -1 ? SVU.StringUtil.With("({})", GetDisplayName(yMeasures[a])) : "", true, true);
      }
      else
      {
        y2MeasSelector = null;
        setAxisTitle(AxisY, GetDisplayName(YMeasure), true, !normalizeSeries);
        setAxisTitle(AxisY2, "", false, true);
      }
      CleanupMeasSelectors(yMeasSelector, y2MeasSelector);
      UpdateMeasSelectorLayout();
      ResumeLayout();
      return true;
    }

    /// <summary>
    /// Stripping parentheses keeps display names from being confused with the bracket marking for
    /// the opposite axis.
    /// </summary>
    protected override string GetDisplayName(Measure measure)
    {
      return base.GetDisplayName(measure).Trim(new[] { '(', ')' });
    }

    /// <summary>
    /// Places each Y selector label beside the plot bounds: the primary one on the left, the
    /// secondary one on the right. Each is centered vertically on the plot.
    /// </summary>
    protected override System.Drawing.Rectangle UpdateMeasSelectorLayout()
    {
      var loc = ChartPlotBounds;
      if (yMeasSelector != null)
      {
        if (AxisY.Enabled == DundasWinChart.AxisEnabled.True)
        {
          yMeasSelector.Font = regularMeasFont;
          yMeasSelector.AutoSize = true;
          yMeasSelector.Text = AxisY.Title;
          // The label is measured at its autosized width, and 1.5 times that width becomes its
          // fixed height, centered on the plot's middle.
          int w = (int)(1.5f * yMeasSelector.Width);
          yMeasSelector.AutoSize = false;
          yMeasSelector.SetBounds(0, loc.Y + (loc.Height / 2) - (w / 2), loc.X - (ZoomingY ? 5 : 0), w);
        }
        else
        {
          // A label for a disabled axis is moved to the control's bottom-right corner, just
          // outside its client area.
          yMeasSelector.Location = new Point(this.Width, this.Height);

        }
      }
      if (y2MeasSelector != null)
      {
        if (AxisY2.Enabled == DundasWinChart.AxisEnabled.True)
        {
          y2MeasSelector.Font = regularMeasFont;
          y2MeasSelector.AutoSize = true;
          y2MeasSelector.Text = AxisY2.Title;
          int w = (int)(1.5f * y2MeasSelector.Width);
          y2MeasSelector.AutoSize = false;
          y2MeasSelector.SetBounds(loc.Right, loc.Y + (loc.Height / 2) - (w / 2), this.Width - loc.Right, w);
        }
        else
        {
          y2MeasSelector.Location = new Point(this.Width, this.Height);
        }
      }
      return loc;
    }

    /// <summary>
    /// Highlights the title of the given axis, shows the other in the regular font and repaints.
    /// Restarting the timer means the highlight ends one second after the last call.
    /// </summary>
    protected void Trip(DundasWinChart.AxisType a)
    {
      tripTimer.Stop();
      if (a == DundasWinChart.AxisType.Primary)
      {
        AxisY.TitleFont = highlightMeasFont;
        AxisY2.TitleFont = regularMeasFont;
      }
      else
      {
        AxisY.TitleFont = regularMeasFont;
        AxisY2.TitleFont = highlightMeasFont;
      }
      TryRefresh();
      tripTimer.Start();
    }

    /// <summary>
    /// Clicks on the secondary label open its menu, unless that menu is already open, in which case
    /// it is returned. All other clicks fall through to the base handler for the primary selector.
    /// </summary>
    protected override ContextMenuStrip ShowMeasSelector(Point loc)
    {
      if (y2MeasSelector != null)
      {
        if (y2MeasSelector.IsMenuActive) { return y2MeasSelector.ContextMenuStrip; }
        if (yMeasurementSelection != MeasurementsAllowed.None && yMeasurementSelection != MeasurementsAllowed.Fixed)
        {
          if (y2MeasSelector.Bounds.Contains(loc))
          {
            UpdateMeasSelectors();
            Highlight(AxisY2, true);
            return y2MeasSelector.ShowMenu(loc);
          }
        }
      }
      return base.ShowMeasSelector(loc);
    }

    /// <summary>
    /// Follows the guide's position for in-page seeks or changes in both dimensions.
    /// </summary>
    public override void Sync(FrameDims dims, SeekContext context)
    {
      if (context == SeekContext.InPage || dims == FrameDims.ZT)
      {
        SetZTCore(Guide.Z, Guide.T);
      }
    }

    /// <summary>
    /// Negative arguments keep the current value. While the plot is hidden, the values are only
    /// stored. A z change repopulates, because AddSeries reads values at an offset derived from Z.
    /// A t change alone only repaints. It returns true when a visible change was applied.
    /// </summary>
    protected override bool SetZTCore(int z, int t)
    {
      if (z < 0)
      {
        z = lm;
      }
      if (t < 0)
      {
        t = ln;
      }
      if (!Visible)
      {
        lm = z;
        ln = t;
        return false;
      }
      if (t != ln)
      {
        prevT = ln;
        ln = t;
        if (z != lm)
        {
          prevZ = lm;
          lm = z;
          Repopulate();
        }
        else
        {
          TryRefresh();
        }
        return true;
      }
      else if (z != lm)
      {
        prevZ = lm;
        lm = z;
        Repopulate();
        return true;
      }
      return false;
    }

    /// <summary>
    /// Overloads that map an x value or a pixel to an integer T, via the X axis.
    /// </summary>
    protected int MapT(double newTValue, double oldT = double.MinValue)
    {
      return MapT(AxisX, newTValue, oldT);
    }

    protected int MapTPixel(DundasWinChart.Axis axis, int pos, double oldT = double.MinValue)
    {
      double x = axis.PixelPositionToValue(pos) - 0.0;
      return MapT(axis, x, oldT);
    }

    /// <summary>
    /// Returns -1 for NaN or for values outside the axis minimum and maximum. With stamps, x is
    /// first replaced by the offset FindOffset returns into timestamps. Within one step of oldT, it
    /// rounds away from oldT; otherwise it rounds to nearest with halves away from zero. With oldT
    /// = 3: 3.2 gives 4, 2.6 gives 2 and 5.4 gives 5.
    /// </summary>
    protected int MapT(DundasWinChart.Axis axis, double newTValue, double oldT)
    {
      double x = newTValue;
      if (x.IsNaN() || x < axis.Minimum || x > axis.Maximum) { return -1; }
      if (timestamps != null)
      {
        x = DravoNia.Utility.ArrayUtil.FindOffset(timestamps, x);
      }
      if (x < 0) { return -1; }
      if (x > oldT) { x = x - oldT < 1 ? Math.Ceiling(x) : Math.Round(x, MidpointRounding.AwayFromZero); }
      else if (x < oldT) { x = oldT - x < 1 ? Math.Floor(x) : Math.Round(x, MidpointRounding.AwayFromZero); }
      return (int)x;
    }

    protected void EnableSecondaryAxisCore(bool value)
    {
      if (axisEnabled[3] == value) { return; }
      axisEnabled[3] = value;
      if (value)
      {
        // Position widths are percentages of the control. Narrowing the plot area leaves room for
        // the secondary axis and its label.
        area.Position.Width = 90;
        area.InnerPlotPosition.Width = 60;
      }
      else
      {
        // Disabling sends every series back to the primary axis with a solid border. Color changes
        // from Darker or Lighter remain until the series are rebuilt.
        area.Position.Width = 98;
        area.InnerPlotPosition.Width = 67;
        y2Measures.SetAll(false);
        foreach (var s in chart.Series)
        {
          s.YAxisType = DundasWinChart.AxisType.Primary;
          s.BorderStyle = DundasWinChart.ChartDashStyle.Solid;
          s.BorderWidth = defaultSeriesProperties.BorderWidth;
        }
      }
      ((ToolStripMenuItem)contextMenu.Items[ItemTextAxis2]).Checked = value;
    }

    protected override bool TryParseBound(int axis, SVU.Bound end, string s, out double result)
    {
      if (!double.TryParse(s, out result)) { return false; }
      if (axis == 0 || axis == 2) { result = Math.Round(result); }//done to ensure integer values on x and z axis
      return true;
    }

    /// <summary>
    /// Exports the data as text. Series whose sample belongs to a field are grouped by that field,
    /// with each Y measure written as its own table. Series without a field go to the base exporter
    /// overload.
    /// </summary>
    public override string GetChartDataString()
    {
      var fieldDictionary = new Dictionary<Field, List<Series>>();

      var nullFieldList = new List<Series>();
      foreach (Series s in Chart.Series)
      {
        // The series' first point is mapped back to its sample id to find the owning field.
        int id = GetSamples(new DataPointInfo(Chart, s, 0))[0];
        var feat = DataManager.Instance.GetObject(id);
        if (feat != null && feat.Field != null)
        {
          if (fieldDictionary.Keys.Contains(feat.Field))
          {
            fieldDictionary[feat.Field].Add(s);
          }
          else
          {
            var list = new List<Series>();
            list.Add(s);
            fieldDictionary.Add(feat.Field, list);
          }
        }
        else
        {
          nullFieldList.Add(s);
        }
      }

      string chartString = String.Empty;
      Measure[] listToUse = YMeasures;
      foreach (Field f in fieldDictionary.Keys)
      {
        chartString += f.Name + "\n";
        List<Series> sList = fieldDictionary[f];
        foreach (Measure m in listToUse)
        {
          chartString += GetMeasureDataString(sList, m.Name) + "\n";
        }
        chartString += "\n";
      }

      if (nullFieldList.Count > 0)
        chartString += GetChartDataString(nullFieldList);

      return chartString;
    }

    /// <summary>
    /// Merges a measure's series into tab-separated rows. The header is XLabel followed by each
    /// series tooltip. Each row starts with the x value of the first series that has a point in it.
    /// </summary>
    protected string GetMeasureDataString(List<Series> sList, string measure)
    {
      string measData = measure + "\n";
      measData += XLabel;

      List<Series> validSeries = new List<Series>();
      List<int> indexes = new List<int>();
      
      // Only series whose legend tooltip equals the measure name take part. Each series starts
      // with index -1, meaning it has not started yet.
      foreach (Series s in sList)
        if (IsSeriesFromMeasure(s, measure))
        {
          validSeries.Add(s);
          indexes.Add(-1);
          measData += "\t" + s.ToolTip;
        }
      measData += "\n";
      
      // readList holds the series that have not started yet, so their first x can still start a
      // later row.
      List<Series> readList = new List<Series>(validSeries);
      double lookForUpTo = GetMinStartValue(validSeries);
      double foundNextX = double.NaN;

      // A series starts when its first x equals the current row's x, and after that its index
      // advances by one every row. For example, with A at x {1,2,3} and B at {2,3}, the rows are
      // "1 A1", "2 A2 B2" and "3 A3 B3".
      while (!double.IsNaN(lookForUpTo))
      {
        string yValues = String.Empty;
        string time = String.Empty;
        
        for (int i = 0; i < validSeries.Count; ++i)
        {
          yValues += "\t";
          if (indexes[i] < 0)
          {
            if (validSeries[i].Points.Count > 0 && validSeries[i].Points[0].XValue == lookForUpTo)
            {
              indexes[i] = 0;
              readList.Remove(validSeries[i]);
            }
          }
          else ++indexes[i];

          if (indexes[i] >= 0 && indexes[i] < validSeries[i].Points.Count)
          {
            if (string.IsNullOrEmpty(time))
            {
              time = validSeries[i].Points[indexes[i]].XValue.ToString();
            }
            yValues += validSeries[i].Points[indexes[i]].YValues[0];

            // The next row's x is the next x of the first series that still has points.
            if (double.IsNaN(foundNextX) && indexes[i] + 1 < validSeries[i].Points.Count)
            {
              foundNextX = validSeries[i].Points[indexes[i] + 1].XValue;
            }
          }
        }
        
        if (!string.IsNullOrEmpty(time) || !string.IsNullOrWhiteSpace(yValues))
        {
          measData += time + yValues + "\n";
        }

        // When no started series has points left, the smallest first x among the unstarted series
        // starts the next row. NaN ends the loop.
        if (double.IsNaN(foundNextX) && readList.Count > 0)
        {
          foundNextX = GetMinStartValue(readList);
        }
        lookForUpTo = foundNextX;
        foundNextX = double.NaN;
      }

      return measData;
    }

    /// <summary>
    /// Returns NaN when no series has points, which signals the end of the export loop.
    /// </summary>
    protected double GetMinStartValue(List<Series> sList)
    {
      double min = double.MaxValue;
      
      foreach (Series s in sList)
      {
        if (s.Points.Count > 0)
          min = Math.Min(min, s.Points[0].XValue);
      }

      return min == double.MaxValue ? double.NaN : min;
    }

    /// <summary>
    /// AddSeries stores the measure's display name in LegendToolTip, so that is the value compared
    /// here.
    /// </summary>
    private bool IsSeriesFromMeasure(Series series, string measure)
    {
      if (series.LegendToolTip != null)
        return series.LegendToolTip.Equals(measure);

      return false;
    }

    #endregion Protected Methods 

    #region Event handlers

    /// <summary>
    /// Hovering keeps the secondary label highlighted, and hovering a series shows its measure in
    /// its axis title. Moving with the left button drags T. The status panel shows the T under the
    /// pointer. Errors are ignored.
    /// </summary>
    protected override void OnChartMouseMove(ChartMouseEventArgs e)
    {
      base.OnChartMouseMove(e);
      // In zoom mode, mouse movement draws the zoom rectangle, so the cursor and titles are left
      // alone.
      if (zoomEnabled) { return; }//mouse used for selecting region to zoom
      try
      {
        Highlight(AxisY2, y2MeasSelector != null && y2MeasSelector.Bounds.Contains(e.X, e.Y));
        if (e.HTR.Series != null && e.Button == MouseButtons.None)
        {
          if (Cursor != Cursors.Cross) { Cursor = Cursors.Cross; }
          setAxisTitle(e.HTR.Series.YAxisType == DundasWinChart.AxisType.Primary ? AxisY : AxisY2, e.HTR.Series.LegendToolTip, true, !normalizeSeries);
          if (SecondaryAxis)
          {
            // With two axes, the axis of the hovered series is briefly highlighted.
            Trip(e.HTR.Series.YAxisType);
          }
        }
        else if (Cursor == Cursors.Cross) { Cursor = Cursors.Default; }

        // Passing double.MinValue as the old position makes MapT round to the nearest index.
        int currentT = e.HTR.ChartArea == null || IsEmpty ? -1 : MapTPixel(e.HTR.ChartArea.AxisX, e.X, double.MinValue);
        if (currentT >= 0)
        {
          MainForm.Instance.SetStatusPanelText(MainForm.Instance.RightStatusPanel, String.Format("T = {0}", currentT));
          // The mapped index is divided by timeScaleBy before being assigned to T.
          if (currentT != ln && ShouldMouseChangeChart(e))
          {
            T = (int)Math.Round((currentT / timeScaleBy));
          }
        }
        else
        {
          MainForm.Instance.SetStatusPanelText(MainForm.Instance.RightStatusPanel, "");
        }
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Builds the hover text. Over a series, it shows the sample name, T and the series value
    /// nearest the pointer. Over empty plot space, it shows T and the Y values at the pointer.
    /// </summary>
    protected void HandleGetToolTipText(object sender, DundasWinChart.ToolTipEventArgs e)
    {
      var area = e.HitTestResult.ChartArea;
      var ds = e.HitTestResult.Series;
      // No tooltip is shown outside an area, over axis labels, while a mouse button is down, or
      // over whitespace unless the setting allows it.
      if (area == null || ds == null && !Settings.ShowChartTooltipInWhitespace ||
          e.HitTestResult.ChartElementType == DundasWinChart.ChartElementType.AxisLabels ||
          Control.MouseButtons != MouseButtons.None)
      {
        e.Text = ""; return;
      }

      try
      {
        int t = MapTPixel(area.AxisX, e.X, double.MinValue);
        if (t < 0) { e.Text = ""; return; }
        var dsname = "";
        if (ds != null)
        {
          int id = GetSamples(new DataPointInfo(Chart, ds, 0))[0];
          var feat = DataManager.Instance.GetObject(id);
          // The sample's feature name is preferred, and the series tooltip is the fallback.
          if (feat != null && !string.IsNullOrWhiteSpace(feat.Name)) { dsname = feat.Name + "\n"; }
          else if (!string.IsNullOrWhiteSpace(ds.ToolTip)) { dsname = ds.ToolTip + "\n"; }
          var name = string.IsNullOrWhiteSpace(ds.LegendToolTip) ? "Value" : ds.LegendToolTip;
          var vv = area.AxisX.PixelPositionToValue(e.X);
          var pts = ds.Points;
          int ix = -1;
          // Finds the first point at or to the right of the pointer and then takes whichever of it
          // and its predecessor is nearer. For example, points at x 0, 2 and 4 with the pointer at
          // 2.6 pick the point at 2.
          for (int i = 0; i < pts.Count; i++)
          {
            if (vv <= pts[i].XValue)
            {
              ix = i;
              break;
            }
          }
          // On an exact tie, a non-negative pointer x picks the right-hand point and a negative
          // one picks the left.
          double val = double.NaN;
          if (ix == 0) { val = pts[0].YValues[0]; }
          else if (Math.Abs(pts[ix].XValue - vv) == Math.Abs(pts[ix - 1].XValue - vv)) { val = vv >= 0 ? pts[ix].YValues[0] : pts[ix - 1].YValues[0]; }
          else if (Math.Abs(pts[ix].XValue - vv) < Math.Abs(pts[ix - 1].XValue - vv)) { val = pts[ix].YValues[0]; }
          else { val = pts[ix - 1].YValues[0]; }

          e.Text = string.Format("{0}T = {1}\n{2} = {3:G5}", dsname, t, name, val);
        }
        else if (SecondaryAxis)
        {
          e.Text = string.Format("{0}T = {1}\nY = {2:G5}\nY2 = {3:G5}", dsname, t, area.AxisY.PixelPositionToValue(e.Y), area.AxisY2.PixelPositionToValue(e.Y));
        }
        else
        {
          e.Text = string.Format("{0}T = {1}\nY = {2:G5}", dsname, t, area.AxisY.PixelPositionToValue(e.Y));
        }
      }
      catch (Exception) { }
    }

    /// <summary>
    /// The secondary highlight is kept while its menu is open.
    /// </summary>
    protected override void OnChartMouseLeave(ChartMouseEventArgs e)
    {
      base.OnChartMouseLeave(e);
      if (y2MeasSelector != null && !y2MeasSelector.IsMenuActive)
      {
        Highlight(AxisY2, false);
      }
    }

    /// <summary>
    /// Runs when the mouse button is pressed over the chart.
    /// </summary>
    protected override void OnChartMouseDown(ChartMouseEventArgs e)
    {
      base.OnChartMouseDown(e);
      //try to update the time shown by the cursor
      try
      {
        // Only left clicks on the plotting area, outside the pause after a menu closes, move the
        // cursor.
        if (IsEmpty || !ShouldMouseChangeChart(e)) { return; }
        if (e.HTR.ChartElementType != DundasWinChart.ChartElementType.PlottingArea) { return; }
        // Passing the current T makes a click just past it round toward the click.
        int t = MapTPixel(e.HTR.ChartArea.AxisX, e.X, T);
        if (t >= 0) { T = (int)Math.Round((t / TimeScaleBy)); }
      }
      catch (Exception) { }
    }

    /// <summary>
    /// The time gap is strict, so clicks exactly 150 ms after the menu closes still count as
    /// frozen.
    /// </summary>
    protected virtual bool ShouldMouseChangeChart(ChartMouseEventArgs e)
    {
      return e.Button == MouseButtons.Left && Environment.TickCount - lastContextMenuClosedTime > TimeFrozenAfterMenuClose;
    }

    /// <summary>
    /// Handles clicks on context menu items. It checks in this order: color radio items,
    /// time-policy items, Normalize, Secondary axis, then secondary style items.
    /// </summary>
    protected void HandleContextMenuItemClick(object sender, EventArgs e)
    {
      var tsi = sender as ToolStripMenuItem;
      if (tsi == null) { return; }
      if (tsi.Tag is ColorBy)
      {
        ColorSeriesBy = (ColorBy)tsi.Tag;
        return;
      }
      if (tsi.Tag is TimeStampPolicy)
      {
        // The radio item has already updated its check state. A checked item uses its own policy,
        // and an unchecked one uses UncheckToTag. The field is set directly, and then the plot is
        // repopulated.
        timePolicy = (TimeStampPolicy)(tsi.Checked ? tsi.Tag : ((RadioToolStripMenuItem)tsi).UncheckToTag);
        Repopulate();
        return;
      }
      if (tsi.Text == ItemTextNormalize)
      {
        tsi.Checked = !tsi.Checked;
        normalizeSeries = tsi.Checked;
        Repopulate();
        return;
      }
      // The item's current check state is inverted. EnableSecondaryAxisCore then updates the
      // checkmark itself.
      if(tsi.Text==ItemTextAxis2)
      {
        SecondaryAxis=!tsi.Checked;
        return;
      }
      if (tsi.Tag is Axis2Style)
      {
        SecondaryAxisStyle = (Axis2Style)tsi.Tag;
      }
    }

    /// <summary>
    /// Handles clicks in the Y measure menus. Unchecking the only measure is ignored. Without a
    /// secondary axis, the base handler does the work. Otherwise, the click toggles the item and
    /// the checked items, in menu order, become the new measure list with their axis bits.
    /// </summary>
    protected override void HandleYMeasSelection(object sender, EventArgs e)
    {
      var tsi = (ToolStripMenuItem)sender;
      if(tsi.Checked && yMeasures.Length==1)
      {
        return;
      }
      if (!SecondaryAxis)
      {
        base.HandleYMeasSelection(sender, e);
        return;
      }
      tsi.Checked = !tsi.Checked;
      tsi.Text = tsi.Text.Trim(new[] { '(', ')' });
      // The parent menu's name suffix, set in InitMeasSelectors, shows whether this is the
      // secondary axis menu.
      bool isSecondary = tsi.GetCurrentParent().Name.EndsWith("[AY2]");
      var newList = new List<Measure>();
      var newSeconds = new List<bool>();
      foreach (ToolStripMenuItem item in tsi.GetCurrentParent().Items)
      {
        if (item.Checked)
        {
          newList.Add(item.Tag as Measure);
          // A bracketed name belongs to the opposite axis of this menu. In the secondary menu, "A"
          // gives true and "(B)" gives false. The clicked item was unbracketed above, so it moves
          // to this menu's axis.
          newSeconds.Add(isSecondary ^ item.Text[0] == '(');
        }
      }
      y2Measures = new BitArray(newSeconds.ToArray());
      Repopulate(new Measure[][] { newList.ToArray() });
    }

    /// <summary>
    /// Updates point visibility once per change of T. Moving forward shows points between prevT and
    /// T, and moving back hides them. Errors are ignored.
    /// </summary>
    protected void HandleChartPrePaint(object sender, DundasWinChart.ChartPaintEventArgs e)
    {
      try
      {
        // The event fires for several chart elements; only the chart area's paint does this work.
        if (!(sender is DundasWinChart.ChartArea) || T == prevT) { return; }
        if (HideAfterCursor)
        {
          if (T > prevT)
          {
            foreach (DundasWinChart.Series s in Chart.Series)
            {
              ShowPoints(s, prevT, T, false, timestamps);
            }
          }
          else if (T < prevT)
          {
            foreach (DundasWinChart.Series s in Chart.Series)
            {
              HidePoints(s, T, prevT, false, timestamps);
            }
          }
        }
        // Recording T means the same change is not applied again on the next paint.
        prevT = T;
      }
      catch { }
    }

    /// <summary>
    /// Unhides points between two cursor positions. The indexed branch works on point indexes.
    /// Otherwise, the end index is turned into an x value: taken directly without stamps, or looked
    /// up in stamps, limited to the last stamp. Every call shown passes indexed as false.
    /// </summary>
    private static void ShowPoints(DundasWinChart.Series s, int start, int end, bool indexed, double[] stamps)
    {
      if (indexed)
      {
        start = Math.Max(start, 0) + 1;
        end = Math.Min(end + 1, s.Points.Count);
        for (int i = start; i < end; ++i)
        {
          s.Points[i].Color = s.Color;//unhide if slider past them on backwards sweep
        }
      }
      else if (stamps == null)
      {
        ShowPoints(s, end, end + 1);
      }
      else
      {
        ShowPoints(s, stamps[Math.Min(end, stamps.Length - 1)], stamps[Math.Min(end + 1, stamps.Length - 1)]);
      }
    }

    /// <summary>
    /// Alpha below 255 marks a hidden point. Hidden points before last become opaque again, a
    /// hidden point at last is shown and ends the walk, and the first hidden point beyond succ
    /// becomes faint (alpha 20) before the walk stops.
    /// </summary>
    private static void ShowPoints(DundasWinChart.Series s, double last, double succ)
    {
      foreach (DundasWinChart.DataPoint dp in s.Points)
      {
        Color c = Color.FromArgb(255, dp.Color);
        if (dp.Color.A != 255)//hidden
        {
          if (dp.XValue < last)//hidden behind
          {
            dp.Color = c;
            continue;//unhide if slider past them on backwards sweep, or if first group, hidden by intital calls to HidePoints
          }
          if (dp.XValue == last)
          {
            dp.Color = c;
            break;//unhide the first time if slider first group, at last
          }
          if (!(dp.XValue > succ))
          {
            break;
          }
          dp.Color = Color.FromArgb(20, c);
          break;
        }
      }
    }

    /// <summary>
    /// Hides points after a cursor position. As in ShowPoints, indexes are turned into x values,
    /// passing the next position as first and the position itself as pred.
    /// </summary>
    private static void HidePoints(DundasWinChart.Series s, int start, int end, bool indexed, double[] stamps)
    {
      if (indexed)
      {
        start = Math.Max(start, 0) + 1;
        end = Math.Min(end + 1, s.Points.Count);
        for (int i = start; i < end; ++i)
        {
          s.Points[i].Color = Color.FromArgb(0, s.Color);//this is the simplest way to hide individual points
        }
      }
      else if (stamps == null)
      {
        HidePoints(s, start + 1, start);
      }
      else
      {
        HidePoints(s, stamps[Math.Min(start + 1, stamps.Length - 1)], stamps[Math.Min(start, stamps.Length - 1)]);
      }
    }

    /// <summary>
    /// From the first point at or after first, points become transparent, and the walk stops at one
    /// that is already transparent. A point after one whose x is below pred becomes faint instead,
    /// which happens where x values drop back within a series.
    /// </summary>
    private static void HidePoints(DundasWinChart.Series s, double first, double pred)
    {
      double cursor = pred;
      foreach (DundasWinChart.DataPoint dp in s.Points)
      {
        Color c = Color.FromArgb(0, dp.Color);
        if (dp.XValue >= first)
        {
          if (cursor < pred)
          {
            dp.Color = Color.FromArgb(20, c);//make translucent if slider at this group but jumps to other group
          }
          else if (dp.Color.A == 0)
          {
            break;//stop coloring points hidden if hit first hidden
          }
          else
          {
            dp.Color = c;//hide if slider past group or initial calls to this method
          }
        }
        cursor = dp.XValue;
      }
    }

    /// <summary>
    /// Hiding everything after t first and then showing up to t leaves only the points up to t
    /// visible.
    /// </summary>
    private static void ResetPointsVisibility(DundasWinChart.Series s, int t, bool indexed, double[] stamps)
    {
      HidePoints(s, t, s.Points.Count, indexed, stamps);
      ShowPoints(s, 0, t, indexed, stamps);
    }

    /// <summary>
    /// Draws a time cursor at the current T.
    /// </summary>
    protected void HandleChartPostPaint(object sender, DundasWinChart.ChartPaintEventArgs e)
    {
      // Without stamps, the line is placed at ScaledT; with stamps, at the stamp for T. It is
      // drawn only when that value is inside the X view. The x value is converted to the chart's
      // relative position and then to pixels, and the line spans the visible Y range.
      var area = sender as DundasWinChart.ChartArea;
      if (area == null || IsEmpty || !ShowTimeCursor) { return; }

      try
      {
        var timeX = timestamps == null ? ((ScaledT + 0)) : timestamps[T];
        if (timeX < area.AxisX.View.GetViewMinimum() || timeX > area.AxisX.View.GetViewMaximum()) { return; }
        timeX = e.ChartGraphics.GetPositionFromAxis(area.Name, DundasWinChart.AxisName.X, timeX);
        if (timeX.IsNaN()) return;
        var minY = area.AxisY.View.GetViewMinimum();
        var maxY = area.AxisY.View.GetViewMaximum();
        minY = e.ChartGraphics.GetPositionFromAxis(area.Name, DundasWinChart.AxisName.Y, minY);
        maxY = e.ChartGraphics.GetPositionFromAxis(area.Name, DundasWinChart.AxisName.Y, maxY);

        PointF start = new PointF((float)timeX, (float)minY), end = new PointF((float)timeX, (float)maxY);
        start = e.ChartGraphics.GetAbsolutePoint(start);
        end = e.ChartGraphics.GetAbsolutePoint(end);

        using (var p = new Pen(Color.Red))
        {
          e.ChartGraphics.Graphics.DrawLine(p, start, end);
        }
      }
      catch (Exception ex) { Plot.Msg.Debug(ex); }
    }

    #endregion Event handlers

    #region IMeasurementControl
    /// <summary>
    /// Converts points to sample ids and applies them as additions or removals. Listeners are
    /// notified only when notify is set.
    /// </summary>
    internal override void SetSelection(DataPointInfo[] points, bool selected, bool notify)
    {
      if (points == null || chart == null || chart.Series == null) { return; }
      int[] removes = new int[0];
      int[] addIds = GetSamples(points);

      if (selected)
      {
        SetSeriesSelection(addIds, removes);
        if (notify) { OnDataSelectionChanged(addIds, removes); }
      }
      else
      {
        SetSeriesSelection(removes, addIds);
        if (notify) { OnDataSelectionChanged(removes, addIds); }
      }
    }

    /// <summary>
    /// Skips events this plot raised itself and events that arrive while listening is off.
    /// </summary>
    protected override void HandleDataSelectionChanged(object sender, DataLinkEventArgs2 e)
    {
      if (!dataLinkListeningEnabled || this == sender) { return; }
      SetSeriesSelection(e.GetAddedIdArray(), e.GetRemovedIdArray());
    }

    /// <summary>
    /// Updates the selection series for added and removed ids, then refreshes the axes, repaints
    /// and updates the legend.
    /// </summary>
    protected virtual void SetSeriesSelection(int[] addedIds, int[] removedIds)
    {
      if (addedIds.Length == 0 && removedIds.Length == 0) { return; }

      // Removals run first, so selIds positions are found before insertion shifts them.
      if (removedIds.Length > 0)
      {
        var removeIxs = new List<int>();
        foreach (int id in removedIds)
        {
          var x = selIds.BinarySearch(id);
          if (x > -1) { removeIxs.Add(x); }
        }
        if (removeIxs.Count > 0) { RemoveSelections(removeIxs); }
      }
      if (addedIds.Length > 0) { InsertSelections(addedIds); }

      UpdateAxes();
      string newTitle = xTimeUnitLabel != "" ? string.Format("time ({0})", xTimeUnitLabel) : "time";
      // The measure selectors are rebuilt only when adding data changed the time axis title.
      if (addedIds.Length > 0 && AxisX.Title != newTitle)
      {
        AxisX.Title = newTitle;
        InitMeasSelectors();
      }
      TryRefresh();

      UpdateLegendContent();
    }

    /// <summary>
    /// Listeners receive the ids that were selected before the clear.
    /// </summary>
    public override void ClearSelection()
    {
      int[] ids = selIds.ToArray();
      ClearSelectionCore();
      OnDataSelectionChanged(new int[0], ids);
    }
    /// <summary>
    /// Removes every series after the group series and resets selIdSeries to its single end entry.
    /// This relies on group series occupying the first chart positions.
    /// </summary>
    private void ClearSelectionCore()
    {
      selIds.Clear();
      selIdSeries.Clear();

      var dsc = Chart.Series;

      if (gseries.IsNullOrEmpty())
      {
        dsc.Clear();
        selIdSeries.Add(0);
        return;

      }
      while (dsc.Count > gseries.Length) { dsc.RemoveAt(dsc.Count - 1); }
      selIdSeries.Add(gseries.Length);
    }

    /// <summary>
    /// Removes the selections at the given selIds positions, together with their series. The
    /// removals run from the highest position down, so lower series positions stay valid. The
    /// remaining entries are then compacted, and their series starts are shifted down by the number
    /// of series removed before them. For example, selIds {10,20,30} with {2,4,5,7}, removing
    /// position 1, gives {10,30} with {2,4,6}.
    /// </summary>
    private void RemoveSelections(List<int> indexes)
    {
      int mc, gc;
      if (!GetCounts(out mc, out gc)) { return; }

      indexes.Sort();
      var ds = new int[indexes.Count];
      var dsc = Chart.Series;
      for (int i = indexes.Count - 1; i >= 0; i--)
      {
        //compute offset
        int pt = indexes[i];
        int s = selIdSeries[pt];
        ds[i] = selIdSeries[pt + 1] - s;
        for (int k = 0; k < ds[i]; k++) { if (dsc.Count > s) { dsc.RemoveAt(s); } }//remove the series associated with the sample
      }

      // end is how many entries survive. The proc lambda copies surviving entries down to x,
      // shifted by diff.
      int end = selIds.Count - indexes.Count;
      int last = 0, x = 0, diff = 0;
      Proc<int> proc = (stopIx)=>
      {
        while (last < stopIx && x < end) { selIds[x] = selIds[last]; selIdSeries[x] = selIdSeries[last] - diff; last++; x++; }
      };
      for (int i = 0; i < indexes.Count; i++)
      {
        proc(indexes[i]);
        last = indexes[i] + 1;
        diff += ds[i];
      }
      proc(int.MaxValue);
      selIds.RemoveRange(x, selIds.Count - x);
      selIdSeries.RemoveRange(x, selIdSeries.Count - x);
      selIdSeries.Add(dsc.Count);
    }

    /// <summary>
    /// Adds series for ids that lie in an id array and are not already selected, placing them in
    /// sorted order within the selection block. Then it rebuilds selIds and selIdSeries. For
    /// example, with gc = 2, selIds {20} and {2,4}, inserting 10 and 30 (one series each) gives
    /// {10,20,30} and {2,3,5,6}.
    /// </summary>
    private void InsertSelections(int[] insertIds, AddSeriesMemoizer memo = null)
    {
      int mc, gc;
      if (!GetCounts(out mc, out gc)) { return; }

      Array.Sort(insertIds);
      var insert = new Tuple<int, int, int>[insertIds.Length];
      // Each entry records the id array index, the position in that array, and the slot in selIds.
      // Ids already selected, or found in no array, are left null and skipped.
      for (int i = 0; i < insertIds.Length; i++)
      {
        for (int j = 0; j < ids.Length; j++)
        {
          int ix = Array.BinarySearch(ids[j], insertIds[i]);
          if (ix >= 0)
          {
            int iy = selIds.BinarySearch(insertIds[i]);
            if (iy > -1) { break; }
            insert[i] = new Tuple<int, int, int>(j, ix, ~iy);
            break;
          }
        }
      }

      var counts = new int[insertIds.Length];
      int diff = 0;
      if (memo == null) { memo = new AddSeriesMemoizer(this); }
      for (int i = 0; i < insertIds.Length; i++)
      {
        if (insert[i] != null)
        {
          // diff counts the series already inserted, so later insertion points move past them.
          counts[i] = AddSeries(memo.WithObject(insertIds[i], insert[i].Item1, insert[i].Item2, selIdSeries[insert[i].Item3] + diff));
          diff += counts[i];
        }
      }
      if (diff == 0) { return; }

      // Old and new ids are merged in sorted order. Old entries keep their old start plus the
      // series inserted before them, and ids that added no series are dropped.
      var selIdsx = selIds.ToArray();
      var selIdSeriesx = selIdSeries.ToArray();
      selIds.Clear();
      selIdSeries.Clear();
      int next = gc, x = 0;
      diff = 0;
      Proc<int> proc = (stopId) =>
      {
        while (x < insertIds.Length && insertIds[x] < stopId)
        {
          if (counts[x] >= 1)
          {
            selIds.Add(insertIds[x]);
            selIdSeries.Add(next + diff);
            diff += counts[x];
          }
          x++;
        }
      };
      for (int i = 0; i < selIdsx.Length; i++)
      {
        proc(selIdsx[i]);
        selIds.Add(selIdsx[i]);
        selIdSeries.Add(next + diff);
        next = selIdSeriesx[i + 1];

      }
      proc(int.MaxValue);

      selIdSeries.Add(Chart.Series.Count);
    }

    /// <summary>
    /// gc is the number of group series. It returns false when there are no Y measures, which
    /// callers treat as nothing to map.
    /// </summary>
    protected  bool GetCounts(out int mc, out int gc)
    {
      mc = yMeasures == null ? 0 : yMeasures.Length;
      gc = gseries == null ? 0 : gseries.Length;
      return mc > 0;
    }
        #endregion

    #region IChart
    public override bool HasLegend
    {
      get { return true; }
    }

    public override bool CanZoom
    {
      get { return false; }
    }

    /// <summary>
    /// Turning zoom on disables axis editing so that mouse drags select a zoom region.
    /// </summary>
    public override bool ZoomActive
    {
      get
      {
        if (chart == null) { return false; }
        return zoomEnabled;
      }
      set
      {
        if (chart == null) { return; }
        zoomEnabled = value;
        CanEditAxes = !zoomEnabled;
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
    /// Carries the group or object context for AddSeries. WithGroup and WithObject change this
    /// instance and return it, so one memo is reused for call after call and is valid only for the
    /// most recent With call.
    /// </summary>
    internal  class AddSeriesMemoizer
    {
      public AddSeriesMemoizer(DataPlot plot, double[][] gs, double[][][] os)
      {
        this.host = plot;
        this.groupTimestamps = gs;
        this.objectTimestamps = os;
      }
      /// <summary>
      /// Without precomputed object stamps, GetStamps looks stamps up on demand and caches group
      /// stamps here.
      /// </summary>
      public AddSeriesMemoizer(DataPlot plot)
      {
        this.host = plot;
        this.groupTimestamps = new double[plot.ids.Length][];
      }

      /// <summary>
      /// WithGroup sets objectID to -1, and WithObject stores the object id in its place.
      /// </summary>
      public bool IsGroup { get { return objectID < 0; } }
      public AddSeriesMemoizer WithGroup(int index)
      {
        objectID = -1;
        GroupIndex = index;
        // Uses the group's model name when it has one; otherwise the 1-based "Group n".
        SeriesNameBase = (host.groups[GroupIndex] as DravoNia.Modeling.IModel)?.Name ?? string.Format("Group {0}", GroupIndex + 1);
        ID = host.groupIds[GroupIndex];
        return this;
      }
      public AddSeriesMemoizer WithObject(int id, int groupIndex, int objectIndex, int insertionPoint = -1)
      {
        ID = objectID = id;
        GroupIndex = groupIndex;
        ObjectIndex = objectIndex;
        var meas = DataManager.Instance.GetObject(objectID);
        SeriesNameBase = meas.Name;
        InsertionPoint = insertionPoint;
        return this;
      }
      /// <summary>
      /// Group series use their group's stamps. Objects prefer their own stamps and fall back to
      /// the group's. It returns null when the group index is negative or no stamps exist, and
      /// AddSeries then falls back or excludes per the policy.
      /// </summary>
      public double[] GetStamps()
      {
        if (GroupIndex < 0) { return null; }
        if (IsGroup) { return groupTimestamps[GroupIndex]; }
        if (objectTimestamps != null)
        {
          var ts = objectTimestamps[GroupIndex] == null ? groupTimestamps[GroupIndex] : objectTimestamps[GroupIndex][ObjectIndex];
          return ts ?? groupTimestamps[GroupIndex];
        }
        // Without precomputed tables, object stamps are queried each time. Group stamps are
        // fetched at most once per group, and the seeng bit also remembers lookups that found
        // nothing.
        var otss = DataManager.Instance.GetTimeStamps(objectID);
        if (otss == null)
        {
          if (groupTimestamps[GroupIndex] == null)
          {
            if (seeng == null) { seeng = new BitArray(groupTimestamps.Length); }
            if (!seeng[GroupIndex])
            {
              groupTimestamps[GroupIndex] = DataManager.Instance.GetTimeStamps(host.groupIds[GroupIndex]);
              seeng[GroupIndex] = true;
            }
          }
          return groupTimestamps[GroupIndex];
        }
        return otss;
      }
      DataPlot host;
      public int GroupIndex;
      public int ObjectIndex;
      int objectID;
      double[][] groupTimestamps;
      BitArray seeng;
      double[][][] objectTimestamps;
      public int ID;
      public string SeriesNameBase;
      public int InsertionPoint;
    }
    #endregion
  }
}
