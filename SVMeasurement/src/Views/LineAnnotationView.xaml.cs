using System.Windows;
using System.Windows.Controls;

namespace ValbeVio.SVMeasurement.Views {
  /// <summary>
  /// Interaction logic for LineAnnotationView.xaml
  /// </summary>
  public partial class LineAnnotationView : UserControl {
    /// <summary>
    /// Loads the XAML markup for this view.
    /// </summary>
    public LineAnnotationView() {
      InitializeComponent();
    }
  }
}
