/*
 * Sets up a recognition frame's hosted bars and initialization, tears it down on close, and keeps
 * its gallery, data controls and charts in step with object removal, object import and selections
 * in the object explorer. Init and InitAll share the flags isInit, needRdcInit and updating: Init
 * defers data-control setup while the form is hidden, and InitAll picks it up once the form is
 * visible. Visibility and activation changes register one-shot Application.Idle handlers, so the
 * heavier work runs after the form has finished showing. Selection code sets updating while it
 * pushes selections outward, so the selection events this raises return early instead of
 * re-entering.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using WPF = System.Windows;
using System.Windows.Input;
using DravoNia.Utility;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Imaging;
using DravoNia.Mining;
using ValbeVio.LicenseControl;
using System.Linq;
using ValbeVio.MainGUI.Views.ToolBars;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.MainGUI.DotNetBar;
using DevComponents.DotNetBar;
using ValbeVio.MainGUI.ViewModels.ChartViewModels;
using ValbeVio.MainGUI.ViewModels.GalleryViewer;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.Plots;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Dialogs;

using gMessageBox = System.Windows.MessageBox;
using ListViewItem = System.Windows.Forms.ListViewItem;
using Image = DravoNia.Imaging.Image;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;



namespace ValbeVio.MainGUI.Views.Imaging
{
    public partial class RecognitionFrame : System.Windows.Forms.Form, IView, MainGUI.DotNetBar.IBarContainer, IViewerForm, IFrameSynced, IDataLinkListener
    {
        /// <summary>
        /// Reinitializes on a viewer field-list change only in the BioCT viewer setting; in other
        /// settings this event does nothing here.
        /// </summary>
        private void Viewer_FListSet(object sender, EventArgs e)
        {
            if (Settings.IsBioCTViewer)
                Init();
        }

        /// <summary>
        /// WindowStateChanged fires only when the state differs from the one seen at the previous
        /// client-size change, so an ordinary resize does not raise it. lastState is stored before
        /// the event is raised, so handlers already see the new value.
        /// </summary>
        protected override void OnClientSizeChanged(EventArgs e)
        {
            if (WindowState != lastState)
            {
                lastState = WindowState;
                if (this.WindowStateChanged != null)
                    this.WindowStateChanged(this, EventArgs.Empty);
            }
            base.OnClientSizeChanged(e);
        }

        /// <summary>
        /// Any of the four unit properties pushes all unit values to the display at once, so one
        /// changed scale still refreshes the full set. FieldCount enables the toolbar only when at
        /// least one field exists. Other property names are ignored.
        /// </summary>
        private void FieldViewer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "XYUnitScale":
                case "XYUnit":
                case "TimeUnitScale":
                case "TimeUnit":
                    updateFovXytUnits(ViewerVM.XYUnit,ViewerVM.XYUnitScale,ViewerVM.ZUnitScale,ViewerVM.TimeUnit,ViewerVM.TimeUnitScale);
                    break;
                case "IsChartTabOpen":
                    ChartPanelExpanded = Viewer.ViewModel.IsChartTabOpen;
                    break;
                case "IsLutOn":
                    UpdateLutEnabled();
                    break;
                case "FieldCount":
                    ToolBarViewModel.IsEnabled = ViewerVM.FieldCount > 0;
                    break;
            }
        }

        /// <summary>
        /// Docks the WPF toolbar set on the right inside an ElementHost and drops the right
        /// DotNetBar dock site. The top dock site is removed and re-added so it moves to the end of
        /// the Controls collection, which changes its z-order and so the order in which WinForms
        /// docking lays it out against the new host.
        /// </summary>
        private void addToolBar()
        {
            ToolBarSetView toolbarview = new ToolBarSetView()
            {
                ViewModel = ToolBarViewModel
            };
            ElementHost toolbarHost = new ElementHost()
            {
                Child = toolbarview,
                Dock = DockStyle.Right,
                AutoSize = true,
                BackColor = SystemColors.Control,
            };
            this.Controls.Add(toolbarHost);
            this.Controls.Remove(barRightDockSite);
            this.Controls.Remove(barTopDockSite);
            this.Controls.Add(barTopDockSite);
            // Reading Handle forces the host's native window to be created now rather than when it
            // is first shown.
            var dummy = toolbarHost.Handle;
        }

        /// <summary>
        /// Replaces the bottom DotNetBar dock site with a WPF status display bound to the viewer's
        /// view model and padded 5 units at the top.
        /// </summary>
        private void addStatusBar()
        {
            this.Controls.Remove(barBottomDockSite);
            RecognitionFrameStatusDisplay statusview = new RecognitionFrameStatusDisplay()
            {
                ViewModel = viewer.ViewModel,
                Padding = new System.Windows.Thickness(0, 5, 0, 0)
            };
            ElementHost statusHost = new ElementHost()
            {
                Child = statusview,
                Dock = DockStyle.Bottom,
                AutoSize = true,
                BackColor = SystemColors.Control,
            };
            this.Controls.Add(statusHost);
            var dummy = statusHost.Handle;
        }

        /// <summary>
        /// Swaps the top dock site for a WPF zoom bar docked at the top. The dock site is added
        /// back after the zoom bar only in the CellQuant configuration; in other configurations it
        /// stays out of the form.
        /// </summary>
        private void addZoomBar()
        {
            this.Controls.Remove(barTopDockSite);
            FieldViewerZoomBar statusview = new FieldViewerZoomBar()
            {
                ViewModel = ViewerVM
            };
            ElementHost statusHost = new ElementHost()
            {
                Child = statusview,
                Dock = DockStyle.Top,
                AutoSize = true,
                BackColor = SystemColors.Control,
            };
            this.Controls.Add(statusHost);
            var dummy = statusHost.Handle;
            if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant)
                this.Controls.Add(barTopDockSite);
        }
        #region Long-Life Methods

        #region Init Methods
        /// <summary>
        /// The first call makes sure FList exists (an empty list if none is set), sets up data
        /// controls and object colors, and creates the handle before marking isInit. Later calls
        /// only redo the data controls when Init ran while the form was hidden and set needRdcInit.
        /// LUT enabling is refreshed on every call, and isInitting is reset in finally even if
        /// setup throws.
        /// </summary>
        public void InitAll()
        {
            isInitting = true;
            try
            {
                if (!isInit)
                {
                    if (FList == null)
                        FList = FieldList.GetEmptyFieldList();

                    InitDataControls();
                    InitObjectColors();

                    if (!IsHandleCreated)
                        CreateHandle();

                    isInit = true;
                }
                else if (needRdcInit)
                {
                    InitDataControls();
                    needRdcInit = false;
                }

                UpdateLutEnabled();
            }
            finally
            {
                isInitting = false;
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Preferences are saved after the Closing handlers have run, whatever value they left in
        /// e.Cancel, and never in the CellQuant configuration.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (GlobalInfo.ProductConfiguration != ProductConfig.CellQuant)
                SavePrefs();
        }


        protected override void OnClosed(EventArgs e)
        {
            // This re-runs OnClosed on the UI thread and returns, so the teardown below runs only
            // once, on the UI thread.
            if (InvokeRequired)
            {
                Proc closeMethod = () => OnClosed(e);
                Invoke(closeMethod);
                return;
            }

            // Teardown runs in a fixed order: preference hooks are removed first, then the base
            // close, then event subscriptions to the shared singletons, and only after that the
            // child controls are disposed, so no singleton event reaches a disposed control.
            GlobalOperations.removeControlTreePrefs(this);

            base.OnClosed(e);

            UnhookCallbacks();

            // Each singleton is checked for null because it may already be gone when the
            // application shuts down.
            if (ObjectManager.Instance != null)
                ObjectManager.Instance.AfterObjectsRemoved -= this.HandleObjectsRemoved;
            if (ObjectManager.Instance != null)
                ObjectManager.Instance.ObjectsImported -= this.HandleObjectsImported;
            if (MainForm.Instance != null)
                MainForm.Instance.SVCellObjectExplorer.SelectionChanged -= this.HandleExplorerSelectionChanged;
            if (MainForm.Instance != null)
                MainForm.Instance.SVCellObjectExplorer.OthersTreeView.BeforeSelectionChanged -= this.HandleBeforeOthersTreeviewSelectionChanged;
            if (ConfigurationManager.Instance != null)
                ConfigurationManager.Instance.SettingsChanged -= this.HandleSettingsChanged;

            if (charts != null)
            for (int i = 0; i < charts.Length; i++)
                GlobalOperations.removeControlTreePrefs(charts[i]);

            UnhookOtherCharts();

            UnhookCharts();
            GlobalOperations.removeControlTreePrefs(objectHistogramControl);
            GlobalOperations.removeControlTreePrefs(rdc);
            GlobalOperations.UnhookPrefObject(barManager);

            UnhookRDC();

            if (labelMgrControl != null)
                labelMgrControl.LabelDataGridView.SelectionChanged -= this.HandleSelectedLabelChanged;

            if (colorByFOVControl != null)
            {
                colorByFOVControl.ColorSettingChanged -= this.HandleColorByFovSettingsChanged;
                colorByFOVControl.Dispose();
            }

            if (colorBySubsetControl != null)
            {
                colorBySubsetControl.ColorSettingChanged -= this.HandleColorBySubsetSettingsChanged;
                colorBySubsetControl.Dispose();
            }

            if (ToolBarAndMenuManager.Instance != null)
            {
                ToolBarAndMenuManager.Instance.PopupShowing -= this.HandleBarManagersPopupShowing;
                ToolBarAndMenuManager.Instance.ToggleItemClicked -= this.HandleToggleItemClicked;
                ToolBarAndMenuManager.Instance.GlobalItemClicked -= this.HandleGlobalItemClicked;
            }
            MainForm.Instance.SVCellObjectExplorer.SelectionChanged -= this.HandleExplorerSelectionChanged;
            MainForm.Instance.SVCellObjectExplorer.OthersTreeView.BeforeSelectionChanged -= this.HandleBeforeOthersTreeviewSelectionChanged;
            ConfigurationManager.Instance.SettingsChanged -= this.HandleSettingsChanged;

            // Clears the shared action controller, so actions recorded for this frame do not
            // outlive it.
            ApplicationStateModel.ActionController.Clear();

            // The guide is paused before it is disposed.
            guide.Pause();
            guide.Dispose();
            DataLinker.Instance.RemoveListener(this);
            GlobalOperations.removeControlTreePrefs(gallery);
            gallery.Dispose();
            viewer.Dispose();
            GlobalOperations.removeControlTreePrefs(viewer);
            rdc.Dispose();
            if (_galleryViewerHost != null)
                _galleryViewerHost.Dispose();
            if (_galleryViewerVm != null)
                _galleryViewerVm.Cleanup();

            // Bars and items are cleared before the manager is disposed, and the field is then set
            // to null; HandleObjectSelectionChanged checks for null, so a late selection event
            // does nothing.
            barManager.Bars.Clear();
            barManager.Items.Clear();
            barManager.DisposeGCCollect = true;
            barManager.Dispose();
            barManager = null;
            ViewManager.Instance.Unregister(this);
        }
        #endregion

        /// <summary>
        /// Calls from a non-UI thread are ignored rather than marshaled. Removed objects are sorted
        /// into fields, images, features and subsets; objects of any other type are skipped.
        /// Removing this frame's own FList ends the handler at once: CellQuant clears Model, and
        /// other configurations close the frame.
        /// </summary>
        private void HandleObjectsRemoved(object sender, ObjectsEventArgs e)
        {
            if (InvokeRequired)
                return;

            // Cleared before the guard below, so every removal drops the lineage selection that
            // HandleLineageSelect cached, even when the frame then returns early.
            baseLineageSelection = null; //Fixes BF551

            if (!IsHandleCreated || IsDisposed || FList == null)
            {
                return;
            }

            List<Field> c1 = new List<Field>();
            List<Image> c2 = new List<Image>();
            List<Feature> c3 = new List<Feature>();
            List<Subset> c4 = new List<Subset>();

            // Each branch uses continue, so an object lands in at most one list; the first
            // matching type test wins.
            foreach (IModel m in e.Objects)
            {
                if (m is Feature)
                {
                    c3.Add((Feature)m);
                    continue;
                }
                else if (m is Image)
                {
                    c2.Add((Image)m);
                    continue;
                }
                else if (m is Field)
                {
                    c1.Add((Field)m);
                    continue;
                }
                else if (m is FieldList)
                {
                    if (m == FList)
                    {
                        if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant)
                            Model = null;
                        else
                            Close();
                        return;
                    }
                    continue;
                }
                else if (m is Subset)
                {
                    c4.Add((Subset)m);
                    continue;
                }
            }
            if (IgnoreNonOwnedFOVDelete == true)
            {
                // Consider the scenario where we are deleting fovs that are not visible but still require charts to be updated. We should then not return unless any fovs that were deleted are being displayed by this frame.
                bool pass = false;
                foreach (Field f in c1)
                    if (FList.Contains(f))
                    {
                        pass = true;
                        break;
                    }
                if (pass == false)
                    return;
            }
            // remove objects
            List<Field> processed = new List<Field>();
            // processed holds only fields that were actually in this frame's list, so removing
            // another frame's fields does not count as a change here.
            foreach (Field f in c1)
            {
                if (FList.Remove(f))
                    processed.Add(f);
            }

            if (FList.Fields.Count == 0)
            {
                // if there are no more fields, this window needs to be closed
                if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant)
                {
                    if (e.Objects.Contains(FList))
                        Model = null;
                }
                else
                    Close();
                return;
            }
            else if ((processed.Count == 0) && (c2.Count == 0))
            {
                if (c3.Count > 0)
                    UpdateObjectViews(c4.Count > 0);
                else if (c4.Count > 0)
                    InitDataControls();
            }
            else
            {
                // re-init since fov removed
                Init();
                FormsUtil.Refresh(this);
            }
        }

        /// <summary>
        /// The handler is re-run on the main application form's thread. The first imported Feature
        /// triggers one object-view refresh and stops the scan, so a batch of features costs a
        /// single refresh.
        /// </summary>
        private void HandleObjectsImported(Object sender, ObjectsEventArgs e)
        {
            if (MainForm.Instance.AppForm.InvokeRequired)
            {
                MainForm.Instance.AppForm.Invoke(new Proc<Object, ObjectsEventArgs>(HandleObjectsImported), sender, e);
                return;
            }
            foreach (IModel m in e.Objects)
            {
                if (m is Feature)
                {
                    UpdateObjectViews(false);
                    break;
                }
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the full data-control rebuild happens when
        /// subsetsAlso is true, or when there is no rdc but a chart was shown. Otherwise an
        /// existing rdc is reconfigured in place, and the charts are rebuilt and a Plot repopulated
        /// only when lastChart is set. With no rdc, no lastChart and subsetsAlso false, only the
        /// gallery is refreshed.
        /// </summary>
        private void UpdateObjectViews(bool subsetsAlso)
        {
            gallery.ObjectsController.Init();
            gallery.UpdateTools();

            if (subsetsAlso || rdc == null && lastChart != null)
                InitDataControls();
            else if (rdc != null)
            {
                rdc.Reconfigure();
                if (lastChart != null)
                {
                    InitCharts();
                    Plot plot = lastChart as Plot;
                    if (plot != null)
                        plot.Repopulate();
                }
            }
        }

        /// <summary>
        /// A location stored by Show(Point) is applied once and then reset to NaPoint, so a later
        /// load does not reuse it. If the active FOV has objects or field measurements, the chart
        /// corner is shown: a trace plot when it has trajectories, otherwise a scatter plot. The
        /// form is widened by the corner splitter default when contact trajectories or field
        /// measurements exist.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!DrawUtil.IsNaPoint(loadPosition))
            {
                Location = loadPosition;
                loadPosition = DrawUtil.NaPoint;
            }

            Field active = ActiveFov;
            if (active != null)
            {
                if ((active.Objects != null && active.Objects.Count > 0) || active.HasFieldMeasurements)
                {
                    VisibleCornerControl = CornerControl.Charts;

                    if (active.HasTrajectories)
                    {
                        ActiveChartControl = this.GetChartOfType<TracePlot>();
                        // First() throws when there are no trajectories; the empty catch lets
                        // loading go on without selecting one.
                        try { MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectedObject = active.GetTrajectories().First(); }
                        catch { }
                    }
                    else
                        ActiveChartControl = this.GetChartOfType<ScatterPlot>();

                    if ((active.HasContactTrajectories || active.HasFieldMeasurements))
                        this.Width += DEFAULT_CORNER_SPLITTER_SPLIT_POSITION;
                }
            }
            DisplayObjectsIfPresent();
        }

        /// <summary>
        /// The args are passed on through an as-cast, so handlers receive null when e is not a
        /// DataEventArgs.
        /// </summary>
        protected virtual void OnModelChanging(EventArgs e)
        {
            if (ModelChanging != null)
                ModelChanging(this, e as DataEventArgs);
        }

        /// <summary>
        /// Returns true when any gallery mask layer matches both the channel and the mask index.
        /// Every layer is visited, because ForEach offers no early exit.
        /// </summary>
        protected bool galleryContainsChannelMaskAtGivenIndexes(int channelToCheck, int maskToCheck)
        {
            bool channelMaskIsContainedInGallery=false;
            gallery.MaskLayers.ForEach(ml => {
                if (ml.Channel == channelToCheck && ml.Mask == maskToCheck)
                    channelMaskIsContainedInGallery=true;
            });
            return channelMaskIsContainedInGallery;
        }

        /// <summary>
        /// Every model change also sets ApplyRecipeToAll to true in the application state.
        /// </summary>
        protected virtual void OnModelChanged(EventArgs e)
        {
            if (ModelChanged != null)
                ModelChanged(this, e as DataEventArgs);

            ApplicationStateModel.ApplyRecipeToAll = true;

        }


#endregion

#region Public Accessors
        /// <summary>
        /// The stored location is consumed by OnLoad, which applies it once and then resets it.
        /// </summary>
        public void Show(Point location)
        {
            loadPosition = location;
            Show();
        }
#endregion

#region Protected Members
        /// <summary>
        /// Update requests from non-UI threads are dropped instead of marshaled.
        /// </summary>
        void IView.UpdateView()
        {
            if (this.InvokeRequired)
                return;
            Init();
        }


        protected virtual void Init()
        {
            Init(null);
        }

        /// <summary>
        /// Returns at once under SuppressUpdates or while updating is set, which keeps selection
        /// pushes from triggering a full reinit. A null replacement reinitializes the viewer from
        /// its current list. A replacement is set as the viewer's list and also refreshes the
        /// dimension and resolution displays. While the form is hidden, data-control setup is
        /// deferred by setting needRdcInit, which InitAll consumes later. Exceptions are logged
        /// through Msg.Debug and not rethrown, and EndUpdate always runs.
        /// </summary>
        public void Init(FieldList replacement)
        {
            if (SuppressUpdates)
                return;

            if (updating)
                return;

            BeginUpdate();
            try
            {
                gallery.invariantPadding = Settings.IsTilingMode;

                if (replacement == null)
                    viewer.Reinit();
                else
                    viewer.FList = replacement;

                viewer.Model.MaskModel.ForceRefresh();

                UpdateBarEnabling();

                UpdateTitle();

                UpdateVolumeToolbar();

                if (replacement != null)
                {
                    UpdateDimensionsDisplay();
                    UpdateResolutionDisplay();
                }

                if (this.Visible)
                    InitDataControls();
                else
                    needRdcInit = true;
            }
            catch (Exception e)
            {
                Msg.Debug(e);
            }
            finally
            {
                EndUpdate();
            }
        }
        /// <summary>
        /// The idle handler is removed before it is added, so at most one subscription exists
        /// however often visibility changes.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            if (Visible && IsHandleCreated)
            {
                Application.Idle -= HandleIdleAfterVisibleChanged;
                Application.Idle += HandleIdleAfterVisibleChanged;
                FormsUtil.ForceToFront(this);
                Gallery.ResizeDXViewer(Gallery.ClientSize.Width, Gallery.ClientSize.Height);

                // Once RecognitionFrame is visible, assign the default mouse mode to PointerTool
                if (GetType() == typeof(RecognitionFrame))
                {
                    ToggleButtonViewModel ovToggle = ToolBarViewModel.GetToggleButton(UIItemID.Overlay);
                    ovToggle.IsChecked = true;

                    ToolBarViewModel.GetTool(UIItemID.PointerTool).IsActive = false;
                    ToolBarViewModel.GetTool(UIItemID.PointerTool).IsActive = true;
                }
            }
        }

        /// <summary>
        /// Unlike Init, this does not check SuppressUpdates or updating, and it refills the
        /// existing data control instead of rebuilding it.
        /// </summary>
        public void Reinit()
        {
            BeginUpdate();
            try
            {
                Viewer.Reinit();
                DataControl.Refill();
                UpdateCharts();
                UpdateBarEnabling();
            }
            finally
            {
                EndUpdate();
            }
        }

        /// <summary>
        /// Measurement data is regenerated for the active FOV after the viewer reinitializes and
        /// before the data control refills, so the refill and the charts use the new values.
        /// </summary>
        public void UpdateMeasurementsChanged()
        {
            BeginUpdate();
            try
            {
                viewer.Reinit();
                DataControl.RegenerateDataForMeasurements(ActiveFov);
                DataControl.Refill();
                UpdateCharts();
                UpdateBarEnabling();
            }
            finally
            {
                EndUpdate();
            }
        }

        /// <summary>
        /// hasFields is false when the viewer has no list or an empty one, and that value sets
        /// every bar's enabled state.
        /// </summary>
        public void UpdateBarEnabling()
        {
            // Bar enabling
            bool hasFields = (viewer.FList != null) && (viewer.FList.Fields.Count > 0);
            foreach (Bar bar in barManager.Bars)
            {
                if (bar != null || bar.Items.Count > 0)
                {
                    bar.Enabled = hasFields;
                }
            }
        }

        /// <summary>
        /// One-shot: the handler unsubscribes itself first and skips the work if the form was
        /// hidden or lost its handle before the application went idle.
        /// </summary>
        private void HandleIdleAfterVisibleChanged(Object sender, EventArgs e)
        {
            Application.Idle -= HandleIdleAfterVisibleChanged;
            if (!Visible || !IsHandleCreated)
                return;

            InitAll();

            Refresh();
        }

        /// <summary>
        /// Calls from other threads are queued asynchronously with BeginInvoke. Gallery controllers
        /// are reinitialized inside one gallery update batch, and the data controls are rebuilt
        /// after that batch has ended.
        /// </summary>
        public virtual void InitObjects()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Proc(InitObjects));
                return;
            }
            gallery.BeginUpdate();
            try
            {
                gallery.ObjectsController.Init();
                gallery.TracksController.Init();
                gallery.UpdateTools();
            }
            finally
            {
                gallery.EndUpdate();
            }
            InitDataControls();
        }

        protected override void CreateHandle()
        {
            base.CreateHandle();
        }

        #endregion
        /// <summary>
        /// The pixel readout under the cursor is suppressed while the guide is playing.
        /// </summary>
        public void HandleGalleryMouseMove(object sender, MouseEventArgs e)
        {
            if (!guide.IsPlaying)
                DisplayPixelValue(e.Location);
        }

        /// <summary>
        /// Returns before anything else once this frame or the main form is disposed. Active is set
        /// before the base call, so Activated handlers already see it. Toggle buttons are
        /// reconciled to this frame's bars, and the visible toolbars are recorded. With an empty
        /// gallery the remaining steps are skipped. Any zoomToolBar entry is removed from Bars; the
        /// null-conditional skips this when Bars is null. FOV auto-selection is deferred to an idle
        /// handler.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            if (IsDisposed || MainForm.Instance.IsDisposed)
                return;
            Active = true;

            base.OnActivated(e);

            if (Parent != null)
                Parent.Focus();

            if (Bars != null)
            {
                ToolBarAndMenuManager.Instance.ReconcileToggleButtonsToFrame(Bars);
                SaveVisibleToolBars();
            }

            if (gallery.ItemCount == 0)
                return;

            if (this.GetType() == typeof(RecognitionFrame))
                SynchOverlayButtonStates();

            if (Bars?.Contains("zoomToolBar") == true)
            {
                var zoomToolBar = Bars["zoomToolBar"];
                Bars.Remove(zoomToolBar);
            }

            Application.Idle -= HandleIdleAfterActivated;
            Application.Idle += HandleIdleAfterActivated;
        }

        /// <summary>
        /// Does nothing unless ContainsOnce reports the active FOV in the FOV tree. When nothing is
        /// selected, the active FOV is selected in the tree and in this frame with updating forced
        /// to true, so HandleExplorerSelectionChanged returns early instead of processing the tree
        /// change. The earlier value is restored afterwards.
        /// </summary>
        private void HandleIdleAfterActivated(object sender, EventArgs e)
        {
            Application.Idle -= HandleIdleAfterActivated;

            //	We avoid the overhead of these event firings if the FOV isn't in the FileTree (like for derived images on comparison stats)
            Field fv = ActiveFov;
            if (!MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.Objects.ContainsOnce(fv))
                return;
            if ((SelectedFovs.Count == 0) && (fv != null))
            {
                bool cache = updating;
                updating = true;
                MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.SelectedObject = fv;
                Field[] toSelect = { fv };
                updateFovSelection(toSelect);
                updating = cache;
            }
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);

            Active = false;
        }

        /// <summary>
        /// A change of active FOV refreshes the volume toolbar and the resolution and dimension
        /// displays.
        /// </summary>
        protected virtual void HandleGalleryActiveFovChanged(Object sender, IndexChangedEventArgs e)
        {
            UpdateVolumeToolbar();
            UpdateResolutionDisplay();
            UpdateDimensionsDisplay();
        }

        /// <summary>
        /// Zoom-to-selected enabling runs for every tree first. FOV syncing runs only for FOV-tree
        /// changes on a non-empty list that touch at least one of this frame's fields. Selected
        /// fields are then collected in list order along with their index range. For example, with
        /// a list A,B,C,D and B and D selected, min is 1 and max is 3. With none selected, min
        /// stays int.MaxValue and max stays int.MinValue.
        /// </summary>
        private void HandleExplorerSelectionChanged(ObjectTreeView sender, IModel[] newSelected, IModel[] deselected)
        {
            HandleObjectSelectionChanged(sender, newSelected, deselected);

            if (updating || suppressSelections
                || sender != MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView || FList == null || FList.Fields == null
                || FList.Fields.Count == 0)
                return;

            //	eliminate bad-performance calls from other, non-FOV selections of the file tree (subsets in particular)
            bool IsFOVSelectActivity = false;
            // Each loop has an empty body: the condition stops at the first selected or deselected
            // item that belongs to this frame's list.
            for (int i = 0; (i < newSelected.Length) && !IsFOVSelectActivity; IsFOVSelectActivity |= FList.Fields.Contains(newSelected[i]), i++) ;
            for (int i = 0; (i < deselected.Length) && !IsFOVSelectActivity; IsFOVSelectActivity |= FList.Fields.Contains(deselected[i]), i++) ;
            if (!IsFOVSelectActivity)
                return;

            List<Field> selFOVs = MainForm.Instance.SVCellObjectExplorer.GetSelected<Field>();
            List<Field> selected = new List<Field>();
            int min = int.MaxValue;
            int max = int.MinValue;

            for (int i = 0; i < FList.Fields.Count; i++)
            {
                int ndx = selFOVs.IndexOf(FList.Fields[i]);
                if (ndx != -1)
                {
                    MathUtil.MinMax(i, ref min, ref max);
                    selected.Add(FList.Fields[i]);
                }
            }

            viewer.UpdateMBarSelection(min,max);
            // if any fovs are selected, then this Recognition Frame becomes the active window
            if (updateFovSelection(selected.ToArray()) == true)
            {
                if (!IsActiveMdiChild && !CheckOtherFrames(selFOVs))
                    MainForm.Instance.ActiveMdiChild = this;
            }
            // else if no FOVs are selected, no other frame holds them and this frame is active, clear the active child
            else
            {
                if(IsActiveMdiChild == true && CheckOtherFrames(selFOVs) == false)
                    MainForm.Instance.ActiveMdiChild = null;
            }
        }

        #region Selection

        /// <summary>
        /// ZoomToSelected is enabled only when the Others tree currently has a Feature selected,
        /// whichever tree raised the event. If the bar manager, the zoom bar or the item is
        /// missing, nothing changes.
        /// </summary>
        private void HandleObjectSelectionChanged(ObjectTreeView sender, IModel[] newSelected, IModel[] deselected)
        {
            if (updating || suppressSelections)
                return;

            bool featuresober = false;

            IModel[] selectionset = MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectedObjects;
            if ((selectionset != null) && selectionset.Length > 0)
            {
                for (int i = 0; i < selectionset.Length; i++)
                    if (selectionset[i] is Feature)
                    {
                        featuresober = true;
                        break;
                    }
            }

            if (barManager == null || barManager.Bars == null)
            {
                return;
            }
            Bar zoomToolBar = barManager.Bars["zoomToolBar"];
            if (zoomToolBar == null)
            {
                return;
            }
            BaseItem itm = ToolBarAndMenuManager.Instance.GetBarItem(zoomToolBar, "ZoomToSelected");
            if (itm != null)
            {
                itm.Enabled = featuresober;
            }
        }

        /// <summary>
        /// Runs before the Others tree applies a selection, so lineage expansion can replace the
        /// pending selection through ForceUpdateSelection.
        /// </summary>
        private void HandleBeforeOthersTreeviewSelectionChanged(ObjectTreeView sender, IModel[] newSelected, IModel[] deselected)
        {
            HandleLineageSelect(sender, newSelected);
        }

        /// <summary>
        /// The raw selection is always cached. With lineage linking on, each selected trajectory is
        /// mapped to its head. For heads whose field is in this frame's list, Parent links are
        /// followed to the root, and each root is kept once. Every node under those roots is then
        /// prepended to the original selection, and duplicates are removed. For example, selecting
        /// one child track selects its whole lineage tree plus the original item.
        /// </summary>
        private void HandleLineageSelect(ObjectTreeView sender, IModel[] newSelected)
        {
            baseLineageSelection = newSelected;

            if (gallery.TracksController.LinkLineageSelection)
            {

                List<Feature> tracks2Select = new List<Feature>();
                List<Feature> ownedTreeRoots = new List<Feature>();
                if ((newSelected != null) && (newSelected.Length > 0))
                {
                    for (int i = 0; i < newSelected.Length; i++)
                    {
                        Feature curr = newSelected[i] as Feature;
                        if (curr != null && curr.IsTrajectory)
                        {
                            curr = curr.TrajectoryHead;

                            //	owned branch?
                            if ((FList != null) && (FList.Fields != null) && (FList.Fields.Any(field => field == curr.Field)))
                            {
                                //	find owning root
                                if (curr != null && curr.IsTrajectory)
                                    while (curr != null && curr.Parent != null)
                                        curr = curr.Parent;

                                if (!ownedTreeRoots.Contains(curr))
                                    ownedTreeRoots.Add(curr);
                            }
                        }
                    }
                }

                if (ownedTreeRoots.Count > 0)
                {
                    foreach (var f in ownedTreeRoots)
                        addUnder(f, tracks2Select);

                    IModel[] toSelect = new IModel[tracks2Select.Count + newSelected.Length];
                    tracks2Select.ToArray().CopyTo(toSelect, 0);
                    newSelected.CopyTo(toSelect, tracks2Select.Count);
                    toSelect = toSelect.Distinct().ToArray();
                    sender.ForceUpdateSelection = toSelect;
                }
            }
        }

        /// <summary>
        /// Pre-order recursion through Child1 and Child2, in which a null ends a branch. Duplicates
        /// are not filtered here; the caller's Distinct removes them.
        /// </summary>
        private void addUnder(Feature root, List<Feature> features)
        {
            if (root == null)
                return;
            features.Add(root);
            addUnder(root.Child1, features);
            addUnder(root.Child2, features);
        }

        #endregion

        #region fov selection updates
        // returns true if this frame has fovs selected
        private bool updateFovSelection(Field[] selected)
        {
            // no fovs selected
            if (selected == null || selected.Length == 0)
            {
                // An empty or null selection clears the gallery and rdc selections and returns
                // false. It neither touches updating nor opens an update batch.
                gallery.ClearSelected();
                if (rdc != null)
                    rdc.SelectedGroups = null;
                return false;
            }

            // updating stays set while rdc and the gallery take the new selection, so the
            // selection events they raise back into this frame return early. The toolbar enabled
            // state is refreshed and updating is restored in finally, even if an assignment
            // throws.
            bool cache = updating;
            updating = true;
            BeginUpdate();
            try
            {
                // update DRC
                if (rdc != null)
                    rdc.SelectedGroups = selected;
                // update gallery
                gallery.SelectedFovs = selected;
            }
            finally
            {
                UpdateToolBarItemsEnabledState();
                updating = cache;
                EndUpdate();
            }
            return true;
        }



        /// <summary>
        /// Returns true as soon as another recognition frame among the MDI children holds one of
        /// the given fields. This frame and frames without a list are skipped.
        /// </summary>
        private bool CheckOtherFrames(List<Field> fovs)
        {
            foreach (Form frm in MainForm.Instance.MdiChildren)
            {
                RecognitionFrame r = frm as RecognitionFrame;
                if (r == null)
                    continue;
                if (r == this || r.FList == null)
                    continue;
                List<Field> fields = r.FList.Fields;
                for (int i = 0; i < fields.Count; i++)
                {
                    if (fovs.Contains(fields[i]))
                        return true;
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Arrow keys are treated as input keys, so they reach the form's key events instead of
        /// moving focus between controls.
        /// </summary>
        protected override bool IsInputKey(Keys k)
        {
            switch (k)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.Left:
                case Keys.Right:
                    return true;
            }
            return base.IsInputKey(k);
        }
    }
}
