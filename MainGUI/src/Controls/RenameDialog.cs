/*
 * Builds a fixed-size prompt with a name text box and a row of buttons whose DialogResult values
 * end the dialog. Callers read NewName after ShowDialog returns and decide what each result means.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ValbeVio.MainGUI.Controls
{
    /// <summary>
    /// Asks for a new name. OK renames; with several objects (Multiple) "Apply to All" answers
    /// Retry, "Auto Name" answers Yes; Cancel stops.
    /// </summary>
    public class RenameDialog : Form
    {
        private readonly TextBox nameBox = new TextBox();

        public RenameDialog(string name, RenameDialogMode mode)
        {
            Text = "Rename";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(360, 80);
            nameBox.Text = name;
            nameBox.SetBounds(10, 10, 340, 20);
            Controls.Add(nameBox);

            // Right-to-left flow puts the first added control at the right edge. Cancel ends up
            // rightmost, with OK and then the Multiple-mode buttons to its left.
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            if (mode == RenameDialogMode.Multiple)
            {
                buttons.Controls.Add(new Button { Text = "Apply to All", DialogResult = DialogResult.Retry, AutoSize = true });
                buttons.Controls.Add(new Button { Text = "Auto Name", DialogResult = DialogResult.Yes, AutoSize = true });
            }
            Controls.Add(buttons);
            // Enter presses OK and Escape presses Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string NewName
        {
            // Returns the box text as typed, even when the dialog was cancelled or the box is
            // empty.
            get { return nameBox.Text; }
        }
    }
}
