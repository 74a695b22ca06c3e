/*
 * Code-behind for a user control whose DataContext is an ExperimentSetViewModel; its close button
 * asks CoreModule to hide the viewer.
 */
using System.Windows;
using System.Windows.Controls;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.ViewModels.BioCT;
using SVCell.Service;
using SVCell.Service.Concrete;
using DravoNia.Imaging;
using DravoNia.Imaging.Processors;

namespace ValbeVio.MainGUI.Views.BioCT
{
    /// <summary>
    /// Interaction logic for BioCTViewer.xaml
    /// </summary>
    public partial class BioCTViewer : UserControl
    {
        public BioCTViewer()
        {
            this.InitializeComponent();
        }

        #region Public Properties

        /// <summary>
        /// Returns null when the DataContext is not an ExperimentSetViewModel.
        /// </summary>
        public ExperimentSetViewModel ViewModel
        {
            get
            {
                return this.DataContext as ExperimentSetViewModel;
            }

            set
            {
                this.DataContext = value;
            }
        }

        #endregion Public Properties

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Hiding goes through the shared CoreModule instance, not through this control.
            CoreModule.Instance.HideBioCTViewer();
        }
    }
}
