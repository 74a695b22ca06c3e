/*
 * Code-behind for a toolbar toggle button whose ViewModel property wraps its DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValbeVio.MainGUI.Views.ToolBars
{
    /// <summary>
    /// ToggleButtonView.xaml 的交互逻辑
    /// </summary>
    public partial class ToggleButtonView : UserControl
    {
        public ValbeVio.MainGUI.ViewModels.UIViewModels.ToggleButtonViewModel ViewModel
        {
            // The cast yields null if DataContext is unset or not a ToggleButtonViewModel.
            get { return DataContext as ValbeVio.MainGUI.ViewModels.UIViewModels.ToggleButtonViewModel; }
            set { DataContext = value; }
        }
        public ToggleButtonView()
        {
            InitializeComponent();
        }
    }
}
