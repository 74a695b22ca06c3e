/*
 * Keeps the data grids' row selection in step with a shared data-link selection and builds each
 * grid's right-click menu. A user's row selection in a feature grid is turned into added and
 * deselected sample ids, which go out as a data-link event or, in GV mode, as a GV selection list.
 * Incoming selection events, from other views or from this control, are applied back onto every
 * feature grid's selection ranges while updatingSelection is set, so the grid handlers do not
 * rebroadcast them. The context menu is rebuilt on each right-click from the clicked row and
 * column and the grid source under them. Its handlers change shared flags such as suspendZT,
 * autoAdvance and selectedToTop, or run delete actions through the action controller.
 */
namespace ValbeVio.MainGUI.Views.Imaging {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using System.Windows.Interop;
    using DravoNia.Imaging;
    using DravoNia.Imaging.Codecs;
    using DravoNia.Modeling;
    using DravoNia.Modeling.Documentation;
    using DravoNia.Modeling.Recipe;
    using DravoNia.Utility;
    using Syncfusion.Windows.Forms;
    using Syncfusion.Windows.Forms.Grid;
    using Syncfusion.Windows.Forms.Tools;
    using ValbeVio.MainGUI.DotNetBar;
    using ValbeVio.MainGUI.Interfaces.GalleryViewer;
    using ValbeVio.MainGUI.ObjectSetting;
    using ValbeVio.MainGUI.Properties;
    using ValbeVio.MainGUI.Utility;
    using ValbeVio.MainGUI.Views;
    using BMP = System.Drawing.Bitmap;
    using PW = System.Windows;
    using SVM = DravoNia.Mining;

    public sealed partial class ExpDataViewer : UserControl, IFrameSynced, IGVControl, IGVDataLinkBroadcaster, IGVDataLinkListener {

        /// <summary>
        /// Runs when focus leaves. Turns off the active border flag and tints the active grid's
        /// selection gray so the selection stays visible but looks inactive; does nothing when no
        /// grid is active.
        /// </summary>
        void HandleFocusLoss(object sender, EventArgs e) { // To visualize Selected Groups when the SelectionBar has focus, 2017.8.13, 2017.10.12. (Based on visualizing feature objects selected in the SelectionBar)
            GridControl grid = ActiveGrid;
            if (grid == null) {
                return;
            }

            borderActive = false;
            grid.AlphaBlendSelectionColor = Color.Gray;
            grid.Refresh();
        }

        void HandleSummaryGridSelectionChanged(object sender, GridSelectionChangedEventArgs e) {
            // Ignores changes made while this control is rewriting selections itself, and plain
            // clears, so only user-driven summary selections raise a group selection change.
            if (!updatingSelection && e.Reason != GridSelectionReason.SelectionClear) {
                OnGroupSelectionChanged();
            }
        }

