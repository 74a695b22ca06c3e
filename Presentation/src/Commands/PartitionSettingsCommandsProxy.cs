/*
 * Exposes the two static partition-settings composite commands as instance properties; every
 * instance returns the same shared objects, so registrations made through either path reach the
 * same commands.
 */
using Microsoft.Practices.Prism.Commands;

namespace ValbeVio.Presentation.Commands
{
    public class PartitionsettingsCommandsProxy
    {
        public CompositeCommand CloseCommand
        {
            get { return PartitionSettingsCommands.CloseCommand; }
        }
        public CompositeCommand SaveCommand
        {
            get { return PartitionSettingsCommands.SaveCommand; }
        }
    }
}
