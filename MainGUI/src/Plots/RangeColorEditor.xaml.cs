/*
 * Builds the range color editor view and binds it to a view model made from the given settings.
 */
using System.Windows.Controls;
using System.Windows;

namespace ValbeVio.MainGUI.Plots
{
    public partial class RangeColorEditor : UserControl
    {
        public RangeColorEditor(RangeColorTableSettings settings)
        {
            // Puts one table into the shared library when it is empty, before the view model and
            // XAML are set up.
            if (RangeColorTable.Library.Count == 0)
            {
                RangeColorTable.Library.Add(new RangeColorTable(true));
            }

            DataContext = new RangeColorEditorViewModel(settings);

            InitializeComponent();
        }
        /// <summary>
        /// Focusing a list item selects it.
        /// </summary>
        private void HandleItemFocused(object sender, RoutedEventArgs e)
        {
            (sender as ListViewItem).IsSelected = true;
        }
    }
}