        void HandleFeatureGridSelectionChanged(object sender, GridSelectionChangedEventArgs e) {
            // The grid's Tag holds its index into grids, which locates the source that maps grid
            // rows to sample ids.
            GridControl grid = (GridControl)sender;
            AGridSource info = grids[(int)grid.Tag];
            grid.AllowSelection = GridSelectionFlags.Any;
            // Selections applied by HandleDataSelectionChanged or SendSelectedToTop arrive here
            // with updatingSelection set, so they only repaint and are not broadcast back out.
            if (updatingSelection || e.Reason == GridSelectionReason.SelectionClear) {
                grid.Refresh();
                return;
            }

            bool shift = (Control.ModifierKeys & Keys.Shift) != 0;
            bool ctrl = (Control.ModifierKeys & Keys.Control) != 0;

            // Cache old selection
            var cached = new HashSet<int>(DataLinker.Instance.GetSelectedSamples());
            // With Ctrl held, the baseline for the delta is this grid's own previous selection
            // instead of the global data-link selection, because Ctrl-click adds to or removes
            // from the selection already in the grid.
            if (ctrl) {
                cached = new HashSet<int>(info.Sel);
            }


            // Collect all selected object ids.
            info.Sel.Clear();
            // Rebuilds info.Sel from scratch out of every row range. Only the index of the last
            // Cells range seen under Ctrl is kept, and only that one range is dropped from the
            // grid's selection.
            GridRangeInfoList rl = grid.Selections.Ranges;
            int removeIdx = -1;
            for (int i = 0; i < rl.Count; i++) {
                if (rl[i].RangeType == GridRangeInfoType.Rows) {
                    for (int r = rl[i].Top; r <= rl[i].Bottom; r++) {
                        int id = info.GetId(r);
                        if (id > 0) { // DO NOT ignore this check. SAMPLE Id must exist.
                            info.Sel.Add(id);
                        }
                    }
                } else if (rl[i].RangeType == GridRangeInfoType.Cells && ctrl) {
                    removeIdx = i;
                }
            }
            if (removeIdx != -1) {
                rl.RemoveAt(removeIdx);
            }

            // Compute newly selected objects while making changes to the grid.
            var removed = new HashSet<int>(info.Sel);
            // Despite its name, this set ends up holding the newly added ids, which go out as the
            // first argument of OnDataSelectionChanged. Example: baseline {3,5} and new Sel {5,7}
            // leave {7} here.
            removed.ExceptWith(cached);

            // adjust grids which share object selection
            if (!shift && !ctrl) {
                // Walks only the entries from index 1 up to the next-to-last, matching the other
                // loops over grids. A plain click replaces the selection, so ids selected in the
                // other feature grids join the baseline and are reported as deselected.
                for (int gi = 1; gi < grids.Count - 1; ++gi) {
                    if (grids[gi] == null || grids[gi] == info) {
                        continue;
                    }
                    cached.UnionWith(grids[gi].Sel);
                }
            }

            // After this, cached holds the ids that dropped out of the selection. Continuing the
            // example, {3,5} minus {5,7} leaves {3}, so the event carries added [7] and old [3].
            cached.ExceptWith(info.Sel);
            // Shift extends a range and never deselects, so only additions are reported.
            if (shift) {
                cached.Clear();
            }

            // keep data-linker selection only when any difference exists
            if (removed.Count > 0 || cached.Count > 0) {
                // In GV mode with broadcasting on, the whole current selection is published as a
                // list instead of an added/removed delta.
                if (IsInGVMode && GVModeBroadcastingEnabled) {
                    GVSelectedSamples = info.Sel.ToList();
                    OnFocusSelectionChanged();
                }
                else {
                    OnDataSelectionChanged(removed.ToArray(), cached.ToArray());
                }
            }
        }

        void OnFocusSelectionChanged() {
            if (GVModeBroadcastingEnabled && GVSelectionChanged != null) {
                GVSelectionChanged(this, new DataLinkEventArgs());
            }
        }

        void OnDataSelectionChanged(IList<int> added, IList<int> old) {
            if (dataLinkBroadcastingEnabled && DataSelectionChanged != null) {
                DataSelectionChanged(this, new DataLinkEventArgs2(added, old));
            }
        }

        void OnDataRemoved(int[] ids) {
            // Empty or null id arrays are dropped here, so listeners are only told about actual
            // removals.
            if (dataLinkBroadcastingEnabled && DataRemoved != null && ids != null && ids.Length > 0) {
                DataRemoved(this, new DataLinkEventArgs(ids));
            }
        }

        void HandleGVModelSelectionChanged(object sender, DataLinkEventArgs arg) {
            var gvDataBroadCaster = sender as IGVDataLinkBroadcaster;
            // Reacts only to other GV broadcasters that carry a list, so this control's own
            // broadcasts do not loop back. Incoming GV selections always set selectedToTop, so the
            // matching rows are moved to the top.
            if (GVModeLinkListeningEnabled && gvDataBroadCaster != null && gvDataBroadCaster != this && gvDataBroadCaster.GVSelectedSamples != null) {
                selectedToTop = true;
                GVSelectedSamples = gvDataBroadCaster.GVSelectedSamples;
                selectFocusedObject(); 
            }
            return;
        }

        void HandleGVModelExmaineChanged(object sender, DataLinkEventArgs arg) {
            return;
        }

