/*
 * Hosts a ThresholdingPanelViewModel as a wizard panel, keeping it in DataContext so bindings and
 * the wizard share one object.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValbeVio.SVRecognition.Wizards.Thresholding
{
    /// <summary>
    /// Interaction logic for ThresholdingPanel.xaml
    /// </summary>
    public partial class ThresholdingPanel : UserControl, IWizardPanel
    {
        public ThresholdingPanelViewModel ViewModel
        {
            get { return DataContext as ThresholdingPanelViewModel; }
            set { DataContext = value; }
        }

        public ThresholdingPanel(ThresholdingPanelViewModel model)
        {
            InitializeComponent();

            ViewModel = model;
        }

        /// <summary>
        /// Returns null if the data context has been replaced by anything other than a
        /// ThresholdingPanelViewModel.
        /// </summary>
        public IWizardActions GetViewModel()
        {
            return ViewModel;
        }
    }
}
