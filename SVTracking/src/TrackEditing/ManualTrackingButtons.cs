using System.Windows.Forms;
using ValbeVio.SVMeasurement;
using ValbeVio.SVTracking.Results;
using DravoNia.Model.Common.Algorithms.Tracking;
using ValbeVio.SVTracking.Controls;
using System.Xml.Serialization;
using SVCell.Exams;
using ValbeVio.MainGUI;
using DravoNia.Utility.GUI.List;
using ValbeVio.MainGUI.Views.Imaging;
using System.Drawing.Imaging;
using SVCell.Recipe;
using ValbeVio.SVTracking.Experiments;
using ValbeVio.SVTracking.Recipe;
using Syncfusion.GridHelperClasses;
using ValbeVio.SVAnalysis;
using ValbeVio.MainGUI.Utility;
using DravoNia.Imaging;
using ValbeVio.MainGUI.Reports;
using ValbeVio.MainGUI.Views;
using ValbeVio.MainGUI.Utility.VolumeRendering;


using DravoNia.Modeling.Documentation;
#if DIVERSITY
using ValbeVio.SVTracking.Diversity;
#endif

using SelectionChangedEventArgs = Syncfusion.Windows.Forms.Grid.GridSelectionChangedEventArgs;

namespace ValbeVio.SVTracking.TrackEditing
{
}
