/*
 * A modal WinForms dialog that collects a variable list of typed values from the user. The form
 * stacks a two-column table, split 35 to 65 percent, above a bottom strip with OK and Cancel
 * buttons, whose DialogResult values close the dialog when it is shown with ShowDialog. Callers
 * add rows with Add, AddCheck, AddPicker or AddEnumPicker. Each of these builds its control and
 * passes it to AddRow, which places the label and control and records the control in inputs. After
 * the dialog closes, GetInputs turns each recorded control back into a string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DravoNia.Utility
{
    /// <summary>
    /// Modal form that builds one table row per input. GetInputs returns the values as strings in
    /// the order the rows were added.
    /// </summary>
    public class UserInputBox : Form
    {
        private System.ComponentModel.IContainer components = null;
        private TableLayoutPanel panel;
        private Button button1;
        private Button button2;
        private Panel buttonPanel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// panel is added to Controls before buttonPanel, so buttonPanel is docked to the bottom
        /// first and panel's Fill gets only the space above it.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel = new TableLayoutPanel();
            this.button1 = new Button();
            this.button2 = new Button();
            this.buttonPanel = new Panel();
            this.buttonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel
            // 
            this.panel.AutoScroll = true;
            this.panel.AutoSize = true;
            this.panel.ColumnCount = 2;
            this.panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 35F));
            this.panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 65F));
            this.panel.Dock = DockStyle.Fill;
            this.panel.Location = new System.Drawing.Point(0, 0);
            this.panel.Margin = new Padding(0);
            this.panel.Name = "panel";
            this.panel.Padding = new Padding(10);
            this.panel.Size = new System.Drawing.Size(263, 138);
            this.panel.TabIndex = 0;
            // 
            // button1
            // 
            this.button1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.button1.DialogResult = DialogResult.OK;
            this.button1.Location = new System.Drawing.Point(57, 13);
            this.button1.Margin = new Padding(3, 3, 20, 3);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(94, 29);
            this.button1.TabIndex = 0;
            this.button1.Text = "OK";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            this.button2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.button2.DialogResult = DialogResult.Cancel;
            this.button2.Location = new System.Drawing.Point(167, 13);
            this.button2.Margin = new Padding(20, 3, 3, 3);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(84, 29);
            this.button2.TabIndex = 1;
            this.button2.Text = "Cancel";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add(this.button1);
            this.buttonPanel.Controls.Add(this.button2);
            this.buttonPanel.Dock = DockStyle.Bottom;
            this.buttonPanel.Location = new System.Drawing.Point(0, 138);
            this.buttonPanel.Name = "buttonPanel";
            this.buttonPanel.Size = new System.Drawing.Size(263, 57);
            this.buttonPanel.TabIndex = 1;
            // 
            // UserInputBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(263, 195);
            this.Controls.Add(this.panel);
            this.Controls.Add(this.buttonPanel);
            this.MinimumSize = new System.Drawing.Size(236, 142);
            this.Name = "UserInputBox";
            this.Text = "Inputs";
            this.buttonPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Kept in add order, parallel to the rows, because GetInputs indexes into it.
        /// </summary>
        protected List<Control> inputs = new List<Control>();

        /// <summary>
        /// A null or whitespace title keeps the default caption "Inputs" set by
        /// InitializeComponent.
        /// </summary>
        public UserInputBox(string title = null)
        {
            InitializeComponent();
            if (!string.IsNullOrWhiteSpace(title))
                Text = title;
        }

        public void Clear()
        {
            // Clears the controls but not panel.RowStyles, so rows added after Clear go below the
            // old empty rows.
            panel.Controls.Clear();
            inputs.Clear();
        }

        /// <summary>
        /// A null init gives an empty box, and any other init shows its ToString form, so passing
        /// 42 shows "42".
        /// </summary>
        public void Add(string label, object init = null)
        {
            AddRow(label, new TextBox() { Text = init == null ? "" : init.ToString() });
        }

        public void AddCheck(string label, bool init = false)
        {
            var box = new CheckBox();
            box.Text = label;
            box.Checked = init;
            box.AutoSize = true;
            // A check box carries its own text, so it takes only the input column, with no label.
            AddRow(null, box);
        }

        /// <summary>
        /// The enum values are listed by their names, so init can be the enum value or its name
        /// string. For example, typeof(DayOfWeek) with DayOfWeek.Monday preselects "Monday".
        /// GetInputs returns that name, which the caller parses back into the enum.
        /// </summary>
        public void AddEnumPicker(string label, Type enumType, object init = null)
        {
            AddPicker(label, Enum.GetValues(enumType), init);
        }

        /// <summary>
        /// Items are stored as strings, so GetInputs returns the string form and not the original
        /// objects passed in values.
        /// </summary>
        public void AddPicker(string label, IEnumerable values, object init = null)
        {
            var box = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Sorted = false };
            foreach (object value in values)
            {
                box.Items.Add(value == null ? "" : value.ToString());
            }
            if (init != null)
            {
                // SelectedItem is set by the string form of init. If the string is not in the
                // list, the first item is selected instead.
                box.SelectedItem = init.ToString();
                if (box.SelectedIndex < 0 && box.Items.Count > 0)
                    box.SelectedIndex = 0;
            }
            else
            {
                // Throws if values is empty, because index 0 does not exist.
                box.SelectedIndex = 0;
            }
            AddRow(label, box);
        }

        /// <summary>
        /// When label is null or empty, column 0 of the new row stays empty and only the input
        /// column is filled.
        /// </summary>
        protected void AddRow(string label, Control inputControl)
        {
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            if (!string.IsNullOrEmpty(label))
            {
                var labelControl = new Label();
                labelControl.Text = label;
                labelControl.Dock = DockStyle.None;
                labelControl.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                labelControl.Location = System.Drawing.Point.Empty;
                labelControl.Margin = new Padding(5);
                labelControl.AutoSize = true;
                // The new row's index is RowStyles.Count - 1, which is why the row style is added
                // first.
                panel.Controls.Add(labelControl, 0, panel.RowStyles.Count - 1);
            }
            inputControl.Dock = DockStyle.None;
            inputControl.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            inputControl.Location = System.Drawing.Point.Empty;
            inputControl.Margin = new Padding(5);
            panel.Controls.Add(inputControl, 1, panel.RowStyles.Count - 1);
            inputs.Add(inputControl);
        }

        /// <summary>
        /// Entry i matches the i-th row added since the last Clear. A control of any other type,
        /// passed to AddRow by a subclass, leaves its entry null.
        /// </summary>
        public string[] GetInputs()
        {
            var res = new string[inputs.Count];
            for (int i=0; i<res.Length; ++i)
            {
                if (inputs[i] is TextBox)
                {
                    res[i] = ((TextBox) inputs[i]).Text;
                }
                else if (inputs[i] is ComboBox)
                {
                    // Throws NullReferenceException if nothing is selected.
                    res[i] = ((ComboBox)inputs[i]).SelectedItem.ToString();
                }
                else if (inputs[i] is CheckBox)
                {
                    // Gives "True" or "False".
                    res[i] = ((CheckBox)inputs[i]).Checked.ToString();
                }
            }
            return res;
        }
    }
}
