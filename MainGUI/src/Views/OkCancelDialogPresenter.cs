/*
 * Shows a control modally inside an OkCancelDialog, passing true to the dialog constructor for
 * ShowDialog and false for ShowOkDialog; each call blocks until the dialog closes.
 */
using System.Windows.Controls;

namespace ValbeVio.MainGUI.Views
{
    public class OkCancelDialogPresenter
    {
        public static void ShowDialog(Control innerControl)
        {
            var okCancelDialog = new OkCancelDialog(true);
            ShowDialogIn(innerControl, okCancelDialog);
        }

        /// <summary>
        /// Places the control through an object initializer instead of ShowDialogIn, and
        /// additionally caps the dialog's maximum width and height.
        /// </summary>
        public static void ShowDialog(Control innerControl,int maxWidth,int  maxHeight)
        {
            var okCancelDialog = new OkCancelDialog(true)
            {
                ContentPanel = { Children = { innerControl } },
                MaxWidth = maxWidth,
                MaxHeight = maxHeight
            };
            okCancelDialog.ShowDialog();
        }

        internal static void ShowOkDialog(Control innerControl)
        {
            var okCancelDialog = new OkCancelDialog(false);
            ShowDialogIn(innerControl, okCancelDialog);
        }

        private static void ShowDialogIn(Control innerControl, OkCancelDialog dialog)
        {
            // The control is added to the content panel before the dialog is shown, since
            // ShowDialog does not return until the dialog closes.
            dialog.ContentPanel.Children.Add(innerControl);
            dialog.ShowDialog();
        }
    }
}
