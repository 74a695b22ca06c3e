/*
 * Code-behind for a panel bound to a PlateViewModel. Both handlers act on the plate's
 * DisplayedSample, which must be set when they run.
 */
using System.Windows;
using System.Windows.Controls;
using SVCell.Kernel;
using ValbeVio.MainGUI.ViewModels.BioCT;
using ValbeVio.Presentation.Support;
using SVCell.Service;
using SVCell.Service.Concrete;
using DravoNia.Imaging;

namespace ValbeVio.MainGUI.Views.BioCT
{
    /// <summary>
    /// Interaction logic for ShowFovPanel.xaml
    /// </summary>
    public partial class ShowFovPanel : UserControl
    {
        public ShowFovPanel()
        {
            this.InitializeComponent();
        }

        #region Public Properties

        public PlateViewModel ViewModel
        {
            get
            {
                return this.DataContext as PlateViewModel;
            }

            set
            {
                this.DataContext = value;
            }
        }

        #endregion Public Properties

        #region private methods

        /// <summary>
        /// Opens a modal, fixed-size 500 by 300 dialog that shows the displayed sample's selected
        /// field. ShowDialog blocks until the window closes.
        /// </summary>
        private void ShowPropertiesClicked(object sender, RoutedEventArgs e)
        {
            SampleFieldProperties content = new SampleFieldProperties() { ViewModel = this.ViewModel.DisplayedSample.SelectedField };
            Window window = WPFUtil.CreateDialogWindow(content, "Fov Properties");
            window.Width = 500;
            window.Height = 300;
            window.ShowInTaskbar = false;
            window.ResizeMode = ResizeMode.NoResize;
            window.ShowDialog();
        }

        private void SingleFovDisplayModeToggleClicked(object sender, RoutedEventArgs e)
        {
            // Each click flips the flag on the displayed sample, so two clicks restore the
            // original mode.
            this.ViewModel.DisplayedSample.SingleFovDisplayMode = !this.ViewModel.DisplayedSample.SingleFovDisplayMode;
        }

        #endregion private methods
    }

    
}
