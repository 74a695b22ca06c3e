/*
 * Edits an ordered list of image-enhancement operations for a recipe: opsList rows hold the
 * primary operations in their Tag, and altOpsList holds parameterized variants. Operations come
 * from the edit pane (OpExecuted → HandleOpAction), from channel/mask events and from AddOp, and
 * are usually applied to the parent RecognitionFrame's fields before being listed. actionState and
 * updatingOpIndex decide whether an executed op is appended or written back over the row being
 * edited. SaveOperations copies the rows into a new or existing EnhancementRecipe, LoadRecipe
 * refills the lists from one, and hasRecipeChanged tracks unsaved edits. UpdateVisibleItems,
 * UpdateEnabledButtons and UpdateList are rerun after each state change to keep controls,
 * numbering and highlighting in step.
 */
using System;
using DravoNia.Imaging;
using ValbeVio.MainGUI.Views.Imaging;
using System.Drawing;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using System.Linq;
using ValbeVio.MainGUI;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using ValbeVio.MainGUI.Controls;
using ValbeVio.Presentation.Support;
using ValbeVio.Presentation.ViewModels;
using ValbeVio.SVEnhancement.Recipes;
using DravoNia.Utility;
using DravoNia.Utility.Job;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.DotNetBar;
using ValbeVio.SVEnhancement.Views;
using ValbeVio.SVEnhancement.ViewModels;
using ValbeVio.LicenseControl;

