/*
 * Asks for one number in a fixed-size WinForms dialog, showing the current value in the current
 * culture and closing with OK only when the text parses back as a number.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace ValbeVio.MainGUI.Views.Imaging
{
    /// <summary>Edits one numeric cell of the data grid (object name, measure, row, column).</summary>
    public class EditValueDialog : Form
    {
        private readonly TextBox valueBox = new TextBox();

        public EditValueDialog(string objectName, string measure, int row, int col, double value)
        {
            Text = string.Format("Edit {0} of {1}", measure, objectName);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(300, 80);
            // NewValue starts at the given value, so a cancelled dialog still reports the original
            // number.
            NewValue = value;
            // The "R" round-trip format lets an unedited value parse back to the same double,
            // written with the culture's decimal separator.
            valueBox.Text = value.ToString("R", CultureInfo.CurrentCulture);
            valueBox.SetBounds(10, 10, 280, 20);
            Controls.Add(valueBox);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            // OK has no DialogResult of its own, so clicking it does not close the form;
            // HandleOkClick closes it only after a successful parse.
            var ok = new Button { Text = "OK" };
            ok.Click += HandleOkClick;
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            Controls.Add(buttons);
            // Enter triggers OK and Escape triggers Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>True when OK closed the dialog with a number.</summary>
        public bool IsOK { get; private set; }

        public double NewValue { get; private set; }

        private void HandleOkClick(object sender, EventArgs e)
        {
            double d;
            // NumberStyles.Float allows surrounding white space, a sign, a decimal point and an
            // exponent, but no thousands separators.
            if (!double.TryParse(valueBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out d))
            {
                // The dialog stays open with IsOK still false, so the user can correct the text.
                MessageBox.Show(this, "Please enter a number.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            NewValue = d;
            IsOK = true;
            DialogResult = DialogResult.OK;
        }
    }
}
