/*
 * Code-behind for a user control whose only work is loading its XAML content.
 */
using System.Windows.Controls;

namespace ValbeVio.MainGUI.Views.GalleryViewer
{
    /// <summary>
    /// AddLabelDialog.xaml 的交互逻辑
    /// </summary>
    public partial class AddLabelDialog : System.Windows.Controls.UserControl
    {
        public AddLabelDialog()
        {
            InitializeComponent();
        }
    }
}
