/*
 * Shares a save and a cancel composite command across the program, with a proxy exposing the same
 * static instances as properties for XAML bindings.
 */
using Microsoft.Practices.Prism.Commands;

namespace ValbeVio.Presentation.Commands
{
    public static class TeachingCommands
    {
        public static CompositeCommand SaveCommand = new CompositeCommand();
        public static CompositeCommand CancelCommand = new CompositeCommand();
    }

    public class TeachingCommandsProxy
    {
        public CompositeCommand SaveCommand { get {  return TeachingCommands.SaveCommand; } }
        public CompositeCommand CancelCommand { get { return TeachingCommands.CancelCommand; } }
    }
}
