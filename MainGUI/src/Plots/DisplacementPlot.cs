/*
 * Draws each shown object's trajectory as a line series of its positions relative to its own first
 * position, so every track starts at the origin and tracks can be compared by direction and
 * distance. Which objects appear follows the linked data selection, or every loaded id in the All
 * view mode. Populate fills sorted id lists, and InsertSelections and RemoveSelections add or drop
 * series while keeping selIds and selIdSeries in step with the chart's series collection. Colors
 * come from a palette map built in InitColoring, with ellipse colors taking over under object
 * coloring. Point markers follow the viewer's anchor display mode and current frame, and
 * AdjustAxes widens one axis so both share one pixel-per-unit scale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Dundas.Charting.WinControl;
using Dundas.Charting.WinControl.Styles;

using DravoNia.Imaging;
using DravoNia.Utility;

using ValbeVio.MainGUI.Utility;
using Axis = Dundas.Charting.WinControl.Axis;

namespace ValbeVio.MainGUI.Plots
{
    [SVSpec(@"



=== Directional Spec ===

 Plot which shows a direction in x and y seperate by object.  Synchronized
 with a linked file.


")]
	public class DisplacementPlot : DataPlot
    {
        /// <summary>
        /// Labels for the radio items of the "Color" menu group; UpdateColoring relabels the group
        /// item and puts ItemTextColorByGroup back when more than one id list is present.
        /// </summary>
        protected const string ItemTextColorByObject = "Color by object";
        protected const string ItemTextColorByGroup = "Color by group";
        protected const string ItemTextColorAllOne = "All one color";
        protected const string ItemTextViewAll = "Show All Tracks";
        protected const string ItemTextViewSelected = "Show Only Selected";

        #region Private data

        /// <summary>
        /// Palette indexes laid out as [layer][id list][position in list]. InitColoring builds
        /// exactly one layer, and when groups are used each list gets one extra trailing slot for
        /// its group series.
        /// </summary>
        protected int[][][] colorMap;

		protected int[] gseries; // Group series; allows group series to be separated from object series
        /// <summary>
        /// Ids that currently have series on the chart, kept in ascending order because every
        /// lookup on it uses BinarySearch.
        /// </summary>
        protected List<int> selIds = new List<int>();
        /// <summary>
        /// Chart index of the first series of each entry in selIds, plus one trailing entry equal
        /// to the total series count, so entry k+1 minus entry k is the number of series owned by
        /// selIds[k]. It starts as {0} so the rule holds for an empty selection.
        /// </summary>
        protected List<int> selIdSeries = new List<int>() { 0 };

        /// <summary>
        /// Flags tested bitwise in InitColoring; PrepSeries and the override check in AddSeries
        /// compare it for equality with ColorBy.Object instead.
        /// </summary>
        protected ColorBy coloring;
        /// <summary>
        /// Set once a coloring is chosen through ColorSeriesBy; until then UpdateColoring replaces
        /// coloring with its own preference on each population.
        /// </summary>
        protected bool coloringAssigned;

        /// <summary>
        /// Trajectories with fewer positions than this get no series.
        /// </summary>
        public int MinimumSpan = 2;

        /// <summary>
        /// Starts at Selected; ViewMode switches between showing the linked selection and every
        /// loaded id.
        /// </summary>
        protected MedusaViewModel viewMode = MedusaViewModel.Selected;

        /// <summary>
        /// Colors of ellipse trajectory heads keyed by id, filled by InitColoring under object
        /// coloring and used by AddSeries in place of the palette color.
        /// </summary>
        protected Dictionary<int, System.Drawing.Color> colorMapOverride = new Dictionary<int, Color>();
        #endregion

        #region Constructor

        /// <summary>
        /// Sets up a line chart with no grids, cursor effects, user selection or axis editing,
        /// hooks the origin-line painter and the tooltip, and builds the two radio groups of the
        /// context menu.
        /// </summary>
        public DisplacementPlot()
        {
            Text = "Directional";
            defaultSeriesProperties.ChartType = SeriesChartType.Line.ToString();
            defaultSeriesProperties["LineTension"] = "0.1";
            defaultSeriesProperties.Color = Color.Blue;

            xMeasurementSelection = MeasurementsAllowed.None;
            yMeasurementSelection = MeasurementsAllowed.None;

            // The first two axes of the area keep ticks and labels but lose the grid, and Margin
            // is off so the data range reaches the axis ends before AdjustAxes pads it.
            for (int i = 0; i < 2; i++)
			{
				Axis a = area.Axes[i];
				a.MajorGrid.Enabled = false;
                a.MajorTickMark.Enabled = true;
                a.LabelStyle.Enabled = true;
				a.Margin = false;
			}

			changeXTitle = false;
			CursorEffect = CursorEffects.None;
            allowUserSelection = false;
			CanEditAxes = false;

            Chart.PrePaint
                += new Dundas.Charting.WinControl.PaintEventHandler(this.HandleChartPrePaint);

            contextMenu = new ContextMenuStrip();
            // The check margin is what shows which radio item in each group is selected.
            contextMenu.ShowCheckMargin = true;
            contextMenu.ShowImageMargin = false;
            // Each item starts checked only if its tag equals the current value, so the Color
            // group reflects the coloring field's initial value and the view group starts on
            // Selected.
            AddRadioContextMenuItem(ItemTextColorByObject, "Color", ColorBy.Object, this.coloring, false);
            AddRadioContextMenuItem(ItemTextColorByGroup, "Color", ColorBy.Group, this.coloring, false);
            AddRadioContextMenuItem(ItemTextColorAllOne, "Color", ColorBy.None, this.coloring, false);

            contextMenu.Items.Add("-");
            AddRadioContextMenuItem(MedusaViewModel.All.ToString(), "MedusaViewModel", MedusaViewModel.All, this.viewMode, false);
            AddRadioContextMenuItem(MedusaViewModel.Selected.ToString(), "MedusaViewModel", MedusaViewModel.Selected, this.viewMode, false);

            Chart.GetToolTipText += HandleGetToolTipText;
            // The frame and track-model handlers are hooked only if a recognition frame is active
            // when the plot is built; a frame opened later does not reach these handlers.
            if (MainForm.Instance.ActiveRecognitionFrame != null)
            {
                MainForm.Instance.ActiveRecognitionFrame.Viewer.TBar.FramePositionChanged += this.TBar_FramePositionChanged;
                MainForm.Instance.ActiveRecognitionFrame.Viewer.Model.TrackModelParameterChanged += Model_TrackModelParameterChanged;
            }
        }

        /// <summary>
        /// Add a radio toggle context menu item to the context menu.
        /// </summary>
        /// <param name="text">
        /// The text displayed to the user in the context menu.
        /// </param>
        /// <param name="group">
        /// A string with the same value as this item should rendezvous with
        /// synchronously on checked events.  In other words, all the menu
        /// items wth the same group... are radio buttons.
        /// </param>
        /// <param name="tag">
        /// Tag object attached to this menu item.
        /// </param>
        /// <param name="tagDefault">
        /// Default tag value, used if uncheckToDefault is true to determine
        /// what tag to asign to the checked item if the chceked item is unchecked.
        /// </param>
        /// <param name="uncheckToDefault">
        /// If set, the checked item is switched to tagDefault.
        /// </param>
        /// <param name="parent">
        /// The parent menu item this item may append to.
        /// </param>
        protected void AddRadioContextMenuItem(string text, string group, Object tag, Object tagDefault, bool uncheckToDefault, ToolStripMenuItem parent = null)
        {
            RadioToolStripMenuItem item = new RadioToolStripMenuItem(text, group, HandleContextMenuItemClick);
            item.Name = text;
            item.Tag = tag;
            // A null tag is never checked, even when tagDefault is also null.
            item.Checked = tag != null && tag.Equals(tagDefault);
            if (uncheckToDefault) item.UncheckToTag = tagDefault;

            if (parent != null) parent.DropDownItems.Add(item);
            else contextMenu.Items.Add(item);
        }

        /// <summary>
        /// Restyles existing points to match the viewer's anchor display setting: None strips every
        /// marker, All marks every point, FrameOnly marks only the point for the current frame.
        /// </summary>
        private void Model_TrackModelParameterChanged(DisplayModel model)
        {
            switch (model.TrackModel.HideAnchors)
            {
                // Show None: hide all the nodes
                case TrackingAnchorDisplayMode.None:
                    // Walks every series on the chart, not only those belonging to selected ids.
                    foreach (Series s in this.chart.Series)
                    {
                        foreach (DataPoint p in s.Points)
                        {
                            p.MarkerStyle = MarkerStyle.None;
                        }
                    }
                    break;

                // Show All: Show all the nodes by selecting all
                case TrackingAnchorDisplayMode.All:
                    foreach (Series s in this.chart.Series)
                    {
                        foreach (DataPoint p in s.Points)
                        {
                            this.setupNodeVisual(p, s.Color);
                        }
                    }
                    break;

                // Show on current frame: Update current frame, clear when nessesary
                case TrackingAnchorDisplayMode.FrameOnly:
                    updateNodes(MainForm.Instance.ActiveRecognitionFrame.Viewer.TBar.FramePosition);
                    break;
            }
        }

        /// <summary>
        /// Only time-axis syncs that do not come from a selection change move the markers, and only
        /// while the viewer shows anchors for the current frame alone.
        /// </summary>
        public override void Sync(FrameDims dims, SeekContext context)
        {
            if (dims == FrameDims.T && context != SeekContext.Selected
                && MainForm.Instance.ActiveRecognitionFrame != null
                && MainForm.Instance.ActiveRecognitionFrame.Viewer.Model.TrackModel.HideAnchors == TrackingAnchorDisplayMode.FrameOnly)
            {
                this.updateNodes(MainForm.Instance.ActiveRecognitionFrame.Viewer.TBar.FramePosition);
            }
        }

        /// <summary>
        /// Moves the current-frame marker on each selected trajectory. Point i of a series stands
        /// for frame tRange.Min + i, so with a track starting at frame 10 and framePos 12, point 2
        /// gets the marker and every other point loses it. Ids that are not trajectory heads or
        /// have no series are skipped.
        /// </summary>
        private void updateNodes(int framePos)
        {
            foreach (int id in SelectedSamples)
            {
                Feature f = DataManager.Instance.GetFeatureObject(id);
                if (f == null || !f.IsTrajectoryHead)
                {
                    continue;
                }
                ZTRange range = f.GetTrackRange();
                DravoNia.Utility.Range tRange = range.T;

                // selIds is sorted, so binary search gives the id's position or a negative value
                // when it has no series.
                int index = this.selIds.BinarySearch(id);
                if (index < 0)
                {
                    continue;
                }
                // The position in selIds is used directly as the series index, which lines up with
                // selIdSeries because each id gets at most one series and GetCounts reports no
                // group series.
                Series myTrajectory = this.chart.Series[index];
                if (myTrajectory == null)
                {
                    continue;
                }
                for (int i=0; i < myTrajectory.Points.Count; i++)
                {
                    if (i + tRange.Min == framePos)
                    {
                        this.setupNodeVisual(myTrajectory.Points[i], myTrajectory.Color);
                    }
                    else
                    {
                        myTrajectory.Points[i].MarkerStyle = MarkerStyle.None;
                    }
                }
            }
        }

        /// <summary>
        /// Ignores senders that are not a TalridorAnimationBar and does nothing unless the anchor
        /// mode is FrameOnly.
        /// </summary>
        private void TBar_FramePositionChanged(object sender, EventArgs e)
        {
            var bar = sender as ValbeVio.MainGUI.Views.Imaging.TalridorAnimationBar;
            if (bar == null || MainForm.Instance.ActiveRecognitionFrame.Viewer.Model.TrackModel.HideAnchors != TrackingAnchorDisplayMode.FrameOnly)
            {
                return;
            }

            this.updateNodes(bar.FramePosition);
        }

        #endregion

        #region Population

        /// <summary>
        /// The Repopulate overloads rebuild from the stored Z, T, ids and groups with no series
        /// supplied, so the plot is redrawn from its current state.
        /// </summary>
        public override void Repopulate(Measure[] measures)
        {
            Series[] ss = null;
            Populate(Z, T, ids, groups, ss, measures);
        }

        public override void Repopulate(Measure[][] measures)
        {
            Series[] ss = null;
            Populate(Z, T, ids, groups, ss, measures);
        }

        public override void Repopulate()
        {
            Series[] ss = null;
            var measures = new Measure[] { };
            Populate(Z, T, ids, groups, ss, measures);
        }

		/// <summary>
		/// Drops selection bookkeeping and the palette map before the base clear; series are
		/// removed whatever preserveSeries says, because false is always passed on.
		/// </summary>
		public override void Clear(bool preserveSeries, bool refresh)
		{
            ClearSelectionCore();
			colorMap = null;
            base.Clear(false, refresh);
		}

        /// <summary>
        /// Please use <see cref="Populate(int, int, int[][], object[], Series[], Measure[][])"/> when plotting measures.
        /// </summary>
        protected override void PopulateSeries(double[][] xData, double[][] yData, Series[] series)
        {
            // Series here come from object trajectories, not x/y arrays, so this entry point
            // always throws.
            throw new NotSupportedException();
        }

        public override void Populate(int z, int t, int[][] ids, object[] groups, Series[] series, params Measure[] measures)
        {
            // Forwards with a null measure array; the Measure[][] overload uses measures only to
            // decide whether to show the legend.
            Measure[][] measuresAsArray = null;
            Populate(z, t, ids, groups, series, measuresAsArray);
        }

        public override void Populate(int z, int t, int[][] ids, object[] groups, Series[] series, params Measure[][] measures)
        {
            // Clearing first empties the chart, selIds and selIdSeries so the selection is rebuilt
            // from scratch below.
            this.Clear(false, false);

            // Check arguments
            lm = z; ln = t;
            this.groups = new object[] { };
            this.groupIds = new int[] { };
            bool haveGroups = false;

            // Cleanup objects & arguments
            this.ids = ids ?? new int[][] { };
            // Each id list is sorted because remove and getCoord look ids up with
            // Array.BinarySearch.
            for (int i = 0; i < this.ids.Length; i++)
            {
                Array.Sort(this.ids[i]);
            }

            // Initialization
            UpdateColoring();
            InitColoring(haveGroups);

			// Populate data series
            TracePlot.AddSeriesMemoizer memo = new TracePlot.AddSeriesMemoizer(this, null, null);
            if (haveGroups)
            {
                List<int> gs = new List<int>();
                int nseries, j;
                for (int i = 0; i < this.groupIds.Length; i++)
                {
                    for (nseries = AddSeries(memo.WithGroup(i)), j = 0; j < nseries; j++)
                    {
                        gs.Add(i);
                    }
                }
                gseries = gs.Count > 0 ? gs.ToArray() : null;
                selIdSeries = new List<int> { gs.Count };
            }

            // Add this selection
            int[] sel = viewMode == MedusaViewModel.All ? getAllIds() : DataLinker.Instance.GetSelectedSamples();
                // includes unplotted series
            this.InsertSelections(sel, memo);
            // Axis titles, ranges, refresh and legend are updated only after all series are in
            // place.
            this.UpdateAxisTitles();
            this.UpdateAxes();
            this.TryRefresh();
            this.UpdateLegendContent();

            // legendHasShown makes this turn the legend on at most once; later populations do not
            // set ShowLegend again.
            if (!this.legendHasShown && ArrayUtil.FirstNotNull(ArrayUtil.FirstNotNull(measures)) != null)
            {
                this.legendHasShown = true;
                this.ShowLegend = true;
            }
        }

        public void UpdateAxisTitles()
        {
            // Both axes take the X distance unit, since AdjustAxes draws x and y on one shared
            // scale; a label of px gives "X (px)" and "Y (px)".
            if (this.XDistanceUnitLabel == String.Empty)
            {
                this.AxisX.Title = "X";
                this.AxisY.Title = "Y";
            }
            else
            {
                this.AxisX.Title = String.Format("X ({0})", this.XDistanceUnitLabel);
                this.AxisY.Title = String.Format("Y ({0})", this.XDistanceUnitLabel);
            }
        }

        /// <summary>
        /// Assigns a palette index to every object position in colorMap. Under object coloring each
        /// distinct id takes the next number the first time it is met, so ids [[5,9],[3]] give
        /// [[0,1],[2]]. Under group coloring without object coloring j stays 0 and curNum grows by
        /// one per list, giving [[0,0],[1]]. With neither flag every entry is 0.
        /// </summary>
        private void InitColoring(bool haveGroups)
        {
            Dictionary<int, int> map = new Dictionary<int, int>();
            int numSeries = 0;

            colorMap = new int[1][][];
            for (int i = 0; i < 1; i++)
            {
                int curNum = 0;
                int j = 0;	// Palette position
                colorMap[i] = new int[this.ids.Length][];
                for (int j2 = 0; j2 < this.ids.Length; j2++)
                {
                    if (haveGroups) // Space for the group palette index
                    {
                        colorMap[i][j2] = new int[this.ids[j2].Length + 1];
                        if ((coloring & ColorBy.Object) != 0 && !map.TryGetValue(this.groupIds[j2], out j))
                        {
                            map[this.groupIds[j2]] = j = map.Count;
                        }
                        colorMap[i][j2][this.ids[j2].Length] = numSeries + curNum + j;
                    }
                    else
                    {
                        colorMap[i][j2] = new int[this.ids[j2].Length];
                    }
                    for (int k = 0; k < this.ids[j2].Length; k++)
                    {
                        if ((coloring & ColorBy.Object) != 0)
                        {
                            int key = this.ids[j2][k];
                            // Ellipse trajectory heads also record their own color for AddSeries
                            // to use instead of the palette.
                            Feature f = DataManager.Instance.GetFeatureObject(key);
                            if (f != null && f.Type == FeatureType.Ellipse && f.IsTrajectoryHead)
                            {
                                this.colorMapOverride[key] = f.Color;
                            }

                            if (!map.TryGetValue(this.ids[j2][k], out j))
                            {
                                map[this.ids[j2][k]] = j = map.Count;
                            }
                        }
                        colorMap[i][j2][k] = numSeries + curNum + j;
                    }
                    if ((coloring & ColorBy.Group) != 0) curNum += Math.Max(map.Count, 1);
                }
                if ((coloring & ColorBy.Measure) != 0) numSeries += Math.Max(Math.Max(curNum, map.Count), 1);
            }
        }

        /// <summary>
        /// Picks a default coloring: Object when the first id belongs to an Ellipse feature,
        /// otherwise Measure. It also enables the group item only when there is more than one id
        /// list, relabeling and unchecking it otherwise.
        /// </summary>
        protected void UpdateColoring()
        {
            ColorBy prefer = ColorBy.Measure;
            if (this.ids != null && this.ids.Length > 0 && this.ids[0] != null && this.ids[0].Length > 0)
            {
                Feature f = DataManager.Instance.GetObject(this.ids[0][0]);
                if (f != null && f.Type == FeatureType.Ellipse)
                {
                    prefer = ColorBy.Object;
                }
            }

            bool haveGroups = this.ids != null && this.ids.Length > 1;
            if (!haveGroups && prefer == ColorBy.Group)
            {
                prefer = ColorBy.None;
            }

            bool multiGroupCheck = false;
            ToolStripMenuItem choice = null;
            foreach (ToolStripItem item in this.contextMenu.Items)
            {
                ToolStripMenuItem i = item as ToolStripMenuItem;
                if (i != null && i.Tag is ColorBy)
                {
                    if ((ColorBy)i.Tag == ColorBy.Group)
                    {
                        multiGroupCheck = i.Checked;
                        if (haveGroups)
                        {
                            i.Text = ItemTextColorByGroup;
                        }
                        else
                        {
                            i.Checked = false;
                            i.Text = "Color by group (multipoint/subsets)";
                        }
                        i.Enabled = haveGroups;
                    }
                    else if ((ColorBy)i.Tag == prefer)
                    {
                        choice = i;
                    }
                }
            }

            // The preference is applied when no coloring has been chosen, or when group coloring
            // is checked but no longer possible. No menu item is tagged Measure, so with that
            // preference choice stays null and only the field changes.
            if (!this.coloringAssigned || (multiGroupCheck && !haveGroups))
            {
                // Can override setting based on defaults and incompatible desired setting
                if (choice != null)
                {
                    // Mutually exclusive settings
                    choice.Checked = true;
                    foreach (ToolStripItem item in this.contextMenu.Items)
                    {
                        ToolStripMenuItem i = item as ToolStripMenuItem;
                        if (i != null && i.Tag is ColorBy && i != choice)
                        {
                            i.Checked = false;
                        }
                    }
                }
                this.coloring = prefer;
            }
        }

        /// <summary>
        /// Adds the series for one memo entry across all colorMap layers and returns how many were
        /// created; with one layer that is 0 or 1. A group entry takes the trailing group slot of
        /// its list, an object entry its own position.
        /// </summary>
        private int AddSeries(TracePlot.AddSeriesMemoizer memo)
        {
            int count = 0;

            for (int i = 0; i < colorMap.Length; i++)
            {
                int[] series = colorMap[i][memo.GroupIndex];
                int colorIndex = memo.IsGroup ? series[series.Length - 1] : series[memo.ObjectIndex];
                Color overrideColor = Color.Empty;
                // The ellipse color replaces the palette color only when coloring is exactly
                // ColorBy.Object.
                if (!memo.IsGroup && coloring == ColorBy.Object && colorMapOverride.ContainsKey(memo.ID))
                {
                    overrideColor = colorMapOverride[memo.ID];
                }
                if (AddSeries(i, colorIndex, memo.ID, memo.SeriesNameBase, memo, overrideColor)) count++;
            }
            return count;
        }

        /// <summary>
        /// Flattens every id list into one array, in list order, for the All view.
        /// </summary>
        protected int[] getAllIds()
        {
            List<int> full = new List<int>();

            for (int i = 0; i < this.ids.Length; i++)
            {
                for (int j = 0; j < this.ids[i].Length; j++)
                {
                    full.Add(this.ids[i][j]);
                }
            }

            return full.ToArray();
        }
        #endregion

        #region Series methods

        /// <summary>
        /// Builds one series from a trajectory head's positions and inserts it at
        /// memo.InsertionPoint. Returns false with no series when the id is not a trajectory head
        /// or has fewer than MinimumSpan positions.
        /// </summary>
        private bool AddSeries(int m, int c, int id, string tip, TracePlot.AddSeriesMemoizer memo, Color overrideColor)
        {
            Feature displacer = DataManager.Instance.GetFeatureObject(id);
            if (displacer == null || !displacer.IsTrajectoryHead)
            {
                return false;
            }
            System.Drawing.PointF[] positions = displacer.GetTrajectory();
            if (positions.Length < MinimumSpan)
            {
                return false;
            }
            // Scaling is skipped at exactly 1 and for NaN.
            if (scaleBy != 1.0 && !double.IsNaN(scaleBy))
            {
                for (int i = 0; i < positions.Length; i++)
                {
                    positions[i] = DrawUtil.Scale(positions[i], (float)scaleBy);
                }
            }
            Series s = PrepSeries(c, tip);
            if (overrideColor != Color.Empty)
            {
                s.Color = overrideColor;
            }
            s.LegendText = displacer.Name;
            s.XValueType = ChartValueTypes.Single;
            // Each point is its offset from the first position with y negated, so positions
            // (10,20) then (13,16) become (0,0) and (3,4).
            System.Drawing.PointF pos = positions[0];
            foreach (System.Drawing.PointF p in positions)
            {
                AddPoint(s, s.Color, p.X - pos.X, -(p.Y - pos.Y));
            }

            // In FrameOnly mode only the point for the viewer's current frame is marked: frame 12
            // on a track starting at frame 10 gives index 2, and a frame outside the series marks
            // nothing. In All mode every point is marked.
            if (MainForm.Instance.ActiveRecognitionFrame != null
                && MainForm.Instance.ActiveRecognitionFrame.Viewer.Model.TrackModel.HideAnchors == TrackingAnchorDisplayMode.FrameOnly)
            {
                DravoNia.Utility.Range tRange = displacer.GetTrackRange().T;
                int difference = MainForm.Instance.ActiveRecognitionFrame.Viewer.TBar.FramePosition - tRange.Min;
                if (difference > -1 && difference < s.Points.Count)
                {
                    this.setupNodeVisual(s.Points[difference], s.Color);
                }
            }
            else if (MainForm.Instance.ActiveRecognitionFrame != null
                && MainForm.Instance.ActiveRecognitionFrame.Viewer.Model.TrackModel.HideAnchors == TrackingAnchorDisplayMode.All)
            {
                foreach (DataPoint p in s.Points)
                {
                    this.setupNodeVisual(p, s.Color);
                }
            }

            AddSeries(s, id, memo.GroupIndex, memo.InsertionPoint);
            return true;
        }

        /// <summary>
        /// Highlight style: a black circle of size 6 with a border of width 2 in the series color.
        /// </summary>
        private void setupNodeVisual(DataPoint p, Color borderColor)
        {
            p.MarkerStyle = MarkerStyle.Circle;
            p.MarkerBorderColor = borderColor;
            p.MarkerSize = 6;
            p.MarkerColor = Color.Black;
            p.MarkerBorderWidth = 2;
        }

        protected override Series PrepSeries(int i, string tooltip)
        {
            Series s = DefaultSeriesProperties;
            // Names come from an increasing counter so each series gets a distinct one.
            s.Name = (nextSeriesId++).ToString();
            if (!string.IsNullOrEmpty(tooltip)) s.ToolTip = tooltip;
            // Object coloring draws DrawUtil.GetRandomColor for the palette index; any other mode
            // uses DrawUtil.GetContrastColor.
            if (coloring == ColorBy.Object)
            {
                s.Color = DrawUtil.GetRandomColor(i);
            }
            else
            {
                s.Color = DrawUtil.GetContrastColor(i, false);
            }
            return s;
        }

        /// <summary>
        /// The Dundas plot widget supports point & series visibility toggling by adding directly to the Series collection.
        /// </summary>
        protected virtual void AddSeries(Series s, int id, int group, int insert)
        {
            // A negative insert appends; otherwise the series goes before the one now at that
            // index, which addToSeries computes from selIdSeries.
            if (insert > -1)
            {
                Chart.Series.Insert(insert, s);
            }
            else
            {
                Chart.Series.Add(s);
            }
        }

        private static void AddPoint(Series s, Color c, double x, double y)
        {
            DataPoint p = new DataPoint(x, y);
            p.Color = c;
            s.Points.Add(p);
        }
        #endregion

        #region DataPlot methods

        /// <summary>
        /// Maps chart points to ids by series index: with mc 1 and gc 0 from GetCounts, series
        /// index k gives selIds[k]. A negative index gives -1, and an index past selIds leaves the
        /// default 0 in the result.
        /// </summary>
        public override int[] GetSamples(System.Collections.IList points)
        {
            int mc, gc;
            if (GetCounts(out mc, out gc))
            {
                int[] map;
                map = new int[points.Count];
                for (int i = 0; i < points.Count; i++)
                {
                    DataPointInfo point = (DataPointInfo)points[i];
                    int mix = point.SeriesIndex / mc;
                    if (mix < 0) map[i] = -1;
                    else if (mix < gc) map[i] = this.groupIds[this.gseries[mix]];
                    else if (mix - gc < this.selIds.Count) map[i] = selIds[mix - gc];
                }
            return map;
            }
            return new int[] { };
        }

        /// <summary>
        /// Returns one point per group series and one per shown id, each pointing at point 0 of the
        /// id's first series as recorded in selIdSeries.
        /// </summary>
        public override DataPointInfo[] GetPoints()
        {
            int mc, gc;
            if (GetCounts(out mc, out gc))
            {
                var pts = new DataPointInfo[gc + this.selIds.Count];
                for (int i = 0; i < gc; i++)
                {
                    pts[i] = new DataPointInfo(chart, i, 0, groups == null ? null : groups[gseries[i]]);
                }

                for (int i = 0; i < this.selIds.Count; i++)
                {
                    pts[gc + i] = new DataPointInfo(this.chart, this.selIdSeries[i], 0);
                }
                return pts;
            }
            return new DataPointInfo[] { };
        }

        /// <summary>
        /// The result has one slot per sample in the same order, and samples with no series stay
        /// null. Group series are searched only when gc is positive, then selIds by binary search.
        /// </summary>
        public override DataPointInfo[] GetPoints(IList<int> samples)
        {
            DataPointInfo[] pts = new DataPointInfo[samples.Count];
            int mix;
            int mc, gc;
            if (!GetCounts(out mc, out gc))
            {
                return pts;
            }
            for (int i = 0; i < samples.Count; i++)
            {
                if (gc > 0)
                {
                    mix = Array.IndexOf(gseries, Array.IndexOf(groupIds, samples[i]));
                    if (mix > -1)
                    {
                        pts[i] = new DataPointInfo(chart, mix, 0, groups == null ? null : groups[gseries[mix]]);
                        continue;
                    }
                }
                mix = selIds.BinarySearch(samples[i]);
                if (mix > -1) pts[i] = new DataPointInfo(chart, selIdSeries[mix], 0);
            }
            return pts;
        }

        /// <summary>
        /// Removes each sample from the first id list that holds it and, if it has series, collects
        /// its selIds position so RemoveSelections drops them all in one pass. The binary search
        /// relies on the lists sorted in Populate.
        /// </summary>
        protected override void remove(IList<int> samples)
        {
            List<int> restIs = new List<int>();
            for (int j = 0; j < samples.Count; j++)
            {
                for (int i = 0; i < ids.Length; i++)
                {
                    // First delete from base data set
                    int ix = Array.BinarySearch(this.ids[i], samples[j]);
                    if (ix >= 0)
                    {
                        ids[i] = ArrayUtil.Remove(ids[i], ix, false);

                        // Also needs to be removed from the plot
                        ix = this.selIds.BinarySearch(samples[j]);
                        if (ix <= -1) break;
                        restIs.Add(ix);
                        break;
                    }
                }
            }
            if (restIs.Count > 0) RemoveSelections(restIs);
        }

        /// <summary>
        /// Makes one data unit span the same number of pixels on both axes. When scaleBy is at
        /// least 1 the ends are first pushed outward to whole numbers, a whole number moving one
        /// further: a minimum of 2.3 becomes 2 and 2.0 becomes 1. Does nothing on an empty plot.
        /// </summary>
        protected override void AdjustAxes()
        {
            if (IsEmpty)
            {
                return;
            }
            Axis x = this.AxisX;
            Axis y = this.AxisY;

            try
            {
                if (this.scaleBy >= 1.0)
                {
                    this.area.ReCalc();
                    x.Minimum = x.Minimum % 1.0 != 0.0 ? Math.Floor(x.Minimum) : (x.Minimum - 1);
                    y.Minimum = y.Minimum % 1.0 != 0.0 ? Math.Floor(y.Minimum) : (y.Minimum - 1);
                    x.Maximum = x.Maximum % 1.0 != 0.0 ? Math.Ceiling(x.Maximum) : (x.Maximum + 1);
                    y.Maximum = y.Maximum % 1.0 != 0.0 ? Math.Ceiling(y.Maximum) : (y.Maximum + 1);
                }
                this.area.ReCalc();
                double w = Math.Abs(x.ValueToPixelPosition(x.Maximum) - x.ValueToPixelPosition(x.Minimum));
                double h = Math.Abs(y.ValueToPixelPosition(y.Maximum) - y.ValueToPixelPosition(y.Minimum));
                double wu = x.Maximum - x.Minimum;
                double hu = y.Maximum - y.Minimum;
                // yr holds x pixels per unit and xr y pixels per unit. The axis with more pixels
                // per unit is widened on both sides to match: w 400 over wu 10 gives 40, h 200
                // over hu 10 gives 20, so wu2 is 400/20 = 20 and x grows by 5 at each end.
                double yr = w / wu;
                double xr = h / hu;
                double wu2 = w / xr;
                double hu2 = h / yr;
                if (yr > xr)
                {
                    double ad = (wu2 - wu) / 2.0;
                    x.Minimum -= ad;
                    x.Maximum += ad;
                }
                else if (xr > yr)
                {
                    double ad2 = (hu2 - hu) / 2.0;
                    y.Minimum -= ad2;
                    y.Maximum += ad2;
                }
                this.area.ReCalc();
                if (this.scaleBy >= 1.0)
                {
                    // Label intervals are rounded up to whole units. The offsets set next move
                    // labels onto multiples of the interval: a minimum of -3.5 with interval 2
                    // gives offset 1.5, so labels start at -2.
                    x.LabelStyle.Interval = Math.Ceiling(x.LabelStyle.Interval);
                    y.LabelStyle.Interval = Math.Ceiling(y.LabelStyle.Interval);
                }

                //Prevent Offset from showing
                x.LabelStyle.IntervalOffset = -x.Minimum % x.LabelStyle.Interval;
                y.LabelStyle.IntervalOffset = -y.Minimum % y.LabelStyle.Interval;
            }
			catch (Exception e)
			{
				// Any failure is logged and the axes are reset with ClearAxes.
				Plot.Msg.Debug(e);
				ClearAxes();
			}
        }

		protected override void UpdateLayout(Rectangle plotBounds)
		{
			// Each layout change resets and refits the axes, since the equal-scale fit depends on
			// the plot's pixel size.
			base.UpdateLayout(plotBounds);
			ClearAxes();
			AdjustAxes();
		}

        #endregion

        #region Plot interface

        /// <summary>
        /// Shows the name of the object behind the hovered series, or the series tooltip when the
        /// name is blank. Nothing is shown over point labels, outside a series, or while a mouse
        /// button is down, and any exception leaves the text empty.
        /// </summary>
        protected void HandleGetToolTipText(object sender, ToolTipEventArgs e)
        {
            e.Text = "";
            ChartArea a = e.HitTestResult.ChartArea;
            Series s = e.HitTestResult.Series;
            if (a == null || s == null || e.HitTestResult.ChartElementType == ChartElementType.DataPointLabel ||
                e.HitTestResult.ChartElementType == ChartElementType.DataPointLabel || Control.MouseButtons != MouseButtons.None)
            {
                return;
            }

            try
            {
                int id = GetSamples(new DataPointInfo(Chart, s,0))[0];
                Feature o = DataManager.Instance.GetObject(id);
                if (o != null && !string.IsNullOrWhiteSpace(o.Name))
                {
                    e.Text = o.Name;
                }
                else if (!string.IsNullOrWhiteSpace(s.ToolTip))
                {
                    e.Text = s.ToolTip;
                }
            }
            catch (Exception)
            {
            }
        }

        protected void HandleContextMenuItemClick(object sender, EventArgs e)
        {
            // Color items go through ColorSeriesBy, which repopulates; view items go through
            // ViewMode, which reselects.
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            if (item == null)
            {
                return;
            }
            if (item.Tag is ColorBy)
            {
                ColorSeriesBy = (ColorBy)item.Tag;
            }
            if (item.Tag is MedusaViewModel)
            {
                ViewMode = (MedusaViewModel)item.Tag;
            }
        }

        /// <summary>
        /// Draws black lines through the origin: a vertical one at x = 0 spanning the visible y
        /// range and a horizontal one at y = 0 spanning the visible x range. Axis values are turned
        /// into relative positions, then into absolute points before drawing. Only chart-area
        /// senders on a non-empty plot are drawn on.
        /// </summary>
        protected void HandleChartPrePaint(object sender, ChartPaintEventArgs e)
        {
            ChartArea a = sender as ChartArea;
            if (a == null || this.IsEmpty)
            {
                return;
            }
            try
            {
                using (Pen p = new Pen(Color.Black))
                {
                    //Height
                    float x = (float)e.ChartGraphics.GetPositionFromAxis(
                        a.Name, AxisName.X, 0);
                    float y = (float)e.ChartGraphics.GetPositionFromAxis(
                        a.Name, AxisName.Y, 0);

                    double y1; double y2;
                    y1 = a.AxisY.View.GetViewMinimum();
                    y2 = a.AxisY.View.GetViewMaximum();
                    y1 = e.ChartGraphics.GetPositionFromAxis(a.Name, AxisName.Y,y1);
                    y2 = e.ChartGraphics.GetPositionFromAxis(a.Name, AxisName.Y,y2);

                    PointF s = new PointF(x, (float)y1);
                    PointF e1 = new PointF(x, (float)y2);

                    s = e.ChartGraphics.GetAbsolutePoint(s);
                    e1 = e.ChartGraphics.GetAbsolutePoint(e1);

                    e.ChartGraphics.Graphics.DrawLine(p, s, e1);

                    //Width
                    double x1; double x2;
                    x1 = a.AxisX.View.GetViewMinimum();
                    x2 = a.AxisX.View.GetViewMaximum();
                    x1 = e.ChartGraphics.GetPositionFromAxis(a.Name, AxisName.X, x1);
                    x2 = e.ChartGraphics.GetPositionFromAxis(a.Name, AxisName.X, x2);

                    s = new PointF((float)x1, y);
                    e1 = new PointF((float)x2, y);

                    s = e.ChartGraphics.GetAbsolutePoint(s);
                    e1 = e.ChartGraphics.GetAbsolutePoint(e1);

                    e.ChartGraphics.Graphics.DrawLine(p, s, e1);
                }
            }
            catch (Exception ee)
            {
                Plot.Msg.Debug(ee);
            }
        }
            #endregion

            #region Data selection linking - principal methods

            /// <summary>
            /// Overload to support direction plot control.
            /// </summary>
            internal override void SetSelection(DataPointInfo[] points, bool selected, bool notify)
            {
                if (points == null || this.chart == null || this.chart.Series == null)
                {
                    return;
                }
                int[] aElse = new int[] { };
                // Points are turned into ids and applied as additions or removals; linked views
                // hear of it only when notify is set.
                int[] map = GetSamples(points);
                if (selected)
                {
                    SetSeriesSelection(map, aElse);
                    if (notify) OnDataSelectionChanged(map, aElse);
                }
                else
                {
                    SetSeriesSelection(aElse, map);
                    if (notify) OnDataSelectionChanged(aElse, map);
                }
            }

            protected override void HandleDataSelectionChanged(object sender, DataLinkEventArgs2 e)
            {
                // Events raised by this plot are ignored so its own changes are not applied twice.
                if (!this.dataLinkListeningEnabled || this == sender) return;
                SetSeriesSelection(e.GetAddedIdArray(), e.GetRemovedIdArray());
            }

            /// <summary>
            /// Removals run before additions, then axes, titles, refresh and legend are updated.
            /// Both arrays are read for Length, so neither may be null; with both empty nothing
            /// happens.
            /// </summary>
            protected virtual void SetSeriesSelection(int[] addedIds, int[] removedIds)
            {
                if (addedIds.Length == 0 && removedIds.Length == 0) return;

                // First deselect anything in removedIds on data set
                if (removedIds.Length > 0)
                {
                    List<int> rix = new List<int>();
                    int i;
                    foreach (int id in removedIds)
                    {
                        i = selIds.BinarySearch(id);
                        if (i > -1) rix.Add(i);
                    }
                    if (rix.Count > 0) RemoveSelections(rix);
                }

                // Then select & insert anything n addedIds on data sett
              
                    if (addedIds.Length > 0)
                    {
                        InsertSelections(addedIds);
                    }

                    this.UpdateAxes();
            
                    // Default titles fill in only when ids were added and the X title is blank.
                    if (addedIds.Length > 0 && this.AxisX.Title == "")
                    {
                        this.AxisX.Title = "X";
                        this.AxisY.Title = "Y";
                    }

                    this.TryRefresh();
                    this.UpdateLegendContent();
            }

            public override void ClearSelection()
            {
                // The ids are copied before clearing so linked views are told exactly which ids
                // left.
                int[] selected = selIds.ToArray();
                ClearSelectionCore();
                OnDataSelectionChanged(new int[] { }, selected);
            }

            /// <summary>
            /// Deletes every series after the group series and resets selIdSeries to a single entry
            /// equal to that count, keeping the start-index rule for an empty selection. Linked
            /// views are not notified here.
            /// </summary>
            private void ClearSelectionCore()
            {
                selIds.Clear();
                this.selIdSeries.Clear();
                // The next lines work for both multiple measure and multiple group cases
                SeriesCollection ss = this.Chart.Series;
                int gsc = this.gseries == null ? 0 : this.gseries.Length;
                while (ss.Count > gsc)
                {
                    ss.RemoveAt(ss.Count - 1);
                }
                selIdSeries.Add(gsc);
            }

        /// <summary>
        /// Takes positions in selIds and removes their series. Series are deleted from the highest
        /// position down so earlier start indexes stay valid; the lists are then compacted in
        /// place, each kept start lowered by the series removed before it. With selIds [3,7,9],
        /// starts [0,1,2,3] and position 1 removed, the result is [3,9] with starts [0,1,2].
        /// </summary>
        private void RemoveSelections(List<int> indexes)
        {
            int mc, gc;
            if (!GetCounts(out mc, out gc))
            {
                return;
            }

            indexes.Sort();
            int[] selectionSeriesCount = new int[indexes.Count];
            Dundas.Charting.WinControl.SeriesCollection ss = this.Chart.Series;

            for (int i = indexes.Count - 1; i >= 0; i--)
            {
                int y = indexes[i];
                int yi = this.selIdSeries[y];
                // y + 1 is always a valid index because of the trailing count entry.
                selectionSeriesCount[i] = this.selIdSeries[y + 1] - yi;
                for (int j = 0; j < selectionSeriesCount[i]; j++)
                {
                    ss.RemoveAt(yi);
                }
            }
            int end = this.selIds.Count - indexes.Count;
            int last = 0;
            int x = 0;
            int diff = 0;
            // Proc serves to copy the remaining members after the last delete and until
            // the specified position -
            Proc<int> copy = delegate(int stopIx)
            {
                for (int i = last; i < stopIx && x < end; i++)
                {
                    this.selIds[x] = this.selIds[i];
                    this.selIdSeries[x] = this.selIdSeries[i] - diff;
                    x++;
                }
            };
            // diff accumulates removed series so each kept entry's start drops by everything
            // deleted before it.
            for (int i = 0; i < indexes.Count; i++)
            {
                copy(indexes[i]);
                last = indexes[i] + 1;
                diff += selectionSeriesCount[i];
            }
            copy(int.MaxValue); // Don't change enumeration into delegate call in this spot!
            
            this.selIds.RemoveRange(x, this.selIds.Count - x);
            this.selIdSeries.RemoveRange(x, this.selIdSeries.Count - x);
            // The trailing entry is rebuilt from the chart's new series count.
            this.selIdSeries.Add(ss.Count);
        }

        /// <summary>
        /// Sorts insertIds in place, then for each id returns (list index, position in list,
        /// insertion point in selIds) from the first id list holding it; ~insert turns
        /// BinarySearch's negative result into that insertion point. Ids in no list or already
        /// shown get null and are skipped later.
        /// </summary>
        private Tuple<int, int, int>[] getCoord(int[] insertIds)
        {
            Array.Sort(insertIds);
            Tuple<int, int, int>[] coords = new Tuple<int, int, int>[insertIds.Length];
            for (int i = 0; i < insertIds.Length; i++)
            {
                for (int j = 0; j < ids.Length; j++)
                {
                    int g = Array.BinarySearch(this.ids[j], insertIds[i]);
                    if (g >= 0)
                    {
                        int insert = this.selIds.BinarySearch(insertIds[i]);
                        if (insert > -1)
                        {
                            break;
                        }

                        coords[i] = new Tuple<int, int, int>(j, g, ~insert);
                        break;
                    }
                }
            }

            return coords;
        }

        //Differ from below! adds to series!
        private int addToSeries(Tuple<int, int, int>[] coords, int[] insertIds, TracePlot.AddSeriesMemoizer memo, int[] counts)
        {
            int total = 0;
            for (int i = 0; i < insertIds.Length; i++)
            {
                if (coords[i] == null)
                {
                    continue;
                }
                counts[i] = AddSeries(memo.WithObject(insertIds[i], coords[i].Item1, coords[i].Item2,
                    this.selIdSeries[coords[i].Item3] + total));
                total += counts[i];
            }
            return total;
        }

        /// <remarks>
        /// Note about developer conventions: x is an index counter, ix is a sample collection
        /// index, i is a series collection index, c is a color (palette) index, d is a distressingly
        /// common local copy of string tip, m is measure index, g is group index, o is object
        /// index, id is a biological entity identifier such as cell, slice, or embryo id. t is time
        /// index and f is focus index.
        /// </remarks>
        private void InsertSelections(int[] insertIds, TracePlot.AddSeriesMemoizer memo = null)
        {
            int mc, gc;
            if (!GetCounts(out mc, out gc))
            {
                return;
            }

            Tuple<int,int,int>[] coords = getCoord(insertIds);
            int[] counts = new int[insertIds.Length];

            // Without a memo a fresh one is made, as for selection changes arriving outside
            // Populate.
            if (memo == null) memo = new TracePlot.AddSeriesMemoizer(this);
            // If no series was created, selIds and selIdSeries stay as they were.
            if (addToSeries(coords, insertIds, memo, counts) == 0)
            {
                return;
            }

            int[] olds = this.selIds.ToArray();
            int[] oldSeries = this.selIdSeries.ToArray();

            this.selIds.Clear();
            this.selIdSeries.Clear();

            // Merges new ids into selIds and rebuilds the starts: next is the old start of the
            // upcoming old entry and diff the series added so far. With old [5], starts [0,1], and
            // 2 and 8 adding one series each, the result is [2,5,8] with starts [0,1,2,3]. Ids
            // with a zero count are left out.
            int next = gc;
            int x = 0;
            int diff = 0;
            Proc<int> copy = delegate(int stopId)
            {
                while (x < insertIds.Length && insertIds[x] < stopId)
                {
                    if (counts[x] >= 1)
                    {
                        this.selIds.Add(insertIds[x]);
                        this.selIdSeries.Add(next + diff);
                        diff += counts[x];
                    }
                    x++;
                }
            };
            for (int i = 0; i < olds.Length; i++)
            {
                copy(olds[i]);
                this.selIds.Add(olds[i]);
                this.selIdSeries.Add(next + diff);
                // oldSeries[i + 1] is always present thanks to the trailing count entry.
                next = oldSeries[i + 1];
            }
            copy(int.MaxValue);
            this.selIdSeries.Add(Chart.Series.Count);
        }

        /// <summary>
        /// Reports one series per id (mc 1) and no group series (gc 0), and always returns true.
        /// </summary>
        protected bool GetCounts(out int mc, out int gc)
		{
			mc = 1; gc = 0;

			return true;
		}

        public override bool HasLegend
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Whether, and how, to view data unrelated to selections in displacement statistics.
        /// </summary>
        /// <remarks>
        /// This is considered user data and there are no defaults for this property, so the
        /// defaults are whatever was last used to serialize it!
        /// </remarks>
        public MedusaViewModel ViewMode
        {
            get { return this.viewMode; }
            // Switching to All remembers the current selection, clears, and shows every loaded id;
            // switching back to Selected clears and restores what was remembered, if anything.
            // Linked views are not notified either way.
            set
            {
                if (this.viewMode != value)
                {
                    this.viewMode = value;
                    switch (this.viewMode)
                    {
                        case MedusaViewModel.All:
                            {

                                this.previousSelectedIDs = this.SelectedSamples;
                                this.ClearSelectionCore();
                                int[] selectAll = getAllIds();
                                this.SetSeriesSelection(selectAll, new int[] { });
                                break;
                            }
                        case MedusaViewModel.Selected:
                            {
                                this.ClearSelectionCore();
                                if (this.previousSelectedIDs != null)
                                {
                                    this.SetSeriesSelection(this.previousSelectedIDs, new int[] { });
                                }
                                break;
                            }
                    }
                }
            }
        }
        /// <summary>
        /// Set only when entering the All view.
        /// </summary>
        private int[] previousSelectedIDs;

        /// <summary>
        /// Whether, and how, to color series upon plotting.
        /// </summary>
		[Browsable(false)]
		public ColorBy ColorSeriesBy
		{
			get { return this.coloring; }
			// A new value marks the coloring as chosen so UpdateColoring stops replacing it, syncs
			// the menu checks and rebuilds the plot; an unchanged value does nothing.
			set
			{
				if (this.coloring == value) return;
                this.coloringAssigned = true;

				this.coloring = value;
                foreach (ToolStripItem item in this.contextMenu.Items)
                {
                    ToolStripMenuItem i = item as ToolStripMenuItem;
                    if (i != null && i.Tag is ColorBy)
                    {
                        i.Checked = (ColorBy)i.Tag == value;
                    }
                }

				Repopulate();
			}
		}

        private bool legendHasShown = false;

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override int[] SelectedSamples
		{
			// Returns a copy of selIds, in ascending order.
			get
			{
                return this.selIds.ToArray();
			}
			// Clearing goes through ClearSelection, which notifies linked views of the removal;
			// the new ids are then added without a notification.
			set
			{
                ClearSelection();
                SetSeriesSelection(value, new int[] { });
			}
		}

        #endregion
    }
}
