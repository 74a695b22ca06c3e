/*
 * Backs a recipe console user control whose DataContext is a WizardDockViewModel. Once loaded, it
 * creates a floating help window that shares the same view model, is owned by the main form's
 * window handle, and is centred over the dock the first time it appears. Its command handlers run
 * the recipe on every frame or on a range picked in a dialog, open the recipe manager, and expand
 * or collapse the top-level recipe views. A can-execute check enables the recipe commands only
 * while a recipe is selected, and a click handler saves a PNG snapshot of the control.
 */
using DevComponents.DotNetBar;
using Microsoft.Win32;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Controls;
using ValbeVio.Presentation;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.MainGUI.Utility.WPF;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.Presentation.Support;
using ValbeVio.Presentation.WPF.Controls;
using ValbeVio.Presentation.WPF.Views;
using SVCell.TelmeRen.ViewModels;
using ValbeVio.TelmeRen.Views.ContextMenus;
using DravoNia.Imaging;
using DravoNia.Measurement;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Recognition;
using DravoNia.Recipe;
using DravoNia.Utility;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ValbeVio.TelmeRen.Views
{
    /// <summary>
    /// Interaction logic for WizardDock.xaml
    /// </summary>
    [Documentation("Recipe Console", 
        Category="Recipe Console Controls", 
        Summary = @"
This control is used to interactively update a recipe and edit an image. 

When you select a recipe, any parameters that can be updated by a user are displayed. These steps will contain controls that let the user edit
the recipes parameters, and apply to the current image set. It will also let the user undo some changes to the recipe. 


[[File:Recipe Console.png]]",
        Actions=@"

=== Selecting a recipe ===
* The selected recipe is shown at the top and can be selected by clicking the recipe drop down. 

=== Running a recipe ===
* Click ""Run Recipe"" to run a recipe. 
* Click the drop down arrow to access run options.  These options are: 
** Apply to all frames: Applies the recipe to every frame of a each selected image. 
** Apply to a range: applies the recipe to a selected set of frames of each selected image.
* The channel selector will determine the channel that the recipe will be applied to when the run recipe button is clicked. 

=== Open the recipe manager ===
* Click the ""Recipe Manager"" button. 

=== Collapsing/expanding steps === 
* Press the ""Expand all"" button to expand every step. 
* Press the ""Collapse all"" button to collapse every step.
* Double clicking the name of a recipe step will toggle the collapsed state of that step.

=== Applying steps === 
#	Click the apply button.
#	The recipe will be applied up to that step (inclusive of the current recipe step) to all images and all frames.
* The channel selector does not yet let the user select the channel for applying steps.

=== Displaying Help ===
* Press the ""Help Button"" to display help for that recipe or step. 
* The help window will pop up to display the help.
* Pressing the help button for the recipe again will close the help. 
* If the help button is pressed for another recipe and a help window is already open, it will be replaced with the new recipe's help.  

=== Opening the wizard ===
* Press the wizard button to open the recipe in the wizard.  

===  Editing the image	 === 
* The user can edit the image with some tools, like mask editing.
* Any changes will be made to the currently displayed step.
* If any changes are made to the current or preceding recipe, any edits will be undone.
* Edits will not be made to previews.
",
        Misc = "")]
    public partial class WizardDock : UserControl
    {

        private const string RECIPE_CONSOLE_IMAGE = "[[File:Recipe Console.png]]";

        #region Properties

        // Reads back null when the DataContext holds anything other than a WizardDockViewModel.
        public WizardDockViewModel ViewModel
        {
            get { return DataContext as WizardDockViewModel; }
            set { this.DataContext = value; }
        }

        // Taken from the listCollectionView element, which also opens the recipe manager.
        public NewRecipeManagerViewModel ManagerViewModel
        {
            get { return listCollectionView.ManagerViewModel; }
        }

        // Looked up on every access: GlobalInfo.ProductConfiguration decides whether the viewer
        // comes from the main form's recognition frame or from the wizard display frame.
        private static FieldViewer Viewer {
            get {
                if (GlobalInfo.ProductConfiguration == ProductConfig.SVRecognition) {
                    return ((RecognitionFrame)MainForm.Instance.AppForm).Viewer;
                } else {
                    return SVCell.TelmeRen.TelmeRen.WizardDisplayFrame.DisplayFrame.Viewer;
                }
            }
        }

        #endregion
        #region Constructor

        public WizardDock()
        {
            InitializeComponent();

        }

        private void root_Loaded(object sender, RoutedEventArgs e) {
            // Returns early in the designer, so the help window and the main form are never
            // touched there.
            if (WPFUtil.IsDesignTime(this)) {
                return;
            }

            // Created on Loaded so the control's ActualWidth is known and the window can match it.
            recipeDescription = new FloatingRecipeDescription() { Width = this.ActualWidth, Height = 300 };
            // Making the main form's handle the owner ties this WPF window to the Windows Forms
            // host window.
            WindowInteropHelper h=new WindowInteropHelper(recipeDescription );
            if(GlobalInfo.ProductConfiguration==ProductConfig.SVRecognition)
                h.Owner= MainGUI.MainForm.Instance.AppForm.Handle;
            else
                h.Owner=(MainGUI.MainForm.Instance as System.Windows.Forms.Control).Handle;
            // Setting the view model fires the window's DataContextChanged handler, which shows or
            // hides it as DisplayedHelpRecipe changes.
            recipeDescription.ViewModel = ViewModel;
            recipeDescription.IsVisibleChanged += recipeDescription_IsVisibleChanged;
        }

        private void recipeDescription_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            Window w = (Window)sender;
            if (w.IsVisible) {
                Point p=this.PointToScreen(new Point( this.ActualWidth / 2.0, this.ActualHeight /2.0));
                var pointP = new System.Drawing.Point((int)p.X, (int)p.Y);
                // Centres the window's RestoreBounds on the dock's centre point within the screen
                // that contains that point.
                p = GuiUtil.GetCenteredPosition((w.RestoreBounds), pointP, System.Windows.Forms.Screen.FromPoint(pointP), 40);
                w.Left = p.X;
                w.Top = p.Y;
                // Unsubscribes after the first showing, so later showings keep whatever position
                // the window has then.
                w.IsVisibleChanged -= recipeDescription_IsVisibleChanged;
            }
        }

        #endregion

        #region Event Handling

        #region Commands

        private void HandleRunCommand(object sender, ExecutedRoutedEventArgs e) {
            if (ViewModel.IsRunOnAll) {
                // Run-on-all covers ZTRange.Infinite for the viewer's selected FOVs without asking
                // for a range.
                ViewModel.WizardViewModel.RunAll(ZTRange.Infinite, Viewer.SelectedFovsIndexes);
                return;
            }
            queryRangeAndApply();
        }

        private void queryRangeAndApply() {
            // The viewer is read once, so the same instance is used after the modal dialog closes.
            FieldViewer referencedViewr = Viewer;
            var runSelector = new RunSelectionView(new MainGUI.Utility.WPF.FieldListViewModel(MainGUI.MainForm.Instance.ActiveRecognitionFrame.FList), ViewModel.WizardViewModel);
            // Pre-fills the dialog with the last range used, which is stored again below after a
            // confirmed run.
            runSelector.SelectedRange = ApplicationStateModel.RecipeApplyRange;
            // Moved on Shown, relative to the Run button's top-left screen point.
            runSelector.Shown += (o, s) => {
                var screenPos = RunButton.PointToScreen(new Point(0, 0));
                var sPos = new System.Drawing.Point((int)screenPos.X, (int)screenPos.Y);
                runSelector.Location = GuiUtil.GetCenteredPosition(runSelector.ClientRectangle, sPos, System.Windows.Forms.Screen.FromPoint(sPos), 40);
            };
            runSelector.ShowDialog();
            if (!runSelector.WasCancelled) {
                ApplicationStateModel.RecipeApplyRange = runSelector.SelectedRange;
                ViewModel.WizardViewModel.RunAll(runSelector.SelectedRange, referencedViewr.SelectedFovsIndexes);
                // After the run, the viewer switches to the wizard's selected channel and to mask
                // 0.
                referencedViewr.ActiveChannelIndex = ViewModel.WizardViewModel.SelectedChannelIndex;
                referencedViewr.ActiveMaskIndex = 0;
            }
        }

        private void HandleOpenRecipeManagerCommand(object sender, ExecutedRoutedEventArgs e) {
            listCollectionView.ShowRecipeManager();
        }

        private void HandleExpandCommand(object sender, ExecutedRoutedEventArgs e) {
            // Only top-level recipes change; nested steps keep their own expanded state.
            foreach (IRecipeViewModel rvm in ViewModel.WizardViewModel.Recipe.TopLevelRecipes) {
                rvm.IsViewExpanded = true;
            }
        }
        private void HandleCollapseCommand(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            foreach (IRecipeViewModel rvm in ViewModel.WizardViewModel.Recipe.TopLevelRecipes) {
                rvm.IsViewExpanded = false;
            }
        }

        #endregion

        private void RecipeRequired_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Without a view model CanExecute keeps its default of false, so the commands stay
            // disabled.
            if (ViewModel != null)
            {
                e.CanExecute = ViewModel.RecipeSet.SelectedRecipe != null;
            }
        }

        private void PrintWizar_Click(object sender, RoutedEventArgs e) {
            try {
                // Renders the control at its current size and 100 DPI into a premultiplied BGRA
                // bitmap.
                RenderTargetBitmap render = new RenderTargetBitmap((int)this.ActualWidth, (int)this.ActualHeight, 100, 100, PixelFormats.Pbgra32);
                render.Render(this);
                PngBitmapEncoder png = new PngBitmapEncoder();
                png.Frames.Add(BitmapFrame.Create(render));
                // The single-frame PNG is written to a fixed path, and any exception from
                // rendering, encoding or writing is shown in a message box.
                using (FileStream fs = System.IO.File.OpenWrite(@"B:\Users\devuser\Documents\Dev Null\test.png")) {
                    png.Save(fs);
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        // Null until root_Loaded runs, and stays null in the designer.
        FloatingRecipeDescription recipeDescription;
    }
}
