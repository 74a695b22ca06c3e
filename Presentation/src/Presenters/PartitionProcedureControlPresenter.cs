/*
 * Builds the partition procedure screen. SetupPartitionControl creates the main control, assigns
 * view models as data contexts and adds it to the main window. Previewify relies on that control,
 * so it must run afterwards; it replaces the preview pane with a new compact frame and gallery,
 * then widens the window. The unequip override strips the shared composite commands this screen
 * uses.
 */
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Events;
using ValbeVio.Presentation.Models;
using ValbeVio.Presentation.Views.ProcedureControls;
using Microsoft.Practices.Prism.Events;
using ValbeVio.Presentation.Commands;
using Microsoft.Practices.Prism.Commands;
using ValbeVio.Presentation.Controls;
using ValbeVio.Presentation.ViewModels;
using System.Windows.Controls;
using ValbeVio.Presentation.Views;
using ValbeVio.Presentation.Modules;

namespace ValbeVio.Presentation.Presenters
{
    public class PartitionProcedureControlPresenter : ProcedureControlPresenter, IProcedureControlPresenter
    {
        private PartitionMainControl MainPartitionControl;

        public void SetupPartitionControl(IRecipeImagesViewModel recipeImagesViewModel, IMainWindowViewModel windowViewingModel, IPartitionSettingsViewModel settingsViewModel)
        {
            MainPartitionControl = new PartitionMainControl();

            MainPartitionControl.risImages.DataContext = recipeImagesViewModel;

            bootstrapper.MainWin.DataContext = windowViewingModel;
            MainPartitionControl.tipProcedureSettings.DataContext = settingsViewModel;

            bootstrapper.MainWin.stpContent.Children.Add(MainPartitionControl);
        }

        public void Previewify(CompactViewingFrameViewModel compactVM, GalleryViewerViewModel galleryVM)
        {
            // Clearing first keeps repeated calls from stacking several preview frames in the
            // pane.
            MainPartitionControl.dkpPreview.Children.Clear();

            GalleryView = new GalleryViewer(galleryVM);
            MainFrame = new CompactViewingFrame(compactVM, GalleryView);
            MainPartitionControl.dkpPreview.Children.Add(MainFrame);

            AddResizeHandling();

            // ActualWidth stays 0 until layout has measured the tab control. Before layout the
            // window becomes 500 wide; with a 700-wide tab control it becomes 1200.
            bootstrapper.MainWin.Width = MainPartitionControl.tcPartMain.ActualWidth + 500;
        }

        /// <summary>
        /// Each shared command used here is passed to CommandUtility.UnequipAll in turn: five
        /// partition commands, four recipe image set commands, both preview commands and the
        /// procedure close command.
        /// </summary>
        protected override void unequipAllGears()
        {
            CommandUtility.UnequipAll(PartitionCommands.SaveCommand);
            CommandUtility.UnequipAll(PartitionCommands.TeachImageCommand);
            CommandUtility.UnequipAll(PartitionCommands.ApplyCommand);
            CommandUtility.UnequipAll(PartitionCommands.OptionsCommand);
            CommandUtility.UnequipAll(PartitionCommands.CreateSeedsCommand);

            CommandUtility.UnequipAll(RecipeImageSetCommands.AddImageCommand);
            CommandUtility.UnequipAll(RecipeImageSetCommands.DrawCommand);
            CommandUtility.UnequipAll(RecipeImageSetCommands.PreviewCommand);
            CommandUtility.UnequipAll(RecipeImageSetCommands.RemoveCommand);

            CommandUtility.UnequipAll(PreviewCommands.CloseCommand);
            CommandUtility.UnequipAll(PreviewCommands.UpdateCommand);

            CommandUtility.UnequipAll(ProcedureCommands.CloseCommand);
        }
    }
}
