/*
 * Edits a string inside a dialog window. The constructor seeds the text and sets whether Enter
 * adds new lines, the buttons set the window's DialogResult, and the caller reads GetText
 * afterwards.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValbeVio.MainGUI.Controls.RecipeManager
{
    /// <summary>
    /// Interaction logic for FloatingTextBox.xaml
    /// </summary>
    public partial class FloatingTextBox : UserControl
    {
        public FloatingTextBox(string text, bool multiLineEnabled = false)
        {
            InitializeComponent();
            textBox.Text = text;
            textBox.AcceptsReturn = multiLineEnabled;
        }

        public string GetText()
        {
            return textBox.Text;
        }

        /// <summary>
        /// Parent must be the Window itself, shown with ShowDialog; any other parent makes the cast
        /// or the DialogResult assignment fail.
        /// </summary>
        private void acceptButton_Click(object sender, RoutedEventArgs e)
        {
            ((Window)Parent).DialogResult = true;
            ((Window)Parent).Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            ((Window)Parent).DialogResult = false;
            ((Window)Parent).Close();
        }

        private void MainControl_Loaded(object sender, RoutedEventArgs e)
        {
            textBox.Focus();
        }
    }
}
