/*
 * Context menu for a pixel classifier region; clicking its item deletes the selected shapes in
 * both the free-hand line tool and the free-hand region tool of the teaching panel view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValbeVio.SVRecognition.Wizards.PixelClassifier {
    public partial class PixelClassifierRegionContextMenu : ContextMenu {
        private PixelClassifierRegionViewModel menuDrawing;
        private PixelClassifierTeachingPanelViewModel panelVM;
        
        #region Constructors

        /// <summary>
        /// Creates the context menu for the given region and its teaching panel view model.
        /// </summary>
        public PixelClassifierRegionContextMenu(PixelClassifierRegionViewModel drawing, PixelClassifierTeachingPanelViewModel vm) {
            InitializeComponent();
            menuDrawing = drawing;
            panelVM = vm;
        }

        #endregion

        #region Methods

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Both tools are cleared whichever one holds the selection, independent of the region
            // the menu was created for.
            panelVM.FreeHandLineTool.DeleteSelected();
            panelVM.FreeHandRegionTool.DeleteSelected();
        }
  
        #endregion

    }
}
