/*
 * Code-behind for a WPF user control; its constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace ValbeVio.SVEnhancement.Views
{
    /// <summary>
    /// Interaction logic for VariableDependentView.xaml
    /// </summary>
    public partial class VariableDependentView : UserControl
    {
        public VariableDependentView()
        {
            InitializeComponent();
        }
    }
}
