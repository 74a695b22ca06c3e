/*
 * WPF user control whose constructor only loads its XAML layout through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using SVCell.Plotting;
using ValbeVio.MainGUI.Model;


namespace ValbeVio.MainGUI.Plots
{
    /// <summary>
    /// Interaction logic for FloatingLegendView.xaml
    /// </summary>
    public partial class FloatingLegendView : UserControl
    {
        public FloatingLegendView()
        {
            InitializeComponent();
        }
    }
}
