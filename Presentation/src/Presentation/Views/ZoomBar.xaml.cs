/*
 * Code-behind for a zoom bar that forwards combo-box selection and zoom-in/zoom-out clicks to its
 * ZoomBarViewModel. The view model becomes the DataContext before InitializeComponent so XAML
 * bindings resolve against it. The combo box is filled only afterwards, once cmbZoomValues exists.
 * Storing prepareComboBox in the model's notify lets the model ask the view to rebind and refresh
 * the percent list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using ValbeVio.Presentation.ViewModels;

namespace Presentation.Views
{
    /// <summary>
    /// Interaction logic for ZoomBar.xaml
    /// </summary>
    public partial class ZoomBar : UserControl
    {
        private ZoomBarViewModel ViewModel;

        public ZoomBar(ZoomBarViewModel model)
        {
            ViewModel = model;
            this.DataContext = ViewModel;
            InitializeComponent();
            prepareComboBox();

            ViewModel.notify = new observe(prepareComboBox);
        }

        private delegate void observe();

        private void prepareComboBox()
        {
            cmbZoomValues.ItemsSource = ViewModel.PercentItems;
            cmbZoomValues.Items.Refresh();
        }

        private void cmbZoomValues_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ViewModel.NewSelectedIndex(cmbZoomValues.SelectedIndex);
        }

        private void btnZoomIn_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.GoIn();
        }

        private void btnZoomOut_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.GetOut();
        }

    }
}
