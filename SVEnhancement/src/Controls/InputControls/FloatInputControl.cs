/*
 * Edits one float operator input, either as a literal value on a FloatComboTrackBar or as the name
 * of a recipe variable typed or picked in a combo box. The result is stored in the parent panel's
 * OpInfo.OperandsInfo under the pin's name. Instances come from SpawnNewControl, whose private
 * constructor calls ResolveOperand to read limits, the default and any stored operand before
 * showing the variable name. Typing updates the pending newVariableName and resizes the layout
 * columns, while Return or loss of focus commits it to variableName and the panel's VariableNames,
 * asking first before a rename or deletion. HandleVariableRename and HandleVariableDeleted let the
 * panel push changes made elsewhere into this control.
 */
using DravoNia.Modeling;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
namespace ValbeVio.SVEnhancement.Controls.InputControls {
    /// <summary>
    /// A floating point input control for exposing a Modeling Operator input attribute
    /// </summary>
    public partial class FloatInputControl : FendevoOpInputOutput {
        protected const int DEFAULT_MAX_INT = 65535;
        private static readonly int VARIABLE_NAME_BOX_WIDTH = 30;
        private const int MAX_VARIABLE_NAME_LENGTH = 20;
        /// <summary>
        /// True only while a rename or delete MessageBox is open. HandleVariableNameLostFocus
        /// checks it so that focus moving to the message box does not commit the typed name early.
        /// </summary>
        private bool isDialogShowing;
        /// <summary>
        /// The name typed but not yet committed, while variableName holds the committed binding.
        /// The two are equal when nothing is pending.
        /// </summary>
        private string newVariableName = FendevoOpParamsPanel.NO_ENTRY;
        public FloatInputControl() {
            InitializeComponent();
        }
        /// <summary>
        /// A floating point input control for exposing a Modeling Operator input attribute
        /// </summary>
        private FloatInputControl(FendevoOpParamsPanel parentPanel,
            FendevoOpInputOutput.VisibilitySettings showingParameters, OperatorPin parameter) {
            InitializeComponent();
            this.parentPanel = parentPanel;
            this.ioSpecifier = parameter;
            // Aliasing the designer check box into the base field lets the base
            // UpdateVisibleControls toggle its visibility.
            this.parameterizeCheckBox = this.parameterizedControl;
            this.valueBar.Minimum = 0.0f;
            // This maximum stays in effect when the pin's attributes report NaN for MaxValue.
            this.valueBar.Maximum = (float)DEFAULT_MAX_INT;
            this.parameterNameLabel.Text = this.ioSpecifier.Name;
            this.variableNameBox.LostFocus += HandleVariableNameLostFocus;
            // Must run before the next line, because it may load a stored variable name into
            // variableName.
            this.ResolveOperand();
            this.variableNameBox.Text = this.variableName;
            // Column 1 is a percent column. The value 30 is the collapsed width that
            // HandleVariableChanged compares against and shrinks back to.
            this.controlPanel.ColumnStyles[1].Width = VARIABLE_NAME_BOX_WIDTH;
            this.newVariableName = this.variableName;
            // Calls the base version directly, so only the check box visibility is set here, not
            // the override's hiding of the variable box.
            base.UpdateVisibleControls();
        }
        /// <summary>
        /// Capture the value from the parameters source and apply constraints
        /// </summary>
        public override void ResolveOperand() {
            // Records whether an operand is already stored for this pin. This decides below
            // whether the default applies and whether a stored name or value wins.
            bool isDef = (this.parentPanel.OpInfo.OperandsInfo[this.ioSpecifier.Name] != null);
            InputAttribute ia = this.ioSpecifier.GetInputAttributes();
            // The panel may refine ia through the ref parameter. When it reports true, this
            // control is registered under its pin, and the ContainsValue check stops the same
            // control being added twice.
            if (this.parentPanel.resolveInputAttributes(this.parentPanel.OpInfo.op, this.ioSpecifier, ref ia)) {
                if (!this.parentPanel.inputDependentParameters.ContainsValue(this)) {
                    this.parentPanel.inputDependentParameters.Add(this.ioSpecifier, this);
                }
            }

            if (!Double.IsNaN(ia.MinValue)) {
                // Limits keep their fractional part since the bar holds floats, e.g. a
                // maximum of 2.7 stays 2.7.
                this.valueBar.Minimum = (float)ia.MinValue;
            }
            if (!Double.IsNaN(ia.MaxValue)) {
                this.valueBar.Maximum = (float)ia.MaxValue;
            }
            // Skipped when an operand is stored, so a saved value is not replaced by the pin's
            // default.
            if (!isDef && !Double.IsNaN(ia.DefaultValue)) {
                this.valueBar.Value = (float)ia.DefaultValue;
            }
            // Limits the track bar to about 1000 steps. For example, a range of 0 to 65535 with
            // increment 1 gives 65535 > 1000, so the increment becomes 65.535.
            if ((this.valueBar.Maximum - this.valueBar.Minimum) / this.valueBar.Increment > 1000) {
                this.valueBar.Increment = (this.valueBar.Maximum - this.valueBar.Minimum) / 1000;
            }
            // Same idea with 5000 steps for the up-down box. For example, 65535 / 1 > 5000 gives
            // 13.107, which the cap below then lowers to 1.
            if ((this.valueBar.Maximum - this.valueBar.Minimum) /
                this.valueBar.ValueUpDownBoxIncrement > 5000) {
                this.valueBar.ValueUpDownBoxIncrement =
                    (this.valueBar.Maximum - this.valueBar.Minimum) / 5000;
            }
            // For a maximum above 270, the exponent grows by 1 per 5000 of excess and is capped at
            // 3. For example, max 5270 gives 2, and max 65535 gives about 14.05, capped to 3.
            if (this.valueBar.Maximum > TRACK_BAR_EXPONENT_MAX) {
                this.valueBar.Exponent = Math.Min(
                    ((this.valueBar.Maximum - TRACK_BAR_EXPONENT_MAX) / 5000.0) + 1, 3);
            }
            // Keeps the up-down step at most 1 even for wide ranges.
            this.valueBar.ValueUpDownBoxIncrement = Math.Min(this.valueBar.ValueUpDownBoxIncrement, 1);
            if (isDef) {
                // A stored string is a variable name. Anything else is unboxed as float, so a
                // stored non-string must be a boxed float, as CaptureValue writes, or the cast
                // throws InvalidCastException.
                if (this.parentPanel.OpInfo.OperandsInfo[this.ioSpecifier.Name] is String) {
                    this.variableName = this.parentPanel.OpInfo.OperandsInfo[this.ioSpecifier.Name] as string;
                }
                else {
                    this.valueBar.Value = (float)this.parentPanel.OpInfo.OperandsInfo[this.ioSpecifier.Name];
                }
            }
        }
        /// <summary>
        /// Capture the value from the control panel
        /// </summary>
        public override void CaptureValue() {
            // A bound variable wins: its name is stored. Otherwise the bar's current value is
            // stored as a float.
            if (!this.variableName.Equals(FendevoOpParamsPanel.NO_ENTRY)) {
                this.parentPanel.OpInfo.OperandsInfo[this.ioSpecifier.Name] = this.variableName;
            }
            else {
                this.parentPanel.OpInfo.OperandsInfo[this.ioSpecifier.Name] = (float)this.valueBar.Value;
            }
        }
        /// <summary>
        /// Handle cases where the variable has been renamed externally
        /// </summary>
        /// <param name="oldVariableName"></param>
        /// <param name="newVariableName"></param>
        public override void HandleVariableRename(string oldVariableName, string newVariableName) {
            // Only a control bound to the old name reacts. Others ignore the call.
            if (this.variableName.Equals(oldVariableName)) {
                this.newVariableName = newVariableName;
                // Setting Text raises TextChanged, so HandleVariableChanged also runs, widens the
                // name column and writes the new name into OperandsInfo.
                this.variableNameBox.Text = newVariableName;
                this.variableName = newVariableName;
            }
        }
        /// <summary>
        /// Handle cases where the parentPanel has deleted the variable 
        /// </summary>
        /// <param name="deletedVariable"></param>
        public override void HandleVariableDeleted(string deletedVariable) {
            if (this.variableName.Equals(deletedVariable)) {
                // variableName is reset before Text changes. The TextChanged path then reaches
                // CaptureValue with no binding and stores the bar's float instead of the deleted
                // name.
                this.variableName = FendevoOpParamsPanel.NO_ENTRY;
                this.newVariableName = this.variableName;
                this.variableNameBox.Text = this.variableName;
            }
        }
        /// <summary>
        /// A floating point input control for exposing a Modeling Operator input attribute
        /// </summary>
        /// <param name="parentPanel"></param>
        /// <param name="showingParameters"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public override FendevoOpInputOutput SpawnNewControl(FendevoOpParamsPanel parentPanel,
            FendevoOpInputOutput.VisibilitySettings showingParameters, OperatorPin parameter) {
            // The instance this is called on serves only as a factory. The new control is built
            // from the given panel and pin.
            return new FloatInputControl(parentPanel, showingParameters, parameter);
        }

