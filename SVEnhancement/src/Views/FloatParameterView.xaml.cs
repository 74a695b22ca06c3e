/*
 * Code-behind for a WPF user control; the constructor only loads the layout defined in its XAML.
 */
using System.Windows.Controls;
using DravoNia.Modeling.Documentation;

namespace ValbeVio.SVEnhancement.Views
{
    /// <summary>
    /// Interaction logic for FloatParameterView.xaml
    /// </summary>
    [Spec( 559 )]
    public partial class FloatParameterView : UserControl
    {
        public FloatParameterView()
        {
            this.InitializeComponent();
        }
    }
}
