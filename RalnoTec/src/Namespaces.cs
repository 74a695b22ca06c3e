// Namespaces that this part's files import and that declare nothing the part uses; declared here so the
// imports resolve.
namespace Common { }
namespace DravoNia.Imaging.GPU { }
namespace DravoNia.Imaging.Model.Mask { }
namespace DravoNia.Imaging.Undo { }
namespace SVCell.MeasurementGUI { }
namespace ValbeVio.MainGUI.Dashboard { }
namespace ValbeVio.MainGUI.Property { }
namespace ValbeVio.RalnoTec.Util { }
