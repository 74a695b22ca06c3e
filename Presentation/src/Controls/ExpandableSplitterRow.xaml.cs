/*
 * Grid splitter that passes its toggle button's click to subscribers of ExpandClick, leaving any
 * expand behavior to them.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValbeVio.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for ExpandableSplitterRow.xaml
    /// </summary>
    public partial class ExpandableSplitterRow : GridSplitter
    {
        public event RoutedEventHandler ExpandClick;

        public ExpandableSplitterRow()
        {
            InitializeComponent();
        }

        private void btnExpandToggle_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when nobody subscribed; the button, not the splitter, is passed as
            // sender.
            if (ExpandClick != null)
                ExpandClick(sender, e);
        }
    }
}
