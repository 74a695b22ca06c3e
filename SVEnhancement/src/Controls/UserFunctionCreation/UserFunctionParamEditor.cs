/*
 * Runs a dialog that edits one function parameter: its name, a type picked from an allowed list,
 * an optional numeric range and a list of enum values. Each constructor sets allowedFIDTypes
 * before init() binds that list to the type combo box, and the editing constructor also loads a
 * clone of an existing parameter into the controls. Save checks the inputs, writes them into
 * Parameter and closes with OK, while Cancel sets Parameter to null. The type combo's change
 * handler decides which input controls are enabled.
 */
using ValbeVio.MainGUI;
using System.Drawing;
using System.Windows.Forms;
using System;

namespace ValbeVio.SVEnhancement.Controls.UserFunctionCreation
{
    public partial class UserFunctionParamEditor : Form
    {
        /// <summary>
        /// Holds the dialog's result; a caller should read it only after an OK result, since Cancel
        /// sets it to null.
        /// </summary>
        public UserFIDParam Parameter = new UserFIDParam();
        /// <summary>
        /// By default every UserFIDType value is offered.
        /// </summary>
        public Array allowedFIDTypes = Enum.GetValues(typeof(UserFIDType));
        public UserFunctionParamEditor()
        {
            InitializeComponent();
            init();
        }

        /// <summary>
        /// this will allow the users to specify only certain fid types.
        /// </summary>
        public UserFunctionParamEditor(Array fidTypes)
        {
            // Must be assigned before init(), which binds this array as the combo's data source.
            allowedFIDTypes = fidTypes;
            InitializeComponent();
            init();
        }
        public UserFunctionParamEditor(UserFIDParam baseParm, Array fidTypes)
        {
            allowedFIDTypes = fidTypes;
            InitializeComponent();
            init();
            // All edits go to the result of baseParm.Clone(), which replaces the default
            // Parameter.
            Parameter = baseParm.Clone();
            // Setting the selection runs the type-change handler, which clears the enum grid for
            // non-Enum types, so the grid is filled only after this line.
            this.comboBox_ParamType.SelectedItem = Parameter.paramType;
            // The type of a required parameter cannot be changed.
            this.comboBox_ParamType.Enabled = !Parameter.requiredParam;
           
            this.textBox_Name.Text = Parameter.displayname ?? Parameter.name;
            // double.MinValue and double.MaxValue mean "no bound" and show as blank; Save turns
            // blank text back into these values.
            this.rangeMinTextbox.Text = Parameter.rangeMin == double.MinValue ? "" : Parameter.rangeMin.ToString();
            this.rangeMaxTextbox.Text = Parameter.rangeMax == double.MaxValue ? "" : Parameter.rangeMax.ToString();
            if (Parameter.enumTypes.Count == 0)
                return;
            foreach (string val in Parameter.enumTypes)
            {
                int index = dataGrid_EnumInput.Rows.Add();
                this.dataGrid_EnumInput.Rows[index].SetValues(new object[1] { val });
            }
        }

        public void init()
        {
            this.comboBox_ParamType.DataSource = allowedFIDTypes;
        }

        private void button_acceptParameter_Click(object sender, EventArgs e)
        {
            // Only a fully empty string is rejected; a name of spaces passes.
            if(textBox_Name.Text == "")
            {
                MainForm.ShowMessageBox("Name field cannot be empty.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            if(comboBox_ParamType.SelectedValue == null)
            {
                MainForm.ShowMessageBox("Please select a valid type.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            Parameter.paramType = (UserFIDType)comboBox_ParamType.SelectedValue;
            // For DLLName, Category and FIDType, or when there is no name yet, the text becomes
            // the name; otherwise only displayname changes and the existing name is kept.
            if(Parameter.paramType == UserFIDType.DLLName || 
                Parameter.paramType == UserFIDType.Category ||
                Parameter.paramType == UserFIDType.FIDType ||
                string.IsNullOrEmpty(Parameter.name))
            {
                Parameter.name = textBox_Name.Text;
            }
            else
            {
                Parameter.displayname = textBox_Name.Text;
            }
            if (Parameter.paramType == UserFIDType.Enum)
            {
                // The new-row placeholder is not counted, so three grid rows with
                // AllowUserToAddRows on give two values, which passes.
                if (dataGrid_EnumInput.Rows.Count - (dataGrid_EnumInput.AllowUserToAddRows ? 1 : 0) < 2)
                {
                    MainForm.ShowMessageBox("Please create at least 2 enum fields from (on the left).", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
                Parameter.enumTypes.Clear();
                foreach (DataGridViewRow row in this.dataGrid_EnumInput.Rows)
                {
                    // Empty cells are skipped, including the placeholder row.
                    if (row.Cells[0].Value != null)
                        Parameter.enumTypes.Add(row.Cells[0].Value.ToString());
                }
            }
            else
                Parameter.enumTypes.Clear();
            if (rangeMinTextbox.Text.Trim().Length > 0)
            {
                double temp = 0;
                // double.TryParse with no culture argument parses using the current culture.
                if(!double.TryParse(rangeMinTextbox.Text.Trim(), out temp))
                {
                    MainForm.ShowMessageBox("Please enter a valid minimum range value or leave blank.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
                else
                    Parameter.rangeMin = temp;
            }
            else
            {
                Parameter.rangeMin = double.MinValue;
            }
            if (rangeMaxTextbox.Text.Trim().Length > 0)
            {
                double temp = 0;
                if (!double.TryParse(rangeMaxTextbox.Text.Trim(), out temp))
                {
                    MainForm.ShowMessageBox("Please enter a valid maximum range value or leave blank.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
                else
                    Parameter.rangeMax = temp;
            }
            else
            {
                Parameter.rangeMax = double.MaxValue;
            }
            // With min 10 and max 5 the range is rejected; a blank max becomes double.MaxValue, so
            // any min passes.
            if(Parameter.rangeMax < Parameter.rangeMin)
            {
                MainForm.ShowMessageBox("Invalid min/max range.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            this.Close();
            this.DialogResult = DialogResult.OK;
        }

        private void button_cancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            // Clearing Parameter tells the caller that nothing was accepted.
            this.Parameter = null;
            this.Close();
        }

        private void comboBox_ParamType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // This handler also runs when the combo is bound or its selection is set in code, not
            // only when the user changes it.
            if ((UserFIDType)comboBox_ParamType.SelectedValue == UserFIDType.Float
                || (UserFIDType)comboBox_ParamType.SelectedValue == UserFIDType.Int)
            {
                rangeMaxTextbox.Enabled = true;
                rangeMinTextbox.Enabled = true;
            }
            else
            {
                rangeMaxTextbox.Enabled = false;
                rangeMinTextbox.Enabled = false;
            }
            if ((UserFIDType)comboBox_ParamType.SelectedValue == UserFIDType.Enum)
            {
                dataGrid_EnumInput.Enabled = true;
                SetEnumDataRowColor(Color.White);
            }
            else
            {
                // Switching away from Enum drops any values already typed in the grid.
                dataGrid_EnumInput.Rows.Clear();
                dataGrid_EnumInput.Enabled = false;
                SetEnumDataRowColor(Color.Gray);
            }
        }
        /// <summary>
        /// Sets the back colour of every existing row to show whether the grid is in use; it does
        /// nothing when there are no rows.
        /// </summary>
        private void SetEnumDataRowColor(Color color)
        {
            if (dataGrid_EnumInput.Rows.Count > 0)
            {
                foreach (DataGridViewRow row in dataGrid_EnumInput.Rows)
                    row.DefaultCellStyle.BackColor = color;
            }
        }

	}
}