        /// <summary>
        /// Focusing on the SELECTED object within the whole model independatly (when the animal is changed).
        /// </summary>
        void selectFocusedObject() {
            // Rebuilds every feature grid's selection from the current data-link selection,
            // limited to the ids each grid actually holds.
            for (int ai = 1; ai < grids.Count - 1; ++ai) {
                // Cache old selections
                var cached = new HashSet<int>(DataLinker.Instance.GetSelectedSamples());
                AGridSource info = grids[ai];
                if (info != null) {
                    GridRangeInfoList ranges = info.Grid.Selections.Ranges;
                    ranges.Clear();
                    // Relies on GetRowLookup holding a row for each id in Ids, since lut[id] is
                    // indexed directly for every remaining id.
                    cached.IntersectWith(info.Ids);
                    info.Sel.Clear();

                    if (cached.Count > 0) {
                        Dictionary<int, int> lut = info.GetRowLookup();
                        if (lut != null) {
                            foreach (int id in cached) {
                                info.Sel.Add(id);
                                ranges.Add(GridRangeInfo.Row(lut[id]));
                                // Outside GV mode each matched row is scrolled into view. In GV
                                // mode the rows are instead moved to the top once after all ids
                                // are added.
                                if (!IsInGVMode) {
                                    info.Grid.ScrollCellInView(lut[id], 0);
                                    info.Grid.Refresh();
                                }
                            }
                            if (IsInGVMode)
                                SendSelectedToTop();
                        }
                    }
                }
            }
        }