namespace ValbeVio.SVEnhancement.Controls
{
	[Spec(557)]
	public partial class EnhancementOpsPanel : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Default row colors that UpdateList reapplies to every row before it repaints the
		/// selected rows with the two highlight colors below.
		/// </summary>
		private static readonly System.Drawing.Color OP_FORECOLOR = System.Drawing.SystemColors.ControlText;
		private static readonly System.Drawing.Color OP_BACKCOLOR = System.Drawing.SystemColors.ControlLightLight;
		private static readonly System.Drawing.Color SELECTED_ITEM_FORECOLOR = System.Drawing.SystemColors.HighlightText;
		private static readonly System.Drawing.Color SELECTED_ITEM_BACKCOLOR = System.Drawing.SystemColors.Highlight;
		/// <summary>
		/// Italic marks rows whose op is Parameterized; in the alternative list every row is
		/// italic, and the one matching the parameterized primary op is made bold italic as well.
		/// </summary>
		private static readonly Font PARAMETERIZED_OP_FONT = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Italic, GraphicsUnit.Point, ((byte)(0)));
		private static readonly Font NORMAL_OP_FONT = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));

		/// <summary>
		/// HandleOpAction switches on actionState: Adding appends the executed op, Updating writes
		/// it over row updatingOpIndex, Parameterizing does nothing but report success, and any
		/// other value makes it return false.
		/// </summary>
		public enum State
		{
			None = 0,
			Adding = 1,
			Inserting = 2,
			Updating,
			Parameterizing,
		}
		/// <summary>
		/// DeveloperMode and NonDeveloperMode are aliases with the same values as Create (0) and
		/// Update (1), so every switch on viewMode treats each alias like its partner.
		/// </summary>
		public enum View
		{
			Create = 0,
			Update,
			DeveloperMode = Create,
			NonDeveloperMode = Update,
		}

		/// <summary>
		/// Recipe most recently loaded or assigned; SaveOperations with forceOverride writes the
		/// list into this instance.
		/// </summary>
		private EnhancementRecipe editingRecipe;
		/// <summary>
		/// BuildEditPane replaces this instance with a configured one and wires its events, so the
		/// handlers are attached to the replacement only.
		/// </summary>
		private FendevoOpParamsPanel editPane = new FendevoOpParamsPanel();
		private EnhancementOpsPanel.View viewMode;
		private EnhancementOpsPanel.State actionState;
		/// <summary>
		/// Created once in initialize; exposed as ActiveNavPane and enabled or disabled by
		/// UpdateEnabledButtons and CancelEditing.
		/// </summary>
		private NavigationPaneEx navPane;
		private bool isSelectingAlternatives;
		protected bool noFovMode;
		/// <summary>
		/// A null learning set puts the panel in NoFovView, which blocks editing and applying
		/// selected ops.
		/// </summary>
		private Field learningSet;
		/// <summary>
		/// -1 means no edit is in progress; otherwise it is the opsList row whose op is being
		/// edited. It is set by editPrimaryOpButton_Click and cleared by CancelEditing, by a
		/// successful update, and on entering alternative selection.
		/// </summary>
		private int updatingOpIndex = -1;
		/// <summary>
		/// Recorded by opsList_DragDrop and consumed and reset by opsList_ItemDragged, which
		/// together keep the moved range in view.
		/// </summary>
		private int dragFromIndex;
		private System.Windows.Forms.ListViewItem draggedFromItem;
		/// <summary>
		/// Set by every edit path and by the configuration controls; cleared only by SaveOperations
		/// and LoadRecipe, and checked by closeButton_Click.
		/// </summary>
		private bool hasRecipeChanged;
		/// <summary>
		/// Shared with editPane in BuildEditPane, so variable names added by applied ops or
		/// AddVariable become visible in the parameter editor.
		/// </summary>
		private VariableListViewModel variableNames = new VariableListViewModel();
		private string[] measurementNames = new string[] { };

		//these are variables that are set in the recipe editor (in the global procedure) and NOT in the image
		//processing procedures themselves.  They are used for enhancement procedures that should be associated 
		//with some whole-slide configuration
		private System.Collections.Hashtable temporaryVariableTable = new System.Collections.Hashtable();

		public EnhancementRecipe CurrentRecipe
		{
			get { return editingRecipe; }
			set { editingRecipe = value; }
		}

		public bool IsSelectingAlternatives
		{
			get { return isSelectingAlternatives; }
			set
			{
				isSelectingAlternatives = value;
			}
		}

		/// <summary>
		/// The setter adds parameterizeButton to cell (0,4) of mainButtonsPanel the first time it
		/// is used; the getter is true only when the button is both in the panel and visible.
		/// </summary>
		public bool ShowParameterizeButton
		{
			get
			{
				return mainButtonsPanel.Controls.Contains(parameterizeButton) && parameterizeButton.Visible;
			}
			set
			{
				if (! mainButtonsPanel.Controls.Contains(parameterizeButton))
				{
					mainButtonsPanel.Controls.Add(parameterizeButton, 0, 4);
				}
				parameterizeButton.Visible = value;
				parameterizeButton.Enabled = value;
			}
		}

		/// <summary>
		/// Null when the fixed-frame box is unchecked. Otherwise offsetBase index 0 gives FromFirst
		/// and any other index gives FromLast; for example, "last" with 3 in the box gives FromLast
		/// with value 3.0.
		/// </summary>
		public OffsetInfo SingleFrameOffset
		{
			get
			{
				if (! singleFrameCheckBox.Checked)
				{
					return null;
				}
				else
				{
					return new OffsetInfo()
					{
						Type = (offsetBase.SelectedIndex == 0 ? OffsetType.FromFirst : OffsetType.FromLast),
						Value = (double)offsetValue.Value,
					};
				}
			}
			// The setter goes through setSingleFrameOffset, so it may be called from a worker
			// thread.
			set
			{
				setSingleFrameOffset(value);
			}
		}

		/// <summary>
		/// Any assignment, null included, stores the value first. The refresh only happens when the
		/// new value is non-null; the side-panel toggle receives a null frame when the parent form
		/// is not an EnhancementRecipeFrame.
		/// </summary>
		public Field LearningSet
		{
			get { return learningSet; }
			set
			{
                learningSet = value;
				if (! NoFovView)
				{
                    Control parentForm = MainForm.GetParentForm(this);
                    if (parentForm != null) {
                        ValbeVio.SVEnhancement.Views.EnhancementRecipeFrame recipeFrame = parentForm as ValbeVio.SVEnhancement.Views.EnhancementRecipeFrame;
                        SVEnhancement.Instance.ToggleFramesEnhancementSidePanel(recipeFrame, true);
                    }
					measurementNames = GetTeachingImageMeasurementLabels();
					UpdateVisibleItems();
					UpdateEnabledButtons();
				}
			}
		}

		/// <summary>
		/// Reruns all three refreshes because the view decides which buttons and columns exist.
		/// </summary>
		public View ViewMode
		{
			get { return viewMode; }
			set
			{
				viewMode = value;
				UpdateVisibleItems();
				UpdateEnabledButtons();
				UpdateList();
			}
		}

		public State ActionState
		{
			get { return actionState; }
		}
        /// <summary>
        /// True whenever no learning set is loaded; UpdateVisibleItems shows the Add FOV button
        /// only in this case.
        /// </summary>
        public bool NoFovView
        {
            get
            {
                return learningSet == null;
            }
        }

        public bool IsUpdatingAnOperation
        {
            get { return updatingOpIndex >= 0;  }
        }

		public NavigationPaneEx ActiveNavPane
		{
			get { return navPane; }
		}
		// Gets the first parameterized primary operation.
		FendevoOp ParameterizedPrimaryOp
		{
			get
			{
				foreach (ListViewItem lvi in opsList.Items)
				{
                    if (lvi.Tag is FendevoOp)
                    {
                        FendevoOp op = (FendevoOp)lvi.Tag;
                        if (op.Parameterized)
                        {
                            return op;
                        }
                    }
				}
				return null;
			}
		}
		public bool HasRecipeChanged
		{
			get { return hasRecipeChanged; }
		}
        public string[] MeasurmentVariableNames
        {
            get { return measurementNames; }
        }

		public bool SaveTeachingImage
		{
			get
			{
				return cbSaveTeachingImage.Checked;
			}
			set
			{
				cbSaveTeachingImage.Checked = value;
			}
		}

		public System.Collections.Hashtable Variables
		{
			get { return temporaryVariableTable; }
		}

		/// <summary>
		/// The switch state lives in the label's Tag as a bool string. The getter compares
		/// references with bool.TrueString, which matches because both the setter and the designer
		/// assign that same static string.
		/// </summary>
		public bool RecordCMOps
		{
			get
			{
				return this.recordCMOpsSwitch.Tag == (object)bool.TrueString;
			}
			set
			{
				if (value)
				{
					this.recordCMOpsSwitch.Image = Properties.Resources.OnSwitch;
					this.recordCMOpsSwitch.Tag = bool.TrueString;
				} else
				{
                    this.recordCMOpsSwitch.Image = Properties.Resources.OffSwitch;
					this.recordCMOpsSwitch.Tag = bool.FalseString;
				}
			}
		}

		/// <summary>
		/// Default construction leaves the FOV-backed mode active and runs the shared setup.
		/// </summary>
		public EnhancementOpsPanel()
		{
			noFovMode = false;
			initialize();
		}

		/// <summary>
		/// When noFovMode is false, the button states are refreshed a second time after setup.
		/// </summary>
		public EnhancementOpsPanel(bool noFovMode)
		{
			this.noFovMode = noFovMode;
			initialize();
			if (!this.noFovMode)
				UpdateEnabledButtons();
		}

		/// <summary>
		/// Operations to perform in a constructor on the base class.
		/// </summary>
		protected void initialize()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

			// Create the panel for displaying Operators' Parameters in the Task Bar.
			BuildEditPane();

			// Adds the legacy buttons to rows 1–3 of the button column; UpdateVisibleItems later
			// hides them whatever the view.
			mainButtonsPanel.Controls.Add(deleteButton, 0, 1);
			mainButtonsPanel.Controls.Add(editButton, 0, 2);
			mainButtonsPanel.Controls.Add(saveButton, 0, 3);
			// Going through the property places parameterizeButton in row 4 and leaves it hidden
			// and disabled.
			ShowParameterizeButton = false;

			// Add delegates to set the IntegerUpDowns and the CheckBox.
			this.singleFrameCheckBox.CheckedChanged += new System.EventHandler(this.singleFrameCheckBox_CheckedChanged);
			// The handler is attached before Checked is set, and then called directly, because
			// assigning false to an already unchecked box raises no event; this leaves the offset
			// controls disabled at start.
			singleFrameCheckBox.Checked = false;
			singleFrameCheckBox_CheckedChanged(singleFrameCheckBox, null);
			offsetBase.SelectedIndexChanged += new System.EventHandler(this.offsetBase_SelectedIndexChanged);
			// Calling the handler directly applies the "first" range (0 to Int32.MaxValue) even if
			// index 0 was already selected and no event fired.
			offsetBase.SelectedIndex = 0;
			offsetBase_SelectedIndexChanged(offsetBase, null);

			cbSaveTeachingImage.Checked = false;

			opsList.DragDropEnabled = true;
			// Only the primary list can be reordered by dragging.
			altOpsList.DragDropEnabled = false;

			//add the nav panel - initially selected panel is the one with all the ops
			navPane = SVEnhancement.Instance.createNavPane(true);

			this.opsList.Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
			this.altOpsList.Visible = false;

			// Starts in Adding so the first executed op is appended.
			actionState = State.Adding;

			// Overrides the designer's On state, so recording of channel/mask display events
			// starts switched off.
			RecordCMOps = false;

			UpdateVisibleItems();
			UpdateEnabledButtons();
		}

		/// <summary>
		/// The sizing and style values only shape the pane's look. The three event and property
		/// hookups at the end link it back to this panel.
		/// </summary>
		protected void BuildEditPane()
		{
			editPane = new FendevoOpParamsPanel();
			editPane.Dock = System.Windows.Forms.DockStyle.Fill;
			editPane.Location = new System.Drawing.Point(0, 0);
			editPane.Padding = new System.Windows.Forms.Padding(1, 1, 1, 0);
			editPane.Size = new System.Drawing.Size(150, 475);
			editPane.AutoSize = true;
			editPane.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			
			editPane.Style.Alignment = System.Drawing.StringAlignment.Center;
			editPane.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground;
			editPane.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground2;
			editPane.Style.BackgroundImagePosition = DevComponents.DotNetBar.eBackgroundImagePosition.Tile;
			editPane.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
			editPane.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarDockedBorder;
			editPane.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
			editPane.Style.GradientAngle = 90;

			// Running an op in the pane flows through HandleOpExecuted to HandleOpAction; closing
			// the pane resets the edit state through CancelEditing.
			editPane.OpExecuted += new EventHandler(HandleOpExecuted);
			editPane.ClosePanelClick += new EventHandler(CancelEditing);
			editPane.VariableNames = variableNames;
			editPane.SiblingPanel = this;
		}

		/// <summary>
		/// Objects that are not FendevoOp, such as channel/mask event args, are converted first. If
		/// the conversion returns null, the raw object is kept as the row's Tag, and its ToString
		/// becomes the row text. The index text written here is the count before the add, for
		/// example "0" for the first row, and UpdateList then renumbers rows from 1.
		/// </summary>
		private void AddPrimaryOperation(object primaryOperation)
		{
            if (!(primaryOperation is FendevoOp))
            {
                FendevoOp newOp = EnhancementRecipe.ConvertOldOperations(primaryOperation);
                if (newOp != null)
                {
                    primaryOperation = newOp;
                }
                // we still have old ops that we won't allow users to get, but we should handle anyway
            }
			ListViewItem lvi = new System.Windows.Forms.ListViewItem(new string[] { opsList.Items.Count.ToString(), primaryOperation.ToString() }, -1, System.Drawing.SystemColors.ControlText, System.Drawing.SystemColors.Control, NORMAL_OP_FONT);
			lvi.Tag = primaryOperation;
			
			opsList.Items.Add(lvi);
			opsList.EnsureVisible(opsList.Items.Count - 1);
			opsList.AutoResizeColumn(0, System.Windows.Forms.ColumnHeaderAutoResizeStyle.HeaderSize);
			UpdateEnabledButtons();
			UpdateList();
        }

		/// <summary>
		/// Off the UI thread, the call is queued with BeginInvoke and returns at once, so the row
		/// appears later.
		/// </summary>
		public void AddOp(FendevoOp primaryOperation)
		{
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new Proc<FendevoOp>(AddOp), primaryOperation);
				return;
			}

			//if the operation is creating in-place parameterized short movie frames, consider just 'updating' the parameterized op
			//with the new settings, instead of adding new ops
			if (primaryOperation.ID == new Guid("{616C2EB8-0D07-4B49-BB56-B0B7B414CCC8}") && opsList.Items.Count > 0) //see default.cfg for guid identifying the op
			{
				// When the new op and the last row share that op ID and their input-1 images have
				// equal channel and mask indices, the existing row takes the new input-2 value and
				// its text is refreshed, instead of a second row being added.
				FendevoOp lastAddedOp = opsList.Items[opsList.Items.Count - 1].Tag as FendevoOp;
				if (lastAddedOp != null && lastAddedOp.ID == new Guid("{616C2EB8-0D07-4B49-BB56-B0B7B414CCC8}"))
				{
					var input = (FendevoImageOperand)lastAddedOp.GetParameter(lastAddedOp.op.GetInput(1));
					var output = (FendevoImageOperand)primaryOperation.GetParameter(primaryOperation.op.GetInput(1));
					if (input.ChannelIndex == output.ChannelIndex && input.MaskIndex == output.MaskIndex)
					{
						lastAddedOp.SetParameter(lastAddedOp.op.GetInput(2), primaryOperation.GetParameter(primaryOperation.op.GetInput(2))); //update to the new parameters
						opsList.Items[opsList.Items.Count - 1].SubItems[1].Text = lastAddedOp.ToString(); //update the GUI
						return;
					}
				}
			}

			if (primaryOperation != null)
			{
				// A clone is stored, so later changes to the caller's object do not alter the
				// listed row.
				AddPrimaryOperation(primaryOperation.Clone() as FendevoOp);
			}
		}

		/// <summary>
		/// Unlike AddOp, this stores the given op itself rather than a clone.
		/// </summary>
		public void AddAlternativeOperation(FendevoOp alternativeOperation)
		{
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new Proc<FendevoOp>(AddAlternativeOperation), alternativeOperation);
				return;
			}

			ListViewItem lvi = GetViewOfOp(alternativeOperation);
			lvi.Tag = alternativeOperation;

			altOpsList.Items.Add(lvi);
			altOpsList.EnsureVisible(altOpsList.Items.Count - 1);
			UpdateEnabledButtons();
			UpdateList();
		}

		/// <summary>
		/// Checked is set before the other controls; SelectedIndex is set before Value, because
		/// changing the index resets Value to 0. A FromLast value must be zero or negative to fit
		/// the range that index 1 sets, and a fractional value is truncated, for example 2.7
		/// becomes 2.
		/// </summary>
		protected void setSingleFrameOffset(OffsetInfo offset)
		{
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new Proc<OffsetInfo>(setSingleFrameOffset), offset);
				return;
			}

			if (offset == null)
			{
				singleFrameCheckBox.Checked = false;
				offsetBase.SelectedIndex = 0;
				offsetValue.Value = 0;
			} else
			{
				singleFrameCheckBox.Checked = true;
				offsetBase.SelectedIndex = (offset.Type == OffsetType.FromFirst ? 0 : 1);
				offsetValue.Value = (int)offset.Value;
			}
		}

		/// <summary>
		/// Starts from Count as a sentinel and keeps the smallest selected index, for example {4,
		/// 1, 3} gives 1. It returns -1 when nothing is selected.
		/// </summary>
		private int GetLowestSelectedIndex(System.Windows.Forms.ListView opsContainer)
		{
			if (opsContainer.SelectedItems.Count > 0)
			{
				int result = opsContainer.Items.Count;
				foreach (int index in opsContainer.SelectedIndices)
				{
					if (index < result)
					{
						result = index;
					}
				}
				return result;
			}
			return -1;
		}

		private FendevoOp[] GetListFendevoOps(System.Windows.Forms.ListView opsContainer)
		{
			FendevoOp[] result = new FendevoOp[opsContainer.Items.Count];
			for (int i = 0; i < opsContainer.Items.Count; i++)
			{
				// Rows whose tag is not a FendevoOp give null in the result, so callers must check
				// each entry.
				result[i] = opsContainer.Items[i].Tag as FendevoOp;
			}
			return result;
		}

		/// <summary>
		/// Returns raw tags, which may include rows that are not FendevoOp.
		/// </summary>
		private Object[] GetSelectedListOperations(System.Windows.Forms.ListView opsContainer)
		{
			Object[] result = new object[opsContainer.SelectedItems.Count];
			for (int i = 0; i < opsContainer.SelectedItems.Count; i++)
			{
				result[i] = opsContainer.SelectedItems[i].Tag;
			}
			return result;
		}

		private System.Windows.Forms.ListViewItem GetViewOfOp(FendevoOp opToWrite)
		{
			System.Windows.Forms.ListViewItem result = new System.Windows.Forms.ListViewItem(new string[] { opToWrite.ToString() }, -1, System.Drawing.SystemColors.ControlText, System.Drawing.SystemColors.Control, NORMAL_OP_FONT);
			return result;
		}

		private bool ApplyOperation(FendevoOp appliedOperation, ZTRange executionRange)
		{
			return ApplyOperations(new object[] { appliedOperation }, executionRange);
		}

		/// <summary>
		/// Needs a parent RecognitionFrame with a field list, otherwise it returns false without
		/// running anything. The ops are run through a temporary recipe, so the saved recipe is
		/// untouched. Every element must be a FendevoOp or null, because Cast throws on other
		/// types. An EnhancementUIException becomes a warning and a false result, while other
		/// exceptions propagate.
		/// </summary>
		private bool ApplyOperations(Object[] appliedOperations, ZTRange executionRange)
		{
			RecognitionFrame recognitionFrame = this.ParentForm as RecognitionFrame;
			if (recognitionFrame == null || recognitionFrame.FList == null)
			{
				return false;
			}

			bool result;
			EnhancementRecipe recipeForTest = new EnhancementRecipe();
			recipeForTest.AddOp(appliedOperations.Cast<FendevoOp>());
			recipeForTest.SingleFrameOffset = this.SingleFrameOffset;
			if (executionRange == null)
			{
				// With no range given, only the frame's current Z and T plane is processed, as a
				// 1×1 range.
				executionRange = new ZTRange(recognitionFrame.Z, recognitionFrame.T, recognitionFrame.Z, recognitionFrame.T, 1, 1);
			} else
			{
				executionRange.GetIntersection(ZTRange.GetRange(recognitionFrame.FList.Fields[0]));
			}
            // The range travels to Apply inside the recipe's Tags under this key.
            recipeForTest.Tags[("Recipe Apply Range")] = executionRange;
			// group operator execution progress dialog
			ProgressJobController jobController_op = new ProgressJobController();
			GlobalOperations.CreateAndLinkProgressDialog(jobController_op, 1, 1, "Applying Enhancement");
			using (jobController_op.StartJob(1, "Applying"))
			{
				try
				{
					SVEnhancement.Instance.Apply(recipeForTest, recognitionFrame.FList.Fields.ToArray(), false, jobController_op, false, this.temporaryVariableTable, null, true);
					result = true;

				} catch (EnhancementUIException ex)
				{
					LogMessenger.Default.WarningWithDialog(ex.Message);
					result = false;
				}
			}
			// The viewer is refreshed and variables are collected whether or not Apply succeeded.
			recognitionFrame.Viewer.UpdateTabs();
			recognitionFrame.Viewer.UpdateImages();
			recognitionFrame.Viewer.UpdateAnimBars();
			foreach (Object o in appliedOperations)
			{
				FendevoOp op = o as FendevoOp;
				if (op != null && op.IsVariableValue)
				{
					foreach (String var in op.GetDefinedVariables())
						this.variableNames.Add(var);
				}
			}
			return result;
		}

		/// <summary>
		/// Returns a clone of the first picked field, or null when the dialog is cancelled or
		/// nothing is picked.
		/// </summary>
		private Field GetLearningImage()
		{
			FieldPicker picker = new FieldPicker();
			DialogResult result = picker.ShowDialog();

			if (result != DialogResult.OK || picker.SelectedFields.Count <= 0)
			{
				return null;
			}

			return (Field)picker.SelectedFields[0].Clone(true, false);
		}

		/// <summary>
		/// With forceOverride, CurrentRecipe and LearningSet must both be non-null, since both are
		/// dereferenced without checks. Otherwise the user chooses: Yes overwrites the recipe
		/// selected in the tree, No creates a new recipe, and Cancel returns with nothing saved and
		/// hasRecipeChanged still set. The chosen recipe is then cleared and refilled with clones
		/// of all rows, or only the selected rows when saveAll is false.
		/// </summary>
		public void SaveOperations(bool saveAll, bool forceOverride)
		{
			EnhancementRecipe successful = null;
			if (forceOverride)
			{
				successful = CurrentRecipe;
				CurrentRecipe.LearningSet = new FieldList(LearningSet.Clone(0, 0, false, true, false, true));
			} else
			{
				IModel listSelected = MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.SelectedObject;
				DialogResult result;
				if (listSelected != null && listSelected is EnhancementRecipe)
				{
					// The overwrite prompt only appears when the tree selection is an
					// EnhancementRecipe; any other selection goes straight to a new recipe.
					result = MessageBox.Show("Saving procedure.  Do you want to save over the selected procedure?", "Save enhancement procedure", MessageBoxButtons.YesNoCancel);
				} else
				{
					result = DialogResult.No;
				}
				if (result == DialogResult.No)
				{
					successful = saveToNewRecipe();
				} else if (result == DialogResult.Yes)
				{
					successful = overwriteRecipe(listSelected as EnhancementRecipe);
				} else
				{
					return;
				}
			}

			// Proceed to save the processes and additional information of the current analysis file.
			successful.Clear();
			// Rows whose Tag is not a FendevoOp are converted before being added.
			foreach (Object primaryOp in copyPrimaryOperations(saveAll))
			{
				if (primaryOp is FendevoOp)
				{
					successful.AddOp(primaryOp as FendevoOp);
				} else
				{
					successful.AddOp(EnhancementRecipe.ConvertOldOperations(primaryOp));
				}
			}
			successful.AltOpsSequence = copyAlternativeOperations();
			successful.SingleFrameOffset = this.SingleFrameOffset;
			hasRecipeChanged = false;
		}

		/// <summary>
		/// The name counts existing recipes plus one; for example, with 2 existing the name becomes
		/// "Enhancement Procedure 3". The recipe is imported while still empty, and SaveOperations
		/// fills the same instance afterwards.
		/// </summary>
		private EnhancementRecipe saveToNewRecipe()
		{
			EnhancementRecipe successfulSave = new EnhancementRecipe();
			int lastObjectNumber = ObjectManager.Instance.GetObjectCount(typeof(EnhancementRecipe));
			successfulSave.Name = "Enhancement Procedure " + (lastObjectNumber + 1); //how many other enhancement procedures do we have?
			// Save off the FLT.
			if (successfulSave.LearningSet.Fields.Count <= 0 && this.LearningSet != null && this.cbSaveTeachingImage.Checked)
				successfulSave.LearningSet = new FieldList(this.LearningSet.Clone(true, false, false));

			ObjectManager.Instance.Import(successfulSave);
			return successfulSave;
		}

		/// <summary>
		/// The panel's learning set is copied in only when the recipe has none and the
		/// teaching-image box is checked. Every other case sets the recipe's learning set to null,
		/// including when it already had one.
		/// </summary>
		private EnhancementRecipe overwriteRecipe(EnhancementRecipe oldRecipe)
		{
			if (oldRecipe.LearningSet.Fields.Count <= 0 && this.LearningSet != null && this.cbSaveTeachingImage.Checked)
			{
				oldRecipe.LearningSet = new FieldList(this.LearningSet.Clone(true, false, false));
			} else
			{
				oldRecipe.LearningSet = null;
			}
			return oldRecipe;
		}

		/// <summary>
		/// FendevoOp rows are cloned, so the saved recipe does not share objects with the list;
		/// other tags are passed through as they are.
		/// </summary>
		private System.Collections.ArrayList copyPrimaryOperations(bool copyAll)
		{
			System.Collections.ArrayList primaryOps = new System.Collections.ArrayList();
			if (copyAll)
			{
				foreach (ListViewItem lvi in opsList.Items)
				{
					if (lvi.Tag is FendevoOp)
					{
						primaryOps.Add((lvi.Tag as FendevoOp).Clone());
					} else
					{
						primaryOps.Add(lvi.Tag);
					}
				}
			} else
			{
				foreach (ListViewItem lvi in opsList.SelectedItems)
				{
					if (lvi.Tag is FendevoOp)
					{
						primaryOps.Add((lvi.Tag as FendevoOp).Clone());
					} else
					{
						primaryOps.Add(lvi.Tag);
					}
				}
			}
			return primaryOps;
		}

		private System.Collections.ArrayList copyAlternativeOperations()
		{
			System.Collections.ArrayList altOps = new System.Collections.ArrayList();
			foreach (ListViewItem lvi in altOpsList.Items)
			{
				if (lvi.Tag is FendevoOp)
				{
					altOps.Add((lvi.Tag as FendevoOp).Clone());
				} else
				{
					altOps.Add(lvi.Tag);
				}
			}
			return altOps;
		}
		/// <summary>
		/// Both lists are cleared and refilled one op at a time, each add refreshing the view. The
		/// learning set is replaced only when the recipe has fields, so otherwise the previous one
		/// stays. variableNames is cleared but temporaryVariableTable is not.
		/// </summary>
		public void LoadRecipe(EnhancementRecipe load)
		{
			this.CurrentRecipe = load;

			opsList.Items.Clear();
			foreach (FendevoOp op in load.OpsSequence)
			{
				AddPrimaryOperation(op);
			}
			altOpsList.Items.Clear();
			foreach (Object op in load.AltOpsSequence)
			{
				AddAlternativeOperation(op as FendevoOp);
			}
			variableNames.Clear();
			if (load.LearningSet.Fields.Count > 0)
			{
				this.LearningSet = (Field) load.LearningSet.Fields[0].Clone();
			}
			// Setting the offset fires the configuration controls' change handlers, which set
			// hasRecipeChanged; the reset at the end is what leaves a freshly loaded recipe marked
			// unchanged.
			SingleFrameOffset = load.SingleFrameOffset;

			UpdateVisibleItems();
			UpdateEnabledButtons();
			UpdateList();
			hasRecipeChanged = false;
		}

		private bool hasParameterizedOp()
		{
			foreach (ListViewItem lvi in opsList.Items)
			{
				if ( lvi.Tag as FendevoOp != null && ((FendevoOp)lvi.Tag).Parameterized )
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Matches by SameOperation, so the returned row may hold an op with different parameter
		/// values.
		/// </summary>
		private ListViewItem getAlternativeOpsView(FendevoOp alternativeOp)
		{
			for (int i=0; i < altOpsList.Items.Count; i++)
			{
				if (altOpsList.Items[i].Tag is FendevoOp)
				{
					FendevoOp op = (FendevoOp)altOpsList.Items[i].Tag;
					if (op.SameOperation(alternativeOp))
					{
						return altOpsList.Items[i];
					}
				}
			}

			return null;
		}

		private ListViewItem getPrimaryParameterizedOpView( )
		{
			for (int i=0; i < opsList.Items.Count; i++)
			{
				if (opsList.Items[i].Tag is FendevoOp)
				{
					FendevoOp op = (FendevoOp)opsList.Items[i].Tag;
					if (op.Parameterized)
					{
						return opsList.Items[i];
					}
				}
			}

			return null;
		}


		/// <summary>
		/// Enablement depends on the selection, isSelectingAlternatives, IsUpdatingAnOperation and
		/// NoFovView; it is rerun after each of these changes.
		/// </summary>
		[Spec(573)]
		public void UpdateEnabledButtons()
		{
            if (opsList.SelectedItems.Count > 0)
            {
                // Deleting is blocked during an edit so that updatingOpIndex keeps pointing at the
                // edited row.
                deletePrimaryOperationButton.Enabled = (!isSelectingAlternatives && ! IsUpdatingAnOperation);
                editPrimaryOpButton.Enabled = !isSelectingAlternatives;
                this.parameterizePrimaryOpButton.Enabled = !isSelectingAlternatives;
                this.applySelectedOpsButton.Enabled = !NoFovView;
                // This later assignment decides the edit item's state: with a selection it is
                // enabled whenever a FOV is loaded.
                editPrimaryOpButton.Enabled = !NoFovView;
                this.saveSelectedPrimaryOpsButton.Enabled = true;
            }
            else
            {
                deletePrimaryOperationButton.Enabled = false;
                editPrimaryOpButton.Enabled = false;
                this.parameterizePrimaryOpButton.Enabled = false;
                this.applySelectedOpsButton.Enabled = false;
                this.saveSelectedPrimaryOpsButton.Enabled = false;
                editPrimaryOpButton.Enabled = false;
            }

			this.selectAlternativeOperationsButton.Enabled = true;
			this.addFOVButton.Enabled = true;
			this.applyButton.Enabled = ! isSelectingAlternatives;
            this.saveButton.Enabled = !this.isSelectingAlternatives;
			this.closeButton.Enabled = !this.IsSelectingAlternatives;
			// Replacing needs a selected alternative, a parameterized primary op, no alternative
			// selection in progress, and a state other than Parameterizing.
			this.replaceWithAlternateButton.Enabled = this.altOpsList.SelectedItems.Count > 0 && !isSelectingAlternatives && hasParameterizedOp() && actionState != State.Parameterizing;

            this.saveButton.Enabled = true;
			// The nav pane stays usable in Create view when a FOV is loaded or no recipe is set.
			// In Update view it is usable only while selecting alternatives or editing an op; for
			// example, idle in Update view it is disabled.
			if (ActiveNavPane != null)
				ActiveNavPane.Enabled = (this.CurrentRecipe == null || !this.NoFovView) &&  (this.viewMode != View.Update || this.IsSelectingAlternatives || this.IsUpdatingAnOperation);
		}

		/// <summary>
		/// Create view shows the editing items and collapses the alternatives column. Update view
		/// hides the tab strip and shows the parameterize item, plus the alternatives column for
		/// developers only.
		/// </summary>
		[Spec(573)]
		private void UpdateVisibleItems()
		{
			bool inWizardMode = CoreModule.InWizardMode;
			switch (viewMode)
			{
				case View.Create:
					mainTabControl.TabsVisible = true;
                    saveButton.Visible = !inWizardMode;
                    this.addFOVButton.Visible = this.NoFovView;
                    deletePrimaryOperationButton.Visible = true;
					editPrimaryOpButton.Visible = true;
					parameterizePrimaryOpButton.Visible = false;
                    saveSelectedPrimaryOpsButton.Visible = !inWizardMode;
                    applySelectedOpsButton.Visible = true;
					this.selectAlternativeOperationsButton.Visible = false;

					parameterizeButton.Visible = false;
					selectAlternativeOperationsButton.Visible = false;
					this.replaceWithAlternateButton.Visible = false;
					// A width of 0 collapses the third column that holds altOpsList.
					operationListsPanel.ColumnStyles[2].Width = 0;
					break;
				case View.Update:
					this.mainTabControl.SelectedTab = this.operationsTab;
					this.mainTabControl.TabsVisible = false;
					parameterizeButton.Visible = true;
					this.replaceWithAlternateButton.Visible = true;
					addFOVButton.Visible = false;
					selectAlternativeOperationsButton.Visible = ValbeVio.MainGUI.Settings.IsDeveloper; //hide for non-dev users
					if (selectAlternativeOperationsButton.Visible)
					{
						// Copies the primary list column's percent width, giving both lists equal
						// space.
						operationListsPanel.ColumnStyles[2].Width = operationListsPanel.ColumnStyles[0].Width;
					}
					deletePrimaryOperationButton.Visible = false;
					editPrimaryOpButton.Visible = false;
					parameterizePrimaryOpButton.Visible = true;
					saveSelectedPrimaryOpsButton.Visible = false;
					applySelectedOpsButton.Visible = false;
                    this.saveButton.Visible = false;
					break;
			}

            // The alternative list is shown exactly when its selection button is, which is in
            // Update view for developers.
            this.altOpsList.Visible = this.selectAlternativeOperationsButton.Visible;
			this.closeButton.Visible = inWizardMode;
			insertButton.Visible = false;
			insertButton.Enabled = false;

            // Whatever the view, these buttons end up hidden, so the primary-list actions are
            // reached through the context menu items.
            deleteButton.Visible = false;
            editButton.Visible = false;
            parameterizeButton.Visible = false;
            applyButton.Visible = false;
		}

		/// <summary>
		/// Renumbers rows from 1, resets colors, and picks fonts from each op's Parameterized flag.
		/// The loop keeps the last parameterized op it sees for bolding its match in the
		/// alternatives. Selected rows are recolored afterwards so the highlight wins over the
		/// defaults.
		/// </summary>
		public void UpdateList()
		{
			ListViewItem lvi;
			FendevoOp parameterizedOp = null;
			for (int i=0; i < opsList.Items.Count; i++)
			{
				lvi = opsList.Items[i];
				lvi.BackColor = OP_BACKCOLOR;
				lvi.ForeColor = OP_FORECOLOR;
				lvi.SubItems[0].Text = (i + 1).ToString();
				lvi.SubItems[1].Text = opsList.Items[i].Tag.ToString();
                if (lvi.Tag is FendevoOp && ((FendevoOp)lvi.Tag).Parameterized)
				{
					parameterizedOp = (FendevoOp) lvi.Tag;
					lvi.Font = PARAMETERIZED_OP_FONT;
				} else
				{
					lvi.Font = NORMAL_OP_FONT;
				}
			}
			foreach (ListViewItem lvit in opsList.Items)
			{
				if (lvit.Selected)
				{
					lvit.ForeColor = SELECTED_ITEM_FORECOLOR;
					lvit.BackColor = SELECTED_ITEM_BACKCOLOR;
				}
			}

			// Alternative rows are only restyled while that list is shown.
			if (altOpsList.Visible)
			{
				for ( int i=0; i < altOpsList.Items.Count; i++ )
				{
					lvi = altOpsList.Items[i];
					lvi.BackColor = OP_BACKCOLOR;
					lvi.ForeColor = OP_FORECOLOR;
					lvi.SubItems[0].Text = altOpsList.Items[i].Tag.ToString();
					lvi.Font = PARAMETERIZED_OP_FONT;
					if (lvi.Tag is FendevoOp && parameterizedOp != null && parameterizedOp.SameOperation(lvi.Tag as FendevoOp))
					{
						lvi.Font = new Font(PARAMETERIZED_OP_FONT, FontStyle.Bold|FontStyle.Italic);
					}
				}
				foreach (ListViewItem lvit in altOpsList.SelectedItems)
				{
					lvit.ForeColor = SELECTED_ITEM_FORECOLOR;
					lvit.BackColor = SELECTED_ITEM_BACKCOLOR;
				}
			}
		}
		/// <summary>
		/// The delete item is shown only to holders of the developer license feature.
		/// </summary>
		private void alternativeOperationsContextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.deleteAlternativeOpButton.Visible = SVLicenseControl.Instance.Check(SVLicenseControl.DeveloperFeature);
			this.deleteAlternativeOpButton.Enabled = this.altOpsList.SelectedItems.Count >= 0;
		}

		private void button_Click(object sender, System.EventArgs e) { }

		/// <summary>
		/// The designer wires this to both lists. During an edit, a selection change reopens the
		/// editor: in Create view on the lowest selected row, otherwise through the parameterize
		/// dialog.
		/// </summary>
		private void opsList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (IsUpdatingAnOperation) //if we're called while we're managing an operation, we should help move the operation to its new home
			{
				if (this.viewMode == View.Create)
					this.editPrimaryOpButton_Click(sender, e);
				else
					this.parameterizePrimaryOpButton_Click(sender, e);
			}
			UpdateEnabledButtons();
			UpdateList();
		}

		private void singleFrameCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			offsetBase.Enabled = singleFrameCheckBox.Checked;
			offsetValue.Enabled = singleFrameCheckBox.Checked;
		}

		/// <summary>
		/// Changing the base resets the value to 0 and flips the allowed range: "first" allows 0 to
		/// Int32.MaxValue, and "last" allows Int32.MinValue to 0.
		/// </summary>
		private void offsetBase_SelectedIndexChanged(object sender, EventArgs e)
		{
			offsetValue.Value = 0;
			if (offsetBase.SelectedIndex == 0)
			{
				offsetValue.Minimum = 0;
				offsetValue.Maximum = Int32.MaxValue;
			} else
			{
				offsetValue.Minimum = Int32.MinValue;
				offsetValue.Maximum = 0;
			}
		}

		private void opsList_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{	// For finding the first item in the full operation list that is moved downward.
			//	Instead of removing the items first (which messes up ListView.SelectedItems's ordering & selection),
			//	find the items' original positions first.
			opsList.DragDropEnabled = !this.IsUpdatingAnOperation;
			if (IsUpdatingAnOperation)
				return;

			System.Windows.Forms.ListView.SelectedListViewItemCollection draggedItems = e.Data.GetData("SelectedItems") as System.Windows.Forms.ListView.SelectedListViewItemCollection;
			if (draggedItems == null)
			{
				return;
			}

			dragFromIndex = opsList.Items.Count;
			foreach (System.Windows.Forms.ListViewItem lvi in draggedItems)
			{
				int itemIndex = opsList.Items.IndexOf(lvi);
				if (itemIndex < dragFromIndex)				// Find the first item index that needs to be updated.
				{
					dragFromIndex = itemIndex;
				}
			}
			draggedFromItem = opsList.Items[dragFromIndex];
		}

		/// <summary>
		/// Scrolls to the lower of the first moved row's old and new indices. For example, a move
		/// from 5 to 2 and a move from 2 to 5 both show row 2. It then clears the drag record and
		/// marks the recipe changed.
		/// </summary>
		private void opsList_ItemDragged(object sender, System.EventArgs e)
		{
			if (IsUpdatingAnOperation)
				return;

			if (draggedFromItem == null)
			{
				return;
			}

			int changedIndex = opsList.Items.IndexOf(draggedFromItem);
			int lowestIndex = changedIndex;
			if (lowestIndex > dragFromIndex)
			{
				lowestIndex = dragFromIndex;
			}

			dragFromIndex = -1;
			draggedFromItem = null;

			hasRecipeChanged = true;
			UpdateList();
			opsList.EnsureVisible(lowestIndex);
		}

		/// <summary>
		/// BeginUpdate and EndUpdate suspend repainting while the rows are removed one by one.
		/// </summary>
		private void deleteButton_Click(object sender, System.EventArgs e)
		{
			opsList.BeginUpdate();
			foreach (ListViewItem lvi in opsList.SelectedItems)
			{
				opsList.Items.Remove(lvi);
			}
			opsList.EndUpdate();
			UpdateEnabledButtons();
			UpdateList();
			hasRecipeChanged = true;
		}

		/// <summary>
		/// Marks the recipe changed even when nothing was selected.
		/// </summary>
		private void deleteSelectedItems( System.Windows.Forms.ListView selectedItemsList)
		{
			if (selectedItemsList.SelectedItems != null)
			{
				foreach (ListViewItem lvi in selectedItemsList.SelectedItems)
				{
					selectedItemsList.Items.Remove(lvi);
				}
			}
			UpdateEnabledButtons();
			hasRecipeChanged = true;
		}
		private void editButton_Click(object sender, System.EventArgs e)
		{
			editPrimaryOpButton_Click(sender, e);
		}
		
		private void alternativeOperationsContextMenu_Opened(object sender, System.EventArgs e)
		{

		}

		[Spec(573)]
		private void deletePrimaryOperationButton_Click(object sender, System.EventArgs e)
		{
			deleteSelectedItems(opsList);
		}

		/// <summary>
		/// The alternative that matches the parameterized primary op is taken out before the delete
		/// and added back at the end of the list, so it survives and only its position changes.
		/// </summary>
		private void deleteAlternativeOpButton_Click(object sender, System.EventArgs e)
		{
			FendevoOp parameterizedPrimaryOp = this.ParameterizedPrimaryOp;
			ListViewItem vw = null;
			if (parameterizedPrimaryOp != null)
			{
				foreach (ListViewItem lvi in altOpsList.Items)
				{
					if (lvi.Tag as FendevoOp != null && (lvi.Tag as FendevoOp).SameOperation(parameterizedPrimaryOp))
					{
						vw = lvi;
						break;
					}
				}
				this.altOpsList.Items.Remove(vw); //we do this _before_ deleting the selected items.  otherwise, deleting the parameterized op will no longer update the primary op
			}
			deleteSelectedItems(altOpsList);
			if (vw != null)
				this.altOpsList.Items.Add(vw);
		}

		/// <summary>
		/// Does nothing in NoFovView or when no FendevoOp row is selected. Otherwise it enters
		/// Updating on the lowest selected row and opens a clone in the edit pane, so the row
		/// itself is unchanged until HandleOpAction writes the result back.
		/// </summary>
		[Spec(573)]
		private void editPrimaryOpButton_Click(object sender, System.EventArgs e)
		{
			if (this.NoFovView)
				return;

			int lowestIndex = GetLowestSelectedIndex(opsList);
			if (lowestIndex >= 0 && opsList.Items[lowestIndex].Tag is FendevoOp)
			{
				ActiveNavPane.SelectedPanel = editPane;
				actionState = State.Updating;
				editPane.ViewMode = FendevoOpParamsPanel.OpViewMode.Update;
				updatingOpIndex = lowestIndex;
				FendevoOp toUpdate = ((FendevoOp)((opsList.Items[lowestIndex].Tag as FendevoOp).Clone()));
				if (!ValbeVio.MainGUI.Settings.IsSupportLicensed && toUpdate.op.SupportOnly)
					return;
				editPane.Preview = SVEnhancement.preview;
				this.editPane.ViewMode = FendevoOpParamsPanel.OpViewMode.Update;
				editPane.ShowOp(toUpdate, false, true, false, false, SVLicenseControl.Instance.Check(SVLicenseControl.DeveloperFeature));
				
				ActiveNavPane.ShowParamTab(toUpdate.DisplayedOpName);
				editPane.BringToFront();
				editPane.Visible = true;

				UpdateList();
				UpdateEnabledButtons();
			}
		}

		/// <summary>
		/// Works on a clone marked Parameterized and shows a modal setup dialog on the frame's
		/// field list. When the dialog closes, every row's op has its flag cleared and the clone
		/// takes the row, so at most this row stays parameterized. A copy of the clone is then
		/// stored in the matching alternative row, or added as a new alternative.
		/// </summary>
		[Spec(574)]
		[Spec(573)]
		private void parameterizePrimaryOpButton_Click(object sender, EventArgs e)
		{
			int lowestIndex = GetLowestSelectedIndex(opsList);
			if (lowestIndex >= 0 && opsList.Items[lowestIndex].Tag is FendevoOp)
			{
				FendevoOp toUpdate = (FendevoOp)(opsList.Items[lowestIndex].Tag as FendevoOp).Clone();
				if (!ValbeVio.MainGUI.Settings.IsSupportLicensed && toUpdate.op.SupportOnly)
					return;
				toUpdate.Parameterized = true;
                RecognitionFrame recognitionFrame = this.ParentForm as RecognitionFrame;
                if (recognitionFrame == null || recognitionFrame.FList == null)
                    return;
				EnhancementOpViewModel vm = new EnhancementOpViewModel(toUpdate, false);
                vm.TargetImage = new FieldListSource(recognitionFrame.FList);
				var window = WPFUtil.CreateDialogWindow(new ParameterSetupView() { ViewModel = vm,
				                                                                   HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
				                                                                   VerticalAlignment = System.Windows.VerticalAlignment.Top,
				                                                                  }, String.Format("Parameterizing {0}", toUpdate.DisplayedOpName));
				window.SizeToContent = System.Windows.SizeToContent.Width;
				// The Loaded handler pins MinWidth and MaxWidth to the content-sized width, so
				// only the height can change.
				window.Loaded += new System.Windows.RoutedEventHandler(setupWindow_Loaded);
				window.ResizeMode = System.Windows.ResizeMode.CanResize;
				window.ShowDialog();
				FendevoOp[] opList = GetListFendevoOps(opsList);
				for (int i = 0; i < opList.Length; i++)
				{
					if (opList[i] != null)
					{
						opList[i].Parameterized = false;
					}
				}
				opsList.Items[lowestIndex].Tag = toUpdate;

				ListViewItem primaryOp = getAlternativeOpsView(toUpdate);
				if (primaryOp != null)
					primaryOp.Tag = toUpdate.Clone();
				else
					AddAlternativeOperation(toUpdate.Clone() as FendevoOp);

				UpdateEnabledButtons();
				UpdateList();
				UpdateEnabledButtons();
			}
		}

		private void setupWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			var window = sender as System.Windows.Window;
			window.MinWidth = window.Width;
			window.MaxWidth = window.Width;
		}

		/// <summary>
		/// Double-click follows the view: editing in Create view, parameterizing in Update view,
		/// and nothing while alternatives are being selected.
		/// </summary>
		private void opsList_DoubleClick(object sender, System.EventArgs e)
		{
			if (!IsSelectingAlternatives)
			{
				if (viewMode == View.Create)
				{
					editPrimaryOpButton_Click(sender, e);
				} else if (viewMode == View.Update)
				{
					parameterizePrimaryOpButton_Click(sender, e);
				}
			}
		}

		//executed on op execution error, executed when the editing of an operation is done, pressing 'x' in the parameterize op panel
		private void CancelEditing(object sender, System.EventArgs e)
		{
			updatingOpIndex = -1;
			actionState = State.Adding;
			ActiveNavPane.ShowFunctionTab();
			// After cancelling, the nav pane is usable unless the panel is in Update view and not
			// selecting alternatives.
			ActiveNavPane.Enabled = (IsSelectingAlternatives || ! (this.ViewMode == View.Update));
			// updatingOpIndex is -1 by now, so this turns dragging back on.
			this.opsList.DragDropEnabled = !this.IsUpdatingAnOperation;
		}

		[Spec(553)]
		private void saveButton_Click(object sender, EventArgs e)
		{
			SaveOperations(saveAll: true, forceOverride: false);
		}
		/// <summary>
		/// The designer wires this to the configuration controls, so changing the fixed-frame
		/// offset or the teaching-image box marks the recipe unsaved.
		/// </summary>
		private void recipeParameterChanged(object sender, EventArgs e)
		{
			hasRecipeChanged = true;
		}

		/// <summary>
		/// Items whose Tag is not an IOperator are ignored. Each click builds a fresh op. Create
		/// view opens it ready to execute; other views open it for parameterizing, with ShowOp
		/// options that depend on the developer license feature.
		/// </summary>
		public void HandleNavPaneClicked(FendevoOpParamsPanel clickedPane, BaseItem clickedItem)
		{
			IOperator clickedOperator = clickedItem.Tag as IOperator;
			if (clickedOperator == null)
			{
				return;
			}

			FendevoOp clickedOp =  new FendevoOp(clickedOperator);
			navPane.TitleText = clickedOp.DisplayedOpName;

			if (ViewMode == View.Create)
			{
				if (clickedItem.Tag != null)
				{
					ActiveNavPane.SelectedPanel = editPane;
					editPane.BringToFront();
					editPane.ViewMode = FendevoOpParamsPanel.OpViewMode.Execute;
					editPane.Visible = true;
					editPane.ShowOp(clickedOp, false, true, false, false, SVLicenseControl.Instance.Check(SVLicenseControl.DeveloperFeature));
					editPane.Preview = SVEnhancement.preview;
				}
			} else
			{
				if (clickedItem.Tag != null)
				{
					ActiveNavPane.SelectedPanel = editPane;
					editPane.BringToFront();
					editPane.ViewMode = FendevoOpParamsPanel.OpViewMode.Parameterize;
					editPane.Visible = true;

					if (SVLicenseControl.Instance.Check(SVLicenseControl.DeveloperFeature))
					{
						editPane.ShowOp(clickedOp, false, true, true, false);
					} else
					{
						editPane.ShowOp(clickedOp, false, false, false, true);
					}

					clickedPane.Preview = SVEnhancement.preview;
				}
			}
		}
		private void saveSelectedPrimaryOpsButton_Click(object sender, EventArgs e)
		{
			SaveOperations(false, false);
		}
		/// <summary>
		/// Switching between MDI children is locked while the modal picker is open, and the
		/// previous lock state is restored even if the picker throws. A cancelled pick sets
		/// LearningSet to null.
		/// </summary>
		private void addFOVButton_Click(object sender, EventArgs e)
		{
            bool lockMdiChildState = MainForm.Instance.LockMdiChild;
            try
            {
                MainForm.Instance.LockMdiChild = true;
                LearningSet = GetLearningImage();
            }
            finally
            {
                MainForm.Instance.LockMdiChild = lockMdiChildState;
            }
            ValbeVio.SVEnhancement.Views.EnhancementRecipeFrame recipeFrame = MainForm.GetParentForm(this) as ValbeVio.SVEnhancement.Views.EnhancementRecipeFrame;
            if (recipeFrame != null && this.LearningSet != null)
            {
                recipeFrame.Model = this.LearningSet;
                recipeFrame.UpdateVisibleControls();
            }
            this.UpdateVisibleItems();
            this.UpdateEnabledButtons();
            SVEnhancement.Instance.HookUpHandlers(recipeFrame); //added to toggle the FOV preview items in the sidepanel
		}

		/// <summary>
		/// Toggles alternative selection. Entering it drops any edit in progress by clearing
		/// updatingOpIndex; both directions return to Adding and to the function tab.
		/// </summary>
		private void selectAlternativeOperationsButton_Click(object sender, EventArgs e)
		{
			IsSelectingAlternatives = !IsSelectingAlternatives;
			if (IsSelectingAlternatives)
			{
				this.selectAlternativeOperationsButton.Text = "Done";
				actionState = State.Adding;
				ActiveNavPane.ShowFunctionTab();
				updatingOpIndex = -1;
			} else
			{
				this.selectAlternativeOperationsButton.Text = "Select Ops";
				actionState = State.Adding;
				ActiveNavPane.ShowFunctionTab();
			}
			UpdateEnabledButtons();
		}

		/// <summary>
		/// A parent form that is not an EnhancementRecipeFrame is closed at once. Otherwise,
		/// unsaved changes outside wizard mode prompt to save. If the save was cancelled
		/// (hasRecipeChanged still set), closing is cancelled too. With CancelEventArgs the
		/// decision goes into Cancel; otherwise the form is closed directly.
		/// </summary>
		public void closeButton_Click(object sender, EventArgs e)
		{
			Form parentForm = (Form)this.FindForm();
			bool cancel = false;
			if (! (parentForm is ValbeVio.SVEnhancement.Views.EnhancementRecipeFrame))
			{
				parentForm.Close();
				return;
			}

			if (hasRecipeChanged && !CoreModule.InWizardMode)
			{
				DialogResult result = MessageBox.Show("Would you like to save your changes?", "Save Recipe?", MessageBoxButtons.YesNoCancel);
				if (result == DialogResult.Yes)
				{
					SaveOperations(true, false);
					if (hasRecipeChanged)
						cancel = true;
				} else if (result == DialogResult.Cancel)
				{
					cancel = true;
				} else if (result == DialogResult.No)
				{
					this.hasRecipeChanged = false;
				}
			}
			if (e is System.ComponentModel.CancelEventArgs)
				((System.ComponentModel.CancelEventArgs)e).Cancel = cancel;
			else if (! cancel)
				((RecognitionFrame)parentForm).Close();
		}

		private void EnhancementOpsPanel_ParentChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// During an edit, any click puts the selection back on the row being edited alone.
		/// </summary>
		private void opsList_Click(object sender, EventArgs e)
		{
			//Keep the updating op selected when the user selects a different task from the list
			if (this.IsUpdatingAnOperation)
			{
				foreach (ListViewItem lvi in this.opsList.Items)
				{
					if (lvi != this.opsList.Items[this.updatingOpIndex] && lvi.Selected)
						lvi.Selected = false;
				}
                this.opsList.Items[this.updatingOpIndex].Selected = true;
				this.UpdateEnabledButtons();
				this.UpdateList();
			}
		}

		/// <summary>
		/// The first parameterized primary row receives a clone of the lowest selected alternative;
		/// nothing happens if either is missing.
		/// </summary>
		private void replaceWithAlternateButton_Click(object sender, EventArgs e)
		{
			if (opsList.Items.Count <= 0 || altOpsList.Items.Count <= 0)
				return;

			FendevoOp[] primaryOps = GetListFendevoOps(opsList);

			int memberIndex = -1;
			for (int i=0; i < primaryOps.Length; i++)
			{
				if (primaryOps[i] != null && primaryOps[i].Parameterized)
				{
					memberIndex = i;
					break;
				}
			}

			int indexFromAltOpsList = GetLowestSelectedIndex(altOpsList);
			if (memberIndex < 0 || indexFromAltOpsList < 0)
			{
				return;
			}

			FendevoOp parameterizedOp = altOpsList.Items[indexFromAltOpsList].Tag as FendevoOp;
			opsList.Items[memberIndex].Tag = (FendevoOp)(parameterizedOp.Clone( ) as FendevoOp);
			UpdateList();
		}

		[Spec(562)]
		public void HandleOpExecuted(System.Object sender, System.EventArgs e)
		{
			HandleOpAction(this.editPane);
		}
		/// <summary>
		/// Returns true when the state is Adding, Updating or Parameterizing, even if the user
		/// declined or the apply failed, and false for any other state.
		/// </summary>
		public bool HandleOpAction(FendevoOpParamsPanel involvedPanel)
		{
			// Gives a copy of the operation to a new object.
			FendevoOp toExecute = (FendevoOp) (involvedPanel.OpInfo.Clone() as FendevoOp);
			hasRecipeChanged = true;

			opsList.DragDropEnabled = true;

			switch (actionState)
			{
				case State.Adding:
					// While selecting alternatives, the op is not applied. It is marked
					// Parameterized and stored in the alternative list, replacing the matching
					// row's op. When it matches the parameterized primary op, the user must
					// confirm before that primary row is replaced too.
					if (isSelectingAlternatives)
					{
						toExecute.Parameterized = true;
						ListViewItem primaryOp = getPrimaryParameterizedOpView();
						if ( primaryOp != null && toExecute.SameOperation((FendevoOp)primaryOp.Tag) )
						{
							DialogResult result = MessageBox.Show("You've specified the same operation as the primary parameterized op.  Do you want to replace the primary op?", "Replace existing parameterized op", MessageBoxButtons.YesNo);
							if (result != DialogResult.Yes)
							{
								return true;
							} else
							{
								primaryOp.Tag = (FendevoOp) toExecute.Clone();
							}
						}
						ListViewItem vw = getAlternativeOpsView(toExecute);
						if (vw == null)
							this.AddAlternativeOperation(toExecute);
						else
							vw.Tag = toExecute;
						UpdateList();
					} else if (toExecute.InputIsOutput && toExecute.op.NoInPlace)
					{
						// Ops flagged NoInPlace are refused outright when input and output are the
						// same image.
						System.Windows.Forms.MessageBox.Show("This operation does not support same input and output images.", "Input and output images are same", MessageBoxButtons.OK);
						return true;
					}
					else if (!toExecute.InputIsOutput || MessageBox.Show("An input image will be overwritten as an output image.  Do you want to proceed?", "Warning: Input and output image are the same.", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
					{
						// The op is listed only after a successful apply; AddOp clones it again
						// before storing.
						if (ApplyOperation(toExecute, involvedPanel.executionRange))
						{
							AddOp(toExecute);

                            RecognitionFrame recognitionFrame = this.ParentForm as RecognitionFrame;
                            if (recognitionFrame != null && recognitionFrame.FList != null)
                            {
                                // A mask output is switched on in the viewer so its result is
                                // visible; a mask index of -1 is skipped.
                                ChannelMaskPair outputImage = toExecute.OutputImage;
                                if (outputImage != null && outputImage.Mask != -1)
                                {
                                    MaskDataItem mdi = recognitionFrame.ViewerVM.SelectedField.GetMask(outputImage.Channel, outputImage.Mask);
                                    if (mdi != null)
                                        mdi.IsShowing = true;
                                }
                            }
                        }
					}
					return true;
				case State.Updating:
					// A failed apply keeps the Updating state and row index, so the user can
					// adjust and run again.
					if (ApplyOperation(toExecute, involvedPanel.executionRange))
					{
                        RecognitionFrame recognitionFrame = this.ParentForm as RecognitionFrame;
                        if (recognitionFrame != null && recognitionFrame.FList != null && toExecute != null && toExecute.OutputImage != null)
                        {
                            ChannelMaskPair outputImage = toExecute.OutputImage;
                            if (outputImage != null && outputImage.Mask != -1)
                            {
                                MaskDataItem mdi = recognitionFrame.ViewerVM.SelectedField.GetMask(outputImage.Channel, outputImage.Mask);
                                if (mdi != null)
                                    mdi.IsShowing = true;
                            }
                        }
                        
						
						// The edited row gets the executed op, and the state returns to Adding
						// with the pane back in Execute mode.
						opsList.Items[updatingOpIndex].Tag = toExecute;
						actionState = State.Adding;
						involvedPanel.ViewMode = FendevoOpParamsPanel.OpViewMode.Execute;
						updatingOpIndex = -1;
						ActiveNavPane.ShowFunctionTab();
						UpdateList();
						UpdateEnabledButtons();
					}
					return true;
				case State.Parameterizing:
					// Not implemented yet.
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Events are marshalled to the UI thread, and args that are not channel/mask args are
		/// ignored. Display-only event types are dropped unless recording is on. Nothing is
		/// recorded in Update view.
		/// </summary>
		public void HandleImageOperation(EventArgs imageOperation)
		{
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new Proc<EventArgs>(HandleImageOperation), imageOperation);
				return;
			}
			ChannelMaskEventArgs convertedArgs = imageOperation as ChannelMaskEventArgs;
			if (convertedArgs == null)
			{
				return;
			}

			if (! this.RecordCMOps && (convertedArgs.Type == ChannelMaskEventArgs.ChannelMaskEventType.ShowMaskLabels ||
									convertedArgs.Type == ChannelMaskEventArgs.ChannelMaskEventType.ToggleMaskOn ||
									convertedArgs.Type == ChannelMaskEventArgs.ChannelMaskEventType.ToggleMaskOff ||
									convertedArgs.Type == ChannelMaskEventArgs.ChannelMaskEventType.IncludeChannelRGB ||
									convertedArgs.Type == ChannelMaskEventArgs.ChannelMaskEventType.ExcludeChannelRGB ||
									convertedArgs.Type == ChannelMaskEventArgs.ChannelMaskEventType.HideMaskLabels))
			{
				return;
			}

			// The recipe is marked changed even in Update view, where nothing is recorded.
			hasRecipeChanged = true;
			if (convertedArgs != null && viewMode != View.Update)
			{
				switch (convertedArgs.Type)
				{
					// If the last row is the op with that ID, and its inputs 1 and 2 equal this
					// event's channel and mask indices, that row is removed before the toggle is
					// recorded.
					case ChannelMaskEventArgs.ChannelMaskEventType.ToggleMaskOff: //attempt to indirectly parameterize the operation if possible
                        if (this.opsList.Items.Count > 0)
                        {
							FendevoOp lastOp = this.opsList.Items[this.opsList.Items.Count - 1].Tag as FendevoOp;
							if (lastOp != null && lastOp.ID == new Guid("{5E6694D9-6815-421C-BCD1-4DDE8374CE0A}")) //operation is subtract
							{
								if ((int)lastOp.GetParameter(lastOp.op.GetInput(1)) == convertedArgs.ChannelIndex && (int)lastOp.GetParameter(lastOp.op.GetInput(2)) == convertedArgs.MaskIndex)
								{
									this.opsList.Items.RemoveAt(this.opsList.Items.Count - 1);
								}
							}
                        }
                        AddPrimaryOperation(imageOperation);
                        break;
					case ChannelMaskEventArgs.ChannelMaskEventType.Rename:
						//special format for the ChannelMaskRenameEventArgs to keep our old names in memory if they change to the same thing. 
						ChannelMaskRenameEventArgs channelMaskRenameOperation = imageOperation as ChannelMaskRenameEventArgs;
						// A rename to the same name is not recorded.
						if (channelMaskRenameOperation != null && !channelMaskRenameOperation.OldName.Equals(channelMaskRenameOperation.NewName))
						{
							AddPrimaryOperation(channelMaskRenameOperation);
						}
						break;
					case ChannelMaskEventArgs.ChannelMaskEventType.SetColor:
					case ChannelMaskEventArgs.ChannelMaskEventType.SetActiveChannel:
						break;
					default:
						// Events raised during automatic batch changes are not recorded.
						if (ChannelMaskDisplayController.AutomaticBatchChangeMode)
							break;
						else
							AddPrimaryOperation(imageOperation);
						break;
				}
			}
		}

		/// <summary>
		/// Off the UI thread, the call is re-queued with both arguments. Outside Update view, the
		/// color change is recorded as an operation.
		/// </summary>
		public void HandleChannelMaskColorChanged(object sender, ChannelMaskColorChangeEventArgs e)
		{
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new Proc<object,ChannelMaskColorChangeEventArgs>(HandleChannelMaskColorChanged), sender, e);
				return;
			}
			hasRecipeChanged = true;
			if (viewMode != View.Update)
				AddPrimaryOperation(e);
		}

		/// <summary>
		/// An existing name keeps its old value, since the table is not overwritten, but the name
		/// is still added to variableNames.
		/// </summary>
		public void AddVariable(string name, object value)
		{
			if (! temporaryVariableTable.ContainsKey(name))
			{
                temporaryVariableTable.Add(name, value);
				UpdateList();
            }
            if (!variableNames.Contains(name))
                variableNames.Add(name);
        }

		/// <summary>
		/// Every string operand equal to the old name is rewritten in place in each listed op. The
		/// keys are copied to an array first so values can be assigned while iterating. The table
		/// entry moves only when its value is non-null. variableNames is left unchanged.
		/// </summary>
		public void RenameVariable(string originalName, string newName)
		{
			FendevoOp[] opList = GetListFendevoOps(opsList);
			for (int j = 0; j < opList.Length; j++)
			{
				if (opList[j] != null)
				{
					FendevoOp enhancementOp = opList[j];
					object[] operandKeys = new object[enhancementOp.OperandsInfo.Keys.Count];
					enhancementOp.OperandsInfo.Keys.CopyTo(operandKeys, 0);
					for (int k = 0; k < operandKeys.Length; k++)
					{
						if (enhancementOp.OperandsInfo[operandKeys[k]] is string && enhancementOp.OperandsInfo[operandKeys[k]].Equals(originalName))
						{
							enhancementOp.OperandsInfo[operandKeys[k]] = newName;
						}
					}
				}
			}
			object originalValue = temporaryVariableTable[originalName];
			if (originalValue != null) {
				temporaryVariableTable.Remove(originalName);
				temporaryVariableTable.Add(newName, originalValue);
			}
			UpdateList();
		}

		/// <summary>
		/// Operands that referenced the deleted variable are set to the integer 0.
		/// </summary>
		public void DeleteVariable(string deletedVariable)
		{
			FendevoOp[] opList = GetListFendevoOps(opsList);
			for (int j = 0; j < opList.Length; j++)
			{
				if (opList[j] != null)
				{
					FendevoOp enhancementOp = opList[j];
					object[] operandKeys = new object[enhancementOp.OperandsInfo.Keys.Count];
					enhancementOp.OperandsInfo.Keys.CopyTo(operandKeys, 0);
					for (int k = 0; k < operandKeys.Length; k++)
					{
						if (enhancementOp.OperandsInfo[operandKeys[k]] is string && enhancementOp.OperandsInfo[operandKeys[k]].Equals(deletedVariable))
						{
							enhancementOp.OperandsInfo[operandKeys[k]] = 0;
						}
					}
				}
			}
			temporaryVariableTable.Remove(deletedVariable);
			UpdateList();
		}

		/// <summary>
		/// Removes the button column and the configuration tab, and turns off the context menu,
		/// column reordering and drop, so the list only displays the op history.
		/// </summary>
		public void ConvertToHistoryPanel()
		{
			operationsTab.Text = "Operation History";
			tableLayoutPanel1.Controls.Remove(this.mainButtonsPanel);
			mainTabControl.Tabs.Remove(configurationsTab);
			mainTabControl.Controls.Remove(this.configurationTabPanel);

			opsList.ContextMenuStrip = null;
			opsList.AllowColumnReorder = false;
			opsList.AllowDrop = false;
		}
        /// <summary>
        /// Runs the selected ops over ZTRange.Infinite, then turns on each mask output in the
        /// viewer.
        /// </summary>
        [Spec(573)]
        private void applySelectedOpsButton_Click(object sender, EventArgs e)
        {
            Object[] selectedOps = GetSelectedListOperations(this.opsList);
            ApplyOperations(selectedOps, ZTRange.Infinite);
            RecognitionFrame recognitionFrame = this.ParentForm as RecognitionFrame;
            if (recognitionFrame != null && recognitionFrame.FList != null)
            {
                foreach (Object o in selectedOps)
                {
                    FendevoOp appliedOp = o as FendevoOp;
                    if (appliedOp != null && appliedOp.OutputImage != null)
                    {
                        ChannelMaskPair outputImage = appliedOp.OutputImage;
                        if (outputImage.Mask != -1)
                        {
                            MaskDataItem mdi = recognitionFrame.ViewerVM.SelectedField.GetMask(outputImage.Channel, outputImage.Mask);
                            if (mdi != null)
                                mdi.IsShowing = true;
                        }
                    }
                }
            }
        }
		private string[] GetTeachingImageMeasurementLabels()
		{
			String[] measurementLabels = null;
			return measurementLabels;
		}

		/// <summary>
		/// Clicking the switch image flips recording of channel/mask display events.
		/// </summary>
		private void label2_Click(object sender, EventArgs e)
		{
			RecordCMOps = !RecordCMOps;
		}
	}
}
