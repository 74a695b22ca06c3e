/*
 * Draws a lineage tree of tracked features as horizontal tracks over a time axis, with forks
 * joining sibling tracks at their parent. A data-link selection change sets Root to the tree's
 * root. The Root setter then runs Populate, which collects the leaves through CollectTerms, fixes
 * tmin and tmax, and gives each leaf its own vertical slot in tracks. OnPaint walks upward from
 * those leaves, merging sibling pairs into their parent at the midpoint height and colouring each
 * frame segment by the selected measurement, normalised between minMeasure and maxMeasure. MapX
 * and MapY and their inverses convert frames and track heights into pixels inside chartBounds,
 * which OnSizeChanged recomputes and dragging shifts. Clicks move the frame cursor through the
 * active viewer's guide or through T.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

using Dundas.Charting.WinControl;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;

using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Utility;

namespace ValbeVio.MainGUI.Plots {
	/// <summary>
	/// Display lineage tracking structure
	/// </summary>
    [SpecAttribute(98), SpecAttribute(95), SpecAttribute(96), SpecAttribute(97)]
	public class LineagePlot : DataPlot, IFrameSynced {
        /// <summary>
        /// The setter normalises any feature to its tree's Root, so selecting any member of a tree
        /// shows the same layout. Assigning the tree already shown skips relayout. Assigning null
        /// clears the layout, because Populate empties tracks when root is null.
        /// </summary>
        public Feature Root {
            get { return root; }
            private set {
                if (value != null) {
                    value = value.Root;
                }

                // only populate if our datasource
                // has changed
                if (value != root) {
                    // The root field must be assigned before Populate, because Populate reads the
                    // field rather than the value.
                    root = value;
                    Populate();
                    Refresh();
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int Z {
            get { return z; }
            // Keeps the current T, taken from the guide when one is attached, and routes through
            // SetZT so that an attached guide receives the change.
            set {
                SetZT(value, (guide != null ? guide.T : t));
            }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int T {
            get {
                return t;
            }
            set {
                // Mirrors Z: keeps the current Z, from the guide if present, and routes through
                // SetZT.
                SetZT((guide != null ? guide.Z : z), value);
            }
        }
        [DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IFrameCursor Guide {
            get { return guide; }
            // Assigning does not register this control with the guide; cleanUp only removes it
            // from the guide on disposal.
            set { guide = value; }
        }

        public int ParentFormT {
            // Falls back to the plot's own T when no guide is attached. OnPaint and OnMouseClick both read it.
            get { return (guide != null ? guide.T : t); }
        }
        
        /// <summary>
        /// Get the measure name selected by the user from the menu. Returns MEASURE_NONE (i.e. "None") if there's none.
        /// </summary>
        public string SelectedXMeasurement
        {
            // Stays "None" until HandleXMeasSelection has set measurementHasBeenSelected, even if
            // XMeasure already holds a measure.
            get { return !measurementHasBeenSelected ? MEASURE_NONE : XMeasure.Name; }
        }

        /// <summary>
        /// Get the area used for color gradient
        /// </summary>
        private RectangleF GradientBounds {
            get {
                // Spans the same frames as the axis (tmin to tmax-1), lies 68 px below the axis
                // line and is 15 px high, under the measure label placed 38 px below. drawGradient
                // uses it, and so does the right-click test in OnMouseDown, which works even when
                // no gradient is drawn.
                return new RectangleF(
                        MapX(tmin), MapY(axispos)+68, MapX(tmax-1) - MapX(tmin), 15);
            }
        }

        public int TickHeight = 5;
        public int TrackSpacing = 10;
        public int NodeRadius = 5;
        public int TrackWidth = 2;
        public int SplitOffset = 5; // for time axis
        /// <summary>
        /// Vertical extent in track units that ScaleY divides the chart height by; Populate
        /// overwrites it on each layout.
        /// </summary>
        public float yMax = 100F;

        /// <summary>
        /// Set on each paint and read by the hover and click handlers; while it is still empty,
        /// neither handler matches the label.
        /// </summary>
        RectangleF measureTextBounds = RectangleF.Empty;
        /// <summary>
        /// Plot area in pixels; OnSizeChanged resets it and HandleDragScroll moves it without
        /// resizing.
        /// </summary>
        Rectangle chartBounds = Rectangle.Empty;
        /// <summary>
        /// Sample IDs of selected features that belong to one of the gallery's selected fields.
        /// </summary>
        HashSet<int> selectedIDs = new HashSet<int>();
        /// <summary>
        /// Height in track units for each feature. Populate fills the leaves; OnPaint adds inner
        /// nodes while it merges branches.
        /// </summary>
        Dictionary<Feature, float> tracks = new Dictionary<Feature,float>();
        /// <summary>
        /// Leaves in depth-first order (Child1 subtree before Child2), so sibling subtrees occupy
        /// adjacent slots.
        /// </summary>
        List<Feature> ends = new List<Feature>();

        /// <summary>
        /// Approximate number of tick intervals along the time axis.
        /// </summary>
        int tickCnt = 4;
        ToolTip tips = new ToolTip();

        private bool measurementHasBeenSelected, measurementHoveredOver;
        private bool repatingEnabled = true;
        private Point mouseDragStartPoint;

        public LineagePlot(FieldGallery gallery) {
            InitializeComponent();
            this.gallery = gallery;

            DoubleBuffered = true;
            BackColor = Color.White;

            tips.InitialDelay = 500;
            tips.AutoPopDelay = 8000;
            tips.ReshowDelay = 500;

            ShowTimeCursor = true;
            // When a main form exists and its tree view already has a feature selected, the
            // current selected samples are replayed as an added-only change, so Root is set at
            // construction.
            if (MainForm.Instance != null) {
                // as the lineage view is instantiated quite late in time, some 
                // user selections made earlier has not been registered on this view.  
                // We'll "forcefully and manually" enforce an update here.
                Feature selection = MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectedObject as Feature;
                if (selection != null) {
                    HandleDataSelectionChanged(null, new DataLinkEventArgs2(
                            DataLinker.Instance.GetSelectedSamples(),
                            new int[0]));
                }
            }

            // initialize local menu
            this.Controls.Clear();
            // Configures the base plot for one measurement, with a "None" choice, and a fresh
            // local context menu.
            this.AxisX.Enabled = AxisEnabled.True;
            this.xMeasurementSelection = MeasurementsAllowed.Single;
            this.includeNoneMeasurment = true;
            this.contextMenu = new ContextMenuStrip();
        }

        /// <summary>
        /// Override the base context menu
        /// </summary>
        protected override ContextMenuStrip ShowContextMenu(Point loc) {
            // no menu at all; no menu shown
            if (this.contextMenu == null) {
                // A null menu is returned unchanged and nothing is shown.
                return this.contextMenu;
            }

            // Items are rebuilt on every show so that colour scale entries do not accumulate;
            // choosing one calls SetColorScale.
            this.contextMenu.Items.Clear();
            ColorMenuUtil.AddColorScaleMenu(this.contextMenu.Items, false, this.colorScale, this.SetColorScale, null);
            this.contextMenu.Show(this, loc, ToolStripDropDownDirection.AboveLeft);
            return this.contextMenu;
        }

        /// <summary>
        /// Null is ignored, so colorScale always holds a scale for drawGradient and
        /// GetSegmentColor.
        /// </summary>
        public void SetColorScale(ColorScale colors) {
            if (colors != null) {
                this.colorScale = colors;
                this.Refresh();
            }
        }

        protected override void OnHandleDestroyed(EventArgs e) {
            base.OnHandleDestroyed(e);
        }

        protected override void HandleDataSelectionChanged(object sender, DataLinkEventArgs2 e) {
            // Ignores events raised by this control and any events while data-link listening is
            // off.
            if (!dataLinkListeningEnabled || this == sender) {
                return;
            }

            // Added IDs are resolved to features and kept only if a selected gallery field
            // contains them. They are then stored by SampleID.
            IEnumerable<Feature> added = e.GetAddedIdArray().Select(delegate(int id) {
                        return DataManager.Instance.GetFeatureObject(id);
                    });
            selectedIDs.UnionWith(added
                    .Where(delegate(Feature f) {
                        return gallery.SelectedFovs.Any(delegate (Field fov) {
                            return fov.Objects.Contains(f);
                        });
                    })
                    .Select(delegate(Feature f) {
                        return f.SampleID;
                    }));

            // Removed IDs are subtracted directly, without the field filter.
            selectedIDs.ExceptWith(e.GetRemovedIdArray());

            // Root becomes the first feature in the set's enumeration order that resolves to a
            // non-null object. An empty set gives null and clears the plot.
            this.Root = selectedIDs.Select(delegate(int id) {
                        return DataManager.Instance.GetFeatureObject(id);
                    })
                .FirstOrDefault(delegate(Feature feat) {
                    return feat != null;
                });
        }

        /// <summary>
        /// Lay out the tracks of the current lineage
        /// </summary>
        private void Populate() {

            // Clearing first leaves an empty layout when root is null.
            tracks.Clear();
            ends.Clear();
            if (root == null) {
                return;
            }

            // tmin is the root's start frame. CollectTerms raises tmax to one past the latest leaf
            // tail, and the increment adds one more. Example: leaves ending at frames 10 and 12
            // give 13, then tmax 14. The axis ends at tmax-1 = 13, where the last one-frame
            // segment ends.
            tmin = (float)root.Location.T;
            tmax = 0;
            CollectTerms(root, ends, ref tmax);
            tmax++;
            spacing = TrackSpacing;

            // locate axis above last line
            float basey = 50 - TrackSpacing * (ends.Count / 2) - TrackSpacing / 2;
            // Tracks are centred around 50 in a 100-unit height, using integer halves. Example: 4
            // leaves at spacing 10 give 50-20-5 = 25. With 12 leaves, 50-60-5 = -15 is clamped to
            // 10.
            if (basey < 10) {
                basey = 10;
            }

            firstTrackY = (float)basey;
            // Each leaf takes the next slot. With 4 leaves from 25, they sit at 25, 35, 45 and 55,
            // and basey ends at 65.
            for (int i = 0; i < ends.Count; i++) {
                tracks[ends[i]] = basey;
                basey += TrackSpacing;
            }
            // The axis sits 2 units below the slot after the last track (67 in the 4-leaf
            // example).
            axispos = basey + 2;
            // Adds a 10% margin below the axis but keeps at least 100, so small trees share one
            // vertical scale. In the example, 65*1.1 = 71.5 becomes 100.
            yMax = basey * 1.1F;
            if (yMax < 100) {
                yMax = 100;
            }
        }

        public bool RepaintingEnabled {
            // When false, OnPaint returns before even the base painting.
            get { return repatingEnabled; }
            set { repatingEnabled = value; }
        }

        private void cleanUp() {
            // Called from Dispose so that the guide stops holding this control.
            if (guide != null) {
                guide.Remove(this);
            }
        }

        /// <summary>
        /// Rebuilds the layout from the current root and repaints, without any change of Root.
        /// </summary>
        public void ForceUpdate() {
            Populate();
            Refresh();
        }

        #region IFrameSynced Members

        void IFrameSynced.Sync(FrameDims dims, SeekContext context) {
            float f = guide.T;
            // Applies the guide's Z and T directly rather than through SetZT, which would hand the
            // values back to the guide.
            SetZTCore(guide.Z, guide.T);
        }

        public void SetZT(int z, int t) {
            // With a guide, the guide receives the values along with this control as the source.
            // Without one, they are stored locally.
            if (guide != null)
                guide.Set(z, t, this);
            else
                SetZTCore(z, t);
        }

        /// <summary>
        /// Returns whether a repaint happened; a hidden control stores Z and T but does not
        /// refresh.
        /// </summary>
        protected virtual bool SetZTCore(int z, int t) {
            this.z = z;
            this.t = t;
            if (Visible) {
                Refresh();
                return true;
            }
            return false;
        }
        #endregion

        #region Events

        protected override void OnSizeChanged(EventArgs e) {
            base.OnSizeChanged(e);
            // Shrinks the client area by 10% of its size on each side, then moves the left edge 10
            // px right while keeping the right edge. Example: 500x300 gives (50,30,400,240), then
            // X 60 and width 390. Any drag offset is discarded.
            chartBounds = Rectangle.Inflate(this.ClientRectangle, -this.Width / 10, -this.Height / 10);
            chartBounds.X += 10;
            chartBounds.Width -= 10;
            // Recomputes the layout because the track heights depend on the control's state, then
            // repaints.
            Populate();
            Refresh();
        }
        // collect all "shown" cell ojbects
        private List<Feature> GetAllShownTracks() {
            // Requires a non-null Root, because CollectTracks reads the children of the node it
            // receives.
            return CollectTracks(Root);
        }
        /// <summary>
        /// Pre-order list: the node, then the whole Child1 subtree, then the Child2 subtree. Unlike
        /// CollectTerms, it includes inner nodes.
        /// </summary>
        private List<Feature> CollectTracks(Feature feat)
        {
            List<Feature> features = new List<Feature>();
            features.Add(feat);
            if (feat.Child1 != null) {
                features.AddRange(CollectTracks(feat.Child1));
            }
            if (feat.Child2 != null) {
                features.AddRange(CollectTracks(feat.Child2));
            }
            return features;
        }

        /// <summary>
        /// Derived classes return a string of tab-delimited data for pasting into spreadsheets.
        /// </summary>
        /// <returns></returns>
        public override string GetChartDataString() {
            // Column the measurement value is imported based on if 
            // time conversion is enabled.
            bool dataWithTimeConversion = !string.IsNullOrEmpty(XTimeUnitLabel);

            // Add the measure name to header
            string header = string.Format("{0}{1}", GlobalOperations.FormatMeasurementNamesWithCalibration(gallery.ActiveFov, XMeasure.Name, XDistanceUnitLabel, XTimeUnitLabel), '\n');

            // Identify all cell objects on display
            List<Feature> tracks = GetAllShownTracks();

            // track the first and last frame used
            int firstT = (int)tmax;
            // Starting with firstT at tmax and lastT at tmin lets Min and Max shrink to the real
            // span. Example: tracks 3-7 and 8-12 give rows for frames 3 to 12.
            int lastT = (int)tmin;

            // Add "name" rows for each cell for data columns
            header = string.Format(dataWithTimeConversion ? "{0}Time{1}Frame{1}" : "{0}Frame{1}", header, '\t');
            for (int i = 0; i < tracks.Count; i++) {
                // One column per track, in the pre-order of CollectTracks, headed by the track's
                // name.
                header = header + tracks[i].Name + '\t';

                // track the first and last snapshot 
                firstT = System.Math.Min(firstT, tracks[i].TrajectoryHead.T);
                lastT = System.Math.Max(lastT, tracks[i].TrajectoryTail.T);
            }
            header = header + '\n';

            // Track the data associated with the track onto rows
            string dataToShow = string.Empty;
            // One row per frame. When a time unit label is set, a scaled time column precedes the
            // raw frame number.
            for (int i = firstT; i <= lastT; i++) {
                if (dataWithTimeConversion) {
                    dataToShow = string.Format("{0}{1}{2}", dataToShow, i * this.TimeScaleBy, "\t");
                }

                // Added non-time converted frame number
                dataToShow = string.Format("{0}{1}{2}", dataToShow, i, "\t");

                foreach (Feature track in tracks) {
                    int sampleID = DataManager.Instance.GetSampleID(track);
                    // The value is looked up by sample ID at that frame. NaN is written as an
                    // empty cell, so every row keeps the same number of columns.
                    double val = DataManager.Instance.GetValueAt(this.XMeasure.Name, sampleID, 0, i);
                    dataToShow = string.Format("{0}{1}{2}",
                            dataToShow, (double.IsNaN(val) ? "" : val.ToString()), '\t');
                }
                dataToShow = string.Format("{0}{1}", dataToShow, '\n');
            }
            return header + dataToShow;
        }

        #endregion

        /// <summary>
        /// Display the plot as nodes and symmetric segments
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e) {
            if (!RepaintingEnabled) {
                return;
            }
            base.OnPaint(e);

            // Nothing is drawn without a root or when the plot area is under 20 px in either
            // direction.
            if (this.root == null || chartBounds.Width < 20 || chartBounds.Height < 20) {
                return;
            }

            // No data selected; or this is a cloud; not a lineage tree; then end here
            if (tmax - tmin <= 1 || root.Type != FeatureType.LineageTree) {
                return;
            }

            // Past this point, the root is a lineage tree spanning more than one time unit.
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            e.Graphics.Clear(Color.White);
            // The container isolates the drawing state until the EndContainer call at the end.
            GraphicsContainer gs = e.Graphics.BeginContainer();
            float x1 = 0, y1 = 0, x2 = 0, y2 = 0;

            using (Pen gridPen = new Pen(Color.Empty, 0)) {
                using (SolidBrush gridBrush = new SolidBrush(Color.Black)) {
                    Font gridFont = new Font(FontFamily.GenericSansSerif, 8);
                    gridPen.Color = Color.Black;

                    // base time axis
                    y1 = axispos;
                    gridPen.Width = 0.1F;
                    // The axis runs from the first frame to tmax-1, the end of the last frame
                    // segment.
                    e.Graphics.DrawLine(gridPen, MapX(tmin), MapY(axispos), MapX(tmax - 1), MapY(axispos));
                    // Example: tmin 0 and tmax 14 give tickStep (14+1)/4 = 3 and timeLimit 1.
                    // Ticks are drawn at 0, 3, 6, 9 and 12, since 14-12 = 2 > 1.
                    int tickStep = Math.Max(1, ((int)(tmax - tmin) + 1) / tickCnt);
                    int timeLimit = tickStep / 3;

                    // tick marks
                    gridPen.Width = 0.1F;
                    for (float i = tmin; i <= tmax; i += tickStep) {
                        if (tmax - i > timeLimit) {
                            e.Graphics.DrawLine(gridPen, MapX(i), MapY(y1), MapX(i), MapY(y1) - 5);
                            // Labels show the frame scaled by TimeScaleBy, offset 8 px left of the
                            // tick.
                            e.Graphics.DrawString((i*TimeScaleBy).ToString(), gridFont, gridBrush, MapX(i) - 8, MapY(y1) + 12);
                        }
                    }

                    // the last tick marks
                    e.Graphics.DrawLine(gridPen, MapX(tmax - 1), MapY(y1), MapX(tmax - 1), MapY(y1) - 3);
                    // A shorter final tick marks tmax-1, with the time unit label drawn one line
                    // below its value.
                    e.Graphics.DrawString(((tmax-1)*TimeScaleBy).ToString(), gridFont, gridBrush, MapX(tmax - 1) - 8, MapY(y1) + 12);
                    e.Graphics.DrawString(xTimeUnitLabel, gridFont, gridBrush, MapX(tmax - 1) - 8, MapY(y1) + 24);

                    // measure text
                    float textWidth = MapX(tmax) - MapX(tmin);
                    // The label area is recomputed on every paint. While the mouse hovers over it,
                    // the label is drawn in bold red.
                    measureTextBounds = new RectangleF(MapX(tmin), MapY(axispos)+38, textWidth, 15);
                    using (Font f = new Font("Arial", 10, measurementHoveredOver ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Point))
                    using (StringFormat format = new StringFormat()) 
                    using (Brush b = new SolidBrush(measurementHoveredOver ? Color.Red : Color.Black)){
                        format.Alignment = StringAlignment.Center;
                        format.LineAlignment = StringAlignment.Center;
                        // Uses SelectedXMeasurement, so the label reads "None" until a measurement
                        // is chosen.
                        string labelText = GlobalOperations.FormatMeasurementNamesWithCalibration(gallery.ActiveFov, SelectedXMeasurement, XDistanceUnitLabel, XTimeUnitLabel, true);
                        e.Graphics.DrawString(labelText, f, b, measureTextBounds, format);
                    }

                    // The gradient appears only after a real measurement has been selected.
                    if (measurementHasBeenSelected && this.XMeasure.Name != MEASURE_NONE) {
                        drawGradient(e, gridBrush, gridFont);
                    }

                    // draw current time
                    int ptime = ParentFormT;
                    // The time cursor line ends at the axis height captured here, before y1 is
                    // reused for tracks.
                    float drawEnd = y1;
                    gridPen.Color = Color.Olive;
                    // Works on a copy of the leaves and replaces nodes by their parents until the
                    // root is reached. Each pass either merges one adjacent sibling pair or
                    // advances one node that has no sibling waiting.
                    List<Feature> nodes = new List<Feature>(ends);

                    Pen segmentPen = null;
                    while (nodes.Count > 0) {
                        // Lineage has a fork
                        int i = 0;
                        // Finds the first adjacent pair that shares a parent. Depth-first leaf
                        // order, kept through each merge, places siblings next to each other.
                        for (; i < nodes.Count - 1 && nodes[i].Parent != nodes[i + 1].Parent; i++) {
                        }

                        if (i < nodes.Count - 1) {
                            // draw the fork
                            y1 = tracks[nodes[i]];
                            y2 = tracks[nodes[i + 1]];
                            float yjoin = (y1 + y2) / 2;
                            // Both branches start at the first sibling's start frame. Example:
                            // children start at frame 10 at heights 25 and 35. A stub runs from 9
                            // to 9.5 at height 30, a vertical runs at 9.5 from 25 to 35, and short
                            // lines reach frame 10 at each height.
                            x1 = (float)nodes[i].Location.T;

                            segmentPen = gridPen;

                            // basic fork graphics
                            gridPen.Width = 0.1F;
                            e.Graphics.DrawLine(gridPen, MapX(x1 - 1), MapY(yjoin), MapX(x1 - 0.5F), MapY(yjoin));
                            e.Graphics.DrawLine(gridPen, MapX(x1 - 0.5F), MapY(y1), MapX(x1 - 0.5F), MapY(y2));
                            e.Graphics.DrawLine(gridPen, MapX(x1 - 0.5F), MapY(y1), MapX(x1), MapY(y1));
                            e.Graphics.DrawLine(gridPen, MapX(x1 - 0.5F), MapY(y2), MapX(x1), MapY(y2));

                            //Draw the continuous color
                            gridPen.Width = ScaleY(2);
                            DrawTrack(e.Graphics, gridPen, nodes[i], MapX(x1), ScaleX(1), ptime, MapY(y1));
                            DrawTrack(e.Graphics, gridPen, nodes[i + 1], MapX(x1), ScaleX(1), ptime, MapY(y2));

                            // track parent position
                            tracks[nodes[i].Parent] = yjoin;
                            // The pair collapses into the parent, so the list shrinks by one.
                            nodes[i] = nodes[i].Parent;
                            nodes.RemoveAt(i + 1);
                        } else {
                            // Just lineage without a fork
                            // root of lineage
                            i = 0;
                            // Finds the first node that is the root or whose parent lacks one of
                            // the two children. Nodes whose parent has two children wait until
                            // their sibling can merge with them.
                            for (; i < nodes.Count && nodes[i].Parent != null && nodes[i].Parent.Child1 != null && nodes[i].Parent.Child2 != null; i++) {
                            }

                            if (i < nodes.Count) {
                                y1 = tracks[nodes[i]];
                                x1 = (float)nodes[i].Location.T;
                                gridPen.Width = ScaleY(2);

                                //Draw the continuous color
                                DrawTrack(e.Graphics, gridPen, nodes[i], MapX(x1), ScaleX(1), ptime, MapY(y1));
                                // Drawing the root ends the loop, even if other nodes remain in
                                // the list.
                                if (nodes[i].Parent == null) {
                                    break;
                                }
                                // A single-child parent continues at its child's height.
                                tracks[nodes[i].Parent] = y1;
                                nodes[i] = nodes[i].Parent;
                            } else if (nodes.Count > 0) {
                                // No node can merge or advance, so the last node is dropped. This
                                // logs the problem and guarantees that the loop ends.
                                LogMessenger.Default.Error("Invalid trajectory lineage structure.  Attempting to repair...");
                                nodes.RemoveAt(nodes.Count - 1);
                            }
                        }
                    }

                    // Example: spacing 10, 4 leaves and axispos 67 give a red line from height 7
                    // down to the axis.
                    if ((ptime >= tmin && ptime < tmax) && ShowTimeCursor) {
                        //Draw Cursor Line
                        x1 = Math.Max(ptime, tmin);
                        gridPen.Color = Color.Red;
                        gridPen.Width = 0.1F;
                        e.Graphics.DrawLine(gridPen, MapX(x1), MapY(axispos - spacing * (ends.Count + 2)), MapX(x1), MapY(drawEnd));

                        //Draw Cursor Text
                        if( MathUtil.Between<float>(ptime, tmin+1, tmax-2)){
                            // The frame label is shifted left by 5, 8 or 11 px for one-, two- or
                            // three-plus-digit frames.
                            e.Graphics.DrawString(ptime.ToString()+" frame", gridFont, gridBrush, MapX(x1) - (ptime < 10 ? 5f : ptime < 100 ? 8 : 11), MapY(axispos - spacing * (ends.Count + 2)) - 15);
                        }
                    }
                }
            }

            e.Graphics.EndContainer(gs);
        }

        /// <summary>
        /// Draw the color gradient and its scale
        /// </summary>
        /// <param name="e"></param>
        /// <param name="brush"></param>
        /// <param name="font"></param>
        private void drawGradient(PaintEventArgs e, SolidBrush brush, Font font) {
            // The colour scale's blend fills the gradient, and five labels mark 0, 1/4, 1/2, 3/4
            // and all of the measure range. Example: min 2 and max 10 give 2, 4, 6, 8 and 10
            // before conversion.
            RectangleF gradientBounds = this.GradientBounds;
            //Draw Gradient
            using (LinearGradientBrush gradientBrush = new LinearGradientBrush(
                    gradientBounds, Color.Black, Color.Black, 0, false)) {
                gradientBrush.InterpolationColors = colorScale.ToColorBlend();
                e.Graphics.FillRectangle(gradientBrush, gradientBounds);
            }

            // draw gradient scale
            for (int i = 0; i < 5; i++) {
                float x = gradientBounds.X + i / 4F * (gradientBounds.Right - gradientBounds.X);
                double measUnitScale =  minMeasure + (maxMeasure - minMeasure) * (i/4F);
                // Each mark passes through ScaleConverter.Scale with the spatial and time factors
                // and the measure's degree, then is rounded to an integer.
                string measMark = Math.Round(ScaleConverter.Scale(measUnitScale, this.scaleBy, this.timeScaleBy, DataManager.Instance.GetDegree(this.XMeasure.Name), false)).ToString();

                e.Graphics.DrawString(measMark, font, brush, x - 8, gradientBounds.Bottom + 5);
            }
        }

        // convert measured value to screen size
        private float ScaleY(float y) {
            // Example: a chart height of 240 and yMax 100 give 2.4 px per track unit.
            return y * chartBounds.Height / yMax;
        }

        // convert measured value to screen location
        private float MapY(float y) {
            return ScaleY(y) + chartBounds.Y;
        }

        // convert timestamp to size
        private float ScaleX(float x) {
            // Divides the width over 1+tmax-tmin frames. Example: width 390 with tmin 0 and tmax
            // 14 gives 26 px per frame.
            return x * chartBounds.Width / (1 + tmax - tmin);
        }

        // convert timestamp to screen location
        private float MapX(float x) {
            // Results left of the control are clamped to 0.
            return Math.Max(0, ScaleX(x - tmin) + chartBounds.X);
        }

        // convert screen to timestamp
        private float UnmapX(float x) {
            // Inverse of MapX for positions that are not clamped.
            return tmin + (x - chartBounds.X) / ScaleX(1);
        }

        // convert screen to positon second axis (trajectory)
        private float UnmapY(float y) {
            // Inverse of MapY, written relative to the first track. It equals (y - chartBounds.Y)
            // / ScaleY(1).
            return (y - MapY(firstTrackY)) / ScaleY(1) + firstTrackY;
        }

        // figure out which trajectory is selected
        private Feature HitTest(int xPos, int yPos) {
            // A hit lies within 1 track unit of a track's height and strictly between its start
            // frame and tail+1. This also matches inner nodes added during painting, and the first
            // match in dictionary order is returned.
            float x = UnmapX(xPos);
            float y = UnmapY(yPos);
            float delta = 1;

            foreach (var track in tracks) {
                if (y > track.Value - delta && y < track.Value + delta
                    && x > track.Key.Location.T	&& x < track.Key.TrajectoryTail.T + 1) {
                    return track.Key;
                }
            }
            return null;
        }

        // respond to a user doesn't typed doesn't have modifier keys and pressed down on this control
        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);
            // Clicks are ignored while a menu is open.
            if (GetActiveMenu() != null) {
                return;
            }
            if(e.Button == MouseButtons.Right){
                if (GradientBounds.Contains(e.Location)) {
                    // show color scale context menu
                    this.ShowContextMenu(e.Location);
                    return;
                }
            }
            // A hit track becomes the tree view's selected object.
            Feature obj = HitTest(e.X, e.Y);
            if (obj != null) {
                MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectedObject = obj;
            }
            if (measureTextBounds.Contains(e.Location)) {
                // Show the variable selection if click upon the graph's xlabel (which is also an identifier of the variable itself)
                if (this.xMeasSelector == null || !this.measurementHasBeenSelected) {
                    if (!this.measurementHasBeenSelected) {
                        this.XMeasure = new Measure(MEASURE_NONE);
                    }
                    this.InitMeasSelectors();
                }

                xMeasSelector.ShowMenu(e.Location);
            } else {
                // Any other press records the start point for drag panning.
                mouseDragStartPoint = e.Location;
            }
        }

        // respond to a user pressed down the mouse and then move around the control
        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);

            // if a menu is active, ignore this
            if (GetActiveMenu() != null) {
                return;
            }

            // when horizontal axis label highlighted, change mouse cursor and repaint
            bool hovered = measureTextBounds.Contains(e.Location);
            // A change in hover state only repaints. Tooltip and drag handling wait for the next
            // move.
            if (hovered != measurementHoveredOver) {
                measurementHoveredOver = hovered;
                Invalidate();
            } else if (root == null) {
                tips.Active = false;
            } else {
                Feature f = HitTest(e.X, e.Y);

                // show diagram
                if (f != null) {
                    // The text is set only while the tooltip is inactive, so moving along the same
                    // track does not reset it.
                    if (!tips.Active) {
                        tips.SetToolTip(this, string.Format("{0}  T={1}-{2}",
                                f.Name, f.Location.T, f.TrajectoryTail.T));
                        tips.Active = true;
                    }
                } else {
                    // Dragging pans only while the pointer is off a track and the control has
                    // focus.
                    tips.Active = false;

                    // if the left button depressed, drag the graph
                    if (e.Button == MouseButtons.Left && Focused) {
                        // Pan with the left mouse button
                        HandleDragScroll(e.Location);
                    }
                }
            }
        }

        protected void HandleDragScroll(Point draggedLocation) {
            // The chart moves by half the remaining mouse offset, and the start point advances by
            // the same amount. Example: a 20 px move shifts 10 px, and a further event with no
            // movement shifts 5 more.
            int dx = (draggedLocation.X - mouseDragStartPoint.X) / 2;
            int dy = (draggedLocation.Y - mouseDragStartPoint.Y) / 2;
            mouseDragStartPoint = new Point(
                    mouseDragStartPoint.X + dx,
                    mouseDragStartPoint.Y + dy);

            // toss invalid drag events
            if (chartBounds.Left + dx < 5 && dx < 0) {
                dx = 5 - this.chartBounds.Left;
            }
            if (chartBounds.Top + dy < 0 && dy < 0) {
                dy = -this.chartBounds.Top;
            }
            if (chartBounds.Right + dx > DisplayRectangle.Width - 5) {
                dx = DisplayRectangle.Width - 5 - this.chartBounds.Right;
            }
            if (chartBounds.Bottom + dy > DisplayRectangle.Height) {
                dy = (DisplayRectangle.Height - this.chartBounds.Bottom);
            }

            // Only the location moves. A resize resets chartBounds through OnSizeChanged.
            this.chartBounds.Location = new Point(
                    this.chartBounds.Location.X + dx,
                    this.chartBounds.Location.Y + dy);
            Refresh();
        }

        // respond to a user pressed and released on this control without typing any modifieres
        protected override void OnMouseClick(MouseEventArgs e) {
            if (GetActiveMenu() != null) {
                return;
            }
            // change the current time in the frame cursor
            double pos = UnmapX(e.X);
            // Clicks outside the first frame to tmax-1 do nothing.
            if (pos < tmin || pos > tmax - 1) {
                return;
            }

            // Select the closer frame
            if (pos > ParentFormT) {
                pos = ((pos - ParentFormT) < 1) ? Math.Ceiling(pos) : Math.Round(pos);
            } else if (pos < ParentFormT) {
                pos = ((ParentFormT - pos) < 1) ? Math.Floor(pos) : Math.Round(pos);
            }

            // The result is capped at tmax-2, the last leaf's tail frame.
            pos = Math.Min((double)tmax - 2, pos);
            // The active MDI viewer's guide receives the frame. Otherwise T is set here, which
            // routes through SetZT.
            IViewerForm viewForm = MainForm.Instance.ActiveMdiChild as IViewerForm;
            if (viewForm != null) {
                viewForm.Viewer.Guide.T = (int)pos;
            } else {
                T = (int)pos;
            }
        }

        private Color GetSegmentColor(Feature obj, int tToUse) {
            Color result = this.colorScale.Stops[0].Color;
            // The first colour stop is used when no measurement is selected or when the range has
            // zero width.
            if (!measurementHasBeenSelected || minMeasure == maxMeasure) {
                return result;
            }

            // Uses the value at this frame and the current Z, falling back to the feature's
            // frame-independent value when that is NaN.
            double val = DataManager.Instance.GetValueAt(this.XMeasure.Name, obj.SampleID, double.NaN, z, tToUse);
            if (double.IsNaN(val)) {
                val = DataManager.Instance.GetValue(XMeasure.Name, obj.SampleID, double.NaN);
            }

            // Transform the measured value to [0, 1] in the view of the user defined 
            // minimum/maximum values
            val = (MathUtil.Clamp(val, minMeasure, maxMeasure) - minMeasure) / (maxMeasure - minMeasure);

            // Falling to the Nan/Infinity cases; use first-stop color
            if (!double.IsNaN(val)) {
                result = colorScale.GetColor(val);
            }
            return result;
        }

        private void DrawTrack(Graphics g, Pen pen, Feature track, float x, float stepX, int xmax, float y) {
            // One colour is computed for each frame in the track's range, starting at track.T. One
            // segment stepX wide is drawn per frame up to TrajectoryTailWithXY, indexing the cache
            // by offset from track.T.
            int range = track.GetTrackRange().T.Extent;
            Color[] colorCache = new Color[range];
            for (int i = 0; i < range; i++) {
                colorCache[i] = GetSegmentColor(track, track.T + i);
            }

            // Track each pixel on the x-axis; find the corresponding colors
            float pixelX = x;
            for (int i = track.T; i < track.TrajectoryTailWithXY.T + 1; i++) {
                pen.Color = colorCache[i - (track.T)];
                g.DrawLine(pen, pixelX, y, pixelX + stepX, y);
                pixelX += stepX;
            }
        }

        private void DrawNode(Graphics g, SolidBrush brush, Feature track, float x, float y, RectangleF bnds) {
            // The node is coloured by its start frame. bnds is a struct copy, so the offset does
            // not change the caller's rectangle.
            brush.Color = GetSegmentColor(track, (int)(track).Location.T);
            bnds.Offset(x, y);
            g.FillEllipse(brush, bnds);
        }

        /// <summary>
        /// Depth-first descent, Child1 before Child2, even when only Child2 exists. Each leaf is
        /// appended and raises maxT to its tail frame + 1.
        /// </summary>
        private static void CollectTerms(Feature f, List<Feature> terms, ref float maxT) {
            if (f.Child1 != null) {
                CollectTerms(f.Child1, terms, ref maxT);
                if (f.Child2 != null) {
                    CollectTerms(f.Child2, terms, ref maxT);
                }
            } else if (f.Child2 != null) {
                CollectTerms(f.Child2, terms, ref maxT);
            } else {
                terms.Add(f);

                // track the last frame (NOT snapshot) as time scale
                maxT = Math.Max(maxT, (float)f.TrajectoryTailWithXY.Location.T + 1);
            }
        }

        /// <summary>
        /// Control be enabled when measurement is selected.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void HandleXMeasSelection(object sender, EventArgs e) {
            base.HandleXMeasSelection(sender, e);

            // The flag enables colouring and the gradient, and RefreshMinMax recomputes the range
            // they use.
            measurementHasBeenSelected = true;
            this.RefreshMinMax();
        }


        /// <summary>
        /// Determine the minimum and maximum measure values observed in this 
        /// view.  Save it to local member for later display.
        /// </summary>
        private void RefreshMinMax() {
            // min and max start at the int extremes and are narrowed by every non-NaN value
            // retrieved for the current Z and T.
            double[][] data = RetrieveData(XMeasure, z, t, ids, scaleBy, timeScaleBy);

            double min = int.MaxValue, max = int.MinValue;

            // Gather minimum and maximum
            int i, j;
            for(i = 0; i < data.Length; i++)
                for (j = 0; j < data[i].Length; j++) {
                    if (!double.IsNaN(data[i][j])) {
                        min = Math.Min(min, data[i][j]);
                        max = Math.Max(max, data[i][j]);
                    }
                }

            // Also consider the entire range of data when calculating 
            // minimum/maximum
            int[] idsFlatten = ArrayUtil.Flatten(ids);
            // Every ID's full series is also scanned, so the colour range stays fixed as the time
            // cursor moves.
            for (int k = 0; k < idsFlatten.Length; k++) {
                double[] values = DataManager.Instance.GetSeries(XMeasure.Name, idsFlatten[k]);
                for (int l = 0; l < values.Length; l++) {
                    if (!double.IsNaN(values[l])) {
                        min = Math.Min(min, values[l]);
                        max = Math.Max(max, values[l]);
                    }
                }
            }

            minMeasure = min;
            maxMeasure = max;
        }

        public override Bitmap CaptureImage() {
            // Renders the control at its current size; the caller owns the returned bitmap.
            Bitmap map = new Bitmap(this.Bounds.Width, this.Bounds.Height);
            DrawToBitmap(map, new Rectangle(0, 0, map.Width, map.Height));
            return map;
        }

        /// <summary>
        /// tmin is the root's start frame and tmax the last leaf tail + 2. axispos and firstTrackY
        /// are in track units, and spacing copies TrackSpacing.
        /// </summary>
        private float tmin, tmax, spacing, axispos, firstTrackY;
        /// <summary>
        /// These defaults hold until RefreshMinMax runs on measurement selection.
        /// </summary>
        private double minMeasure = 0;
        private double maxMeasure = 1;

        private Feature root;
        /// <summary>
        /// Local Z and T are used only when no guide is attached.
        /// </summary>
        private int z, t;
        private IFrameCursor guide;
        private ColorScale colorScale = ColorScale.Rainbow3;

        /// <summary>
        /// Supplies the selected fields for filtering selections and the active field for label
        /// formatting.
        /// </summary>
        private FieldGallery gallery;

        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            // Detaches from the guide before the components are disposed.
            cleanUp();
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
