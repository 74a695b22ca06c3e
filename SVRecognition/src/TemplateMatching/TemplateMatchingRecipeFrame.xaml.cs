using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DravoNia.Modeling;
using DravoNia.Imaging;
using DravoNia.Imaging.Processors;
using DravoNia.Recipe;
using ValbeVio.SVRecognition.ViewModels;
using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Modules;
using ValbeVio.MainGUI.ViewModels.UIViewModels;
using System.Drawing;


namespace ValbeVio.SVRecognition.TemplateMatching
{
    /// <summary>
    /// Interaction logic for TemplateMatchingRecipeFrame.xaml
    /// </summary>
    public partial class TemplateMatchingRecipeFrame : UserControl
    {
        TemplateMatchingRecipeViewModel viewModel;
        ValbeVio.RalnoTec.RoiTool roiTool;

        ToolViewModel roiToolViewModel;
        ValbeVio.MainGUI.Views.Imaging.FieldViewer viewer;
        float tempFloatManip;
        int tempIntManip;
        bool teachNeeded = true;
        bool closeOnLoad;
        private bool TeachNeeded
        {
            get { return teachNeeded; }
            set { teachNeeded = value; }
        }


        #region constructors

        /// <summary>
        /// Default constructor, will prompt the user to select a field if no field is open.
        /// If no field is open and user does not want to select a field, the wizard window will close.
        /// </summary>
        public TemplateMatchingRecipeFrame()
        {
            // InitViewer has to run before InitFrame, because InitFrame reads the ROI tool from
            // viewer.ToolBar.
            InitializeComponent();
            //If the user has no field open, open LoadFieldOrClose.

            if (MainForm.Instance.ActiveRecognitionFrame == null)
            {
                LoadFieldOrClose(null);
            }
            else
            {
                LoadFieldOrClose(MainForm.Instance.ActiveRecognitionFrame.ActiveFov);
            }


            // A new empty recipe is used, so the controls start from the defaults of
            // TemplateMatchingRecipe.
            viewModel = new TemplateMatchingRecipeViewModel(new TemplateMatchingRecipe());
            InitFrame();
        }
        /// <summary>
        /// Constructor that takes in a recipe object to be used within the wizard.
        /// </summary>
        /// <param name="inRecipe"></param>
        public TemplateMatchingRecipeFrame(IRecipe inRecipe)
        {
            InitializeComponent();
            //If the user has no field open, open LoadFieldOrClose.

            if (MainForm.Instance.ActiveRecognitionFrame == null)
            {
                LoadFieldOrClose(null);
            }
            else
            {
                LoadFieldOrClose(MainForm.Instance.ActiveRecognitionFrame.ActiveFov);
            }


            // The cast throws InvalidCastException if inRecipe is not a TemplateMatchingRecipe.
            viewModel = new TemplateMatchingRecipeViewModel((TemplateMatchingRecipe)inRecipe);
            InitFrame();
        }
        /// <summary>
        /// Constructor that takes in a selected field to be used with the wizard. The user will not be prompted
        /// if this constructor is called.
        /// </summary>
        /// <param name="field">the selected field</param>
        public TemplateMatchingRecipeFrame(Field field)
        {
            InitializeComponent();
            LoadFieldOrClose(field);
            viewModel = new TemplateMatchingRecipeViewModel(new TemplateMatchingRecipe());
            InitFrame();
        }

        /// <summary>
        /// Constructor that takes in a recipe and a field. Used when the user is editing an existing recipe.
        /// </summary>
        /// <param name="inRecipe">The recieved recipe</param>
        /// <param name="field">The selected Field</param>
        public TemplateMatchingRecipeFrame(TemplateMatchingRecipe inRecipe, Field field)
        {
            InitializeComponent();
            LoadFieldOrClose(field);
            viewModel = new TemplateMatchingRecipeViewModel(inRecipe);
            InitFrame();
        }
        #endregion

