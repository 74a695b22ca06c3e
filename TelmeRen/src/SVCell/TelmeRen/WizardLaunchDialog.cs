/*
 * Lists wizard names and closes itself when one is chosen, by the Launch button or a double-click.
 * It then raises LaunchClicked with the chosen name as its data. PopulateWizardCollection fills
 * the list and preselects the first name.
 */
using System;
using System.Windows.Forms;

using DravoNia.Utility;

namespace SVCell.TelmeRen
{
    /// <summary>
    /// The wizard launch pad (written from TelmeRen's caller): lists the wizard names it is given and
    /// raises LaunchClicked with the chosen name.
    /// </summary>
    public class WizardLaunchDialog : Form
    {
        private readonly ListBox wizardList = new ListBox();

        public event EventHandler<DataEventArgs> LaunchClicked;

        public WizardLaunchDialog()
        {
            Text = "Wizards";
            StartPosition = FormStartPosition.CenterParent;
            wizardList.Dock = DockStyle.Fill;
            Button launch = new Button { Text = "Launch", Dock = DockStyle.Bottom };
            launch.Click += (s, e) => Launch();
            wizardList.DoubleClick += (s, e) => Launch();
            Controls.Add(wizardList);
            Controls.Add(launch);
        }

        public void PopulateWizardCollection(string[] wizardNames)
        {
            wizardList.Items.Clear();
            wizardList.Items.AddRange(wizardNames);
            // With the first entry preselected, Launch works without a click; an empty array
            // leaves nothing selected, and Launch then returns without raising the event.
            if (wizardNames.Length > 0)
                wizardList.SelectedIndex = 0;
        }

        private void Launch()
        {
            if (wizardList.SelectedItem == null)
                return;
            DataEventArgs args = new DataEventArgs(wizardList.SelectedItem);
            // The args are built before Close, so the selection is captured first; handlers run
            // after the dialog has closed.
            Close();
            if (LaunchClicked != null)
                LaunchClicked(this, args);
        }
    }
}
