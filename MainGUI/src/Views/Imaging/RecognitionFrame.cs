/*
 * Hosts a field viewer and its gallery in a form, and keeps the toolbars, menus, title and status
 * panels in step with the field list being shown. The Model and FList setters pass a new list into
 * the viewer. Around that swap, the guide cursor is paused, its Z, T, C and M position and the
 * gallery scroll are saved, and both are restored when they still fit the new list. The mask and
 * channel methods change substitution and per-mask visibility between BeginUpdate and EndUpdate.
 * The title is built from the list, its first field and the guide position. Static fields such as
 * AlwaysToggleAllMasks and VisibleRecognitionFrameToolBars are shared by every open frame.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;
using ValbeVio.MainGUI.Controls;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.ViewModels.GalleryViewer;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.Presentation.ViewModels;

namespace ValbeVio.MainGUI.Views.Imaging
{
    [Spec(23)]
    [Spec(26)]
    [Spec(29)]
    [Spec(21)]
    [Spec(19)]
    [Spec(120)]
    public partial class RecognitionFrame : Form, IView, IBarContainer, IViewerForm, IFrameSynced, IDataLinkListener
    {
        #region CONSTANTS

        private const int DEFAULT_CORNER_SPLITTER_SPLIT_POSITION = 300;

        public const string DisplayPrefsTag = "Display Prefs~";
        public const string GVModeToggleBtnStr = "GVModeToggleBtn";
        public const string MainViewBtnStr = "MainView";

        #endregion CONSTANTS

        #region PUBLIC STATIC FIELDS

        /// <summary>
        /// Shared by every frame. When toggleLayers turns masks on and this is false, only masks
        /// listed in gallery.MaskLayers are shown. When true, every mask of every channel of the
        /// selected field is shown.
        /// </summary>
        public static bool AlwaysToggleAllMasks = false;
        public static string WizardClosingMsg = "All set values will be cleared and Wizard will be closed. OK?";

        // Logger.
        protected static LogMessenger Msg = new LogMessenger("RecognitionFrame");

        protected bool updating = false;
        protected bool preserveRdc = false;
        protected bool updatingEvents = false;

        protected LabelItem frameTypeLabel;

        public static bool SuppressUpdates = false;

        public static bool IgnoreNonOwnedFOVDelete = false;

        #endregion PUBLIC STATIC FIELDS

        #region PRIVATE FIELDS

        public bool Active = true;

        public GatingRuleLinker gatingRuleLinker = new GatingRuleLinker();

        /// <summary>
        /// Created in the constructor with this frame registered at UserInitiated priority. The Z
        /// and T properties, the Title text and the FList setter all read or move the position
        /// through this one cursor.
        /// </summary>
        private FrameCursor guide = null;
        protected Point loadPosition = DrawUtil.NaPoint;
        protected Rectangle suspendRegion = Rectangle.Empty;
        protected bool enableAutoLayout = true;

        private System.Windows.Forms.ComboBox renderModeDropDown;
        protected Color themeColor = Color.Empty;
        protected Color savedThemeColor = Color.Empty;
        protected string[] toolBarConfig = new string[0];
        private ComboBoxItem zScaleDropDown;

        private ButtonItem viewerSettings;

        bool isInit = false;
        bool isInitting = false;

        bool needRdcInit = false;
        public bool SuppressKeyInput = false;

        /// <summary>
        /// Captured from WindowState in the constructor, after InitializeComponent has set up the
        /// form.
        /// </summary>
        private FormWindowState lastState;
        private bool isFieldSwapping;

        protected ToolBarAndMenuManager tbamm = ToolBarAndMenuManager.Instance;

        double xyScale = 1;
        double zScale = 1;
        double timeScale = 1;
        string xTimeUnitLabel = "";
        string xDistanceUnitLabel = "";

        private IModel[] baseLineageSelection;

        protected int suspend = 0;

        protected ComboBoxItem magComboBox;
        protected TextBoxItem xLocTextBox;
        protected TextBoxItem yLocTextBox;
        protected ButtonItem centerButton;
        protected bool fitAfterRestore = false;
        /// <summary>
        /// Static, and cleared to an empty array by every constructor call, so opening a new frame
        /// resets the value seen by all frames.
        /// </summary>
        protected static string[] VisibleRecognitionFrameToolBars = new string[0];
        protected static bool ShowSideContent = false;

        protected System.Windows.Forms.TextBox unitPerPixelTextBox;

        protected QuietNumericUpDown colFormatUpDown;
        protected QuietNumericUpDown rowFormatUpDown;

        protected System.Windows.Forms.ComboBox zoomDropDown;

        protected System.Windows.Forms.ToolTip colFormatToolTip;
        protected System.Windows.Forms.ToolTip rowFormatToolTip;

        protected ButtonItem unitPerPixelMenu;

        protected ButtonItem toggleOverlayButton;
        protected ButtonItem pointerButton;

        DravoNia.Imaging.DistanceUnit xyUnit;
        DravoNia.Imaging.TimeUnit timeUnit;
        protected bool isZoomFitting;

        protected bool suppressSelections = false;

        protected ExpDataViewer rdc = new ExpDataViewer();

        /// <summary>
        /// Keyed by corner control, so each control maps to one tab page; adding the same control
        /// again replaces or rejects its entry under Dictionary rules.
        /// </summary>
        private Dictionary<CornerControl, System.Windows.Forms.TabPage> cornerControlMap = new Dictionary<CornerControl, System.Windows.Forms.TabPage>();

        protected Dictionary<string, FeatureOverlaySettings> roiSelections;

        protected DravoNia.Recipe.IRecipe lastProcedureRan;

        protected string lutString = "LUTs";
        protected CornerControl? savedCornerCtrlState = null;
        /// <summary>
        /// Starts as NaN. NaN compares unequal to every value, itself included, so a test for "not
        /// yet set" has to use double.IsNaN rather than ==.
        /// </summary>
        protected double animBarInsertion = double.NaN;
        protected Guid trackingProcedureGuid = Guid.Empty;
        protected Guid maskProcedureGuid = Guid.Empty;
        protected int maxDecisionTreeDepth = 7;

        #endregion PRIVATE FIELDS

        #region PUBLIC PROPERTIES

        protected FieldGallery gallery;

        protected TabStripEx chanTabStrip;
        protected TabStripEx maskTabStrip;

        private System.Windows.Forms.TabControl topRightTabStrip;

        protected TalridorEqControl eqControl = null;

        protected ObjectHistogram objectHistogramControl;

        protected Control enhanceTool;

        #region CHARTS

        protected global::System.Windows.Controls.Button chartColorPickerButton;

        protected DevComponents.DotNetBar.ColorPickerDropDown chartColorPicker;

        protected global::System.Windows.Controls.Primitives.ToggleButton showHideLegendButton;

        protected global::System.Windows.Controls.Button chartCopyButton;

        protected global::System.Windows.Controls.Button chartCopyDataButton;

        protected global::System.Windows.Controls.Button chartResetAxesButton;

        protected global::System.Windows.Controls.Primitives.ToggleButton chartZoomButton;

        protected global::System.Windows.Controls.Primitives.ToggleButton chartZoomSelectionButton;

        private Control[] charts;

        private String[] chartTitles;

        private Icon[] chartIcons;

        [Documentation("Charts Tab", Category = "Charts", Summary = "The recognition frame provides a number of interactive charts for viewing measurement data associated with images and objects.  To view them navigate to the Charts tab of the information panel.\r\n\r\n[[File:Interactive_Charts.png]]\r\n\r\nThe Histogram is selected by default.  To select a different chart configuration click on the corresponding icon in the toolbar under the Charts tab.  Available charts include:\r\n\r\n* [[File:Icon_Histogram.png]] [[Histogram]]\r\n* [[File:Icon_Dot_Plot.png]] [[Dot Plot]]\r\n* [[File:Icon_Trace_Plot.png]] [[Trace Plot]]\r\n\r\nThe rightmost icon in the toolbar is the [[File:Icon_Copy_chart_to_clipboard.png]] Copy chart to clipboard button.  It is available for all chart types.  It saves the currently displayed chart as an image in the Windows clipboard.  Other Windows applications that support pasting from the clipboard may then import the saved image, for example using an Edit > Paste menu or the Ctrl-V key combination.\r\n\r\nEach chart type supports interactions within the surface of the chart itself, including context menus, tool tips, object linked selection and axis editing.")]
        protected SwitchableControlsPanel chartsControl = new SwitchableControlsPanel();

        #endregion CHARTS

        private System.Windows.Forms.UserControl CMMHostUserControl;

        private Control lastChart = null;

        protected TabControlEx rightSidePanel;

        protected DevComponents.DotNetBar.ExpandableSplitter rightSidePanelSplitter;

        public LabelItem LeftStatusPanel;

        public LabelItem MiddleStatusPanel;

        public LabelItem RightStatusPanel;

        public LabelItem FovTitleStatusPanel;

        public LabelItem TrackStatusPanel;

        protected System.Windows.Forms.Timer flashTimer;

        protected int animationDropType;

        #endregion PUBLIC PROPERTIES

        #region PROTECTED FIELDS

        protected DotNetBarManager barManager;
        protected DockSite barBottomDockSite;
        protected System.Windows.Forms.Panel mainPanel;

        #region MAIN TABS

        private DevComponents.DotNetBar.TabItem imagesControlTab;

        private DevComponents.DotNetBar.TabItem configControlTab;

        private DevComponents.DotNetBar.TabItem configTab;

        protected System.Windows.Forms.Panel topPanel;

        protected DevComponents.DotNetBar.ExpandableSplitter chartPanelSplitter;

        protected System.Windows.Forms.Panel topRightPanel;

        protected DevComponents.DotNetBar.ExpandableSplitter vertSplitter;

        protected DevComponents.DotNetBar.TabControl mainTabControl;

        protected DevComponents.DotNetBar.TabControlPanel imagesTabControlPanel;

        protected DevComponents.DotNetBar.TabItem imagesTabItem;

        protected DevComponents.DotNetBar.TabControlPanel configTabControlPanel;

        private System.Windows.Forms.Control barManagerPopupControl;

        protected DevComponents.DotNetBar.TabItem configTabItem;

        protected DevComponents.DotNetBar.TabControlPanel dataTabControlPanel;

        protected DevComponents.DotNetBar.TabItem dataTabItem;

        #endregion MAIN TABS

        #endregion PROTECTED FIELDS

        #region PUBLIC FIELDS

        protected FieldViewer viewer;

        protected DevComponents.DotNetBar.TabItem rightClickedTabItem;

        protected DevComponents.DotNetBar.DockSite barLeftDockSite;
        protected DevComponents.DotNetBar.DockSite barRightDockSite;
        protected DevComponents.DotNetBar.DockSite barTopDockSite;
        private System.ComponentModel.IContainer components;

        #endregion PUBLIC FIELDS

        /// <summary>
        /// Runs once, before the first instance is created or any static member is used. It builds
        /// a RecognitionFrameConfigurator and keeps no reference to it, so whatever it does happens
        /// inside that constructor.
        /// </summary>
        static RecognitionFrame()
        {
            new RecognitionFrameConfigurator();
        }

        public RecognitionFrame()
        {
            // Resets the static toolbar list shared by all frames before this frame's setup reads
            // it.
            VisibleRecognitionFrameToolBars = new string[0];

            // Must come first: every later step uses members such as viewer, gallery and the bar
            // manager, and these must exist before they are touched.
            InitializeComponent();

            if (GlobalInfo.FrameIcon == null)
            {
                ShowIcon = false;
            }

            if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant)
            {
                Text = "";
            }

            // The cursor is created only after the form's controls exist, and the frame adds
            // itself as a synced participant so position changes reach it.
            guide = new FrameCursor(this);
            guide.Add(this, SyncPriority.UserInitiated);

            initBarManagerItems();

            InitPanels();

            UpdateZoomDroplist();

            // Subscribing here needs gallery to have been assigned by one of the preceding calls;
            // a null gallery would throw at this point.
            gallery.ScaleFactorChanged += HandleScaleFactorChanged;

            Resize += new EventHandler(RecognitionFrame_Resize);
            lastState = this.WindowState;

            ((PropertyChangedBase)this.Viewer.ViewModel).PropertyChanged += new PropertyChangedEventHandler(this.FieldViewer_PropertyChanged);
            // Together with the view-model PropertyChanged handler above, this ties viewer changes
            // back to the frame. Both are hooked before the status bar, toolbar and zoom bar are
            // added.
            Viewer.FListSet += new EventHandler(Viewer_FListSet);

            addStatusBar();
            addToolBar();
            addZoomBar();

            // The module manager is given this frame, and the corner controls it returns are added
            // to it.
            AddDynamicCornerControls(ValbeVio.MainGUI.Modules.ModuleManager.Instance.GetDynamicCornerControls(this));
                
            GVServiceManager = new ValbeVio.MainGUI.ServiceProvider.GalleryViewer.GVServiceManager();
        }

        #region IZoomable Implementation

        /// <summary>
        /// Empty in this class; it does nothing unless a derived frame overrides it.
        /// </summary>
        protected virtual void HandleSelectedMaskTabActiveChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// With no fields loaded it changes nothing. Otherwise it enables or disables the object,
        /// overlay and measure toolbar items together, based on whether the active field has any
        /// masks, and refreshes the View menu's overlay entry first.
        /// </summary>
        protected void UpdateMenuBarForImage()
        {
            if (IsEmpty)
            {
                return;
            }

            // A null Masks array and an empty one both count as "no mask".
            bool hasMask = !ArrayUtil.IsNullOrEmpty(ActiveFov.Masks);
            UpdateOverlayMenuEnabled();

            ToolBarViewModel.OnAll(delegate(UIItemViewModel item)
                                       {
                                           item.IsEnabled = hasMask;
                                       }, 
                                   UIItemID.ToggleObjects,  UIItemID.ToggleSelectedObjects, UIItemID.OverlayMasksOnly, UIItemID.OverlayChannelOnly, UIItemID.Overlay, UIItemID.Measure);
            
            // Set to checked whether or not the mask-dependent items were just enabled, so the
            // toolbar always shows channel-only overlay after this call.
            ToolBarViewModel.GetToggleButton(UIItemID.OverlayChannelOnly).IsChecked = true;    
        }

        /// <summary>
        /// Enables the View &gt; Overlay submenu only when the active field has masks. It returns
        /// quietly when the MainMenu bar is absent.
        /// </summary>
        public void UpdateOverlayMenuEnabled()
        {
            var menu = Bars["MainMenu"];
            if (menu == null)
            {
                return;
            }

            bool hasMask = !ArrayUtil.IsNullOrEmpty(ActiveFov.Masks);
            // Any exception while walking ViewMenu > OverlayMenu is swallowed, so a missing menu
            // item leaves the menu as it was instead of failing the caller.
            try
            {
                var v = menu.Items["ViewMenu"].SubItems["OverlayMenu"];
                if (v != null) v.Enabled = hasMask;
            }
            catch { }
        }

        /// <summary>
        /// Returns without change when there is no gallery or no active field. Otherwise mask
        /// layers follow the mask count, and the overlay buttons are synced afterward.
        /// </summary>
        public void DisplayMasksIfPresent()
        {
            if (Gallery == null || Gallery.ActiveFov == null)
            {
                return;
            }

            if (Gallery.ActiveFov.Masks.Count > 0)
            {
                Gallery.MaskLayersOn = true;
            }
            else
            {
                Gallery.MaskLayersOn = false;
                // Turning mask layers off also drops any mask overrides, so a later field with
                // masks starts without them.
                Gallery.MaskOverrides = null;
            }

            SynchOverlayButtonStates();
        }

        /// <summary>
        /// Sets channel visibility through image substitution, then gallery overlay state, then
        /// each mask's IsShowing flag, all inside one BeginUpdate/EndUpdate bracket.
        /// </summary>
        private void toggleLayers(bool channelsOn, bool masksOn)
        {
            try
            {
                BeginUpdate();

                SetChannelLayerVisibility(channelsOn);

                Viewer.Gallery.SetViewOverlaysState(masksOn);

                // Returning here still runs the finally block, so EndUpdate always balances the
                // BeginUpdate even when no field is selected.
                if (gallery.ViewModel.SelectedField == null) return; 

                // Example: masksOn true with AlwaysToggleAllMasks false shows only masks named in
                // gallery.MaskLayers. Masks the selected field lacks give null and are skipped.
                // Any other case, including every hide, sets all masks of all channels.
                if(masksOn == true && AlwaysToggleAllMasks == false)
                {
                    foreach (ChannelMaskPair maskLayer in gallery.MaskLayers)
                    {
                        var mask = gallery.ViewModel.SelectedField.GetMask(maskLayer.Channel, maskLayer.Mask);

                        if (mask != null) mask.IsShowing = masksOn;
                    }
                    
                }
                else foreach (MaskDataItem mask in gallery.ViewModel.SelectedField.Channels.SelectMany((ChannelDataItem channelVM) => channelVM.Masks)) mask.IsShowing = masksOn;
            }
            finally
            {
                EndUpdate();
            }
        }

        public void ShowJustMasks()
        {
            toggleLayers(false, true);
        }

        public void ShowJustChannels()
        {
            toggleLayers(true, false);
        }

        public void ShowChannelsAndMasks()
        {
            toggleLayers(true, true);
        }

        /// <summary>
        /// Channel visibility is controlled through the viewer's image substitution rather than a
        /// per-channel flag. Hiding substitutes the "BLANK" key with pair (0,0). Showing restores a
        /// substitution saved in the list's tags, or clears it.
        /// </summary>
        [Spec(304)]
        public void SetChannelLayerVisibility(bool visible)
        {
            if (visible)
            {
                if (FList.Tags.Contains("SavedSubstitution~"))
                {
                    Viewer.ImageSubstitution = (KeyValuePair<String, ChannelMaskPair>)FList.Tags["SavedSubstitution~"];
                    // The saved entry is removed once used, so a second show with nothing saved
                    // falls through to the clearing branch.
                    FList.Tags.Remove("SavedSubstitution~");
                }
                else
                {
                    // With nothing to restore, the visible state ends with no substitution in
                    // effect.
                    Viewer.ImageSubstitution = new KeyValuePair<String, ChannelMaskPair>(null, null);
                }
            }
            else
            {
                viewer.ImageSubstitution = new KeyValuePair<String, ChannelMaskPair>("BLANK", new ChannelMaskPair(0, 0));
            }
        }

        /// <summary>
        /// Forwards to the gallery; kept for callers of the frame-level name.
        /// </summary>
        [Obsolete("Use FieldGallery.SynchOverlayButtonStates()")]
        public void SynchOverlayButtonStates()
        {
            Gallery.SynchOverlayButtonStates();
        }

        /// <summary>
        /// Raised by the FList setter before the swap, with an array of the old and new list, and
        /// only when they differ.
        /// </summary>
        public event EventHandler<DataEventArgs> ModelChanging;

        /// <summary>
        /// Raised after the swap with the old list as its data, only if the viewer's list actually
        /// changed.
        /// </summary>
        public event EventHandler<DataEventArgs> ModelChanged;

        public event RecognitionFrameEvent XYTUnitChanged;

        public event EventHandler WindowStateChanged;

        #endregion IZoomable Implementation

        #region PROPERTIES

        internal static LogMessenger Log
        {
            get { return Msg; }
        }

        public bool IsFieldSwapping
        {
            get { return isFieldSwapping; }
            set { isFieldSwapping = value; }
        }

        /// <summary>
        /// True when no list is set or the list has no fields; menu updates use it to bail out
        /// early.
        /// </summary>
        public bool IsEmpty
        {
            get { return FList == null || FList.Fields.Count < 1; }
        }

        /// <summary>
        /// Accepts null or a FieldList as is, wraps a single Field in a new one-element FieldList,
        /// and throws ArgumentException for any other model type.
        /// </summary>
        public virtual IModel Model
        {
            get { return FList; }
            set
            {
                if ((value == null) || (value is FieldList))
                {
                    FList = (FieldList)value;
                }
                else if (value is Field)
                {
                    FList = new FieldList(new Field[] { (Field)value });
                }
                else
                {
                    throw new ArgumentException("Expected a FieldList.");
                }
            }
        }

        /// <summary>
        /// Reads straight from the viewer. The setter replaces the viewer's list and tries to keep
        /// the user's place: cursor position, scroll and selected-only display carry over when the
        /// new list can hold them.
        /// </summary>
        public FieldList FList
        {
            get { return viewer.FList; }
            set
            {
                FieldList existingList = FList;

                if (value != existingList)
                {
                    // The event carries both lists so handlers can compare old and new before
                    // anything changes.
                    OnModelChanging(new DataEventArgs(new IModel[] { existingList, value }));
                }

                BeginUpdate();
                try
                {
                    if (guide != null)
                    {
                        // Pausing stops the cursor from pushing position changes while Init
                        // rebuilds the viewer.
                        guide.Pause();
                    }

                    // Built from guide before Init so its Z, T, C and M values can be checked
                    // against the new list afterward.
                    FrameCursor prevOwnerState = new FrameCursor(null, guide);
                    Point prevScrollPosition = new Point(viewer.Gallery.ScrollX, viewer.Gallery.ScrollY);
                    bool oldShowSelectedObjectsOnly = ShowSelectedObjectsOnly;

                    if (value == null)
                    {
                        // A null list is cleared on the viewer explicitly before Init runs with
                        // null.
                        viewer.FList = null;
                    }

                    Init(value);

                    if (existingList != null)
                    {
                        // Restoring happens only when replacing a non-empty list with a non-null
                        // one, so the first load and a clear keep whatever Init set up.
                        if (!existingList.BaseGrid.IsEmpty && value != null)
                        {
                            // Each saved index must be below the new count. Example: a saved Z of
                            // 3 needs MaxDepth of at least 4. If any of Z, T, C or M falls
                            // outside, the cursor is left where Init put it.
                            if (viewer.MaxDepth > prevOwnerState.Z &&
                                viewer.MaxSpan > prevOwnerState.T &&
                                viewer.ChanTabs.Tabs.Count > prevOwnerState.C &&
                                value.Fields.Count > prevOwnerState.M)
                            {
                                guide.SetFrom(prevOwnerState);
                            }
                            // Scroll and the selected-objects-only setting are restored even when
                            // the cursor position was not.
                            viewer.Gallery.ScrollTo(prevScrollPosition.X, prevScrollPosition.Y);
                            ShowSelectedObjectsOnly = oldShowSelectedObjectsOnly;
                            GuiUtility.EnsureButtonItemToggleStateIsCorrect(ToolBarAndMenuManager.Instance.GetBarItem("ToggleAllObjectBoundary") as ButtonItem, ShowObjectBoundary);
                        }
                    }
                }
                finally
                {
                    // In finally, so the update bracket closes even if Init or the restore throws.
                    EndUpdate(false);
                }

                // Compared against the viewer's list after Init, so setting the same list again
                // raises no ModelChanged.
                if (FList != existingList)
                {
                    OnModelChanged(new DataEventArgs(existingList));
                }
            }
        }

        public ToolBarSetViewModel ToolBarViewModel
        {
            get { return viewer.ToolBar; }
        }

        #region IVIEWERFORM IMPLEMENTATION

        [Spec(27)]
        public IList<Field> SelectedFovs
        {
            get { return viewer.SelectedFovs; }
            set { viewer.SelectedFovs = value; }
        }

        [Spec(27)]
        public void SelectAllFovs()
        {
            viewer.SelectAllFovs();
        }

        [Spec(27)]
        public Field ActiveFov
        {
            get { return viewer.ActiveFov; }
            set { viewer.ActiveFov = value; }
        }

        /// <summary>
        /// Only a real change reaches the viewer and refreshes the volume toolbar.
        /// </summary>
        public ViewMode CurrentViewMode
        {
            get { return viewer.CurrentViewMode; }
            set
            {
                if (viewer.CurrentViewMode != value)
                {
                    viewer.CurrentViewMode = value;
                    UpdateVolumeToolbar();
                }
            }
        }

        /// <summary>
        /// In the CellQuant configuration this is always true; otherwise the frame must be the main
        /// form's active MDI child.
        /// </summary>
        public bool IsActiveMdiChild
        {
            get
            {
                if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant)
                {
                    return true;
                }
                return this == MainForm.Instance.ActiveMdiChild;
            }
        }

        public Form ContainerForm
        {
            get { return this; }
        }

        /// <summary>
        /// CellQuant returns the stored title as is. Otherwise it is built from TitleName with a
        /// "List - " or "FOV - " prefix and, when the list has time or depth, the T and Z counts
        /// and cursor positions.
        /// </summary>
        public string Title
        {
            get
            {
                var zText = "";
                if (GlobalInfo.ProductConfiguration == ProductConfig.CellQuant)
                {
                    return title;
                }

                if (FList == null || FList.Fields.Count == 0 || FList.Fields[0].Extent.IsEmpty)
                {
                    return "[No Image]";
                }

                var fovNameOrTitleName = TitleName;

                zText = "";
                // The prefix is skipped when the name already starts with LIST or FOV in any
                // letter case, because both sides are compared in upper case.
                if (fovNameOrTitleName == FList.Name)
                {
                    if (fovNameOrTitleName.ToUpper().StartsWith("LIST") == false)
                    {
                        zText = "List - ";
                    }
                }
                else
                {
                    if (fovNameOrTitleName.ToUpper().StartsWith("FOV") == false)
                    {
                        zText = "FOV - ";
                    }
                }
                // Time metadata for the active field at the cursor's T; when non-empty it gets a "
                // - " separator, otherwise it adds nothing.
                String z_tOffset = DataManager.Instance.GetTMetadataString(Gallery.ActiveFov, Guide.T);
                if (z_tOffset != "")
                {
                    z_tOffset = " - " + z_tOffset;
                }

                int tMax = viewer.MaxSpan;
                int zMax = viewer.MaxDepth;

                // Example: field "A1", tMax 5, zMax 1, cursor T 2, no metadata gives "FOV - A1 -
                // T×5 [2] " with a trailing space. With tMax and zMax both 1, the metadata is not
                // appended.
                if (tMax > 1)
                {
                    if (zMax > 1)
                    {
                        return string.Format("{0}{1} - TZ {2}×{3} [{4},{5}] {6}", zText, fovNameOrTitleName, tMax, zMax, guide.T, guide.Z, z_tOffset);
                    }
                    return string.Format("{0}{1} - T×{2} [{3}] {4}", zText, fovNameOrTitleName, tMax, guide.T, z_tOffset);
                }

                else if (zMax > 1)
                {
                    return string.Format("{0}{1} - Z×{2} [{3}] {4}", zText, fovNameOrTitleName, zMax, guide.Z, z_tOffset);
                }
                else
                {
                    return (zText + fovNameOrTitleName);
                }
            } //  end get
            // Only a changed value is stored and pushes a title refresh.
            set
            {
                if (title != value)
                {
                    title = value;
                    UpdateTitle();
                }
            }
        }

        /// <summary>
        /// A one-field list whose ID equals Guid.Empty and whose field has a name is titled by that
        /// field. Otherwise the list name is used, and a null name becomes "".
        /// </summary>
        public string TitleName
        {
            get
            {
                if (FList == null) { return ""; }
                if (FList.Fields.Count == 1 && FList.ID == Guid.Empty && FList.Fields[0].Name != null)
                {
                    return FList.Fields[0].Name;
                }
                return FList.Name ?? "";
            }
        }

        public FieldViewer Viewer
        {
            [global::System.Diagnostics.DebuggerStepThrough]
            get { return viewer; }
        }   
        public FieldViewerViewModel ViewerVM
        {
            get { return this.viewer.ViewModel; }
        }

        public FieldGallery Gallery
        {
            [global::System.Diagnostics.DebuggerStepThrough]
            get { return gallery; }
        }

        /// <summary>
        /// True while any one of the T, Z or M bars is playing.
        /// </summary>
        public bool IsAnimating
        {
            [global::System.Diagnostics.DebuggerStepThrough]
            get { return viewer.TBar.IsPlaying || viewer.ZBar.IsPlaying || viewer.MBar.IsPlaying; }
        }

        /// <summary>
        /// Looks up configButton on the configToolBar bar each time. The getter reports false when
        /// the item is missing, and the setter does nothing then.
        /// </summary>
        public bool IsConfigurationButtonVisible
        {
            get
            {
                BaseItem item = Bars["configToolBar"].GetItem("configButton");
                return item != null && item.Visible;
            }
            set
            {
                BaseItem item = Bars["configToolBar"].GetItem("configButton");
                if (item != null)
                {
                    item.Visible = value;
                }
            }
        }

        public IGalleryTool ActiveTool
        {
            get
            {
                return gallery.ActiveTool;
            }
        }
        #endregion

        /// <summary>
        /// Selection state is held by the main form's tree view, keyed by this frame's Model.
        /// </summary>
        bool IView.Selected
        {
            get { return MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.isSelected(this.Model); }
            set { MainForm.Instance.SVCellObjectExplorer.FovsSubsetsTreeView.SetSelected(this.Model , value); }
        }

        #endregion PROPERTIES

        #region PROTECTED PROPERTIES

        /// <summary>
        /// Starts as the product name and is what Title returns in the CellQuant configuration.
        /// </summary>
        protected string title = GlobalInfo.ProductName;
        protected string frameTypeText = "Image";

        internal DotNetBarManager BarManager
        {
            [global::System.Diagnostics.DebuggerStepThrough]
            get { return barManager; }
        }

        public ButtonItem LUTButton
        {
            get
            {
                return tbamm.GetBarItem(Bars, "ToggleLUT") as ButtonItem;
            }
        }

        public bool VerticalSplitterExpanded
        {
            get { return vertSplitter.Expanded; }
            set { vertSplitter.Expanded = value; }
        }

        public bool HorizontalSplitterExpanded
        {
            get { return chartPanelSplitter.Expanded; }
            set { chartPanelSplitter.Expanded = value; }
        }

        /// <summary>
        /// Accepts only a FrameCursor and throws ArgumentException for any other IFrameCursor,
        /// including null.
        /// </summary>
        public IFrameCursor Guide
        {
            [global::System.Diagnostics.DebuggerStepThrough]
            get { return guide; }
            [global::System.Diagnostics.DebuggerStepThrough]
            set
            {
                if (value is FrameCursor)
                {
                    guide = (FrameCursor)value;
                }
                else
                {
                    throw new ArgumentException("RecognitionFrame.Guide must be an instance of FrameCursor.");
                }
            }
        }

        /// <summary>
        /// Setting Z keeps the cursor's current T, since both go to guide.Set together.
        /// </summary>
        public int Z
        {
            [global::System.Diagnostics.DebuggerStepThrough]
            get { return guide.Z; }
            set { guide.Set(value, this.guide.T); }
        }

        /// <summary>
        /// Setting T keeps the cursor's current Z.
        /// </summary>
        public int T
        {
            [global::System.Diagnostics.DebuggerStepThrough]
            get { return guide.T; }
            set { guide.Set(this.guide.Z, value); }
        }

        #endregion PROTECTED PROPERTIES

        #region OBJECT SELECTION

        protected ObjectColoringControl colorByFOVControl = null;
        protected ObjectColoringControl colorBySubsetControl = null;
        protected ObjectColoringMode objectColoringMode;
        protected bool enableObjectColoring = false;

        protected MiningLabelMgr labelMgrControl = null;
        protected FeatureColoringMode featureColoring;
        protected bool enableLabeling = false;
        protected DravoNia.Imaging.LabelingType labelingType;

        #endregion OBJECT SELECTION

        #region MOUSEOVER READOUT

        private string[] mouseoverMeasures = null;

        #endregion MOUSEOVER READOUT
    }
}
