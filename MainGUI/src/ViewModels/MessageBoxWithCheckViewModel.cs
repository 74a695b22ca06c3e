/*
 * Backs a message dialog with an optional check box, holding the message text, the check-box text,
 * which button set to show, the chosen result and the check state. The three Visibility properties
 * are derived from Type: OK shows for OK and OKCancel, Cancel for OKCancel and YesNoCancel, and
 * Yes/No for YesNo and YesNoCancel. Each setter raises a notification only when its value changes,
 * and Type's setter notifies "Type" alone, not the visibility properties that depend on it.
 */
using DravoNia.Utility;
using System.Windows;

namespace ValbeVio.MainGUI.ViewModels
{
    public class MessageBoxWithCheckViewModel : ViewModelBase
    {
        private string message;
        private string checkBoxMessage;
        private MessageBoxButton type;
        private MessageBoxResult result;
        private bool isChecked;

        /// <summary>
        /// Message, CheckBoxMessage and Type go through their setters, but isChecked and result are
        /// written straight to the fields, so the initial check state raises no notification.
        /// </summary>
        public MessageBoxWithCheckViewModel(string inMessage, string inCheckBoxMessage, MessageBoxButton inType, bool checkBoxChecked = false)
        {
            Message = inMessage;
            CheckBoxMessage = inCheckBoxMessage; // Can be empty if no check message wanted by passing empty string.
            Type = inType;
            isChecked = checkBoxChecked;
            result = MessageBoxResult.Cancel; // default result in case of exit through close so dialog does not own results
        }

        public string Message
        {
            get { return message; }
            set
            {
                if (value != message)
                {
                    message = value;
                    this.OnPropertyChanged("Message");
                }
            }
        }

        public string CheckBoxMessage
        {
            get { return checkBoxMessage; }
            set
            {
                if (value != checkBoxMessage)
                {
                    checkBoxMessage = value;
                    this.OnPropertyChanged("CheckBoxMessage");
                }
            }
        }

        public MessageBoxButton Type
        {
            get { return type; }
            set
            {
                if (value != type)
                {
                    type = value;
                    this.OnPropertyChanged("Type");
                }
            }
        }

        public MessageBoxResult Result
        {
            get { return result; }
            set
            {
                if (value != result)
                {
                    result = value;
                    this.OnPropertyChanged("Result");
                }
            }
        }

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked != value)
                {
                    isChecked = value;
                    this.OnPropertyChanged("IsChecked");
                }
            }
        }

        /// <summary>
        /// Collapsed rather than Hidden, so a button that is not shown takes up no layout space.
        /// </summary>
        public Visibility OkButtonVisibility
        {
            get { return Type == MessageBoxButton.OKCancel || Type == MessageBoxButton.OK ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility CancelButtonVisibility
        {
            get { return Type == MessageBoxButton.OKCancel || Type == MessageBoxButton.YesNoCancel ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// One flag covers both Yes and No, since every button set that has one has the other.
        /// </summary>
        public Visibility YesNoButtonVisibility
        {
            get { return Type == MessageBoxButton.YesNo || Type == MessageBoxButton.YesNoCancel ? Visibility.Visible : Visibility.Collapsed; }
        }

    }
}
