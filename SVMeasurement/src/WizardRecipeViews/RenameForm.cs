/*
 * A fixed dialog with one text box holding the current string and OK and Cancel buttons. Each
 * button sets the form's DialogResult, and Enter and Escape press them through AcceptButton and
 * CancelButton.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ValbeVio.SVMeasurement.WizardRecipeViews
{
    /// <summary>
    /// Small dialog that edits one line of text; NewString holds the text when it closes with OK.
    /// </summary>
    public class RenameForm : Form
    {
        private readonly TextBox textBox = new TextBox();

        public RenameForm(string currentString, string title)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            ClientSize = new Size(360, 72);

            textBox.Text = currentString;
            textBox.SetBounds(12, 12, 336, 20);
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            ok.SetBounds(192, 40, 75, 23);
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            cancel.SetBounds(273, 40, 75, 23);
            Controls.AddRange(new Control[] { textBox, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string NewString
        {
            // The box is read live, so this returns the edited text whichever button closed the
            // dialog; the caller checks the result before using it.
            get { return textBox.Text; }
        }
    }
}