        void HandleDataSelectionChanged(object sender, DataLinkEventArgs2 e) {
            GridControl activeGrid = ActiveGrid;
            // When this control raised the event, the stats preview is refreshed and the active
            // grid's scroll position saved. When another view raised it, the active grid's cell
            // editing is ended. When another view raised it and no grid is active, nothing more
            // happens.
            if (this == sender) {
                UpdateStatsPreview();
                if (activeGrid != null) {
                    SaveScroll(ActiveGrid, true);
                }
            } else if (activeGrid != null) {
                activeGrid.CurrentCell.Deactivate(true);
            } else {
                return;
            }

            if(!dataLinkListeningEnabled) return;

            // Keeps the grid selection handlers from rebroadcasting the range edits below; it is
            // cleared again after the loop.
            updatingSelection = true;
            GridRangeInfoList rl = null;
            List<int> idxList = null;
            List<GridRangeInfo> newRanges = null;
            for (int ai = 1; ai < grids.Count - 1; ++ai) {
                AGridSource info = grids[ai];
                if (info != null) {
                    GridControl grid = info.Grid;
                    // The grid the user just clicked already shows the change, so it is left
                    // untouched when the event came from this control.
                    if (this == sender && grid == activeGrid) {
                        continue;
                    }

                    using (var gridScope = new GridUpdateScope(grid)) {
                        // Column selections are cleared first so the row ranges below are the only
                        // selection left in the grid.
                        foreach (var range in grid.Selections.GetSelectedCols()) {
                            grid.Selections.SelectRange(range, false);
                        }

                        rl = grid.Selections.Ranges;

                        // add to selection
                        if (e.AddedDataIDs.Count > 0) {
                            // Only ids that belong to this grid are selected, each as a one-row
                            // range located through the row lookup.
                            var hashSet = new HashSet<int>(e.AddedDataIDs);
                            hashSet.IntersectWith(info.Ids);
                            if (hashSet.Count > 0) {
                                Dictionary<int, int> lut = info.GetRowLookup();
                                if (lut != null) {
                                    foreach (int id in hashSet) {
                                        rl.Add(GridRangeInfo.Row(lut[id]));
                                        info.Sel.Add(id);
                                    }
                                }
                            }
                        }

                        // remove from selection
                        if (e.RemovedDataIDs.Count > 0 && rl.Count > 0) {
                            var hashSet = new HashSet<int>(e.RemovedDataIDs);
                            hashSet.IntersectWith(info.Sel);
                            info.Sel.ExceptWith(hashSet);
                            if (hashSet.Count > 0) {
                                if (idxList == null) {
                                    idxList = new List<int>();
                                } else {
                                    idxList.Clear();
                                }
                                if (newRanges == null) {
                                    newRanges = new List<GridRangeInfo>();
                                } else {
                                    newRanges.Clear();
                                }
                                // Single-row ranges holding a removed id are dropped whole.
                                // Multi-row ranges are split around removed rows. Example: range
                                // 4..8 with a removed id at row 6 is dropped and replaced by 4..5
                                // and 7..8; with the removed row at 8 only 4..7 remains.
                                for (int i = 0; i < rl.Count; i++) {
                                    GridRangeInfo r = rl[i];
                                    if (r.Top == r.Bottom) { // single row
                                        if (hashSet.Contains(info.GetId(r.Top))) {
                                            idxList.Add(i);
                                        }
                                    } else {
                                        int top = r.Top;
                                        for (int r1 = top; r1 <= r.Bottom; r1++) {
                                            if (hashSet.Contains(info.GetId(r1))) {
                                                if (r1 > top) {
                                                    newRanges.Add(GridRangeInfo.Rows(top, r1 - 1));
                                                }
                                                top = r1 + 1;
                                            }
                                        }
                                        // top only moves when a removed row was found inside the
                                        // range, so untouched ranges stay as they are.
                                        if (top != r.Top) {
                                            idxList.Add(i);
                                            if (top <= r.Bottom) {
                                                newRanges.Add(GridRangeInfo.Rows(top, r.Bottom));
                                            }
                                        }
                                    }
                                }
                                // Indices are removed from the highest down so earlier indices
                                // stay valid while the list shrinks; the split pieces are appended
                                // afterwards.
                                idxList.Sort();
                                for (int i = idxList.Count - 1; i >= 0; --i) {
                                    rl.RemoveAt(idxList[i]);
                                }
                                rl.AddRange(newRanges.ToArray());
                            }
                        }
                    }
                }
            }
            updatingSelection = false;
            rl = activeGrid?.Selections.Ranges;
            // For selections that came from another view, the active grid either moves the
            // selected rows to the top or scrolls to the start of its last selected range.
            if (sender != this && rl.Count > 0) {
                if (selectedToTop) {
                    SendSelectedToTop(); 
                }
                else {
                    ScrollToRow(activeGrid, rl[rl.Count - 1].Top);
                }
            }
            if (this != sender) {
                FormsUtil.Refresh(activeGrid);
            }
            var window = FindForm() as RecognitionFrame;
            if (window != null && window.Gallery != null) {
                // With auto advance on, the first added id, when it is a trajectory head, moves
                // the window's time point to its first detected event.
                if (autoAdvance) { 
                    int[] selIDs = e.AddedDataIDs.ToArray();
                    if (selIDs != null && selIDs.Length > 0) {
                        Feature objCur = DataManager.Instance.GetObject(selIDs[0]) as Feature;
                        if (objCur != null && objCur.IsTrajectoryHead) {
                            int TU = 0;
                            double[] eventArray = DataManager.Instance.GetSeries("Event Detected", objCur);
                            // A null or empty series falls back to the head's own T.
                            if (eventArray != null && eventArray.Length > 0) {
                                int idxEvent = -1;
                                for (int i = 0; i < eventArray.Length; ++i) {
                                    if (eventArray[i] > 0) {
                                        idxEvent = i;
                                        break;
                                    }
                                }
                                // Uses the first index whose event value is positive. Example:
                                // head T 10 and series [0, 0, 1, 1] give TU 12; a series with no
                                // positive value keeps T 10.
                                TU = idxEvent >= 0 ? objCur.T + idxEvent : objCur.T;
                            }
                            else {
                                TU = objCur.T;
                            }
                            // Setting T only when it differs avoids an extra frame change when the
                            // window is already there.
                            if (TU != window.T)
                                window.T = TU;
                        }
                    }
                }
                window.Gallery.Refresh();
            }
        }

