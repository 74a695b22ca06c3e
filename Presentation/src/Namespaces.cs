// Namespaces that this part's files import and that declare nothing the part uses; declared here so the
// imports resolve.
namespace ValbeVio.Presentation.Events { }
namespace ValbeVio.Presentation.Plugins { }
namespace ValbeVio.Presentation.Thumbnails { }
namespace ValbeVio.Presentation.Engine { }
namespace ValbeVio.Presentation.Models { }
namespace ValbeVio.Presentation.ChartViews { }
namespace ValbeVio.Presentation.Analysis.ViewModels { }
namespace ValbeVio.Presentation.Views.TaskViews { }
namespace ValbeVio.Presentation.Views.Shared.Scaffs { }
namespace ValbeVio.Presentation.Views.Program.Preview { }
namespace ValbeVio.GroupResources { }
namespace ValbeVio.FCL.Recipe { }
namespace ValbeVio.Data { }
namespace SVCell.Utilities { }
namespace SVCell.SharedK.Support { }
namespace DravoNia.Utility.MessageAggregation { }
namespace DravoNia.Utility.Imaging.DataModel.Layers { }
namespace DravoNia.Utility.Werx { }
namespace DravoNia.Imaging.Support { }
