using System.Windows.Forms;

namespace ValbeVio.MainGUI.Controls
{
    /// <summary>
    /// The zoom tool bar panel placed on the field viewer by its designer code.
    /// </summary>
    public class ZoomToolbarControl : UserControl
    {
    }
}
