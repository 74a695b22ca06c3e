/*
 * Code-behind for a splitter column that re-raises its toggle button's click as ExpandClick.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValbeVio.Presentation.Controls
{
    public partial class ExpandableSplitterColumn
    {
        public ExpandableSplitterColumn()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts with an empty delegate, so raising it needs no null check when nobody subscribed.
        /// </summary>
        public event RoutedEventHandler ExpandClick = delegate { };
        private void btnExpandToggle_Click(object sender, RoutedEventArgs e)
        {
            ExpandClick(sender, e);
        }

    }
}
