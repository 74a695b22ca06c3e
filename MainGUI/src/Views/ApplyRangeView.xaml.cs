/*
 * Code-behind for the apply-range view, typed access to its DataContext; the getter yields null
 * when the DataContext is not an ApplyRangeViewModel.
 */
using System.Windows.Controls;
using ValbeVio.MainGUI.ViewModels;
using DravoNia.Modeling.Documentation;

namespace ValbeVio.MainGUI.Views
{
    /// <summary>
    /// Interaction logic for ApplyRangeView.xaml
    /// </summary>
    [Spec(504)]
    [Spec(505)]
    [Spec(507)]
    [Spec(508)]
    [Spec(510)]
    public partial class ApplyRangeView : UserControl
    {
        public ApplyRangeViewModel ViewModel
        {
            get { return this.DataContext as ApplyRangeViewModel; }
            set { this.DataContext = value; }
        }

        public ApplyRangeView()
        {
            InitializeComponent();
        }
    }
}
