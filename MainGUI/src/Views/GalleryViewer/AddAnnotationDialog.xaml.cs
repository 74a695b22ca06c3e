/*
 * Code-behind for the annotation dialog control; it only loads the control's XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValbeVio.MainGUI.Views.GalleryViewer
{
    /// <summary>
    /// Interaction logic for AddAnnotationDialog.xaml
    /// </summary>
    public partial class AddAnnotationDialog : UserControl
    {
        public AddAnnotationDialog()
        {
            InitializeComponent();

            
        }
    }
}
