using System.Windows.Controls;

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
    }
}
