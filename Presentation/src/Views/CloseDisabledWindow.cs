/*
 * Window that hosts a given user control and, once loaded, removes the title-bar system menu and
 * with it the close, minimize and maximize buttons. When it closes, its owner, if any, is
 * activated again so focus returns there. It stays out of the taskbar unless the caller asks
 * otherwise.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace ValbeVio.Presentation.Views
{
    public class CloseDisabledWindow : Window
    {
        #region WIN32 API

        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        const int GWL_STYLE = -16;
        const int WS_SYSMENU = 0x00080000;

        #endregion

        public CloseDisabledWindow(UserControl content, bool showInTaskbar = false)
        {
            this.Loaded += new System.Windows.RoutedEventHandler(CloseDisabledWindow_Loaded);
            Closing += new System.ComponentModel.CancelEventHandler(CloseDisabledWindow_Closing);
            this.Content = content;
            ShowInTaskbar = showInTaskbar;
        }

        private void CloseDisabledWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (Owner != null)
            {
                Owner.Activate();
            }
        }

        private void CloseDisabledWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Runs on Loaded because the native handle exists only once the window has been
            // created; clearing WS_SYSMENU from GWL_STYLE leaves all other style bits as they
            // were.
            IntPtr hwnd = new WindowInteropHelper((Window)this).Handle;
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }
    }
}
