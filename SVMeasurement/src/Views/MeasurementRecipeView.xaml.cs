using System.Windows.Controls;

namespace ValbeVio.SVMeasurement.Views
{
    /// <summary>
    /// View of a measurement recipe in the recipe panel (the template for MeasurementRecipeViewModel).
    /// </summary>
    public partial class MeasurementRecipeView : UserControl
    {
        public MeasurementRecipeView()
        {
            InitializeComponent();
        }
    }
}
