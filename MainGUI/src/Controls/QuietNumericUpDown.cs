using System.Windows.Forms;

namespace ValbeVio.MainGUI.Controls
{
    /// <summary>
    /// A numeric up-down box that takes Enter and Escape without the system's error sound.
    /// </summary>
    public class QuietNumericUpDown : NumericUpDown
    {
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Enter || e.KeyChar == (char)Keys.Escape)
                e.Handled = true;
            base.OnKeyPress(e);
        }
    }
}
