// Namespaces that this part's files import and that declare nothing the part uses; declared here so the
// imports resolve.
namespace DravoNia.Recognition { }
namespace SVCell.Controls { }
namespace SVCell.SVSubcellularTracking { }
namespace ValbeVio.MainGUI.Channel { }
namespace ValbeVio.MainGUI.Commands { }
namespace ValbeVio.MainGUI.Common { }
namespace ValbeVio.MainGUI.Dragging { }
namespace ValbeVio.MainGUI.Event { }
namespace ValbeVio.MainGUI.Licensing { }
namespace ValbeVio.MainGUI.ProgressControl { }
namespace ValbeVio.MainGUI.Views.Data { }
namespace ValbeVio.MainGUI.Views.DataSource { }
namespace ValbeVio.MainGUI.Views.Recipes { }
namespace ValbeVio.MainGUI.Views.ViewRecipe { }
namespace ValbeVio.Presentation.WPF.Controls { }
namespace ValbeVio.Presentation.WPF.Views { }
namespace ValbeVio.SVTracking.TrackingProcessors { }
namespace ValbeVio.TelmeRen.Views.ContextMenus { }
namespace ValbeVio.SVMeasurement.MeasurementControls { }
namespace ValbeVio.SVMeasurement.MeasurementControls.MeasurementOptionControls { }
