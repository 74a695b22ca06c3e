/*
 * Code-behind for a WPF user control whose constructor only loads the layout declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValbeVio.Presentation.Views.ProcedureControls.ToolSets
{
    /// <summary>
    /// Interaction logic for PartitionTools.xaml
    /// </summary>
    public partial class PartitionTools : UserControl
    {
        public PartitionTools()
        {
            InitializeComponent();
        }
    }
}
