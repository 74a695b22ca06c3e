/*
 * WPF view that uses its DataContext as its PartitionRecipeViewModel; the button click asks that
 * model to revert its state.
 */
using System.Windows;
using System.Windows.Controls;

using ValbeVio.SVRecognition.ViewModels;


namespace ValbeVio.SVRecognition.Views
{
    /// <summary>
    /// Interaction logic for PartitionRecipeView.xaml
    /// </summary>
    public partial class PartitionRecipeView : UserControl
    {
        public PartitionRecipeViewModel ViewModel
        {
            set
            {
                this.DataContext = value;
            }
            get
            {
                return this.DataContext as PartitionRecipeViewModel;
            }
        }
        public PartitionRecipeView()
        {
            InitializeComponent();
        }
        
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // If DataContext is not a PartitionRecipeViewModel, ViewModel is null and this call
            // throws.
            ViewModel.RevertState();
        }
    }
}
