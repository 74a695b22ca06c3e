using System.ComponentModel;
using System.Windows;
using ValbeVio.MainGUI.Views;
using System.Windows.Controls;

namespace ValbeVio.MainGUI.Views {
    /// <summary>
    /// Hosts a MessageBoxWithCheck control as a modal dialog that also reports the state of the
    /// "don't show again" check box.
    /// </summary>
    public class MessageBoxWithCheckWindow : Window {
        private MessageBoxWithCheck control;

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBoxWithCheckWindow"/> class.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="checkBoxMessage">The message for check box.</param>
        /// <param name="messageBoxType">Type of the message box button.</param>
        /// <param name="checkBoxChecked">The default value for the "Don't show again" checkbox.</param>
        public MessageBoxWithCheckWindow(string title, string message, string checkBoxMessage, MessageBoxButton messageBoxType, bool checkBoxChecked=false) {
            // The handler is attached before content exists, but it only runs on close, when
            // control is already set.
            Closing += new CancelEventHandler(MessageBoxWithCheckWindow_Closing);
            control = new MessageBoxWithCheck(message, checkBoxMessage, messageBoxType, checkBoxChecked);
            Content = control;
            // The window sizes itself to the message and cannot be resized.
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            Title = title;
        }

        private void MessageBoxWithCheckWindow_Closing(object sender, CancelEventArgs e) {
            // Only OK or Yes make ShowDialog return true; No, Cancel, None or closing the window
            // return false, so callers needing the exact button read Result.
            DialogResult = (control.Result == MessageBoxResult.OK || control.Result == MessageBoxResult.Yes) ? true : false;
        }

        /// <summary>
        /// Gets value indicating what button was pressed.
        /// </summary>
        public MessageBoxResult Result {
            // Result and IsChecked stay readable after the window closes because they read from
            // the retained control.
            get { return control.Result; }
        }

        /// <summary>
        /// Gets a value indicating whether this check box is checked.
        /// </summary>
        /// <value><c>true</c> if this instance is checked; otherwise, <c>false</c>.</value>
        public bool IsChecked {
            get { return control.IsChecked; }
        }
    }
}
