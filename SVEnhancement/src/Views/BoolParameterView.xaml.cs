/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using ValbeVio.SVEnhancement.ViewModels.ParameterViewModels;
using ValbeVio.Presentation.ViewModels;
using System.Windows.Controls;

namespace ValbeVio.SVEnhancement.Views
{
    [DravoNia.Modeling.Documentation.Spec(560)]
    public partial class BoolParameterView : UserControl
    {
        public BoolParameterView()
        {
            InitializeComponent();
        }
    }
}
