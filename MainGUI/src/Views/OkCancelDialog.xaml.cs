using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ValbeVio.MainGUI.Views
{
    /// <summary>
    /// Interaction logic for OkCancelDialog.xaml
    /// </summary>
    public partial class OkCancelDialog : Window
    {
        /// <summary>
        /// Callers put their content here; it fills the star-sized row above the buttons.
        /// </summary>
        public Panel ContentPanel
        {
            get
            {
                return contentPanel;
            }
        }

        /// <param name="showCancel">
        /// Set to false to remove the Cancel button.
        /// This is useful if you know/ensure that the "cancel"
        /// action has no effect and don't want to confuse the user.
        /// </param>
        public OkCancelDialog(bool showCancel=true)
        {
            InitializeComponent();
            if (!showCancel)
            {
                // Hidden rather than Collapsed keeps the button's space, so OK stays in the same
                // position.
                CancelButton.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult requires the window to have been opened with ShowDialog, which
            // returns this value.
            DialogResult = true;
            Close();
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
