/*
 * Hosts TrackingRecipeView, whose ViewModel property is a typed view of DataContext; reading it
 * gives null when DataContext holds any other object.
 */
using System.Windows.Controls;

using ValbeVio.SVTracking.ViewModels;

namespace ValbeVio.SVTracking.Views
{
    /// <summary>
    /// Interaction logic for TrackingRecipeView.xaml
    /// </summary>
    public partial class TrackingRecipeView : UserControl
    {
        public TrackingRecipeViewModel ViewModel {
            get { return DataContext as TrackingRecipeViewModel; }
            set { DataContext = value; }
        }
        public TrackingRecipeView()
        {
            InitializeComponent();
        }
    }
}
