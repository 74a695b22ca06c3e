/*
 * Code-behind for a wizard panel that shows a field viewer beside lists of input, existing and
 * loadable fields. Its view model is built from those lists and from the recipe being edited. The
 * constructor clones the recipe first, so Cancel can revert it, or Cancel removes the recipe from
 * ObjectManager when the wizard was opened for a new one. Finish and Cancel both end by closing
 * the LUT window and the hosting window. For images with a base precision above 8 a LUT window
 * opens at once, and the collapse button resizes the host window around the left panel while
 * keeping its right edge in place.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Forms.Integration;

using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Utility.WPF;
using System;
using ValbeVio.MainGUI.Views.Imaging;
using ValbeVio.SVRecognition.Wizards;
using DravoNia.Imaging;
using DravoNia.Recipe;
using DravoNia.Utility.Job;
using Window = System.Windows.Window;
using UserControl = System.Windows.Controls.UserControl;

namespace SVCell.TelmeRen.Wpf
{
    /// <summary>
    /// Interaction logic for WpfHostWizard.xaml
    /// </summary>
    public partial class WpfHostWizard : UserControl
    {
        public const int INPUT_FIELDS_TAB_INDEX = 0;
        public const int EXISTING_FIELDS_TAB_INDEX = 1;

        /// <summary>
        /// Reads and writes DataContext; a read gives null when DataContext holds another type.
        /// </summary>
        public WpfHostWizardViewModel ViewModel
        {
            get { return DataContext as WpfHostWizardViewModel; }
            set { DataContext = value; }
        }
        private Window LUTWindow;
        /// <summary>
        /// A value of -1 means no width has been recorded yet.
        /// </summary>
        private int sizeBeforeCollapse = -1;
        private RecipeBase savedRecipe;  //so cancel can retore its values.
        private bool forTheVeryFirstTime;

        public WpfHostWizard(FieldViewer viewer, List<Field> inputFields, List<Field> existingImages, List<Field> loadableFields, RecipeBase model, List<UserControl> controls, int channelIndex = 0, int maskIndex = 0, int zIndex = 0, int tIndex = 0, bool newRecipe = false)
        {
            InitializeComponent();

            forTheVeryFirstTime = newRecipe;  

            //save a snapshot of the recipe awaiting this wizard so if you hit cancel, all is forgotten past here.
            savedRecipe = model.Clone();

            Func<Field, FieldViewModel> getNewFieldViewModel = f => new FieldViewModel(f);


            List<FieldViewModel> inputFieldViewModels = new List<FieldViewModel>(inputFields.Select(getNewFieldViewModel));
            List<FieldViewModel> existingFieldViewModels = new List<FieldViewModel>(existingImages.Select(getNewFieldViewModel));
            List<FieldViewModel> loadableFieldViewModels = new List<FieldViewModel>(loadableFields.Select(getNewFieldViewModel));
            ViewModel = new WpfHostWizardViewModel(viewer, inputFieldViewModels, existingFieldViewModels, controls, model, loadableFieldViewModels);
            // The viewer is a Windows Forms control, so it goes inside the WindowsFormsHost
            // element rather than straight into the WPF tree.
            windowsFormsHost.Child = ViewModel.Viewer;

            // A base precision above 8, such as 12 or 16, opens the LUT window right away. The
            // Loaded handler is attached only in this case, so it always finds LUTWindow set.
            if (ViewModel.Viewer.ActiveFov != null && ViewModel.Viewer.ActiveFov.BasePrecision > 8)
            {
                OpenLUT();
                Loaded += WpfHostWizard_Loaded;
            }

            // With no input fields but some existing ones, the existing-fields tab (index 1,
            // EXISTING_FIELDS_TAB_INDEX) is shown first.
            if (ViewModel.InputFields.Count == 0 && ViewModel.ExistingFields.Count > 0) ImageTabControl.SelectedIndex = 1;
        }


        void WpfHostWizard_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            LUTWindow.Focus();  //this runs last so give focus back to the main vision window.
        }

        private void Finish_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ViewModel.FinishWizard();
            CloseWpfHostWizard();
        }

        private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A recipe created for this wizard is removed outright, while an existing one is reset
            // from the clone taken in the constructor.
            if (forTheVeryFirstTime)
            {
                (ObjectManager.Instance).Remove(ViewModel.RecipeBase);
            }
            else
            {
                Revert();
            }
            CloseWpfHostWizard();
        }

      public void CloseWpfHostWizard()
      {
        if (LUTWindow != null)
          LUTWindow.Close();

        // The control must sit in a Window; otherwise Window.GetWindow returns null and this call
        // throws.
        Window.GetWindow(this).Close();
        
      }


      private void ApplyAllButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ApplyAllSubModules();
        }

        public void ApplyAllSubModules()
        {
            ProgressJobController progJobController = new ProgressJobController();
            // The controller is linked to a progress dialog before it is handed to
            // ApplyAllControls, so the dialog is tied to that run.
            GlobalOperations.CreateAndLinkProgressDialog(progJobController, 1, 1, "Applying Recipe");
            ViewModel.ApplyAllControls(progJobController);
        }

        private void LoadImageButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ViewModel.LoadImagesToViewer();
        }

        private void RemoveImageButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ViewModel.RemoveSelectedImage();
        }

        private void LUTButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OpenLUT();
        }

        /// <summary>
        /// Every call closes any earlier window held in LUTWindow and then builds a new one.
        /// </summary>
        private void OpenLUT(bool toggleOn = false)
        {
            if (LUTWindow != null)
                LUTWindow.Close();

            LUTWindow = new Window
            {
                Width = 250,
                Height = 400,
                MinWidth = 250,
                MinHeight = 250
            };

            ScrollViewer scroller = new ScrollViewer();
            WindowsFormsHost host = new WindowsFormsHost();

            TalridorEqControl lutControl = new TalridorEqControl(ViewModel.Viewer);
            host.Child = lutControl;

            if (toggleOn)
            {
                lutControl.PreviewEnabled = true;
            }

            scroller.Content = host;
            LUTWindow.Content = scroller;
            LUTWindow.Title = "LUT";
            // Making the host window the owner keeps the LUT window above it.
            LUTWindow.Owner = Window.GetWindow(this);
            LUTWindow.ResizeMode = System.Windows.ResizeMode.CanResize;
            LUTWindow.Show();

            // Refresh and Update run after Show, once the control is on screen.
            lutControl.Refresh();
            lutControl.Update();
        }

        private void DeleteButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The button's DataContext is the row's FieldViewModel, and selecting it first lets
            // RemoveSelectedImage remove that row. Any other DataContext is ignored.
            FieldViewModel fieldViewModel = ((Button)sender).DataContext as FieldViewModel;
            if (fieldViewModel != null)
            {
                ViewModel.SelectedField = fieldViewModel;
                ViewModel.RemoveSelectedImage();
            }
        }

        private void Revert()
        {
            ViewModel.RevertRecipe(this.savedRecipe);
        }

		private void CollapseButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
            // The control must be the direct content of a Window, or this cast fails.
            Window window = (System.Windows.Window)this.Parent;
            
            if (sizeBeforeCollapse==-1)
            {
                sizeBeforeCollapse = (int)window.Width;
            }

            ViewModel.ToggleCollapsedLeftPanel();
            this.BeginInit();

            if (ViewModel.LeftPanelCollapsed)
            {
                // When collapsing, the width is fixed to the content and Left moves by the width
                // lost, so the right edge stays put; a window shrinking from 800 to 300 moves Left
                // 500 to the right.
                sizeBeforeCollapse = (int)window.Width;
                window.SizeToContent = System.Windows.SizeToContent.Width;
                window.MinWidth = window.Width;
                window.MaxWidth = window.Width;
                window.Left += sizeBeforeCollapse - (int)window.Width;
            }
            else
            {
                // When expanding, the saved wide width is restored and Left moves back by the
                // width gained; going from 300 back to 800 moves Left 500 to the left, and the
                // collapsed width becomes the new minimum.
                var curSizeBeforeCollapse = sizeBeforeCollapse;
                sizeBeforeCollapse = (int)window.Width;
                window.SizeToContent = System.Windows.SizeToContent.Manual;
                window.MinWidth = window.Width;
                window.MaxWidth = Int32.MaxValue;
                window.Width = curSizeBeforeCollapse;
                window.Left -= (int)window.Width - sizeBeforeCollapse;
            }

            this.EndInit();
		}
	}
}
