using System;

namespace ValbeVio.MainGUI.ViewModels.UIViewModels
{
    /// <summary>
    /// Event data for events on tool level.
    /// </summary>
    public class ToolEventArgs : EventArgs {
        /// <summary>
        /// gets the view model of the tool.
        /// </summary>
        public ToolViewModel ViewModel { get; private set; }

        /// <summary>
        /// Creates a new instance for the given tool.
        /// </summary>
        /// <param name="toggleButton">The tool that raised the event.</param>
        public ToolEventArgs(ToolViewModel toggleButton) {
            // The tool is stored exactly as passed; null is not rejected.
            ViewModel = toggleButton;
        }
    }
}