        bool SendSelectedToTop() {
            AGridSource info = ActiveInfo;
            // Needs the flag on, an active feature grid other than the summary grid, and at least
            // one selected row; otherwise it returns false and leaves the grid as it is.
            if(selectedToTop == false || info == null || info.Grid == null || info.Grid == summaryGrid || info.Sel.Count == 0) return false;
            GridControl grid = info.Grid;
            // Reapplies the stored sort for this grid first, so the selected rows are moved to the
            // top of the sorted order.
            if (sorting.TryGetValue(info.Name, out SortColumns sort)) {
                info.Sort(sort);
            }
            info.SendSelectedToTop();
            using (var gridScope = new GridUpdateScope(grid)) {
                // The range rewrite is wrapped in updatingSelection so it is not broadcast as a
                // user change.
                updatingSelection = true;
                GridRangeInfoList rl = grid.Selections.Ranges;
                rl.Clear();
                // After SendSelectedToTop the selected rows sit right under the header rows.
                // Example: three selected ids give rows 2 to 4.
                rl.Add(GridRangeInfo.Rows(2, info.Sel.Count + 1)); // first row: CheckBox,  second row: ID.
                updatingSelection = false;
            }
            ScrollToRow(grid, 2);
            return true;
        }

        static GridRangeInfoList GetSelectedRows(GridControl grid) {
            return grid.Selections.GetSelectedRows(false, false);
        }

        static bool IsMultiRow(GridRangeInfoList rl) {
            // True for several ranges, or for one range spanning more than one row; a single
            // one-row range is false.
            return rl.Count > 1 || (rl.Count == 1 && rl[0].Height > 1);
        }

        void UpdateStatsButton() {
            TabBarPage page = tabControl.ActivePage;
            // The stats toggle is hidden on the summary page and whenever more than one pane is
            // shown, and the left status text is cleared.
            if (page == summaryPage || PaneCount > 1) {
                toggleStatsButton.Visible = false;
                MainForm.Instance.LeftStatusPanelText = "";
                return;
            }
            if (page != null) {
                if (ActiveGrid == null) {
                    return;
                }
                AGridSource info = grids[(int)ActiveGrid.Tag];
                // The toggle appears only when the active grid holds more than one id.
                toggleStatsButton.Visible = info != null && info.Ids != null && info.Ids.Count > 1;
            }
        }

        private void clearDataButton_Click(object sender, EventArgs e) {
            // Removes every sample id of each field's objects, then the field's own sample, and
            // reconfigures once at the end.
            Proc<int> func = delegate (int id) {
                DataManager.Instance.Remove(id);
            };
            for (int i = 0; i < fovs.Count; ++i) {
                int[] ids = DataManager.Instance.GetSampleIDs(fovs[i].Objects);
                for (int k = 0; k < ids.Length; ++k) {
                    func(ids[k]);
                }
                func(DataManager.Instance.GetSampleID(fovs[i])); // remove Field object also
            }
            Reconfigure();
        }

        private void toggleStatsButton_CheckedChanged(object sender, EventArgs e) {
            foreach (AGridSource info in grids) {
                // Only grids with exactly three child controls and more than one id are changed;
                // their second and third child controls follow the toggle state and the grid is
                // laid out again.
                if (info != null && info.Ids != null && info.Ids.Count > 1 && info.Grid.Controls.Count == 3) {
                    info.Grid.Controls[1].Visible = toggleStatsButton.Checked;
                    info.Grid.Controls[2].Visible = toggleStatsButton.Checked;
                    LayoutGrid(info.Grid);
                }
            }
            Refresh();
        }

        private void exportAllButton_Click(object sender, EventArgs e) {
            ToolBarAndMenuManager.Instance.Click("FilePrintToExcel", false);
        }

