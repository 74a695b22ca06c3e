/*
 * Code-behind for a user control whose ViewModel property is only a typed view of DataContext, so
 * the getter returns null whenever DataContext holds another type.
 */
using System.Windows;
using System.Windows.Controls;

using ValbeVio.SVRecognition.ViewModels;

namespace ValbeVio.SVRecognition.Views
{
    /// <summary>
    /// Interaction logic for PixelClassifierRecipeView.xaml
    /// </summary>
    public partial class PixelClassifierRecipeView : UserControl
    {
        public PixelClassifierRecipeView()
        {
            InitializeComponent();
        }

        public PixelClassifierRecipeViewModel ViewModel
        {
            get { return DataContext as PixelClassifierRecipeViewModel; }
            set { DataContext = value; }
        }
    }
}
