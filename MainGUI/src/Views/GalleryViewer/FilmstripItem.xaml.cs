using System.Windows.Controls;

namespace ValbeVio.MainGUI.Views.GalleryViewer
{
  /// <summary>
  /// Interaction logic for FilmStripItem.xaml
  /// </summary>
  public partial class FilmStripItem : UserControl
  {
    /// <summary>
    /// Loads the markup; this control adds no logic of its own.
    /// </summary>
    public FilmStripItem()
    {
      InitializeComponent();
    }
  }
}
