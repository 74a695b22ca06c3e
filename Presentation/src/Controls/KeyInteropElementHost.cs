namespace ValbeVio.Presentation.Controls
{
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using System.Windows.Forms.Integration;

    /// <summary>
    /// ElementHost that hands keystrokes the hosted WPF content does not handle on to the Windows
    /// Forms parent window.
    /// </summary>
    public class KeyInteropElementHost : ElementHost
    {
        /// <summary>
        /// Win32 SendMessage, used to forward the raw key message to the parent's handle.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SendMessage(System.IntPtr hWnd, int Msg, System.IntPtr wParam, System.IntPtr lParam);

        public KeyInteropElementHost()
            : base()
        {
        }

        /// <summary>
        /// Overrides the default operation to check if a WPF control is handling a given key combination.
        /// This is needed to ensure that keystrokes (commands) are properly routed to the host application
        /// and back in to the WPF control (thusly firing its events) via Windows Forms.  Without this override,
        /// the host app winforms steals the first command/keystroke and the WPF control acts as if it didn't
        /// exist.  This override just sees if the keystroke can be routed to the WPF control that will handle
        /// it, and if it can't it will send that keystroke along to the host application.
        /// </summary>
        /// <param name="m"></param>
        /// <param name="keyData"></param>
        /// <returns></returns>
        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message m, System.Windows.Forms.Keys keyData)
        {
            bool lbRouted = base.ProcessCmdKey(ref m, keyData);

            // Parent must be set and have a handle by now, or Parent.Handle throws.
            if (!lbRouted)
                SendMessage(Parent.Handle, m.Msg, m.WParam, m.LParam);

            // The base result is returned, so a forwarded key still counts as unhandled here.
            return lbRouted;
        }
    }
}
