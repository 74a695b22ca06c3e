/*
 * A single shared Prism CompositeCommand for closing; every command registered with it runs when
 * it is executed.
 */
using Microsoft.Practices.Prism.Commands;

namespace ValbeVio.Presentation.Commands {
    public static class MainToolbarCommands {
        public static CompositeCommand CloseCommand = new CompositeCommand();
    }
}
