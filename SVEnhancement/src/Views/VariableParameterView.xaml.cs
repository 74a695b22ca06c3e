/*
 * Code-behind for the variable parameter view; it only loads its XAML layout.
 */
namespace ValbeVio.SVEnhancement.Views
{
    using System.Windows.Controls;

    public partial class VariableParameterView : UserControl
    {
        public VariableParameterView()
        {
            InitializeComponent();
        }
    }
}
