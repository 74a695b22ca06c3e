/*
 * Declares two shared WPF routed commands for deleting items, each carrying a default key gesture
 * so any bound control gets the shortcut without its own input binding.
 */
using System.Windows.Input;

namespace ValbeVio.Presentation.Commands
{
    public class GenericCommands
    {
        /// <summary>
        /// Triggered by Ctrl+Shift+Delete.
        /// </summary>
        public static readonly RoutedUICommand ClearAllCommand =
               new RoutedUICommand("Delete All", "Delete All", typeof(GenericCommands),
               new InputGestureCollection(){ new KeyGesture(Key.Delete, ModifierKeys.Control | ModifierKeys.Shift) });

        /// <summary>
        /// Triggered by Delete alone.
        /// </summary>
        public static readonly RoutedUICommand ClearSelectedCommand =
                    new RoutedUICommand("Delete Selected", "Delete Selected", typeof(GenericCommands),
                    new InputGestureCollection() { new KeyGesture(Key.Delete) });
    }
}
