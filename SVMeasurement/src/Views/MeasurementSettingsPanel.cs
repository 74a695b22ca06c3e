using System.Windows.Forms;

namespace ValbeVio.SVMeasurement.Views
{
    /// <summary>
    /// The options page of MeasurementSetupTabControl; it holds no settings of its own.
    /// </summary>
    public class MeasurementSettingsPanel : UserControl
    {
    }
}
