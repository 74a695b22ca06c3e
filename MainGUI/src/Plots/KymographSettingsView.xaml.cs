/*
 * A settings window that hides itself when asked to close, so the same instance can be shown
 * again.
 */
using System.ComponentModel;
using System.Windows;

namespace ValbeVio.MainGUI.Plots
{
    public partial class KymographSettingsView : Window
    {
        public KymographSettingsView()
        {
            InitializeComponent();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling keeps the window alive. A WPF window that has really closed cannot be
            // shown again.
            e.Cancel = true;
            base.OnClosing(e);
            Hide();
        }
    }
}
