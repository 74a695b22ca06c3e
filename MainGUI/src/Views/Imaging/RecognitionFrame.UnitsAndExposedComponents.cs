/*
 * Handles calibration, toolbar-hosted controls, status text and docked panels for the recognition
 * frame. Calibration moves two ways: UpdateResolutionDisplay copies the active field's base
 * resolution into the frame's scale fields and ViewerVM, and updateFovXytUnits writes a
 * user-chosen unit and scale back into the selected fields. Both then call
 * UpdateCalibratedDisplays, which pushes those scale fields into the data viewer, every plot and
 * the gallery. The shared updating flag stops updateFovXytUnits while the view model is being set,
 * and it also blocks RightSidePanelExpanded. Setters that may be called off the UI thread
 * re-invoke themselves on MainForm before touching controls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Plots;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.ViewModels;
using DravoNia.Imaging;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Views.Imaging
{
    public partial class RecognitionFrame : Form, IView, IBarContainer, IViewerForm, IFrameSynced, IDataLinkListener
    {
        #region Events

        /// <summary>
        /// Reacts to a toolbar click only for layer-mask, layer-channel and zoom items, matched by
        /// base-name prefix; under the CellQuant configuration, or for a sender that is not a
        /// ButtonItem, it does nothing. Layer and ImageZoom items only get as far as the activation
        /// step. Of the matched items, just the three zoom-fit kinds are forwarded to
        /// barManager_ItemClick, and only when this frame is the active MDI child.
        /// </summary>
        protected void HandleGlobalItemClicked(object sender, EventArgs e)
        {
            if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant)
            {
                return;
            }

            DevComponents.DotNetBar.ButtonItem bi = sender as DevComponents.DotNetBar.ButtonItem;
            if (bi == null)
            {
                return;
            }

            // Matching uses StartsWith, so a base name such as "ZoomBestFitExtra" is handled the
            // same as "ZoomBestFit".
            string itembase = ToolBarAndMenuManager.Instance.GetItemBaseName(bi);
            if (!itembase.StartsWith("RELayersMasks")
                && !itembase.StartsWith("RELayersChannels")
                && !itembase.StartsWith("ZoomFitToWindow")
                && !itembase.StartsWith("ZoomBestFit")
                && !itembase.StartsWith("ZoomActualPixels")
                && !itembase.StartsWith("ImageZoom"))
            {
                return;
            }

            // When no MDI child is active and events are not being updated, this frame makes
            // itself active so the IsActiveMdiChild check below can pass.
            if (!updatingEvents)
            {
                if (MainForm.Instance.ActiveMdiChild == null)
                {
                    MainForm.Instance.ActiveMdiChild = this;
                }
            }

            // Frames that are not active drop the click, so only one frame applies a shared zoom
            // command.
            if (!IsActiveMdiChild)
            {
                return;
            }

            if (itembase.StartsWith("ZoomFitToWindow") || itembase.StartsWith("ZoomBestFit") || itembase.StartsWith("ZoomActualPixels"))
            {
                this.barManager_ItemClick(sender, e);
            }
        }

        /// <summary>
        /// Gives DotNetBar container items their hosted WinForms control, chosen by the item's
        /// name. An item that already holds a control keeps it, and unknown names are left empty.
        /// The controls come from initBarManagerItems, so that method must run first or these
        /// assignments put null into the items.
        /// </summary>
        void barManager_ContainerLoadControl(object sender, EventArgs e)
        {
            DevComponents.DotNetBar.ControlContainerItem cci = sender as DevComponents.DotNetBar.ControlContainerItem;
            if (cci == null || cci.Control != null)
            {
                return;
            }

            switch (cci.Name)
            {
                case "textboxContainerItem":
                    cci.Control = unitPerPixelTextBox;
                    break;
                case "RowContainerItem":
                    cci.Control = rowFormatUpDown;
                    break;
                case "ColContainerItem":
                    cci.Control = colFormatUpDown;
                    break;
                case "ZoomContainerItem":
                    cci.Control = zoomDropDown;
                    break;
            }
        }

        /// <summary>
        /// Builds the controls hosted in the toolbar. The units text box starts disabled, showing
        /// "1" with Pixel in its Tag, which is the uncalibrated state. The row and column boxes
        /// accept 1 up to int.MaxValue, so a grid can never be set to zero rows or columns.
        /// </summary>
        void initBarManagerItems()
        {
            unitPerPixelTextBox = new TextBox();
            unitPerPixelTextBox.Width = 50;
            unitPerPixelTextBox.BorderStyle = BorderStyle.Fixed3D;
            unitPerPixelTextBox.TextAlign = HorizontalAlignment.Right;
            unitPerPixelTextBox.Text = "1";
            unitPerPixelTextBox.Enabled = false;
            unitPerPixelTextBox.Tag = DistanceUnit.Pixel;
            InitZoomDropList();
            rowFormatUpDown = new QuietNumericUpDown();
            rowFormatToolTip = new ToolTip();
            rowFormatUpDown.BorderStyle = BorderStyle.Fixed3D;
            rowFormatUpDown.TextAlign = HorizontalAlignment.Center;
            rowFormatUpDown.Width = 45;
            rowFormatUpDown.Maximum = int.MaxValue;
            rowFormatUpDown.Minimum = 1;
            rowFormatToolTip.SetToolTip(rowFormatUpDown, "Format the layout based on this number of rows.");
            colFormatUpDown = new QuietNumericUpDown();
            colFormatToolTip = new ToolTip();
            colFormatUpDown.BorderStyle = BorderStyle.Fixed3D;
            colFormatUpDown.TextAlign = HorizontalAlignment.Center;
            colFormatUpDown.Width = 45;
            colFormatUpDown.Maximum = int.MaxValue;
            colFormatUpDown.Minimum = 1;
            colFormatToolTip.SetToolTip(colFormatUpDown, "Format the layout based on this number of columns.");
            
            // Selecting the whole value when the box takes focus lets the user type over it
            // without deleting the old digits first.
            rowFormatUpDown.GotFocus += delegate(object o, EventArgs e) { rowFormatUpDown.Select(0, rowFormatUpDown.Value.ToString().Length); };
            colFormatUpDown.GotFocus += delegate(object o, EventArgs e) { colFormatUpDown.Select(0, colFormatUpDown.Value.ToString().Length); };

            // Marking the wheel event handled stops scrolling over a box from changing its value,
            // and focus moves to the gallery so the wheel scrolls it instead. The cast depends on
            // WinForms supplying HandledMouseEventArgs for wheel events.
            rowFormatUpDown.MouseWheel += delegate(object o, MouseEventArgs e) { ((HandledMouseEventArgs)e).Handled = true; viewer.Gallery.Focus(); };
            colFormatUpDown.MouseWheel += delegate(object o, MouseEventArgs e) { ((HandledMouseEventArgs)e).Handled = true; viewer.Gallery.Focus(); };
            // Seeds both boxes from the gallery's current grid, so viewer and its Gallery must
            // already exist when this runs.
            GridUpDownsValue = viewer.Gallery.GridSize;
        }

        /// <summary>
        /// Parses the units text with the current culture and falls back to 1.0, logging at debug
        /// level. For example, "0.25" gives 0.25 where the decimal separator is a dot, while "abc"
        /// gives 1.0, the same as an uncalibrated pixel scale.
        /// </summary>
        private double GetUnitsScaling()
        {
            double unitsScaling;
            if (double.TryParse(unitPerPixelTextBox.Text, out unitsScaling))
            {
                return unitsScaling;
            }
            else
            {
                Msg.Debug("Invalid resolution value: " + unitPerPixelTextBox.Text);
                return 1.0;
            }
        }

        /// <summary>
        /// Applies a new XY, Z and time calibration, but only when updating is not set.
        /// UpdateResolutionDisplay sets that flag around ViewerVM.SetCalibration, so any call that
        /// reaches here during that push leaves the fields and displays as they are. The order is:
        /// store the scales and unit labels, raise XYTUnitChanged, stamp the selected fields, then
        /// refresh the calibrated displays and the animation bars.
        /// </summary>
        private void updateFovXytUnits(DistanceUnit xyUn, double xySca, double zscale, TimeUnit tUnit, double tScale)
        {
            if (!updating)
            {
                zScale = zscale;
                xyUnit = xyUn;
                xyScale = xySca;
                timeUnit = tUnit;
                timeScale = tScale;
                xTimeUnitLabel = FourRes.Abbreviate(tUnit);
                xDistanceUnitLabel = FourRes.Abbreviate(xyUn);
                // The handler is copied into a local before the null check, so a subscriber
                // removed between the check and the call cannot cause a null invocation.
                var h = this.XYTUnitChanged;
                // xyScale is passed twice, so X and Y always share one scale in the raised
                // resolution.
                var resEvent = new FourRes(xyScale, xyScale, zScale, timeScale, xyUnit, DistanceUnit.Pixel, timeUnit);
                if (h != null)
                    h(this, new DataEventArgs(resEvent));

                // set the size, in real units, for the selected fov's
                bool selectedOnly = true;
                // Only the selected fields get the new resolution; passing false to
                // AnnotateFovsRes would stamp every field in FList.
                AnnotateFovsRes(xyUnit, xyScale, timeUnit, timeScale, selectedOnly);
                // update the image resolution
                UpdateCalibratedDisplays();
                viewer.UpdateAnimBars();
            }
        }

        /// <summary>
        /// Maps a unit-menu name prefix to a distance unit. Any prefix not listed, including null,
        /// gives Pixel; for example "mu" gives Micron and "xyz" gives Pixel.
        /// </summary>
        private static DistanceUnit buttonPrefixToUnit(string buttonPrefix)
        {
            switch (buttonPrefix)
            {
                case "default":
                    return DistanceUnit.Pixel;
                case "nm":
                    return DistanceUnit.Nanometer;
                case "mu":
                    return DistanceUnit.Micron;
                case "mm":
                    return DistanceUnit.Millimeter;
                case "cm":
                    return DistanceUnit.Centimeter;
                case "m":
                    return DistanceUnit.Meter;
                case "in":
                    return DistanceUnit.Inch;
            }
            return DistanceUnit.Pixel;  // default
        }

        /// <summary>
        /// Inverse of buttonPrefixToUnit for the seven listed units, so converting a prefix to a
        /// unit and back returns the same prefix. Any other unit maps to "default", the Pixel
        /// entry.
        /// </summary>
        private static string unitToButtonPrefix(DistanceUnit unit)
        {
            switch (unit)
            {
                case DistanceUnit.Pixel:
                    return "default";
                case DistanceUnit.Nanometer:
                    return "nm";
                case DistanceUnit.Micron:
                    return "mu";
                case DistanceUnit.Millimeter:
                    return "mm";
                case DistanceUnit.Centimeter:
                    return "cm";
                case DistanceUnit.Meter:
                    return "m";
                case DistanceUnit.Inch:
                    return "in";
            }
            return "default";   // default
        }

        /// <summary>
        /// Finds the unit menu item whose name, up to "PerPixel", equals the unit's prefix,
        /// ignoring case; for example, Micron gives "mu", which matches an item named "muPerPixel".
        /// Returns null when no item matches. Every sub-item must be a ButtonItem whose name
        /// contains "PerPixel": otherwise the loop cast or the Substring call throws.
        /// </summary>
        private DevComponents.DotNetBar.ButtonItem getResolutionItem(DistanceUnit xyUnit)
        {
            string resbutton = unitToButtonPrefix(xyUnit);
            DevComponents.DotNetBar.ButtonItem item = null;
            foreach (DevComponents.DotNetBar.ButtonItem bi in this.unitPerPixelMenu.SubItems)
            {
                var txtoffset = bi.Name.IndexOf("PerPixel");
                string res = bi.Name.Substring(0, txtoffset);
                if (res.Equals(resbutton, StringComparison.InvariantCultureIgnoreCase))
                {
                    item = bi;
                    break;
                }
            }
            return item;
        }

        /// <summary>
        /// Returns true at the first field whose base XY unit is not Pixel; an empty field list
        /// gives false.
        /// </summary>
        private bool hasFovWithNonDefaultXYUnits()
        {
            foreach (var f in FList.Fields)
            {
                if (f.BaseRes.XYUnit != DistanceUnit.Pixel)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Asks for confirmation only when the new unit is Pixel and some field is still
        /// calibrated. Every other case returns true without showing a box, and Cancel is the only
        /// answer that returns false.
        /// </summary>
        private bool confirmResolution(DistanceUnit newXYUnit)
        {
            DialogResult res = DialogResult.OK;
            string message = "Selecting \"Uncalibrated\" will remove the existing calibration from the image.\n\n" +
                "OK to remove calibration?";
            string title = "Removing calibration";
            MessageBoxButtons buttons = MessageBoxButtons.OKCancel;
            if (newXYUnit == DistanceUnit.Pixel)
            {
                if (hasFovWithNonDefaultXYUnits())
                    res = MessageBox.Show(message, title, buttons);
            }
            return res == DialogResult.Cancel ? false : true;
        }


        /// <summary>
        /// Copies the active field's base resolution into the frame's scale fields, using the X
        /// resolution as the shared XY scale. updating is forced to true around the view-model push
        /// and then restored to its earlier value rather than cleared, so an outer update that is
        /// already running stays flagged. Returns without change when there is no active field or
        /// the unit controls have not been created yet.
        /// </summary>
        protected void UpdateResolutionDisplay()
        {
            Field fov = ActiveFov;
            if (fov == null || this.unitPerPixelMenu == null || this.unitPerPixelTextBox == null)
            {
                return;
            }
            var baseRes = fov.BaseRes;
            xyUnit = fov.BaseRes.XYUnit;
            xyScale = baseRes.XRes;
            timeUnit = baseRes.TUnit;
            timeScale = baseRes.TRes;
            zScale = baseRes.ZRes;
            xTimeUnitLabel = FourRes.Abbreviate(timeUnit);
            xDistanceUnitLabel = FourRes.Abbreviate(xyUnit);
            bool wasUpdating = updating;
            updating = true;
            ViewerVM.SetCalibration(baseRes.XRes, baseRes.XYUnit, baseRes.TRes, baseRes.TUnit);
            updating = wasUpdating;
            // update every visible component that depends on image resolution
            UpdateCalibratedDisplays();
        }

        /// <summary>
        /// Pushes the current scale fields and unit labels into the data viewer, when present, and
        /// into each chart that is an IPlot; charts of other kinds are skipped. When the chart list
        /// is null the method returns before the gallery refresh, so gallery metadata is updated
        /// only once charts exist.
        /// </summary>
        protected void UpdateCalibratedDisplays()
        {
            if (rdc != null)
            {
                rdc.SetCalibration(xyScale, zScale, timeScale);
            }
            if (charts == null)
            {
                return;
            }
            foreach (var chart in charts)
            {
                var plot = chart as IPlot;
                if (plot != null)
                {
                    plot.ScaleBy = xyScale;
                    plot.ZScaleBy = zScale;
                    plot.TimeScaleBy = timeScale;
                    if (plot is DataPlot)
                    {
                        ((DataPlot)plot).XTimeUnitLabel = xTimeUnitLabel;
                        ((DataPlot)plot).XDistanceUnitLabel = xDistanceUnitLabel;
                        ((DataPlot)plot).InitMeasSelectors();
                        // After labels and measurement selectors are reset, each plot type gets
                        // its own refresh: a lineage chart is only repainted, a kymograph
                        // recalibrates its time axis, and a displacement plot rewrites its axis
                        // titles.
                        if (plot is LineagePlot)
                            chart.Invalidate();
                        else if (plot is Kymograph)
                            ((Kymograph)plot).UpdateTimeCalibration();
                        else if (plot is DisplacementPlot)
                            ((DisplacementPlot)plot).UpdateAxisTitles();
                    }
                }
            }
            viewer.Gallery.UpdateMetadata();
            viewer.Gallery.Invalidate();
        }


        /// <summary>
        /// Writes a resolution into fields. It uses the selected fields when selectedOnly is set or
        /// FList is null, and every field in FList otherwise. X and Y get the same resolution.
        /// These parameters hide the frame fields with the same names, so the frame's own scale
        /// fields are not changed here.
        /// </summary>
        protected void AnnotateFovsRes(DistanceUnit xyUnit, double xyRes, TimeUnit timeUnit, double timeRes, bool selectedOnly)
        {
            IEnumerable<Field> fovs = (selectedOnly || this.FList == null) ? SelectedFovs : FList.Fields;
            foreach (Field fov in fovs)
            {
                fov.SetBaseRes(xyUnit, xyRes, xyRes);
                fov.SetBaseRes(timeUnit, timeRes);
            }
        }

        /// <summary>
        /// Copies the time bar's frames-per-second into the chosen fields, and does nothing when
        /// there is no time bar. Unlike AnnotateFovsRes there is no fallback for a null FList, so
        /// passing false requires FList to be set.
        /// </summary>
        protected void AnnotateFovsFps(bool selectedOnly)
        {
            if (viewer.TBar == null)
            {
                return;
            }
            double fps = viewer.TBar.Fps;
            IEnumerable<Field> fovs = selectedOnly ? SelectedFovs : FList.Fields;
            foreach (Field fov in fovs)
            {
                fov.FPS = fps;
            }
        }

        /// <summary>
        /// Shows "bit depth : width×height" in the left status panel, for example "16bit :
        /// 512×384". It starts from the active field's base grid and then switches to the image
        /// behind the last clicked channel or mask tab when that image can be found, reporting
        /// floating-point images as 32 bit. With no viewer or active field, the status text is
        /// cleared to an empty string.
        /// </summary>
        protected virtual void UpdateDimensionsDisplay()
        {
            /// Allow override to customize the size of the currently active fov.
            string size = "";
            if (viewer != null)
            {
                Field fov = viewer.ActiveFov;
                if (fov != null)
                {
                    size = string.Format("{0}bit : {1}×{2}", fov.BasePrecision, fov.BaseGrid.Width, fov.BaseGrid.Height);
                    int buttonIx = 0;
                    int itemIx = 0;
                    if (viewer.LookupChannelMaskIndices(viewer.LastClickedTabItem, ref buttonIx, ref itemIx))
                    {
                        DravoNia.Imaging.Image activeImage = ImagingUtility.GetImage(fov, buttonIx, itemIx);
                        if (activeImage != null)
                        {
                            size = string.Format("{0}bit : {1}×{2}", activeImage.IsFP ? 32 : activeImage.Precision, activeImage.Width, activeImage.Height);
                        }
                    }
                }
            }
            LeftStatusText = size;
        }

        private void HandleGalleryGridChanged(object sender, EventArgs e)
        {
            // set the grid dimension for tile.
            if (viewer != null && viewer.Gallery != null)  // Gallery should not be null
            {
                // Keeps the row and column boxes in step when the gallery's grid is changed
                // elsewhere.
                GridUpDownsValue = viewer.Gallery.GridSize;
            }
        }

        /// <summary>
        /// Re-tiles the gallery from the row and column boxes, passing whether the column box was
        /// the one that changed.
        /// </summary>
        private void HandleColRowBoxChanged(object sender, EventArgs e)
        {
            if (this.viewer != null && this.viewer.Gallery != null)
            {
                // tile the gallery
                viewer.Gallery.FitGrid(GridUpDownsValue, sender == colFormatUpDown);
            }
        }

        #endregion

        /// <summary>
        /// Builds a new list on each read, so a caller can change the returned list without
        /// affecting later reads.
        /// </summary>
        protected virtual List<CornerControl> defaultCornerControls
        {
            get
            {
                return new List<CornerControl>(new CornerControl[] { CornerControl.LUT, CornerControl.Charts });
            }
        }

        #region Exposed Components

        /// <summary>
        /// Returns default(T), which is null for class types, when no chart list exists; otherwise
        /// returns the first chart of type T found by ArrayUtil. Each chart property below is a
        /// typed lookup through this method.
        /// </summary>
        protected T GetChartOfType<T>()
        {
            if (charts == null)
            {
                return default(T);
            }
            return ArrayUtil.First<T>(ArrayUtil.GetElementsOfType<T>(charts));
        }

        public HistogramPlot Histogram
        {
            get
            {
                return GetChartOfType<HistogramPlot>();
            }
        }

        public ScatterPlot DotPlot
        {
            get
            {
                return GetChartOfType<ScatterPlot>();
            }
        }

        public TracePlot TChart
        {
            get
            {
                return GetChartOfType<TracePlot>();
            }
        }

        public TraceGrid TChartGrid
        {
            get
            {
                return GetChartOfType<TraceGrid>();
            }
        }

        public DisplacementPlot MedusaChart
        {
            get
            {
                return GetChartOfType<DisplacementPlot>();
            }
        }

        public LineagePlot LineageChart
        {
            get
            {
                return GetChartOfType<LineagePlot>();
            }
        }

        public FlowPlot ClusterGraph
        {
            get
            {
                return GetChartOfType<FlowPlot>();
            }
        }

        /// <summary>
        /// Forwards subscriptions to the right-panel splitter. A handler added while the splitter
        /// is null is dropped, not stored for later.
        /// </summary>
        public event DevComponents.DotNetBar.ExpandChangeEventHandler RightSidePanelExpandedChanged
        {
            add
            {
                if (rightSidePanelSplitter != null)
                {
                    rightSidePanelSplitter.ExpandedChanged += value;
                }
            }
            remove
            {
                if (rightSidePanelSplitter != null)
                {
                    rightSidePanelSplitter.ExpandedChanged -= value;
                }
            }
        }

        /// <summary>
        /// The getter reads the view model's status text, but the setter writes only the panel, so
        /// a value just set need not be the value read back. Setting does nothing while the panel
        /// is absent.
        /// </summary>
        public string LeftStatusText       
        {
            get
            {
                return ViewerVM.StatusText;
            }
            set
            {
                if (LeftStatusPanel == null)
                {
                    return;
                }
                LeftStatusPanel.Text = value;
            }
        }

        /// <summary>
        /// The getter returns null when the panel is absent, and the setter ignores any exception
        /// raised while writing the text; the track and field-title properties below work the same
        /// way.
        /// </summary>
        public string MiddleStatusText
        {
            get
            {
                if (MiddleStatusPanel == null)
                {
                    return null;
                }
                return MiddleStatusPanel.Text;
            }
            set
            {
                if (MiddleStatusPanel == null)
                {
                    return;
                }
                try
                {
                    MiddleStatusPanel.Text = value;
                }
                catch
                {
                }
            }
        }

        public string TrackStatusText
        {
            get
            {
                if (TrackStatusPanel == null)
                {
                    return null;
                }
                return TrackStatusPanel.Text;
            }
            set
            {
                if (TrackStatusPanel == null)
                {
                    return;
                }
                try
                {
                    TrackStatusPanel.Text = value;
                }
                catch
                {
                }
            }
        }

        public string FovTitleStatusText
        {
            get
            {
                if (FovTitleStatusPanel == null)
                {
                    return null;
                }
                return FovTitleStatusPanel.Text;
            }
            set
            {
                if (FovTitleStatusPanel == null)
                {
                    return;
                }
                try
                {
                    FovTitleStatusPanel.Text = value;
                }
                catch
                {
                }
            }
        }
   
        /// <summary>
        /// Unlike the middle, track and field-title setters, this one has no try block, so an
        /// exception from the panel reaches the caller.
        /// </summary>
        public string RightStatusText
        {
            get
            {
                if (RightStatusPanel == null)
                {
                    return null;
                }
                return RightStatusPanel.Text;
            }
            set
            {
                if (RightStatusPanel == null)
                {
                    return;
                }
                RightStatusPanel.Text = value;
            }
        }

        /// <summary>
        /// False under the CellQuant configuration and true otherwise; derived frames may override
        /// it.
        /// </summary>
        protected virtual bool ShowRightSidePanel
        {
            get
            {
                if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Accesses tabbed side panel docked right of viewer.
        /// </summary>
        public TabControlEx RightSidePanel
        {
            get
            {
                return rightSidePanel;
            }
        }

        /// <summary>
        /// Reads false when the splitter is absent. The setter does nothing when there is no side
        /// panel, while updating is set, or when the value is unchanged. Expanding hides the corner
        /// control and remembers which one was shown; collapsing shows it again. The changes are
        /// wrapped in BeginUpdate and EndUpdate.
        /// </summary>
        public bool RightSidePanelExpanded
        {
            get
            {
                return rightSidePanelSplitter != null && rightSidePanelSplitter.Expanded;
            }
            set
            {
                if (rightSidePanel == null || updating || RightSidePanelExpanded == value)
                {
                    return;
                }
                BeginUpdate();
                if (value && !rightSidePanel.Visible)
                {
                    rightSidePanel.Visible = true;
                }
                if (value)
                {
                    // The old value is read first and saved after assigning VisibleCornerControl,
                    // because that setter resets savedCornerCtrlState to null and would wipe a
                    // value saved earlier.
                    CornerControl old = VisibleCornerControl;
                    VisibleCornerControl = CornerControl.None;
                    savedCornerCtrlState = old;
                }
                if (rightSidePanelSplitter != null)
                {
                    rightSidePanelSplitter.Expanded = value;
                }
                if (value == false && savedCornerCtrlState.HasValue)
                {
                    VisibleCornerControl = savedCornerCtrlState.Value;
                }
                EndUpdate();
            }
        }

        /// <summary>
        /// Allows direct access to the "Charts" tab.  This control is only interesting when
        /// ActiveCornerControl is the Charts tab.
        /// </summary>
        public SwitchableControlsPanel Charts
        {
            get
            {
                return chartsControl;
            }
        }

        public Control ActiveChartControl
        {
            get
            {
                // Reads and writes pass straight through to the charts panel's active control.
                return chartsControl.TheActiveControl;
            }
            set
            {
                chartsControl.TheActiveControl = value;
            }
        }

        public ExpDataViewer DataControl
        {
            get
            {
                return rdc;
            }
        }

        /// <summary>
        /// The panel holds at most one child, at index 0, and the setter replaces it. The old
        /// control is removed but not disposed. Unlike ConfigTabControl, this setter reads
        /// value.Dock, so value must not be null.
        /// </summary>
        public Control ImagesTabControl
        {
            get
            {
                if (imagesTabControlPanel.Controls.Count <= 0)
                {
                    return null;
                }
                return imagesTabControlPanel.Controls[0];
            }
            set
            {
                if (imagesTabControlPanel.Controls.Count > 0)
                {
                    imagesTabControlPanel.Controls.RemoveAt(0);
                }
                value.Dock = DockStyle.Fill;
                imagesTabControlPanel.Controls.Add(value);
            }
        }

        /// <summary>
        /// Works like ImagesTabControl, except that assigning null just removes the current control
        /// and leaves the panel empty.
        /// </summary>
        public Control ConfigTabControl
        {
            get
            {
                if (configTabControlPanel.Controls.Count <= 0)
                {
                    return null;
                }
                return configTabControlPanel.Controls[0];
            }
            set
            {
                if (configTabControlPanel.Controls.Count > 0)
                {
                    configTabControlPanel.Controls.RemoveAt(0);
                }
                if (value != null)
                {
                    value.Dock = DockStyle.Fill;
                    configTabControlPanel.Controls.Add(value);
                }
            }
        }

        /// <summary>
        /// The MainTab value is the selected tab's index plus one, so tab index 0 maps to
        /// (MainTab)1. The getter reports None when the vertical splitter is collapsed, and Data
        /// when the tab control has no parent.
        /// </summary>
        public MainTab VisibleMainTab
        {
            get
            {
                if (!vertSplitter.Expanded)
                {
                    return MainTab.None;
                }
                if (mainTabControl.Parent == null)
                {
                    return MainTab.Data;
                }
                return (MainTab)(mainTabControl.Tabs.IndexOf(mainTabControl.SelectedTab) + 1);
            }
            set
            {

                // When called off the UI thread, the setter runs itself again on MainForm through
                // Invoke and then returns, so the code below always runs on the UI thread. The two
                // corner-control setters use the same pattern.
                if (MainForm.Instance.InvokeRequired)
                {
                    MainForm.Instance.Invoke(TypeUtil.CreateSetPropertyDelegate(GetType(), this, "VisibleMainTab"), new object[] { value });
                    return;
                }
                
                // None, or a tab control with no parent, collapses the panel. Otherwise the tab at
                // value minus one is selected, and the panel is expanded only outside wizard mode,
                // so in wizard mode the tab changes but the panel stays as it was.
                if (value == MainTab.None || mainTabControl.Parent == null)
                {
                    vertSplitter.Expanded = false;
                }
                else
                {
                    mainTabControl.SelectedTab = mainTabControl.Tabs[(int)value - 1];
                    if (!CoreModule.InWizardMode)
                    {
                        vertSplitter.Expanded = true;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the map key whose tab page is selected, or None when the selected page is not
        /// mapped. The setter ignores values that are not in the map.
        /// </summary>
        public CornerControl ActiveCornerControl
        {
            get
            {
                foreach (CornerControl cc in cornerControlMap.Keys)
                {
                    if (cornerControlMap[cc] == topRightTabStrip.SelectedTab)
                    {
                        return cc;
                    }
                }
                return CornerControl.None;
            }
            set
            {

                if (MainForm.Instance.InvokeRequired)
                {
                    MainForm.Instance.Invoke(TypeUtil.CreateSetPropertyDelegate(GetType(), this, "ActiveCornerControl"), new object[] { value });
                    return;
                }
                
                if (cornerControlMap.ContainsKey(value))
                {
                    topRightTabStrip.SelectedTab =cornerControlMap[value];
                }
            }
        }

        /// <summary>
        /// Like ActiveCornerControl but reports None while the chart panel is collapsed. Any
        /// explicit set clears savedCornerCtrlState, which cancels the restore that collapsing the
        /// right side panel would otherwise perform.
        /// </summary>
        public CornerControl VisibleCornerControl
        {
            get
            {
                if (chartPanelSplitter.Expanded)
                {
                    foreach (CornerControl cc in cornerControlMap.Keys)
                    {
                        if (cornerControlMap[cc] == topRightTabStrip.SelectedTab)
                        {
                            return cc;
                        }
                    }
                }
                return CornerControl.None;
            }
            set
            {
                if (MainForm.Instance.InvokeRequired)
                {
                    MainForm.Instance.Invoke(TypeUtil.CreateSetPropertyDelegate(GetType(), this, "VisibleCornerControl"), new object[] { value });
                    return;
                }

                savedCornerCtrlState = null;
                if (value == CornerControl.None)
                {
                    chartPanelSplitter.Expanded = false;
                }
                else if (cornerControlMap.ContainsKey(value))
                {
                    TabPage tp = cornerControlMap[value];
                    chartPanelSplitter.Expanded = true;
                    topRightTabStrip.SelectedTab = tp;
                }
            }
        }

        /// <summary>
        /// Reads true only when the splitter is both expanded and expandable, but the setter writes
        /// only Expanded, so setting true on a splitter that cannot expand can still read back
        /// false.
        /// </summary>
        public bool DataPanelExpanded
        {
            get
            {
                return vertSplitter.Expanded && vertSplitter.Expandable;
            }
            set
            {
                vertSplitter.Expanded = value;
            }
        }

        public bool DataPanelExpandable
        {
            get
            {
                return vertSplitter.Expandable;
            }
            set
            {
                vertSplitter.Expandable = value;
            }
        }

        public int ChartPanelExpansion
        {
            get
            {
                return chartPanelSplitter.SplitPosition;
            }
            set
            {
                chartPanelSplitter.SplitPosition = value;
            }
        }

        /// <summary>
        /// Same read and write pattern as DataPanelExpanded, applied to the chart panel splitter.
        /// </summary>
        public bool ChartPanelExpanded
        {
            get
            {
                return chartPanelSplitter.Expanded && chartPanelSplitter.Expandable;
            }
            set
            {
                chartPanelSplitter.Expanded = value;
            }
        }

        public bool ChartPanelExpandable
        {
            get
            {
                return chartPanelSplitter.Expandable;
            }
            set
            {
                chartPanelSplitter.Expandable = value;
            }
        }

        /// <summary>
        /// The getter returns the centre of the gallery's clip area, and the setter scrolls so that
        /// a point lands at the centre. For example, with a 400×300 clip and a target of (1000,
        /// 800), it calls ScrollTo(800, 650). Integer division rounds odd sizes down.
        /// </summary>
        Point Centering
        {
            get
            {
                Rectangle clip = gallery.ClipArea;
                return new Point(clip.X + clip.Width / 2, clip.Y + clip.Height / 2);
            }
            set
            {
                Rectangle clip = gallery.ClipArea;
                gallery.ScrollTo(value.X - clip.Width / 2, value.Y - clip.Height / 2);
            }
        }

        public System.Windows.Forms.Control EnhancementTool
        {
            get
            {
                return enhanceTool;
            }
            set
            {
                enhanceTool = value;
            }
        }
        #endregion

        #region IDataLinkListener implementation

        //default DataLink settings for Recognition Frame.

        public bool DataLinkListeningEnabled { get; set; }
        public bool FocusLinkListeningEnabled { get; set; }
        /// <summary>
        /// Each of the three data-link handlers builds a delegate that calls
        /// HandleSelectedSamplesChanged, passing the sender as a broadcaster, or null when the
        /// sender is not one.
        /// </summary>
        public DataLinkEventHandler2 DataSelectionChangedHandler
        {
            get
            {
                return delegate(object o, DataLinkEventArgs2 e)
                {
                    HandleSelectedSamplesChanged(o as IDataLinkBroadcaster);
                };
            }
        }

        public DataLinkEventHandler DataUpdatedHandler
        {
            get
            {
                return delegate(object o, DataLinkEventArgs e)
                {
                    HandleSelectedSamplesChanged(o as IDataLinkBroadcaster);
                };
            }
        }

        public DataLinkEventHandler DataRemovedHandler
        {
            get
            {
                return delegate(object o, DataLinkEventArgs e)
                {
                    HandleSelectedSamplesChanged(o as IDataLinkBroadcaster);
                };
            }
        }

        public DataLinkEventHandler GVSelectionChangedHandler  { get; private set; }

        #endregion
    }
}
