/*
 * Holds two static composite commands, close and save, created once when the type is first used
 * and shared by all callers.
 */
using Microsoft.Practices.Prism.Commands;

namespace ValbeVio.Presentation.Commands
{
    public class PartitionSettingsCommands
    {
        public static CompositeCommand CloseCommand = new CompositeCommand();
        public static CompositeCommand SaveCommand = new CompositeCommand();
    }
}
