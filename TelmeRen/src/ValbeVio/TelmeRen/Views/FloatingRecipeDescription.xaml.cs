using SVCell.TelmeRen.ViewModels;
using System;
using System.Linq;
using System.Windows;

namespace ValbeVio.TelmeRen.Views
{
    /// <summary>
    /// Interaction logic for FloatingRecipeDescription.xaml
    /// </summary>
    public partial class FloatingRecipeDescription : Window
    {
        public WizardDockViewModel ViewModel
        {
            get { return DataContext as WizardDockViewModel; }
            set { this.DataContext = value; }
        }

        public FloatingRecipeDescription()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handlers are moved from the old view model to the new one so that a replaced view model
        /// does not keep driving this window.
        /// </summary>
        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SwapViewModel(e.OldValue as WizardDockViewModel, e.NewValue as WizardDockViewModel);
        }

        private void SwapViewModel(WizardDockViewModel old, WizardDockViewModel current) 
        {
            if (old != null) old.WizardViewModel.PropertyChanged -= HandleWizardPropertyChanged;
            if (current != null) current.WizardViewModel.PropertyChanged += HandleWizardPropertyChanged;
        }



        private void HandleWizardPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The window's visibility follows DisplayedHelpRecipe: null hides it and any other
            // value shows it.
            if (e.PropertyName.Equals("DisplayedHelpRecipe"))
            {
                if (ViewModel.WizardViewModel.DisplayedHelpRecipe == null)
                {
                    Hide();
                }
                else
                {
                    Show();
                }
            }
        }

        /// <summary>
        /// This method keeps the window from actually closing when the user closes the window. 
        /// It unsets IsDisplayingHelp so that the help display button will not be in an off but not closed state. 
        /// It also hides the window without closing it.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
            if (ViewModel.WizardViewModel.DisplayedHelpRecipe != null)
            {
                ViewModel.WizardViewModel.DisplayedHelpRecipe.IsDisplayingHelp = false;
            }
        }
    }
}
