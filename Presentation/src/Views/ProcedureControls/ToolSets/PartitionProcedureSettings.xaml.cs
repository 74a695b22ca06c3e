/*
 * Code-behind for a settings panel whose content comes entirely from its XAML. The constructor
 * only loads that markup.
 */
using System.Windows.Controls;

namespace ValbeVio.Presentation.Views.ProcedureControls.ToolSets
{
    /// <summary>
    /// Interaction logic for PartitionProcedureSettings.xaml
    /// </summary>
    public partial class PartitionProcedureSettings : UserControl
    {
        public PartitionProcedureSettings()
        {
            InitializeComponent();
        }
    }
}
