/*
 * A fixed-size dialog offering three radio buttons and an OK button. All three share the form as
 * their container, so checking one unchecks the others. "Gate on tracks" starts checked. Callers
 * read GateOnTracks and GateOnTrackPoints after the dialog closes; if both are false, the by-track
 * choice was made.
 */
using System.Windows.Forms;

namespace ValbeVio.SVAnalysis.Views
{
    /// <summary>
    /// Asks what a gate applies to when the field has trajectories: tracks, track points, or track
    /// points grouped by track (neither of the first two checked).
    /// </summary>
    public class GateTypeForm : Form
    {
        private readonly RadioButton tracksRadioButton = new RadioButton();
        private readonly RadioButton trackPointsRadioButton = new RadioButton();
        private readonly RadioButton trackPointsByTrackRadioButton = new RadioButton();

        public GateTypeForm()
        {
            Text = "Gate Type";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new System.Drawing.Size(240, 130);

            tracksRadioButton.Text = "Gate on tracks";
            tracksRadioButton.Checked = true;
            trackPointsRadioButton.Text = "Gate on track points";
            trackPointsByTrackRadioButton.Text = "Gate on track points by track";
            // Clicking OK closes the dialog with DialogResult.OK, and AcceptButton lets Enter do
            // the same.
            Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            // WinForms docks the last-added Top control highest, so adding the buttons in reverse
            // order shows tracks first and by-track last.
            foreach (RadioButton button in new[] { trackPointsByTrackRadioButton, trackPointsRadioButton, tracksRadioButton })
            {
                button.Dock = DockStyle.Top;
                button.AutoSize = true;
                Controls.Add(button);
            }
            Controls.Add(okButton);
            AcceptButton = okButton;
        }

        public bool GateOnTracks { get { return tracksRadioButton.Checked; } }

        public bool GateOnTrackPoints { get { return trackPointsRadioButton.Checked; } }
    }
}
