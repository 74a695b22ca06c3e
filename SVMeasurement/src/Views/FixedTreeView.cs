/*
 * Tree view that drops left-button double-click messages before default handling, so a
 * double-click never reaches the base control.
 */
using System.Windows.Forms;

namespace ValbeVio.SVMeasurement.Views
{
    class FixedTreeView : TreeView
    {
        protected override void WndProc(ref Message m)
        {
            const int WM_LBUTTONDBLCLK = 0x203;
            if (m.Msg != WM_LBUTTONDBLCLK)
                base.WndProc(ref m);
        }
    }
}