        protected override void UpdateVisibleControls() {
            base.UpdateVisibleControls();
            // The variable box is hidden in Parameterize and Wizard modes, in addition to the base
            // check-box handling.
            if (this.parentPanel.ViewMode == FendevoOpParamsPanel.OpViewMode.Parameterize ||
                this.parentPanel.ViewMode == FendevoOpParamsPanel.OpViewMode.Wizard) {
                this.variableNameBox.Visible = false;
            }
        }
        private void valueBar_ValueChanged(object sender, EventArgs e) {
            CaptureValue();
        }
        protected void HandleVariableChanged(object sender, EventArgs e) {
            ComboBox source = sender as ComboBox;
            // The text is trimmed, so input of only spaces becomes an empty pending name, which
            // the Return handler treats as a delete request.
            this.newVariableName = source.Text.Trim();
            Control varyingControl = this.valueBar;
            if (this.newVariableName.Equals(FendevoOpParamsPanel.NO_ENTRY)) {
                // Switching back to NO_ENTRY stores the current value through CaptureValue.
                this.valueBar_ValueChanged(varyingControl, null);
                if (this.controlPanel.ColumnStyles[1].Width != VARIABLE_NAME_BOX_WIDTH) {
                    int shrinkTo = VARIABLE_NAME_BOX_WIDTH;
                    // The loop steps by 5 until within 5 of the target, then the widths are
                    // snapped. For example, 100 steps down to 35, then becomes 30, with column 2
                    // at 70.
                    while (this.controlPanel.ColumnStyles[1].Width - 5 > shrinkTo) {
                        this.controlPanel.ColumnStyles[1].Width -= 5;
                        this.controlPanel.ColumnStyles[2].Width += 5;
                    }
                    this.controlPanel.ColumnStyles[1].Width = shrinkTo;
                    this.controlPanel.ColumnStyles[2].Width = 100 - shrinkTo;
                }
            }
            else {
                // Expands only from the collapsed width, giving the name column 100 and the value
                // column 0, so the bar makes room for the name.
                if (this.controlPanel.ColumnStyles[1].Width == VARIABLE_NAME_BOX_WIDTH) {
                    int expandTo = 100;
                    while (this.controlPanel.ColumnStyles[1].Width + 5 < expandTo) {
                        this.controlPanel.ColumnStyles[1].Width += 5;
                        this.controlPanel.ColumnStyles[2].Width -= 5;
                    }
                    this.controlPanel.ColumnStyles[1].Width = expandTo;
                    this.controlPanel.ColumnStyles[2].Width = 0;
                }
                // Written on every text change, before the name is committed to variableName or
                // VariableNames.
                this.parentPanel.OpInfo.OperandsInfo[this.ioSpecifier.Name] = this.newVariableName;
            }
        }
        protected void HandleVariableNameLostFocus(object sender, EventArgs e) {
            // Commits a non-blank name that the panel does not yet know, registering it and
            // binding this control to it. Known or blank names change nothing here.
            if (!this.isDialogShowing && !(this.parentPanel.VariableNames.Contains(this.newVariableName) ||
                this.newVariableName.Trim().Equals(""))) {
                this.parentPanel.VariableNames.Add(this.newVariableName);
                this.variableName = this.newVariableName;
                if (this.newVariableName.Equals("")) {
                    this.variableName = FendevoOpParamsPanel.NO_ENTRY;
                    this.newVariableName = this.variableName;
                    this.variableNameBox.Text = this.variableName;
                }
            }
        }
        protected void HandleVariableNameKeyDown(object sender, KeyEventArgs e) {
            // Captured on entry, so the rename or delete uses the name bound when the key was
            // pressed.
            string oldVariableName = this.variableName;
            if (e.KeyCode == Keys.Return) {
                // Dialogs appear only for a real pending name that differs from the bound one.
                // Otherwise control goes straight to the registration step below.
                if ((!this.newVariableName.Equals(FendevoOpParamsPanel.NO_ENTRY)) &&
                    !this.newVariableName.Equals(this.variableName)) {
                    if (this.newVariableName.Length > 0) {
                        this.isDialogShowing = true;
                        string message = String.Format("Do you want to rename the instance of the variable \"{0}\" to \"{1}\"?\n"
                            + "This will replace all instances of that variable in the current recipe.",
                            this.variableName, this.newVariableName);
                        DialogResult answer = MessageBox.Show(message, "Variable renaming", MessageBoxButtons.YesNoCancel);
                        this.isDialogShowing = false;
                        // Yes renames the variable across the panel and rebinds. No falls through,
                        // so the new name may be registered as a separate variable. Cancel leaves
                        // everything as typed.
                        if (answer == DialogResult.Yes) {
                            this.parentPanel.RenameVariable(oldVariableName, this.newVariableName);
                            this.variableName = this.newVariableName;
                        }
                        else if (answer == System.Windows.Forms.DialogResult.Cancel) {
                            return;
                        }
                    }
                    else {
                        this.isDialogShowing = true;
                        string message = String.Format("Do you want to delete the instance of the variable \"{0}\"?\n"
                            + "This will delete all instances of that variable in the current recipe and set it to 0.",
                            this.variableName);
                        DialogResult answer = MessageBox.Show(message, "Variable deleting", MessageBoxButtons.YesNoCancel);
                        this.isDialogShowing = false;
                        // Yes deletes the variable from the panel and unbinds this control. No
                        // clears the box and both names to NO_ENTRY and then continues.
                        if (answer == DialogResult.Yes) {
                            this.parentPanel.DeleteVariable(oldVariableName);
                            this.variableName = FendevoOpParamsPanel.NO_ENTRY;
                            return;
                        }
                        else if (answer == DialogResult.Cancel) {
                            return;
                        }
                        else if (answer == DialogResult.No) {
                            this.variableNameBox.Text = FendevoOpParamsPanel.NO_ENTRY;
                            this.variableName = FendevoOpParamsPanel.NO_ENTRY;
                            this.newVariableName = FendevoOpParamsPanel.NO_ENTRY;
                        }
                    }
                }
                // Registers and binds a non-empty name the panel does not know yet.
                if ((!this.parentPanel.VariableNames.Contains(this.newVariableName)) && 
                    (this.newVariableName.Length > 0)) {
                    this.parentPanel.VariableNames.Add(this.newVariableName);
                    this.variableName = this.newVariableName;
                }
            }
        }
        protected void HandleVariableListOpened(object sender, EventArgs e) {
            ComboBox source = sender as ComboBox;
            // The list is rebuilt from the panel on each opening, so renames and deletions made
            // elsewhere show up and no item is duplicated.
            source.Items.Clear();
            source.Items.AddRange(this.parentPanel.VariableNames.Variables.ToArray<string>());
        }
        protected void HandleVariableSelected(object sender, EventArgs e) {
            ComboBox source = sender as ComboBox;
            // Selecting an item binds immediately and syncs the pending name, so a later Return
            // sees no difference and shows no rename dialog.
            this.variableName = source.Text;
            this.newVariableName = this.variableName;
        }
    }
}
