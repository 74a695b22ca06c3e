/*
 * Code-behind for a WPF user control whose ViewModel property reads and writes its DataContext.
 * Reading returns null when the DataContext is not an ExperimentViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using ValbeVio.MainGUI.ViewModels.BioCT;
using DravoNia.Modeling;

namespace ValbeVio.MainGUI.Views.BioCT
{
    /// <summary>
    /// Interaction logic for ExperimentView.xaml
    /// </summary>
    public partial class ExperimentView : UserControl
    {
        public ExperimentViewModel ViewModel
        {
            get
            {
                return this.DataContext as ExperimentViewModel;
            }
            set
            {
                this.DataContext = value;
            }
        }

        public ExperimentView()
        {
            InitializeComponent();
        }
    }
}
