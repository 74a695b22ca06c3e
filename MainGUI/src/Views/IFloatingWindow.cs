/*
 * Contract for a floating window that can be shown, hidden, faded through opacity and pointed at a
 * target editor.
 */
using ValbeVio.MainGUI.Views.Imaging;

namespace ValbeVio.MainGUI.Views
{
    public interface IFloatingWindow
    {
        void Show();

        void Hide();

        bool Enabled { get; set; }

        double Opacity { get; set; }

        bool Visible { get; set; }

        IFloatingEditor Target { get; set; }
    }
}
