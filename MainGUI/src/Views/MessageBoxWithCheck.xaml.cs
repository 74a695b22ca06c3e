using System.Windows;
using System.Windows.Controls;
using ValbeVio.MainGUI.ViewModels;

namespace ValbeVio.MainGUI.Views
{
    /// <summary>
    /// Interaction logic for MessageBoxWithCheck.xaml
    /// </summary>
    public partial class MessageBoxWithCheck : UserControl
    {
        /// <summary>
        /// Gets or sets the View Model of this view
        /// </summary>
        public MessageBoxWithCheckViewModel ViewModel
        {
            // Returns null when the DataContext has been replaced by something other than this
            // view model, so Result and IsChecked would then throw.
            get { return DataContext as MessageBoxWithCheckViewModel; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Create a new instance to communicate with the user.
        /// </summary>
        /// <param name="message">The displayed message.</param>
        /// <param name="checkBoxMessage">The text displayed beside the CheckBox.</param>
        /// <param name="messageBoxType">Indicator if only YesNo or YesNoCancel should be displayed.</param>
        /// <param name="checkBoxChecked">Indicator if the CheckBox is checked at the start.</param>
        public MessageBoxWithCheck(string message, string checkBoxMessage, MessageBoxButton messageBoxType, bool checkBoxChecked = false)
        {
            InitializeComponent();
            // The view model is created after InitializeComponent so the XAML bindings pick it up
            // once the DataContext is set.
            ViewModel = new MessageBoxWithCheckViewModel(message, checkBoxMessage, messageBoxType, checkBoxChecked);
        }

        /// <summary>
        /// Each button handler stores its result first and then closes the host window, so Result
        /// is set before the window's Closed handlers run.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // The control must be the direct content of a Window; any other parent makes the cast
            // throw.
            ViewModel.Result = MessageBoxResult.OK;
            ((Window)Parent).Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Result = MessageBoxResult.Cancel;
            ((Window)Parent).Close();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Result = MessageBoxResult.Yes;
            ((Window)Parent).Close();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Result = MessageBoxResult.No;
            ((Window)Parent).Close();
        }

        /// <summary>
        /// Gets the result of the user interaction.
        /// </summary>
        public MessageBoxResult Result { get { return ViewModel.Result; } }

        /// <summary>
        /// Gets the indicator if the CheckBox is checked.
        /// </summary>
        public bool IsChecked { get { return ViewModel.IsChecked; } }
    }
}