        void ShowContextMenu(GridControl grid, Point location) {
            AGridSource info = grids[(int)grid.Tag];

            // Globally clear gridMenu items and only shown when the context menu is invoked. (Inspired by ShowContextMenu() to manage all the menu commands.)
            if (gridMenu == null) {
                gridMenu = new ContextMenuStrip();
                gridMenu.AutoClose = true;
            }
            else {
                if (gridMenu.Visible) {
                    return;
                }
                gridMenu.Items.Clear();
            }
            
            ToolStripMenuItem deleteSelected;

            // context menu for deleting Feature objects - DNAS-27
            if (info.Group is Field) {
                deleteSelected = new ToolStripMenuItem("Delete selected objects", Resources.deleteSelection, this.HandleMenuDeleteSelected);
                // Disable the context menu item
                string message = DeleteSelectedCheck((Field)info.Group);
                if (message != null) {
                    deleteSelected.Enabled = false;
                    deleteSelected.ToolTipText = message;
                }

                gridMenu.Items.Add(deleteSelected);
            }

            // single line header
            gridMenu.Items.Add(new ToolStripMenuItem("Single Line Header", Resources.OneLineHeader, HandleMenuSingleLineHeader) { Checked = IsSingleLineHeader });

            // Template items only appear for ROI grid sources when a measure column is clicked.
            // Column 2 maps to ObjMeasures[0], column 3 to ObjMeasures[1], and so on.
            if((info is RoiGridSource) && MathUtil.Between(ClickedCol, 2, info.ColCount)) {
                string activeName = ObjMeasures[ClickedCol - 2]; // 2 is the CheckBox and "ID" column.
                if (DataManager.Instance.IsClassificationMeasure(activeName)) {
                    Field[] selectedFovs = ArrayUtil.GetElementsOfType<Field>(SelectedGroups);
                    if (!ArrayUtil.IsNullOrEmpty(selectedFovs)) {
                        var fov = selectedFovs[0];

                        // edit existing labeltemplate
                        var appliedLabelTemplates = fov.Tags["Applied Label Templates"] as Hashtable;
                        // Template items are offered only when the first selected field already
                        // has a label template applied for this measure. Each item's Tag carries
                        // the measure name for HandleMenuTemplateAction.
                        if (appliedLabelTemplates != null && appliedLabelTemplates[activeName] is LabelTemplateEx) {
                            ToolStripItem editTemplateMenu = gridMenu.Items.Add("Edit template", null, HandleMenuTemplateAction);
                            editTemplateMenu.Tag = activeName;

                            ToolStripItem editTemplate = gridMenu.Items.Add("Apply template", null, HandleMenuTemplateAction);
                            editTemplate.Tag = activeName;
                        }
                    }
                }
            }

            if (guide != null) {
                ToolStripMenuItem ztLock = new ToolStripMenuItem("Hold ZT", Resources.dv_padlock, HandleMenuZTSuspend);
                ztLock.Checked = suspendZT;
                gridMenu.Items.Add(ztLock);

                ToolStripMenuItem ztUpdate = new ToolStripMenuItem("Update ZT", Resources.dv_jump, HandleMenuZTUpdate);
                // Update ZT is disabled when the grid's t and z already match the guide, or when
                // the guide scans along T or Z.
                if ((t == guide.T && z == guide.Z) || (guide.ScanDim & (FrameDims.T | FrameDims.Z)) != 0) { // DNAS-1050
                    ztUpdate.Enabled = false;
                }

                gridMenu.Items.Add(ztUpdate);
            }

            // Auto Advance is offered only when a row below row 1 was clicked.
            if (ClickedRow > 1) {
                ToolStripMenuItem autoAdvanceEnable = new ToolStripMenuItem("Auto Advance", Resources.dv_autoAdvance, HandleAutoAdvance);
                autoAdvanceEnable.Checked = autoAdvance;
                gridMenu.Items.Add(autoAdvanceEnable);
            }

            if (MathUtil.Between(ClickedRow, 2, info.RowCount) && MathUtil.Between(ClickedCol, 2, info.ColCount)) {
                string type = grid[1, ClickedCol].Text;
                // Value editing is offered only for columns whose text in row 1 marks them as
                // editable, and only for clicked cells inside the data area.
                if (type.Contains("(Editable)")) {
                    gridMenu.Items.Add(
                        "Edit Value",
                        Resources.dv_edit,
                        (object sender, EventArgs e) => { EditValue(info, ClickedCol, ClickedRow); });
                }
            }

            //Creating menu option to delete an entire column of data if the table permits editing
            if (ClickedRow == 1 && ClickedCol > 1 && info.GetActionDeleteColumn(ClickedCol) != null) {
                gridMenu.Items.Add(new ToolStripMenuItem("Delete entire column", Resources.deleteSelection, this.HandleMenuDeleteColumn));
            }

            // Shown edited menustrip 2024Jan
            gridMenu.Show(grid, location);
            
        }

