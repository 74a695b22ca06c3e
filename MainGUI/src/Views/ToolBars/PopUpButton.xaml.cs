/*
 * Code-behind for a button with a popup. When the popup opens, the view model's PopUp delegate
 * builds its content, and closing the popup drops that content. Clicking a menu item closes the
 * popup by clearing the view model's IsPopUpOpen flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ValbeVio.MainGUI.ViewModels.UIViewModels;

namespace ValbeVio.MainGUI.Views.ToolBars
{
  [TemplatePart(Name = "PART_InnerContent", Type = typeof(Border))]
  public partial class PopUpButton : UserControl
  {
    private ContentControl innerContent;

    public UIItemViewModel ViewModel
    {
      get
      {
        return DataContext as UIItemViewModel;
      }
      set
      {
        DataContext = value;
      }
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      // PopUpContent reads innerContent directly, so the template must be applied before the popup
      // opens.
      innerContent = (ContentControl)GetTemplateChild( "PART_InnerContent" );
    }

    public PopUpButton()
    {
      InitializeComponent();
    }

    private object PopUpContent
    {
      get
      {
        return innerContent.Content;
      }
      set
      {
        innerContent.Content = value;
      }
    }

    private void popup_Opened( object sender, System.EventArgs e )
    {
      if ( ViewModel.PopUp != null )
      {
        PopUpContent = ViewModel.PopUp( ViewModel );
      }
    }

    private void popUp_Closed( object sender, System.EventArgs e )
    {
      // Dropping the content here makes the next opening ask the delegate for new content.
      PopUpContent = null;
    }

    private void MenuItem_Click( object sender, RoutedEventArgs e )
    {
      if ( ViewModel != null )
      {
        ViewModel.IsPopUpOpen = false;
      }
    }
  }
}
