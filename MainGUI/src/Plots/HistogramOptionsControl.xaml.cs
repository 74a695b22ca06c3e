using System.Windows.Controls;

namespace ValbeVio.MainGUI.Plots
{
    /// <summary>
    /// Editor of a histogram plot's bin layout; its DataContext is a HistogramOptionsViewModel.
    /// </summary>
    public partial class HistogramOptionsControl : UserControl
    {
        public HistogramOptionsControl()
        {
            InitializeComponent();
        }
    }
}
