/*
 * Charts per-sample measurement values, with one chart series for each sample group, and keeps
 * chart points, sample IDs and selection in step with other linked views. Populate picks the X and
 * Y measures, and RetrieveData reads their values for the current Z and T frame. PopulateSeries
 * turns those values into chart points and, in the same pass, builds the ids, ptOffsets and
 * idOffsets tables that map sample IDs to point indices and back. Selection, removal and point
 * lookup all go through those tables; local changes are raised as data-link events, while incoming
 * events are applied without re-broadcasting. Clicks on the selector labels over the axis titles
 * open measure menus whose choices call Repopulate, and frame changes from a guide cursor also
 * repopulate through SetZTCore.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Dundas.Charting.WinControl;
using System.ComponentModel;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;

using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using Axis = Dundas.Charting.WinControl.Axis;
using SVVision = DravoNia.Imaging;

namespace ValbeVio.MainGUI.Plots
{
    /// <summary>
    /// DataPlot is an umbrella term for plots that chart data acquired from DravoNia Measures, and are linked to provide
    /// interactive analyses through the DataLinker static class.
    /// </summary>
    public class DataPlot : Plot, IFrameSynced, IDataLinkBroadcaster, IDataLinkListener
    {
        /// <summary>
        /// Text of the placeholder measure that GetMeasures can put first, and of the item meaning
        /// no label in the assign-label menu. Label names equal to it, ignoring case, are left out
        /// of that menu.
        /// </summary>
        protected const String MEASURE_NONE = "None";
        /// <summary>
        /// Switching to None also clears the current selection. Through ClearSelection, this raises
        /// a selection-changed event that lists the previously selected samples as removed.
        /// </summary>
        public override SelectionMode SelectionMode
        {
            get { return base.SelectionMode; }
            set
            {
                base.SelectionMode = value;
                switch (SelectionMode)
                {
                    case SelectionMode.None:
                        ClearSelection();
                        break;
                    default:
                        // no need to automatically determine selection eligibility for feasible selection modes - let
                        // the user decide
                        break;
                }
            }
        }
        /// <summary>
        /// True only while the plot is visible, not being disposed and able to take focus. The
        /// scale setters and OnVisibleChanged repopulate only while this holds.
        /// </summary>
        [Browsable(false)]
        public bool Active
        {
            get { return Visible && !Disposing && CanFocus; }
        }
        /// <summary>
        /// None hides the X selector and stops Populate from choosing an X measure. Fixed keeps the
        /// selector but ShowMeasSelector will not open its menu. Multiple lets the menu check
        /// several measures at once.
        /// </summary>
        [Category("Chart Settings")]
        public MeasurementsAllowed XMeasurementSelection
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return xMeasurementSelection; }
            [System.Diagnostics.DebuggerStepThrough]
            set { xMeasurementSelection = value; }
        }
        [Category("Chart Settings")]
        public virtual MeasurementsAllowed YMeasurementSelection
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return yMeasurementSelection; }
            [System.Diagnostics.DebuggerStepThrough]
            set { yMeasurementSelection = value; }
        }
        /// <summary>
        /// Returns only the axes that have measures, so the result has zero, one or two rows. With
        /// only Y measures set, the single row is the Y array, so a lone row cannot be told apart
        /// by shape alone.
        /// </summary>
        [Browsable(false)]
        public virtual Measure[][] Measures
        {
            get
            {
                if (ArrayUtil.IsNullOrEmpty(XMeasures))
                {
                    if (ArrayUtil.IsNullOrEmpty(YMeasures))
                    {
                        return new Measure[0][];
                    }
                    else
                    {
                        return new Measure[][] { YMeasures };
                    }
                }
                else
                {
                    if (ArrayUtil.IsNullOrEmpty(YMeasures))
                    {
                        return new Measure[][] { XMeasures };
                    }
                    else
                    {
                        return new Measure[][] { XMeasures, YMeasures };
                    }
                }
            }
        }
        /// <summary>
        /// Collects the first X and the first Y measure and leaves out whichever is null, so the
        /// array holds 0, 1 or 2 entries in X-then-Y order.
        /// </summary>
        [Browsable(false)]
        protected Measure[] FirstMeasures
        {
            get
            {
                if (XMeasure != null)
                {
                    if (YMeasure != null)
                    {
                        return new Measure[] { XMeasure, YMeasure };
                    }
                    else
                    {
                        return new Measure[] { XMeasure };
                    }
                }
                else
                {
                    if (YMeasure != null)
                    {
                        return new Measure[] { YMeasure };
                    }
                    else
                    {
                        return new Measure[0];
                    }
                }
            }
        }
        /// <summary>
        /// Never returns null. An unset field yields a new empty array, so writing into that result
        /// does not reach the plot.
        /// </summary>
        [Browsable(false)]
        public Measure[] XMeasures
        {
            get
            {
                return xMeasures == null ? new Measure[0] : xMeasures;
            }
        }
        [Browsable(false)]
        public Measure[] YMeasures
        {
            get
            {
                return yMeasures == null ? new Measure[0] : yMeasures;
            }
        }
        /// <summary>
        /// The setter replaces only the first slot, so any further measures chosen in Multiple mode
        /// are kept. With no array yet, it creates a one-element array.
        /// </summary>
        protected Measure XMeasure
        {
            get { return xMeasures.First(); }
            set
            {
                if (xMeasures.IsNullOrEmpty())
                {
                    xMeasures = new Measure[] { value };
                }
                else
                {
                    xMeasures[0] = value;
                }
            }
        }
        /// <summary>
        /// Follows the same first-slot rule as XMeasure, applied to the Y list.
        /// </summary>
        protected virtual Measure YMeasure
        {
            get { return yMeasures.First(); }
            set
            {
                if (yMeasures.IsNullOrEmpty())
                {
                    yMeasures = new Measure[] { value };
                }
                else
                {
                    yMeasures[0] = value;
                }
            }
        }
        [Browsable(false)]
        public object[] Groups
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return groups; }
        }
        /// <summary>
        /// Returns the ids table itself. Row i holds the sample IDs of group i in the order given
        /// to Populate, including samples whose values were NaN and so have no chart point.
        /// </summary>
        [Browsable(false)]
        public int[][] SamplesByGroup
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return ids; }
        }
        /// <summary>
        /// Covers every sample of every group, including those without a chart point, because ids
        /// is not filtered for NaN values.
        /// </summary>
        [Browsable(false)]
        public int[] Samples
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return ids.Flatten(); }
        }
        /// <summary>
        /// Reading maps each selected chart point back to its sample ID through GetSample. Writing
        /// replaces the whole selection: it clears first, which raises a deselection event, then
        /// selects the points found for the given IDs and raises a selection event for them. IDs
        /// without a chart point are dropped by GetPoints. Nothing happens when selection is not
        /// allowed.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual int[] SelectedSamples
        {
            get { return GetSamples(SelectedPoints); }
            set
            {
                if (!AllowSelection)
                {
                    return;
                }
                ClearSelection();
                if (!ArrayUtil.IsNullOrEmpty(value))
                {
                    SetSelection(GetPoints(value), true);
                }
            }
        }
        [Browsable(false)]
        public virtual int[][] SelectedSamplesByGroup
        {
            // Builds one row per chart series. Hidden series give an empty row, and visible ones
            // list the sample of every selected point in point order. The single idlist is reused
            // and copied out with ToArray for each row, so rows do not share storage.
            get
            {
                int[][] selectedIDsByGroup = new int[Chart.Series.Count][];
                List<int> idlist = new List<int>();
                for (int i = 0; i < selectedIDsByGroup.Length; i++)
                {
                    if (!IsSeriesVisible(i))
                    {
                        selectedIDsByGroup[i] = new int[0];
                        continue;
                    }
                    Series series = Chart.Series[i];
                    idlist.Clear();
                    for(int j=0; j< series.Points.Count; j++)
                    {
                        if (IsSelected(series.Points[j]))
                        {
                            idlist.AddRange(GetSamples(new DataPointInfo(this.Chart, series, j)));
                        }
                    }
                    selectedIDsByGroup[i] = idlist.ToArray();
                }
                return selectedIDsByGroup;
            }
            set
            {
                // Does nothing when selection is not allowed. Otherwise the selection is cleared
                // first, so a null or empty input simply deselects everything.
                if (!AllowSelection)
                {
                    return;
                }
                ClearSelection();
                if (!ArrayUtil.IsNullOrEmpty(value) && Chart != null)
                {
                    // The input must have exactly one row per chart series. Otherwise an
                    // ArgumentException is thrown, after the old selection has already been
                    // cleared.
                    if (value.Length != Chart.Series.Count)
                    {
                        throw new ArgumentException("Number of input arrays does not match number of groups in chart.");
                    }
                    List<DataPointInfo> info = new List<DataPointInfo>(value.GetFlatLength());

                    for (int group = 0; group < value.Length; group++)
                    {
                        if (value[group] != null)
                        {
                            for (int i = 0; i < value[group].Length; i++)
                            {
                                // Each ID is looked up only in its own group's ids row and turned
                                // into a point index through ptOffsets. IDs missing from the
                                // group, or without a point, are skipped. For example, with ids[0]
                                // = {7, 9} and ptOffsets[0] = {-1, 0}, asking for {9} selects
                                // point 0, while asking for {7} selects nothing.
                                int j = Array.IndexOf(ids[group], value[group][i]);
                                if (j != -1 && ptOffsets[group][j] != -1)
                                {
                                    info.Add(new DataPointInfo(Chart, group, ptOffsets[group][j]));
                                }
                            }
                        }
                    }
                    // Notifies linked views of the new selection, on top of the deselection event
                    // raised by ClearSelection above.
                    SetSelection(info.ToArray(), true);
                }
            }
        }

        /// <summary>
        /// Group keys given to Populate, whose order fixes the series order. groupIds holds the
        /// sample IDs that the data manager resolves from those groups at Populate time.
        /// </summary>
        internal object[] groups = new object[0];
        internal int[] groupIds= new int[0];
        /// <summary>
        /// Per-group tables rebuilt together by PopulateSeries and remove. ids[g][j] is the sample
        /// at slot j of group g. ptOffsets[g][j] is that sample's point index in series g, or -1
        /// when it has no point. idOffsets[g][p] is the slot behind point p. With ids[0] = {7, 8,
        /// 9} and a NaN value for 8, ptOffsets[0] = {0, -1, 1} and idOffsets[0] = {0, 2}.
        /// </summary>
        internal int[][] ids = new int[0][];
        internal int[][] ptOffsets = new int[0][];
        internal int[][] idOffsets = new int[0][];
        /// <summary>
        /// lm and ln are the current Z and T frame indices, read by RetrieveData and exposed as Z
        /// and T. prevZ and prevT keep the values replaced by the last change in SetZTCore.
        /// </summary>
        protected int lm;
        protected int ln;
        protected int prevZ;
        protected int prevT;
        /// <summary>
        /// When false, incoming selection and removal events are ignored, and Populate does not
        /// copy the shared selection from the data linker.
        /// </summary>
        protected bool dataLinkListeningEnabled = true;
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool DataLinkListeningEnabled
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return dataLinkListeningEnabled; }
            [System.Diagnostics.DebuggerStepThrough]
            set { dataLinkListeningEnabled = value; }
        }
        /// <summary>
        /// When false, OnDataSelectionChanged and OnDataRemoved raise nothing, so local changes are
        /// not passed on to linked views.
        /// </summary>
        protected bool dataLinkBroadcastingEnabled = true;
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool DataLinkBroadcastingEnabled
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return dataLinkBroadcastingEnabled; }
            [System.Diagnostics.DebuggerStepThrough]
            set { dataLinkBroadcastingEnabled = value; }
        }
        /// <summary>
        /// The constructor binds this delegate, and the removal one, to this instance's handlers
        /// once. The same delegate object can therefore be attached to other plots' events and
        /// later detached. The updated handler stays null.
        /// </summary>
        protected DataLinkEventHandler2 dataSelectionChangedHandler;
        public DataLinkEventHandler2 DataSelectionChangedHandler
        {
            get { return dataSelectionChangedHandler; }
        }
        public event DataLinkEventHandler2 DataSelectionChanged;
        protected DataLinkEventHandler dataUpdatedHandler;
        public DataLinkEventHandler DataUpdatedHandler
        {
            get { return dataUpdatedHandler; }
        }
        public event DataLinkEventHandler DataUpdated;
        protected DataLinkEventHandler dataRemovedHandler;
        public DataLinkEventHandler DataRemovedHandler
        {
            get { return dataRemovedHandler; }
        }
        public event DataLinkEventHandler DataRemoved;
        /// <summary>
        /// Setting Z keeps the guide cursor's T when a guide is attached, and the plot's own T
        /// otherwise. It goes through SetZT so that a guide can coordinate the change.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int Z
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return lm; }
            set { SetZT(value, (guide != null) ? (guide.T) : ln); }
        }
        /// <summary>
        /// Setting T keeps the guide's Z when a guide is attached, and goes through SetZT in the
        /// same way as Z.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int T
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return ln; }
            set { SetZT((guide != null ? guide.Z : lm), value); }
        }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double ScaledT
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return ln * timeScaleBy; }
        }
        /// <summary>
        /// Optional shared frame cursor. When set, SetZT hands frame changes to it, and Sync
        /// applies its Z and T back to this plot.
        /// </summary>
        private IFrameCursor guide;
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IFrameCursor Guide
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return guide; }
            set { guide = value; }
        }
        public bool ShowTimeCursor { get; set; }
        /// <summary>
        /// Axis titles take the highlight colour and bold font while the pointer is over a selector
        /// label, and return to black and the regular font otherwise.
        /// </summary>
        protected Color highlightMeasColor = Color.Red;
        protected Font highlightMeasFont;
        protected Font regularMeasFont;
        protected bool showLabelMenu = true;
        /// <summary>
        /// A scaleBy of 1 or NaN skips the value conversion in RetrieveData. timeScaleBy is used
        /// inside that conversion and by ScaledT.
        /// </summary>
        protected double scaleBy = 1;
        protected double zScaleBy = 1;
        protected double timeScaleBy = 1;
        /// <summary>
        /// Compares exactly, so setting the same value does nothing. A change repopulates at once
        /// only while the plot is Active; otherwise the value waits until OnVisibleChanged
        /// repopulates.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double ScaleBy
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return scaleBy; }
            set
            {
                if (value != scaleBy)
                {
                    scaleBy = value;
                    if (Active) Repopulate();
                }
            }
        }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double ZScaleBy
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return zScaleBy; }
            set
            {
                // Compares against double.Epsilon, the smallest positive double, so in practice
                // any difference at all counts as a change.
                if (Math.Abs(value - zScaleBy) > double.Epsilon)
                {
                    zScaleBy = value;
                    if (Active) Repopulate();
                }
            }
        }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double TimeScaleBy
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return timeScaleBy; }
            set
            {
                // Follows the same rule as ScaleBy: a change repopulates at once only while the
                // plot is Active.
                if (timeScaleBy != value)
                {
                    timeScaleBy = value;
                    if (Active) Repopulate();
                }
            }
        }
        protected string xTimeUnitLabel = "";
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string XTimeUnitLabel
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return xTimeUnitLabel; }
            set
            {
                if (xTimeUnitLabel != value)
                {
                    xTimeUnitLabel = value;
                    // The X title becomes "time (s)" for label "s", or plain "time" for an empty
                    // label. This happens only while the plot is Active and changeXTitle is set;
                    // otherwise only the field changes.
                    if (Active && changeXTitle)
                    {
                        AxisX.Title = xTimeUnitLabel != "" ? string.Format("time ({0})", xTimeUnitLabel) : "time";
                    }
                }
            }
        }
        protected string xDistanceUnitLabel = "";
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string XDistanceUnitLabel
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return xDistanceUnitLabel; }
            set
            {
                if (xDistanceUnitLabel != value)
                {
                    xDistanceUnitLabel = value;
                }
            }
        }
        /// <summary>
        /// Controls whether XTimeUnitLabel rewrites the X axis title.
        /// </summary>
        protected bool changeXTitle = true;
        /// <summary>
        /// Takes the chart's current font as the regular title font, creates the bold highlight
        /// font, and binds the data-link handler delegates that other plots subscribe to.
        /// </summary>
        public DataPlot()
        {
            this.regularMeasFont = this.chart.Font;
            this.highlightMeasFont = new Font("Arial", 9f, FontStyle.Bold);
            this.dataSelectionChangedHandler = new DataLinkEventHandler2(this.HandleDataSelectionChanged);
            this.dataUpdatedHandler = null;
            this.dataRemovedHandler = new DataLinkEventHandler(this.HandleObjectsRemoved);
        }

        /// <summary>
        /// Base disposal runs first. The selector menus are checked for null because the selectors
        /// only exist once InitMeasSelectors has run with a selection mode other than None.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // Bug#31118
                // Prevent memory leak resulting from dangling references to first-chart context menu
                // via Control.DisposeBuffers associating it with the currently-running Thread.
                SystemEventsLeakFixer.DisposeAndDetach(contextMenu);
                SystemEventsLeakFixer.DisposeAndDetach(assignLabelMenu);

                if (xMeasSelector != null)
                {
                    SystemEventsLeakFixer.DisposeAndDetach(xMeasSelector.ContextMenuStrip);
                }
                if (yMeasSelector != null)
                {
                    SystemEventsLeakFixer.DisposeAndDetach(yMeasSelector.ContextMenuStrip);
                }
            }
        }
        /// <summary>
        /// contextMenu opens on right-click. assignLabelMenu is rebuilt each time the context menu
        /// opens, and its Tag holds the item that is spliced into contextMenu.
        /// </summary>
        protected ContextMenuStrip assignLabelMenu = null;
        protected ContextMenuStrip contextMenu = null;

        /// <summary>
        /// Unless series are preserved, the group and mapping tables and the cached measure list
        /// are reset before the base clears the chart, so no ID-to-point mapping outlives its
        /// points. The chosen X and Y measures are kept.
        /// </summary>
        public override void Clear(bool preserveSeries, bool refresh)
        {
            if (!preserveSeries)
            {
                groups = new object[0];
                groupIds = new int[0];
                ids = new int[0][];
                ptOffsets = new int[0][];
                idOffsets = new int[0][];
                availableMeasures = null;
            }
            base.Clear(preserveSeries, refresh);
        }

        /// <summary>
        /// Series come only from Populate, because each series must have matching ids, ptOffsets
        /// and idOffsets rows. Adding or removing one directly would break that mapping, so all
        /// three methods throw.
        /// </summary>
        public override Series AddSeries(Array xData, Array yData, string name)
        {
            throw new NotSupportedException("Unable to incrementally generate DataPlot series - use Populate().");
        }

        public override Series AddSeries(IEnumerable xData, string xField, IEnumerable yData, string yFields, string name)
        {
            throw new NotSupportedException("Unable to incrementally generate DataPlot series - use Populate().");
        }

        public override Series RemoveSeries(string name)
        {
            throw new NotSupportedException("Unable to incrementally generate DataPlot series - use Populate().");
        }

        /// <summary>
        /// Uses the plot's current frame and scale factors. The groups argument is not used.
        /// </summary>
        protected virtual double[][] RetrieveData(Measure meas, object[] groups, int[][] ids)
        {
            return RetrieveData(meas, Z, T, ids, scaleBy, timeScaleBy);
        }

        // bug 30926 - added methods to find Measurement by name from the measure array
        public Measure GetXMeasureByName(string name)
        {
            // Searches the X measures in order by exact, case-sensitive name and returns the first
            // match, or null when none matches.
            foreach (Measure m in xMeasures)
            {
                if (m.Name == name)
                {
                    return m;
                }
            }
            return null;
        }

        /// <summary>
        /// Performs the same name search as GetXMeasureByName, over the Y measures.
        /// </summary>
        public Measure GetYMeasureByName(string name)
        {
            foreach (Measure m in yMeasures)
            {
                if (m.Name == name)
                {
                    return m;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns one row per group, aligned slot for slot with ids, so row i has ids[i].Length
        /// values. The values are then scaled by the measure's unit degree and, when
        /// Settings.HideExtremeValues is on, values of very large magnitude become NaN.
        /// PopulateSeries treats NaN as no point.
        /// </summary>
        public static double[][] RetrieveData(Measure meas, int z, int t, int[][] ids, double scaleBy, double timeScaleBy = 1)
        {
            double[][] yInfo = new double[ids.Length][];
            // For a series measure, each sample has its own array of values across frames, so each
            // sample is read separately.
            if (meas.IsSeries)
            {
                for (int i = 0; i < ids.Length; i++)
                {
                    yInfo[i] = new double[ids[i].Length];
                    for (int j = 0; j < yInfo[i].Length; j++)
                    {
                        ZTRange yRange;
                        double[] y = DataManager.Instance.GetSeries(meas.Name, ids[i][j], out yRange, null);
                        if (y != null)
                        {
                            // Without a range, the series is indexed by T alone; with one, the
                            // range turns Z and T into an offset. An offset outside the array,
                            // such as 12 for a 10-value series, gives NaN.
                            int yi = yRange == null ? t : yRange.GetOffset(z, t);
                            if (yi > -1 && yi < y.Length)
                            {
                                yInfo[i][j] = y[yi];
                            }
                            else
                            {
                                yInfo[i][j] = double.NaN;
                            }
                        }
                        else
                        {
                            yInfo[i][j] = double.NaN;
                        }
                    }
                }
            }
            else
            {
                // Plain measures are fetched for a whole group at once, with NaN as the value for
                // samples that have none.
                for (int i = 0; i < ids.Length; i++)
                {
                    yInfo[i] = DataManager.Instance.GetValues(meas.Name, ids[i], double.NaN);
                }
            }

            // Scaling is skipped for a factor of 1 or NaN, and also for measures whose degree is
            // empty.
            if (scaleBy != 1 && !double.IsNaN(scaleBy))
            {
                DegreeCombo degree = meas.Degree;
                if (!degree.IsEmpty)
                {
                    for (int i = 0; i < ids.Length; i++)
                    {
                        if (yInfo[i] != null)
                        {
                            for (int j = 0; j < yInfo[i].Length; j++)
                            {
                                yInfo[i][j] = ScaleConverter.Scale(yInfo[i][j], scaleBy, timeScaleBy, degree);
                            }
                        }
                    }
                }
            }

            // Any value whose magnitude reaches the bound below becomes NaN, so PopulateSeries
            // gives it no chart point.
            if (Settings.HideExtremeValues)
            {
                Double pos = 3.961408125713217e+28;
                Double neg = -pos;

                for (int i = 0; i < ids.Length; i++)
                {
                    if (yInfo[i] != null)
                    {
                        for (int j = 0; j < yInfo[i].Length; j++)
                        {
                            if (yInfo[i][j] >= pos || yInfo[i][j] <= neg)
                            {
                                yInfo[i][j] = double.NaN;
                            }
                        }
                    }
                }
            }

            return yInfo;
        }

        /// <summary>
        /// Rebuilds each series' points from the data and, in the same pass, rebuilds ptOffsets and
        /// idOffsets. A slot gets a point only when its Y value, and its X value if X data is
        /// given, are both non-NaN. Series passed in are reused with their points cleared; missing
        /// ones come from PrepSeries. For example, Y = {2, NaN, 5} gives points 0 and 1, ptOffsets
        /// {0, -1, 1} and idOffsets {0, 2}.
        /// </summary>
        protected virtual void PopulateSeries(double[][] xData, double[][] yData, Series[] series)
        {
            // Without Y data nothing is drawn, and the mapping tables keep whatever Clear left in
            // them.
            if (yData == null || yData.Length == 0)
            {
                return;
            }

            // Row counts must match the ids table set by Populate, which has one row per group.
            if (yData.Length != ids.Length)
            {
                throw new ArgumentException("data, ids length mismatch");
            }

            if (xData != null && xData.Length != yData.Length)
            {
                throw new ArgumentException("xData, yData length mismatch");
            }

            // A series array of the wrong length is discarded, and every series is then prepared
            // fresh by PrepSeries.
            if (series == null || series.Length != yData.Length)
            {
                series = new Series[yData.Length];
            }

            ptOffsets = new int[ids.Length][];
            idOffsets = new int[ids.Length][];
            bool seriesEmpty = true;

            for (int i = 0; i < series.Length; i++)
            {
                Series s = series[i];
                if (s == null)
                {
                    s = PrepSeries(i);
                }

                ptOffsets[i] = new int[ids[i].Length];

                List<int> idList = new List<int>(ids[i].Length);
                s.Points.Clear();

                // With X data, each point takes its X value as its position. Without it, points
                // are added by Y only.
                if (xData != null)
                {
                    for (int j = 0; j < xData[i].Length; j++)
                    {
                        if (!Double.IsNaN(xData[i][j]) &&
                            !Double.IsNaN(yData[i][j]))
                        {
                            ptOffsets[i][j] = s.Points.Count;
                            idList.Add(j);
                            s.Points.AddXY(xData[i][j], yData[i][j]);
                            seriesEmpty = false;
                        }
                        else
                        {
                            ptOffsets[i][j] = -1;
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < yData[i].Length; j++)
                    {
                        if (!Double.IsNaN(yData[i][j]))
                        {
                            ptOffsets[i][j] = s.Points.Count;
                            idList.Add((int)j);
                            s.Points.AddY((double)yData[i][j]);
                            seriesEmpty = false;
                        }
                        else
                        {
                            ptOffsets[i][j] = -1;
                        }
                    }
                }

                idOffsets[i] = idList.ToArray();
                // Every series is added to the chart, even one with no points, which keeps each
                // series index equal to its group index.
                Chart.Series.Add(s);
            }
            // If no group produced a single point, all series are removed again, leaving an empty
            // chart while ids still describes the groups.
            if (seriesEmpty)
            {
                chart.Series.Clear();
            }
        }

        public void Populate(int z, int t, int[][] samples, object[] groups, params Measure[] measures)
        {
            // Passes an empty series array, which PopulateSeries replaces, so every series is
            // prepared anew.
            Populate(z, t, samples, groups, new Series[0], measures);
        }

        public void Populate(int z, int t, int[][] samples, object[] groups, params Measure[][] measures)
        {
            Populate(z, t, samples, groups, null, measures);
        }

        /// <summary>
        /// Clears the plot, stores the frame, groups and sample rows, picks the X and Y measures,
        /// fetches and plots their data, restores the shared selection, and then lays out the axes
        /// and selectors. Any exception is logged and the plot is cleared again with a refresh, so
        /// a failure leaves an empty chart.
        /// </summary>
        public virtual void Populate(int z, int t, int[][] samples, object[] groups, Series[] series, params Measure[] measures)
        {
            Clear(false, false);

            try
            {
                lm = z;
                ln = t;

                this.groups = groups;
                this.groupIds = DataManager.Instance.GetSampleIDs(groups);
                this.ids = samples;
                // With no measures given, the choice comes from what the samples have. The
                // previous X measure is kept by name if it is still available, else the first is
                // used; Y falls back to index 1, clamped to the last. With {A, B, C} and no
                // earlier choice, X = A and Y = B; with only {A}, both become A.
                if (ArrayUtil.IsNullOrEmpty(measures))
                {
                    measures = GetMeasures();
                    if (ArrayUtil.IsNullOrEmpty(measures))
                    {
                        // Returns without plotting when the samples have no measures, so the plot
                        // stays cleared.
                        return;
                    }

                    if (xMeasurementSelection != MeasurementsAllowed.None)
                    {
                        int xindex = XMeasure == null ? 0 : Array.FindIndex(measures, m => { return m.Name.Equals(XMeasure.Name); });
                        if (xindex == -1)
                        {
                            xindex = 0;
                        }
                        if (xindex >= measures.Length)
                        {
                            xindex = 0;
                        }
                        xindex = Math.Min(xindex, measures.Length - 1);
                        XMeasure = measures[xindex];
                    }
                    if (yMeasurementSelection != MeasurementsAllowed.None)
                    {
                        int yindex = YMeasure == null ? 1 : Array.FindIndex(measures, m => { return m.Name.Equals(YMeasure.Name); });
                        if (yindex == -1)
                        {
                            yindex = 1;
                        }
                        yindex = Math.Min(yindex, measures.Length - 1);
                        YMeasure = measures[yindex];
                    }
                }
                else
                {
                    // Given measures are taken by position: the first goes to X, and Second()
                    // supplies Y.
                    if (xMeasurementSelection != MeasurementsAllowed.None)
                    {
                        XMeasure = measures.First();
                    }
                    if (yMeasurementSelection != MeasurementsAllowed.None)
                    {
                        YMeasure = measures.Second();
                    }
                }

                // A null X measure means only Y data is fetched, and its points are placed by Y
                // alone.
                PopulateSeries
                    (
                        XMeasure == null ? null : RetrieveData(XMeasure, groups, samples),
                        YMeasure == null ? null : RetrieveData(YMeasure, groups, samples),
                        series
                    );

                // Applies the data linker's shared selection to the new points without notifying.
                // Rebuilding a plot therefore does not send a selection event back to the others.
                if (DataLinkListeningEnabled)
                {
                    SetSelection(GetPoints(DataLinker.Instance.GetSelectedSamples()), true, false);
                }

                UpdateAxes();
                InitMeasSelectors();
                TryRefresh();
            }
            catch (System.Exception e)
            {
                Msg.Debug(e);
                Clear(false, true);
            }
        }

        /// <summary>
        /// Each row contributes only its first measure, so a Multiple selection comes down to one X
        /// and one Y measure on this path.
        /// </summary>
        public virtual void Populate(int z, int t, int[][] samples, object[] groups, Series[] series, params Measure[][] measures)
        {
            Populate(z, t, samples, groups, series, measures == null ? null : Array.ConvertAll(measures, delegate (Measure[] input)
            {
                return input.First();
            }));
        }

        /// <summary>
        /// Copies the current chart series so PopulateSeries clears and refills those Series
        /// objects, keeping the frame, groups and samples and changing only the measures.
        /// </summary>
        public virtual void Repopulate(Measure[] measures)
        {
            Series[] oldSeries = new Series[NumSeries];
            Chart.Series.CopyTo(oldSeries, 0);
            Populate(Z, T, ids, groups, oldSeries, measures);
        }

        public virtual void Repopulate(Measure[][] measures)
        {
            Series[] oldSeries = new Series[NumSeries];
            Chart.Series.CopyTo(oldSeries, 0);
            Populate(Z, T, ids, groups, oldSeries, measures);
        }

        /// <summary>
        /// Rebuilds with the current frame, samples and measures. SetZTCore, the scale setters and
        /// OnVisibleChanged use it to refresh values after a change.
        /// </summary>
        public override void Repopulate()
        {
            Series[] previousSeries = new Series[NumSeries];
            Chart.Series.CopyTo(previousSeries, 0);
            Populate(Z, T, ids, groups, previousSeries, xMeasures, yMeasures);
        }

        /// <summary>
        /// Swaps in new sample rows while keeping the groups, frame and measures.
        /// </summary>
        public void Repopulate(int[][] samples)
        {
            Series[] previousSeries = new Series[NumSeries];
            Chart.Series.CopyTo(previousSeries, 0);
            Populate(Z, T, samples, groups, previousSeries, xMeasures, yMeasures);
        }

        public int[] GetSamples(DataPointInfo point)
        {
            return GetSamples(new DataPointInfo[] { point });
        }

        public virtual int[][] GetSamplesByGroup(DataPointInfo point)
        {
            return GetSamplesByGroup(new DataPointInfo[] { point });
        }

        public virtual int[] GetSamples(IList points)
        {
            // With no chart series, no point can map to a sample, so the result is empty.
            if (NumSeries == 0)
            {
                return new int[0];
            }

            int[] rslt = new int[points.Count];
            // Keeps the input order. A point that does not map gives Int32.MinValue in its slot
            // instead of being dropped, so the output is as long as the input.
            for (int i = 0; i < points.Count; i++)
            {
                rslt[i] = GetSample((DataPointInfo)points[i]);
            }

            return rslt;
        }

        // sorted by group
        public virtual int[][] GetSamplesByGroup(IList points)
        {
            // The result has one row per group in ids. Each point goes into the row of its series
            // index, and points whose series index falls outside the groups are ignored. Within a
            // row, samples keep the order in which the points were given.
            List<int>[] idsByGroup = new List<int>[ids.Length];
            for (int i = 0; i < idsByGroup.Length; ++i)
            {
                idsByGroup[i] = new List<int>(ids[i].Length);
            }

            for (int i = 0; i < points.Count; ++i)
            {
                DataPointInfo point = (DataPointInfo)points[i];
                if (point.SeriesIndex >= 0 && point.SeriesIndex < idsByGroup.Length)
                {
                    idsByGroup[point.SeriesIndex].Add(GetSample(point));
                }
            }

            int[][] rslt = new int[idsByGroup.Length][];
            for (int i = 0; i < rslt.Length; ++i)
            {
                rslt[i] = idsByGroup[i].ToArray();
            }

            return rslt;
        }

        public virtual int GetSample(DataPointInfo point)
        {
            // A two-step lookup: the point index goes through idOffsets to the slot in the group,
            // then ids gives the sample. For point 1 of series 0, with idOffsets[0] = {0, 2} and
            // ids[0] = {7, 8, 9}, the slot is 2 and the sample is 9. Out-of-range series or point
            // indices give Int32.MinValue.
            int grp = point.SeriesIndex;
            int i = point.Index;
            if (grp < 0 || grp >= ids.Length || i < 0 || i >= idOffsets[grp].Length)
            {
                return Int32.MinValue;
            }

            i = idOffsets[grp][i];

            return ids[grp][i];
        }

        public virtual DataPointInfo[] GetPoints(IList<int> samples)
        {
            // Finds the chart point for each requested sample and returns the points in request
            // order, with unmatched samples dropped.
            if (IsEmpty)
            {
                return new DataPointInfo[0];
            }

            DataPointInfo[] points = new DataPointInfo[samples.Count];

            int count = 0;
            // Groups and slots are scanned from the end, and a request already matched is not
            // matched again. When one ID appears in several groups, the point in the highest group
            // wins. The outer condition and the inner break both stop the scan once every request
            // has a point.
            for (int grp = NumSeries - 1; grp >= 0 && count < points.Length; --grp)
            {
                for (int i = ids[grp].Length - 1; i >= 0; --i)
                {
                    if (ptOffsets[grp][i] == -1)
                    {
                        continue;
                    }

                    // IndexOf finds only the first position of an ID, so a duplicate ID in the
                    // request leaves its later positions unfilled, and those are dropped below.
                    int si = samples.IndexOf(ids[grp][i]);
                    // Unfilled positions hold default values whose Chart is null, which marks them
                    // as still open.
                    if (si == -1 || points[si].Chart != null)
                    {
                        continue;
                    }

                    points[si] = new DataPointInfo(Chart, grp, ptOffsets[grp][i]);
                    if (++count == points.Length)
                    {
                        break;
                    }
                }
            }

            // When some samples had no point, the filled positions are packed into a shorter array
            // that keeps the request order.
            if (count < samples.Count)
            {
                DataPointInfo[] rslt = new DataPointInfo[count];
                count = 0;
                for (int i = 0; i < points.Length; ++i)
                {
                    if (points[i].Chart != null)
                    {
                        rslt[count++] = points[i];
                    }
                }

                return rslt;
            }
            else
            {
                return points;
            }
        }

        public override void SetSelection(DataPointInfo[] points, bool selected)
        {
            // The public overload always notifies linked views.
            SetSelection(points, selected, true);
        }

        /// <summary>
        /// With notify, selecting raises an event that lists the points' samples as added, and
        /// deselecting lists them as removed. Without notify the change stays local; this is how
        /// Populate and HandleDataSelectionChanged apply others' selections without echoing them
        /// back.
        /// </summary>
        internal virtual void SetSelection(DataPointInfo[] points, bool selected, bool notify)
        {
            if (!AllowSelection)
            {
                return;
            }

            if (notify)
            {
                // This local shadows the ids field; it holds the samples of the given points, with
                // Int32.MinValue for any point that does not map.
                int[] ids = GetSamples(points);
                base.SetSelection(points, selected);
                if (selected)
                {
                    OnDataSelectionChanged(ids, new int[0]);
                }
                else
                {
                    OnDataSelectionChanged(new int[0], ids);
                }
            }
            else
            {
                base.SetSelection(points, selected);
            }
        }

        public override void ClearSelection()
        {
            // Records the selected samples first, because they are gone after the deselect. It
            // deselects without the per-call event, then sends one event listing all the previous
            // samples as removed. With nothing selected, OnDataSelectionChanged suppresses that
            // event because both lists are empty.
            int[] prev = SelectedSamples;
            SetSelection(SelectedPoints, false, false);
            OnDataSelectionChanged(new int[0], prev);
        }

        public void Remove(int sample)
        {
            Remove(new int[] { sample });
        }

        public override void Remove(DataPointInfo[] points)
        {
            // Converts the points to sample IDs first, so removal drops every slot that carries
            // those IDs.
            Remove(GetSamples(points));
        }

        public void Remove(int[] samples)
        {
            // Rebuilds the tables without the samples first, then tells linked views which samples
            // went.
            remove(samples);
            OnDataRemoved(samples);
        }

        public virtual void Remove(IList<int> samples)
        {
            remove(samples);
            // Any list is accepted; one that is not already an array is copied into an array for
            // the event arguments.
            if (samples is int[])
            {
                OnDataRemoved((int[])samples);
            }
            else
            {
                int[] s = new int[samples.Count];
                samples.CopyTo(s, 0);
                OnDataRemoved(s);
            }
        }

        /// <summary>
        /// For each series, this copies the points out, clears the series, and adds back only the
        /// points of samples being kept, in their original order. The three tables are rebuilt in
        /// the same pass, so point indices stay contiguous, and slots without a point stay at -1.
        /// For example, ids[0] = {7, 8, 9} with ptOffsets[0] = {0, -1, 1}, after removing 7, gives
        /// ids {8, 9}, ptOffsets {-1, 0} and idOffsets {1}.
        /// </summary>
        protected virtual void remove(IList<int> samples)
        {
            int numSeries = NumSeries;
            int[][] newIds = new int[numSeries][];
            int[][] newPtOffsets = new int[numSeries][];
            int[][] newIdOffsets = new int[numSeries][];
            List<int> idList = new List<int>();
            List<int> ptList = new List<int>();
            List<int> idOffsetList = new List<int>();

            for (int grp = 0; grp < numSeries; grp++)
            {
                idList.Clear();
                ptList.Clear();
                idOffsetList.Clear();

                Series series = Chart.Series[grp];
                DataPoint[] pointsInSeries = new DataPoint[series.Points.Count];
                series.Points.CopyTo(pointsInSeries, 0);
                series.Points.Clear();

                for (int i = 0; i < ids[grp].Length; i++)
                {
                    if (samples.IndexOf(ids[grp][i]) != -1)
                    {
                        continue;
                    }

                    idList.Add(ids[grp][i]);
                    int oldPoint = ptOffsets[grp][i];
                    if (oldPoint == -1)
                    {
                        ptList.Add(-1);
                        continue;
                    }

                    // The new point index is the series' current count, since kept points are
                    // re-added one by one; idOffsets records the slot the point was kept at.
                    ptList.Add(series.Points.Count);
                    idOffsetList.Add(idList.Count - 1);
                    series.Points.Add(pointsInSeries[oldPoint]);
                }

                newIds[grp] = idList.ToArray();
                newPtOffsets[grp] = ptList.ToArray();
                newIdOffsets[grp] = idOffsetList.ToArray();
            }

            ids = newIds;
            ptOffsets = newPtOffsets;
            idOffsets = newIdOffsets;
        }

        /// <summary>
        /// Raises the event only when broadcasting is on, at least one list is non-empty, and
        /// someone has subscribed. The lists are passed through as given.
        /// </summary>
        protected virtual void OnDataSelectionChanged(IList<int> added, IList<int> old)
        {
            if (dataLinkBroadcastingEnabled)
            {
                if (added.Count > 0 || old.Count > 0)
                {
                    if (DataSelectionChanged != null)
                    {
                        DataSelectionChanged(this, new DataLinkEventArgs2(added, old));
                    }
                }
            }
        }

        /// <summary>
        /// A null or empty ID array raises nothing.
        /// </summary>
        protected virtual void OnDataRemoved(int[] ids)
        {
            if (dataLinkBroadcastingEnabled)
            {
                if (DataRemoved != null && ids != null && ids.Length > 0)
                {
                    DataRemoved(this, new DataLinkEventArgs(ids));
                }
            }
        }

        /// <summary>
        /// Supplies the text shown for a measure on the axis titles and in the selector menus;
        /// subclasses can override it.
        /// </summary>
        protected virtual string GetDisplayName(Measure measure)
        {
            return GetDisplayNameDefault(measure);
        }

        /// <summary>
        /// Provides generic menu creation.
        /// </summary>
        /// <param name="selFormatter">Function of arguments "int index, string text" where index is the index of the
        /// menu being checked or -1 for no check, and text is the default text produced; returns formatted text</param>
        public virtual ContextMenuStrip MakeMeasureMenu(Measure[] selected, Func<int, string, string> selFormatter, EventHandler handler, bool closeAfterClick, bool checkMeasurements = true)
        {
            // Lists the measures cached in availableMeasures, which InitMeasSelectors fills before
            // it builds the menus.
            return MakeMeasureMenuDefault(availableMeasures, GetDisplayName, selected, selFormatter, handler, closeAfterClick, checkMeasurements);
        }

        public static string GetDisplayNameDefault(Measure measure)
        {
            // Static measures get " (Static)" appended, so a static measure named Area shows as
            // "Area (Static)".
            if (measure != null && measure.IsStat)
            {
                return measure.Name + " (Static)";
            }

            return measure.Name;
        }

        /// <summary>
        /// Provides generic menu creation.
        /// </summary>
        public static ContextMenuStrip MakeMeasureMenuDefault(Measure[] inputMeasures, Func<Measure, String> nameFormatter, Measure[] selected, Func<int, String, String> selFormatter, EventHandler handler, bool closeAfterClick, bool checkMeasurements)
        {
            // Creates one item per input measure, in input order. Each item is named after its
            // measure and tagged with it, so the click handlers can recover the measure from the
            // Tag.
            ToolStripMenuItem[] menu = new ToolStripMenuItem[inputMeasures.Length];
            int numLeftToFind = selected.Length;
            // Selection is matched by name, not by object, so a measure from a newer list is still
            // checked when an equal-named measure was selected.
            string[] selectedNames = selected.Select(meas => { return meas.Name; }).ToArray();
            for (int i = 0; i < inputMeasures.Length; i++)
            {
                string text = nameFormatter != null ? nameFormatter(inputMeasures[i]) : inputMeasures[i].Name;
                // Ampersands are doubled so the menu shows them as text instead of treating them
                // as access-key markers.
                ToolStripMenuItem item = new ToolStripMenuItem(text.Replace("&", "&&"), null, handler, inputMeasures[i].Name);
                item.Tag = inputMeasures[i];
                // The search stops once every selected name has been found. checkMeasurements only
                // controls the check mark; the formatter still runs for matched items.
                if (numLeftToFind > 0)
                {
                    int selIndex = Array.IndexOf(selectedNames, inputMeasures[i].Name);
                    if (selIndex != -1)
                    {
                        item.Checked = checkMeasurements;
                        numLeftToFind--;
                        if (selFormatter != null)
                        {
                            item.Text = selFormatter(selIndex, item.Text);
                        }
                    }
                }
                menu[i] = item;
            }

            ContextMenuStrip contextMenuStrip = new ContextMenuStrip();
            contextMenuStrip.Items.AddRange(menu);
            return contextMenuStrip;
        }

        protected virtual Measure[] GetMeasures()
        {
            // Asks the data manager for the measures available on all current samples and sorts
            // them by Measure's own ordering.
            Measure[] measures = DataManager.Instance.GetMeasuresFromIDs(ids.Flatten());
            Array.Sort(measures);

            // When enabled, the placeholder measure is put first. This shifts every real measure
            // up one index, which changes which measure the default index 1 in Populate and
            // InitMeasSelectors picks for Y.
            if (includeNoneMeasurment)
            {
                Measure[] arr = new Measure[measures.Length + 1];
                Array.Copy(measures, 0, arr, 1, measures.Length);
                arr[0] = new Measure(MEASURE_NONE);
                measures = arr;
            }

            return measures;
        }

        /// <summary>
        /// allowDeselectAllMeasurements lets a single-selection menu uncheck its checked item.
        /// includeNoneMeasurment adds the placeholder in GetMeasures.
        /// </summary>
        protected bool allowDeselectAllMeasurements = false;
        protected bool includeNoneMeasurment = false;
        protected MeasurementsAllowed xMeasurementSelection;
        protected MeasurementsAllowed yMeasurementSelection;
        protected Measure[] xMeasures;
        protected Measure[] yMeasures;
        /// <summary>
        /// Label controls placed over the axis titles. A new one is created for each axis on every
        /// InitMeasSelectors call.
        /// </summary>
        protected CustomSelectLabel xMeasSelector;
        protected CustomSelectLabel yMeasSelector;
        /// <summary>
        /// The last measure list shown in the menus. UpdateMeasSelectors compares it with a fresh
        /// list to decide whether to rebuild, and Clear resets it.
        /// </summary>
        protected Measure[] availableMeasures;

        public virtual bool InitMeasSelectors()
        {
            // Returns false without any change when both modes are None or no measures exist.
            // Otherwise layout is suspended while the labels are built, so everything is laid out
            // once at the end.
            if (xMeasurementSelection == MeasurementsAllowed.None && yMeasurementSelection == MeasurementsAllowed.None)
            {
                return false;
            }

            availableMeasures = GetMeasures();
            if (availableMeasures == null || availableMeasures.Length == 0)
            {
                return false;
            }

            this.SuspendLayout();

            bool hasXSelection = xMeasurementSelection != MeasurementsAllowed.None;
            bool checkXMeasure = true;
            if (hasXSelection)
            {
                // The current X measure is matched by name in the fresh list. If it is no longer
                // there, the first measure is used and its menu item is left unchecked.
                int xindex = XMeasure == null ? 0 : Array.FindIndex(availableMeasures, m => { return m.Name.Equals(XMeasure.Name); });
                if (xindex == -1)
                {
                    XMeasure = availableMeasures[0];
                    checkXMeasure = false;
                }
                else
                {
                    XMeasure = availableMeasures[xindex];
                }
                // Each call makes new labels; the previous ones stay as child controls until
                // CleanupMeasSelectors removes them below.
                xMeasSelector = new CustomSelectLabel(MakeMeasureMenu(xMeasures, null, new EventHandler(HandleXMeasSelection), false, checkXMeasure));
                xMeasSelector.Parent = this;
                xMeasSelector.SendToBack();
                setAxisTitle(AxisX, GetDisplayName(XMeasure), true);
            }

            if (yMeasurementSelection != MeasurementsAllowed.None)
            {
                // If the Y measure is gone, Y falls back to index 1 when X also has a selector and
                // to index 0 otherwise, clamped to the list. With measures {A} and an X selector,
                // Y becomes A.
                int yindex = YMeasure == null ? 1 : Array.FindIndex(availableMeasures, m => { return m.Name.Equals(YMeasure.Name); });
                if (yindex == -1)
                {
                    YMeasure = availableMeasures[Math.Min(hasXSelection ? 1 : 0, availableMeasures.Length - 1)];
                }
                else
                {
                    YMeasure = availableMeasures[Math.Min(yindex, availableMeasures.Length - 1)];
                }
                yMeasSelector = new CustomSelectLabel(MakeMeasureMenu(yMeasures, null, new EventHandler(HandleYMeasSelection), false));
                yMeasSelector.Parent = this;
                yMeasSelector.SendToBack();
                setAxisTitle(AxisY, GetDisplayName(YMeasure), true);
            }


            // Removes and disposes every other selector label except one whose menu is still open,
            // so a menu on screen does not disappear under the pointer.
            this.CleanupMeasSelectors(xMeasSelector, yMeasSelector);

            UpdateMeasSelectorLayout();
            this.ResumeLayout(true);
            return true;
        }

        protected void CleanupMeasSelectors(params Control[] exclude)
        {
            // Removals are collected first and done after the loop, because Controls must not
            // change while it is being enumerated.
            List<Control> controlsToRemove = new List<Control>();
            foreach (Control control in this.Controls)
            {
                if (control is CustomSelectLabel && Array.IndexOf(exclude, control) == -1)
                {
                    if (control.ContextMenuStrip == null || !control.ContextMenuStrip.Visible)
                    {
                        controlsToRemove.Add(control);
                    }
                }
            }
            foreach (Control control in controlsToRemove)
            {
                this.Controls.Remove(control);
                control.Dispose();
            }
        }

        protected void setAxisTitle(Axis axis, string title, bool wrap, bool appendAbbrv = true)
        {
            // With wrap on, a non-empty title, and an active recognition frame that has a field of
            // view, the title is passed through the calibration formatter for that field of view
            // (unless appendAbbrv is false). It is then broken into lines that fit the plot height
            // less 10 pixels. Otherwise the title is set as given, with null becoming an empty
            // string.
            RecognitionFrame frame = MainForm.Instance.ActiveRecognitionFrame;
            if (wrap && !String.IsNullOrEmpty(title) && frame != null && frame.ActiveFov != null)
            {
                if (appendAbbrv)
                {
                    title = GlobalOperations.FormatMeasurementNamesWithCalibration(frame.ActiveFov, title, frame.ActiveFov.BaseRes, true);
                }
                axis.Title = String.Join("\n", this.wrapText(title, this.regularMeasFont.SizeInPoints, this.ChartPlotBounds.Height - 10));
            }
            else
            {
                axis.Title = title ?? "";
            }
        }

        /// <summary>
        /// Wraps greedily by estimated width: each word is taken together with the delimiter that
        /// followed it and counted at charWidth per character, and it starts a new line when it
        /// does not fit the remaining width. Text with no delimiter comes back as one line, and
        /// null gives null.
        /// </summary>
        protected string[] wrapText(string text, float charWidth, int maxWidth)
        {
            if (text == null)
            {
                return null;
            }
            string delims = " -_#:.,";
            string[] words = text.Split(delims.ToCharArray());
            if (words.Length <= 1)
            {
                return new string[]
                {
                text
                };
            }
            List<string> list = new List<string>();
            string line = "";
            int remainingWidth = maxWidth;
            int position = 0;
            for (int index = 0; index < words.Length; ++index)
            {
                string word = words[index];
                // The fit test counts a trailing non-space delimiter but not a trailing space; the
                // amount deducted afterwards counts every appended character. With charWidth 10
                // and maxWidth 100, "Mean Intensity Value" wraps into "Mean", "Intensity" and
                // "Value".
                float wordWidth = (float)word.Length * charWidth;
                position += word.Length;
                if (position < text.Length)
                {
                    word += text[position].ToString();
                    if (text[position] != ' ')
                    {
                        wordWidth += 1f * charWidth;
                    }
                    ++position;
                }
                if (word.Length != 0)
                {
                    if (remainingWidth < (int)Math.Round(wordWidth))
                    {
                        // Completed lines are trimmed, which drops the trailing space each word
                        // carried; the last line is added untrimmed.
                        list.Add(line.Trim());
                        line = "";
                        remainingWidth = maxWidth;
                    }
                    line += word;
                    wordWidth = (float)word.Length * charWidth;
                    remainingWidth -= (int)Math.Round(wordWidth);
                }
            }
            if (line.Length > 0)
            {
                list.Add(line);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Centres each selector label on its axis at 1.5 times the auto-sized width of its title.
        /// The X label goes below the plot area and spans to the control's bottom edge; the Y label
        /// goes left of the plot and spans from the left edge. For a label width of 80 and a plot
        /// at X 50 with width 400, the X label is 120 wide and starts at 190.
        /// </summary>
        protected virtual Rectangle UpdateMeasSelectorLayout()
        {
            this.SuspendLayout();

            // add space for a menu function
            Rectangle pb = ChartPlotBounds;

            if (xMeasSelector != null)
            {
                if (AxisX.Enabled == AxisEnabled.True)
                {
                    xMeasSelector.Font = regularMeasFont;
                    xMeasSelector.Text = AxisX.Title;
                    xMeasSelector.AutoSize = true;
                    // Turning AutoSize on measures the text; it is then switched off so SetBounds
                    // can impose the widened size.
                    int length = (int)(1.5f * xMeasSelector.Width);
                    xMeasSelector.AutoSize = false;
                    // When zooming is on for the axis, the label moves 5 pixels further from the
                    // plot.
                    xMeasSelector.SetBounds(pb.X + pb.Width / 2 - length / 2, pb.Y + pb.Height + (ZoomingX ? 5 : 0), length, this.Height - (pb.Y + pb.Height));
                }
                else
                {
                    // For a disabled axis, the title is blanked and the label's corner is placed
                    // at the control's bottom-right, outside the visible area.
                    AxisX.Title = "";
                    xMeasSelector.Location = new Point(this.Width, this.Height);
                }
            }

            if (yMeasSelector != null)
            {
                if (AxisY.Enabled == AxisEnabled.True)
                {
                    yMeasSelector.Font = regularMeasFont;
                    yMeasSelector.AutoSize = true;

                    yMeasSelector.Text = area.AxisY.Title;
                    int length = (int)(1.5f * yMeasSelector.Width);
                    yMeasSelector.AutoSize = false;
                    yMeasSelector.SetBounds(0, pb.Y + pb.Height / 2 - length / 2, pb.X - (ZoomingY ? 5 : 0), length);
                }
                else
                {
                    AxisY.Title = "";
                    yMeasSelector.Location = new Point(this.Width, this.Height);
                }
            }

            this.ResumeLayout(true);
            return pb;
        }

        protected virtual void Highlight(Axis axis, bool highlight)
        {
            // The title changes only when its colour differs from the target, so repeated mouse
            // moves do not refresh the chart each time.
            if (highlight)
            {
                if (!axis.TitleColor.Equals(highlightMeasColor))
                {
                    axis.TitleColor = highlightMeasColor;
                    axis.TitleFont = highlightMeasFont;
                    TryRefresh();
                }
            }
            else if (!axis.TitleColor.Equals(Color.Black))
            {
                axis.TitleColor = Color.Black;
                axis.TitleFont = regularMeasFont;
                TryRefresh();
            }
        }

        protected virtual ContextMenuStrip GetActiveMenu()
        {
            // Menus are checked in the order X selector, Y selector, label menu, context menu, and
            // the first open one is returned. OnChartMouseUp ignores clicks while any of them is
            // open.
            if (xMeasSelector != null && xMeasSelector.IsMenuActive)
            {
                return xMeasSelector.ContextMenuStrip;
            }
            else if (yMeasSelector != null && yMeasSelector.IsMenuActive)
            {
                return yMeasSelector.ContextMenuStrip;
            }
            else if (assignLabelMenu != null && assignLabelMenu.Visible)
            {
                return assignLabelMenu;
            }
            else if (contextMenu != null && contextMenu.Visible)
            {
                return contextMenu;
            }
            return null;
        }

        /// <summary>
        /// Shows our general context menu.
        /// </summary>
        protected virtual ContextMenuStrip ShowContextMenu(Point loc)
        {
            // Returns null when there is no context menu. Otherwise it opens above and to the left
            // of the click point.
            if (contextMenu != null)
            {
                // When Settings.IsSupportLicensed is true, the label submenu is rebuilt from the
                // current selection every time. The old item, kept in the old menu's Tag, is taken
                // out first so the context menu never holds two copies.
                if (Settings.IsSupportLicensed)
                {
                    // recreate the label assignment menu to ensure it's running off the newest label data
                    if (this.assignLabelMenu != null)
                    {
                        var presAssignMenu = this.assignLabelMenu.Tag as ToolStripItem;
                        this.contextMenu.Items.Remove(presAssignMenu);
                    }

                    this.InitializeAssignLabelMenu();

                    if (this.assignLabelMenu != null)
                    {
                        this.contextMenu.Items.Add(this.assignLabelMenu.Tag as ToolStripItem);
                    }
                }
                contextMenu.Show(this.Chart, loc, ToolStripDropDownDirection.AboveLeft);
                return contextMenu;
            }
            return null;
        }

        /// <summary>
        /// Creates or recreates the label assignment menu so that it has the latest current available measures.
        /// </summary>
        protected void InitializeAssignLabelMenu()
        {
            // not sure if we need to call dispose here, since the InitializeContextMenu should
            // never be called from within an event handler of the actual menu being disposed
            if (assignLabelMenu != null)
            {
                SystemEventsLeakFixer.DisposeAndDetach(assignLabelMenu);
                assignLabelMenu = null;
            }

            // With nothing selected no menu is built, and assignLabelMenu stays null, so
            // ShowContextMenu adds no label item.
            int[] sel = SelectedSamples;
            if (sel.Length < 1)       // no sense if we don't have anything
            {
                return;
            }

            // sharedLabels collects label choices only while no selected sample has a template;
            // the first sample with one sets it to null for good. All samples with a template must
            // share the same one, or no menu is built. selSharedLabels ends as the label common to
            // every labelled sample, or null when they differ.
            SortedDictionary<String, ObjectLabel> sharedLabels = new SortedDictionary<string, ObjectLabel>();
            LabelTemplate template = null;
            LabelTemplate tmp;
            ObjectLabel selSharedLabels = null;
            ObjectLabel label;
            foreach (var id in sel)
            {
                label = DataManager.Instance.GetObjectLabel(id, out tmp);
                if (tmp != null)
                {
                    sharedLabels = null;
                    if (template == null)
                    {
                        template = tmp;
                    }
                    else if (!tmp.Equals(template))
                    {
                        return;
                    }
                }

                if (label != null)
                {
                    if (sharedLabels != null)
                    {
                        sharedLabels[label.Name] = label;
                    }

                    if (selSharedLabels == null)
                    {
                        selSharedLabels = label;
                    }
                    else if (!label.Equals(selSharedLabels))
                    {
                        selSharedLabels = null;
                        break;
                    }
                }
            }

            // Without a template, every label known to the data manager is added to the labels
            // found on the selection, keyed and so sorted by name.
            if (sharedLabels != null)
            {
                string[] labelNames = DataManager.Instance.GetLabelNames();
                foreach (string labelName in labelNames)
                {
                    sharedLabels[labelName] = DataManager.Instance.AcquireLabel(labelName);
                }
            }

            ToolStripMenuItem item = new ToolStripMenuItem("Assign Label");
            ToolStripMenuItem none = new ToolStripMenuItem(MEASURE_NONE, null, new EventHandler(HandleAssignLabelMenuItemClick));
            // The None item is checked when the selection has no single common label.
            if (selSharedLabels == null)
            {
                none.Checked = true;
            }
            item.DropDownItems.Add(none);

            IEnumerable labels = null;
            // A non-empty template decides the list; otherwise the collected labels are used in
            // name order.
            if (template != null && template.Count > 0)
            {
                labels = template.Labels;
            }
            else if (!CollUtil.IsNullOrEmpty(sharedLabels))
            {
                labels = (sharedLabels as SortedDictionary<string, ObjectLabel>).Values;
            }

            if (labels != null)
            {
                foreach (ObjectLabel objectLabel in labels)
                {
                    // Labels named like the None item, ignoring case, are skipped, so that choice
                    // appears only once.
                    if (objectLabel.Name.ToUpper() == MEASURE_NONE.ToUpper())
                    {
                        continue;
                    }

                    ToolStripMenuItem labelItem = new ToolStripMenuItem(objectLabel.Name, null, new EventHandler(HandleAssignLabelMenuItemClick))
                    {
                        Tag = objectLabel
                    };
                    if (objectLabel.Equals(selSharedLabels))
                    {
                        labelItem.Checked = true;
                    }
                    item.DropDownItems.Add(labelItem);
                }
            }

            // The menu itself is kept for disposal and for open-state checks, while its Tag holds
            // the Assign Label item that ShowContextMenu inserts into the context menu.
            assignLabelMenu = new ContextMenuStrip();
            assignLabelMenu.Items.Add(item);

            // this is needed until we do 3.2.3 for synthetic gui updates, since previous model of assigning a contextmenu strip
            // to our general chart context strip will fail here
            assignLabelMenu.Tag = item;
        }

        /// <summary>
        /// Shows whichever measure selector the specified point is over.
        /// </summary>
        protected virtual ContextMenuStrip ShowMeasSelector(Point loc)
        {
            // A selector opens only when its mode allows a choice (neither None nor Fixed) and the
            // point lies inside its label; X is tried first. The measure list is refreshed before
            // showing, and the axis title is highlighted while the menu is open.
            if (xMeasSelector != null && xMeasurementSelection != MeasurementsAllowed.None && xMeasurementSelection != MeasurementsAllowed.Fixed)
            {
                Rectangle r = xMeasSelector.Bounds;
                if (r.Contains(loc))
                {
                    this.UpdateMeasSelectors();

                    Highlight(AxisX, true);
                    return xMeasSelector.ShowMenu(loc);
                }
            }
            if (yMeasSelector != null && yMeasurementSelection != MeasurementsAllowed.None && yMeasurementSelection != MeasurementsAllowed.Fixed)
            {
                if (yMeasSelector.Bounds.Contains(loc))
                {
                    this.UpdateMeasSelectors();

                    Highlight(AxisY, true);
                    return yMeasSelector.ShowMenu(loc);
                }
            }
            return null;
        }

        protected void UpdateMeasSelectors()
        {
            // Rebuilds the selectors only when SequenceComparer finds the fresh list different
            // from the cached one. InitMeasSelectors then fetches the list again itself.
            Measure[] measures = this.GetMeasures();
            int comparisonResult = new SequenceComparer().Compare(this.availableMeasures, measures);
            if (comparisonResult != 0)
            {
                this.availableMeasures = measures;
                this.InitMeasSelectors();
            }
        }

        public virtual void Sync(FrameDims dims, SeekContext context)
        {
            // Only a seek context of 0 is applied; any other context is ignored.
            if (context != 0)
            {
                return;
            }

            // The guide's frame is applied through SetZTCore rather than SetZT, so the update is
            // not handed back to the guide.
            SetZTCore(guide.Z, guide.T);
        }

        public void SetZT(int z, int t)
        {
            // With a guide, the request goes to it with this plot as the source; without one, the
            // frame is applied here directly.
            if (guide != null)
            {
                guide.Set(z, t, this);
            }
            else
            {
                SetZTCore(z, t);
            }
        }

        protected virtual bool SetZTCore(int z, int t)
        {
            // A negative value means keep the current index for that axis.
            if (z < 0)
            {
                z = lm;
            }

            if (t < 0)
            {
                t = ln;
            }

            // While hidden, the frame is only stored, with no repopulate and no change to prevZ or
            // prevT, and false is returned. OnVisibleChanged rebuilds once the plot shows again.
            if (!Visible)
            {
                lm = z;
                ln = t;
                return false;
            }

            // prevT and prevZ record the replaced values, and a single Repopulate covers both
            // axes. For example, at Z 2 and T 5, calling with (-1, 6) keeps Z at 2, sets prevT to
            // 5 and repopulates.
            bool changed = false;
            if (t != ln)
            {     // check time changes
                prevT = ln;
                ln = t;
                changed = true;
            }

            if (z != lm)
            {  // check Z changes
                prevZ = lm;
                lm = z;
                changed = true;
            }

            if (changed)
            {
                Repopulate();
            }

            return changed;
        }

        protected void HandleAssignLabelMenuItemClick(object sender, EventArgs e)
        {
            // The None item has no Tag, so choosing it assigns a null label.
            ObjectLabel label = (sender as ToolStripMenuItem).Tag as ObjectLabel;

            // Applies the label to every selected sample through the label manager of its
            // feature's field; samples without a feature or a manager are skipped.
            foreach (int id in this.SelectedSamples)
            {
                Feature feature = DataManager.Instance.GetObject(id);
                if (feature != null)
                {
                    ObjectLabelManager manager = DataManager.Instance.GetLabelManager(feature.Field);
                    if (manager != null)
                    {
                        manager.Assign(feature, label);
                    }
                }
            }
        }

        protected virtual void HandleDataSelectionChanged(object sender, DataLinkEventArgs2 e)
        {
            // Events raised by this plot itself are ignored. Another plot's change is applied
            // without re-broadcasting, additions first and then removals, followed by one refresh.
            if (!dataLinkListeningEnabled || this == sender)
            {
                return;
            }

            SetSelection(GetPoints(e.AddedDataIDs), true, false);
            SetSelection(GetPoints(e.RemovedDataIDs), false, false);

            TryRefresh();
        }

        protected virtual void HandleObjectsRemoved(object sender, DataLinkEventArgs e)
        {
            // Drops the removed samples from this plot's tables and points without raising
            // DataRemoved, so a removal does not bounce from plot to plot.
            if (!dataLinkListeningEnabled || this == sender)
            {
                return;
            }

            remove(e.DataIDs);
        }

        /// <summary>
        /// Displays the measure selectors' menus or the context menu.
        /// </summary>
        protected override bool OnChartMouseUp(ChartMouseEventArgs e)
        {
            // Clicks are ignored while any of the plot's menus is open, and the base handler gets
            // the first chance. The result says whether a menu was shown.
            if (this.GetActiveMenu() != null)
            {
                return false;
            }

            if (base.OnChartMouseUp(e))
            {
                return true;
            }

            Point loc = e.Location;
            // With no modifier keys held, a left click opens the measure selector under the
            // pointer. A right click on an unselected point selects it first, so the context menu
            // acts on that point.
            if (ModifierKeys == Keys.None)
            {
                if (e.Button == MouseButtons.Left)
                {
                    return ShowMeasSelector(loc) != null;
                }
                else if (e.Button == MouseButtons.Right)
                {
                    if (allowUserSelection)
                    {
                        // hit.Object is null when no point lies under the cursor; in that case the
                        // selection is left as it is.
                        HitTestResult hit = Chart.HitTest(e.X, e.Y, ChartElementType.DataPoint);
                        DataPointInfo point = new DataPointInfo(Chart, hit.Series, hit.PointIndex);
                        if (hit.Object != null && !IsSelected(point))
                        {
                            performSelectAction(new DataPointInfo[] { point });
                        }
                    }

                    return ShowContextMenu(loc) != null;
                }

            }
            return false;
        }

        /// <summary>
        /// Highlights measure selectors.
        /// </summary>
        protected override void OnChartMouseMove(ChartMouseEventArgs e)
        {
            base.OnChartMouseMove(e);

            // isChartNaked is true only when no mouse button and no modifier key is held. A title
            // is highlighted only while the pointer is inside its selector, and un-highlighted
            // otherwise.
            bool isChartNaked = e.Button == 0 && Control.ModifierKeys == Keys.None;
            if (xMeasSelector != null)
            {
                Highlight(AxisX, isChartNaked && xMeasSelector.Bounds.Contains(e.X, e.Y));
            }
            if (yMeasSelector != null)
            {
                Highlight(AxisY, isChartNaked && yMeasSelector.Bounds.Contains(e.X, e.Y));
            }
        }

        /// <summary>
        /// Removes measure selector highlight if no context menus are active.
        /// </summary>
        protected override void OnChartMouseLeave(ChartMouseEventArgs e)
        {
            base.OnChartMouseLeave(e);

            if (xMeasSelector != null && !xMeasSelector.IsMenuActive)
            {
                Highlight(AxisX, false);
            }
            else if (yMeasSelector != null && !yMeasSelector.IsMenuActive)
            {
                Highlight(AxisY, false);
            }
        }

        protected override void UpdateLayout(Rectangle plotBounds)
        {
            // Selectors are repositioned after every base layout, so they follow the plot area.
            base.UpdateLayout(plotBounds);
            this.UpdateMeasSelectorLayout();
        }

        /// <summary>
        /// Toggles the clicked measure, then repopulates with the resulting X list while keeping
        /// the Y measures. In single mode, clicking the checked item does nothing unless
        /// deselection is allowed; checking an item unchecks the others by name, and unchecking
        /// leaves whichever item is still checked, or none.
        /// </summary>
        protected virtual void HandleXMeasSelection(object sender, EventArgs e)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            Measure selMeasure = item.Tag as Measure;
            if (!allowDeselectAllMeasurements && xMeasurementSelection != MeasurementsAllowed.Multiple && item.Checked)
            {
                return;
            }

            item.Checked = !item.Checked;
            Measure[] measures = null;

            if (xMeasurementSelection == MeasurementsAllowed.Multiple)
            {
                List<Measure> selectedMeasures = new List<Measure>();
                bool hasChecked = false;
                // GetCurrentParent gives the menu the item sits in, so every sibling measure is
                // scanned for its check state.
                foreach (ToolStripMenuItem i in item.GetCurrentParent().Items)
                {
                    if (i.Checked)
                    {
                        hasChecked = true;
                        selectedMeasures.Add(i.Tag as Measure);
                    }
                }
                // In Multiple mode every checked item becomes the list, and unchecking the last
                // checked item is undone.
                if (!hasChecked)
                {
                    // disallows unchecking of the last checked item
                    item.Checked = true;
                    return;
                }
                measures = selectedMeasures.ToArray();
            }
            else
            {
                if (item.Checked)
                {
                    foreach (ToolStripMenuItem i in item.GetCurrentParent().Items)
                    {
                        if (i.Checked && i.Name != item.Name)
                        {   // unchecks all the checked items that are not the newly selected menu item
                            i.Checked = false;
                        }
                    }
                    measures = new Measure[] { selMeasure };
                }
                else
                {
                    measures = new Measure[0];
                    foreach (ToolStripMenuItem i in item.GetCurrentParent().Items)
                    {
                        if (i.Checked)
                        {
                            measures = new Measure[] { i.Tag as Measure };
                            break;
                        }
                    }
                }
            }

            // When Y has no selector, the single row passed becomes the first row, which the
            // Measure[][] overload of Populate reads as the X measure.
            if (yMeasurementSelection != MeasurementsAllowed.None)
            {
                Repopulate(new Measure[][] { measures, yMeasures });
            }
            else
            {
                Repopulate(new Measure[][] { measures });
            }
        }

        protected virtual void HandleYMeasSelection(object sender, EventArgs e)
        {
            // Applies the same toggle rules as HandleXMeasSelection to the Y list, reading each
            // measure from its item's Tag.
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            if (!allowDeselectAllMeasurements && yMeasurementSelection != MeasurementsAllowed.Multiple && item.Checked)
            {
                return;
            }

            item.Checked = !item.Checked;
            Measure[] measures = null;

            if (yMeasurementSelection == MeasurementsAllowed.Multiple)
            {
                List<Measure> selectedMeasures = new List<Measure>();
                bool hasChecked = false;
                foreach (ToolStripMenuItem i in item.GetCurrentParent().Items)
                {
                    if (i.Checked)
                    {
                        hasChecked = true;
                        selectedMeasures.Add(i.Tag as Measure);
                    }
                }
                if (!hasChecked)
                {
                    // disallows unchecking of the last checked item
                    item.Checked = true;
                    return;
                }
                measures = selectedMeasures.ToArray();
            }
            else
            {
                if (item.Checked)
                {
                    foreach (ToolStripMenuItem i in item.GetCurrentParent().Items)
                    {
                        if (i.Checked && i.Name != item.Name)
                        {   // unchecks all the checked items that are not the newly selected menu item
                            i.Checked = false;
                        }
                    }
                    measures = new Measure[] { item.Tag as Measure };
                }
                else
                {
                    measures = new Measure[0];
                    foreach (ToolStripMenuItem i in item.GetCurrentParent().Items)
                    {
                        if (i.Checked)
                        {
                            measures = new Measure[] { i.Tag as Measure };
                            break;
                        }
                    }
                }
            }

            // Passes the current X measures as the first row, so the new list lands on Y.
            if (xMeasurementSelection != MeasurementsAllowed.None)
            {
                Repopulate(new Measure[][] { xMeasures, measures });
            }
            else
            {
                Repopulate(new Measure[][] { measures });
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            // Becoming visible rebuilds the chart, picking up frame and scale changes stored while
            // the plot was hidden. Hiding triggers nothing beyond the base handler, since Active
            // is false then.
            base.OnVisibleChanged(e);

            if (Active)
            {
                Repopulate();
            }
        }
    }
}
