/*
 * Lays out the Recipe settings page as a single top-down column: the master auto-save checkbox,
 * five output checkboxes, then the folder box and a Browse button. Each control is bound through
 * the base class's Link to its SVInterface configuration key and reports every edit through
 * ControlChanged. The master checkbox enables or disables all the other controls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Configuration;

namespace ValbeVio.SVInterface.Views
{
    /// <summary>
    /// Settings page of SVInterface: what is saved automatically after a recipe has processed a
    /// field, and where (the SVInterface auto-save keys).
    /// </summary>
    public class RecipeSettingsPanel : SettingsPanel
    {
        private CheckBox cbxAutoSaveResult;
        private CheckBox cbxSaveFOV;
        private CheckBox cbxPrintToExcel;
        private CheckBox cbxPrintTracksToExcel;
        private CheckBox cbxTrackLocationsToCSV;
        private CheckBox cbxTrackMeasurementsToCSV;
        private TextBox autoSavePathTextbox;
        private Button savePathButton;

        public override string CategoryPath
        {
            get { return "Recipe"; }
        }

        public RecipeSettingsPanel()
        {
            // WrapContents false keeps all controls in one column instead of starting a second
            // column when the panel is short.
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false };
            // The order of these calls is the order shown, with the master option first.
            cbxAutoSaveResult = AddCheckBox(panel, "Save results automatically after applying a recipe", SVInterface.AutoSaveResultCfgKey);
            cbxSaveFOV = AddCheckBox(panel, "Save the processed FOV", SVInterface.AutoSaveFOVCfgKey);
            cbxPrintToExcel = AddCheckBox(panel, "Print measurements to Excel", SVInterface.AutoSavePrintToExcelCfgKey);
            cbxPrintTracksToExcel = AddCheckBox(panel, "Print tracks to Excel", SVInterface.AutoSavePrintTracksToExcelCfgKey);
            cbxTrackLocationsToCSV = AddCheckBox(panel, "Save track locations to CSV", SVInterface.AutoSaveTrackLocationsToCSVCfgKey);
            cbxTrackMeasurementsToCSV = AddCheckBox(panel, "Save track measurements to CSV", SVInterface.AutoSaveTrackMeasurementsToCSVCfgKey);

            panel.Controls.Add(new Label { Text = "Auto-save folder:", AutoSize = true });
            autoSavePathTextbox = new TextBox { Width = 300 };
            Link(SVInterface.AutoSavePathCfgKey, autoSavePathTextbox);
            // Reports typed edits and edits made by Browse alike, because both raise TextChanged.
            autoSavePathTextbox.TextChanged += (s, e) => ControlChanged(autoSavePathTextbox);
            panel.Controls.Add(autoSavePathTextbox);
            savePathButton = new Button { Text = "Browse...", AutoSize = true };
            savePathButton.Click += new EventHandler(savePathButton_Click);
            panel.Controls.Add(savePathButton);
            Controls.Add(panel);
            Size = new Size(400, 300);

            // Subscribed after all controls exist, because UpdateEnabled touches each of them.
            cbxAutoSaveResult.CheckedChanged += (s, e) => UpdateEnabled();
            // Run once so the enabled state matches the master box at construction, before any
            // CheckedChanged is raised.
            UpdateEnabled();
        }

        private CheckBox AddCheckBox(Control parent, string text, DravoNia.Utility.ConfigKey key)
        {
            CheckBox box = new CheckBox { Text = text, AutoSize = true };
            // Binds the box to its key and reports each toggle, so every option checkbox behaves
            // the same way.
            Link(key, box);
            box.CheckedChanged += (s, e) => ControlChanged(box);
            parent.Controls.Add(box);
            return box;
        }

        /// <summary>
        /// The kinds of output and the folder matter only while auto-saving is on.
        /// </summary>
        private void UpdateEnabled()
        {
            // Disabling leaves the checked states and the folder text unchanged, so turning
            // auto-save back on restores the earlier choices.
            bool on = cbxAutoSaveResult.Checked;
            foreach (Control c in new Control[] { cbxSaveFOV, cbxPrintToExcel, cbxPrintTracksToExcel,
                cbxTrackLocationsToCSV, cbxTrackMeasurementsToCSV, autoSavePathTextbox, savePathButton })
                c.Enabled = on;
        }

        private void savePathButton_Click(object sender, EventArgs e)
        {
            string folder = MainForm.AskForFolder("Please select destination folder.", true);
            // A null or empty answer leaves the previous folder in place.
            if (String.IsNullOrEmpty(folder))
                return;
            // Setting Text raises TextChanged, which reports the new folder through ControlChanged
            // as typing would.
            autoSavePathTextbox.Text = folder;
        }
    }
}