        void HandleMenuTemplateAction(object sender, EventArgs e) {
            var selectedMenu = (ToolStripMenuItem)sender;
            // The Tag set in ShowContextMenu is the measure name. The template itself is then
            // looked up in the first selected field's applied templates, and without one the
            // handler returns.
            string measure = selectedMenu.Tag.ToString();
            LabelTemplateEx template = selectedMenu.Tag as LabelTemplateEx;

            // get template associated with the clicked field only. Due to the future possiblity opening multiple templates, this information should be cached not to make templatefield contexts mismatched.
            Field[] selectedFovs = ArrayUtil.GetElementsOfType<Field>(SelectedGroups);
            if (!ArrayUtil.IsNullOrEmpty(selectedFovs)) {
                var fov = selectedFovs[0];
                var appliedLabelTemplates = fov.Tags["Applied Label Templates"] as Hashtable;
                if (appliedLabelTemplates != null && appliedLabelTemplates[measure] is LabelTemplateEx) {
                    template = appliedLabelTemplates[measure] as LabelTemplateEx;
                }
            }

            if (template == null) {
                return;
            }

            var recogWindow = FindForm() as RecognitionFrame;
            if (recogWindow == null) {
                return;
            }

            // Remembered so HandleTemplateSaved later knows which measure's template to update.
            activeTemplateMeasure = measure;
            if (selectedMenu.Text == "Edit template") {
                var temp = recogWindow.ShowLabelManagerControl(template);
                temp.ShowMode = MiningLabelMgr.ShowMode_e.EDIT;
                // Detach then attach so the handler is subscribed once, even if the same label
                // manager control is returned again.
                temp.TemplateSaved -= HandleTemplateSaved;
                temp.TemplateSaved += HandleTemplateSaved;
            }
            else {
                //DNAS-1726 crash when unhandled exception is thrown
                if (!ArrayUtil.IsNullOrEmpty(selectedFovs)) {
                    recogWindow.BeginUpdate();
                    // EndUpdate sits in finally so the window leaves update mode even when
                    // applying the template throws.
                    try {
                        var temp = recogWindow.ShowLabelManagerControl(template);
                        temp.ShowMode = MiningLabelMgr.ShowMode_e.READONLY;
                        foreach (var fov in selectedFovs) {
                            // Fields without a trajectory list for the active channel and mask are
                            // skipped; every trajectory found gets the template tag.
                            var trajs = ImagingUtility.GetChannelMaskTagObject(fov, recogWindow.Viewer.ActiveChannelIndex, recogWindow.Viewer.ActiveMaskIndex, "Trajectories") as List<Feature>;
                            if (trajs == null) {
                                continue;
                            }
                            foreach (var traj in trajs) {
                                traj.Tags["Label Template"] = template;

                            }
                        }

                        // The grids are refilled and the window's objects reinitialized so the
                        // newly tagged trajectories show up.
                        Refill();
                        recogWindow.InitObjects();
                    }
                    finally {
                        recogWindow.EndUpdate(true);
                    }

                }
                
            }
        }

        void HandleTemplateSaved(object sender, EventArgs e) {
            var selectedFovs = ArrayUtil.GetElementsOfType<Field>(SelectedGroups);
            if (ArrayUtil.IsNullOrEmpty(selectedFovs)) {
                return;
            }

            var templateForm = sender as MiningLabelMgr;
            if (templateForm == null || templateForm.Template == null) {
                return;
            }

            // save labels to the corresponding fields
            var recogWindow = FindForm() as RecognitionFrame;
            if (recogWindow == null) {
                return;
            }

            recogWindow.BeginUpdate();
            try {
                // Copies the saved labels into each selected field's template for the measure
                // chosen when editing began; fields with no such template are left alone.
                string measureToApply = activeTemplateMeasure;
                foreach (var fov in selectedFovs) {
                    var appliedLabelTemplates = fov.Tags["Applied Label Templates"] as Hashtable;
                    if (appliedLabelTemplates != null && appliedLabelTemplates[measureToApply] is LabelTemplateEx) {
                        var template = appliedLabelTemplates[measureToApply] as LabelTemplateEx;
                        template.SetLabelsFrom(templateForm.Template);
                    }
                }
                Refill();
            }
            finally {
                recogWindow.EndUpdate(true);
            }
        }

