using System.Windows.Controls;

namespace ValbeVio.MainGUI.Controls
{
    /// <summary>
    /// The WPF strip of SwitchableControlsPanel: one toggle button per switchable control in
    /// iconsPanel, extra tool buttons in toolsPanel.
    /// </summary>
    public partial class SwitchableControlPanelDash : UserControl
    {
        public SwitchableControlPanelDash()
        {
            InitializeComponent();
        }
    }
}
