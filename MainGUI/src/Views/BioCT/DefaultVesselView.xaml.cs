/*
 * Code-behind for a user control that only loads its layout from markup and adds no logic.
 */
using System.Windows.Controls;

namespace ValbeVio.MainGUI.Views.BioCT
{
    /// <summary>
    /// Interaktionslogik für DefaultVesselView.xaml
    /// </summary>
    public partial class DefaultVesselView : UserControl
    {
        public DefaultVesselView()
        {
            InitializeComponent();
        }
    }
}
