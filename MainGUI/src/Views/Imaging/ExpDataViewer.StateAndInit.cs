/*
 * Holds the state and setup for ExpDataViewer, a user control that shows measurement data in
 * Syncfusion grids spread over tab pages. The static constructor sets process-wide grid options,
 * and both instance constructors go through Init. Init builds the summary grid at index 0 and the
 * parameters grid at index 1 of grids, adding a null to inits each time so the two lists stay
 * aligned by index. The TimeScaleBy, ReadOnly and IsSingleLineHeader properties push each change
 * into the grid sources. Gallery-view mode swaps which link channels are active and refills the
 * grids from a temporary selection set, and the hookup methods detach handlers before attaching
 * them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using HW.UI.Dialogs;
using Microsoft.Win32;
using DravoNia.Imaging;
using DravoNia.Utility;
using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;
using HW.UI.Factories;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.MainGUI;
using SVCell.SVCore.Utility;
using HW.UI;
using System.Windows.Threading;
using SVCell.SVCore.ViewModel;
using SVCell.UIControls.UtilityFunctions;
using DravoNia.Imaging.Loaders;
using DravoNia.Modeling.DefaultToolRuns;
using DravoNia.Modeling.Documentation;
using DravoNia.Recipe.Documentation;
using DravoNia.Modeling.Measurement.Handles;

namespace ValbeVio.MainGUI.Views.Imaging {
    public sealed partial class ExpDataViewer : UserControl, IFrameSynced, IGVControl, IGVDataLinkBroadcaster, IDataLinkBroadcaster, IGVDataLinkListener, IDataLinkListener
    {
        /// <summary>
        /// Width in pixels of the strip that HandleSummaryLayout draws left of the summary grid
        /// while only one pane is open; the grid bounds are moved right by this amount.
        /// </summary>
        public int GutterSize = 5;
        internal int colWidth   = 80;
        /// <summary>
        /// Numeric format put on the "Standard" base style of the summary and parameters grids in
        /// Init; for example 1.23456 is shown as 1.235.
        /// </summary>
        internal string format  = "0.000";
        internal Stat[] bottomStats = new[] { Stat.Mean, Stat.StdDev, Stat.Min, Stat.Max };
        internal bool filterTracksDisplayedByMask = true;
        internal bool hideEmptyXSets = true;

        internal bool readOnly = true;

        internal List<Field> fovs = new List<Field>();
        internal List<Subset>
            sets = new List<Subset>(),
            xsets = new List<Subset>();
        /// <summary>
        /// Nested lookup keyed first by a Subset and then by a Field, giving a Subset for each
        /// pair.
        /// </summary>
        internal Dictionary<Subset, Dictionary<Field, Subset>>
            subs = new Dictionary<Subset, Dictionary<Field, Subset>>();
        /// <summary>
        /// Kept parallel to grids, so inits[i] belongs to grids[i]; the two grids that Init builds
        /// directly get null entries here.
        /// </summary>
        private readonly List<Func<AGridSource>> inits = new List<Func<AGridSource>>();
        private readonly List<AGridSource> grids = new List<AGridSource>();

        internal ToolTip headerTip          = new ToolTip();
        internal Dictionary<string, Point>
                 scrolls                    = new Dictionary<string, Point>();
        internal Dictionary<string, SortColumns>
                 sorting                    = new Dictionary<string, SortColumns>();
        internal List<string> FieldMeasures = new List<string>();
        internal List<string> ObjMeasures   = new List<string>();
        internal List<string> TrackMeasures = new List<string>();
        internal List<string> ContactObjMeasures    = new List<string>();
        internal List<string> ContactTrackMeasures  = new List<string>();
        internal List<string> ConfocalObjMeasures   = new List<string>();
        internal double scaleBy                     = 1;
        internal double zScaleBy                    = 1;
        internal double timeScaleBy                 = 1;
        internal int activeMeas                     = -1;
        internal int PaneCount                      = 1;
        internal int ClickedRow                     = -1;
        internal int ClickedCol                     = -1;

        private bool dataLinkListeningEnabled = true;
        private bool dataLinkBroadcastingEnabled = true;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double TimeScaleBy {
            get { return timeScaleBy; }
            set {
                // Setting the same value again does nothing, so there is no needless stats reset
                // or refresh.
                if (value != timeScaleBy) {
                    timeScaleBy = value;
                    // Every cached summary column statistic is overwritten with negative infinity,
                    // so no value figured under the old time scale is left when RefreshVolatile
                    // runs. This needs summarySrc, which Init creates.
                    for (int i=0; i < summarySrc.ColStats.Length; i++)
                        summarySrc.ColStats[i] = double.NegativeInfinity;

                    RefreshVolatile();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ReadOnly {
            get { return readOnly; }
            set {
                if (value != readOnly) {
                    // Null entries in grids are skipped. The field is stored after the grids are
                    // updated, and Init reads it when it sets up the summary grid.
                    for (int i = 0; i < grids.Count; i++)
                        if (grids[i] != null)
                            grids[i].Grid.ReadOnly = value;
                    readOnly = value;
                }
            }
        }

        public Subset[] Subsets {
            // ToArray returns a new array, so callers cannot change the internal sets list through
            // it.
            get { return sets.ToArray(); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public int T {
            [DebuggerStepThrough]
            get { return t; }
            // The Z given to SetZT is the guide's Z when a guide is set, otherwise the control's
            // own z; Z below does the same for T.
            set { SetZT((guide != null) ? guide.Z : z, value); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public int Z {
            [DebuggerStepThrough]
            get { return z; }
            set { SetZT(value, (guide != null) ? guide.T : t); }
        }

        private string activeTemplateMeasure = string.Empty;
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IFrameCursor Guide {
            [DebuggerStepThrough]
            get { return guide; }
            set { guide = value; }
        }

        internal bool IsSingleLineHeader {
            get { return isSingleLineHeader; }
            set {
                if (value == isSingleLineHeader) return;
                isSingleLineHeader = value;
                // Sources with no grid, and null entries, are skipped.
                foreach (AGridSource grid in grids.Where(t1 => t1 != null && t1.Grid != null)) {
                    if (value) {
                        // The switch to single-line divides the header row height by 5 and adds 2,
                        // and the switch back subtracts 2 and multiplies by 5. Integer division
                        // can lose a little: 52 becomes 10 + 2 = 12, and 12 returns to (12 − 2) ×
                        // 5 = 50.
                        grid.Grid.RowHeights[1] = grid.Grid.RowHeights[1] / 5;
                        grid.Grid.RowHeights[1] = grid.Grid.RowHeights[1] + 2;
                    } else {
                        grid.Grid.RowHeights[1] = grid.Grid.RowHeights[1] - 2;
                        grid.Grid.RowHeights[1] = grid.Grid.RowHeights[1] * 5;
                    }
                }
            }
        }

        static ExpDataViewer() {
            Msg = new LogMessenger("ExpDataViewer");
            // The static constructor runs once before the first instance is made. These settings
            // apply to every Syncfusion grid model in the process, not only to this control.
            GridModel.AllowNewGridVolatileData = true;
            GridStyleInfoStore.TagProperty.IsCloneable = false;
            GridStyleInfoStore.TagProperty.IsDisposable = false;
            GridStyleInfoStore.CellValueProperty.IsCloneable = false;
            GridStyleInfoStore.CellValueProperty.IsDisposable = false;
        }

        public ExpDataViewer() {
            Init();
        }

        public ExpDataViewer(FieldList list) {
            Init();
            // The grids exist once Init returns, so the fields can be loaded into them right away.
            Populate(list.Fields);
        }

        private void Init() {
            InitializeComponent();
            tabControl.SplitBars = DynamicSplitBars.None;
            summaryPage.SplitBars = DynamicSplitBars.None;
            // The toolbar made by the designer is taken off this control's surface.
            Controls.Remove(dataToolbar);
            
            #region Summary Grid
            summaryGrid.Model.Options.DisplayEmptyColumns = true;
            summaryGrid.Model.Options.DisplayEmptyRows = true;
            summaryGrid.Model.Options.ExcelLikeCurrentCell = true;
            summaryGrid.Model.Options.SelectCellsMouseButtonsMask = MouseButtons.Left;
            summaryGrid.Model.Options.ListBoxSelectionMode = SelectionMode.MultiExtended;
            summaryGrid.Model.Options.MulitExtendedArrowKeySelect = false;
            summaryGrid.ResizeColsBehavior |= GridResizeCellsBehavior.ResizeByColumnHeader;
            summaryGrid.ResizeRowsBehavior = GridResizeCellsBehavior.None;
            summaryGrid.Model.Options.WrapCell = false;
            // The header height is raised by 2 and then, unless the header is single-line, lowered
            // by 2 and multiplied by 5. This gives the same heights as the IsSingleLineHeader
            // setter: a base of 20 ends as 22 single-line or 100 multi-line.
            summaryGrid.RowHeights[1] = summaryGrid.RowHeights[1] + 2;
            if (!IsSingleLineHeader) {
                summaryGrid.RowHeights[1] = summaryGrid.RowHeights[1] - 2;
                summaryGrid.RowHeights[1] = summaryGrid.RowHeights[1]*5;
            }
            summaryGrid.AlphaBlendSelectionColor = Color.FromArgb(64, SystemColors.Highlight);
            summaryGrid.BaseStylesMap["Standard"].StyleInfo.Format = format;
            summaryGrid.ReadOnly = readOnly;
            // The summary source is entry 0 in grids, and its grid Tag is 0 to match; the null
            // added to inits keeps the lists aligned.
            summarySrc = new SummaryGridSource(this, summaryGrid, "Summary");
            grids.Add(summarySrc);
            inits.Add(null);
            summaryGrid.Tag = 0;
            // This adds the gutter child control and attaches the layout handler that places it.
            InitSummaryChildren(summaryGrid);
            
            #endregion

            #region Current value grid
            paramsGrid.Model.Options.DisplayEmptyColumns = true;
            paramsGrid.Model.Options.DisplayEmptyRows = true;
            paramsGrid.Model.Options.ExcelLikeCurrentCell = true;
            paramsGrid.Model.Options.SelectCellsMouseButtonsMask = MouseButtons.Left;
            paramsGrid.Model.Options.ListBoxSelectionMode = SelectionMode.MultiExtended;
            paramsGrid.AllowSelection = GridSelectionFlags.Row;
            paramsGrid.ListBoxSelectionMode = SelectionMode.One;
            paramsGrid.Model.Options.MulitExtendedArrowKeySelect = false;
            paramsGrid.ResizeColsBehavior |= GridResizeCellsBehavior.ResizeByColumnHeader;
            paramsGrid.ResizeRowsBehavior = GridResizeCellsBehavior.None;
            paramsGrid.Model.Options.WrapCell = false;
            paramsGrid.RowHeights[1] = paramsGrid.RowHeights[1] + 2;
            if (!IsSingleLineHeader) {
                paramsGrid.RowHeights[1] = paramsGrid.RowHeights[1] - 2;
                paramsGrid.RowHeights[1] = paramsGrid.RowHeights[1] * 5;
            }
            paramsGrid.AlphaBlendSelectionColor = Color.FromArgb(64, SystemColors.Highlight);
            paramsGrid.BaseStylesMap["Standard"].StyleInfo.Format = format;
            // The parameters source becomes entry 1 in grids, with grid Tag 1 to match.
            GenericGridSource source = new GenericGridSource("<Parameters>", paramsGrid);
            source.Name = "<Parameters>";
            grids.Add(source);
            inits.Add(null);
            paramsGrid.Tag = 1;
            // Row 1 takes a read-only copy of the summary grid's row-1 style. Column 1 is set bold
            // and column 2 italic; no colour is set here.
            GridStyleInfo pinkBackground = new GridStyleInfo(summaryGrid.RowStyles[1]);
            pinkBackground.ReadOnly = true;
            paramsGrid.ChangeCells(GridRangeInfo.Row(1), pinkBackground);
            pinkBackground = new GridStyleInfo(paramsGrid.ColStyles[1]);
            pinkBackground.Font.Bold = true;
            paramsGrid.ChangeCells(GridRangeInfo.Col(1), pinkBackground);
            pinkBackground = new GridStyleInfo(paramsGrid.ColStyles[2]);
            pinkBackground.Font.Italic = true;
            paramsGrid.ChangeCells(GridRangeInfo.Col(2), pinkBackground);
            // Only the current-cell handler is attached to the parameters grid, so clicks in it
            // skip the focus, selection and paint handling that feature grids get.
            HookupGrid(paramsGrid, true);
            #endregion

            #region TabHookup

            tabControl.ActivePageChanging += HandleActivePageChanging;
            tabControl.Bar.SelectedIndexChanged += HandleTabBarSelectedIndexChanged;
            tabControl.PaneCreated += HandleSplitterPaneCreated;
            tabControl.PaneClosing += HandleSplitterPaneClosing;

            //Remove default functionality that causes spacing issues
            tabControl.Bar.DraggingTab += (sender, e) => e.Cancel = true;
            tabControl.Bar.TabBarChild.TabMoving += (sender, e) => e.Cancel = true;



            #endregion 

        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                // Handlers attached in Init and HookupGrid are removed before the owned components
                // are disposed. The tabControl check covers disposal when designer setup did not
                // finish.
                UnhookGrids();
                if (tabControl != null) {
                    tabControl.ActivePageChanging -= HandleActivePageChanging;
                    tabControl.Bar.SelectedIndexChanged -= HandleTabBarSelectedIndexChanged;
                    tabControl.PaneCreated -= HandleSplitterPaneCreated;
                    tabControl.PaneClosing -= HandleSplitterPaneClosing;
                }
                SystemEventsLeakFixer.DisposeAndDetach(gridMenu);
                if (headerTip != null) {
                    headerTip.Dispose();
                }
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        public void HandleViewModeChanged(object sender, EventArg<ViewMode> e)
        {
            // Any view mode other than GalleryView turns gallery-view mode off.
            if (e.Value == ViewMode.GalleryView)
            {
                this.TurnOnGVMode();
            }
            else
            {
                this.TurnOffGVMode();
            }
        }

        private void InitSummaryChildren(GridControl grid) {
            // The handler is removed before the children are rebuilt and attached again
            // afterwards, so the grid holds one Layout subscription. The only child left is a
            // disabled control coloured like the grid lines, which serves as the gutter.
            grid.Layout -= HandleSummaryLayout;
            grid.Controls.Clear();
            grid.Controls.Add(new Control());
            grid.Controls[0].BackColor = grid.Properties.GridLineColor;
            grid.Controls[0].Enabled = false;
            grid.Controls[0].Visible = true;
            grid.Layout += HandleSummaryLayout;
        }

        private void HandleSummaryLayout(object sender, LayoutEventArgs e) {
            var grid = (GridControl) sender;
            // With one pane, the gutter child is rebuilt if the child count is not exactly one,
            // and shown otherwise. With more panes, every child is hidden and the method returns
            // before the bounds are shrunk.
            grid.ResetGridBounds();
            if (PaneCount == 1) {
                if (grid.Controls.Count != 1) {
                    InitSummaryChildren(grid);
                }
                else
                {
                    grid.Controls[0].Visible = true;
                }
            }
            else {
                foreach (Control c in grid.Controls)
                    c.Visible = false;
                return;
            }
            // The grid area shifts right and narrows by GutterSize, and the gutter fills that
            // strip at full client height. For example, X 0 and width 400 become X 5 and width 395
            // with a gutter of 5.
            grid.GridBounds = new Rectangle(grid.GridBounds.X + GutterSize, grid.GridBounds.Y,
                grid.GridBounds.Width - GutterSize, grid.GridBounds.Height);
            var ctrl = grid.Controls[0];
            ctrl.Bounds = new Rectangle(0, 0, GutterSize, grid.ClientSize.Height);
            tabControl.Refresh();
        }

        public void SetCalibration(double newScaleBy, double newZScaleBy, double newTimeScaleBy)
        {
            // Calibration changes are ignored while updatingSelection is set. Otherwise the three
            // scales are set and Reconfigure runs once after all of them.
            if (updatingSelection) return;
            ZScaleBy = newZScaleBy;
            ScaleBy = newScaleBy;
            TimeScaleBy = newTimeScaleBy;
            Reconfigure();
        }

        public bool FilterTracksDisplayedByMask
        {
            get { return filterTracksDisplayedByMask; }
            set { filterTracksDisplayedByMask = value; }
        }

        public void TurnOnGVMode()
        {
            if (this.IsInGVMode)
            {
                return;
            }
            // The flag is set before the form check. When the control is not on a
            // RecognitionFrame, the method returns with IsInGVMode true and the link flags left as
            // they were.
            this.IsInGVMode = true;

            RecognitionFrame frame = this.FindForm() as RecognitionFrame;
            if (frame == null)
            {
                return;
            }
            var selectedSamples = ServiceProvider.GalleryViewer.GVDataLinkService.GetSelectedSamplesForGV();
            // The gallery's selected samples are copied into a fresh set before Refill runs.
            // GVSampleIDs and HandleGVModelRemoved then work from this set.
            _tempSelectSet = new HashSet<Feature>(selectedSamples);
            this.Refill();

            // The normal data-link channels are switched off and the gallery-view channels
            // switched on; TurnOffGVMode reverses this.
            this.DataLinkListeningEnabled = false;
            this.DataLinkBroadcastingEnabled = false;

            this.GVModeBroadcastingEnabled = true;
            this.GVModeLinkListeningEnabled = true;
        }

        public void TurnOffGVMode()
        {
            if (!this.IsInGVMode) return;
            this.IsInGVMode = false;
            this.Refill();
            for (int i= 1; i < grids.Count - 1; i++)
            {
                var grid = this.GetGrid(i);
                grid.Grid.AllowSelection = GridSelectionFlags.Any;
                grid.Grid.ListBoxSelectionMode = SelectionMode.MultiExtended;
            }

            this.DataLinkListeningEnabled = true;
            this.DataLinkBroadcastingEnabled = true;

            this.GVModeBroadcastingEnabled = false;
            this.GVModeLinkListeningEnabled = false;
        }

        //this is a dummy property with nothing inside, just for GVControl requirement
        //it represents the handler which is called when the view mode of the control is changed
        public EventHandler<EventArg<ViewMode>> GVViewModeChangedHandler { get; private set; }

        private void HandleGVModelRemoved(object sender, DataLinkEventArgs arg)
        {
            // Nothing happens when no gallery selection exists or the event carries no IDs.
            if (_tempSelectSet == null)
            {
                return;
            }
            if (arg.DataIDs == null) return;
            // For each ID, a linear scan finds the first feature with that SampleID and removes
            // it, so a duplicate sample keeps its other copies. Refill runs once, after every ID
            // has been handled.
            foreach (var id in arg.DataIDs)
            {
                Feature target = null;
                foreach (var temp in _tempSelectSet)
                {
                    if (temp.SampleID == id)
                    {
                        target = temp;
                        break;
                    }
                }
                if (target != null)
                {
                    this._tempSelectSet.Remove(target);
                }
            }
            this.Refill();
        }
        
        public IList<int> GVSampleIDs {
            // Gives an empty list when no gallery selection exists; null features are left out.
            get { return _tempSelectSet == null
                        ? new List<int>() 
                        : _tempSelectSet.Where(temp => temp != null).Select(temp => temp.SampleID).ToList();
            }
        }

        internal void HookupSummary(GridControl grid) {
            // Unhooking first keeps repeated calls from adding duplicate handlers, since removing
            // a handler that is not attached does nothing in C#. Unlike feature grids, the summary
            // grid gets its own selection handler, a tooltip handler and the layout handler, and
            // has no KeyDown handler.
            this.UnhookSummary(grid);
            grid.GotFocus += HandleFocusGain;
            grid.LostFocus += HandleFocusLoss;
            grid.CellClick += HandleCellClick;
            grid.MouseDown += HandleGridMouseDown;
            grid.CellMouseHoverEnter += HandleGridMouseMove;
            grid.CurrentCellActivating += HandleCurrentCellActivating;
            grid.SelectionChanging += HandleSelectionChanging;
            grid.SelectionChanged += HandleSummaryGridSelectionChanged;
            grid.ActivateToolTip += HandleActivateToolTip;
            grid.ResizingColumns += HandleResizingColumns;
            grid.ResizingRows += HandleResizingRows;
            grid.Layout += HandleSummaryLayout;
            grid.Paint += HandleGridPaint;
        }

        internal void UnhookSummary(GridControl grid) {
            grid.GotFocus -= HandleFocusGain;
            grid.LostFocus -= HandleFocusLoss;
            grid.CellClick -= HandleCellClick;
            grid.MouseDown -= HandleGridMouseDown;
            grid.CellMouseHoverEnter -= HandleGridMouseMove;
            grid.CurrentCellActivating -= HandleCurrentCellActivating;
            grid.SelectionChanging -= HandleSelectionChanging;
            grid.SelectionChanged -= HandleSummaryGridSelectionChanged;
            grid.ActivateToolTip -= HandleActivateToolTip;
            grid.ResizingColumns -= HandleResizingColumns;
            grid.ResizingRows -= HandleResizingRows;
            // The Layout handler is removed here. It is attached by HookupSummary and by
            // InitSummaryChildren.
            grid.Layout -= HandleSummaryLayout;
            grid.Paint -= HandleGridPaint;
        }

        //Added abbreviated version that only handles updating currentCell. This is necessary because some of the clicks should
        //trigger saved position and others should not. Having two separate functions gives us control.
        internal void HookupGrid(GridControl grid, bool abbrev = false) {
            // A null grid is ignored. Any earlier handlers are removed first, so calling this
            // again, even with a different abbrev value, leaves only the new set attached.
            if(grid == null) { return; }
            UnhookGrid(grid);
            if (abbrev) {
                grid.CurrentCellActivating += HandleCurrentCellActivating;
                return;
            }
            grid.GotFocus += HandleFocusGain;
            grid.LostFocus += HandleFocusLoss;
            grid.CellClick += HandleCellClick;
            grid.MouseDown += HandleGridMouseDown;
            grid.CellMouseHoverEnter += HandleGridMouseMove;
            grid.CurrentCellActivating += HandleCurrentCellActivating;
            grid.SelectionChanging += HandleSelectionChanging;
            grid.SelectionChanged += HandleFeatureGridSelectionChanged;
            grid.ResizingColumns += HandleResizingColumns;
            grid.ResizingRows += HandleResizingRows;
            grid.Paint += HandleGridPaint;
            grid.KeyDown += HandleKeyPress;
        }
    }
}
