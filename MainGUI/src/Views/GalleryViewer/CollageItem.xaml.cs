/*
 * Code-behind for a WPF user control; its constructor only loads the XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using ValbeVio.MainGUI.ViewModels.GalleryViewer;

namespace ValbeVio.MainGUI.Views.GalleryViewer
{
    /// <summary>
    /// CollageItem.xaml 的互動邏輯
    /// </summary>
    public partial class CollageItem : UserControl
    {
        public CollageItem()
        {
            InitializeComponent();
        }
    }
}
