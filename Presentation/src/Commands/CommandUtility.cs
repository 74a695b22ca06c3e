/*
 * Extends Prism's CompositeCommand with a method that unregisters each child command the composite
 * lists, leaving it ready to be filled again.
 */
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;

namespace ValbeVio.Presentation.Commands
{
    public static class CommandUtility
    {
        public static void UnequipAll(this CompositeCommand commandToClear)
        {
            foreach(ICommand oneCommand in commandToClear.RegisteredCommands)
            {
                commandToClear.UnregisterCommand(oneCommand);
            }
        }
    }
}
