/*
 * Code-behind for the toolbar-set menu view, which loads its XAML and exposes its DataContext as a
 * ToolBarSetViewModel, or null for any other type.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValbeVio.MainGUI.Views.ToolBars
{
    /// <summary>
    /// Interaction logic for ToolBarSetMenuView.xaml
    /// </summary>
    public partial class ToolBarSetMenuView : UserControl
    {
        public ViewModels.ToolBarSetViewModel ViewModel
        {
            // Returns null when DataContext is not a ToolBarSetViewModel.
            get { return DataContext as ViewModels.ToolBarSetViewModel; }
            set { DataContext = value; }
        }

        public ToolBarSetMenuView()
        {
            InitializeComponent();
        }
    }
}
