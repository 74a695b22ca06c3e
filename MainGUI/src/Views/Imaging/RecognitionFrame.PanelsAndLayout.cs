/*
 * Builds the recognition viewer's panels and wires them up. InitPanels takes the gallery and tab
 * strips from the viewer and subscribes gallery, explorer and settings events. It then creates the
 * top-right tab strip, fills it through addCornerControls and calls InitCallbacks, which hooks the
 * bar manager, splitters and tab strip. Corner tabs are tracked in cornerControlMap, keyed by
 * CornerControl, and AddCornerControl, RemoveCornerControl and HasCornerControl share it so each
 * key holds at most one tab page. AutoLayout restores window size, zoom and centering from
 * preferences and defers centering to the next Application.Idle, while the splitter and tab
 * handlers write those preferences back. The pixel readout methods turn a mouse point into status
 * text according to the view mode.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.Controls.ObjectHistogram;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.ServiceProvider.GalleryViewer;
using ValbeVio.MainGUI.ViewModels.GalleryViewer;
using ValbeVio.Presentation.Support;
using System.Collections.Generic;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Charting;
using DevComponents.DotNetBar.Charting.PlotTypes;
using DevComponents.DotNetBar.Charting.Primitives;
using DevComponents.DotNetBar.Charting.Styles;
using DevComponents.DotNetBar.Charting.Types;
using DevComponents.DotNetBar.Charting.Interactive;
using ValbeVio.MainGUI.Controllers;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.GalleryViewer;
using ValbeVio.MainGUI.Views.ImageProcesssing;
using ValbeVio.MainGUI.Views.ManualSegmentation;
using ValbeVio.MainGUI.Views.MotionViewer;
using ValbeVio.MainGUI.Views.MotionViewer.ObjectTracks;
using ValbeVio.Presentation.ViewModel;
using ValbeVio.Presentation.Views.Recognitions;
using DravoNia.Imaging;
using DravoNia.Imaging.Processors;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using ConfigurationManager = DravoNia.Utility.ConfigurationManager;
using System.Windows.Media;
using DravoNia.Imaging.Codecs;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Controls.ChartsHelpers;

using System.Windows.Controls;
using ValbeVio.MainGUI.Controls.EventArguments;
using Control = System.Windows.Controls.Control;
using Image = System.Windows.Controls.Image;
using Button = System.Windows.Controls.Button;
using Color = System.Drawing.Color;
using Size = System.Drawing.Size;
using Point = System.Drawing.Point;
using RectangleF = System.Drawing.RectangleF;
using DevComponents.DotNetBar.Charting.Gdi3D;
using ValbeVio.Presentation.FileDialogueUtility;
using ToolBarButton = System.Windows.Forms.ToolBarButton;
using ValbeVio.MainGUI.Controls.Histogram;

namespace ValbeVio.MainGUI.Views.Imaging
{
    public partial class RecognitionFrame : Form, IView, IBarContainer, IViewerForm, IFrameSynced, IDataLinkListener
    {
        #region Gallery

        /// <summary>
        /// The order of steps matters. topRightTabStrip must exist before addCornerControls,
        /// because AddCornerControl inserts into it. eqControl is passed to guide only after
        /// addCornerControls assigns it. InitCallbacks runs last because it subscribes events on
        /// the tab strip and on chart buttons created earlier in this method.
        /// </summary>
        private void InitPanels()
        {
            // Every configuration except CellQuant hides the images tab and the top-right panel
            // and collapses the chart splitter. The right side panel is built only when
            // ShowRightSidePanel is set, and even then it starts collapsed with its splitter
            // hidden.
            if (GlobalInfo.ProductConfiguration != ProductConfig.CellQuant)
            {
                if (ShowRightSidePanel)
                {
                    addNavigationPane();
                    RightSidePanelExpanded = false;
                    rightSidePanelSplitter.Visible = false;
                }

                imagesTabItem.Visible = false;

                chartPanelSplitter.Expanded = false;
                topRightPanel.Visible = false;
            }


            // Registers the viewer with guide at low priority, the same priority later given to
            // eqControl.
            guide.Add(viewer,SyncPriority.Low);

            // These fields are cached here, and the handlers and layout code below work through
            // them rather than through viewer.
            gallery = viewer.Gallery;
            chanTabStrip = viewer.ChanTabs;
            maskTabStrip = viewer.MaskTabs;
            gallery.AddAllKnownTools();

            gallery.ScaleFactorChanged += HandleGalleryScaleFactorChanged;
            gallery.GridChanged += HandleGalleryGridChanged;
            gallery.ActiveFovChanged += HandleGalleryActiveFovChanged;
            gallery.MouseMove += HandleGalleryMouseMove;
            gallery.MouseLeave += HandleGalleryMouseLeave;

            // Objects and tracks both route enter and leave to the same two handlers, so hovering
            // either kind of drawing is handled the same way.
            gallery.ObjectsController.InnerDrawingEnter += HandleObjectEnter;
            gallery.ObjectsController.InnerDrawingLeave += HandleObjectLeave;

            gallery.TracksController.InnerDrawingEnter += HandleObjectEnter;
            gallery.TracksController.InnerDrawingLeave += HandleObjectLeave;
            
            // Both branches call InitRdc. CellQuant also selects the Data tab first, so
            // VisibleMainTab is already set when InitRdc runs.
            if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant)
            {
                VisibleMainTab = MainTab.Data;
                InitRdc();
            }
            else
            {
                InitRdc();
            }
            // Toolbar names come from getToolbars, which depends on licensing and product
            // configuration.
            toolBarConfig = getToolbars();

            // Each handler is removed before it is added, so calling InitPanels again leaves one
            // subscription per handler rather than two. Nothing is subscribed when
            // MainForm.Instance is null.
            if (MainForm.Instance != null)
            {
                MainForm.Instance.SVCellObjectExplorer.SelectionChanged -= HandleExplorerSelectionChanged;
                MainForm.Instance.SVCellObjectExplorer.OthersTreeView.BeforeSelectionChanged -= HandleBeforeOthersTreeviewSelectionChanged;
                ConfigurationManager.Instance.SettingsChanged -= HandleSettingsChanged;
                
                MainForm.Instance.SVCellObjectExplorer.SelectionChanged += HandleExplorerSelectionChanged;
                MainForm.Instance.SVCellObjectExplorer.OthersTreeView.BeforeSelectionChanged += HandleBeforeOthersTreeviewSelectionChanged;
                ConfigurationManager.Instance.SettingsChanged += HandleSettingsChanged;
            }

            // The Size given here stops mattering once Dock is Fill, because the parent panel then
            // sets the bounds.
            topRightTabStrip = new System.Windows.Forms.TabControl();
            topRightTabStrip.Size = new System.Drawing.Size(603, 25);
            topRightTabStrip.Dock = DockStyle.Fill;

            // Layout is suspended while corner tabs are added, and ResumeLayout(true) performs a
            // single layout pass once the tab strip is in the panel.
            topRightPanel.SuspendLayout();
            addCornerControls();
            // eqControl is registered with guide only after addCornerControls has had the chance
            // to create it.
            guide.Add(eqControl, SyncPriority.Low);

            topRightPanel.Controls.Add(topRightTabStrip);
            topRightPanel.ResumeLayout(true);

            InitCallbacks();
        }

        

       public GVServiceManager GVServiceManager { get; private set; }

        private ElementHost _galleryViewerHost;
        /// <summary>
        /// Lazily creates an ElementHost that fills its parent and hosts a WPF GalleryViewer. The
        /// first read builds it and later reads return the same instance.
        /// </summary>
        public ElementHost GalleryViewerHost
        {
            get
            {
                // The ?? with an assignment builds the host only while the field is null and keeps
                // that host for every later read.
                return _galleryViewerHost ?? (_galleryViewerHost = new ElementHost
                {
                    Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right))),
                    Dock = System.Windows.Forms.DockStyle.Fill,
                    Child = new GalleryViewer.GalleryViewer(),
                    
                });
            }
        }

        private GalleryViewerVM _galleryViewerVm;
        /// <summary>
        /// Lazily creates one GalleryViewerVM on first access and returns that same instance
        /// afterwards.
        /// </summary>
        public GalleryViewerVM GalleryViewerVm
        {
            get { return _galleryViewerVm ?? (_galleryViewerVm = new GalleryViewerVM()); }
        }

        /// <summary>
        /// Toolbar names are listed in a fixed order, with two optional entries. TrackingToolBar is
        /// added if either the support or the tracking license is present. ConfocalToolBar is added
        /// only outside CellQuant with a support license. Example: with only a tracking license,
        /// outside CellQuant, the list is Examination, Tracking, Analysis, Measurement,
        /// Enhancement. With a support license under CellQuant it is the same five, because
        /// Confocal is excluded.
        /// </summary>
        private string[] getToolbars()
        {
            List<string> list = new List<string>();
            list.Add("ExaminationToolBar");
            if (Settings.IsSupportLicensed || Settings.IsTrackingLicensed)
            {
                list.Add("TrackingToolBar");
            }
            list.Add("AnalysisToolBar");
            list.Add("MeasurementToolBar");
            list.Add("EnhancementToolBar");
            if (GlobalInfo.ProductConfiguration != ProductConfig.CellQuant)
            {
                if (Settings.IsSupportLicensed)
                {
                    list.Add("ConfocalToolBar");
                }
            }
            return list.ToArray();
        }

        #endregion

        #region Side Tabs
        /// <summary>
        /// <p>Adds controls for LUT, Chart and Dynamic Data in the corner of the display.</p>
        /// </summary>
        protected virtual void addCornerControls()
        {
            // Add the LUT Control if it was defined for this viewer
            if (defaultCornerControls.Contains(CornerControl.LUT))
            {
                // The LUT tab is titled lutString, and HandleCornerSelectedTabChanging identifies
                // the LUT tab by comparing a tab's Text with lutString, so both must use that same
                // string.
                eqControl = AddCornerControl(lutString, new TalridorEqControl(viewer), -1, CornerControl.LUT);
            }
            // Add the Chart Control if it was defined for this viewer
            if (defaultCornerControls.Contains(CornerControl.Charts))
            {
                // AddCornerControl does nothing if a Charts tab already exists. The tool buttons
                // below are created only while their fields are null, so calling this again does
                // not add duplicate buttons to chartsControl.
                AddCornerControl("Charts", chartsControl, -1, CornerControl.Charts);
                if (showHideLegendButton == null)
                {
                    // This is a ToggleButton, so it keeps a pressed state that the handler can
                    // read to decide whether the legend is shown.
                    showHideLegendButton = new System.Windows.Controls.Primitives.ToggleButton();
                    showHideLegendButton.Name = "showHideLegendButton";
                    showHideLegendButton.ToolTip = "Show or Hide the Legend";
                    showHideLegendButton.Click += HandleShowHideLegendButtonClicked;
                    showHideLegendButton.Content = new Image { Source = WPFUtil.CreateBitmapSource(Properties.Resources.legendIcon) };
                    chartsControl.AddToolButton(showHideLegendButton);
                }

                if (chartColorPickerButton == null)
                {
                    chartColorPickerButton = new Button();
                    chartColorPickerButton.Name = "chartColorPickerButton";
                    chartColorPickerButton.ToolTip = "Assign color to dot plot data points";
                    chartColorPickerButton.Click += HandleChartColorPickerButtonClicked;
                    chartColorPickerButton.Content = new Image { Source = WPFUtil.CreateBitmapSource(Properties.Resources.ColorPicker.ToBitmap()) };
                    chartsControl.AddToolButton(chartColorPickerButton);
                }

                if (chartCopyButton == null)
                {
                    chartCopyButton = new Button();
                    chartCopyButton.Name = "chartCopyButton";
                    chartCopyButton.ToolTip = "Copy chart to clipboard";
                    chartCopyButton.Click += HandleChartCopyButtonClicked;
                    chartCopyButton.Content = new Image { Source = WPFUtil.CreateBitmapSource(Properties.Resources.CopyIcon) };
                    chartsControl.AddToolButton(chartCopyButton);
                }

                if (chartCopyDataButton == null)
                {
                    chartCopyDataButton = new Button();
                    chartCopyDataButton.Name = "chartCopyDataButton";
                    chartCopyDataButton.ToolTip = "Copy chart data to clipboard";
                    // The handler is removed before it is added. InitCallbacks repeats this
                    // pattern for the same button, so the button ends up with exactly one Click
                    // subscription whichever method runs first.
                    chartCopyDataButton.Click -= HandleChartCopyDataButtonClicked;
                    chartCopyDataButton.Click += HandleChartCopyDataButtonClicked;
                    chartCopyDataButton.Content = new Image { Source = WPFUtil.CreateBitmapSource(Properties.Resources.CopyDataIcon) };
                    chartsControl.AddToolButton(chartCopyDataButton);
                }

                if (chartZoomButton == null)
                {
                    // Zoom and Selection Cursor are toggle buttons, so each keeps its on or off
                    // state between clicks.
                    chartZoomButton = new System.Windows.Controls.Primitives.ToggleButton();
                    chartZoomButton.Name = "chartZoomButton";
                    chartZoomButton.ToolTip = "Zoom";
                    chartZoomButton.Click += HandleChartZoomButtonClicked;
                    chartZoomButton.Content = new Image { Source = WPFUtil.CreateBitmapSource(Properties.Resources.ZoomToSmall_16) };
                    chartsControl.AddToolButton(chartZoomButton);
                }                                    

                if (chartResetAxesButton == null)
                {
                    chartResetAxesButton = new Button();
                    chartResetAxesButton.Name = "chartResetAxesButton";
                    chartResetAxesButton.ToolTip = "Reset axes/Reset zoom";
                    // Removed before being added for the same reason as the copy-data button:
                    // InitCallbacks also attaches this handler.
                    chartResetAxesButton.Click -= HandleChartResetAxesButtonClicked;
                    chartResetAxesButton.Click += HandleChartResetAxesButtonClicked;
                    chartResetAxesButton.Content = new Image { Source = WPFUtil.CreateBitmapSource(ValbeVio.Presentation.Properties.Resources.Delete) };
                    chartsControl.AddToolButton(chartResetAxesButton);
                }


                if (chartZoomSelectionButton == null)
                {
                    chartZoomSelectionButton = new System.Windows.Controls.Primitives.ToggleButton();
                    chartZoomSelectionButton.Name = "chartZoomSelectionButton";
                    chartZoomSelectionButton.ToolTip = "Selection Cursor";
                    chartZoomSelectionButton.Click += HandleChartZoomSelectionButtonClicked;
                    chartZoomSelectionButton.Content = new Image { Source = WPFUtil.CreateBitmapSource(Properties.Resources.Rectangle_Selection) };
                    chartsControl.AddToolButton(chartZoomSelectionButton);
                }
            }
        }

        /// <summary>
        /// <p>Adds a control made in a deriving class</p>
        /// 
        /// </summary>
        /// <param name="controls"></param>
        public void AddDynamicCornerControls(List<DynamicCornerControl> controls)
        {
            // Each CornerControl value that has no tab yet is matched against the list, and only
            // the first entry with that type is added, because of the break. Example: if Charts is
            // absent and the list holds two Charts entries, only the first is added. Types already
            // present are skipped entirely.
            foreach (CornerControl controlType in Enum.GetValues(typeof(CornerControl)))
                if (!HasCornerControl(controlType))
                {
                    foreach (DynamicCornerControl control in controls)
                    {
                        if (control.type == controlType)
                        {
                            AddCornerControl(control.name, control.control, control.index, controlType);
                            break;
                        }
                    }

                }

        }

        /// <summary>
        /// <p>Adds a windows forms control to the upper right hand corner of the gallery.</p>
        /// <p>This was used to display the LUT control, the data control, and the chart
        /// control</p>
        /// </summary>
        /// <param name="name">Name tagged to the control added</param>
        /// <param name="content">Control added to the upper right hand corner</param>
        public T AddCornerControl<T>(string name, T content, int index,CornerControl controlKey)  where T:System.Windows.Forms.Control
        {
            // When the key already has a tab, the content is returned unchanged and is not placed
            // anywhere. This prevents a duplicate key in cornerControlMap.
            if(HasCornerControl(controlKey)) return content;

            System.Windows.Forms.TabPage tp = new System.Windows.Forms.TabPage();
            tp.Text = name;

            tp.Controls.Add(content);
            
            content.Dock = DockStyle.Fill;
            // A negative or out-of-range index appends the tab. Example: with three tabs, an index
            // of -1 or 5 appends, while an index of 1 inserts the new tab as the second.
            if (index < 0 || index >= topRightTabStrip.TabCount)
            {
                topRightTabStrip.TabPages.Add(tp);
            }
            else
            {
                // Reading Handle forces the native tab control to be created. WinForms TabControl
                // does not position pages passed to TabPages.Insert until its handle exists.
                IntPtr dummy = topRightTabStrip.Handle;
                topRightTabStrip.TabPages.Insert(index, tp);
            }
            // The map keeps the TabPage rather than the content, which is what RemoveCornerControl
            // needs to take the tab off the strip.
            cornerControlMap.Add(controlKey, tp);
            return content;

        }


        /// <summary>
        /// <p>Removes a control from the upper right hand corner tab strip.</p>
        /// <p>The controls available are 'Data Window,' 'Dot Plot' and 'LUT'</p>
        /// </summary>
        /// <param name="controlKey">Control to be removed</param>
        public bool RemoveCornerControl(CornerControl controlKey)
        {
            // Returns false and changes nothing for a key with no tab. Otherwise it removes the
            // page from the strip and then from the map, and returns true.
            if (!cornerControlMap.ContainsKey(controlKey))
                return false;

            topRightTabStrip.TabPages.Remove(cornerControlMap[controlKey]);

            cornerControlMap.Remove(controlKey);

            return true;
        }


        /// <summary>
        /// <p>Check is the corner control entered is already in the corner control tab strip</p>
        /// </summary>
        /// <param name="controlKey">Key of corner control</param>
        /// <returns>True if corner control is already displayed, false otherwise</returns>
        public bool HasCornerControl(CornerControl controlKey)
        {
            // Answers from cornerControlMap alone, so a tab added to topRightTabStrip directly
            // rather than through AddCornerControl is not counted.
            return cornerControlMap.ContainsKey(controlKey);
        }
        #endregion

        #region Listeners and Event Handlers

        /// <summary>
        /// <p>Used to 'hook up' controls for double clicking, context menus and drag n' drop events</p>
        /// </summary>
        private void InitCallbacks()
        {
            UnhookCallbacks();

            viewer.LastClickedTabItemChanged += HandleLastClickedTabItemChanged;
            Viewer.SelectedMaskTabActiveChanged += HandleSelectedMaskTabActiveChanged;

            // The Z and T animation bars get drag handlers only outside CellQuant.
            if (GlobalInfo.ProductConfiguration != ProductConfig.CellQuant)
            {
                HookupNavbar(viewer.ZBar);
                HookupNavbar(viewer.TBar);
            }

            HookupChanTabStrip();
            HookupMaskTabStrip();

            // Add Event Handlers
            barManager.DefinitionLoaded += new EventHandler(barManager_DefinitionLoaded);
            // Bar manager definition, container and item events are attached here.
            barManager.ContainerLoadControl += barManager_ContainerLoadControl;
            barManager.ItemClick += barManager_ItemClick;

            barManager.PopupContainerLoad += new EventHandler(barManager_PopupContainerLoad);
            barManager.PopupContainerUnload += new EventHandler(barManager_PopupContainerUnload);
            // PopupShowing and PopupOpen both go to the same handler, and tbamm's PopupShowing
            // joins them when tbamm exists.
            barManager.PopupShowing += new EventHandler(HandleBarManagersPopupShowing);
            barManager.PopupOpen += new DotNetBarManager.PopupOpenEventHandler(HandleBarManagersPopupShowing);

            // tbamm is optional. Without it, neither its bar manager registration nor its toggle
            // and global item handlers are set up.
            if (tbamm != null)
            {
                tbamm.RegisterBarManager(barManager);
                tbamm.PopupShowing += new EventHandler(HandleBarManagersPopupShowing);
                tbamm.ToggleItemClicked += HandleToggleItemClicked;
                tbamm.GlobalItemClicked += HandleGlobalItemClicked;
              
            }

            // These subscriptions are on ObjectManager.Instance, a shared singleton, so it keeps a
            // reference to this form for as long as the handlers stay attached.
            ObjectManager.Instance.AfterObjectsRemoved += new EventHandler<ObjectsEventArgs>(HandleObjectsRemoved);
            ObjectManager.Instance.ObjectsImported += HandleObjectsImported;

            // The splitter handlers write preferences that InitPanelLayout later reads back.
            vertSplitter.SplitterMoved += HandleMainSplitterMoved;
            vertSplitter.ExpandedChanged += HandleMainSplitterExpandedChanged;

            mainTabControl.SelectedTabChanged += HandleMainTabSelectionChanged;

            chartPanelSplitter.SplitterMoved += HandleCornerSplitterMoved;
            chartPanelSplitter.ExpandedChanged += HandleCornerTabsExpandedChanged;

            topRightTabStrip.TabIndexChanged += HandleCornerTabSelectionChanged;

            //for restore of eq panel
            topRightTabStrip.Deselecting += this.HandleCornerSelectedTabChanging;

            // These buttons exist only when addCornerControls added the Charts tab, hence the null
            // checks. Remove-then-add keeps a single subscription each.
            if (chartResetAxesButton != null)
            {
                chartResetAxesButton.Click -= HandleChartResetAxesButtonClicked;
                chartResetAxesButton.Click += HandleChartResetAxesButtonClicked;
            }
            
            if (chartCopyDataButton != null)
            {
                chartCopyDataButton.Click -= HandleChartCopyDataButtonClicked;
                chartCopyDataButton.Click += HandleChartCopyDataButtonClicked;
            }
        }

        /// <summary>
        /// Deselecting is raised on the tab being left. When that tab is the LUT tab, eqControl
        /// gets a chance to react before the selection moves away.
        /// </summary>
        private void HandleCornerSelectedTabChanging(object sender, EventArgs e)
        {
            if (topRightTabStrip.SelectedTab != null)
            {
                // The LUT tab is recognised by its title, so this depends on the tab text still
                // equalling lutString.
                if (topRightTabStrip.SelectedTab.Text == lutString)
                {
                    eqControl.HandleControlTabChanged(sender, e);
                }
            }
        }

        /// <summary>
        /// <p>Used to make changes to the navbar, for example where the
        /// mouse is allowed to drag and drop</p>
        /// </summary>
        /// <param name="navbar"></param>
        private void HookupNavbar(TalridorAnimationBar navbar)
        {
            // Add Event Handlers
            navbar.DragDrop += HandleAnimBarDragDrop;
            // Drag entering and drag hovering share HandleAnimBarDragOver, so both are treated the
            // same way.
            navbar.DragEnter += HandleAnimBarDragOver;
            navbar.DragLeave += HandleAnimBarDragLeave;
            navbar.DragOver += HandleAnimBarDragOver;
        }

        #region Event Handlers for Main, Corner Splitters

        /// <summary>
        /// <p>Invoked when the main splitter between gallery and data window moves.</p>
        /// <p>Sets the corresponding user preference</p>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleMainSplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e)
        {
            // Stored under VertSplitPosition, the same key InitPanelLayout reads to restore the
            // splitter.
            SetPref("VertSplitPosition", vertSplitter.SplitPosition);
        }

        /// <summary>
        /// <p>Invoked when a user changes the  the selected tab in the data window.</p>
        /// <p>Sets the corresponding user preference</p>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleMainTabSelectionChanged(object sender, TabStripTabChangedEventArgs e)
        {
            // Stores the current main tab whenever the selection changes.
            SetPref("VisibleMainTab", VisibleMainTab);
        }

        private void HandleMainSplitterExpandedChanged(object sender, ExpandedChangeEventArgs e)
        {
            // Expanding or collapsing the main splitter stores the current main tab as well.
            SetPref("VisibleMainTab", VisibleMainTab);
        }
         
        /// <summary>
        /// <p>Invoked when the main splitter between gallery and the corner controls moves.</p>
        /// <p>Sets the corresponding user preference</p>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleCornerSplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e)
        {
            // Stored under CornerSplitPosition, which InitPanelLayout reads back and applies only
            // when the stored value is positive.
            SetPref("CornerSplitPosition", chartPanelSplitter.SplitPosition);
        }

        /// <summary>
        /// <p>Handler triggered when user changes between one tab of the upper right hand corner tabstrip to another tab.</p>
        /// <p>Sets the corresponding user preference</p>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleCornerTabSelectionChanged(object sender, EventArgs e)
        {
            // Stored under VisibleCornerControl, which InitPanelLayout uses in place of its
            // computed default.
            SetPref("VisibleCornerControl", VisibleCornerControl);
        }

        /// <summary>
        /// <p>Handler triggered when the corner expands or closes.</p>
        /// <p>Sets the corresponding user preference</p>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleCornerTabsExpandedChanged(object sender, ExpandedChangeEventArgs e)
        {
            // Besides storing the preference, the chart-tab flag on the view model is set to match
            // whether the panel is expanded, and the form is repainted.
            SetPref("VisibleCornerControl", VisibleCornerControl);
            Viewer.ViewModel.IsChartTabOpen = ChartPanelExpanded;
            this.Refresh();
        }

        #endregion

        #endregion

        #region Layout

        /// <summary>
        /// <p>Used to produce a 'standard' layout of the viewer</p>
        /// <p>If any changes to the running application have displaced this default layout,
        /// then AutoLayout is used to restore it back</p>
        /// </summary>
        public void AutoLayout()
        {
            // Does nothing when there is no active field of view or when the window is minimized
            // or maximized.
            if (ActiveFov == null || WindowState != System.Windows.Forms.FormWindowState.Normal)
                return;

            // On this fast path, no preferences are read. Row-based fields are centered
            // immediately. Others are centered on the next idle, where HandleIdleAfterAutoLayout
            // sees the same setting and calls CenterImage.
            if (Settings.FasterDisplayDefaults)
            {
                if (ActiveFov.RowBased)
                    CenterImage();
                else
                {
                    // Removing the handler before adding it means repeated AutoLayout calls before
                    // the application goes idle still leave only one pending idle callback.
                    Application.Idle -= HandleIdleAfterAutoLayout;
                    Application.Idle += HandleIdleAfterAutoLayout;
                }
                return;
            }


            //Calculate the correct layout of the panels.
            //This isn't necessary when loading a new image - we need to know the layout sizes
            //when re-displaying a gallery with new zoom or centering settings.

            Size lastViewSize = Size.Empty;
            // A stored size at least as wide or as tall as the MDI area causes the preferences to
            // be cleared and the standard fit to be used. Example: with an MDI area of 1200x800, a
            // stored size of 1200x600 matches on width and resets the layout.
            if (GetPref("Size", ref lastViewSize))
            {
                if (lastViewSize.Width >= MainForm.Instance.MdiArea.Width || lastViewSize.Height >= MainForm.Instance.MdiArea.Height)
                {
                    // This is a new window layout then most likely
                    ClearPrefs();
                    FitImageToStandardForm();
                    return;
                }
            }

            // Panel layout is initialized before the stored size and zoom are applied below.
            InitPanelLayout();


            float lastZoom = 0;
            Point lastCentering = Point.Empty;
            // A restore needs all three preferences. Because && short-circuits, zoom and size are
            // not read once Centering is missing, and the window is fitted to the standard form
            // instead.
            if (GetPref("Centering", ref lastCentering) &&
               GetPref("Zoom", ref lastZoom) &&
               GetPref("Size", ref lastViewSize))
            {
                // Existing image layout preserved
                ClientSize = lastViewSize;
                // Zoom is applied now, while centering waits for the idle handler, which reads the
                // Centering preference again.
                gallery.ScaleFactor = lastZoom;

                // Wait for application to be idle before displaying the image. Wait time improves UI responsiveness so new windows don't move right away.
                Application.Idle -= HandleIdleAfterAutoLayout;
                Application.Idle += HandleIdleAfterAutoLayout;
              
            }
            else
            {
                // Should only go here for a new window when there isn't a preference to restore                
                FitImageToStandardForm();
            }
        }


        private void HandleIdleAfterAutoLayout(object sender, EventArgs e)
        {
            // The handler detaches itself first, so each subscription runs exactly once.
            Application.Idle -= HandleIdleAfterAutoLayout;

            // FasterDisplayDefaults is read again at idle time, so the current value decides
            // between centering the image and restoring the stored centering.
            if (Settings.FasterDisplayDefaults)
            {
                CenterImage();
                return;
            }

            // Update the gallery centering
            Point lastCentering = Point.Empty;
            // The return value is ignored, so Centering receives whatever lastCentering holds
            // afterwards, starting from Point.Empty.
            GetPref("Centering", ref lastCentering);
            Centering = lastCentering;
        }

        /// <summary>
        /// <p>Used to center image in the gallery.</p>
        /// <p>Will center the map of the view, not the gallery itself.</p>
        /// </summary>
        public void CenterImage()
        {
            // Centers on the midpoint of the active field of view's cell bounds in the gallery.
            Centering = DrawUtil.MidPoint(Gallery.GetCellBounds(Gallery.ActiveFovIndex));
        }

        /// <summary>
        /// <p>Used to initialize the general layout of the viewer</p>
        /// <p>When applicable, new preferences for the layout are overwritten in AutoLayout
        /// NOTE: All layout done is with Preferences. no need to implement LoadConfigurations</p>
        /// </summary>
        protected virtual void InitPanelLayout()
        {
            // CellQuant and any window that is not in the normal state keep their current layout.
            if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant)
                return;

            if (WindowState != FormWindowState.Normal)
                return;

            // Fields with measurements open on the Graph tab, and others open on Images.
            MainTab defaultTab = rdc.MeasureCount > 0 ? MainTab.Graph : MainTab.Images;
            VisibleMainTab = defaultTab;

            // A quarter of the form height is the default, passed by ref so that a stored
            // VertSplitPosition can replace it. Example: a height of 800 gives 200.
            int split = (Height * 1) / 4;
            GetPref("VertSplitPosition", ref split);
            vertSplitter.SplitPosition = split;

            
            // The default is Charts when measurements exist, otherwise LUT. It becomes None when
            // side content is hidden, and a stored VisibleCornerControl preference overrides it.
            CornerControl defaultCorner = rdc.MeasureCount > 0 ? CornerControl.Charts : CornerControl.LUT;

            // Don't show LUT or charts if we don't want to see the side panel at this point
            defaultCorner = ShowSideContent ? defaultCorner : CornerControl.None;

            GetPref("VisibleCornerControl", ref defaultCorner);
            VisibleCornerControl = defaultCorner;

            // -1 only marks "not read". The splitter is changed only when a CornerSplitPosition
            // preference exists, and a stored value of zero or less falls back to
            // DEFAULT_CORNER_SPLITTER_SPLIT_POSITION.
            split = -1;
            if (GetPref("CornerSplitPosition", ref split))
                chartPanelSplitter.SplitPosition =
                    split > 0 ? split : DEFAULT_CORNER_SPLITTER_SPLIT_POSITION;
        }
        #endregion

        #region NavigationPane
        /// <summary>
        /// <p>Used to add a thin line on the right of the display.</p>
        /// <p>This is an extra pane used for future design.</p>
        /// </summary>
        protected virtual void addNavigationPane()
        {
			// BeginUpdate and EndUpdate bracket the whole construction of the panel and its
			// splitter.
			BeginUpdate();

			//
            // rightSidePanel
            //
            rightSidePanel = new TabControlEx();
            rightSidePanel.Dock = System.Windows.Forms.DockStyle.Right;
            rightSidePanel.Name = "navigationPane";
            rightSidePanel.Size = new System.Drawing.Size(250, 420);
            rightSidePanel.TabIndex = 13;
            // The panel starts hidden, and the splitter it is attached to below also starts
            // collapsed.
            rightSidePanel.Visible = false;

            //
            // rightSidPanelSplitter
            //
            
            Color color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(45)))), ((int)(((byte)(150)))));
			Color color1 = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(237)))), ((int)(((byte)(254)))));
			Color color2 = System.Drawing.Color.FromArgb(((int)(((byte)(254)))), ((int)(((byte)(142)))), ((int)(((byte)(75)))));
			Color color3 = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(207)))), ((int)(((byte)(139)))));
            rightSidePanelSplitter = new ExpandableSplitter();
            rightSidePanelSplitter.BackColor2 = color;
			rightSidePanelSplitter.BackColor2SchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
			rightSidePanelSplitter.BackColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground;
            rightSidePanelSplitter.ExpandFillColor = color;
            rightSidePanelSplitter.ExpandFillColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            rightSidePanelSplitter.ExpandLineColor = System.Drawing.SystemColors.ControlText;
            rightSidePanelSplitter.ExpandLineColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
            rightSidePanelSplitter.GripDarkColor = System.Drawing.SystemColors.ControlText;
            rightSidePanelSplitter.GripDarkColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
            rightSidePanelSplitter.GripLightColor = color1;
            rightSidePanelSplitter.GripLightColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground;
            rightSidePanelSplitter.HotBackColor = color2;
            rightSidePanelSplitter.HotBackColor2 = color3;
			rightSidePanelSplitter.HotBackColor2SchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedBackground2;
            rightSidePanelSplitter.HotBackColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemPressedBackground;
            rightSidePanelSplitter.HotExpandFillColor = color;
			rightSidePanelSplitter.HotExpandFillColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            rightSidePanelSplitter.HotExpandLineColor = System.Drawing.SystemColors.ControlText;
            rightSidePanelSplitter.HotExpandLineColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
            rightSidePanelSplitter.HotGripDarkColor = color;
			rightSidePanelSplitter.HotGripDarkColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
            rightSidePanelSplitter.HotGripLightColor = color1;
            rightSidePanelSplitter.HotGripLightColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground;
            rightSidePanelSplitter.Dock = System.Windows.Forms.DockStyle.Right;
            // Linking the panel as ExpandableControl lets the splitter show and hide it when
            // expanded or collapsed.
            rightSidePanelSplitter.ExpandableControl = rightSidePanel;
            rightSidePanelSplitter.Expanded = false;
            rightSidePanelSplitter.Location = new System.Drawing.Point(327, 27);
            rightSidePanelSplitter.Name = "rightSidePanelSplitter";
            rightSidePanelSplitter.Size = new System.Drawing.Size(5, 420);
            rightSidePanelSplitter.TabIndex = 13;
            rightSidePanelSplitter.TabStop = false;
            // WinForms docks controls in reverse order of addition, so rightSidePanel, added last,
            // takes the right edge and the splitter docks just inside it.
            mainPanel.Controls.Add(rightSidePanelSplitter);
            mainPanel.Controls.Add(rightSidePanel);
			EndUpdate();
		}

        /// <summary>
        /// Normal and FalseColor modes read the pixel from the gallery and Surface mode reads it
        /// from the volume renderer. Any other mode clears the middle status panel when that panel
        /// exists.
        /// </summary>
        protected void DisplayPixelValue(Point loc)
        {
            switch (viewer.CurrentViewMode)
            {
                case ViewMode.Normal:
                case ViewMode.FalseColor:
                    DisplayGalleryPixelValue(loc);
                    break;
                case ViewMode.Surface:
                    DisplayVolumePixelValue(loc);
                    break;
                default:
                    if (MiddleStatusPanel != null)
                        MiddleStatusPanel.Text = "";
                    break;
            }
        }

        /// <summary>
        /// Without a volume renderer, it returns before the try block and LocationText is not
        /// touched.
        /// </summary>
        protected void DisplayVolumePixelValue(Point loc)
        {
            if (viewer.VolumeRenderer == null)
                return;

            string str = "";
            string str1 = "";
            try
            {
                Field field = viewer.VolumeRenderer.Field;
                // Returning from inside the try still runs the finally, so an empty field sets
                // LocationText to a single space.
                if (field == null || field.Channels.Count == 0)
                    return;

                Point3F point3f = viewer.VolumeRenderer.MapToFov(loc);
                int activeChannel = gallery.ActiveChannel;
                // A negative ActiveChannel falls back to channel 0.
                DravoNia.Imaging.Image channel = field.Channels[activeChannel >= 0 ? activeChannel : 0];

                RectangleF bounds = field.GetBounds();
                // Grows the bounds by 0.1 on every side, so points on the border still count.
                // Example: X from 0 to 100 becomes -0.1 to 100.1.
                bounds = RectangleF.Inflate(bounds, 0.1F, 0.1F);
                if (bounds.Contains(point3f.X, point3f.Y))
                {
                    // Field coordinates are scaled by the per-axis base resolution to physical
                    // values. The X unit labels both X and Y, and Z is shown without a unit.
                    double physX = point3f.X * field.BaseRes.XRes;
                    double physY = point3f.Y * field.BaseRes.YRes;
                    double physZ = point3f.Z * field.BaseRes.ZRes;
                    string unit = field.BaseRes.AbbreviatedUnit(Axis.X);
                    // Fields are padded to 6 characters when any extent or the depth count exceeds
                    // 999, otherwise to 5. Example: a width of 1024 selects the wider format.
                    string format = (((int)field.Extent.Width > 999) || ((int)field.Extent.Height > 999) || field.Extent.GetDepthCount() > 999) ? @"X:{0,6:0.0} {4}  Y:{1,6:0.0} {4}  Z:{2,6:0.0}  T:{3}" : @"X:{0,5:0.0} {4}  Y:{1,5:0.0} {4}  Z:{2,5:0.0}  T:{3}";
                    str = string.Format(format, physX, physY, physZ, T, unit);
                }
            }
            catch
            {
                // Any exception while mapping or formatting leaves the readout blank instead of
                // propagating.
                str = "";
                str1 = "";
            }
            finally
            {
                // Runs on every path through the try, so the location text is always replaced,
                // even with blanks.
                ViewerVM.LocationText = string.Format("{0} {1}", str, str1);
            }

        }
        #endregion
    }
}
