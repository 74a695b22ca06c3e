/*
 * Holds application-wide Prism composite commands for procedure actions as static fields, so
 * separate view models can each register a handler and one bound button invokes them all. The
 * proxy class re-exposes these shared instances as instance properties, which gives XAML bindings
 * an object to bind against instead of static members.
 */
using Microsoft.Practices.Prism.Commands;

namespace ValbeVio.Presentation.Commands
{
    public static class ProcedureCommands
    {
        /// <summary>
        /// One shared instance for the whole process: registrations from different modules pile up
        /// on it until they are unregistered.
        /// </summary>
        public static CompositeCommand TeachCommand = new CompositeCommand();
        public static CompositeCommand UpdateCommand = new CompositeCommand();
        public static CompositeCommand ApplyCommand = new CompositeCommand();
        public static CompositeCommand CloseCommand = new CompositeCommand();
        public static CompositeCommand SaveCommand = new CompositeCommand();
    }

    public class ProcedureCommandsProxy
    {
        public CompositeCommand SaveCommand { get { return ProcedureCommands.SaveCommand; } }
        public CompositeCommand CloseCommand { get { return ProcedureCommands.CloseCommand; } }
        public CompositeCommand ApplyCommand { get { return ProcedureCommands.ApplyCommand; } }
        public CompositeCommand UpdateCommand { get { return ProcedureCommands.UpdateCommand; } }
        public CompositeCommand SettingsCommand { get { return ProcedureCommands.ApplyCommand; } }
    }
}
