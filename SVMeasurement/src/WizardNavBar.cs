using System.Windows.Forms;

namespace ValbeVio.SVMeasurement.WizardRecipeViews
{
    /// <summary>
    /// The side navigation bar of the measurement and tracking wizards (written from its callers in TelmeRen,
    /// which lay it out and hide it).
    /// </summary>
    public class WizardNavBar : UserControl
    {
    }
}
