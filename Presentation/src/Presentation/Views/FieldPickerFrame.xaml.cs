/*
 * Code-behind for a user control whose constructor only builds its XAML-declared content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Presentation.Views
{
    /// <summary>
    /// Interaction logic for FieldPickerFrame.xaml
    /// </summary>
    public partial class FieldPickerFrame : UserControl
    {
        public FieldPickerFrame()
        {
            this.InitializeComponent();
        }
    }
}
