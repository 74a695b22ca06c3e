/*
 * Code-behind for a toolbar view whose buttons pass their clicks to the ButtonViewModel bound as
 * each button's DataContext.
 */
using ValbeVio.MainGUI.ViewModels;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.MainGUI.Views.WPFDragDrop;
using GongSolutions.Wpf.DragDrop;
using System.Windows.Controls.Primitives;

using SVCell.Stylistics;
using SVCell.WPFToolBar;
using System.Windows;
using System.Windows.Controls;
using DragDropEffects = GongSolutions.Wpf.DragDrop.DragDropEffects;
using UserControl = System.Windows.Controls.UserControl;

namespace ValbeVio.MainGUI.Views.ToolBars
{
    /// <summary>
    /// Interaction logic for ToolBarView.xaml
    /// </summary>
    public partial class ToolBarView : UserControl
    {
        public ToolBarView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Casts both the sender and its DataContext directly, so it needs a Button bound to a
        /// ButtonViewModel. The clicked button is passed on to RaiseClick.
        /// </summary>
        private void ToolBarButton_Click(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            var buttonViewModel = (ButtonViewModel)button.DataContext;
            buttonViewModel.RaiseClick(sender);
        }
    }
}
