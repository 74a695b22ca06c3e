using System.Windows.Forms.Integration;
using PropertyGrid = System.Windows.Forms.PropertyGrid;

namespace ValbeVio.MainGUI.Plots
{
    /// <summary>The cylinder plot's options window content: a property grid over the plot model.</summary>
    public class CylinderPlotEditor : WindowsFormsHost
    {
        public CylinderPlotEditor(CylinderPlotModel plot)
        {
            Child = new PropertyGrid { SelectedObject = plot };
        }
    }
}
