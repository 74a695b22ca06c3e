/*
 * A tree node that carries a settings panel. The constructor passes the name to the TreeNodeAdv
 * base and keeps the panel for Panel to return.
 */
using Syncfusion.Windows.Forms.Tools;

namespace ValbeVio.MainGUI.Controls.RenderingTreeControls
{
    public class SettingsNode : TreeNodeAdv
    {
        System.Windows.Forms.UserControl panel;

        public SettingsNode(string name, System.Windows.Forms.UserControl settingsPanel) :
        base(name)
        {
            panel = settingsPanel;
        }

        public System.Windows.Forms.UserControl Panel { get { return panel; } }
    }
}
