using System.Windows.Forms;

namespace ValbeVio.MainGUI.Controls
{
    /// <summary>
    /// Rename dialog modes.
    /// </summary>
    public enum RenameDialogMode
    {
        /// <summary>
        /// Simple mode (included for completeness).
        /// </summary>
        Simple,

        /// <summary>
        /// Confirmation mode (included for completeness).
        /// </summary>
        Confirmation,

        /// <summary>
        /// Advanced mode.
        /// </summary>
        Advanced,

        /// <summary>
        /// Batch mode.
        /// </summary>
        BatchAdvanced,

        None = Simple,

        Multiple = BatchAdvanced
    }
}
