/*
 * Code-behind for the range parameter view; the constructor only loads the view's XAML through
 * InitializeComponent.
 */
namespace ValbeVio.SVEnhancement.Views
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// RangeParameterView.xaml 的交互逻辑
    /// </summary>
    public partial class RangeParameterView : UserControl
    {
        public RangeParameterView()
        {
            InitializeComponent();
        }
    }
}
