/*
 * Code-behind for a WPF user control that does nothing beyond loading its XAML layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

using ValbeVio.SVMeasurement.ViewModels;
using ValbeVio.SVMeasurement.Recipes;
using ValbeVio.MainGUI;
using DravoNia.Modeling;

namespace ValbeVio.SVMeasurement.Views
{
    /// <summary>
    /// Interaction logic for MeasurementAnnotationDialog.xaml
    /// </summary>
    public partial class MeasurementAnnotationDialog : System.Windows.Controls.UserControl
    {
        public MeasurementAnnotationDialog()
        {
            InitializeComponent();
        }
    }
}
