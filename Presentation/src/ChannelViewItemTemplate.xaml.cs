/*
 * Switches a channel item between showing its name in a read-only text block and in an edit box,
 * and selects the bound channel when the item is left-clicked. Rename_Click shows the edit box and
 * selects all of its text. Losing focus, or pressing Escape or Return, hides the box again and
 * moves focus back to the text block. Mouse-down handling treats the DataContext as a
 * ChannelDataItem.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using ValbeVio.Presentation.ViewModels;
using DravoNia.Modeling.Documentation;

namespace ValbeVio.Presentation
{
    /// <summary>
    /// Interaction logic for ChannelViewItemTemplate.xaml
    /// </summary>
    [Spec(319)]
    [Spec(320)]
    [Spec(321)]
    [Spec(327)]
    [Spec(322)]
    [Spec(323)]
    [Spec(326)]
    [Spec(328)]
    [Spec(324)]
    [Spec(325)]
    public partial class ChannelViewItemTemplate : System.Windows.Controls.UserControl
    {
        public ChannelViewItemTemplate()
        {
            InitializeComponent();
        }

        private void EditTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // KeyDown hides the box and then moves focus away, which raises LostFocus as well, so
            // this check makes that second call do nothing.
            if (this.EditTextBox.Visibility == Visibility.Visible)
            {

                this.TextBlockName.Visibility = Visibility.Visible;
                this.EditTextBox.Visibility = Visibility.Collapsed;

                this.TextBlockName.Focus();
            }
        }

        private void EditTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape || e.Key == Key.Return)
            {
                this.TextBlockName.Visibility = Visibility.Visible;
                this.EditTextBox.Visibility = Visibility.Collapsed;

                this.TextBlockName.Focus();
            }
        }

        private void Rename_Click(object sender, RoutedEventArgs e)
        {
            this.TextBlockName.Visibility = Visibility.Collapsed;
            this.EditTextBox.Visibility = Visibility.Visible;

            this.EditTextBox.Focus();
            this.EditTextBox.SelectAll();

            // Marking the click handled keeps it from bubbling on to the containing elements.
            e.Handled = true;
        }

        /// <summary>
        /// Selects this channel ViewModel if clicked
        /// </summary>
        private void UserControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Both branches below read from this value, so they expect the DataContext to be a
            // ChannelDataItem.
            ChannelDataItem bound = this.DataContext as ChannelDataItem;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // An item that is already selected is not set again.
                if (!bound.IsSelected)
                {
                    bound.IsSelected = true;
                }

                e.Handled = true;
            }

            // For RGB channels the tunnelling event is handled for every mouse button, so no
            // mouse-down press reaches the child elements.
            if (bound.IsRGB)
            {
                e.Handled = true;
            }
        }
    }
}
