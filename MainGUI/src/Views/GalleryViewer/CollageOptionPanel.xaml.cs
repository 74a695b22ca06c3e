/*
 * Code-behind for a WPF user control that only loads its XAML-defined content and adds no logic of
 * its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValbeVio.MainGUI.Views.GalleryViewer
{
    /// <summary>
    /// Interaction logic for CollageOptionPanel.xaml
    /// </summary>
    public partial class CollageOptionPanel : UserControl
    {
        public CollageOptionPanel()
        {
            InitializeComponent();
        }
    }
}
