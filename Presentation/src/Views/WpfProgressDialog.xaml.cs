/*
 * Progress dialog content bound to a WpfProgressDialogViewModel through DataContext. When the
 * model's controller raises ProgressFinished, the handler marshals CloseWindow onto the UI thread,
 * which closes the hosting Window; the button only sets IsAborted on the model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using ValbeVio.Presentation.ViewModels;

namespace ValbeVio.Presentation.Views
{
    /// <summary>
    /// Interaction logic for WpfProgressDialog.xaml
    /// </summary>
    public partial class WpfProgressDialog : UserControl
    {
        DispatcherTimer timer;

        public static readonly DependencyProperty IsNyanModeProperty =
            DependencyProperty.Register("IsNyanMode", typeof(bool), typeof(WpfProgressDialog), new UIPropertyMetadata(false));

        public bool IsNyanMode
        {
            get { return false; }
            set { SetValue(IsNyanModeProperty, false); }
        }

        public WpfProgressDialog(WpfProgressDialogViewModel model)
        {
            this.InitializeComponent();
            ViewModel = model;
            ViewModel.Controller.ProgressFinished += progressFinished;
        }

        private void progressFinished(object sender, EventArgs e)
        {
            // This sleep statement was required to fix a bug where every
            // so often the thing might not fully initialize and close properly.
            System.Threading.Thread.Sleep(50);

            // Dispatcher.Invoke runs CloseWindow on the control's thread and blocks the raising
            // thread until it returns.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action(CloseWindow));
        }

        /// <summary>
        /// Parent must be a Window: any other parent makes the cast throw, and a null parent makes
        /// the Close call throw.
        /// </summary>
        public void CloseWindow()
        {
            ((System.Windows.Window)(this.Parent)).Close();
        }

        public WpfProgressDialogViewModel ViewModel
        {
            get { return this.DataContext as WpfProgressDialogViewModel; }
            set { this.DataContext = value; }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.IsAborted = true;
        }
    }
}
