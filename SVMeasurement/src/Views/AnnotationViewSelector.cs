using System.Windows.Controls;
using System.Windows;
using DravoNia.Measurement.Tools;
using ValbeVio.SVMeasurement.ViewModels;
using ValbeVio.Presentation.Support;
using System.Collections.Generic;
using ValbeVio.SVMeasurement.Views;

namespace ValbeVio.SVMeasurement.Views
{

  /// <summary>
  /// Selects the view based on the type of the item passed in.  
  /// By default a given ViewModel has no template in the UI and so to add one
  /// must be registered in the templates dictionary. 
  /// I.e. typeToTemplate.Add( typeof( MyViewModel ), myView );
  /// </summary>
  public class AnnotationViewSelector : DataTemplateSelector 
  {
    /// <summary>
    /// Dictionary used to hold the various template options. 
    /// </summary>
    private Dictionary< System.Type, DataTemplate > typeToTemplate;

    /// <summary>
    /// Templates are built once per selector and shared by all items.
    /// </summary>
    public AnnotationViewSelector() { 
      typeToTemplate = initTemplates();
    }

    /// <summary>
    /// Select a DataTemplate given an item.  
    /// </summary>
    public override DataTemplate SelectTemplate( object item, DependencyObject container ) {

      //If the item is of a type registered, then return the corresponding template
      if ( typeToTemplate.ContainsKey( item.GetType() ) ) {
        return typeToTemplate[ item.GetType() ];
      }

      //I couldn't find the template so null is returned.
      return null;
    }

    /// <summary>
    /// Populate the default DataTemplates for the annotation ViewModels.
    /// </summary>
    private Dictionary< System.Type, DataTemplate > initTemplates() {
        Dictionary< System.Type, DataTemplate > oTypeToTemplate = new Dictionary< System.Type, DataTemplate >();

      // Each view model type is paired with the view that displays it.
      WPFUtil.AddTemplate< LineAnnotationViewModel, LineAnnotationView >( oTypeToTemplate );
      WPFUtil.AddTemplate<FreehandAnnotationViewModel, FreehandAnnotationView>(oTypeToTemplate);
      WPFUtil.AddTemplate<AngleAnnotationViewModel, AngleAnnotationView>(oTypeToTemplate);

        return oTypeToTemplate;
    }
  
  }
}
