using System.ComponentModel;
using System.Windows.Controls;
using ValbeVio.SVMeasurement.ViewModels;

namespace ValbeVio.SVMeasurement.Views
{
    /// <summary>
    /// View of the special measurements window (its DataContext is a QuickMeasureViewModel).
    /// </summary>
    public partial class QuickMeasureView : UserControl
    {
        public QuickMeasureView()
        {
            InitializeComponent();
        }

        /// <summary>When its window closes, the view model stops following the frame's events.</summary>
        public void HandleClosing(object sender, CancelEventArgs e)
        {
            QuickMeasureViewModel viewModel = DataContext as QuickMeasureViewModel;
            if (viewModel != null && viewModel.RobustViewModel != null)
                viewModel.RobustViewModel.UnhookEvents();
        }
    }
}
