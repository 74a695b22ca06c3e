/*
 * Code-behind for a WPF user control; its constructor only builds the content declared in the
 * matching XAML through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

using ValbeVio.Presentation.Commands;
using ValbeVio.Presentation.ViewModels;

namespace ValbeVio.Presentation.Views.ProcedureControls
{
    /// <summary>
    /// Interaction logic for PartitionMainControl.xaml
    /// </summary>
    public partial class PartitionMainControl : UserControl
    {
        public PartitionMainControl()
        {
            InitializeComponent();
        }
    }
}
