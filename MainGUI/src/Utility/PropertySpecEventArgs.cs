using System.Windows.Forms;

namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// Event handler for PropertySpec's ValueChanged.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">PropertySpec event arguments.</param>
    public delegate void PropertySpecEventHandler(object sender, PropertySpecEventArgs e);
}
