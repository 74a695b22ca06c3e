/*
 * Exposes the shared static close command through an instance property, so every instance returns
 * the same object.
 */
using Microsoft.Practices.Prism.Commands;

namespace ValbeVio.Presentation.Commands
{
    public class MainToolbarCommandsProxy
    {
        public CompositeCommand CloseCommand
        {
            get { return MainToolbarCommands.CloseCommand; }
        }
    }
}
