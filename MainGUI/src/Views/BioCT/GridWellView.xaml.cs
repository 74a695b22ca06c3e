/*
 * Code-behind for a well grid: scrolling the content scrolls the column headers horizontally and
 * the row headers vertically to the same offsets.
 */
using System.Windows.Controls;

namespace ValbeVio.MainGUI.Views.BioCT
{
    public partial class GridWellView : UserControl
    {
        public GridWellView()
        {
            InitializeComponent();
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ColumnHeaders.ScrollToHorizontalOffset(e.HorizontalOffset);
            RowHeaders.ScrollToVerticalOffset(e.VerticalOffset);
        }
    }
}
