using System.Windows.Controls;

namespace ValbeVio.MainGUI.Views.GalleryViewer
{
  /// <summary>
  /// Interaction logic for GalleryViewer.xaml
  /// </summary>
  public partial class GalleryViewer : UserControl
  {
    /// <summary>
    /// Loads the markup; this control adds no logic of its own.
    /// </summary>
    public GalleryViewer()
    {
      InitializeComponent();
    }
  }
}