        void HandleMenuSendSelectedToTop(object sender, EventArgs e) {
            var menu = (ToolStripMenuItem)sender;
            // The menu check state and the flag are flipped together; turning the flag off makes
            // SendSelectedToTop return without moving rows.
            selectedToTop = menu.Checked = !menu.Checked;
            SendSelectedToTop();
        }

        void HandleMenuSingleLineHeader(object sender, EventArgs e) {
            var menu = (ToolStripMenuItem)sender;
            IsSingleLineHeader = menu.Checked = !menu.Checked;
        }

        void HandleMenuDeleteColumn(object sender, EventArgs e) {
            // Uses the active grid's source and the column recorded at right-click; the delete
            // runs through the action controller.
            AGridSource info = grids[(int)ActiveGrid.Tag];
            ApplicationStateModel.ActionController.DoAction(info.GetActionDeleteColumn(ClickedCol));
            return;
        }

        void HandleMenuDeleteSelected(object sender, EventArgs e) {
            AGridSource info = grids[(int)ActiveGrid.Tag];
            Field fov = info.Group as Field;
            DeleteSelected(fov);
            // After deletion, the Others tree view selection is cleared so the deleted objects are
            // no longer listed as selected.
            MainForm.Instance.SVCellObjectExplorer.OthersTreeView.clearAllSelection();
        }

        static string DeleteSelectedCheck(Field field) {
            // Works on the objects selected in the Others tree view, each of which is cast to
            // Feature. Any trajectory head blocks deletion; an empty selection returns its own
            // message; otherwise the result is null.
            var objs = MainForm.Instance.SVCellObjectExplorer.OthersTreeView.SelectedObjects;

            foreach (var obj in objs) {
                var f = (Feature)obj;
                if (f.Type == FeatureType.TrajectoryHead)
                    return "Trajectory objects may not be deleted"; // checks for trajectories, checking if type is TrajectoryHead
            }
            return objs.Length == 0 ? "No objects selected" : null; // checks for no selection of objects
        }

        // Delete objects selected from the Others tree view.
        public void DeleteSelected(Field fov) {
            // The same check that disabled the menu item is run again here, so direct callers also
            // get the error message.
            string message = DeleteSelectedCheck(fov); // checks if objects can be deleted
            if(message != null){
                MainForm.ShowMessageBox(message, "", MessageBoxButtons.OK, MessageBoxIcon.Error); // shows error message
                return;
            }

            ApplicationStateModel.ActionController.DoAction(new DeleteSelectedAction(this, fov)); // runs action to delete selected
            return;

        }

        void HandleMenuZTSuspend(object sender, EventArgs e) {
            var menu = (ToolStripMenuItem)sender;
            // The flag follows the menu check. Grids turn light gray while ZT is held so it is
            // visible that they no longer follow the frame.
            suspendZT = menu.Checked = !menu.Checked;

            // Toggle visibility of grid status bars to visualize when to update ZT manually.
            SetGridsBackColor(suspendZT ? Color.LightGray : Color.White);

            Sync(FrameDims.ZT, SeekContext.Normal); // normal acquisition or current TB
        }

        void HandleAutoAdvance(object sender, EventArgs e) {
            var menu = (ToolStripMenuItem)sender;
            // The grid color still follows suspendZT here, because only the hold changes the tint.
            autoAdvance = menu.Checked = !menu.Checked;
            SetGridsBackColor(suspendZT ? Color.LightGray : Color.White);

            Sync(FrameDims.ZT, SeekContext.Normal);
        }

        void HandleMenuZTUpdate(object sender, EventArgs e) {
            // Does nothing unless ZT is held and a guide exists.
            if (suspendZT == false || guide == null) {
                return;
            }
            SetZTCore(guide.Z, guide.T);
            // The hold is lifted only around Sync and set back afterwards, so the grids keep the
            // gray tint and remain held after the one-time update.
            suspendZT = false;
            Sync(FrameDims.ZT, SeekContext.Normal);
            SetGridsBackColor(Color.LightGray);

            suspendZT = true;  // NOTE insufficient sync condition (DNAS-1050)
        }
        
    }
}
