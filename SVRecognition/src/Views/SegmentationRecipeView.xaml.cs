/*
 * WPF code-behind for a user control whose ViewModel property just reads and writes DataContext.
 */
using System.Windows.Controls;
using ValbeVio.SVRecognition.ViewModels;

namespace ValbeVio.SVRecognition.Views
{
    /// <summary>
    /// Interaction logic for SegmentationRecipeView.xaml
    /// </summary>
    public partial class SegmentationRecipeView : UserControl
    {
        public SegmentationRecipeViewModel ViewModel
        {
            // The 'as' cast gives null whenever DataContext is unset or holds any other type.
            get { return DataContext as SegmentationRecipeViewModel; }
            set { DataContext = value; }
        }

        public SegmentationRecipeView()
        {
            InitializeComponent();
        }
    }
}
