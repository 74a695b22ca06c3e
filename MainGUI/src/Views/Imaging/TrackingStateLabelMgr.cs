/*
 * Label manager for tracking-state labels that adds an "Output States" column to the label grid.
 * Right-clicking that column opens a check-box menu listing the label itself, the "All" choice and
 * the other labels. Toggling the items edits the clicked label's allowed transition states. Other
 * clicks go to the base class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using DravoNia.Imaging;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Views.Imaging
{
	/// <summary>
	/// Dervied from MiningLabelMgr for the tracking state itself and what you are transitioning to.
	/// </summary>
	public class TrackingStateLabelMgr : MiningLabelMgr
	{
		/// <summary>
		/// Created on the first right-click on the Output States column and reused afterwards.
		/// </summary>
		ContextMenuStrip menu;

		public TrackingStateLabelMgr()
			: base()
		{
			// DESCRIPTION is 4, one past OUTPUT_STATES (3), where InitializeComponent inserts the
			// Output States column.
			DESCRIPTION = 4;
		}

		public TrackingStateLabelMgr(bool readOnly)
			: base(readOnly)
		{
			DESCRIPTION = 4;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			// The menu is released only during a managed dispose.
			if (disposing)
				SystemEventsLeakFixer.DisposeAndDetach(menu);
		}

		/// <summary>
		/// Grid column index where the Output States column is inserted and where right-clicks open
		/// the menu.
		/// </summary>
		protected int OUTPUT_STATES = 3;
		private DataGridViewTextBoxColumn outputStatesCol = new DataGridViewTextBoxColumn();

		/// <summary>
		/// Uses TrackingStateLabelTemplate for new labels and inserts the read-only Output States
		/// column at index OUTPUT_STATES.
		/// </summary>
		protected override void InitializeComponent()
		{
			base.InitializeComponent();
			this.editTemplate = new TrackingStateLabelTemplate();

			//
			// outputStatesCol
			//
			this.outputStatesCol.HeaderText = "Output States";
			this.outputStatesCol.Name = "outputStatesCol";
			this.outputStatesCol.Resizable = DataGridViewTriState.True;
			this.outputStatesCol.ReadOnly = true;
			this.labelDataGridView.Columns.Insert(OUTPUT_STATES, outputStatesCol);
		}

		protected override void labelDataGridView_MouseClick(object sender, MouseEventArgs e)
		{
			// Read-only managers ignore all clicks, including the base class's own handling.
			if (IsReadOnly)
				return;
			
			if (e.Button == MouseButtons.Right) {
				DataGridView.HitTestInfo hti = labelDataGridView.HitTest(e.X, e.Y);
				// Clicks on the header or empty space, with a negative row index, are ignored.
				if (hti.RowIndex < 0)
					return;
				// The row is selected first so the user can see which label the menu edits.
				labelDataGridView.Rows[hti.RowIndex].Selected = true;

				if (hti.ColumnIndex == this.OUTPUT_STATES) {
					EventHandler handler = null;
					// Grid rows are assumed to match Template.Labels by index.
					var stateLabel = this.Template.Labels[hti.RowIndex] as TrackingStateLabel;
					if (stateLabel == null)
						return;

					if (menu == null) {
						menu = new ContextMenuStrip(components);
					}
					else {
						// A menu that is already open is left as it is; otherwise its old items
						// are cleared and rebuilt for this row.
						if (menu.Visible)
							return;
						else {
							menu.Items.Clear();
						}
					}

					var labelsToUse = new List<ObjectLabel>();
					// "All" is a temporary label used only as the menu entry that sets
					// AllTransistionStatesPossible.
					var allLabel = new TrackingStateLabel() { Name = "All" };
					labelsToUse.Add(allLabel);
					foreach (ObjectLabel label in this.Template.Labels) {
						// Labels named "None" get no menu entry.
						if (label.Name != "None") {
							labelsToUse.Add(label);
						}
					}

					foreach (var label in labelsToUse) {
						var tsLabel = label as TrackingStateLabel;
						if (tsLabel != null) {
							string name = tsLabel.Name;

							// One handler is shared by all items; it tells them apart by their
							// Tag.
							if (handler == null) {
								handler = new EventHandler(delegate(object sender1, EventArgs e1) {
									var ts = sender1 as ToolStripMenuItem;
									ts.Checked = !ts.Checked;

									// Checking "All" disables every other item and sets
									// AllTransistionStatesPossible. Unchecking it enables the
									// items again without changing the stored list.
									if (ts.Tag == allLabel) {
										foreach (var item in menu.Items) {
											var ts1 = item as ToolStripMenuItem;
											if (ts != ts1) {
												ts1.Enabled = !ts.Checked;
											}
										}

										stateLabel.AllTransistionStatesPossible = ts.Checked;
									}
									else {
										// A checked item adds its label to the allowed states,
										// skipping duplicates; an unchecked item removes it.
										if (ts.Checked) {
											if (!stateLabel.PossibleTransitionStates.Contains(ts.Tag as TrackingStateLabel))
												stateLabel.PossibleTransitionStates.Add(ts.Tag as TrackingStateLabel);									
										}
										else {
											stateLabel.PossibleTransitionStates.Remove (ts.Tag as TrackingStateLabel);
										}
									}
								});

							}

							var menuItem = new ToolStripMenuItem(name, null, handler, tsLabel.Name);
							menuItem.Tag = tsLabel;
							// When all transitions are allowed, "All" is shown checked and the
							// other items are disabled but keep their stored checks.
							if (stateLabel.AllTransistionStatesPossible && tsLabel == allLabel) {
								menuItem.Checked = true;
							} else {
								if (stateLabel.PossibleTransitionStates.Contains(tsLabel)) {
									menuItem.Checked = true;
								}
								if (stateLabel.AllTransistionStatesPossible) {
									menuItem.Enabled = false;
								}
							}
							menu.Items.Add(menuItem);
						}
					}

					// AutoClose is off so a click that toggles an item does not close the menu; it
					// closes instead when the mouse leaves its bounds.
					menu.AutoClose = false;
				    menu.MouseLeave += new EventHandler((sender1, e1) => {
				        if (!menu.Bounds.Contains(Control.MousePosition))
				            menu.Close();
                    });
					// The click location is relative to the grid but is converted to the screen
					// from this control.
					menu.Show(this.PointToScreen(e.Location));
				}
				else {
					// Right-clicks on any other column use the base class's handling.
					base.labelDataGridView_MouseClick(sender, e);
				}
			} else {
				base.labelDataGridView_MouseClick(sender, e);
			}
		}
	}
}
