/*
 * Settings panel filed under the "Mining" category. Its single checkbox is linked to the "General:
 * ReplaceExistingSubset" configuration key, and each change to the checkbox is passed to
 * ControlChanged.
 */
using ValbeVio.MainGUI.Configuration;
using DravoNia.Utility;
using System;
using System.Windows.Forms;

namespace SVCell.CyriRex
{
    public partial class MiningSettingsPanel : SettingsPanel
    {
        public override string CategoryPath
        {
            get { return "Mining"; }
        }

        public MiningSettingsPanel()
        {
            InitializeComponent();
            // Link must come after InitializeComponent, because checkBox1 is only created there.
            this.Link(new ConfigKey("General: ReplaceExistingSubset"), this.checkBox1);

        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            this.ControlChanged(this.checkBox1);
        }

    }
}
