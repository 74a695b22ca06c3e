/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace ValbeVio.MainGUI.Views.GalleryViewer
{
    /// <summary>
    /// AVISaving.xaml 的交互逻辑
    /// </summary>
    public partial class AVISaving : System.Windows.Controls.UserControl
    {
        public AVISaving()
        {
            InitializeComponent();
        }
    }
}
