/*
 * Code-behind for a mask list entry. It fills the color picker with the default palette, toggles
 * the mask's shown state when the name is left-clicked, and supports inline renaming. Renaming
 * swaps the visibility of a read-only name block and an edit box. Rename_Click enters edit mode.
 * Enter, Escape or loss of focus leaves it, and focus then returns to the name block.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValbeVio.Presentation.Styles;
using ValbeVio.Presentation.ViewModels;
using DravoNia.Modeling.Documentation;

namespace ValbeVio.Presentation
{
    [Spec(339)]
    [Spec(335)]
    [Spec(338)]
    [Spec(340)]
    [Spec(341)]
    [Spec(336)]
    [Spec(337)]
    [Spec(331)]
    [Spec(334)]
    [Spec(330)]
    [Spec(329)]
    [Spec(332)]
    [Spec(333)]
    public partial class MaskViewItemTemplate : UserControl
    {
        public MaskViewItemTemplate()
        {
            InitializeComponent();

            // Limits the picker to the default style palette and shows swatches without color
            // names.
            ColorPicker.AvailableColors = DRAREMEXStyleDefaults.DefaultColors;
            ColorPicker.DisplayColorAndName = false;
        }

        private void EditTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving edit mode moves focus to the name block, which raises LostFocus again. By
            // then the box is hidden, so this check makes that second call do nothing.
            if (EditTextBox.Visibility == Visibility.Visible)
            {
                TextBlockName.Visibility = Visibility.Visible;
                EditTextBox.Visibility = Visibility.Hidden;
                TextBlockName.Focus();
            }
        }

        private void EditTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Both keys only switch back to the read-only name. Neither one restores earlier text
            // in this handler.
            if (e.Key == Key.Escape || e.Key == Key.Return)
            {
                TextBlockName.Visibility = Visibility.Visible;
                EditTextBox.Visibility = Visibility.Hidden;
                TextBlockName.Focus();
            }
        }

        private void Rename_Click(object sender, RoutedEventArgs e)
        {
            TextBlockName.Visibility = Visibility.Hidden;
            EditTextBox.Visibility = Visibility.Visible;
            EditTextBox.Focus();
            // Selecting all the text lets the user type a new name over the old one straight away.
            EditTextBox.SelectAll();
            // Marks the routed click as handled so it stops bubbling up the element tree.
            e.Handled = true;
        }

        private void TextBlockName_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // PreviewMouseDown tunnels, so this runs before the name block or its children see the
            // press. Marking it handled keeps the click from doing anything beyond toggling
            // visibility.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Toggle Mask Visibility
                var vm = DataContext as MaskDataItem;
                vm.IsShowing = !vm.IsShowing;

                e.Handled = true;
            }
        }
    }
}
