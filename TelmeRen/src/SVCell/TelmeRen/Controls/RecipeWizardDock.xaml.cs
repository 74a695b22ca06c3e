/*
 * Code-behind for a WPF dock that hosts the recipe wizard. It reaches its view model through
 * DataContext and the hosting components through the object passed to its constructor. Cancel,
 * once confirmed, restores the recipe snapshot, refreshes the recipe tree, clears the wizard state
 * and closes the dock. Finish either applies all steps and completes in finishCallback, or closes
 * without applying. Run applies all steps and leaves the dock open. RefreshScope brackets a block
 * of work between BeginUpdate and EndUpdate on the active recognition frame.
 */
using System;
using System.Windows.Controls;
using System.CodeDom.Compiler;
using System.Windows.Markup;
using System.Windows.Automation.Peers;

using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using SVCell.TelmeRen.ViewModels;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.Views;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Utility;
using ValbeVio.MainGUI.Utility.WPF;
using ValbeVio.MainGUI.Views.Imaging;
using System.Windows;
using ValbeVio.MainGUI.Views.Recipes;
using ValbeVio.Presentation.ViewModels;

namespace SVCell.TelmeRen.Controls
{
    [Documentation("Recipe Wizard Dock", Category = "Recipe Console Controls",
        Summary = @"
This control is used to dock the light weight wizard in CLQ, and add a little new functionality.

You can get to it by right clicking a recipe in the context menu and selecting ""Update with recipe console"".


[[File:Recipe Wizard Dock.png]]",

        Actions = @"

=== Image selection ===
* Before proceding to the dock, the user must select their images. 
* Clicking the ""Cancel"" button will exit out of the wizard.
* Clicking the ""Load Images"" button will bring up a dialog for the users to load another image.
* Clicking the "">>"" button will proceed to the next page.
* They cannot procced unless any images have been loaded.
[[File:Recipe Wizard Dock Image Select Page.png]]

=== Annotations === 
#	Hover the mouse over any recipe step
#	Annotations for that recipe will be displayed at the bottom of the dock.

===  Canceling the wizard === 
# Click the ""Cancel"" button
# Get a dialog confirming cancelation
#* Click Yes: All changes made to the image and the recipe will be reverted and user will be returned to CL-Quant
#* Click No: User will return to the LightWeightWizard.

===  Finishing the wizard ===  
# Click the ""Finish"" button
# All steps will be applied to the new image
# User will return to CL-Quant.
* All changes made to the recipe will be saved.
* All changes made to the image will be saved.

===  Running the recipe ===  
# Click on the ""Run"" button.
# All steps will be applied
* This is the same as clicking the last recipe steps ""Apply"" button.
")]
    public partial class RecipeWizardDock : UserControl
    {
        const string RECIPE_WIZARD_DOCK_IMAGE = @"[[File:Recipe Wizard Dock.png]]";
        const string RECIPE_WIZARD_IMAGE_SELECT_PAGE = @"[[File:Recipe Wizard Dock Image Select Page.png]]";

        public WizardDockViewModel ViewModel
        {
            // Returns null when DataContext is not a WizardDockViewModel.
            get { return this.DataContext as WizardDockViewModel; }
            set { this.DataContext = value; }
        }

        private ValbeVio.MainGUI.ViewModels.RecipeWizardViewModel WizardVM
        {
            // This dereferences ViewModel, so every handler that uses it needs DataContext set to
            // a WizardDockViewModel.
            get { return ViewModel.WizardViewModel; }
        }

        private DockedWizardComponents docked;

        public RecipeWizardDock(DockedWizardComponents dock)
        {
            InitializeComponent();

            // Supplies the recipe and the Close method used by each exit path.
            docked = dock;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show("Are you sure you want to cancel your changes to the image and the recipe?",
                "Cancel wizard", MessageBoxButton.YesNo);

            if (result == MessageBoxResult.Yes)
            {
                // The snapshot is restored before the tree update, so the tree shows the restored
                // recipe.
                docked.Recipe.RestoreSnapshot();
                MainForm.Instance.SVCellObjectExplorer.RecipesTreeView.Update(docked.Recipe);
                cleanupViewModel();
                docked.Close(true);
            }
        }

        private void btnFinish_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show("Would you like to finish applying the recipe on the image?",
                "Finish", MessageBoxButton.YesNoCancel);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    // Closing happens in finishCallback rather than here, so the dock stays open
                    // until that callback runs.
                    WizardVM.ApplyAll(finishCallback);
                    break;
                // No closes the dock without applying any steps and then clears the wizard state.
                case MessageBoxResult.No:
                    docked.Close(true);
                    cleanupViewModel();
                    break;
                case MessageBoxResult.Cancel:
                default:
                    break;
            }
        }

        private void finishCallback()
        {
            // This is null when no field is selected or the selection is not a FieldViewModel. In
            // that case no overlay is turned on and an empty field array is recorded.
            FieldViewModel vm = ViewModel.ImageView.SelectedField as FieldViewModel;
            if (vm != null)
            {
                vm.TurnOnFirstMaskOverlay();
            }

            // Records the selected field (none when no field is selected) against the recipe over
            // the infinite Z/T range, so the whole stack of that field is covered.
            RecipeApplicator.RecordRecipeApply(
                 vm == null ? new DravoNia.Imaging.Field[0] : new DravoNia.Imaging.Field[] { vm.Field },
                 docked.Recipe,
                 DravoNia.Imaging.ZTRange.Infinite);

            // Closing and clearing come after recording, so vm is read and recorded before the
            // wizard state is reset.
            docked.Close(false);

            cleanupViewModel();
        }

        // Leaves the shared wizard view model idle and empty: pending operations are cancelled,
        // the state is reset, and its image list is replaced with an empty field list.
        private void cleanupViewModel()
        {
            WizardVM.CancelPendingOps();
            WizardVM.ResetState();
            WizardVM.ImageView = new FieldListViewModel(new DravoNia.Imaging.FieldList());
        }

        private void btnApplyAll_Click(object sender, RoutedEventArgs e)
        {
            // There is no callback, so the dock stays open after applying.
            WizardVM.ApplyAll(null);
        }

        // Meant for a using block. Construction starts a batched update on the frame that is
        // active at that moment, and disposal ends it.
        private class RefreshScope : IDisposable
        {
            private RecognitionFrame frame;

            public RefreshScope()
            {
                // The frame is captured once, so EndUpdate goes to the same frame even if another
                // frame becomes active in the meantime.
                frame = MainForm.Instance.ActiveRecognitionFrame;
                if (frame != null)
                {
                    frame.BeginUpdate();
                }
            }

            public void Dispose()
            {
                // Skipped when there was no active frame or when it was disposed during the scope.
                if (frame != null && !frame.IsDisposed)
                {
                    frame.EndUpdate();
                }
            }
        }
    }
}
