/*
 * Code-behind for a list of fields whose order the user changes with up and down buttons. Each
 * click hands the move to the view model held in DataContext, then scrolls the list so the
 * selected item stays in view after its position has changed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ValbeVio.Presentation.Interfaces;
using DravoNia.Utility.Imaging;
using DravoNia.Utility.Imaging.DataModel.Layers;
using DravoNia.Utility.Werx;

namespace ValbeVio.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for FieldOrderList.xaml
    /// </summary>
    public partial class FieldOrderList : UserControl
    {
        public IFieldListViewModel ViewModel
        {
            get { return DataContext as IFieldListViewModel; }
            set { DataContext = value; }
        }
        public FieldOrderList()
        {
            InitializeComponent();
        }

        private void btnMoveUp_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.MoveImageUp(ViewModel.SelectedIndex);
            // The move uses the view model's SelectedIndex, but the scroll uses the list's own
            // selection, and it only happens when that selection is not null.
            if (listBox1.SelectedItem != null)
            {
                listBox1.ScrollIntoView(listBox1.SelectedItem);
            }
        }

        private void btnMoveDown_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.MoveImageDown(ViewModel.SelectedIndex);
            if (listBox1.SelectedItem != null)
            {
                listBox1.ScrollIntoView(listBox1.SelectedItem);
            }
        }
    }
}
