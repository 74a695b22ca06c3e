/*
 * Holds five application-wide Prism composite commands for partition work, together with a proxy
 * class that hands out those same command objects through instance properties. Callers attach
 * child commands with RegisterCommand, and executing a composite runs every registered child.
 * Because the fields are static, a registration made anywhere is visible everywhere.
 */
using Microsoft.Practices.Prism.Commands;

namespace ValbeVio.Presentation.Commands
{
    public static class PartitionCommands
    {
        public static CompositeCommand TeachImageCommand = new CompositeCommand();

        public static CompositeCommand SaveCommand = new CompositeCommand();

        public static CompositeCommand OptionsCommand = new CompositeCommand();

        public static CompositeCommand ApplyCommand = new CompositeCommand();

        public static CompositeCommand CreateSeedsCommand = new CompositeCommand();
    }

    /// <summary>
    /// Each getter returns the static field itself, so all proxy instances and PartitionCommands
    /// share one set of command objects.
    /// </summary>
    public class PartitionCommandsProxy
    {
        public CompositeCommand TeachImageCommand
        {
            get
            {
                return PartitionCommands.TeachImageCommand;
            }
        }

        public CompositeCommand SaveCommand
        {
            get
            {
                return PartitionCommands.SaveCommand;
            }
        }

        public CompositeCommand OptionsCommand
        {
            get
            {
                return PartitionCommands.OptionsCommand;
            }
        }

        public CompositeCommand ApplyCommand
        {
            get
            {
                return PartitionCommands.ApplyCommand;
            }
        }

        public CompositeCommand CreateSeedsCommand
        {
            get
            {
                return PartitionCommands.CreateSeedsCommand;
            }
        }
    }
}
