/*
 * Context menu for one teaching region in the soft matching panel. Each of the three checked
 * handlers stores a region type on the region's view model, asks the panel to recolor that
 * region's drawing, and closes the menu. The click handler deletes the region, plus any free-hand
 * drawings still selected, and then redraws the viewer. Both handlers rely on the region and panel
 * view models passed to the constructor.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using ValbeVio.SVRecognition.DataModels;
using System.Linq;


namespace ValbeVio.SVRecognition.Wizards.SoftMatching
{
    /// <summary>
    /// Interaction logic for SoftMatchingRegionContextMenu.xaml
    /// </summary>
    public partial class SoftMatchingRegionContextMenu : ContextMenu
    {
        private SoftMatchingTeachingRegionViewModel menuDrawing;
        private SoftMatchingPanelViewModel panelVM;

        public SoftMatchingRegionContextMenu(SoftMatchingTeachingRegionViewModel drawing, SoftMatchingPanelViewModel vm)
        {
            InitializeComponent();
            menuDrawing = drawing;
            panelVM = vm;
        }

        /// <summary>
        /// The region type is stored on the model before recoloring, so the color shown matches the
        /// stored type.
        /// </summary>
        private void DontWantRegion_Checked(object sender, RoutedEventArgs e)
        {
            this.menuDrawing.RegionType = SoftMatchingRegionType.DontWant;
            panelVM.ColorRegionBasedOnType(menuDrawing.RegionDrawing, SoftMatchingRegionType.DontWant);
            this.IsOpen = false;
        }

        private void WantRegion_Checked(object sender, RoutedEventArgs e)
        {
            this.menuDrawing.RegionType = SoftMatchingRegionType.Want;
            panelVM.ColorRegionBasedOnType(menuDrawing.RegionDrawing, SoftMatchingRegionType.Want);
            this.IsOpen = false;
        }

        private void BackgroundRegion_Checked(object sender, RoutedEventArgs e)
        {
            this.menuDrawing.RegionType = SoftMatchingRegionType.Background;
            panelVM.ColorRegionBasedOnType(menuDrawing.RegionDrawing, SoftMatchingRegionType.Background);
            this.IsOpen = false;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The region is removed from both the line and free-hand tools, so it is dropped
            // whichever tool drew it.
            panelVM.LineRegionTool.RemoveRegion(menuDrawing.RegionDrawing);
            panelVM.FreeHandRegionTool.RemoveRegion(menuDrawing.RegionDrawing);
            // Other free-hand drawings still selected are also deleted, so this item can remove
            // more than the region the menu was opened for.
            if (panelVM.FreeHandRegionTool.CurrentlySelectedPolyDrawings.Count() > 0)
            {
                panelVM.FreeHandRegionTool.DeleteSelected();
            }

            this.IsOpen = false;

            // The refresh comes after both removals, so the viewer redraws without the deleted
            // regions.
            panelVM.RefreshViewer();
        }
    }
}
