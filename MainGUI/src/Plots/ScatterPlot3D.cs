/*
 * Shows a 3D scatter plot of three chosen measures over a set of samples, with the drawing and the
 * ellipse regions handled by a ScatterPlot3DPanel. Populate caches z, t, samples, groups and
 * measures, rebuilds the three axis selector labels, and then PopulateData fetches the data for
 * each axis through DataPlot.RetrieveData and passes it to the panel. Repopulate replays the
 * cached call when a scale factor changes or the control becomes visible. Frame sync updates the
 * cached z and t, and redraws only on user seeks. Ellipse edits go through the panel and are
 * reported through EllipseModified or EllipseListModified, and the gate button opens a popout copy
 * of the plot next to a classification panel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using VolumeRender;
using DravoNia.Imaging;
using DravoNia.Imaging.Processors;
using DravoNia.Utility;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace ValbeVio.MainGUI.Plots
{
    public class ScatterPlot3D : UserControl, IPlot, IFrameSynced, ICornerChart
    {
        /// <summary>
        /// Raised only by SetEllipseList, with a read-only view of the panel's list after it has
        /// been replaced.
        /// </summary>
        public event EventHandler<EllipseListModifiedEventArgs> EllipseListModified;
        /// <summary>
        /// Raised by AddEllipse, SetEllipse and RemoveEllipse, and by the panel's EllipseChanged
        /// through HandleEllipseChanged.
        /// </summary>
        public event EllipseModifiedEventHandler EllipseModified;

        /// <summary>
        /// The current axis measures stay null until Populate or InitMeasSelectors assigns them,
        /// and PopulateData does nothing while any of the three is null.
        /// </summary>
        private Measure xMeasure;
        private Measure yMeasure;
        private Measure zMeasure;
        /// <summary>
        /// The last Populate arguments are cached here so Repopulate can replay them, and SetZTCore
        /// also overwrites lastZ and lastT.
        /// </summary>
        private int lastZ;
        private int lastT;
        private Measure[][] lastMeasures;
        private int[][] lastSamples;
        private object[] lastGroups;
        private ScatterPlot3DPanel panel;
        private SingleSelectLabel xMeasSelector;
        private SingleSelectLabel yMeasSelector;
        private SingleSelectLabel zMeasSelector;
        private Button gateButton;
        private IFrameCursor guide;
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;

        /// <summary>
        /// Same test as OnVisibleChanged, and used by the scale setters so they rebuild data only
        /// while the control can be shown.
        /// </summary>
        public bool Active
        {
            get
            {
                return Visible && !Disposing && CanFocus;
            }
        }

        public Measure[][] Measures
        {
            get
            {
                return lastMeasures;
            }
        }

        /// <summary>
        /// Setting the same reference does nothing, and a new measure only pushes its Name to the
        /// panel's axis label, so the caller must run PopulateData to refresh the points.
        /// </summary>
        public Measure ZMeasure
        {
            get
            {
                return zMeasure;
            }
            set
            {
                if (zMeasure != value)
                {
                    zMeasure = value;
                    panel.ZMeasurement = zMeasure.Name;
                }
            }
        }

        public Measure YMeasure
        {
            get
            {
                return yMeasure;
            }
            set
            {
                if (yMeasure != value)
                {
                    yMeasure = value;
                    panel.YMeasurement = yMeasure.Name;
                }
            }
        }

        public Measure XMeasure
        {
            get
            {
                return xMeasure;
            }
            set
            {
                if (xMeasure != value)
                {
                    xMeasure = value;
                    panel.XMeasurement = xMeasure.Name;
                }
            }
        }

        public bool EllipseControlsEnabled
        {
            get
            {
                return panel.EllipseControlsEnabled;
            }
            set
            {
                panel.EllipseControlsEnabled = value;                
            }            
        }

        public int SelectedEllipseIndex
        {
            get
            {
                return panel.SelectedEllipseIndex;
            }
            set
            {
                panel.SelectedEllipseIndex = value;
            }
        }

        public Point3F ChartRangeStart
        {
            get
            {
                return panel.ChartRangeStart;
            }
        }

        public Point3F ChartRangeEnd
        {
            get
            {
                return panel.ChartRangeEnd;
            }
        }

        /// <summary>
        /// True when the panel reports zero or fewer points, for example before any Populate with
        /// complete data.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return panel.PointCount <= 0;
            }
        }

        /// <summary>
        /// One factor passed to RetrieveData for all three axes, and a change repopulates only
        /// while Active.
        /// </summary>
        public double ScaleBy
        {
            get
            {
                return scaleBy;
            }
            set
            {
                if (value != scaleBy)
                {
                    scaleBy = value;

                    if (Active)
                    {
                        Repopulate();
                    }
                }
            }
        }

        /// <summary>
        /// The comparison uses a tolerance of double.Epsilon, so only a value that is practically
        /// identical is treated as unchanged and skips Repopulate.
        /// </summary>
        public double ZScaleBy
        {
            get
            {
                return zScaleBy;
            }
            set
            {
                if (Math.Abs(value - zScaleBy) < double.Epsilon)
                {
                    return;
                }

                zScaleBy = value;

                if (Active)
                {
                    Repopulate();
                }
            }
        }

        public double TimeScaleBy
        {
            get
            {
                return timeScaleBy;
            }
            set
            {
                if (value != timeScaleBy)
                {
                    timeScaleBy = value;

                    if (Active)
                    {
                        Repopulate();
                    }
                }
            }
        }

        public bool ShowTimeCursor { get; set; }

        /// <summary>
        /// All three scale factors start at 1.
        /// </summary>
        protected double scaleBy = 1, timeScaleBy = 1, zScaleBy = 1;

        public ScatterPlot3D() { Init(); }
        /// <summary>
        /// The control is registered with the designer container before Init builds its children.
        /// </summary>
        public ScatterPlot3D(IContainer container) { container.Add(this); Init(); }

        /// <summary>
        /// InitializeComponent must run first because it creates tableLayoutPanel1, and the panel
        /// fills row 0 across all four columns, leaving row 1 for the selectors and the gate
        /// button.
        /// </summary>
        private void Init()
        {
            InitializeComponent();

            panel = new ScatterPlot3DPanel { Dock = DockStyle.Fill };
            panel.EllipseChanged += HandleEllipseChanged;

            tableLayoutPanel1.Controls.Add(panel, 0, 0);
            tableLayoutPanel1.SetColumnSpan(panel, 4);
        }

        public void Repopulate()
        {
            Populate(lastZ, lastT, lastSamples, lastGroups, lastMeasures);
        }

        /// <summary>
        /// Caches the inputs first so Repopulate and the popout can replay them, then reduces each
        /// measure array to its first element. Example: measures {A1,A2},{B},{C},{D} give X=A1, Y=B
        /// and Z=C, while D is ignored. The selectors are rebuilt before these three override the
        /// axes, and with fewer than three arrays the axes keep the values InitMeasSelectors chose.
        /// </summary>
        public void Populate(int z, int t, int[][] samples, object[] groups, params Measure[][] measures)
        {
            lastMeasures = measures;
            lastSamples = samples;
            lastGroups = groups;
            lastZ = z;
            lastT = t;

            Measure[] populatedMeasures = 
                measures == null ? null : Array.ConvertAll(measures, measArray => ArrayUtil.First(measArray));
            InitMeasSelectors();
            if (populatedMeasures != null && populatedMeasures.Length >= 3)
            {
                XMeasure = populatedMeasures[0];
                YMeasure = populatedMeasures[1];
                ZMeasure = populatedMeasures[2];
            }

            PopulateData();
        }

        /// <summary>
        /// Fetches one jagged array per axis for the cached z, t and samples, all with the same
        /// scaleBy, and gives them to the panel together.
        /// </summary>
        private void PopulateData()
        {
            if (lastSamples == null || lastGroups == null || xMeasure == null || yMeasure == null || zMeasure == null)
            {
                return;
            }

            double[][] xData = DataPlot.RetrieveData(xMeasure, lastZ, lastT, lastSamples, scaleBy, 1d);
            double[][] yData = DataPlot.RetrieveData(yMeasure, lastZ, lastT, lastSamples, scaleBy, 1d);
            double[][] zData = DataPlot.RetrieveData(zMeasure, lastZ, lastT, lastSamples, scaleBy, 1d);

            panel.SetDisplayedData(xData, yData, zData);
        }

        /// <summary>
        /// Measures that belong to the current samples, refreshed on every InitMeasSelectors call.
        /// </summary>
        protected Measure[] availableMeasures;
        
        /// <summary>
        /// Looks up the measures for every sample ID in the flattened lastSamples, and returns
        /// without touching the selectors if none are found. For each axis it keeps the current
        /// measure if it is still available, otherwise it picks index 0, 1 or 2 clamped to the last
        /// index. It then replaces the old selector label in row 1, at columns 0, 1 and 2. Layout
        /// is suspended so the three swaps are laid out once.
        /// </summary>
        private void InitMeasSelectors()
        {
            availableMeasures = DataManager.Instance.GetMeasuresFromIDs(ArrayUtil.Flatten(lastSamples));

            if (availableMeasures == null || availableMeasures.Length == 0)
            {
                return;
            }

            SuspendLayout();

            // init x
            if (Array.IndexOf(availableMeasures, xMeasure) == -1)
            {
                // Assigning through the property also updates the panel's X label.
                XMeasure = availableMeasures[0];
            }
            // Removes the previous selector so that repeated Populate calls do not stack labels in
            // the same cell.
            if (xMeasSelector != null)
            {
                tableLayoutPanel1.Controls.Remove(xMeasSelector);
            }

            // The menu marks the current X measure as checked and routes clicks to
            // HandleXMeasSelection.
            xMeasSelector = new SingleSelectLabel(
                DataPlot.MakeMeasureMenuDefault(availableMeasures, DataPlot.GetDisplayNameDefault, new[] { xMeasure }, null, HandleXMeasSelection, true, true));
            xMeasSelector.Parent = this;
            xMeasSelector.SendToBack();
            xMeasSelector.Anchor = AnchorStyles.Top;
            tableLayoutPanel1.Controls.Add(xMeasSelector, 0, 1);
            
            // init y
            if (Array.IndexOf(availableMeasures, yMeasure) == -1)
            {
                // Example: with only two available measures, Math.Min(1, 1) picks index 1, so Y is
                // the second measure.
                YMeasure = availableMeasures[Math.Min(1, availableMeasures.Length - 1)];
            }
            if (yMeasSelector != null)
            {
                tableLayoutPanel1.Controls.Remove(yMeasSelector);
            }

            yMeasSelector = new SingleSelectLabel(
                DataPlot.MakeMeasureMenuDefault(availableMeasures, DataPlot.GetDisplayNameDefault, new[] { yMeasure }, null, HandleYMeasSelection, true, true));
            yMeasSelector.Parent = this;
            yMeasSelector.SendToBack();
            yMeasSelector.Anchor = AnchorStyles.Top;
            tableLayoutPanel1.Controls.Add(yMeasSelector, 1, 1);

            // init z
            if (Array.IndexOf(availableMeasures, zMeasure) == -1)
            {
                // Example: with two available measures Z also gets index 1 and matches Y, and with
                // one measure all three axes share index 0.
                ZMeasure = availableMeasures[Math.Min(2, availableMeasures.Length - 1)];
            }
            if (zMeasSelector != null)
            {
                tableLayoutPanel1.Controls.Remove(zMeasSelector);
            }

            zMeasSelector = new SingleSelectLabel(
            DataPlot.MakeMeasureMenuDefault(availableMeasures, DataPlot.GetDisplayNameDefault, new[] { zMeasure }, null, HandleZMeasSelection, true, true));
            zMeasSelector.Parent = this;
            zMeasSelector.SendToBack();
            zMeasSelector.Anchor = AnchorStyles.Top;
            tableLayoutPanel1.Controls.Add(zMeasSelector, 2, 1);

            ResumeLayout(false);
        }

        /// <summary>
        /// A click on the already-checked item is ignored. Otherwise the clicked item is checked, X
        /// is taken from its Tag, and every other checked item in the same menu is cleared by Name,
        /// so the menu ends with one checked item before the data is redrawn.
        /// </summary>
        private void HandleXMeasSelection(object sender, EventArgs e)
        {
            ToolStripMenuItem arg = (ToolStripMenuItem)sender;

            if (!arg.Checked)
            {
                arg.Checked = true;
                XMeasure = arg.Tag as Measure;

                foreach (ToolStripMenuItem item in arg.GetCurrentParent().Items)
                {
                    if (item.Checked && item.Name != arg.Name)
                    {
                        item.Checked = false;
                    }
                }

                PopulateData();
            }
        }

        /// <summary>
        /// Same flow as HandleXMeasSelection, applied to the Y axis.
        /// </summary>
        private void HandleYMeasSelection(object sender, EventArgs e)
        {
            ToolStripMenuItem arg = (ToolStripMenuItem)sender;

            if (!arg.Checked)
            {
                arg.Checked = true;
                YMeasure = arg.Tag as Measure;

                foreach (ToolStripMenuItem item in arg.GetCurrentParent().Items)
                {
                    if (item.Checked && item.Name != arg.Name)
                    {
                        item.Checked = false;
                    }
                }

                PopulateData();
            }
        }

        /// <summary>
        /// Same flow as HandleXMeasSelection, applied to the Z axis.
        /// </summary>
        private void HandleZMeasSelection(object sender, EventArgs e)
        {
            ToolStripMenuItem arg = (ToolStripMenuItem)sender;

            if (!arg.Checked)
            {
                arg.Checked = true;
                ZMeasure = arg.Tag as Measure;

                foreach (ToolStripMenuItem item in arg.GetCurrentParent().Items)
                {
                    if (item.Checked && item.Name != arg.Name)
                    {
                        item.Checked = false;
                    }
                }

                PopulateData();
            }
        }


        public ReadOnlyCollection<Ellipse3DPlotRegion> GetReadOnlyEllipseList()
        {
            return panel.GetReadOnlyEllipseList();
        }

        /// <summary>
        /// Replaces the whole list in the panel, then raises the list-level event rather than a
        /// per-ellipse event.
        /// </summary>
        public void SetEllipseList(List<Ellipse3DPlotRegion> ellipses)
        {
            panel.SetEllipseList(ellipses);
            
            if (EllipseListModified != null)
            {
                EllipseListModified(this, new EllipseListModifiedEventArgs(GetReadOnlyEllipseList()));
            }
        }

        /// <summary>
        /// The reported index is the last position in the panel's list after the add, which matches
        /// the new ellipse when the panel appends it.
        /// </summary>
        public void AddEllipse(Ellipse3DPlotRegion ellipse)
        {
            panel.AddEllipse(ellipse);
            
            if (EllipseModified != null)
            {
                EllipseModified(
                    new EllipseModifiedEvent(
                        ellipse, panel.GetReadOnlyEllipseList().Count - 1, EllipseModifiedEvent.ModType.Added));
            }
        }

        public void SetEllipse(int index, Ellipse3DPlotRegion ellipse)
        {
            panel.SetEllipse(index, ellipse);
            
            if (EllipseModified != null)
            {
                EllipseModified(
                    new EllipseModifiedEvent(ellipse, index, EllipseModifiedEvent.ModType.Modified));
            }
        }

        /// <summary>
        /// A Removed event carries a default ellipse value, so handlers should rely on Index and
        /// Type.
        /// </summary>
        public void RemoveEllipse(int index)
        {
            panel.RemoveEllipse(index);
            
            if (EllipseModified != null)
            {
                EllipseModified(
                    new EllipseModifiedEvent(default(Ellipse3DPlotRegion), index, EllipseModifiedEvent.ModType.Removed));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout with four columns: three percentage columns for the axis selectors and a
        /// fixed 25 px column for the gate button. There are two rows: the plot row takes all
        /// remaining height and the bottom row is a fixed 25 px.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.gateButton = new System.Windows.Forms.Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 4;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 37.44346F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 32.60926F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 29.94728F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.Controls.Add(this.gateButton, 3, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(150, 150);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // gateButton
            // 
            this.gateButton.Image = global::ValbeVio.MainGUI.Properties.Resources.Gate;
            this.gateButton.Location = new System.Drawing.Point(123, 125);
            this.gateButton.Margin = new System.Windows.Forms.Padding(0);
            this.gateButton.Name = "gateButton";
            this.gateButton.Size = new System.Drawing.Size(27, 23);
            this.gateButton.TabIndex = 0;
            this.gateButton.UseVisualStyleBackColor = true;
            this.gateButton.Click += new System.EventHandler(this.gateButton_Click);
            // 
            // ScatterPlot3D
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "ScatterPlot3D";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #region IFrameSynced Members

        /// <summary>
        /// The frame cursor whose Z and T are read by Sync.
        /// </summary>
        public IFrameCursor Guide
        {
            get 
            {
                return guide;
            }
            set 
            {
                if (guide != value)
                {
                    guide = value;
                }
            }
        }

        /// <summary>
        /// Ignores every seek context except User. Guide must be set before a user seek reaches
        /// this method, because its Z and T are read directly.
        /// </summary>
        public void Sync(FrameDims dims, SeekContext context)
        {
            if (context != SeekContext.User)
            {
                return;
            }

            SetZTCore(guide.Z, guide.T);
        }

        /// <summary>
        /// While the control is hidden, it only stores z and t and returns false, and
        /// OnVisibleChanged's Repopulate later draws them. While visible, it redraws only when
        /// either value changed. Example: lastZ=3 and lastT=5 with a call (3,6) updates T, calls
        /// PopulateData and returns true, whereas a call (3,5) returns false without redrawing.
        /// </summary>
        protected virtual bool SetZTCore(int z, int t)
        {
            if (!Visible)
            {
                lastZ = z;
                lastT = t;
                return false;
            }

            bool updated = false;
            if (t != lastT)
            {
                lastT = t;
                updated = true;
            }

            if (z != lastZ)
            {
                lastZ = z;
                updated = true;
            }

            if (updated)
            {
                PopulateData();
            }
                
            return updated;
        }
        #endregion


        /// <summary>
        /// Reports whichever ellipse the panel currently has selected as Modified, using
        /// SelectedEllipseIndex for both the ellipse and the index.
        /// </summary>
        private void HandleEllipseChanged(object sender, EventArgs args)
        {
            if (EllipseModified != null)
            {
                EllipseModified(
                    new EllipseModifiedEvent(
                        panel.GetEllipse(SelectedEllipseIndex), SelectedEllipseIndex, 
                        EllipseModifiedEvent.ModType.Modified));
            }
        }

        /// <summary>
        /// Builds an MDI child form under MainForm.Instance with a split view. The left side holds
        /// a new ScatterPlot3D fed with this plot's cached z, t, samples, groups and measures, and
        /// the right side holds a classification panel linked to that copy. When lastMeasures has
        /// three or more arrays, Populate overrides the copied X, Y and Z with the first three.
        /// </summary>
        private void gateButton_Click(object sender, EventArgs e)
        {
            Form popout = new Form();
            var splitter = new SplitContainer();
            (splitter as System.ComponentModel.ISupportInitialize).BeginInit();
            splitter.SuspendLayout();
            popout.SuspendLayout();
            splitter.Dock = DockStyle.Fill;
            splitter.Location = new Point(0, 0);
            splitter.Name = "splitContainer1";
            splitter.Size = new Size(487, 400);
            splitter.SplitterDistance = 412;
            splitter.TabIndex = 0;

            popout.Controls.Add(splitter);
            var newplot = new ScatterPlot3D()
            {
                Dock=DockStyle.Fill,
                XMeasure = XMeasure,
                YMeasure = YMeasure,
                ZMeasure = ZMeasure
            };
            newplot.Populate(lastZ, lastT, lastSamples, lastGroups, lastMeasures);
            splitter.Panel1.Controls.Add(newplot);
            var gatepanel = new ValbeVio.MainGUI.Views.MeasurementClassification3DPanel() { LinkedPlot = newplot, Dock=DockStyle.Fill};
            splitter.Panel2.Controls.Add(gatepanel);

            popout.AutoScaleDimensions = new SizeF(6F, 13F);
            popout.AutoScaleMode = AutoScaleMode.Font;
            popout.ClientSize = new Size(487, 400);
            popout.Controls.Add(splitter);
            popout.Text = "3D Measurement Classification";
            popout.Name = "3D Measurement Classification";

            (splitter as System.ComponentModel.ISupportInitialize).EndInit();
            splitter.ResumeLayout(false);
            popout.ResumeLayout(false);
            popout.MdiParent = MainForm.Instance;
            popout.Show();

        }
    
        #region IPlot Members        

        /// <summary>
        /// Rebuilds whenever the control becomes active, picking up the z and t stored while it was
        /// hidden and any scale change made while it was inactive.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible && !Disposing && CanFocus)
            {
                Repopulate();
            }
        }

        public Bitmap CaptureImage()
        {
             return null;
        }
        #endregion

    #region ICornerChart members

        /// <summary>
        /// The capability flags for legend, zoom, data copy and export all report false, and their
        /// setters and actions do nothing. CanCopyChart is the only one that reports true.
        /// </summary>
        public virtual bool HasLegend
        {
            get
            {
                return false;
            }
        }

        public virtual bool ShowLegend
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public virtual bool CanZoom
        {
            get
            {
                return false;
            }
        }

        public virtual bool ZoomActive
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public virtual bool CanResetZoom
        {
            get
            {
                return false;
            }
        }

        public virtual void ResetZoom()
        {
        }

        public virtual bool CanCopyChart
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Any exception from the image capture or the clipboard is logged instead of thrown, and
        /// success logs a note.
        /// </summary>
        public virtual void CopyChart()
        {
            try
            {
                Clipboard.SetDataObject(CaptureImage(), true);
                LogMessenger.Default.Note("Chart image copied to clipboard");
            }
            catch (Exception e)
            {
                LogMessenger.Default.ErrorWithData("Unable to copy chart image to clipboard", e);
            }
        }

        public virtual bool CanCopyData
        {
            get
            {
                return false;
            }
        }

        public virtual void CopyData()
        {
            
        }

        public virtual bool CanExportChart
        {
            get
            {
                return false;
            }
        }

        public virtual void ExportChart()
        {
        }

        public virtual bool CanExportData
        {
            get
            {
                return false;
            }
        }

        public virtual void ExportData()
        {

        }

        #endregion
    }

    /// <summary>
    /// An event indicating that an ellipse (@see Ellipse3DPlotRegion) that defines a 
    /// region in a scatter plot has been modified in some fashion.    
    /// </summary>
    public class EllipseModifiedEvent
    {
        /// <summary>
        /// The ellipse changed
        /// </summary>
        public Ellipse3DPlotRegion Ellipse { get; private set; }

        /// <summary>
        /// The ellipse index
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// The type of the modification
        /// </summary>
        public ModType Type { get; private set; }

        /// <summary>
        /// Stores the ellipse, its index in the plot's ellipse list and the kind of change, all
        /// read-only afterwards.
        /// </summary>
        public EllipseModifiedEvent(Ellipse3DPlotRegion ellipse,  int index, ModType type)
        {
            Ellipse = ellipse;
            Index = index;
            Type = type;
        }

        /// <summary>
        /// Added and Modified events carry the affected ellipse, and a Removed event from
        /// RemoveEllipse carries a default one.
        /// </summary>
        public enum ModType { Added, Removed, Modified };
    }

    /// <summary>
    /// Event data holding the read-only ellipse list after SetEllipseList has replaced it.
    /// </summary>
    public class EllipseListModifiedEventArgs : EventArgs
    {
        public ReadOnlyCollection<Ellipse3DPlotRegion> List { get; private set; }

        public EllipseListModifiedEventArgs(ReadOnlyCollection<Ellipse3DPlotRegion> list)
        {
            List = list;
        }
    }
}
