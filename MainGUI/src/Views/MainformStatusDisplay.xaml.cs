/*
 * Code-behind for a status display control that exposes its DataContext as a main-menu view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValbeVio.MainGUI.Views
{
    /// <summary>
    /// MainformStatusDisplay.xaml 的交互逻辑
    /// </summary>
    public partial class MainformStatusDisplay : UserControl
    {
        public ValbeVio.MainGUI.ViewModels.MainMenuViewModel ViewModel
        {
            // Yields null when DataContext is unset or holds another type.
            get { return DataContext as ValbeVio.MainGUI.ViewModels.MainMenuViewModel; }
            set { DataContext = value; }
        }
        public MainformStatusDisplay()
        {
            InitializeComponent();
        }
    }
}
