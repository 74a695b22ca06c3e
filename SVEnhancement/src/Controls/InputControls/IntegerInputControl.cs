/*
 * Edits one integer operator parameter as either a slider value or a named variable, and writes
 * the choice into the parent panel's OpInfo.OperandsInfo under the pin's name. A designer-built
 * instance acts as a prototype: its SpawnNewControl builds configured instances through the
 * private constructor, which reads the constraints and any stored operand through ResolveOperand.
 * After that, slider moves call CaptureValue. The combo box handlers track a typed name in
 * newVariableName and commit it to variableName on Enter, focus loss or list selection, adding new
 * names to the panel's shared VariableNames list. A string in OperandsInfo means a variable
 * binding; any other value is read as an int.
 */
using ValbeVio.MainGUI.Utility;
using ValbeVio.SVEnhancement.Controls;
using DravoNia.Modeling;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace ValbeVio.SVEnhancement.Controls.InputControls
{
    public class IntegerInputControl : FendevoOpInputOutput
    {
        /// <summary>
        /// Slider upper bound used until ResolveOperand applies a maximum from the input
        /// constraints.
        /// </summary>
        protected const int DEFAULT_MAX_INT = 65535;

        /// <summary>
        /// Percent width of column 1, which holds the variable name box, while no variable is
        /// bound; HandleVariableChanged widens that column to 100 once a name is typed.
        /// </summary>
        static int VARIABLE_NAME_BOX_WIDTH = 30;

        private const int MAX_VARIABLE_NAME_LENGTH = 20;

        /// <summary>
        /// Name currently typed or picked in the box; it becomes variableName only when Enter,
        /// focus loss or a list selection commits it.
        /// </summary>
        private string newVariableName = FendevoOpParamsPanel.NO_ENTRY;

        private IContainer components;

        private TableLayoutPanel controlPanel;

        private TableLayoutPanel valueLayoutPanel;

        private SingleComboTrackBar valueBar;

        private CheckBox parameterizedControl;

        private ComboBox variableNameBox;

        /// <summary>
        /// True while a rename or delete MessageBox is open, because the modal box takes focus and
        /// HandleVariableNameLostFocus would otherwise register the name before it is confirmed.
        /// </summary>
        private bool isDialogShowing;

        private Label seperatorLabel;

        private Label parameterNameLabel;

        /// <summary>
        /// Constructor intended for use with designer.
        /// </summary>
        public IntegerInputControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructor intended as a one-shot to fill out a value controller that is not sitting on the shared list.
        /// This constructor fills in the proper values and Visibilities based on the parameters.
        /// At the end, it redraws the control to present the proper face.
        /// </summary>
        /// <param name="parentPanel">The panel that holds this value control.</param>
        /// <param name="showingParameters">A VisibilitySettings object that describes what each ValueControl should show.</param>
        /// <param name="parameter">The parameter of the operator that this control captures value for.</param>
        private IntegerInputControl(FendevoOpParamsPanel parentPanel, VisibilitySettings showingParameters, OperatorPin parameter)
        {
            InitializeComponent();
            this.parentPanel = parentPanel;
            this.ioSpecifier = parameter;
            // Gives the checkbox to the base class under its own field, so base visibility code
            // can reach it.
            this.parameterizeCheckBox = parameterizedControl;
            // Default range until ResolveOperand narrows it.
            this.valueBar.Minimum = 0;
            this.valueBar.Maximum = DEFAULT_MAX_INT;
            this.parameterNameLabel.Text = ioSpecifier.Name;
            // LostFocus is wired here rather than in InitializeComponent, so only instances made
            // through this constructor commit names on focus loss.
            this.variableNameBox.LostFocus += HandleVariableNameLostFocus;
            // Must run before the name box is filled, because it loads variableName from a stored
            // string operand.
            ResolveOperand();
            // When this text differs from the box's current text, TextChanged fires, so
            // HandleVariableChanged runs before the column width below is set.
            this.variableNameBox.Text = variableName;
            this.controlPanel.ColumnStyles[1].Width = VARIABLE_NAME_BOX_WIDTH;
            this.newVariableName = this.variableName;
            base.UpdateVisibleControls();
        }

        /// <summary>
        /// Applies the pin's input constraints to the slider and loads any operand already stored
        /// for this pin, either as a variable name or as a slider value.
        /// </summary>
        public override void ResolveOperand()
        {
            // Capture is true when the operator already holds a value for this pin; in that case
            // the stored value wins over the constraint default.
            bool Capture = !parentPanel.OpInfo.IsParameterEmpty(ioSpecifier);
            InputAttribute constraints = ioSpecifier.GetInputAttributes();
            // When resolving the attributes returns true, the control registers itself under its
            // pin in inputDependentParameters; the ContainsValue test stops a second call from
            // adding it again.
            if (parentPanel.resolveInputAttributes(parentPanel.OpInfo.op, ioSpecifier, ref constraints)
                && !this.parentPanel.inputDependentParameters.ContainsValue(this))
            {
                this.parentPanel.inputDependentParameters.Add(this.ioSpecifier, this);
            }
            // NaN marks an unset limit. Set limits are truncated to int, so a MinValue of 2.9
            // gives 2, and limits are applied before any value is assigned.
            if (!double.IsNaN(constraints.MinValue))
            {
                this.valueBar.Minimum = (int)constraints.MinValue;
            }
            if (!double.IsNaN(constraints.MaxValue))
            {
                this.valueBar.Maximum = (int)constraints.MaxValue;
            }
            if (!Capture && !double.IsNaN(constraints.DefaultValue))
            {
                this.valueBar.Value = (int)constraints.DefaultValue;
            }

            if (Capture)
            {
                // A stored string is a variable binding; anything else must unbox as int, or the
                // cast throws.
                if (parentPanel.OpInfo.OperandsInfo[ioSpecifier.Name] is string)
                {
                    variableName = parentPanel.OpInfo.OperandsInfo[ioSpecifier.Name] as string;
                }
                else
                {
                    this.valueBar.Value = (int)parentPanel.OpInfo.OperandsInfo[ioSpecifier.Name];
                }

            }
            // Large ranges get a steeper slider curve. If Maximum exceeds TRACK_BAR_EXPONENT_MAX
            // by 12000, 12000 / 5000 is 2 by integer division, and adding 1 gives 3. An excess of
            // 3000 gives 1, and the result never exceeds 3.
            if (valueBar.Maximum > TRACK_BAR_EXPONENT_MAX)
            {
                this.valueBar.Exponent = Math.Min((double)(((valueBar.Maximum - TRACK_BAR_EXPONENT_MAX) / 5000) + 1), 3d);
            }
        }

        /// <summary>
        /// A bound variable takes precedence and its name is stored as a string. Only with NO_ENTRY
        /// is the slider's int stored, which matches the type test in ResolveOperand.
        /// </summary>
        public override void CaptureValue()
        {
            if (!variableName.Equals(FendevoOpParamsPanel.NO_ENTRY))
            {
                parentPanel.OpInfo.OperandsInfo[ioSpecifier.Name] = variableName;
                return;
            }
            parentPanel.OpInfo.OperandsInfo[ioSpecifier.Name] = valueBar.Value;
        }

        /// <summary>
        /// Only a control bound to the old name updates its pending name, box text and binding;
        /// others ignore the call.
        /// </summary>
        public override void HandleVariableRename(string oldVariableName, string newVariableName)
        {
            if (variableName.Equals(oldVariableName))
            {
                this.newVariableName = newVariableName;
                this.variableNameBox.Text = newVariableName;
                variableName = newVariableName;
            }
        }

        /// <summary>
        /// Unbinds this control when its variable is deleted, resetting the pending name and box
        /// text to NO_ENTRY so CaptureValue falls back to the slider.
        /// </summary>
        public override void HandleVariableDeleted(string deletedVariable)
        {
            if (variableName.Equals(deletedVariable))
            {
                variableName = FendevoOpParamsPanel.NO_ENTRY;
                newVariableName = variableName;
                variableNameBox.Text = variableName;
            }
        }

        public override FendevoOpInputOutput SpawnNewControl(FendevoOpParamsPanel parentPanel, VisibilitySettings showingParameters, OperatorPin parameter)
        {
            return new IntegerInputControl(parentPanel, showingParameters, parameter);
        }

        /// <summary>
        /// Runs the base visibility rules first, then hides the name box in Parameterize and Wizard
        /// views.
        /// </summary>
        protected override void UpdateVisibleControls()
        {
            base.UpdateVisibleControls();
            if (parentPanel.ViewMode == FendevoOpParamsPanel.OpViewMode.Parameterize || parentPanel.ViewMode == FendevoOpParamsPanel.OpViewMode.Wizard)
            {
                variableNameBox.Visible = false;
            }
        }

        /// <summary>
        /// Every slider change is written straight through to the operand.
        /// </summary>
        private void valueBar_ValueChanged(object sender, EventArgs e)
        {
            CaptureValue();
        }


        /// <summary>
        /// Runs on each edit of the box text. Returning to NO_ENTRY stores the slider value again
        /// and shrinks column 1. Any other text widens column 1 over the slider and stores the text
        /// as the operand without changing variableName.
        /// </summary>
        protected void HandleVariableChanged(object sender, EventArgs e)
        {
            ComboBox box = sender as ComboBox;
            newVariableName = box.Text.Trim();

            Control valueInput = valueBar;
            if (newVariableName.Equals(FendevoOpParamsPanel.NO_ENTRY))
            {
                valueBar_ValueChanged(valueInput, null);

                // Shrinks in steps of 5 and then snaps: from 100 the loop stops at 35, since 35 -
                // 5 is not above 30, and the final assignments give 30 and 70.
                if (controlPanel.ColumnStyles[1].Width != VARIABLE_NAME_BOX_WIDTH)
                {
                    var targetWidth = VARIABLE_NAME_BOX_WIDTH;
                    while (controlPanel.ColumnStyles[1].Width - 5 > targetWidth)
                    {
                        controlPanel.ColumnStyles[1].Width -= 5;
                        controlPanel.ColumnStyles[2].Width += 5;
                    }
                    controlPanel.ColumnStyles[1].Width = targetWidth;
                    controlPanel.ColumnStyles[2].Width = 100 - targetWidth;
                }
            }
            else
            {
                // Expands only from the exact narrow width, so later keystrokes of a name skip the
                // loop; the end state is 100 for the name box column and 0 for the slider column.
                if (controlPanel.ColumnStyles[1].Width == VARIABLE_NAME_BOX_WIDTH)
                {
                    var targetWidth = 100;
                    while (controlPanel.ColumnStyles[1].Width + 5 < targetWidth)
                    {
                        controlPanel.ColumnStyles[1].Width += 5;
                        controlPanel.ColumnStyles[2].Width -= 5;
                    }
                    controlPanel.ColumnStyles[1].Width = targetWidth;
                    controlPanel.ColumnStyles[2].Width = 0;
                }

                parentPanel.OpInfo.OperandsInfo[ioSpecifier.Name] = newVariableName;
            }
        }

        /// <summary>
        /// Commits a typed name on focus loss by adding it to the shared list when it is non-blank
        /// and not already listed; a name that is already listed is not adopted here.
        /// </summary>
        protected void HandleVariableNameLostFocus(object sender, EventArgs e)
        {
            if (!isDialogShowing && !parentPanel.VariableNames.Contains(newVariableName) && !newVariableName.Trim().Equals(""))
            {
                this.parentPanel.VariableNames.Add(newVariableName);
                variableName = newVariableName;
                if (newVariableName.Equals(""))
                {
                    variableName = FendevoOpParamsPanel.NO_ENTRY;
                    newVariableName = variableName;
                    variableNameBox.Text = variableName;
                }
            }
        }

        protected void HandleVariableNameKeyDown(object sender, KeyEventArgs e)
        {
            string message;
            // Kept before any branch reassigns variableName, for use by RenameVariable and
            // DeleteVariable.
            string oldName = variableName;
            if (e.KeyCode == Keys.Enter)
            {
                // Acts only when the typed name differs from the binding and is not NO_ENTRY. A
                // non-empty name offers a rename; an empty one offers a delete.
                if (!this.newVariableName.Equals(FendevoOpParamsPanel.NO_ENTRY) && !this.newVariableName.Equals(variableName))
                {
                    if (this.newVariableName.Length > 0)
                    {
                        this.isDialogShowing = true;
                        message = string.Format("Do you want to rename the instance of the variable \"{0}\" to \"{1}\"?" +
                            "\nThis will replace all instances of that variable in the current recipe.", variableName, newVariableName);
                        DialogResult result = MessageBox.Show(message, "Variable renaming", MessageBoxButtons.YesNoCancel);
                        this.isDialogShowing = false;
                        // No leaves the old variable in place and falls through, so the typed name
                        // is registered as a new variable below; Cancel keeps everything
                        // unchanged.
                        if (result == DialogResult.Yes)
                        {
                            parentPanel.RenameVariable(oldName, newVariableName);
                            variableName = newVariableName;
                        }
                        else if (result == DialogResult.Cancel)
                        {
                            return;
                        }
                    }
                    else
                    {
                        this.isDialogShowing = true;
                        message = string.Format("Do you want to delete the instance of the variable \"{0}\"?" +
                            "\nThis will delete all instances of that variable in the current recipe and set it to 0.", variableName);
                        DialogResult result = MessageBox.Show(message, "Variable deleting", MessageBoxButtons.YesNoCancel);
                        this.isDialogShowing = false;
                        if (result == DialogResult.Yes)
                        {
                            parentPanel.DeleteVariable(oldName);
                            variableName = FendevoOpParamsPanel.NO_ENTRY;
                            return;
                        }
                        else if (result == DialogResult.Cancel)
                        {
                            return;
                        }
                        else if (result == DialogResult.No)
                        {
                            variableNameBox.Text = FendevoOpParamsPanel.NO_ENTRY;
                            variableName = FendevoOpParamsPanel.NO_ENTRY;
                            newVariableName = FendevoOpParamsPanel.NO_ENTRY;
                        }

                    }
                }


                // Registers a name not yet in the shared list and binds to it; this also covers a
                // first name typed while the control is unbound.
                if (!parentPanel.VariableNames.Contains(newVariableName) && newVariableName.Length > 0)
                {
                    parentPanel.VariableNames.Add(newVariableName);
                    variableName = newVariableName;
                }
            }
        }

        /// <summary>
        /// Rebuilds the drop-down from the shared list each time it opens, so names added or
        /// renamed by other controls appear.
        /// </summary>
        protected void HandleVariableListOpened(object sender, EventArgs e)
        {
            ComboBox box = sender as ComboBox;
            box.Items.Clear();
            box.Items.AddRange(parentPanel.VariableNames.ToArray());
        }

        /// <summary>
        /// Picking a list entry binds it at once and clears any pending difference, so a following
        /// Enter does nothing.
        /// </summary>
        protected void HandleVariableSelected(object sender, EventArgs e)
        {
            ComboBox box = sender as ComboBox;
            variableName = box.Text;
            newVariableName = variableName;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Lays out a 4-column, 3-row table. Row 0 holds a nested layout panel and the parameter
        /// name label spanning columns 1 and 2. Row 1 holds the parameterize checkbox, the variable
        /// name box and the slider in columns 0 to 2. Row 2 holds a 1-pixel separator spanning
        /// three columns. The name box's drop-down, selection, text and key events are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.controlPanel = new System.Windows.Forms.TableLayoutPanel();
            this.valueBar = new ValbeVio.MainGUI.Utility.SingleComboTrackBar();
            this.parameterizedControl = new System.Windows.Forms.CheckBox();
            this.valueLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.variableNameBox = new System.Windows.Forms.ComboBox();
            this.seperatorLabel = new System.Windows.Forms.Label();
            this.parameterNameLabel = new System.Windows.Forms.Label();
            this.controlPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // controlPanel
            // 
            this.controlPanel.AutoSize = true;
            this.controlPanel.ColumnCount = 4;
            this.controlPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.controlPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.controlPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 80F));
            this.controlPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 3F));
            this.controlPanel.Controls.Add(this.valueBar, 2, 1);
            this.controlPanel.Controls.Add(this.parameterizedControl, 0, 1);
            this.controlPanel.Controls.Add(this.valueLayoutPanel, 0, 0);
            this.controlPanel.Controls.Add(this.variableNameBox, 1, 1);
            this.controlPanel.Controls.Add(this.seperatorLabel, 0, 2);
            this.controlPanel.Controls.Add(this.parameterNameLabel, 1, 0);
            this.controlPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.controlPanel.Location = new System.Drawing.Point(0, 0);
            this.controlPanel.Name = "controlPanel";
            this.controlPanel.RowCount = 3;
            this.controlPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.controlPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.controlPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 1F));
            this.controlPanel.Size = new System.Drawing.Size(189, 46);
            this.controlPanel.TabIndex = 0;
            // 
            // valueBar
            // 
            this.valueBar.Dock = System.Windows.Forms.DockStyle.Top;
            this.valueBar.Exponent = 1D;
            this.valueBar.Location = new System.Drawing.Point(57, 16);
            this.valueBar.Maximum = 100;
            this.valueBar.Minimum = 0;
            this.valueBar.MouseWheelModifierKey = System.Windows.Forms.Keys.None;
            this.valueBar.Name = "valueBar";
            this.valueBar.Size = new System.Drawing.Size(126, 21);
            this.valueBar.TabIndex = 1;
            this.valueBar.TickFrequency = 0;
            this.valueBar.Value = 0;
            this.valueBar.ValueChanged += new System.EventHandler(this.valueBar_ValueChanged);
            // 
            // parameterizedControl
            // 
            this.parameterizedControl.AutoSize = true;
            this.parameterizedControl.Location = new System.Drawing.Point(3, 16);
            this.parameterizedControl.Name = "parameterizedControl";
            this.parameterizedControl.Size = new System.Drawing.Size(15, 14);
            this.parameterizedControl.TabIndex = 3;
            this.parameterizedControl.UseVisualStyleBackColor = true;
            // 
            // valueLayoutPanel
            // 
            this.valueLayoutPanel.AutoSize = true;
            this.valueLayoutPanel.ColumnCount = 2;
            this.valueLayoutPanel.ColumnStyles.Add(new ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.valueLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.valueLayoutPanel.Location = new System.Drawing.Point(3, 3);
            this.valueLayoutPanel.Name = "valueLayoutPanel";
            this.valueLayoutPanel.RowCount = 1;
            this.valueLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.valueLayoutPanel.Size = new System.Drawing.Size(0, 0);
            this.valueLayoutPanel.TabIndex = 2;
            // 
            // variableNameBox
            // 
            this.variableNameBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.variableNameBox.FormattingEnabled = true;
            this.variableNameBox.Location = new System.Drawing.Point(24, 16);
            this.variableNameBox.Name = "variableNameBox";
            this.variableNameBox.Size = new System.Drawing.Size(27, 21);
            this.variableNameBox.TabIndex = 4;
            this.variableNameBox.DropDown += new System.EventHandler(HandleVariableListOpened);
            this.variableNameBox.SelectedValueChanged += new System.EventHandler(HandleVariableSelected);
            this.variableNameBox.TextChanged += new System.EventHandler(HandleVariableChanged);
            this.variableNameBox.KeyDown += new System.Windows.Forms.KeyEventHandler(HandleVariableNameKeyDown);
            // 
            // seperatorLabel
            // 
            this.seperatorLabel.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.controlPanel.SetColumnSpan(this.seperatorLabel, 3);
            this.seperatorLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.seperatorLabel.Location = new System.Drawing.Point(3, 40);
            this.seperatorLabel.Name = "seperatorLabel";
            this.seperatorLabel.Size = new System.Drawing.Size(180, 1);
            this.seperatorLabel.TabIndex = 6;
            // 
            // parameterNameLabel
            // 
            this.parameterNameLabel.AutoSize = true;
            this.controlPanel.SetColumnSpan(this.parameterNameLabel, 2);
            this.parameterNameLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.parameterNameLabel.Location = new System.Drawing.Point(24, 0);
            this.parameterNameLabel.Name = "parameterNameLabel";
            this.parameterNameLabel.Size = new System.Drawing.Size(159, 13);
            this.parameterNameLabel.TabIndex = 7;
            this.parameterNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // IntegerInputControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.controlPanel);
            this.Name = "IntegerInputControl";
            this.Size = new System.Drawing.Size(189, 46);
            this.controlPanel.ResumeLayout(false);
            this.controlPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
