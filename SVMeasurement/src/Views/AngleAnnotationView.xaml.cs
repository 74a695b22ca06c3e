using System.Windows.Controls;

namespace ValbeVio.SVMeasurement.Views
{
    /// <summary>
    /// View of an angle annotation (AngleAnnotationViewModel), chosen by AnnotationViewSelector like the
    /// line and freehand views.
    /// </summary>
    public partial class AngleAnnotationView : UserControl
    {
        public AngleAnnotationView()
        {
            InitializeComponent();
        }
    }
}
