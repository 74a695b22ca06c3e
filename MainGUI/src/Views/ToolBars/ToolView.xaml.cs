/*
 * Hosts the tool view; ViewModel reads and writes DataContext, and returns null when DataContext
 * holds anything other than a ToolViewModel.
 */
using System.Windows.Controls;
using ValbeVio.MainGUI.ViewModels.UIViewModels;

namespace ValbeVio.MainGUI.Views.ToolBars
{
    /// <summary>
    /// Interaction logic for ToolView.xaml
    /// </summary>
    public partial class ToolView : UserControl
    {
        public ToolViewModel ViewModel
        {
            get { return DataContext as ToolViewModel; }
            set { DataContext = value; }
        }

        public ToolView()
        {
            InitializeComponent();
        }
    }
}
