/*
 * Runs the corner chart panel of the recognition frame and sets up object boundary coloring.
 * InitPlots builds three parallel arrays of chart controls, titles and icons. HookupChart wires
 * each chart into the data linker, the frame guide and the viewer's view-mode event. UpdateCharts
 * fills every plot with the currently selected groups, and the corner buttons then follow the
 * active chart's capabilities. InitPlots returns early while charts is non-null, so every rebuild
 * must go through UnhookCharts first, as FixPlots and ReinitCharts do. Public entry points called
 * off the UI thread re-post themselves to the main form's thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Linq;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Tabstrip;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Interfaces;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using ValbeVio.MainGUI.Plots;
using ValbeVio.MainGUI.Properties;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.MainGUI.Views.Analysis;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI.Views.Mining;
using DravoNia.Common.Logging;
using DravoNia.Imaging;
using DravoNia.Imaging.Views;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using DravoNia.Utility.Gui;
using Panel=System.Windows.Forms.Panel;
using Settings=ValbeVio.MainGUI.Settings;
using Size=System.Drawing.Size;

namespace ValbeVio.MainGUI.Views.Imaging
{
    public partial class RecognitionFrame : Form, IView, IBarContainer, IViewerForm, IFrameSynced, IDataLinkListener
    {
        /// <summary>
        /// Initializes the colors of the object boundaries and the coloring menu items
        /// </summary>
        public void InitObjectColors()
        {
            // The thread check uses the main form, not this form. Calls from another thread are
            // queued with BeginInvoke and return at once, so the rest of the method only runs on
            // the UI thread.
            if (MainForm.Instance.InvokeRequired)
            {
                MainForm.Instance.BeginInvoke(new Proc(InitObjectColors));
                return;
            }

            // Nothing is configured while the active recognition frame's gallery has painting
            // turned off. That frame is not necessarily this one.
            if (MainForm.Instance.ActiveRecognitionFrame != null && !MainForm.Instance.ActiveRecognitionFrame.Viewer.Gallery.PaintEnabled)
            {
                return;
            }

            if (rdc == null)
            {
                InitDataControls(); //ensure it is there
            }
            InitColoringControls();

            // Every coloring and label change below sits between BeginConfig and EndConfig(true).
            // The finally block makes sure EndConfig runs even if a step throws.
            gallery.ObjectsController.BeginConfig();
            try
            {
                Subset[] subsets = rdc.Subsets;
                bool colorBySubset = false;

                // There are three outcomes. If subsets exist and at least one intersects a field's
                // objects, the mode is BySubset. If subsets exist but none intersect, the mode is
                // None. If there are no subsets at all, the mode is ByFov. Example: with three
                // subsets where only the second shares objects with some field, addColorBySubset
                // is called once and BySubset is chosen.
                if (subsets.Length > 0)
                {
                    //see if this rd's subsets have an intersection with the objects of this rf, then
                    //turn on coloring.

                    for (int i=0; i<subsets.Length; i++)
                    {
                        // find at least one field with an intersection
                        bool interFound = false;
                        // Fields with no objects, or with trajectories, are skipped. The first
                        // field that yields a non-empty intersection ends the search for that
                        // subset.
                        foreach (var fov in this.FList.Fields)
                        {
                            if (fov.Objects.Count > 0 && !fov.HasTrajectories)
                            {
                                Subset inter = subsets[i].GetIntersection(fov.Objects);
                                if (inter.Objects.Count > 0)
                                {
                                    interFound = true;
                                    break;
                                }
                            }
                        }
                        
                        if (interFound)
                        {
                            colorBySubset = true;
                            // Each subset that intersects gets its own addColorBySubset call, in
                            // the order the subsets appear.
                            addColorBySubset(subsets[i], false, System.Drawing.Color.Empty);
                        }
                    }

                    if (colorBySubset)
                    {
                        SetObjectColoring(ObjectColoringMode.BySubset, true);
                        ShowLabelColoringControls(objectColoringMode);
                    }
                    else
                    {
                        SetObjectColoring(ObjectColoringMode.None, false);
                    }
                }
                else
                {
                   SetObjectColoring(ObjectColoringMode.ByFov, false);
                }

                // These two label settings apply whatever coloring mode was chosen above.
                gallery.ObjectsController.EnableLabels = true;
                gallery.ObjectsController.EnableObjLabeling = false;
                
                if (barManager != null && barManager.Bars != null)
                {
                    Bar toolbar = barManager.Bars["AnalysisToolBar"];
                    if (toolbar != null)
                    {
                        string name = string.Empty;
                        bool sel_flag = false;
                        bool all_flag = false;
                        // The loop stops at whichever of the two toggle items comes first in the
                        // toolbar. So at most one of all_flag and sel_flag is true, and both stay
                        // false if neither item is present.
                        foreach (BaseItem baseItem in toolbar.Items)
                        {
                            name = ToolBarAndMenuManager.Instance.GetItemBaseName(baseItem);

                            if ("ToggleAllObjectBoundary".Equals(name))
                            {
                                all_flag = true;

                                var b = (ButtonItem)baseItem;
                                break;
                            }
                            else if ("ToggleSelectedObjectBoundary".Equals(name))
                            {
                                sel_flag = true;

                                var b = (ButtonItem)baseItem;
                                break;
                            }
                        }

                        // If there is no active frame or active field, or the active field has
                        // zero objects, boundaries are hidden. Both toggle buttons are also
                        // unchecked, but only when the toolbar view model holds both of them.
                        if (MainForm.Instance.ActiveRecognitionFrame == null || MainForm.Instance.ActiveRecognitionFrame.ActiveFov == null || MainForm.Instance.ActiveRecognitionFrame.ActiveFov.Objects.Count == 0)
                        {
                            all_flag = false;
                            ShowObjectBoundary = false;

                            if (this.ToolBarViewModel.ContainsAll(UIItemID.ToggleObjects, UIItemID.ToggleSelectedObjects))
                            {
                                this.ToolBarViewModel.GetToggleButton(UIItemID.ToggleObjects).IsChecked = false;
                                this.ToolBarViewModel.GetToggleButton(UIItemID.ToggleSelectedObjects).IsChecked = false;
                            }
                        }
                        else
                        {
                            // When the active field has objects, the first toggle found decides.
                            // The all-objects toggle shows every boundary. The selected-objects
                            // toggle shows boundaries with ShowSelectedObjectsOnly set to false.
                            // If neither toggle was found, nothing is changed.
                            if (all_flag)
                            {
                                ShowObjectBoundary = true;
                                this.ToolBarViewModel.GetToggleButton(UIItemID.ToggleObjects).IsChecked = true;
                            }
                            else if (sel_flag)
                            {
                                ShowObjectBoundary = true;
                                ShowSelectedObjectsOnly = false;
                                this.ToolBarViewModel.GetToggleButton(UIItemID.ToggleSelectedObjects).IsChecked = true;
                            }
                        }
                    }
                }
            }
            finally
            {
                gallery.ObjectsController.EndConfig(true);
            }
        }

        private void HandleDataGroupSelectionChanged(object sender, EventArgs e)
        {
            UpdateCharts();
        }

        public void UpdateCharts()
        {
            // This uses Invoke rather than BeginInvoke, so a caller on another thread blocks until
            // the charts have been repopulated.
            if (MainForm.Instance.InvokeRequired)
            {
                MainForm.Instance.Invoke(new DravoNia.Utility.Proc(UpdateCharts), null);
                return;
            }
            // Nothing happens until InitPlots has built the chart array.
            if (ArrayUtil.IsNullOrEmpty(charts)) { return; }

            // Calibrated displays are updated before the group check, so they refresh even when no
            // group is selected.
            UpdateCalibratedDisplays();

            // The finally block restores the cursor on every exit path, including the early return
            // when no groups are selected.
            Cursor = Cursors.WaitCursor;
            try
            {
                object[] groupNames;
                int[][] indices;
                // The selected group names come back with a matching array of index arrays, one
                // per group. With no group names, no chart is populated and the chart buttons are
                // not refreshed.
                rdc.GetSelectedGroups(out groupNames, out indices);
                if (ArrayUtil.IsNullOrEmpty(groupNames)) { return; }

                // Only charts that implement IPlot are populated. Each receives the same Z, T,
                // indices and group names.
                foreach (Control chart in charts)
                {
                    IPlot plot = chart as IPlot;
                    if (plot != null)
                    {
                        plot.Populate(Z, T, indices, groupNames, null);
                    }
                }
                UpdateChartButtons();
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Charts are built once. The method returns while charts is non-null, and also when Charts
        /// is not among the default corner controls, which leaves charts null.
        /// </summary>
        [Spec(78)]
        [Spec(80)]
        [Spec(79)]
        protected virtual void InitPlots()
        {
            if (charts != null)
            {
                return;
            }
            if (!defaultCornerControls.Contains(CornerControl.Charts))
            {
                return;
            }

            // Position i in the chart, title and icon lists describes the same chart. This order
            // is the tab order and the index space InitCharts uses when it looks up the selected
            // chart.
            List<Control> chartList = new List<Control>();
            List<string> titleList = new List<string>();
            List<Icon> iconList = new List<Icon>();

            chartList.Add(new HistogramPlot());
            titleList.Add("Histogram");
            iconList.Add(Resources.HistogramIcon);

            chartList.Add(new ScatterPlot());
            titleList.Add("Dot Plot");
            iconList.Add(Resources.ScatterPlotIcon);

            // The trace, trace grid, displacement, kymograph and object histogram charts subscribe
            // to the top-right tab strip's selection changes. The other charts do not.
            Plot trace1 = new TracePlot();
            topRightTabStrip.SelectedIndexChanged += trace1.HandleControlTabChanged;
            chartList.Add(trace1);
            titleList.Add("Trace Plot");
            iconList.Add(Resources.TracePlotIcon);

            Plot trace2 = new TraceGrid();
            topRightTabStrip.SelectedIndexChanged += trace2.HandleControlTabChanged;
            chartList.Add(trace2);
            titleList.Add("Trace Plots");
            iconList.Add(Resources.MultiTracePlotIcon);

            Plot trace3 = new DisplacementPlot();
            topRightTabStrip.SelectedIndexChanged += trace3.HandleControlTabChanged;
            chartList.Add(trace3);
            titleList.Add("Directional");
            iconList.Add(Resources.DisplacementPlot);

            chartList.Add(new LineagePlot(gallery));
            titleList.Add("Lineage");
            iconList.Add(Resources.LineageIcon);

            // Flow Plot and Kymograph are added only when support is licensed. That gives seven
            // charts without the license and nine with it, with the object histogram always last.
            if (Settings.IsSupportLicensed)
            {
                chartList.Add(new FlowPlot());
                titleList.Add("Flow Plot");
                iconList.Add(Resources.FlowPlot);
            }

            if (Settings.IsSupportLicensed)
            {
                Kymograph kymograph = new Kymograph();
                // The kymograph is linked to this frame's viewer before it is added to the list.
                kymograph.Link(Viewer);
                topRightTabStrip.SelectedIndexChanged += kymograph.HandleControlTabChanged;
            
                chartList.Add(kymograph);
                titleList.Add("Kymograph");
                iconList.Add(Resources.Kymograph);
            }

            // The object histogram is reused across rebuilds while it is not disposed, so events
            // and the guide are hooked only when it is created; its target field is refreshed every time.
            if (objectHistogramControl == null || objectHistogramControl.IsDisposed)
            {
                if (objectHistogramControl != null) objectHistogramControl.UnhookEvents(this);
                objectHistogramControl = new ObjectHistogram();
                objectHistogramControl.Guide = this.Guide;
                objectHistogramControl.HookupEvents(this);
            }
            // The target field is refreshed on every call, so a reused histogram follows the field
            // that is active now.
            objectHistogramControl.TargetFOV = this.ActiveFov;

            topRightTabStrip.SelectedIndexChanged += objectHistogramControl.HandleControlTabChanged;
            chartList.Add(objectHistogramControl);
            titleList.Add("Object Histogram");
            iconList.Add(Resources.ObjectHistogram);

            // The lists are frozen into arrays, and then each chart is wired up in the same order.
            charts = chartList.ToArray();
            chartIcons = iconList.ToArray();
            chartTitles = titleList.ToArray();
            for (int i = 0; i < charts.Length; i++)
            {
                HookupChart(charts[i]);
            }
            // Removing the handler before adding it keeps a single subscription, however many
            // times InitPlots runs.
            chartsControl.ControlSelectionChanged -= HandleActiveChartChanged;
            chartsControl.ControlSelectionChanged += HandleActiveChartChanged;
        }

        /// <summary>
        /// A chart is registered with the data linker for Feature only if it both broadcasts and
        /// listens and a linker instance exists. Frame-synced charts join the guide at Chart
        /// priority. IGVControl charts follow the viewer's view mode, and the handler is removed
        /// before it is added so it is never attached twice.
        /// </summary>
        protected void HookupChart(Control chart)
        {
            IDataLinkBroadcaster db = chart as IDataLinkBroadcaster;
            if (db != null && chart is IDataLinkListener && DataLinker.Instance != null)
            {
                DataLinker.Instance.AddListenerBroadcaster(db, typeof(Feature));
            }
            if (chart is IFrameSynced)
            {
                guide.Add((IFrameSynced)chart, SyncPriority.Chart);
            }

            if (chart is IGVControl)
            {
                viewer.ViewModeChanged -= ((IGVControl)chart).GVViewModeChangedHandler;
                viewer.ViewModeChanged += ((IGVControl)chart).GVViewModeChangedHandler;
            }
        }


        /// <summary>
        /// Clears lastChart and resets the chart container. Each chart is then removed from the
        /// data linker and the guide, disposed, and detached from the viewer. Because the object
        /// histogram is in this array, it is disposed here too, so the next InitPlots finds it
        /// IsDisposed and creates a fresh one. Setting charts to null lets InitPlots rebuild.
        /// </summary>
        protected void UnhookCharts()
        {
            lastChart = null;
            if (charts == null) { return; }
            chartsControl.Reset();
            for (int i = 0; i < charts.Length; i++)
            {
                Control chart = charts[i];
                if (chart != null)
                {
                    DataLinker.Instance.Remove(chart);
                    guide.Remove(chart as IFrameSynced);
                    chart.Dispose();
                }
                if (chart is IGVControl)
                {
                    viewer.ViewModeChanged -= ((IGVControl)chart).GVViewModeChangedHandler;
                }
            }
            charts = null;
        }

        /// <summary>
        /// Detaches this frame's handlers from the viewer, bar manager, tbamm, ObjectManager,
        /// splitters and tab controls. The navbar calls are skipped for the CellQuant product
        /// configuration.
        /// </summary>
        private void UnhookCallbacks()
        {
            viewer.LastClickedTabItemChanged -= HandleLastClickedTabItemChanged;
            Viewer.SelectedMaskTabActiveChanged -= HandleSelectedMaskTabActiveChanged;

            if (GlobalInfo.ProductConfiguration != ProductConfig.CellQuant)
            {
                HookupNavbar(viewer.ZBar);
                HookupNavbar(viewer.TBar);
            }
            HookupChanTabStrip();
            HookupMaskTabStrip();

            barManager.DefinitionLoaded -= barManager_DefinitionLoaded;
            barManager.ContainerLoadControl -= barManager_ContainerLoadControl;
            barManager.ItemClick -= barManager_ItemClick;
            barManager.PopupContainerLoad -= barManager_PopupContainerLoad;
            barManager.PopupContainerUnload -= barManager_PopupContainerUnload;
            barManager.PopupShowing -= HandleBarManagersPopupShowing;
            barManager.PopupOpen -= HandleBarManagersPopupShowing;
            if (tbamm != null)
            {
                tbamm.RegisterBarManager(barManager);
                tbamm.PopupShowing -= HandleBarManagersPopupShowing;
                tbamm.ToggleItemClicked -= HandleToggleItemClicked;
                tbamm.GlobalItemClicked -= HandleGlobalItemClicked;
            }

            ObjectManager.Instance.AfterObjectsRemoved -= HandleObjectsRemoved;
            ObjectManager.Instance.ObjectsImported -= HandleObjectsImported;

            vertSplitter.SplitterMoved -= HandleMainSplitterMoved;
            vertSplitter.ExpandedChanged -= HandleMainSplitterExpandedChanged;

            mainTabControl.SelectedTabChanged -= HandleMainTabSelectionChanged;

            chartPanelSplitter.SplitterMoved -= HandleCornerSplitterMoved;
            chartPanelSplitter.ExpandedChanged -= HandleCornerTabsExpandedChanged;
            topRightTabStrip.TabIndexChanged -= HandleCornerTabSelectionChanged;
        }

        /// <summary>
        /// Verify that charts are initialized and safe to reference.
        /// </summary>
        protected void FixPlots()
        {
            // Scans the charts until it hits the first null or disposed entry. If ci stops short
            // of clen, or there are no charts, the whole set is rebuilt. Example: with nine charts
            // and the fourth disposed, ci ends at 3, which is less than 9, so rebuilding follows.
            // If all are valid, ci reaches 9 and nothing changes.
            int ci = 0;
            int clen = charts == null ? 0 : charts.Length;
            for (; ci < clen; ci++)
            {
                Control chart = charts[ci];
                if (chart == null || chart.IsDisposed)
                {
                    break;
                }
            }
            if (ci < clen || clen == 0)
            {
                UnhookCharts();
                InitPlots();
            }
        }

        /// <summary>
        /// Only Plot instances record original axes. A null chart or a non-Plot control is ignored.
        /// </summary>
        protected void RecordOriginalAxes(Control chart)
        {
            Plot plot = chart as Plot;
            if (plot != null) { plot.UpdateAxesOriginal(); }
        }

        [Spec(80)]
        private void HandleActiveChartChanged(object sender, EventArgs e)
        {
            // lastChart changes only when the new chart is visible, a previous chart was
            // remembered and this form is active. The buttons and the original axes are updated in
            // every case.
            Control chart = ActiveChartControl;

            //avoid trace plot redrawing until a new tab is selected which will 
            //fire ActiveChartControlChanged and an invalidate
            //avoid redraw when RecFrame is not active in PrepObject mode
            if (chart != null && chart.Visible && lastChart != null && Active)
            {
                lastChart = chart;
            }
            UpdateChartButtons();
            RecordOriginalAxes(chart);
        }

        #region Chart Corner Commands

        public void HandleShowHideLegendButtonClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            // The legend toggle applies only to charts that have a legend. The button is set from
            // the plot's new state, not flipped on its own. Any exception is sent to Msg.Debug.
            ICornerChart plot = ActiveChartControl as ICornerChart;
            if (plot != null && plot.HasLegend)
            {
                try
                {
                    plot.ShowLegend = !plot.ShowLegend;
                    showHideLegendButton.IsChecked = plot.ShowLegend;
                }
                catch (Exception ex)
                {
                    Msg.Debug(ex);
                }
            }
        }

        public void HandleChartColorPickerButtonClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            Plot plot = ActiveChartControl as Plot;
            if (plot != null)
            {
                // The color picker is fetched from the "ColorPicker" context menu on first use,
                // and its color handler is attached only then. If the lookup returns null, it is
                // tried again on the next click.
                if (chartColorPicker == null)
                {
                    chartColorPicker = ToolBarAndMenuManager.Instance.GetContextMenu("ColorPicker") as ColorPickerDropDown;
                    if (chartColorPicker != null)
                    {
                        chartColorPicker.DisplayThemeColors = false;
                        chartColorPicker.SelectedColorChanged += chartColorPicker_SelectedColorChanged;
                    }
                }
                if (chartColorPicker != null)
                {
                    chartColorPicker.Tag = this; //Save RecognitionFrame object for reference in BarManager Item Click event to identify its RecognitionFrame
                    // The picker pops up at the current mouse position.
                    chartColorPicker.Popup(System.Windows.Forms.Cursor.Position);
                }
            }
        }

        public void HandleChartCopyButtonClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            // IPlot charts supply their own captured image. Any other control is rendered with
            // FormsUtil.PrintControl. Passing true keeps the data on the clipboard after the
            // application exits. The note is shown only if no exception occurred.
            if (ActiveChartControl == null)
            { return; }
            var p = ActiveChartControl as IPlot;

            try
            {
                if (p != null)
                {
                    System.Windows.Forms.Clipboard.SetDataObject(p.CaptureImage(), true);
                }
                else
                {
                    System.Windows.Forms.Clipboard.SetDataObject(FormsUtil.PrintControl(ActiveChartControl), true);
                }
                MainForm.Note("Chart image copied to clipboard");
            }
            catch (Exception ex)
            {
                Msg.Debug(ex);
            }
        }

        public void HandleChartCopyDataButtonClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                ICornerChart plot = ActiveChartControl as ICornerChart;
                if (plot != null)
                {
                    plot.CopyData();
                }
            }
            catch (Exception ex)
            {
                Msg.Debug(ex);
            }
        }

        public void HandleChartResetAxesButtonClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            ResetChartAxes();
        }

        public void HandleChartZoomButtonClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                ICornerChart plot = ActiveChartControl as ICornerChart;
                if (plot != null)
                {
                    // IsChecked is nullable, and a null value counts as off. For a scatter plot,
                    // the zoom-selection button is enabled along with zoom and is always reset to
                    // unchecked.
                    bool active = chartZoomButton.IsChecked.HasValue ? (bool)chartZoomButton.IsChecked : false;
                    plot.ZoomActive = active;
                    if (plot is ScatterPlot)
                    {
                        chartZoomSelectionButton.IsEnabled = active;
                        chartZoomSelectionButton.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Msg.Debug(ex);
            }
        }

        public void HandleChartZoomSelectionButtonClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Plot plot = ActiveChartControl as Plot;
                if (plot != null)
                {
                    // A null IsChecked counts as off. RectSelectorColor receives the opposite of
                    // the new selection state.
                    bool active = chartZoomSelectionButton.IsChecked.HasValue ? (bool)chartZoomSelectionButton.IsChecked: false;
                    plot.SelectionEnabled = active;
                    plot.RectSelectorColor(!active);
                }
            }
            catch (Exception ex)
            {
                Msg.Debug(ex);
            }
        }

        private void ResetChartAxes()
        {
            try
            {
                // Charts that are not ICornerChart have no zoom to reset.
                if (ActiveChartControl is ICornerChart)
                {
                    ((ICornerChart)ActiveChartControl).ResetZoom();
                }
            }
            catch (Exception ex)
            {
                Msg.Debug(ex);
            }
        }

        /// <summary>
        /// Each button's state comes from the active chart's capabilities, and all of them are
        /// disabled when the active chart is not an ICornerChart. The zoom-selection button follows
        /// the zoom button's checked state.
        /// </summary>
        private void UpdateChartButtons()
        {
            ICornerChart plot = ActiveChartControl as ICornerChart;
            showHideLegendButton.IsEnabled = plot != null && plot.HasLegend;
            showHideLegendButton.IsChecked = (plot != null && showHideLegendButton.IsEnabled) ? plot.ShowLegend : false;
            chartCopyButton.IsEnabled = plot != null && plot.CanCopyChart;
            chartCopyDataButton.IsEnabled = plot != null && plot.CanCopyData;
            chartZoomButton.IsEnabled = plot != null && plot.CanZoom;
            chartZoomButton.IsChecked = plot != null && plot.ZoomActive;
            // IsChecked was given a plain bool on the line above, so this cast always has a value.
            chartZoomSelectionButton.IsEnabled = (bool)chartZoomButton.IsChecked;
            chartResetAxesButton.IsEnabled = plot != null && plot.CanResetZoom;
            UpdateChartButtonsFromSelections();
        }

        /// <summary>
        /// The color picker button is enabled only when the dot plot exists, is visible and has
        /// selections. Nothing happens while the button has not been created.
        /// </summary>
        public void UpdateChartButtonsFromSelections()
        {
            if (chartColorPickerButton == null)
                return;

            if (DotPlot != null && DotPlot.Visible)
            {
                chartColorPickerButton.IsEnabled = DotPlot.HasSelections;
            }
            else
            {
                chartColorPickerButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// The color chosen in the picker is applied to the dot plot's selected items.
        /// </summary>
        public void chartColorPicker_SelectedColorChanged(object sender, System.EventArgs e)
        {
            if (DotPlot != null)
            {
                DotPlot.AssignColorToSelected(chartColorPicker.SelectedColor);
            }
        }
        #endregion 

        /// <summary>
        /// Selection changes refresh the color-picker button only while the charts corner is the
        /// active one.
        /// </summary>
        private void HandleSelectedSamplesChanged(IDataLinkBroadcaster source)
        {
            if (ActiveCornerControl == CornerControl.Charts)
            {
                UpdateChartButtonsFromSelections();
            }
        }

        /// <summary>
        /// Create the chart panel contents.
        /// </summary>
        private void InitCharts()
        {
            // Charts are not set up in PrepObject mode or while updating is set.
            if (CurrentViewMode == ViewMode.PrepObject)
            { return; }

            if (updating)
            {
                return;
            }

            // FixPlots runs first, so the charts handed to the container are present and not
            // disposed. When no chart is remembered, the histogram becomes the selected one.
            FixPlots();
            if (lastChart == null)
            {
                lastChart = Histogram;
            }

            // InitPlots can leave charts null, so the container is initialized only when there are
            // charts and a chart to select.
            if (charts != null && lastChart != null)
            {
                int selIndex = Array.IndexOf(charts, lastChart);
                chartsControl.InitializeControls(charts, chartTitles, chartIcons, selIndex);
            }
        }

        /// <summary>
        /// Always rebuilds the charts and selects index 0, which is the histogram.
        /// </summary>
        public void ReinitCharts()
        {
            UnhookCharts();
            InitPlots();
            chartsControl.InitializeControls(charts, chartTitles, chartIcons, 0);
        }

        /// <summary>
        /// The lineage chart is disposed. The object histogram is only detached from the linker,
        /// its events, the guide, its field and the tab strip, and is left undisposed.
        /// </summary>
        protected void UnhookOtherCharts()
        {
            if (LineageChart != null)
            {
                DataLinker.Instance.Remove(LineageChart);
                LineageChart.Guide = null;
                LineageChart.Dispose();
            }

            if (objectHistogramControl != null)
            {
                DataLinker.Instance.Remove(objectHistogramControl);
                objectHistogramControl.UnhookEvents(this);
                objectHistogramControl.Guide = null;
                objectHistogramControl.TargetFOV = null;
                topRightTabStrip.SelectedIndexChanged -= objectHistogramControl.HandleControlTabChanged;
            }
        }

        /// <summary>
        /// Export happens only if an object histogram has been created.
        /// </summary>
        public void PrintAllObjectHistogramsToExcel()
        {
            if (this.objectHistogramControl != null)
            {
                objectHistogramControl.ExportAllObjectsToExcel();
            }
        }
  
        #region ControlLocation
        /// <summary>
        /// Returns the first child of the container mapped to the type, or null when the type has
        /// no mapping.
        /// </summary>
        public Control GetCornerControl(CornerControl controlType)
        {
            if (cornerControlMap.ContainsKey(controlType))
            {
                return cornerControlMap[controlType].Controls[0];
            }
            else
            {
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Calls from another thread are queued with BeginInvoke, with the argument wrapped in an
        /// object array, and return before the change is applied.
        /// </summary>
        public void SetEnabled(bool enabled)
        {
            if (MainForm.Instance.InvokeRequired)
            {
                MainForm.Instance.BeginInvoke(new DravoNia.Utility.Proc<bool>(SetEnabled), new object[] { enabled });
                return;
            }

            Enabled = enabled;
        }

        public void SetViewerEnabled(bool enabled)
        {
            if (MainForm.Instance.InvokeRequired)
            {
                MainForm.Instance.BeginInvoke(new DravoNia.Utility.Proc<bool>(SetViewerEnabled), new object[] { enabled });
                return;
            }

            viewer.Enabled = enabled;
        }

        /// <summary>
        /// The bar is looked up by name through ToolBarAndMenuManager, not through this frame's
        /// barManager. It is then enabled or disabled on the UI thread.
        /// </summary>
        public void SetToolbarEnabled(string barName, bool enabled)
        {
            if (MainForm.Instance.InvokeRequired)
            {
                MainForm.Instance.BeginInvoke(new DravoNia.Utility.Proc<string,bool>(SetToolbarEnabled), new object[] { barName, enabled });
                return;
            }
 
            Bar bar = ToolBarAndMenuManager.Instance.GetBar(barName);
            bar.Enabled = enabled;
        }

        /// <summary>
        /// Disposes the designer components container, if there is one, only when disposing is
        /// true, and then hands off to the base Form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
