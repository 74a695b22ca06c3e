/*
 * Code-behind for a recipe properties view that edits the view model's annotation through a
 * rich-text dialog and opens links clicked in its flow document.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using ValbeVio.MainGUI.ViewModels;
using GalaSoft.MvvmLight.Messaging;
using ValbeVio.MainGUI.ViewModels.Pipeline;

namespace ValbeVio.MainGUI.Views {
    /// <summary>
    /// Interaction logic for RecipePropertiesView.xaml
    /// </summary>
    public partial class RecipePropertiesView : UserControl {
        /// <summary>
        /// Wraps DataContext and reads null when the context is not a RecipePropertyListViewModel.
        /// </summary>
        public ValbeVio.MainGUI.ViewModels.RecipeProperties.RecipePropertyListViewModel ViewModel {
            get { return this.DataContext as ValbeVio.MainGUI.ViewModels.RecipeProperties.RecipePropertyListViewModel; }
            set { this.DataContext = value; }
        }

        public RecipePropertiesView() {
            this.InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            // The current annotation is passed in, and whatever the dialog returns replaces it.
            ViewModel.Annotation = GlobalOperations.DisplayRTFDialog(ViewModel.Annotation);
        }

        private void FlowDocument_RequestNavigate(object sender, RequestNavigateEventArgs e) {
            GlobalOperations.NavigateToUrl(e.Uri.OriginalString);
            // Marks the routed event handled so the navigation is not processed further.
            e.Handled = true;
        }
    }
}
