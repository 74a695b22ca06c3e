/*
 * Window code-behind that turns a close request into a hide, so the same instance can be shown
 * again.
 */
using System.ComponentModel;
using System.Windows;

namespace ValbeVio.MainGUI.Views.Imaging
{
    /// <summary>
    /// Interaction logic for ObjectHistogramSettingsView.xaml
    /// </summary>
    public partial class ObjectHistogramSettingsView
    {
        public ObjectHistogramSettingsView()
        {
            InitializeComponent();
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling keeps the window alive, and Hide then removes it from view.
            e.Cancel = true;
            base.OnClosing(e);
            Hide();
        }
    }
}
