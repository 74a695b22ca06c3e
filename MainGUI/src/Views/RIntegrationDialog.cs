using System.Windows.Forms;

namespace ValbeVio.MainGUI.Views
{
    /// <summary>The window the "Launch R" command opens.</summary>
    public class RIntegrationDialog : Form
    {
        public RIntegrationDialog()
        {
            Text = "R Integration";
            Width = 500;
            Height = 350;
        }
    }
}
