/*
 * Code-behind for a wizard panel that passes its UI events to a SoftMatchingPanelViewModel held as
 * the DataContext. The region-type radio buttons set the region type that gets selected. The teach
 * button runs teaching under a progress dialog. A context-menu item removes a region, and the add
 * button adds a Want type. The wizard reaches the model through GetViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using ValbeVio.SVRecognition.DataModels;
using ValbeVio.SVRecognition.Wizards.SoftMatching;
using DravoNia.Utility;
using DravoNia.Utility.Job;
using ValbeVio.MainGUI;
using System.Windows.Controls.Primitives;

namespace ValbeVio.SVRecognition.Wizards
{
  /// <summary>
  /// Interaction logic for SoftMatchingPanel.xaml
  /// </summary>
  public partial class SoftMatchingPanel : UserControl,IWizardPanel
  {
    public SoftMatchingPanel(SoftMatchingPanelViewModel model)
    {
      InitializeComponent();
      DataContext = model;
      // Comes after the DataContext assignment because ViewModel reads DataContext and would be
      // null before it.
      WantRegion.IsChecked = true;

    }

    public SoftMatchingPanelViewModel ViewModel
    {
      // Yields null whenever DataContext holds some other type.
      get { return DataContext as SoftMatchingPanelViewModel; }
      set { DataContext = value; }
    }

    private void TeachButton_Click(object sender, RoutedEventArgs e)
    {
      var progjobcon = new ProgressJobController();
      // The dialog is linked to the controller and owned by this panel's window before teaching
      // starts, so it can show that run's progress.
      GlobalOperations.CreateAndLinkProgressDialog(progjobcon, 1, 1, "Creating Teaching Data",
        Window.GetWindow(this));
      ViewModel.TeachSoftMatching(progjobcon);
      //move the focus to the top window
      Window.GetWindow(this).Focus();
    }

    private void DontWantRegion_Checked(object sender, RoutedEventArgs e)
    {
      ViewModel.SelectedRegionType = SoftMatchingRegionType.DontWant;
    }

    private void WantRegion_Checked(object sender, RoutedEventArgs e)
    {
      ViewModel.SelectedRegionType = SoftMatchingRegionType.Want;
    }

    private void BackgroundRegion_Checked(object sender, RoutedEventArgs e)
    {
      ViewModel.SelectedRegionType = SoftMatchingRegionType.Background;

    }

    private void MenuItem_Click(object sender, RoutedEventArgs e)
    {
      // The clicked menu item inherits the region row's DataContext, which supplies the region to
      // remove.
      FrameworkElement itempress = sender as FrameworkElement;
      SoftMatchingTeachingRegionViewModel vm = itempress.DataContext as SoftMatchingTeachingRegionViewModel;
      ViewModel.RemoveSelectedRegion(vm.Region);
    }

    private void AddTypeButton_Click(object sender, RoutedEventArgs e)
    {
      ViewModel.AddAndSelectWantType();
    }

    public IWizardActions GetViewModel()
    {
      return ViewModel;
    }
  }
}
