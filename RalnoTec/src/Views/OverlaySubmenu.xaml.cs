/*
 * Builds a popup submenu offering a Burn action for one overlay, chosen by a HudElements value.
 * The constructor enables the burn button only while the host gallery has that overlay on. A click
 * closes the popup, asks RalnoTec.Instance to burn the overlay and, if that succeeds, unchecks the
 * host toggle button.
 */
using System.Windows;
using System.Windows.Controls;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using ValbeVio.MainGUI.Views.Imaging;

namespace ValbeVio.RalnoTec.Views
{
    /// <summary>
    /// Interaction logic for OverlaySubmenu.xaml
    /// </summary>
    public partial class OverlaySubmenu
    {
        public UIItemViewModel ViewModel { get { return this.DataContext as UIItemViewModel; } set { this.DataContext = value; } }
        HudElements overlayType;

        public OverlaySubmenu()
        {
            this.InitializeComponent();
        }

        public OverlaySubmenu(UIItemViewModel host, HudElements type)
            : this()
        {
            this.overlayType = type;
            var gallery = host.Viewer.Gallery;
            // Any type other than Scale is checked against MetaOverlayOn.
            this.BurnButton.IsEnabled = this.overlayType == HudElements.Scale ? gallery.ScaleOverlayOn : gallery.MetaOverlayOn;
            this.BurnButtonLabel.Content = string.Format("Burn {0}...", this.overlayType);
        }

        private void Burn_Click(object sender, RoutedEventArgs e)
        {
            var viewmodel = this.ViewModel;
            if (viewmodel == null)
                return;

            // The popup closes before the burn, so it stays closed even if BurnOverlay returns
            // false, and the toggle then stays checked.
            viewmodel.IsPopUpOpen = false;
            if (!RalnoTec.Instance.BurnOverlay(this.overlayType))
                return;

            var tvm = viewmodel as ToggleButtonViewModel;
            if (tvm != null)
            {
                tvm.IsChecked = false;
            }
        }
    }
}
