/*
 * Handles the summary grid and the per-group data grids of the experiment data viewer, and links
 * their selection to other views. The summary grid's selected rows are turned into group objects
 * (fields, per-field subsets, whole subsets) and their sample IDs, using the shared summarySrc
 * rows, the subs, sets/xsets and fovs lookups, and the grids list. Other handlers save and restore
 * scroll state across tab switches, set up split panes and restore frozen rows and columns when
 * panes close, show recipe tooltips, and adjust selection modes on focus. The updatingSelection
 * flag is raised while selection is being set or broadcast, and PaneCount tracks the open splitter
 * panes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

using GongSolutions.Wpf.DragDrop;

using Syncfusion.Styles;
using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Windows.Forms.Tools;

using DravoNia.Imaging;
using DravoNia.Mining;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Utility;

using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.ViewModels.SVDocking;
using ValbeVio.MainGUI.Interfaces.GalleryViewer;

namespace ValbeVio.MainGUI.Views.Imaging {
    public sealed partial class ExpDataViewer: UserControl, IFrameSynced, IGVControl, IGVDataLinkBroadcaster, IDataLinkBroadcaster, IGVDataLinkListener, IDataLinkListener {
        #region Event Handlers
        #region Splitter Grid Trapping
        #region Act Tip
        /// <summary>
        /// Adds a tooltip only to data rows of the summary grid's subset column.
        /// </summary>
        private void HandleActivateToolTip(object sender, GridActivateToolTipEventArgs e) {
            if (sender == summaryGrid && e.ColIndex == summarySrc.SubsetCol &&
                e.RowIndex.Between(1, summarySrc.RowCount)) {
                var sub = summarySrc.Rows[e.RowIndex].Sub;
                if (sub != null) {
                    string tx = e.Style.Text;
                    // When the subset carries a DecisionRecipeName tag, the tooltip becomes the
                    // cell text plus that name, e.g. "Set A - Recipe1"; otherwise it is just the
                    // cell text.
                    if (sub.Tags["DecisionRecipeName"] != null)
                        tx += " - " + (string)sub.Tags["DecisionRecipeName"];
                    e.Style.CellTipText = tx;
                }
            }
        }
        #endregion Act Tip

        #region Act Page Changing
        /// <summary>
        /// Before the tab changes, saves the outgoing grid's scroll position unless tab changes are
        /// being ignored.
        /// </summary>
        private void HandleActivePageChanging(object sender, ControlEventArgs e) {
            if (ignoreTabChange)
                return;
            GridControl grid = ActiveGrid;
            // If SaveScroll reports failure, EndUpdate(false) is called until the horizontal
            // scroll bar unlocks. The counter stops this after at most 25 calls, so a lock that
            // EndUpdate cannot release does not loop forever.
            if (grid != null && !SaveScroll(grid, false)) {
                int i = 0;
                while (grid.HScrollBar.Locked && i++ < 25)
                    grid.EndUpdate(false);
            }
        }
        #endregion Act Page Changing

        #region Act Page Changed
        /// <summary>
        /// After the tab changes, restores the scroll position saved for the new page, refreshes
        /// the stats button and focuses the active grid.
        /// </summary>
        private void HandleTabBarSelectedIndexChanged(object sender, SelectedIndexEventArgs e) {
            if (ignoreTabChange)
                return;
            var source = GetGrid(e.Index, null);
            if (source == null)
                return;
            RestoreScroll(source.Grid);

            UpdateStatsButton();
            if (ActiveGrid != null)
                ActiveGrid.Focus();
            // ActivePageIndex can be negative; clamping stores page 0 instead.
            lastActivePage = Math.Max(0, tabControl.ActivePageIndex);
        }
        #endregion Act Page Changed

        #region Splitter Pane Created/Closing
        /// <summary>
        /// A new splitter pane adds to PaneCount and unchecks the stats toggle before the new grid
        /// is set up.
        /// </summary>
        private void HandleSplitterPaneCreated(object sender, SplitterPaneEventArgs e) {
            PaneCount++;
            toggleStatsButton.Checked = false;
            this.UpdateStatsButton();

            var grid = e.MainControl as GridControl;
            if (grid == null)
                return;
            var newGrid = e.Control as GridControl;
            if (newGrid == null)
                return;
            Msg.Debug("{0}: main=[{1},{2}], ctrl=[{3},{4}]",
                PaneCount, grid.Tag, grid == summaryGrid, newGrid.Tag, newGrid == summaryGrid);

            // A new pane starts with no frozen rows or columns; Refreeze brings them back once
            // only one pane remains.
            newGrid.Cols.FrozenCount = 0;
            newGrid.Rows.FrozenCount = 0;
            // Pane copies of the summary grid get the summary setup. Other grids inherit the main
            // grid's Tag before setup, so the new pane refers to the same group.
            if (e.MainControl == summaryGrid) {
                InitSummaryChildren(newGrid);
                HookupSummary(newGrid);
            } else {
                newGrid.Tag = e.MainControl.Tag;
                InitGridChildren(newGrid);
                HookupGrid(newGrid, false);
            }
        }

        private void HandleSplitterPaneClosing(object sender, SplitterPaneEventArgs e) {
            PaneCount--;
            this.UpdateStatsButton();
            if (PaneCount == 1)
                Refreeze();
        }

        /// <summary>
        /// Restores the single-pane layout: the summary grid freezes two columns and the header
        /// row, and each data grid freezes one column and one row.
        /// </summary>
        private void Refreeze() {
            summaryGrid.Cols.FrozenCount = 2;
            summaryGrid.Rows.FrozenCount = 1;
            // Skips the first and last entries of grids, the same range that Samples and
            // SelectedSamples walk.
            for (int i = 1; i < grids.Count - 1; i++)
                if (grids[i] != null) {
                    grids[i].Grid.Cols.FrozenCount = 1;
                    grids[i].Grid.Rows.FrozenCount = 1;
                }
            this.Refresh();
        }
        #endregion Splitter Pane Created/Closing

        #region Resizing
        private void HandleResizingColumns(object sender,
            GridResizingColumnsEventArgs e) {
            // Only automatic fit-to-content resizing is cancelled; manual column resizing still
            // goes through.
            if (e.Reason == GridResizeCellsReason.ResizeToFit)
                e.Cancel = true;
        }

        private void HandleResizingRows(object sender,
            GridResizingRowsEventArgs e) {
            if (e.Reason == GridResizeCellsReason.ResizeToFit)
                e.Cancel = true;
        }
        #endregion Resizing
        #endregion Splitter Grid Trapping
        #endregion Event Handlers

        #region Methods
        private static TabBarPage GetPage(GridControl grid) {
            // Direct cast: throws InvalidCastException if the grid's parent is not a TabBarPage.
            return (TabBarPage)grid.Parent;
        }

        private static void ApplyStyle(GridControl grid, GridRangeInfo range, string style) {
            // Override copies the named base style's properties onto every cell in the range,
            // replacing values already there.
            grid.ChangeCells(range, grid.BaseStylesMap[style].StyleInfo, StyleModifyType.Override);
        }

        /// <summary>
        /// Returns default(T) when the cell has no stored data or holds a value of another type.
        /// For example, reading a cell holding an int as string gives null.
        /// </summary>
        private static T GetValue<T>(GridControl grid, int row, int col) {
            var s = grid.Data[row, col];
            if (s == null)
                return default(T);
            var o = s.GetValue(GridStyleInfoStore.CellValueProperty);
            return o is T ? (T)o : default(T);
        }

        /// <summary>
        /// Creates the cell's style store the first time a value is written, then sets only its
        /// CellValue.
        /// </summary>
        private static void SetValue(GridControl grid, int row, int col, object value) {
            var s = grid.Data[row, col];
            if (s == null) {
                s = new GridStyleInfoStore();
                s.SetValue(GridStyleInfoStore.CellValueProperty, value);
                grid.Data[row, col] = s;
            } else {
                s.SetValue(GridStyleInfoStore.CellValueProperty, value);
            }
        }

        #endregion Methods

        #region Overrides
        protected override void WndProc(ref Message m) {
            base.WndProc(ref m);
        }
        #endregion Overrides
        #region Properties
        #region IGVControl Member

        [Browsable(false)]
        public IList<int> GVSelectedSamples {
            // Created empty on first read, so callers never get null unless null was assigned
            // through the setter.
            get { return _selectedGVSamples ?? (_selectedGVSamples = new List<int>()); }
            set { _selectedGVSamples = value; }
        }

        public int? GVExmainedSample { get; private set; }
        public event EventHandler GVDataSorted;
        public event DataLinkEventHandler GVExmainedChanged;

        public DataLinkEventHandler GVExmainedChangedHandler => HandleGVModelExmaineChanged;


        public EventHandler GVDataSortedHandler { get; private set; }
        #endregion IGVControl Member

        #region Group Selection
        public event EventHandler GroupSelectionChanged;
        /// <summary>
        /// Repaints the summary grid and, outside wizard mode, pushes the selected Field groups to
        /// the active recognition frame as its selected FOVs.
        /// </summary>
        private void OnGroupSelectionChanged() {
            summaryGrid.Refresh();
            if (MainForm.Instance != null && MainForm.Instance.ActiveRecognitionFrame != null && !CoreModule.InWizardMode) {
                var curr = SelectedGroups;
                var currFov = new List<Field>();
                for (int i = 0; i < curr.Count(); i++) {
                    if (curr[i] is Field)
                        currFov.Add(curr[i] as Field);
                }
                // The frame's FOV selection is left unchanged when no Field is among the selected
                // groups, e.g. when only subsets are selected.
                if (currFov.Count() > 0)
                    MainForm.Instance.ActiveRecognitionFrame.SelectedFovs = currFov;
            }
            // updatingSelection stays true while subscribers run and is cleared afterwards.
            updatingSelection = true;
            var ev = GroupSelectionChanged;
            if (ev != null)
                ev(this, EventArgs.Empty);
            updatingSelection = false;
        }
        #endregion Group Selection

        #region IDataLinkListener Member
        public event DataLinkEventHandler2 DataSelectionChanged;
        public event DataLinkEventHandler DataUpdated;
        public event DataLinkEventHandler DataRemoved;
        public event DataLinkEventHandler GVSelectionChanged;
        public event DataLinkEventHandler GVDataRemoved;

        /// <remarks>
        /// Group selections need to be handled carefully as they may indirectly refer to
        /// multiple samples in the main views. This is in contrast to other controls
        /// which act on a single (sample,FOV) pairing.
        /// </remarks>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object[] SelectedGroups {
            get {
                // Row 1 is the header and row 2 stands for all FOVs; groups begin at row 3.
                // Because of this layout, fewer than four rows leaves nothing selectable.
                var rows = summarySrc.Rows;
                // If there are no rows/groups, or the header is selected, there are no groups selected
                if (rows.Count < 4 || GetSelectedRows(summaryGrid).AnyRangeIntersects(GridRangeInfo.Row(1)))
                    return new object[0];
                var sel = new ArrayList();
                foreach (GridRangeInfo item in summaryGrid.Selections.Ranges)
                    for (int i = item.Top; i <= item.Bottom && i < rows.Count; i++)
                        try {
                            // Selecting row 2 returns every FOV at once and drops any groups
                            // already collected from other ranges.
                            if (i == 2) {
                                object[] res = new object[fovs.Count];
                                for (int j = 0; j < res.Length; j++)
                                    res[j] = fovs[j];
                                return res;
                            }
                            // A row with both subset and FOV maps to that subset's per-FOV entry
                            // in subs. A subset-only row maps to the xsets entry at the subset's
                            // index in sets. A FOV-only row yields the Field itself.
                            var row = rows[i];
                            if (row.Sub != null)
                                if (row.Fov != null) {
                                    Subset xsub;
                                    if (subs.ContainsKey(row.Sub) && subs[row.Sub].TryGetValue(row.Fov, out xsub))
                                        sel.Add(xsub);
                                } else {
                                    var index = sets.IndexOf(row.Sub);
                                    if (index != -1)
                                        sel.Add(xsets[index]);
                                }
                            else if (row.Fov != null)
                                sel.Add(row.Fov);
                        } catch (Exception e) {
                            // A failure on one row is logged and that row is skipped; the other
                            // rows are still collected.
                            Msg.Debug(e);
                        }
                return sel.ToArray();
            }
            set {
                // The previous updatingSelection value is restored afterwards rather than cleared,
                // so nested calls keep the outer state.
                var wasUpdating = updatingSelection;
                updatingSelection = true;
                bool selected = false;
                // A null or empty value clears the selection; the change is announced only if
                // something was actually selected before.
                if (value == null || value.Length == 0) {
                    if (summaryGrid.Selections.Count > 0) {
                        summaryGrid.Selections.Clear(true);
                        selected = true;
                    }
                } else if (!new HashSet<object>(value).SetEquals(SelectedGroups)) {
                    summaryGrid.Selections.Clear(true);
                    var rows = summarySrc.Rows;
                    for (int i = 0; i < value.Length; i++) {
                        object fov = value[i] as Field;
                        if (fov != null) {
                            // A Field selects the first row from row 2 on whose FOV equals it.
                            for (int j = 2; j < rows.Count; j++)
                                if (fov.Equals(rows[j].Fov)) {
                                    summaryGrid.Selections.Add(GridRangeInfo.Row(j));
                                    break;
                                }
                        } else {
                            var set = value[i] as Subset;
                            if (set != null) {
                                // A Subset is matched by its FOV tag, or the string "All" when
                                // untagged, together with its Subset tag, or the subset itself
                                // when that tag is missing. Both parts must match the row.
                                fov = (object)(set.Tags["FOV"] as Field) ?? "All";
                                set = set.Tags["Subset"] as Subset ?? set;
                                for (int j = 2; j < rows.Count; j++)
                                    if (fov.Equals(rows[j].Fov) && set.Equals(rows[j].Sub)) {
                                        summaryGrid.Selections.Add(GridRangeInfo.Row(j));
                                        break;
                                    }
                            }
                        }
                    }
                    selected = true;
                }
                updatingSelection = wasUpdating;
                // OnGroupSelectionChanged runs only after the flag is restored and only if the
                // selection was cleared or rebuilt.
                if (selected)
                    OnGroupSelectionChanged();
            }
        }

        /// <summary>
        /// All samples in the main views, in document order.
        /// </summary>
        public int[] Samples {
            get {
                var samples = new List<int>();
                // Only grids whose group is a Field contribute, so samples reached through subset
                // grids are not added a second time.
                for (int i = 1; i < grids.Count - 1; i++)
                    if (grids[i] != null && grids[i].Group is Field)
                        samples.AddRange(grids[i].Ids);
                return samples.ToArray();
            }
        }

        /// <summary>
        /// Samples from selected groups, matches the order of the groups in <see cref="SelectedGroups"/>.
        /// </summary>
        public int[] SelectedSamples {
            get {
                var samples = new List<int>();
                // Unlike Samples, this also collects selections from subset grids, so the same
                // sample can appear more than once.
                for (int i = 1; i < grids.Count - 1; i++)
                    if (grids[i] != null)
                        samples.AddRange(grids[i].Sel);
                return samples.ToArray();
            }
        }

        /// <summary>
        /// Returns parallel arrays: samples[k] holds the sample IDs of groups[k].
        /// </summary>
        public void GetSelectedGroups(out object[] groups, out int[][] samples) {
            var rows = summarySrc.Rows;
            // If there are no rows/groups, or the header is selected, there are no groups selected
            if (rows.Count < 4 || GetSelectedRows(summaryGrid).AnyRangeIntersects(GridRangeInfo.Row(1))) {
                summaryGrid.Selections.Clear();
                groups = null;
                samples = new[] { Samples };
                return;
            }
            ArrayList grs = new ArrayList();
            List<int[]> sls = new List<int[]>();
            foreach (GridRangeInfo item in summaryGrid.Selections.Ranges)
                for (int i = item.Top; i <= item.Bottom && i < rows.Count; i++)
                    try {
                        var fov = rows[i].Fov;
                        var set = rows[i].Sub;
                        // A row with neither subset nor FOV is the all-FOVs row. It replaces the
                        // result with one entry per FOV and returns at once.
                        if (set == null)
                            if (fov != null) {
                                grs.Add(fov);
                                var objs = fov.Objects;
                                // FOV groups report only the samples of their primary objects;
                                // subset groups below report every object they hold.
                                sls.Add(DataManager.Instance.GetSampleIDs(GetPrimaryObjects(objs)));
                            } else {
                                groups = new object[fovs.Count];
                                samples = new int[fovs.Count][];
                                for (int j = 0; j < groups.Length; j++) {
                                    groups[j] = fovs[j];
                                    var objs0 = fovs[j].Objects;
                                    samples[j] = DataManager.Instance.GetSampleIDs(GetPrimaryObjects(objs0));
                                }
                                return;
                            }
                        else if (fov != null) {
                            Subset xsub;
                            if (subs.ContainsKey(set) && subs[set].TryGetValue(fov, out xsub)) {
                                grs.Add(xsub);
                                sls.Add(DataManager.Instance.GetSampleIDs(xsub.Objects));
                            }
                        } else {
                            var index = sets.IndexOf(set);
                            if (index != -1) {
                                set = xsets[index];
                                grs.Add(set);
                                sls.Add(DataManager.Instance.GetSampleIDs(set.Objects));
                            }
                        }
                    } catch (Exception e) {
                        // A failing row is logged and skipped, so groups and samples stay aligned.
                        Msg.Debug(e);
                    }
            groups = grs.ToArray();
            samples = sls.ToArray();
        }

        /// <summary>
        /// Prefers trajectory heads: once any head is found, the result holds only heads. Otherwise
        /// it holds the objects tagged PrimaryObject. For example, {A tagged, B head, C head} gives
        /// {B, C}, because A is removed when B is found. Null or empty input gives an empty set.
        /// </summary>
        private HashSet<Feature> GetPrimaryObjects(ISet<Feature> objects) {
            if (objects == null || objects.Count == 0)
                return new HashSet<Feature>();

            var set = new HashSet<Feature>();

            bool hasTrajHeads = false;
            foreach (var obj in objects) {
                if (obj.IsTrajectoryHead) {
                    if (!hasTrajHeads) {
                        set.Clear();
                        hasTrajHeads = true;
                    }
                    set.Add(obj);
                } else if (!hasTrajHeads) {
                    if (obj.Tags != null && obj.Tags["PrimaryObject"] != null)
                        set.Add(obj);
                }
            }

            return set;
        }

        /// <summary>
        /// Keeps the header row from becoming the current cell and moves any other current cell to
        /// column 0, the row header.
        /// </summary>
        private void HandleCurrentCellActivating(object sender, GridCurrentCellActivatingEventArgs e) {
            if (e.RowIndex == 1)
                e.Cancel = true;
            else
                e.ColIndex = 0;
        }

        /// <summary>
        /// Refuses any selection that touches the header row, so row 1 is never part of a selection
        /// the getters read.
        /// </summary>
        private void HandleSelectionChanging(object sender, GridSelectionChangingEventArgs e) {
            if (e.ClickRange.IntersectsWith(GridRangeInfo.Row(1)) || e.Range.IntersectsWith(GridRangeInfo.Row(1)))
                e.Cancel = true;
        }

        public DataLinkEventHandler2 DataSelectionChangedHandler {
            get { return HandleDataSelectionChanged; }
        }

        /// <summary>
        /// No handlers are offered for data updates or removals.
        /// </summary>
        public DataLinkEventHandler DataUpdatedHandler => null;

        public DataLinkEventHandler DataRemovedHandler => null;

        public DataLinkEventHandler GVSelectionChangedHandler {
            get { return HandleGVModelSelectionChanged; }
        }

        public DataLinkEventHandler GVDataRemovedHandler {
            get { return HandleGVModelRemoved; }
        }
        #endregion IDataLinkListener Member

        #region IDataLinkEventListener Member
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool DataLinkListeningEnabled {
            get {
                return dataLinkListeningEnabled;
            }
            set {
                dataLinkListeningEnabled = value;
            }
        }


        /// <summary>
        /// Backed by focusLinkListeningEnabled; GVModeBroadcastingEnabled below uses
        /// focusLinkBroadcastingEnabled.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool GVModeLinkListeningEnabled {
            get {
                return focusLinkListeningEnabled;
            }
            set {
                focusLinkListeningEnabled = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool DataLinkBroadcastingEnabled {
            get {
                return dataLinkBroadcastingEnabled;
            }
            set {
                dataLinkBroadcastingEnabled = value;
            }
        }



        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool GVModeBroadcastingEnabled {
            get {
                return focusLinkBroadcastingEnabled;
            }
            set {
                focusLinkBroadcastingEnabled = value;
            }
        }

        #endregion IDataLinkEventListener Member
        #endregion Properties

        /// <summary>
        /// On focus, marks the border active and tints the selection with the highlight colour at
        /// alpha 64.
        /// </summary>
        private void HandleFocusGain(object sender, EventArgs e) {
            GridControl grid = this.ActiveGrid;
            if (grid == null)
                return;
            borderActive = true;
            grid.Refresh();
            grid.AlphaBlendSelectionColor = Color.FromArgb(64, SystemColors.Highlight);
            // In gallery view only one whole row can be selected at a time; in other views any
            // range and extended multi-selection are allowed.
            if (MainForm.Instance != null && MainForm.Instance.ActiveRecognitionFrame != null &&
                MainForm.Instance.ActiveRecognitionFrame.CurrentViewMode == ViewMode.Gallery) {
                grid.AllowSelection = GridSelectionFlags.Row;
                grid.ListBoxSelectionMode= SelectionMode.One;
            } else {
                grid.AllowSelection = GridSelectionFlags.Any;
                grid.ListBoxSelectionMode = SelectionMode.MultiExtended;
            }
            grid.NotifyCancelMode();
        }
    }
}