        /// <summary>
        /// Checks if the passed field is null. If true, a dialog will appear with
        /// a message box with a selection to open another field. If no new field is selected, the window will be closed.
        /// </summary>
        /// <param name="field">the field object to be checked.</param>
        private void LoadFieldOrClose(Field field)
        {
            if (field == null)
            {
                //Load dataset
                FieldList fields = LoadUserDataset();
                // After OnClose nothing more is loaded. The caller also has to deal
                // with a list that could be empty.
                if (fields == null)
                {
                    MainForm.Instance.Show();
                    OnClose();
                    return;
                }
                InitViewer(fields.Fields[0]);
            }
            else
            {
                //Load dataset
                InitViewer(field);
            }
        }
        /// <summary>
        /// Opens a dialog box asking if the user wants to open a field. If they click no then null is returned
        /// and the wizard will close. Otherwise a file browse is opened and the field is loaded.
        /// </summary>
        /// <returns></returns>
        protected FieldList LoadUserDataset()
        {
            if (System.Windows.MessageBox.Show("Would you like to load your own images?", "Load user dataset",
                System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
            {
                return null;
            }
            else
            {
                FieldList fovs = new FieldList();
                bool repeat = true;
                do
                {
                    if (!CommonFileDialog.OpenFiles())
                    {
                        // This prompt appears when the file dialog returns false. Any answer other
                        // than Yes ends loading with null.
                        if (System.Windows.MessageBox.Show("No valid images are loaded. Would you like to load more images?\n" +
                            "    Yes: Load images.\n".PadLeft(4) +
                            "    No:  End Wizard.\n".PadLeft(4),
                            "Wizard", System.Windows.MessageBoxButton.YesNo) != System.Windows.MessageBoxResult.Yes)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        // Only loaded objects that are FieldLists are kept; any other model types
                        // from the chosen files are dropped.
                        IModel[] obj = ObjectManager.Instance.Load(CommonFileDialog.OpenFileNames);
                        FieldList loadedFields = new FieldList();
                        for (int i = 0; i < obj.Length; i++)
                            if (obj[i] is FieldList)
                                loadedFields.Add((FieldList)obj[i]);
                        fovs = validateImages(loadedFields);

                        // A null result means the user cancelled during validation, so the wizard
                        // ends without asking to load again.
                        if (fovs == null)
                        {
                            repeat = false;
                            return null;
                        }
                        else if (fovs.Fields.Count == 0)
                        {
                            if (System.Windows.MessageBox.Show("No valid images are loaded. Would you like to load more images?\n" +
                                "    Yes: Load images.\n".PadLeft(4) +
                                "    No:  End Wizard.\n".PadLeft(4),
                                "Load user dataset", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
                            {
                                repeat = false;
                                return null;
                            }
                        }
                        else
                            repeat = false;
                    }
                } while (repeat);
                return fovs;
            }
        }
        /// <summary>
        /// Checks a FieldList object with IsValidField(). IsValidField() currently checks for Extent, BaseDepth, amount of Channels, and how much
        /// memory the FieldList uses. If anything is not correct, the user is prompted to cancel or continue loading fields.
        /// </summary>
        /// <param name="fovs"> the selected FieldList.</param>
        /// <returns>A FieldList that passed validation. Only contains valid Fields.</returns>
        protected FieldList validateImages(FieldList fovs)
        {
            FieldList result = new FieldList();
            bool wizard_canceled = false;
            if (fovs != null)
            {
                foreach (Field fov in fovs.Fields)
                {
                    // A field that fails validation is skipped. Pressing Cancel on its dialog
                    // stops the loop and returns null for the whole list.
                    if (fov != null && IsValidField(fov, ref wizard_canceled))
                    {
                        result.Add(fov);
                    }
                    if (wizard_canceled)
                    {
                        return null;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Calls IsValidField with supressDialog set to false.
        /// </summary>
        /// <param name="f">The field to be checked.</param>
        /// <param name="wizard_canceled">Flag telling if IsValidField should exit early.</param>
        /// <returns>Whether or not the images within the field can be used within the wizard.</returns>
        protected virtual bool IsValidField(Field f, ref bool wizard_canceled)
        {
            return IsValidField(f, ref wizard_canceled, false);
        }
        /// <summary>
        /// Will check the field for whether or not the images within the field can be used within the wizard.
        /// </summary>
        /// <param name="fieldToCheck">The field to be checked.</param>
        /// <param name="wizard_canceled">Flag telling if IsValidField should exit early.</param>
        /// <param name="suppressDialogs">Flag telling if the dialogs should be suppressed.</param>
        /// <returns>Whether or not the images within the field can be used within the wizard.</returns>
        protected virtual bool IsValidField(Field fieldToCheck, ref bool wizard_canceled, bool suppressDialogs)
        {
            // Width times height is compared with 400000000, which the message calls 400MB. For
            // example, 20000 x 20000 = 400000000 just passes.
            if (fieldToCheck.Extent.Width * fieldToCheck.Extent.Height > 400000000)
            {
                // When dialogs are suppressed the field is still rejected, but wizard_canceled is
                // never set.
                if (!suppressDialogs && System.Windows.MessageBox.Show(fieldToCheck.Name + " is not within the size limit of 400MB and will not be teachable.",
                    "Wizard", System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.Cancel)
                    wizard_canceled = true;
                return false;
            }
            if (fieldToCheck.BaseDepth > 300)
            {
                if (!suppressDialogs && System.Windows.MessageBox.Show(fieldToCheck.Name + " contains more than 300 Z frames and will not be teachable.",
                    "Wizard", System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.Cancel)
                    wizard_canceled = true;
                return false;
            }
            if (fieldToCheck.Channels.Count > 20)
            {
                if (!suppressDialogs && System.Windows.MessageBox.Show(fieldToCheck.Name + " contains more than 20 channels and will not be teachable.",
                    "Wizard", System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.Cancel)
                    wizard_canceled = true;
                return false;
            }
            // The cast to long keeps the product from overflowing int. Twenty 15000 x 15000
            // channels give 4500000000, which is over the limit.
            if (fieldToCheck.Channels.Count * (long)fieldToCheck.Extent.Width * fieldToCheck.Extent.Height > 4000000000)
            {
                if (!suppressDialogs && System.Windows.MessageBox.Show(fieldToCheck.Name + " contains more than 4GB in all of its channels and will not be teachable.",
                    "Wizard", System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.Cancel)
                    wizard_canceled = true;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Initializes a FieldViewer object to visually display the loaded or selected field.
        /// </summary>
        /// <param name="field">The field selected by the user or loaded from the user prompt.</param>
        private void InitViewer(Field field)
        {
            viewer = new ValbeVio.MainGUI.Views.Imaging.FieldViewer();
            viewer.FList = new FieldList(field);
            viewer.ZBar.Visible = false;
            viewer.TBar.Visible = false;
            viewer.ShowMBar = false;
            viewer.Gallery.ObjectsController.ShowSelectedOnly = false;
            viewer.Gallery.TracksController.ShowSelectedOnly = false;
            viewer.Gallery.ShowFeatures = false;
            viewer.ChanTabs.Visible = true;
            viewer.Dock = System.Windows.Forms.DockStyle.Fill;
            viewer.Gallery.AddAllKnownTools();
            viewer.Gallery.ActiveFov = field;
            viewer.SelectAllFovs();
            viewer.UpdateImages();
            viewer.Gallery.ZoomToAll(true);
            windowsFormsHost.Child = viewer;
            viewer.Refresh();
        }
        /// <summary>
        /// Takes the initialization variables and assigns/initializes local objects.
        /// </summary>
        private void InitFrame()
        {
            //No viewer exists when the wizard closes without a field.
            if (viewer == null)
                return;
            //Focus on ROI tool onto Gallery UI
            ToolViewModel roiToolViewModel = viewer.ToolBar.GetTool(UIItemID.SelectROITool);
            roiTool = roiToolViewModel.Tool as ValbeVio.RalnoTec.RoiTool;
            roiToolViewModel.IsActive = true;
            roiTool.RoiCreated += new EventHandler<ValbeVio.MainGUI.Utility.DrawingEventArgs>(roiTool_RoiCreated);
            roiTool.AllowRotate = true;
            roiTool.OneAtATime = true;

            //Load recipe algorithms into Algorithm Panel drop down
            string[] names = Enum.GetNames(typeof(TemplateMatchingRecipe.algorithms));
            foreach (string name in names)
            {
                algDropDown.Items.Add(name);
            }
            // The dropdown index is used as the enum value. This only works while the items are
            // added in Enum.GetNames order and the enum values run 0, 1, 2 and so on.
            algDropDown.SelectedIndex = (int)viewModel.GetAlg();

            //Initialize control values
            this.InitControls();
        }

        public void InitControls()
        {
            //Init controls labels
            minRotationLabel.Content = viewModel.MinRotation.ToString();
            maxRotationLabel.Content = viewModel.MaxRotation.ToString();
            maxResultsSliderLabel.Content = viewModel.MaxNumberOfResults.ToString();
            minScoreSliderLabel.Content = viewModel.MinScore.ToString();
            minScaleLabel.Content = viewModel.MinScale.ToString();
            maxScaleLabel.Content = viewModel.MaxScale.ToString();

            //Set all the control values
            rotationRange.LowerValue = viewModel.MinRotation;
            rotationRange.UpperValue = viewModel.MaxRotation;
            resultsSlider.Value = viewModel.MaxNumberOfResults;
            scoreSlider.Value = viewModel.MinScore;
            scaleRange.LowerValue = viewModel.MinScale;
            scaleRange.UpperValue = viewModel.MaxScale;

            // A saved region is drawn only if both its width and height are positive. An empty
            // rectangle means no region has been chosen yet.
            Rectangle rect = viewModel.GetRectangle();
            if(rect.Height > 0 && rect.Width > 0)
            {
                SetRoi(rect);
            }
        }

        /// <summary>
        /// Register the RoiTool and sets the imageDataMatrix variable equal to the selected region from the ROI tool.
        /// </summary>
        /// <param name="sender">the view from the ROI</param>
        /// <param name="e">Arguments sent from the selection tool</param>
        private void roiTool_RoiCreated(object sender, ValbeVio.MainGUI.Utility.DrawingEventArgs e)
        {
            // The drawing bounds are truncated to whole pixels before they are stored in the view
            // model.
            System.Drawing.RectangleF rect = e.Drawing.GetBounds(0, 0, viewer.Gallery.ScaleFactor);
            viewModel.SetRectangle(new Rectangle((int)rect.Left, (int)rect.Top, (int)rect.Width, (int)rect.Height));
            TeachNeeded = true;
        }
       /// <summary>
        /// Adds a ROI overlay on the viewer instance.
       /// </summary>
       /// <param name="rect">The boundaries for the ROI to be displayed.</param>
        public void SetRoi(System.Drawing.Rectangle rect)
        {
            // Because OneAtATime is set on the tool, this ROI takes the place of any region
            // already drawn.
            roiTool.Add(new ValbeVio.RalnoTec.RoiDrawing(rect, true), 0, true);
        }

        /// <summary>
        /// Called when the Cancel Button is clicked.
        /// </summary>
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            //close out the wizard
            viewModel.RevertState();
            OnClose();
        }
        /// <summary>
        /// Called when the teach button is clicked.
        /// </summary>
        private void teachButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;
                if (teach())
                {
                    // Changing a parameter later sets teachNeeded back to true.
                    teachNeeded = false;
                }
            }
            catch (Exception exc)
            {
                System.Windows.MessageBox.Show("Error in teaching template. " + exc.Message, "Error In Teaching", MessageBoxButton.OK);
            }
            finally
            {
                this.UpdateLayout();
                this.Cursor = Cursors.Arrow;
            }
        }
        private bool teachIfNeeded()
        {
            // Teaching runs only when TeachNeeded is still true. A successful Teach click clears
            // the flag, so Save does not teach again.
            if (!this.TeachNeeded || teach())
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Teaches a copy of the recipe on the active channel and swaps it into the view model.
        /// </summary>
        /// <returns>true if the template was taught</returns>
        private bool teach()
        {
            bool result = true;

            // Teaching works on a copy. The view model's recipe is swapped only when teaching
            // succeeds, so a failure leaves it unchanged.
            TemplateMatchingRecipe newRecipe = new TemplateMatchingRecipe((TemplateMatchingRecipe)viewModel.RecipeModel);
            // An ActiveChannelIndex of -1 means the combined RGB view is shown, and it has no
            // single channel image to teach on.
            if (viewer.ActiveChannelIndex == -1)
            {
                System.Windows.MessageBox.Show("Unable to teach on the RGB channel, please select a different channel.", "Invalid channel",
                    MessageBoxButton.OK);
                return false;
            }
            newRecipe.TeachingImage = (DravoNia.Imaging.Image)viewer.ActiveFov.Channels[viewer.ActiveChannelIndex];
            result = SVTemplateMatching.TeachTemplatematchingRecipe(newRecipe, viewer.ActiveChannelIndex);
            if (!result)
            {
                return false;
            }
            viewModel.SwapRecipe(newRecipe);

            return true;
        }


        /// <summary>
        /// This handler removes itself, so it runs at most once for each time the control is
        /// loaded.
        /// </summary>
        private void TemplateMatchingRecipeFrame_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //open main ui frame and close this wizard frame
            MainForm.Instance.Show();
            CoreModule.InWizardMode = false;
            ((Window)this.Parent).Closing -= new System.ComponentModel.CancelEventHandler(TemplateMatchingRecipeFrame_Closing);
        }

        private void algDropDown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Set the algorithm to use 
            viewModel.SetAlg((TemplateMatchingRecipe.algorithms)((ComboBox)sender).SelectedIndex);
            TeachNeeded = true;
        }

        /// <summary>
        /// Called when the save button is clicked, and calls teachIfNeeded to prepare the recipe before
        /// adding it to the Object Manager, and closing the wizard.
        /// </summary>
        private void saveBtton_Click(object sender, RoutedEventArgs e)
        {
            // The state is saved before teaching and naming, so later changes are not part of what
            // Cancel would restore.
            viewModel.SaveState();
            // If teaching fails, the recipe is not imported and the wizard stays open.
            if (!teachIfNeeded())
                return;
            // The name number is one more than the current count. With 2 existing procedures, the
            // new one is "Template Matching Procedure 3".
            int templatematchingCount = ObjectManager.Instance.GetObjectCount(viewModel.RecipeModel.GetType());
            viewModel.RecipeModel.Name = string.Format("{0} {1}", "Template Matching Procedure", templatematchingCount + 1);
            ObjectManager.Instance.Import(viewModel.RecipeModel);
            MainForm.Instance.SVCellObjectExplorer.SelectedObject = viewModel.RecipeModel;
            OnClose();
        }
        /// <summary>
        /// Create a local Closing Event back on the Wizard when the UI has been loaded.
        /// Calls TemplateMatchingRecipeFrame_Closing when the user tries to close the frame.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ((Window)this.Parent).Closing += new System.ComponentModel.CancelEventHandler(TemplateMatchingRecipeFrame_Closing);
            if (closeOnLoad)
            {
                OnClose();
            }
        }
        /// <summary>
        /// Changes the in wizard mode static variable in CoreModule and closes the wizard
        /// frame on the user control.
        /// </summary>
        private void OnClose()
        {
            // The wizard-mode flag is cleared before Close, and the Closing handler clears it
            // again.
            CoreModule.InWizardMode = false;
            Window window = this.Parent as Window;
            if (window == null)
            {
                closeOnLoad = true;
                return;
            }
            window.Close();
        }
        /// <summary>
        /// Rotation Range PreviewMouseUpEvent.
        /// </summary>
        /// <param name="sender">The View that spawned the event.</param>
        /// <param name="e">The mouseUpButton arugments from the Event.</param>
        private void rotationRange_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            //reset the ViewModels values
            viewModel.MinRotation = (int)((ValbeVio.Presentation.Controls.RangeSlider)sender).LowerValue;
            viewModel.MaxRotation = (int)((ValbeVio.Presentation.Controls.RangeSlider)sender).UpperValue;
            TeachNeeded = true;
            minRotationLabel.Content = viewModel.MinRotation.ToString();
            maxRotationLabel.Content = viewModel.MaxRotation.ToString();
        }
        /// <summary>
        /// Scale Range PreviewMouseUpEvent.
        /// </summary>
        /// <param name="sender">The View that spawned the event.</param>
        /// <param name="e">The mouseUpButton arugments from the Event.</param>
        private void scaleRange_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            //reset the ViewModels values

            viewModel.MinScale =(float) ((ValbeVio.Presentation.Controls.RangeSlider)sender).LowerValue;
            viewModel.MaxScale =(float) ((ValbeVio.Presentation.Controls.RangeSlider)sender).UpperValue;
            TeachNeeded = true;
            minScaleLabel.Content = viewModel.MinScale.ToString();
            maxScaleLabel.Content = viewModel.MaxScale.ToString();
        }


        /// <summary>
        /// Score PreviewMouseUpEvent.
        /// </summary>
        /// <param name="sender">The View that spawned the event.</param>
        /// <param name="e">The mouseUpButton arugments from the Event.</param>
        private void scoreSlider_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            //reset the viewmodels values
            viewModel.MinScore = (float)((Slider)sender).Value;
            TeachNeeded = true;
            minScoreSliderLabel.Content = viewModel.MinScore.ToString();

        }

        /// <summary>
        /// Max Results PreviewMouseUpEvent
        /// </summary>
        /// <param name="sender">The View that spawned the event.</param>
        /// <param name="e">The mouseUpButton arugments from the Event.</param>
        private void resultsSlider_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The snap-to-tick setting keeps this value a whole number from 1 to 100, so the cast
            // loses nothing.
            viewModel.MaxNumberOfResults = (int)((System.Windows.Controls.Slider)sender).Value;
            TeachNeeded = true;
            maxResultsSliderLabel.Content = viewModel.MaxNumberOfResults.ToString();
        }
    }
}
