/*
 * Holds the partition teaching settings: a three-button tool strip for picking the pointer, cut or
 * keep tool, threshold and cell-size inputs, and a grid of drawn regions with their weights.
 * Changes to the threshold or either cell-size bound are passed on as SeedParametersChanged, and a
 * newly checked tool button is passed on as ToolButtonSelected. The grid is bound to a BindingList
 * of wrappers around RegionDrawing objects. InitializeRegions loads those wrappers from the fields
 * and the saved teaching weights, then subscribes to the active RegionTool so later region adds,
 * removes and undo/redo reach the list. Row selection is mirrored both ways between the grid and
 * the tool, and each direction detaches the other direction's handler while it writes, so the two
 * events do not keep triggering each other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

using ValbeVio.SVRecognition.SoftMatching;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Views.Imaging;
using DravoNia.Imaging;
using DravoNia.Utility;
using ValbeVio.SVRecognition.SoftFitting;
using System.Drawing.Drawing2D;

namespace ValbeVio.SVRecognition.Partition
{
    public class PartitionControlPanel : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Converts the region drawing obtained from the optimization settings panel and color codes it
        /// </summary>
        private class RegionDataConverter
        {
            /// <summary>
            /// The wrapped drawing itself, not a copy, so Weight and ChangeSelected change what the
            /// viewer draws; Weight is the only public instance property, so it is the value the
            /// grid shows and edits for each row.
            /// </summary>
            private RegionDrawing region;

            /// <summary>
            /// A RegionDataConverter constructor. Converts the drawing object into a region data object, with the specified weight.
            /// </summary>
            /// <param name="reg">The drawing section to be controlled</param>
            /// <param name="weight">The assigned value of intensity of the region</param>
            public RegionDataConverter(RegionDrawing reg, float weight)
            {
                region = reg;
                // Overwrites any RegionWeight the drawing already carried with the supplied
                // weight.
                region.RegionWeight = weight;
            }

            /// <summary>
            /// Gets and sets the weight of the region, the value of intensity that needs to be assigned.
            /// </summary>
            public float Weight
            {
                // Retrieves the associated RegionDrawing's RegionWeight
                get
                {
                    return region.RegionWeight;
                }
                // Sets the associated RegionDrawing's RegionWeight
                set
                {
                    region.RegionWeight = value;
                }
            }

            /// <summary>
            /// A function that retrieves the RegionDrawing associated with this RegionDataConverter object. Readonly.
            /// </summary>
            /// <returns>Returns the associated RegionDrawing object</returns>
            public RegionDrawing GetRegion() { return region;  }



            /// <summary>
            /// Changes the region selection highlighting and links selection to the DataGridView
            /// </summary>
            /// <param name="selected">Region selected or not</param>
            public void ChangeSelected(bool selected)
            {
                // The drawing's own highlight flag is set before any early return, so it changes
                // even when there is no frame or tool; deselecting does not take the region out of
                // the tool's selection.
                region.Selected = selected;
                // If the region was deselected, do not add it to the selection in the tools panel
                if (!selected)
                    return;

                RecognitionFrame RecogFrame = MainForm.Instance.ActiveRecognitionFrame;
                if (RecogFrame == null)
                    return;
                // A direct cast, so a non-null active tool that is not a RegionTool throws
                // InvalidCastException; the null check only covers a frame with no active tool.
                RegionTool rtm = ((RegionTool)RecogFrame.Viewer.ActiveTool);
                if (rtm == null)
                    return;
                rtm.Actions.AddSelection(this.region);
            }

            /// <summary>
            /// Changes the region weight indicator and alters the color and associated weight of the region
            /// </summary>
            /// <param name="button">The button with the keep and cut text</param>
            /// <param name="viewer">The viewer</param>
            public void regionType_Click(DataGridViewButtonCell button, FieldViewer viewer)
            {
                // Change Color
                if ((SoftMatchingRegionType)region.Tag == SoftMatchingRegionType.Want)
                {
                    // A region tagged Want becomes DontWant; any other tag becomes Want, so
                    // repeated clicks alternate between the two.
                    region.Tag = SoftMatchingRegionType.DontWant;
                }
                else
                {
                    region.Tag = SoftMatchingRegionType.Want;
                }
                // Set based on new color
                region.DashColor = RegionColors[(int)((SoftMatchingRegionType)region.Tag)];
                // RegionColors is indexed by the integer value of the new tag, so that value must
                // stay inside the four-entry array; the fill is reset to white so only the dashed
                // outline shows the type.
                region.Color = unassignedColor;

                // The mask tab strip is updated before Refresh so the repaint already uses the new
                // tag and colors.
                viewer.UpdateMaskTabStrip();
                viewer.Refresh();

                // Change button text
                button.Value = (SoftMatchingRegionType)region.Tag == SoftMatchingRegionType.Want ? "Keep" : "Cut";
            }


            // Color for each region type
            private static readonly Color unassignedColor = Color.White;
            private static readonly Color[] multiColors = new Color[] { Color.Black, Color.Blue, Color.White, Color.BlueViolet };
            private static readonly Color wantColor = Color.Lime;
            private static readonly Color dontwantColor = Color.Red;
            private static readonly Color backgroundColor = Color.Yellow;
            /// <summary>
            /// Ordered to match the integer values of SoftMatchingRegionType as used by
            /// regionType_Click; the field is public, static and not readonly, so every instance
            /// shares one array.
            /// </summary>
            public static Color[] RegionColors = new Color[] { unassignedColor, dontwantColor, backgroundColor, wantColor };
        }

        /// <summary>
        /// Raised with null event args each time a tool button becomes checked, including when
        /// SelectedTool is set from code.
        /// </summary>
        public event EventHandler ToolButtonSelected;
        /// <summary>
        /// Raised for a threshold change and for a change to either end of the cell size range.
        /// </summary>
        public event EventHandler SeedParametersChanged;

        /// <summary>
        /// Called when the preview seed settings were changed
        /// </summary>
        public virtual void OnSeedParametersChanged()
        {
            // Skips raising when no handler is attached.
            if (SeedParametersChanged != null)
                SeedParametersChanged(this, new EventArgs());
        }

        private void thresholdInput_ValueChanged(object sender, EventArgs e)
        {
            OnSeedParametersChanged();
        }

        private void cellSizeInput_UpperValueChanged(object sender, EventArgs e)
        {
            OnSeedParametersChanged();
        }

        private void cellSizeInput_LowerValueChanged(object sender, EventArgs e)
        {
            OnSeedParametersChanged();
        }

        /// <summary>
        /// Called when the tool is clicked
        /// </summary>
        private void toolButton_CheckedChanged(object sender, EventArgs e)
        {
            // Only a button turning checked raises the event; the buttons unchecked beside it also
            // raise CheckedChanged but are ignored here, so one tool change gives one
            // ToolButtonSelected.
            ToolStripButton tsb = sender as ToolStripButton;
            if (tsb != null && tsb.Checked)
            {
                if (ToolButtonSelected != null) ToolButtonSelected(this, null);
            }
        }

        /// <summary>
        /// Makes the CheckOnClick buttons act as a radio group: this handler sees the clicked
        /// button's Checked value from before the click toggles it. An unchecked button clears the
        /// others and is then toggled on; a button that is already checked is cleared here so the
        /// toggle turns it back on and one button stays pressed.
        /// </summary>
        private void toolStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            ToolStripButton tsb = e.ClickedItem as ToolStripButton;
            // Every item in toolStrip1 is a ToolStripButton, so the cast result is used without a
            // null check.
            if (tsb.CheckOnClick == true)
            {
                if (tsb.Checked == false)
                {
                    foreach(ToolStripItem item in toolStrip1.Items)
                    {
                        ToolStripButton tsb2 = item as ToolStripButton;
                        if(tsb2 != null && tsb2.CheckOnClick && tsb2 != e.ClickedItem)
                        {
                            tsb2.Checked = false;
                        }
                    }
                }
                else
                {
                    tsb.Checked = false;
                }
            }
        }

        /// <summary>
        /// The getter checks pointer, then cut, then keep, and falls back to Pointer when none is
        /// checked; the setter unchecks the other two buttons before checking the target, so when
        /// toolButton_CheckedChanged fires for the target, only that button is checked.
        /// </summary>
        public ToolType SelectedTool
        {
            get{
                if (pointerButton.Checked)
                    return ToolType.Pointer;
                else if (cutRegionButton.Checked)
                    return ToolType.CutRegion;
                else if (keepRegionButton.Checked)
                    return ToolType.KeepRegion;
                else
                    return ToolType.Pointer;
            }
            set
            {
                switch (value)
                {
                    case (ToolType.Pointer):
                        cutRegionButton.Checked = false;
                        keepRegionButton.Checked = false;
                        pointerButton.Checked = true;
                        break;
                    case (ToolType.CutRegion):
                        pointerButton.Checked = false;
                        keepRegionButton.Checked = false;
                        cutRegionButton.Checked = true;
                        break;
                    case (ToolType.KeepRegion):
                        pointerButton.Checked = false;
                        cutRegionButton.Checked = false;
                        keepRegionButton.Checked = true;
                        break;
                    // Any value outside the three tools is treated the same as Pointer.
                    default:
                        cutRegionButton.Checked = false;
                        keepRegionButton.Checked = false;
                        pointerButton.Checked = true;
                        break;
                }
            }
        }

        #region Polygon Region Settings

        /// <summary>
        /// Prepares the region panel with the region drawings and registers the region tool event handler
        /// </summary>
        /// <param name="activeFovs">The list of the fields we are editing from, in order.</param>
        /// <param name="samples">The list of teaching samples to initialize weights from.</param>
        public void InitializeRegions(List<Field> activeFovs, List<SoftFittingTeachingSample> samples)
        {
            // Must run before SetRegionData, because each row added there fires
            // polyControlDataView_RowsAdded, which reads buttonColIndex to place the Keep/Cut
            // label.
            buttonColIndex = FindButtonCol();
            SetRegionData(activeFovs, samples);
            
            RecognitionFrame RecogFrame = MainForm.Instance.ActiveRecognitionFrame;
            // Without a frame the method returns after loading the rows, leaving no collection
            // handler attached and settingUp still true.
            if (RecogFrame == null)
                return;
            RegionToolActions rtm = ((RegionTool)RecogFrame.Viewer.ActiveTool).Actions;
            rtm.RegionCollectionChanged += new RegionCommitHandler(CommitUndoRedo);
            // Kept so Dispose can detach from the same actions object it subscribed to, even if
            // the viewer's active tool changes later.
            regionActions = rtm;
            settingUp = false;
        }

        /// <summary>
        /// The column index of the last button column
        /// </summary>
        public int FindButtonCol()
        {
            // Returns the index of the first button column found in column order; with the single
            // added button column that is the Type column.
            foreach (DataGridViewColumn col in polyControlDataView.Columns)
            {
                if (col is DataGridViewButtonColumn)
                    return col.Index;
            }

            // -1 means the grid has no button column.
            return -1;
        }


        /// <summary>
        /// Initializes the regions based currently on a specified set of fields using the current team parameters and initialize them from those parameters
        /// </summary>
        /// <param name="activeFovs">The sample fields we are loading regions from.</param>
        /// <param name="samples">The teaching samples that we are loading weights from.</param>
        private void SetRegionData(List<Field> activeFovs, List<SoftFittingTeachingSample> samples)
        {
            // fieldIndex pairs each field with the sample at the same position, so samples must
            // hold at least as many entries as activeFovs and in the same order.
            for (int fieldIndex = 0; fieldIndex < activeFovs.Count; fieldIndex++)
            {
                Field field = activeFovs[fieldIndex];

                // Copy the field back to keep regions but delete MainField to update controls
                ImagingUtility.CopySingleChannelAndMask(field, 0, 0, 0, 0, false);

                // Regions are read only after the field was copied back above, so they reflect
                // that copy.
                ArrayList AllRegions = ImagingUtility.GetAllRegions(field);

                // Keep only the region drawings
                RegionDrawing[] fieldRegions = ArrayUtil.GetElementsOfType<RegionDrawing>(AllRegions.ToArray());
                // Keep and cut weights are kept in separate arrays, so each type needs its own
                // counter. They are used in the order the regions appear: for Want, DontWant, Want
                // the weights are SavedKeepWeights[0], SavedCutWeights[0], SavedKeepWeights[1]. A
                // region with any other tag gets no row and uses no weight.
                int currCutCounter = 0;
                int currKeepCounter = 0;

                // Loop through each region
                foreach (RegionDrawing region in fieldRegions)
                {
                    // Keep region with initial weight
                    if((SoftMatchingRegionType)region.Tag == SoftMatchingRegionType.Want)
                    {
                        // Adding to the bound list creates a grid row at once, which fires
                        // polyControlDataView_RowsAdded for it.
                        polygonRegions.Add(new RegionDataConverter(region, samples[fieldIndex].SavedKeepWeights[currKeepCounter++]));
                    }
                    // Cut region with initial weight
                    else if((SoftMatchingRegionType)region.Tag == SoftMatchingRegionType.DontWant)
                    {
                        polygonRegions.Add(new RegionDataConverter(region, samples[fieldIndex].SavedCutWeights[currCutCounter++]));
                    }
                }
            }
        }

        /// <summary>
        /// Adds the drawing object as a region data object into the list of region drawings
        /// </summary>
        /// <param name="region">New region drawing</param>
        public void AddRegionData(RegionDrawing region)
        {
            // A region added through the tool starts at weight 1.0, replacing whatever
            // RegionWeight the drawing already had.
            if (polygonRegions != null)
                polygonRegions.Add(new RegionDataConverter(region, 1.0f));
        }

        /// <summary>
        /// Removes the drawing object from the list of region drawings
        /// </summary>
        /// <param name="region">The region drawing that is to be removed</param>
        private void RemoveRegionData(RegionDrawing region)
        {
            // Get Drawing object then remove the row that corresponds to it
            for (int i = 0; i < polygonRegions.Count; i++)
            {
                // Compare pointer addresses. Equality success
                if ((RegionDrawing)polygonRegions[i].GetRegion() == (RegionDrawing)region)
                {
                    // Only the first wrapper for the drawing is removed; returning at once also
                    // avoids reading indexes that shifted after RemoveAt.
                    polygonRegions.RemoveAt(i);
                    return;
                }
            }
        }


        /// <summary>
        /// Only text box columns, which include the bound Weight column, are reset to the value
        /// saved in CellBeginEdit; a data error in any other column, such as the Type button
        /// column, is thrown again as a general Exception.
        /// </summary>
        private void polyControlDataView_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Reset the value to the pre-edit value
            if (polyControlDataView.Columns[e.ColumnIndex] as DataGridViewTextBoxColumn is DataGridViewTextBoxColumn)
                polyControlDataView[e.ColumnIndex, e.RowIndex].Value = this.editValue;
            else
                throw new Exception("A Data input error has occured in the datagrid view.");

        }


        /// <summary>
        /// Unboxes the cell value as float, which holds for the bound float Weight column; a null
        /// or non-float value would throw here.
        /// </summary>
        private void polyControlDataView_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            // Store pre-edited value
            if (polyControlDataView.Columns[e.ColumnIndex] as DataGridViewTextBoxColumn is DataGridViewTextBoxColumn)
                this.editValue = (float)polyControlDataView[e.ColumnIndex, e.RowIndex].Value;
        }


        private void polyControlDataView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // If the edit was not valid, reset it to the last valid state
            if (polyControlDataView.Columns[e.ColumnIndex] as DataGridViewTextBoxColumn is DataGridViewTextBoxColumn)
            {
                try
                {
                    // Values from 0 to 100 inclusive are kept: 100 stays, while 150 or -0.5 go
                    // back to editValue. A value that cannot be unboxed as float, such as null, is
                    // caught below and reverted the same way.
                    float f = (float)polyControlDataView[e.ColumnIndex, e.RowIndex].Value;
                    if (f < 0.0f || f > 100.0f)
                    {
                        polyControlDataView[e.ColumnIndex, e.RowIndex].Value = this.editValue;
                    }
                }
                catch (Exception)
                {
                    polyControlDataView[e.ColumnIndex, e.RowIndex].Value = this.editValue;
                }
            }
        }
        


        /// <summary>
        /// Handles regions removed from tools when we are manually specyfing with the editor, to prevent duplicate entries.
        /// </summary>
        private void polyControlDataView_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
        {
            // The tool's selection matches the selected rows, because the two selections are
            // mirrored. Deleting the tool's selected regions here therefore targets the same
            // drawings as the rows being deleted. The collection handler is detached meanwhile, so
            // CommitUndoRedo does not also remove those entries while the grid deletes its rows.
            RecognitionFrame RecogFrame = MainForm.Instance.ActiveRecognitionFrame;
            if (RecogFrame == null)
                return;
            RegionTool rtm = ((RegionTool)RecogFrame.Viewer.ActiveTool);
            if (rtm == null)
                return;
            // Removing a freshly created delegate works because delegates compare equal by target
            // and method, so this removes the one added in InitializeRegions.
            rtm.Actions.RegionCollectionChanged -= new RegionCommitHandler(CommitUndoRedo);
            rtm.DeleteSelected();
            rtm.Actions.RegionCollectionChanged += new RegionCommitHandler(CommitUndoRedo);
        }


        /// <summary>
        /// Adds or deletes entries via commit/undo of delete/regions
        /// </summary>
        private void CommitUndoRedo(object sender, RegionUndoRedoArgs e)
        {
            // Both lists are cast directly, so the event args must carry List<RegionDrawingBase>
            // instances.
            List<RegionDrawingBase> regionsToAdd = (List<RegionDrawingBase>)e.regionsToAdd;
            List<RegionDrawingBase> regionsToRemove = (List<RegionDrawingBase>)e.regionsToRemove;

            // Additions are handled before removals, so a region listed in both ends up removed;
            // entries that are not RegionDrawing objects get no row.
            foreach (RegionDrawingBase r in regionsToAdd)
            {
                // Non-handle drawings can be added
                if (r is RegionDrawing)
                    AddRegionData((RegionDrawing)r);
            }

            foreach (RegionDrawingBase r in regionsToRemove)
            {
                // Non-handle drawings can be removed
                if (r is RegionDrawing)
                    RemoveRegionData((RegionDrawing)r);
            }

        }

        /// <summary>
        /// The sender must be the RegionToolActions raising the event. Setting row.Selected would
        /// otherwise fire the grid's SelectionChanged, which writes the selection back to the tool,
        /// which fires this handler again.
        /// </summary>
        private void SelectionChangedFromTool(object sender, EventArgs e)
        {
            // Disable this event while the data grid view's row selection is being modified in code... Prevents an infinite loop
            polyControlDataView.SelectionChanged -= new EventHandler(this.polyControlDataView_SelectionChanged);

            // Convert to regions for row selection comparison
            List<RegionDrawing> selectedRegions = ((RegionToolActions)sender).GetSelectedRegions();

            // Rows whose bound item is not a RegionDataConverter keep their current selection
            // state.
            foreach (DataGridViewRow row in polyControlDataView.Rows)
            {
                RegionDataConverter rd = row.DataBoundItem as RegionDataConverter;
                if (rd != null)
                    row.Selected = selectedRegions.Contains(rd.GetRegion());
            }
            polyControlDataView.SelectionChanged += new EventHandler(this.polyControlDataView_SelectionChanged);
        }


        /// <summary>
        /// Specifies what happens when a selection is made in the DataGridView
        /// </summary>
        private void polyControlDataView_SelectionChanged(object sender, EventArgs e)
        {
            // Disable this event for until we change the tools selected region's manually...
            RecognitionFrame RecogFrame = MainForm.Instance.ActiveRecognitionFrame;
            if (RecogFrame == null)
                return;
            RegionTool rtm = ((RegionTool)RecogFrame.Viewer.ActiveTool);
            if (rtm == null)
                return;
            // This handler is also where the tool's SelectionChanged subscription is first made,
            // through the re-attach at the end; until the grid's selection changes once, tool-side
            // selection changes do not reach the grid.
            rtm.Actions.SelectionChanged -= new EventHandler(this.SelectionChangedFromTool);


            // Change the selected property of each of the region drawings in the drawing object, revalidating the screen for each change
            foreach (DataGridViewRow row in polyControlDataView.Rows)
            {
                RegionDataConverter rd = row.DataBoundItem as RegionDataConverter;
                // No null check on rd: the grid does not allow user-added rows, so every row is
                // bound to a converter.
                rd.ChangeSelected(row.Selected);
            }
            // Re-enable the selection changed event
            rtm.Actions.SelectionChanged += new EventHandler(SelectionChangedFromTool);
           
        }








        /// <summary>
        /// The grid is expected to hold exactly two columns, so when buttonColIndex does not point
        /// at the button column it flips between 0 and 1. Before InitializeRegions runs it is still
        /// its default of 0. Only the row at e.RowIndex is labelled, and each BindingList.Add
        /// raises its own event for one row.
        /// </summary>
        private void polyControlDataView_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            if (!(polyControlDataView.Columns[buttonColIndex] is DataGridViewButtonColumn))
                buttonColIndex = buttonColIndex == 0 ? 1 : 0;

            RegionDrawing rd = (polyControlDataView.Rows[e.RowIndex].DataBoundItem as RegionDataConverter).GetRegion();
            polyControlDataView[buttonColIndex, e.RowIndex].Value = (SoftMatchingRegionType)rd.Tag == SoftMatchingRegionType.Want ? "Keep" : "Cut";
        }


        private void polyControlDataView_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header cells report RowIndex -1 and have no bound item.
            if (e.RowIndex == -1)
                return;

            // Clicks on the Weight cell fall through; only the Type button toggles the region, and
            // it needs a frame because the viewer to repaint comes from it.
            if (polyControlDataView.Columns[e.ColumnIndex] is DataGridViewButtonColumn)
            {
                // Toggle Button Text
                RecognitionFrame RecogFrame = MainForm.Instance.ActiveRecognitionFrame;
                if (RecogFrame == null)
                    return;
                
                (polyControlDataView.Rows[e.RowIndex].DataBoundItem as RegionDataConverter).
                    regionType_Click((DataGridViewButtonCell)polyControlDataView[e.ColumnIndex, e.RowIndex], RecogFrame.Viewer);
            }

        }
        #endregion

        // Stores the value of edit before changes so that it can be reverted easily
        private float editValue = 1.0f;

        /// <summary>
        /// True from construction until InitializeRegions finds a frame and subscribes to its tool.
        /// </summary>
        private bool settingUp = true;

        // BindingList to refresh UI when source is updated
        private System.ComponentModel.BindingList<RegionDataConverter> polygonRegions;
        /// <summary>
        /// Starts at 0, is set by InitializeRegions, and is corrected in
        /// polyControlDataView_RowsAdded.
        /// </summary>
        private int buttonColIndex = 0;

        // Region tool actions the panel attached its handlers to in InitializeRegions
        private RegionToolActions regionActions;


        public PartitionControlPanel()
        {
            settingUp = true;

            // Must come first: every control field used below is null until InitializeComponent
            // creates it.
            InitializeComponent();

            // Add Help Button Click Event
            HelpButton.Click += delegate(object o, EventArgs e) { HelpManager.ShowHelp(this, GlobalInfo.HelpFilePath, "update-soft-fitting-teaching.html", null); };
            toolStrip1.ItemClicked += new ToolStripItemClickedEventHandler(toolStrip1_ItemClicked);
            #region hook up teaching tool event handlers

            pointerButton.CheckedChanged += new EventHandler(toolButton_CheckedChanged);
            cutRegionButton.CheckedChanged += new EventHandler(toolButton_CheckedChanged);
            keepRegionButton.CheckedChanged += new EventHandler(toolButton_CheckedChanged);

            #endregion

            #region hook up threshold input event handlers

            cellSizeInput.LowerValueChanged += new EventHandler(cellSizeInput_LowerValueChanged);
            cellSizeInput.UpperValueChanged += new EventHandler(cellSizeInput_UpperValueChanged);
            thresholdInput.ValueChanged += new EventHandler(thresholdInput_ValueChanged);

            #endregion

            #region hook up float grid view event handlers
            // The list is created here, before InitializeRegions, so AddRegionData can add to it
            // from the start.
            polygonRegions = new BindingList<RegionDataConverter>();
            polyControlDataView.DataSource = polygonRegions;

            // Column Settings... Add Button Column
            DataGridViewButtonColumn newColumn = new DataGridViewButtonColumn();
            newColumn.HeaderText = "Type";
            // With UseColumnTextForButtonValue false, each button shows its own cell value, Keep
            // or Cut, set in polyControlDataView_RowsAdded, instead of the column Text.
            newColumn.Text = "a";
            newColumn.UseColumnTextForButtonValue = false;
            newColumn.FlatStyle = FlatStyle.Standard;

            // Hide if Not Partition Mode
            if (GlobalInfo.ProductConfiguration != ProductConfig.Partition ||
                !ValbeVio.MainGUI.Settings.IsSupportLicensed)
            {
                polyGroupBox.Visible = false;
            }

            polyControlDataView.Columns.Add(newColumn);
            polyControlDataView.DataError += new DataGridViewDataErrorEventHandler(polyControlDataView_DataError);
            polyControlDataView.CellBeginEdit += new DataGridViewCellCancelEventHandler(polyControlDataView_CellBeginEdit);
            polyControlDataView.CellEndEdit += new DataGridViewCellEventHandler(polyControlDataView_CellEndEdit);
            // These settings expect two columns at this point: the bound Weight column and the
            // Type button column just added.
            polyControlDataView.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            polyControlDataView.Columns[0].SortMode = DataGridViewColumnSortMode.NotSortable;
            polyControlDataView.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            polyControlDataView.Columns[1].SortMode = DataGridViewColumnSortMode.NotSortable;
            polyControlDataView.CellClick += new DataGridViewCellEventHandler(this.polyControlDataView_CellClick);
            polyControlDataView.RowsAdded += new DataGridViewRowsAddedEventHandler(polyControlDataView_RowsAdded);
            // Only the grid side of the selection mirroring is attached here; the tool side is
            // attached from inside this handler.
            polyControlDataView.SelectionChanged += new EventHandler(this.polyControlDataView_SelectionChanged);
            polyControlDataView.UserDeletingRow += new DataGridViewRowCancelEventHandler(polyControlDataView_UserDeletingRow);

            #endregion
        }


        /// <summary>
        /// Removes the region tool event handler
        /// </summary>
        ~PartitionControlPanel()
        {
            // Detaches from whatever tool is active when the finalizer runs, which is looked up
            // again rather than taken from regionActions.
            RecognitionFrame RecogFrame = MainForm.Instance.ActiveRecognitionFrame;
            if (RecogFrame == null)
                return;
            RegionTool rtm = ((RegionTool)RecogFrame.Viewer.ActiveTool);
            if (rtm == null)
                return;
            rtm.Actions.CommitUndoRedo -= new RegionCommitHandler(CommitUndoRedo);
            rtm.Actions.RegionCollectionChanged -= new RegionCommitHandler(CommitUndoRedo);
            rtm.Actions.SelectionChanged -= new EventHandler(this.SelectionChangedFromTool);
        }

        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            // regionActions is only set once InitializeRegions has subscribed, and it is cleared
            // afterwards so a second disposing call does not detach again.
            if (disposing && regionActions != null)
            {
                regionActions.RegionCollectionChanged -= new RegionCommitHandler(CommitUndoRedo);
                regionActions.SelectionChanged -= new EventHandler(this.SelectionChangedFromTool);
                regionActions = null;
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the input ranges the handlers work within: cell size 0 to 50000 with a default
        /// range of 100 to 500, threshold 0 to 255 starting at 100, and smoothing kernel 1 to 255.
        /// The region grid allows no user-added or user-deleted rows and selects whole rows.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PartitionControlPanel));
            this.saveButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.HelpButton = new System.Windows.Forms.Button();
            this.tabInputOutput = new System.Windows.Forms.TabPage();
            this.nmrConfidenceChannel = new System.Windows.Forms.NumericUpDown();
            this.lblConfidenceChannel = new System.Windows.Forms.Label();
            this.pnlOutputPartition = new System.Windows.Forms.GroupBox();
            this.outputChannelMask = new ValbeVio.MainGUI.Controls.ChannelMaskSpecifier();
            this.pnlInputMask = new System.Windows.Forms.GroupBox();
            this.inputChannelMask = new ValbeVio.MainGUI.Controls.ChannelMaskSpecifier();
            this.tabPartitionTeaching = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.genConfImageButton = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.pointerButton = new System.Windows.Forms.ToolStripButton();
            this.cutRegionButton = new System.Windows.Forms.ToolStripButton();
            this.keepRegionButton = new System.Windows.Forms.ToolStripButton();
            this.lblsmoothingKernelSize = new System.Windows.Forms.Label();
            this.btnAddImage = new System.Windows.Forms.Button();
            this.smoothingKernelSizeUpDown = new System.Windows.Forms.NumericUpDown();
            this.deleteImageButton = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.applyButton = new System.Windows.Forms.Button();
            this.genSeedMaskButton = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.cellSizeInput = new ValbeVio.MainGUI.Utility.ComboRangeBar();
            this.thresholdInput = new ValbeVio.MainGUI.Utility.SingleComboTrackBar();
            this.polyGroupBox = new System.Windows.Forms.GroupBox();
            this.polyControlDataView = new System.Windows.Forms.DataGridView();
            this.miniToolStrip = new System.Windows.Forms.ToolStrip();
            this.pnlSettingTabs = new System.Windows.Forms.TabControl();
            this.tabInputOutput.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nmrConfidenceChannel)).BeginInit();
            this.pnlOutputPartition.SuspendLayout();
            this.pnlInputMask.SuspendLayout();
            this.tabPartitionTeaching.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.smoothingKernelSizeUpDown)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.polyGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.polyControlDataView)).BeginInit();
            this.pnlSettingTabs.SuspendLayout();
            this.SuspendLayout();
            // 
            // saveButton
            // 
            this.saveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.saveButton.Location = new System.Drawing.Point(908, 14);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(84, 26);
            this.saveButton.TabIndex = 1;
            this.saveButton.Text = "Save";
            this.saveButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.Location = new System.Drawing.Point(908, 135);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(84, 26);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // HelpButton
            // 
            this.HelpButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.HelpButton.Location = new System.Drawing.Point(908, 167);
            this.HelpButton.Name = "HelpButton";
            this.HelpButton.Size = new System.Drawing.Size(84, 26);
            this.HelpButton.TabIndex = 8;
            this.HelpButton.Text = "Help";
            this.HelpButton.UseVisualStyleBackColor = true;
            // 
            // tabInputOutput
            // 
            this.tabInputOutput.AutoScroll = true;
            this.tabInputOutput.Controls.Add(this.nmrConfidenceChannel);
            this.tabInputOutput.Controls.Add(this.lblConfidenceChannel);
            this.tabInputOutput.Controls.Add(this.pnlOutputPartition);
            this.tabInputOutput.Controls.Add(this.pnlInputMask);
            this.tabInputOutput.Location = new System.Drawing.Point(4, 22);
            this.tabInputOutput.Name = "tabInputOutput";
            this.tabInputOutput.Padding = new System.Windows.Forms.Padding(3);
            this.tabInputOutput.Size = new System.Drawing.Size(894, 164);
            this.tabInputOutput.TabIndex = 1;
            this.tabInputOutput.Text = "Input & Output";
            // 
            // nmrConfidenceChannel
            // 
            this.nmrConfidenceChannel.Location = new System.Drawing.Point(279, 80);
            this.nmrConfidenceChannel.Maximum = new decimal(new int[] { 20, 0, 0, 0 });
            this.nmrConfidenceChannel.Name = "nmrConfidenceChannel";
            this.nmrConfidenceChannel.Size = new System.Drawing.Size(47, 20);
            this.nmrConfidenceChannel.TabIndex = 11;
            this.nmrConfidenceChannel.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // lblConfidenceChannel
            // 
            this.lblConfidenceChannel.AutoSize = true;
            this.lblConfidenceChannel.Location = new System.Drawing.Point(170, 84);
            this.lblConfidenceChannel.Name = "lblConfidenceChannel";
            this.lblConfidenceChannel.Size = new System.Drawing.Size(103, 13);
            this.lblConfidenceChannel.TabIndex = 10;
            this.lblConfidenceChannel.Text = "Confidence Channel";
            // 
            // pnlOutputPartition
            // 
            this.pnlOutputPartition.Controls.Add(this.outputChannelMask);
            this.pnlOutputPartition.Location = new System.Drawing.Point(172, 6);
            this.pnlOutputPartition.Name = "pnlOutputPartition";
            this.pnlOutputPartition.Size = new System.Drawing.Size(160, 73);
            this.pnlOutputPartition.TabIndex = 9;
            this.pnlOutputPartition.TabStop = false;
            this.pnlOutputPartition.Text = "Output Partition";
            // 
            // outputChannelMask
            // 
            this.outputChannelMask.ChannelIndex = 0;
            this.outputChannelMask.ChannelOnly = false;
            this.outputChannelMask.Dock = System.Windows.Forms.DockStyle.Fill;
            this.outputChannelMask.Location = new System.Drawing.Point(3, 16);
            this.outputChannelMask.MaskIndex = 1;
            this.outputChannelMask.MaxChannelIndex = 20;
            this.outputChannelMask.MaxMaskIndex = 20;
            this.outputChannelMask.Name = "outputChannelMask";
            this.outputChannelMask.Size = new System.Drawing.Size(154, 54);
            this.outputChannelMask.TabIndex = 1;
            // 
            // pnlInputMask
            // 
            this.pnlInputMask.Controls.Add(this.inputChannelMask);
            this.pnlInputMask.Location = new System.Drawing.Point(6, 6);
            this.pnlInputMask.Name = "pnlInputMask";
            this.pnlInputMask.Size = new System.Drawing.Size(160, 73);
            this.pnlInputMask.TabIndex = 5;
            this.pnlInputMask.TabStop = false;
            this.pnlInputMask.Text = "Input Segmentation";
            // 
            // inputChannelMask
            // 
            this.inputChannelMask.ChannelIndex = 0;
            this.inputChannelMask.ChannelOnly = false;
            this.inputChannelMask.Dock = System.Windows.Forms.DockStyle.Fill;
            this.inputChannelMask.Location = new System.Drawing.Point(3, 16);
            this.inputChannelMask.MaskIndex = 0;
            this.inputChannelMask.MaxChannelIndex = 20;
            this.inputChannelMask.MaxMaskIndex = 20;
            this.inputChannelMask.Name = "inputChannelMask";
            this.inputChannelMask.Size = new System.Drawing.Size(154, 54);
            this.inputChannelMask.TabIndex = 0;
            // 
            // tabPartitionTeaching
            // 
            this.tabPartitionTeaching.AutoScroll = true;
            this.tabPartitionTeaching.Controls.Add(this.groupBox1);
            this.tabPartitionTeaching.Controls.Add(this.groupBox2);
            this.tabPartitionTeaching.Controls.Add(this.polyGroupBox);
            this.tabPartitionTeaching.Location = new System.Drawing.Point(4, 22);
            this.tabPartitionTeaching.Name = "tabPartitionTeaching";
            this.tabPartitionTeaching.Padding = new System.Windows.Forms.Padding(3);
            this.tabPartitionTeaching.Size = new System.Drawing.Size(894, 164);
            this.tabPartitionTeaching.TabIndex = 0;
            this.tabPartitionTeaching.Text = "Teaching";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tableLayoutPanel1);
            this.groupBox1.Location = new System.Drawing.Point(6, 6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(202, 150);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Soft Fitting";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 4;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.genConfImageButton, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lblsmoothingKernelSize, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.btnAddImage, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.smoothingKernelSizeUpDown, 2, 2);
            this.tableLayoutPanel1.Controls.Add(this.deleteImageButton, 1, 1);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(7, 19);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(185, 125);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // genConfImageButton
            // 
            this.genConfImageButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.genConfImageButton.Location = new System.Drawing.Point(3, 96);
            this.genConfImageButton.Name = "genConfImageButton";
            this.genConfImageButton.Size = new System.Drawing.Size(84, 26);
            this.genConfImageButton.TabIndex = 1;
            this.genConfImageButton.Text = "Teach";
            this.genConfImageButton.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.toolStrip1);
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(82, 31);
            this.panel1.TabIndex = 0;
            // 
            // toolStrip1
            // 
            this.toolStrip1.BackColor = System.Drawing.Color.Transparent;
            this.toolStrip1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.pointerButton,
            this.cutRegionButton,
            this.keepRegionButton});
            this.toolStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(82, 31);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // pointerButton
            // 
            this.pointerButton.CheckOnClick = true;
            this.pointerButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.pointerButton.Image = ((System.Drawing.Image)(resources.GetObject("pointerButton.Image")));
            this.pointerButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.pointerButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.pointerButton.Margin = new System.Windows.Forms.Padding(0, 1, -1, 2);
            this.pointerButton.Name = "pointerButton";
            this.pointerButton.Size = new System.Drawing.Size(28, 28);
            this.pointerButton.Text = "toolStripButton2";
            this.pointerButton.ToolTipText = "Pointer";
            // 
            // cutRegionButton
            // 
            this.cutRegionButton.CheckOnClick = true;
            this.cutRegionButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cutRegionButton.Image = ((System.Drawing.Image)(resources.GetObject("cutRegionButton.Image")));
            this.cutRegionButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.cutRegionButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cutRegionButton.Name = "cutRegionButton";
            this.cutRegionButton.Size = new System.Drawing.Size(27, 28);
            this.cutRegionButton.ToolTipText = "Draw regions to be cut";
            // 
            // keepRegionButton
            // 
            this.keepRegionButton.CheckOnClick = true;
            this.keepRegionButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.keepRegionButton.Image = ((System.Drawing.Image)(resources.GetObject("keepRegionButton.Image")));
            this.keepRegionButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.keepRegionButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.keepRegionButton.Name = "keepRegionButton";
            this.keepRegionButton.Size = new System.Drawing.Size(27, 28);
            this.keepRegionButton.Text = "toolStripButton1";
            this.keepRegionButton.ToolTipText = "Draw regions to keep";
            // 
            // lblsmoothingKernelSize
            // 
            this.lblsmoothingKernelSize.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.lblsmoothingKernelSize, 2);
            this.lblsmoothingKernelSize.Location = new System.Drawing.Point(3, 66);
            this.lblsmoothingKernelSize.Name = "lblsmoothingKernelSize";
            this.lblsmoothingKernelSize.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.lblsmoothingKernelSize.Size = new System.Drawing.Size(110, 18);
            this.lblsmoothingKernelSize.TabIndex = 10;
            this.lblsmoothingKernelSize.Text = "Smoothing kernel size";
            this.lblsmoothingKernelSize.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // btnAddImage
            // 
            this.btnAddImage.Location = new System.Drawing.Point(3, 40);
            this.btnAddImage.Name = "btnAddImage";
            this.btnAddImage.Size = new System.Drawing.Size(80, 23);
            this.btnAddImage.TabIndex = 2;
            this.btnAddImage.Text = "Add Image...";
            this.btnAddImage.UseVisualStyleBackColor = true;
            // 
            // smoothingKernelSizeUpDown
            // 
            this.smoothingKernelSizeUpDown.AutoSize = true;
            this.smoothingKernelSizeUpDown.Location = new System.Drawing.Point(136, 69);
            this.smoothingKernelSizeUpDown.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            this.smoothingKernelSizeUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.smoothingKernelSizeUpDown.Name = "smoothingKernelSizeUpDown";
            this.smoothingKernelSizeUpDown.Size = new System.Drawing.Size(41, 20);
            this.smoothingKernelSizeUpDown.TabIndex = 0;
            this.smoothingKernelSizeUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // deleteImageButton
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.deleteImageButton, 2);
            this.deleteImageButton.Location = new System.Drawing.Point(93, 40);
            this.deleteImageButton.Name = "deleteImageButton";
            this.deleteImageButton.Size = new System.Drawing.Size(84, 23);
            this.deleteImageButton.TabIndex = 1;
            this.deleteImageButton.Text = "Delete Image";
            this.deleteImageButton.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.tableLayoutPanel2);
            this.groupBox2.Location = new System.Drawing.Point(208, 6);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(360, 150);
            this.groupBox2.TabIndex = 6;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Partition";
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.Controls.Add(this.applyButton, 1, 5);
            this.tableLayoutPanel2.Controls.Add(this.genSeedMaskButton, 0, 5);
            this.tableLayoutPanel2.Controls.Add(this.label2, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.cellSizeInput, 0, 3);
            this.tableLayoutPanel2.Controls.Add(this.thresholdInput, 0, 1);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 16);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 7;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 2F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(354, 131);
            this.tableLayoutPanel2.TabIndex = 7;
            // 
            // applyButton
            // 
            this.applyButton.Location = new System.Drawing.Point(180, 91);
            this.applyButton.Name = "applyButton";
            this.applyButton.Size = new System.Drawing.Size(84, 26);
            this.applyButton.TabIndex = 1;
            this.applyButton.Text = "Apply";
            this.applyButton.UseVisualStyleBackColor = true;
            // 
            // genSeedMaskButton
            // 
            this.genSeedMaskButton.Location = new System.Drawing.Point(3, 91);
            this.genSeedMaskButton.Name = "genSeedMaskButton";
            this.genSeedMaskButton.Size = new System.Drawing.Size(84, 26);
            this.genSeedMaskButton.TabIndex = 1;
            this.genSeedMaskButton.Text = "Create Seeds";
            this.genSeedMaskButton.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 43);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(50, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Cell Size:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(88, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Threshold Offset:";
            // 
            // cellSizeInput
            // 
            this.tableLayoutPanel2.SetColumnSpan(this.cellSizeInput, 3);
            this.cellSizeInput.Dock = System.Windows.Forms.DockStyle.Top;
            this.cellSizeInput.EnforceLimits = false;
            this.cellSizeInput.Location = new System.Drawing.Point(0, 56);
            this.cellSizeInput.LowerValue = 100D;
            this.cellSizeInput.Margin = new System.Windows.Forms.Padding(0);
            this.cellSizeInput.Maximum = 50000D;
            this.cellSizeInput.Minimum = 0D;
            this.cellSizeInput.Name = "cellSizeInput";
            this.cellSizeInput.RangeColor = System.Drawing.Color.Black;
            this.cellSizeInput.ScaleOrientation = ValbeVio.MainGUI.Utility.TopBottomOrientation.Bottom;
            this.cellSizeInput.Size = new System.Drawing.Size(354, 30);
            this.cellSizeInput.StepSize = 1D;
            this.cellSizeInput.TabIndex = 4;
            this.cellSizeInput.TickMarkIntervals = 5;
            this.cellSizeInput.UpperValue = 500D;
            // 
            // thresholdInput
            // 
            this.tableLayoutPanel2.SetColumnSpan(this.thresholdInput, 3);
            this.thresholdInput.Dock = System.Windows.Forms.DockStyle.Top;
            this.thresholdInput.Exponent = 1D;
            this.thresholdInput.Location = new System.Drawing.Point(3, 16);
            this.thresholdInput.Maximum = 255;
            this.thresholdInput.Minimum = 0;
            this.thresholdInput.MouseWheelModifierKey = System.Windows.Forms.Keys.None;
            this.thresholdInput.Name = "thresholdInput";
            this.thresholdInput.Size = new System.Drawing.Size(348, 24);
            this.thresholdInput.TabIndex = 2;
            this.thresholdInput.TickFrequency = 0;
            this.thresholdInput.Value = 100;
            // 
            // polyGroupBox
            // 
            this.polyGroupBox.Controls.Add(this.polyControlDataView);
            this.polyGroupBox.Location = new System.Drawing.Point(575, 7);
            this.polyGroupBox.Name = "polyGroupBox";
            this.polyGroupBox.Size = new System.Drawing.Size(216, 151);
            this.polyGroupBox.TabIndex = 7;
            this.polyGroupBox.TabStop = false;
            this.polyGroupBox.Text = "Region Controls";
            // 
            // polyControlDataView
            // 
            this.polyControlDataView.AllowUserToAddRows = false;
            this.polyControlDataView.AllowUserToDeleteRows = false;
            this.polyControlDataView.AllowUserToResizeColumns = false;
            this.polyControlDataView.AllowUserToResizeRows = false;
            this.polyControlDataView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.polyControlDataView.Location = new System.Drawing.Point(7, 18);
            this.polyControlDataView.Name = "polyControlDataView";
            this.polyControlDataView.RowHeadersVisible = false;
            this.polyControlDataView.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.polyControlDataView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.polyControlDataView.Size = new System.Drawing.Size(204, 128);
            this.polyControlDataView.TabIndex = 0;
            // 
            // miniToolStrip
            // 
            this.miniToolStrip.AutoSize = false;
            this.miniToolStrip.BackColor = System.Drawing.Color.Transparent;
            this.miniToolStrip.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.miniToolStrip.CanOverflow = false;
            this.miniToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.miniToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.miniToolStrip.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.miniToolStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.miniToolStrip.Location = new System.Drawing.Point(0, 0);
            this.miniToolStrip.Name = "miniToolStrip";
            this.miniToolStrip.Size = new System.Drawing.Size(82, 31);
            this.miniToolStrip.TabIndex = 0;
            // 
            // pnlSettingTabs
            // 
            this.pnlSettingTabs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlSettingTabs.Controls.Add(this.tabPartitionTeaching);
            this.pnlSettingTabs.Controls.Add(this.tabInputOutput);
            this.pnlSettingTabs.Location = new System.Drawing.Point(3, 3);
            this.pnlSettingTabs.Name = "pnlSettingTabs";
            this.pnlSettingTabs.SelectedIndex = 0;
            this.pnlSettingTabs.Size = new System.Drawing.Size(902, 190);
            this.pnlSettingTabs.TabIndex = 7;
            // 
            // PartitionControlPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.HelpButton);
            this.Controls.Add(this.pnlSettingTabs);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.saveButton);
            this.MinimumSize = new System.Drawing.Size(580, 170);
            this.Name = "PartitionControlPanel";
            this.Size = new System.Drawing.Size(1014, 203);
            this.tabInputOutput.ResumeLayout(false);
            this.tabInputOutput.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nmrConfidenceChannel)).EndInit();
            this.pnlOutputPartition.ResumeLayout(false);
            this.pnlInputMask.ResumeLayout(false);
            this.tabPartitionTeaching.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.smoothingKernelSizeUpDown)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.polyGroupBox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.polyControlDataView)).EndInit();
            this.pnlSettingTabs.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// These controls are public so code outside this class can handle their clicks and read
        /// their values; the only buttons wired here are HelpButton and the three tool buttons.
        /// </summary>
        public System.Windows.Forms.Button saveButton;
        public System.Windows.Forms.Button cancelButton;
        public System.Windows.Forms.Button HelpButton;
        public System.Windows.Forms.TabPage tabInputOutput;
        public System.Windows.Forms.NumericUpDown nmrConfidenceChannel;
        private System.Windows.Forms.Label lblConfidenceChannel;
        private System.Windows.Forms.GroupBox pnlOutputPartition;
        public ValbeVio.MainGUI.Controls.ChannelMaskSpecifier outputChannelMask;
        private System.Windows.Forms.GroupBox pnlInputMask;
        public ValbeVio.MainGUI.Controls.ChannelMaskSpecifier inputChannelMask;
        private System.Windows.Forms.TabPage tabPartitionTeaching;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel1;
        public System.Windows.Forms.ToolStrip toolStrip1;
        public System.Windows.Forms.ToolStripButton pointerButton;
        public System.Windows.Forms.ToolStripButton cutRegionButton;
        public System.Windows.Forms.ToolStripButton keepRegionButton;
        public System.Windows.Forms.Label lblsmoothingKernelSize;
        public System.Windows.Forms.Button genConfImageButton;
        public System.Windows.Forms.Button btnAddImage;
        public System.Windows.Forms.NumericUpDown smoothingKernelSizeUpDown;
        public System.Windows.Forms.Button deleteImageButton;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        public System.Windows.Forms.Button applyButton;
        public System.Windows.Forms.Button genSeedMaskButton;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        public ValbeVio.MainGUI.Utility.ComboRangeBar cellSizeInput;
        public ValbeVio.MainGUI.Utility.SingleComboTrackBar thresholdInput;
        private System.Windows.Forms.GroupBox polyGroupBox;
        /// <summary>
        /// Private: all grid changes go through the bound list and the handlers above, which keep
        /// the rows and the tool's regions in step.
        /// </summary>
        private System.Windows.Forms.DataGridView polyControlDataView;
        public System.Windows.Forms.ToolStrip miniToolStrip;
        public System.Windows.Forms.TabControl pnlSettingTabs;

        #endregion
    }
}
