/*
 * Edits a frame offset through a checkbox, a whole-number value, a "first/current/last" base list
 * and, optionally, a variable dropdown. OffsetInfo packs these controls into an OffsetInfo, or
 * null when the box is unchecked, and unpacks one back into them. Any change to a control is
 * forwarded as ParamsChanged. When variables are shown, the dropdown is rebuilt from the
 * VariableNames of an ancestor FendevoOpParamsPanel each time it opens, and the chosen name is
 * kept in selectedVariable.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DravoNia.Imaging;
using ValbeVio.SVEnhancement.ViewModels;

namespace ValbeVio.SVEnhancement.Controls
{
    /// <summary>
    /// A user control that represents the popout params triggered by the TOffset button in FendevoOpParamsPanel
    /// </summary>
    public class TOffsetParamsPanel : UserControl
    {
        /// <summary>
        /// Widths in pixels: collapsed shows only the arrow, expanded gives room for variable
        /// names.
        /// </summary>
        private const int VAR_SIZE_COLLAPSED = 18;
        private const int VAR_SIZE_EXPANDED = 118;
        /// <summary>
        /// Always added as the first two dropdown items, at indexes 0 and 1, which
        /// HandleVariableSelection treats as "no variable".
        /// </summary>
        private const string VAR_NONE = "(None)";
        private const string VAR_EXP = "(Expression)";

        public TOffsetParamsPanel(bool showVariables = false)
        {
            InitializeComponent();
            // Must run after InitializeComponent, because it resizes or removes the dropdown that
            // the designer code creates.
            initVariable(showVariables);
        }

        #region Properties
        /// <summary>
        /// Gets or sets the offset information.
        /// </summary>
        public OffsetInfo OffsetInfo
        {
            get
            {
                // An unchecked box means no offset at all, so null is returned instead of an
                // offset with value 0.
                return (!applyCheckBox.Checked) ? null : new OffsetInfo()
                {
                    Type = (OffsetType)Enum.ToObject(typeof(OffsetType), offsetBase.SelectedIndex),
                    Value = (double)offsetValue.Value,
                    Variable = (string)selectedVariable
                };
            }

            set
            {
                // Each assignment below that changes a control's value fires that control's
                // handler, so one set can raise ParamsChanged several times.
                if (value == null)
                {
                    applyCheckBox.Checked = false;
                    offsetBase.SelectedIndex = 0;
                    offsetValue.Value = 0;
                    // Only the field is written; the dropdown's selection and width stay as they
                    // are until it is next opened or closed.
                    selectedVariable = string.Empty;
                }
                else
                {
                    applyCheckBox.Checked = true;
                    // Parses the name back to its numeric value, so a type whose value is outside
                    // 0 to 2 would throw when set as the index.
                    offsetBase.SelectedIndex = (int)Enum.Parse(typeof(OffsetType), value.Type.ToString());
                    // The value is truncated to an int; the fractional part of a double offset is
                    // lost.
                    offsetValue.Value = (int)value.Value;
                    // A plain name is enough here: when the list next opens, IndexOf matches it by
                    // string equality against the rebuilt items.
                    selectedVariable = value.Variable;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether this instance is an offset operation.
        /// </summary>
        public bool IsOffset
        {
            get
            {
                return applyCheckBox.Checked;
            }

            set
            {
                // A real change fires CheckedChanged, which raises ParamsChanged.
                applyCheckBox.Checked = value;
            }
        }

        /// <summary>
        /// Gets or sets the integer offset value.
        /// </summary>
        public int OffsetValue
        {
            get
            {
                return (int)offsetValue.Value;
            }

            set
            {
                // NumericUpDown throws if the value lies outside its Minimum and Maximum.
                offsetValue.Value = value;
            }
        }

        public string OffsetVariable
        {
            get
            {
                // The cast holds because selectedVariable is either the empty string or a
                // SelectedItem, and every item added to the dropdown is a string.
                return (string)selectedVariable;
            }

            set
            {
                selectedVariable = value;
            }
        }
        /// <summary>
        /// Gets or sets the offset type.
        /// </summary>
        public OffsetType OffsetBase
        {
            // Maps by position in the designer list: 0 "first", 1 "current", 2 "last".
            get
            {
                // Index -1, when nothing is selected, falls through to Current.
                if (offsetBase.SelectedIndex == 0)
                    return OffsetType.First;
                if (offsetBase.SelectedIndex == 1)
                    return OffsetType.Current;
                if (offsetBase.SelectedIndex == 2)
                    return OffsetType.Last;
                return OffsetType.Current;
            }

            set
            {
                // Any other value falls back to index 1, "current".
                if (value == OffsetType.First)
                    offsetBase.SelectedIndex = 0;
                else if (value == OffsetType.Current)
                    offsetBase.SelectedIndex = 1;
                else if (value == OffsetType.Last)
                    offsetBase.SelectedIndex = 2;
                else
                    offsetBase.SelectedIndex = 1;
            }
        }
        #endregion

        /// <summary>
        /// Raised after a change to the checkbox, the value, the base or the variable selection.
        /// </summary>
        public event EventHandler ParamsChanged;

        #region Methods
        protected void OnParamsChanged()
        {
            // With no subscribers there is nothing to call, so the event is skipped.
            if (ParamsChanged != null)
            {
                ParamsChanged(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Event Handlers
        private void offsetValue_ValueChanged(object sender, EventArgs e)
        {
            OnParamsChanged();
        }

        private void offsetBase_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnParamsChanged();
        }

        private void applyCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            OnParamsChanged();
        }
        #endregion

        #region Fields
        /// <summary>
        /// Holds a string or the selected combo item; an empty string means no variable.
        /// </summary>
        object selectedVariable = string.Empty;
        List<string> variableNames = new List<string>();
        #endregion

        private void initVariable(bool showVariables)
        {
            if (showVariables)
            {
                // Starts narrow so that only the arrow shows; the handlers widen it while a
                // variable is chosen or the list is open.
                variableSelectDropdown.Width = VAR_SIZE_COLLAPSED;
                variableSelectDropdown.DropDown += HandleVariableListOpened;
                variableSelectDropdown.SelectedValueChanged += HandleVariableSelection;
                // Selection is also handled on close so that reselecting the same item still
                // resizes the dropdown and raises ParamsChanged.
                variableSelectDropdown.DropDownClosed += HandleVariableSelection;
            }
            else
            {
                // Without variables the dropdown is taken out of the layout, so its handlers are
                // never attached.
                flowLayoutPanel1.Controls.Remove(variableSelectDropdown);
            }
        }

        private void HandleVariableListOpened(object sender, EventArgs e)
        {
            // The list is rebuilt on every opening so it reflects the current variable names.
            object previousVariable = selectedVariable;
            // Clearing can drop the current selection and fire the selection handler, which
            // empties selectedVariable; this is why a copy is taken first.
            variableSelectDropdown.Items.Clear();
            variableSelectDropdown.Items.Add(VAR_NONE);
            variableSelectDropdown.Items.Add(VAR_EXP);
            // Depends on this panel sitting three levels below an FendevoOpParamsPanel; any other
            // nesting gives a null and throws here.
            variableSelectDropdown.Items.AddRange((this.Parent.Parent.Parent as FendevoOpParamsPanel).VariableNames.ToArray());
            // Keep the previously chosen variable selected so closing without a pick retains it.
            selectedVariable = previousVariable;
            // For example, a saved "gain" found at index 3 is reselected, while the empty string
            // is not found and gives -1. The "> 1" test keeps the two fixed entries from being
            // selected.
            int previousIndex = variableSelectDropdown.Items.IndexOf(previousVariable);
            if (previousIndex > 1)
                variableSelectDropdown.SelectedIndex = previousIndex;
            // Widened while the list is open, whether or not a variable is selected.
            variableSelectDropdown.Width = VAR_SIZE_EXPANDED;
        }

        private void HandleVariableSelection(object sender, EventArgs e)
        {
            // Indexes 0 and 1 are the "(None)" and "(Expression)" entries, so both clear the
            // variable; -1 does too.
            if (variableSelectDropdown.SelectedIndex <= 1)
            {
                selectedVariable = string.Empty;
                variableSelectDropdown.Width = VAR_SIZE_COLLAPSED;
            }
            else
            {
                // One of the variable-name strings, since indexes above 1 are past the two fixed
                // entries.
                selectedVariable = variableSelectDropdown.SelectedItem;
                variableSelectDropdown.Width = VAR_SIZE_EXPANDED;
            }
            // Raised on every selection and every close, even if the variable did not change.
            OnParamsChanged();
        }

        #region Component Designer generated code
        private IContainer components = null;
        protected CheckBox applyCheckBox;
        protected NumericUpDown offsetValue;
        protected Label label2;
        protected ComboBox offsetBase;
        private TableLayoutPanel tableLayoutPanel1;
        private FlowLayoutPanel flowLayoutPanel2;
        private Label label3;
        private FlowLayoutPanel flowLayoutPanel1;
        private Label label1;
        private ComboBox variableSelectDropdown;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The child controls are owned by the Controls collection and are disposed by the base
            // class.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Row 0 holds the checkbox, the variable dropdown, the value and "frames", and row 2 holds
        /// "from", the base list and "frame". Handlers for three of the controls are attached here;
        /// the dropdown's handlers are attached only in initVariable.
        /// </summary>
        private void InitializeComponent()
        {
            this.applyCheckBox = new CheckBox();
            this.offsetValue = new NumericUpDown();
            this.label2 = new Label();
            this.offsetBase = new ComboBox();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.flowLayoutPanel2 = new FlowLayoutPanel();
            this.label3 = new Label();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.label1 = new Label();
            this.variableSelectDropdown = new ComboBox();
            ((ISupportInitialize)(this.offsetValue)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // applyCheckBox
            // 
            this.applyCheckBox.AutoSize = true;
            this.applyCheckBox.Location = new Point(3, 3);
            this.applyCheckBox.Margin = new Padding(3, 3, 0, 3);
            this.applyCheckBox.Name = "applyCheckBox";
            this.applyCheckBox.Size = new Size(68, 17);
            this.applyCheckBox.TabIndex = 0;
            this.applyCheckBox.Text = "Offset by";
            this.applyCheckBox.UseVisualStyleBackColor = true;
            this.applyCheckBox.CheckedChanged += new EventHandler(this.applyCheckBox_CheckedChanged);
            // 
            // offsetValue
            // 
            this.offsetValue.Location = new Point(97, 3);
            this.offsetValue.Margin = new Padding(0, 3, 3, 3);
            this.offsetValue.Maximum = new decimal(new int[] { int.MaxValue, 0, 0, 0 });
            this.offsetValue.Minimum = new decimal(new int[] { int.MinValue, 0, 0, int.MinValue });
            this.offsetValue.Name = "offsetValue";
            this.offsetValue.Size = new Size(40, 20);
            this.offsetValue.TabIndex = 1;
            this.offsetValue.ValueChanged += new EventHandler(this.offsetValue_ValueChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(0, 5);
            this.label2.Margin = new Padding(0, 5, 0, 0);
            this.label2.Name = "label2";
            this.label2.Size = new Size(27, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "from";
            // 
            // offsetBase
            // 
            this.offsetBase.DropDownStyle = ComboBoxStyle.DropDownList;
            this.offsetBase.FormattingEnabled = true;
            this.offsetBase.Items.AddRange(new object[] { "first", "current", "last" });
            this.offsetBase.Location = new Point(30, 0);
            this.offsetBase.Margin = new Padding(3, 0, 3, 3);
            this.offsetBase.Name = "offsetBase";
            this.offsetBase.Size = new Size(65, 21);
            this.offsetBase.TabIndex = 4;
            this.offsetBase.SelectedIndexChanged += new EventHandler(this.offsetBase_SelectedIndexChanged);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel2, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 0, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new Size(358, 246);
            this.tableLayoutPanel1.TabIndex = 5;
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.Controls.Add(this.label2);
            this.flowLayoutPanel2.Controls.Add(this.offsetBase);
            this.flowLayoutPanel2.Controls.Add(this.label3);
            this.flowLayoutPanel2.Location = new Point(3, 37);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new Size(209, 30);
            this.flowLayoutPanel2.TabIndex = 7;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(98, 5);
            this.label3.Margin = new Padding(0, 5, 3, 0);
            this.label3.Name = "label3";
            this.label3.Size = new Size(33, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "frame";
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.applyCheckBox);
            this.flowLayoutPanel1.Controls.Add(this.variableSelectDropdown);
            this.flowLayoutPanel1.Controls.Add(this.offsetValue);
            this.flowLayoutPanel1.Controls.Add(this.label1);
            this.flowLayoutPanel1.Location = new Point(3, 3);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new Size(209, 28);
            this.flowLayoutPanel1.TabIndex = 6;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(140, 5);
            this.label1.Margin = new Padding(0, 5, 3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(38, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "frames";
            // 
            // variableSelectDropdown
            // 
            this.variableSelectDropdown.DropDownStyle = ComboBoxStyle.DropDownList;
            this.variableSelectDropdown.FormattingEnabled = true;
            this.variableSelectDropdown.Location = new Point(74, 3);
            this.variableSelectDropdown.Name = "variableSelectDropdown";
            this.variableSelectDropdown.Size = new Size(20, 21);
            this.variableSelectDropdown.TabIndex = 6;
            // 
            // TOffsetParamsPanel
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Transparent;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "TOffsetParamsPanel";
            this.Size = new Size(358, 246);
            ((ISupportInitialize)(this.offsetValue)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
