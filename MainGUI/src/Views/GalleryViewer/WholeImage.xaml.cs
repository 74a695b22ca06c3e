/*
 * Code-behind for the whole-image view; the constructor only loads the XAML-defined layout and
 * adds no behaviour of its own.
 */
namespace ValbeVio.MainGUI.Views.GalleryViewer
{
  using System.Windows;
  using System.Windows.Controls;
  using ValbeVio.MainGUI.ViewModels.GalleryViewer;
  using DravoNia.Utility;

  /// <summary>
  /// Interaction logic for WholeImage.xaml
  /// </summary>
  public partial class WholeImage : UserControl
  {
    public WholeImage()
    {
      InitializeComponent();
    }
  }
}
