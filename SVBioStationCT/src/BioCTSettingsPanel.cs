/*
 * Builds a settings page that ties checkboxes, path text boxes and a radio-button group to
 * configuration keys, and reports each user edit through ControlChanged. The constructor runs in a
 * fixed order: the designer creates the controls, the radio buttons get their format values, the
 * controls are linked to keys, enable states are derived from the loaded values, and only then are
 * the handlers attached. At the end it writes a default format if none is stored. Some controls
 * are enabled only when another one allows it: the auto-save path box and its button follow the
 * two auto-save checkboxes, and the fine-mode checkbox follows the module checkbox. Each of the
 * three "..." buttons opens a folder dialog and writes the chosen folder into its text box.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using DravoNia.Utility;
using ValbeVio.MainGUI.Configuration;
using ValbeVio.MainGUI;

namespace SVBioStationCT
{
    /// <summary>
    /// Configuration settings panel of the incremental processing module.
    /// </summary>
    public class BioCTSettingsPanel : SettingsPanel
    {
        /// <summary>
        /// Container that Dispose releases only when it is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox cbxEnableBioCT;
        private System.Windows.Forms.CheckBox cbxSaveMaskAndMeas;
        private System.Windows.Forms.CheckBox cbxSaveFOVResult;
        private System.Windows.Forms.CheckBox cbxSaveMeasureResult;
        /// <summary>
        /// Only the group box is linked to the format key. The format values are carried in the Tag
        /// of the two radio buttons inside it.
        /// </summary>
        private System.Windows.Forms.GroupBox gbxExcelFormat;
        private System.Windows.Forms.RadioButton rdPrintToExcel;
        private System.Windows.Forms.RadioButton rdPrintTracksToExcel;
        private System.Windows.Forms.Label autosavePathLabel;
        private System.Windows.Forms.TextBox autosavePathTextbox;
        private System.Windows.Forms.Button savePathButton;
        private System.Windows.Forms.Label signalPathLabel;
        private System.Windows.Forms.TextBox signalPathTextbox;
        private System.Windows.Forms.Button signalPathButton;
        private System.Windows.Forms.Label triggerPathLabel;
        private System.Windows.Forms.TextBox triggerPathTextbox;
        private System.Windows.Forms.Button triggerPathButton;
        private System.Windows.Forms.CheckBox cbxFullScanFineMode;

        /// <summary>
        /// Category of this settings panel in the main configuration form
        /// </summary>
        override public string CategoryPath
        {
            // A fixed string, so this panel always falls under the same category.
            get { return "Incremental Processing"; }
        }

        /// <summary>
        /// Indicates whether there is some auto-saving action enabled.
        /// </summary>
        public bool AutoSavePathEnabled
        {
            // True while either auto-save option is checked, for example when FOV saving is off
            // and measurement saving is on.
            get { return cbxSaveFOVResult.Checked || cbxSaveMeasureResult.Checked; }
        }

        /// <summary>
        /// Creates new <see cref="T:BioCTSettingsPanel"/>
        /// </summary>
        public BioCTSettingsPanel()
        {
            // This must come first, because every later line uses controls that
            // InitializeComponent creates.
            InitializeComponent();
            // Each radio button carries its export format in Tag. The Tags are set before the
            // group box is linked to its configuration key.
            rdPrintToExcel.Tag = SVBioStationCT.PrintToExcelExportFormat.Print;
            rdPrintTracksToExcel.Tag = SVBioStationCT.PrintToExcelExportFormat.PrintTracks;

            // Each Link pairs one configuration key with one control. No control is linked twice
            // and no key is used twice.
            Link(SVBioStationCT.DisplayBioCTMenuCfgKey, cbxEnableBioCT);
            Link(SVBioStationCT.FullScanFineModeCfgKey, cbxFullScanFineMode);
            Link(SVBioStationCT.SaveMasksAndMeasurementsCfgKey, cbxSaveMaskAndMeas);
            Link(SVBioStationCT.AutoSavePathCfgKey, autosavePathTextbox);
            Link(SVBioStationCT.SignalPathCfgKey, signalPathTextbox);
            Link(SVBioStationCT.TriggerPathCfgKey, triggerPathTextbox);            
            // The Link calls run before any handler below is attached, so values they put into the
            // controls do not reach ControlChanged.
            Link(SVBioStationCT.AutoSaveFOVCfgKey, cbxSaveFOVResult);
            Link(SVBioStationCT.AutoSaveMeasuresCfgKey, cbxSaveMeasureResult);
            // The group box is linked after both radio buttons have their Tag set above.
            Link(SVBioStationCT.SaveMeasureFormatCfgKey, gbxExcelFormat);

            // This is read after the Link calls, so it reflects the loaded checkbox states rather
            // than the designer defaults.
            autosavePathTextbox.Enabled = AutoSavePathEnabled;
            savePathButton.Enabled = AutoSavePathEnabled;
            // Every checkbox handler ends by calling ControlChanged with its own checkbox. The
            // radio buttons report the group box instead, and the path buttons report their text
            // box.
            cbxEnableBioCT.CheckedChanged += new EventHandler(cbxEnableBioCT_CheckedChanged);
            cbxFullScanFineMode.CheckedChanged += new EventHandler(cbxFullScanFineMode_CheckedChanged);
            cbxSaveMaskAndMeas.CheckedChanged += new EventHandler(cbxSaveMaskAndMeas_CheckedChanged);
            cbxSaveFOVResult.CheckedChanged += new EventHandler(cbxSaveFOVResult_CheckedChanged);
            cbxSaveMeasureResult.CheckedChanged += new EventHandler(cbxSaveMeasureResult_CheckedChanged);
            rdPrintToExcel.CheckedChanged += new EventHandler(SaveMeasureFormatChanged);
            rdPrintTracksToExcel.CheckedChanged += new EventHandler(SaveMeasureFormatChanged);
            savePathButton.Click += new EventHandler(savePathButton_Click);
            signalPathButton.Click += new EventHandler(signalPathButton_Click);
            triggerPathButton.Click += new EventHandler(triggerPathButton_Click);            

            // The fine mode checkbox is enabled only while the module checkbox is checked. The
            // handler for the module checkbox keeps the same rule.
            cbxFullScanFineMode.Enabled = cbxEnableBioCT.Checked;
            
            // save measure format radio button flush
            if (ConfigurationManager.Instance.Lookup(SVBioStationCT.SaveMeasureFormatCfgKey) == null)
            {
                // The handler is already attached, so checking this button also reports the group
                // box through SaveMeasureFormatChanged. Apply then stores the default format
                // directly.
                rdPrintToExcel.Checked = true;
                // Runs only when Lookup returned null for the format key. In that case Print is
                // both selected in the UI and written to the configuration.
                ConfigurationManager.Instance.Apply(SVBioStationCT.SaveMeasureFormatCfgKey, SVBioStationCT.PrintToExcelExportFormat.Print);
            }
        }

        /// <summary>
        /// Shares the folder prompt with the other two path buttons. This button is clickable only
        /// while AutoSavePathEnabled is true, and the constructor and both auto-save handlers keep
        /// that in sync.
        /// </summary>
        private void savePathButton_Click(object sender, EventArgs e)
        {
            string folder = ValbeVio.MainGUI.MainForm.AskForFolder("Please select destination folder.", true);

            // check if string is empty (user didn't select folder but clicked cancel)
            if (String.IsNullOrEmpty(folder))
                return;

            // A chosen folder replaces the whole text box contents. Nothing is appended.
            autosavePathTextbox.Text = folder;
            // The path set from the dialog is reported here, just as the handlers report checkbox
            // changes.
            this.ControlChanged(autosavePathTextbox);
        }

        /// <summary>
        /// Follows the same steps as savePathButton_Click, but for the signal path. Nothing in this
        /// class ever disables this button.
        /// </summary>
        private void signalPathButton_Click(object sender, EventArgs e)
        {
            string folder = ValbeVio.MainGUI.MainForm.AskForFolder("Please select destination folder.", true);
            
            // check if string is empty (user didn't select folder but clicked cancel)
            if (String.IsNullOrEmpty(folder))
                return;

            signalPathTextbox.Text = folder;
            this.ControlChanged(signalPathTextbox);
        }

        /// <summary>
        /// Same steps again, for the trigger polling path. Nothing in this class ever disables this
        /// button either.
        /// </summary>
        private void triggerPathButton_Click(object sender, EventArgs e)
        {
            string folder = ValbeVio.MainGUI.MainForm.AskForFolder("Please select destination folder.", true);

            // check if string is empty (user didn't select folder but clicked cancel)
            if (String.IsNullOrEmpty(folder))
                return;

            triggerPathTextbox.Text = folder;
            this.ControlChanged(triggerPathTextbox);
        }

        private void cbxSaveFOVResult_CheckedChanged(object sender, EventArgs e)
        {
            // Both auto-save handlers recompute from both checkboxes, so the path controls stay
            // enabled until both are cleared.
            autosavePathTextbox.Enabled = AutoSavePathEnabled;
            savePathButton.Enabled = AutoSavePathEnabled;
            this.ControlChanged(cbxSaveFOVResult);
        }

        /// <summary>
        /// Mirrors the FOV handler. For example, with FOV saving off and measurement saving on,
        /// clearing this box makes AutoSavePathEnabled false, which disables both the path text box
        /// and its button.
        /// </summary>
        private void cbxSaveMeasureResult_CheckedChanged(object sender, EventArgs e)
        {
            autosavePathTextbox.Enabled = AutoSavePathEnabled;
            savePathButton.Enabled = AutoSavePathEnabled;
            this.ControlChanged(cbxSaveMeasureResult);
        }

        /// <summary>
        /// Shared by both radio buttons. The sender is cast to RadioButton, so this handler must
        /// only be attached to RadioButton events.
        /// </summary>
        private void SaveMeasureFormatChanged(object sender, EventArgs e)
        {
            // Moving the selection raises CheckedChanged on both buttons, once for the one being
            // cleared and once for the one being set. Only the newly checked button reports, so
            // the group box is reported once per change.
            if (((RadioButton)sender).Checked)
            {
                this.ControlChanged(gbxExcelFormat);
            }
        }

        private void cbxEnableBioCT_CheckedChanged(object sender, EventArgs e)
        {
            // Unchecking the module disables fine mode but leaves its checked value as it was.
            cbxFullScanFineMode.Enabled = cbxEnableBioCT.Checked;
            // The module checkbox is reported whatever its new value. Fine mode's own checked
            // state is left untouched.
            this.ControlChanged(cbxEnableBioCT);
        }

        private void cbxFullScanFineMode_CheckedChanged(object sender, EventArgs e)
        {
            // Forwards the change with no side effects. Its enabled state is controlled only by
            // the module checkbox handler.
            this.ControlChanged(cbxFullScanFineMode);
        }

        private void cbxSaveMaskAndMeas_CheckedChanged(object sender, EventArgs e)
        {
            // Forwards the change with no side effects on other controls.
            this.ControlChanged(cbxSaveMaskAndMeas);
        }        

        /// <summary>
        /// The components container is released only on an explicit dispose, not on the finalizer
        /// path. The base class is disposed in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Creates every control and sets its position, size and text, then adds them to the panel.
        /// SuspendLayout and ResumeLayout wrap the work so layout runs once at the end. The
        /// fine-mode checkbox sits at x=32, indented under the module checkbox at x=12. Each "..."
        /// button sits at x=304, beside its 286-wide text box.
        /// </summary>
        private void InitializeComponent()
        {
            this.cbxEnableBioCT = new System.Windows.Forms.CheckBox();
            this.cbxSaveMaskAndMeas = new System.Windows.Forms.CheckBox();
            this.cbxSaveFOVResult = new System.Windows.Forms.CheckBox();
            this.cbxSaveMeasureResult = new System.Windows.Forms.CheckBox();
            this.gbxExcelFormat = new System.Windows.Forms.GroupBox();
            this.rdPrintToExcel = new System.Windows.Forms.RadioButton();
            this.rdPrintTracksToExcel = new System.Windows.Forms.RadioButton();
            this.autosavePathLabel = new System.Windows.Forms.Label();
            this.autosavePathTextbox = new System.Windows.Forms.TextBox();
            this.savePathButton = new System.Windows.Forms.Button();
            this.signalPathLabel = new System.Windows.Forms.Label();
            this.signalPathTextbox = new System.Windows.Forms.TextBox();
            this.signalPathButton = new System.Windows.Forms.Button();
            this.triggerPathLabel = new System.Windows.Forms.Label();
            this.triggerPathTextbox = new System.Windows.Forms.TextBox();
            this.triggerPathButton = new System.Windows.Forms.Button();
            this.cbxFullScanFineMode = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // cbxEnableBioCT
            // 
            this.cbxEnableBioCT.AutoSize = true;
            this.cbxEnableBioCT.Location = new System.Drawing.Point(12, 3);
            this.cbxEnableBioCT.Name = "cbxEnableBioCT";
            this.cbxEnableBioCT.Size = new System.Drawing.Size(285, 17);
            this.cbxEnableBioCT.TabIndex = 25;
            this.cbxEnableBioCT.Text = "Enable Incremental Processing Module: (takes effect after restart)";
            // 
            // cbxSaveMaskAndMeas
            // 
            this.cbxSaveMaskAndMeas.AutoSize = true;
            this.cbxSaveMaskAndMeas.Location = new System.Drawing.Point(12, 74);
            this.cbxSaveMaskAndMeas.Name = "cbxSaveMaskAndMeas";
            this.cbxSaveMaskAndMeas.Size = new System.Drawing.Size(176, 17);
            this.cbxSaveMaskAndMeas.TabIndex = 25;
            this.cbxSaveMaskAndMeas.Text = "Save masks and measurements";
            // 
            // cbxSaveFOVResult
            // 
            this.cbxSaveFOVResult.AutoSize = true;
            this.cbxSaveFOVResult.Location = new System.Drawing.Point(12, 52);
            this.cbxSaveFOVResult.Name = "cbxSaveFOVResult";
            this.cbxSaveFOVResult.Size = new System.Drawing.Size(211, 17);
            this.cbxSaveFOVResult.TabIndex = 26;
            this.cbxSaveFOVResult.Text = "Auto-save FOVs after recipe apply";
            this.cbxSaveFOVResult.UseVisualStyleBackColor = true;
            // 
            // cbxSaveMeasureResult
            // 
            this.cbxSaveMeasureResult.AutoSize = true;
            this.cbxSaveMeasureResult.Location = new System.Drawing.Point(12, 75);
            this.cbxSaveMeasureResult.Name = "cbxSaveMeasureResult";
            this.cbxSaveMeasureResult.Size = new System.Drawing.Size(211, 17);
            this.cbxSaveMeasureResult.TabIndex = 27;
            this.cbxSaveMeasureResult.Text = "Auto-save measurements to Excel";
            // 
            // gbxExcelFormat
            // 
            this.gbxExcelFormat.Controls.Add(this.rdPrintToExcel);
            this.gbxExcelFormat.Controls.Add(this.rdPrintTracksToExcel);
            this.gbxExcelFormat.Location = new System.Drawing.Point(12, 98);
            this.gbxExcelFormat.Name = "gbxExcelFormat";
            this.gbxExcelFormat.Size = new System.Drawing.Size(270, 37);
            this.gbxExcelFormat.TabStop = false;
            this.gbxExcelFormat.Text = "Measurement Format";
            // 
            // rdPrintToExcel
            // 
            this.rdPrintToExcel.AutoSize = true;
            this.rdPrintToExcel.Location = new System.Drawing.Point(10, 15);
            this.rdPrintToExcel.Name = "rdPrintToExcel";
            this.rdPrintToExcel.Size = new System.Drawing.Size(100, 17);
            this.rdPrintToExcel.TabIndex = 28;
            this.rdPrintToExcel.Text = "Print to Excel";
            // 
            // rdPrintTracksToExcel
            // 
            this.rdPrintTracksToExcel.AutoSize = true;
            this.rdPrintTracksToExcel.Location = new System.Drawing.Point(110, 15);
            this.rdPrintTracksToExcel.Name = "rdPrintTracksToExcel";
            this.rdPrintTracksToExcel.Size = new System.Drawing.Size(100, 17);
            this.rdPrintTracksToExcel.TabIndex = 29;
            this.rdPrintTracksToExcel.Text = "Print Tracks to Excel";
            // 
            // autosavePathLabel
            // 
            this.autosavePathLabel.Location = new System.Drawing.Point(12, 142);
            this.autosavePathLabel.Name = "autosavePathLabel";
            this.autosavePathLabel.Size = new System.Drawing.Size(286, 16);
            this.autosavePathLabel.TabIndex = 29;
            this.autosavePathLabel.Text = "Auto-save root path:";
            // 
            // autosavePathTextbox
            // 
            this.autosavePathTextbox.Location = new System.Drawing.Point(12, 158);
            this.autosavePathTextbox.Name = "autosavePathTextbox";
            this.autosavePathTextbox.Size = new System.Drawing.Size(286, 20);
            this.autosavePathTextbox.TabIndex = 30;
            // 
            // savePathButton
            // 
            this.savePathButton.Location = new System.Drawing.Point(304, 158);
            this.savePathButton.Name = "savePathButton";
            this.savePathButton.Size = new System.Drawing.Size(24, 20);
            this.savePathButton.TabIndex = 31;
            this.savePathButton.Text = "...";
            this.savePathButton.UseVisualStyleBackColor = true;
            // 
            // signalPathLabel
            // 
            this.signalPathLabel.Location = new System.Drawing.Point(12, 188);
            this.signalPathLabel.Name = "signalPathLabel";
            this.signalPathLabel.Size = new System.Drawing.Size(286, 16);
            this.signalPathLabel.TabIndex = 32;
            this.signalPathLabel.Text = "Output signal file path:";
            // 
            // signalPathTextbox
            // 
            this.signalPathTextbox.Location = new System.Drawing.Point(12, 204);
            this.signalPathTextbox.Name = "signalPathTextbox";
            this.signalPathTextbox.Size = new System.Drawing.Size(286, 20);
            this.signalPathTextbox.TabIndex = 33;
            // 
            // signalPathButton
            // 
            this.signalPathButton.Location = new System.Drawing.Point(304, 204);
            this.signalPathButton.Name = "signalPathButton";
            this.signalPathButton.Size = new System.Drawing.Size(24, 20);
            this.signalPathButton.TabIndex = 34;
            this.signalPathButton.Text = "...";
            this.signalPathButton.UseVisualStyleBackColor = true;
            // 
            // triggerPathLabel
            // 
            this.triggerPathLabel.Location = new System.Drawing.Point(12, 234);
            this.triggerPathLabel.Name = "triggerPathLabel";
            this.triggerPathLabel.Size = new System.Drawing.Size(286, 16);
            this.triggerPathLabel.TabIndex = 35;
            this.triggerPathLabel.Text = "Trigger file polling path:";
            // 
            // triggerPathTextbox
            // 
            this.triggerPathTextbox.Location = new System.Drawing.Point(12, 250);
            this.triggerPathTextbox.Name = "triggerPathTextbox";
            this.triggerPathTextbox.Size = new System.Drawing.Size(286, 20);
            this.triggerPathTextbox.TabIndex = 36;
            // 
            // triggerPathButton
            // 
            this.triggerPathButton.Location = new System.Drawing.Point(304, 250);
            this.triggerPathButton.Name = "triggerPathButton";
            this.triggerPathButton.Size = new System.Drawing.Size(24, 20);
            this.triggerPathButton.TabIndex = 37;
            this.triggerPathButton.Text = "...";
            this.triggerPathButton.UseVisualStyleBackColor = true;
            // 
            // cbxFullScanFineMode
            // 
            this.cbxFullScanFineMode.AutoSize = true;
            this.cbxFullScanFineMode.Location = new System.Drawing.Point(32, 26);
            this.cbxFullScanFineMode.Name = "cbxFullScanFineMode";
            this.cbxFullScanFineMode.Size = new System.Drawing.Size(121, 17);
            this.cbxFullScanFineMode.TabIndex = 29;
            this.cbxFullScanFineMode.Text = "Full-scan Fine Mode";
            this.cbxFullScanFineMode.UseVisualStyleBackColor = true;
            // 
            // BioCTSettingsPanel
            // 
            this.Controls.Add(this.cbxEnableBioCT);
            this.Controls.Add(this.cbxFullScanFineMode);
            this.Controls.Add(this.cbxSaveFOVResult);
            this.Controls.Add(this.cbxSaveMeasureResult);
            this.Controls.Add(this.gbxExcelFormat);
            this.Controls.Add(this.autosavePathLabel);
            this.Controls.Add(this.autosavePathTextbox);
            this.Controls.Add(this.savePathButton);
            this.Controls.Add(this.signalPathLabel);
            this.Controls.Add(this.signalPathTextbox);
            this.Controls.Add(this.signalPathButton);
            this.Controls.Add(this.triggerPathLabel);
            this.Controls.Add(this.triggerPathTextbox);
            this.Controls.Add(this.triggerPathButton);
            this.Name = "BioCTSettingsPanel";
            this.Size = new System.Drawing.Size(352, 280);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
