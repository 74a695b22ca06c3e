/*
 * Code-behind for a recipe wizard step whose DataContext is an IRecipeViewModel. It exposes a
 * ViewFactory dependency property that binds two-way by default. Its click handlers forward to the
 * view model: revert restores state, a double-click on the grid toggles expansion, and any left
 * press previews the recipe through a shared command, then marks the step selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValbeVio.Presentation.Commands;
using ValbeVio.Presentation.Interfaces;
using ValbeVio.Presentation.ViewModels.RecipeViewModels;
using ValbeVio.Presentation.Views;
using ValbeVio.MainGUI.Utility;
using ValbeVio.Presentation.Views.Controls;

namespace ValbeVio.MainGUI.Views {
  /// <summary>
  /// Interaction logic for RecipeWizardStep.xaml
  /// </summary>
  public partial class RecipeWizardStep : UserControl {
    #region Dependency Properties
    /// <summary>
    /// Registered under the name ViewFactory rather than the field's name, so bindings refer to
    /// ViewFactory.
    /// </summary>
    public static readonly DependencyProperty RecipeViewFactoryProperty
        = DependencyProperty.Register( "ViewFactory",
                                       typeof( RecipeViewFactory ),
                                       typeof( RecipeWizardStep ),
                                       new FrameworkPropertyMetadata( null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault ) );
    #endregion
    #region Properties
    public RecipeViewFactory ViewFactory {
      get {
        return (RecipeViewFactory)GetValue( RecipeViewFactoryProperty );
      }
      set {
        SetValue( RecipeViewFactoryProperty, value );
      }
    }
    /// <summary>
    /// The handlers below assume the DataContext is of this type.
    /// </summary>
    public IRecipeViewModel ViewModel {
      get {
        return DataContext as IRecipeViewModel;
      }
      set {
        DataContext = value;
      }
    }
    #endregion
    #region Constructors
    public RecipeWizardStep() {
      InitializeComponent();
    }
    #endregion
    #region Event Handling
    private void UserControl_DataContextChanged ( object sender, DependencyPropertyChangedEventArgs e ) {

    }
    private void revertButton_Click( object sender, RoutedEventArgs e ) {
      ViewModel.RevertState();
    }
    private void Grid_MouseLeftButtoDown( object sender, MouseButtonEventArgs e ) {
      // ClickCount is 2 on the second press of a series and 3 on the third, so a double-click
      // toggles once and a triple click leaves the state toggled.
      if ( e.ClickCount % 2 == 0 ) {
        ViewModel.IsViewExpanded = !ViewModel.IsViewExpanded;
      }
    }
    /// <summary>
    /// The preview command runs with the view model as parameter and this control as target before
    /// the step is marked selected.
    /// </summary>
    private void root_PreviewMouseLeftButtonDown( object sender, RoutedEventArgs e ) {
      RecipeWizardCommands.PreviewRecipe.Execute( ViewModel, this );
      ViewModel.IsSelected = true;
    }
    #endregion
  }

}
