/*
 * Code-behind for a WPF view of a recipe's annotation text. The data context is the recipe view
 * model, every new context scrolls the text back to the top, and document hyperlinks open through
 * the application's navigation helper.
 */
using System.Windows;
using System.Windows.Controls;

using ValbeVio.MainGUI;
using ValbeVio.Presentation.Interfaces;

namespace SVCell.TelmeRen.Views
{
    /// <summary>
    /// Interaction logic for RecipeAnnotationView.xaml
    /// </summary>
    public partial class RecipeAnnotationView : UserControl
    {
        public IRecipeViewModel ViewModel
        {
            get { return DataContext as IRecipeViewModel; }
            set { DataContext = value; }
        }

        public RecipeAnnotationView()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            sclTextScroller.ScrollToHome();
        }

        private void FlowDocument_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            GlobalOperations.NavigateToUrl(e.Uri.OriginalString);
            // Marking the event handled stops WPF from also attempting its own navigation for the
            // link.
            e.Handled = true;
        }
    }
}
