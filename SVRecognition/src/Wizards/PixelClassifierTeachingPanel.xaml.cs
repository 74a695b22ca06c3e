/*
 * Code-behind for a wizard panel that passes its button and menu clicks to the
 * PixelClassifierTeachingPanelViewModel held as its DataContext. Teach trains the pixel classifier
 * under a linked progress dialog and then refreshes the viewer. Each group button selects exactly
 * the available features in one preset list. A region's menu item removes that teaching region.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValbeVio.SVRecognition.Wizards.PixelClassifier;
using ValbeVio.SVRecognition.Wizards.SoftMatching;
using DravoNia.Utility.Job;
using ValbeVio.MainGUI;

namespace ValbeVio.SVRecognition.Wizards
{
    /// <summary>
    /// Interaction logic for PixelClassifierTeachingPanel.xaml
    /// </summary>
    public partial class PixelClassifierTeachingPanel : UserControl, IWizardPanel
    {
        public PixelClassifierTeachingPanelViewModel ViewModel
        {
            // The view model is the DataContext itself; this returns null if the DataContext is of
            // another type.
            get { return DataContext as PixelClassifierTeachingPanelViewModel; }
            set { DataContext = value; }
        }

        public PixelClassifierTeachingPanel(PixelClassifierTeachingPanelViewModel model)
        {
            InitializeComponent();
            ViewModel = model;
            //assuming that the button starts checked
            this.WantRegion.IsChecked = true;
        }

        private void TeachButton_Click(object sender, RoutedEventArgs e)
        {
            // A new progress controller is made per click and handed to both the progress dialog
            // and the training call.
            ProgressJobController jc = new ProgressJobController();
            GlobalOperations.CreateAndLinkProgressDialog(jc, 1, 1, "Creating Teaching Data", Window.GetWindow(this));
            ViewModel.TrainPixelClassifier(jc);
            // The viewer is refreshed after the training call returns, and focus then goes back to
            // the owning window.
            ViewModel.RefreshViewer();
            Window.GetWindow(this).Focus();
        }

        private void StandardGroupButton_Click(object sender, RoutedEventArgs e)
        {
            // Every feature is set, selected when it is in the preset and deselected otherwise, so
            // a preset replaces the selection instead of adding to it.
            foreach (FeatureListBoxItem item in ViewModel.AvailableFeaturesList)
            {
                item.IsSelected = PixelClassifierTeachingPanelViewModel.StandardFeaturesList.Contains(item.FeatureType);
            }
        }

        private void SpeedGroupButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (FeatureListBoxItem item in ViewModel.AvailableFeaturesList)
            {
                item.IsSelected = PixelClassifierTeachingPanelViewModel.SpeedFeaturesList.Contains(item.FeatureType);
            }
        }

        private void LineGroupButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (FeatureListBoxItem item in ViewModel.AvailableFeaturesList)
            {
                item.IsSelected = PixelClassifierTeachingPanelViewModel.LineFeaturesList.Contains(item.FeatureType);
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as FrameworkElement;
            // The clicked menu item's DataContext is the region row it belongs to, and that row's
            // Region is removed.
            SoftMatchingTeachingRegionViewModel vm = menuItem.DataContext as SoftMatchingTeachingRegionViewModel;
            ViewModel.RemoveSelectedRegion(vm.Region);
        }

        private void AddTypeButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.AddAndSelectWantType();
        }

        /// <summary>
        /// Gives the wizard the view model as its IWizardActions.
        /// </summary>
        public IWizardActions GetViewModel()
        {
            return ViewModel;
        }
    }
}
