using System.Windows.Controls;

namespace ValbeVio.MainGUI.Views {
  /// <summary>
  /// Interaction logic for MultiRecipeView.xaml
  /// </summary>
  public partial class MultiRecipeView : UserControl {
    /// <summary>
    /// Only loads the XAML; the recipe list is filled from outside.
    /// </summary>
    public MultiRecipeView() {
      InitializeComponent();
    }
  }
}
