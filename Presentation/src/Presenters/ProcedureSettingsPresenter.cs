/*
 * Drives the options window through an OptionsBootstrapper that LaunchBootstrapper creates and
 * runs. That call must come first: ShowFrame quietly does nothing without it, and
 * RegisterCloseCommand dereferences it directly. Once registered, closing the window runs the
 * caller's behavior and then hands the shared close and save commands to
 * CommandUtility.UnequipAll.
 */
using System;
using System.ComponentModel;

using ValbeVio.Presentation.Support;
using ValbeVio.Presentation.Commands;
using ValbeVio.Presentation.Interfaces;

using Microsoft.Practices.Prism.Commands;

namespace ValbeVio.Presentation.Presenters
{
    public class ProcedureSettingsPresenter : IProcedureControlPresenter
    {
        protected OptionsBootstrapper   bootstrapper;

        public void LaunchBootstrapper()
        {
            bootstrapper = new OptionsBootstrapper();
            bootstrapper.Run();
        }

        public void ShowFrame()
        {
            if (bootstrapper == null) return;
            bootstrapper.MainWin.Show();
        }

        public void RegisterCloseCommand(DelegateCommand<Object> extraBehavior)
        {
            // Handed to the shared CloseCommand, so executing that command closes MainWin.
            DelegateCommand<object> close = new DelegateCommand<object>
            ((o) => { bootstrapper.MainWin.Close(); });

            // Runs on every close, however started; extraBehavior must not be null and receives
            // the window as its parameter.
            bootstrapper.MainWin.Closing += delegate(object o, CancelEventArgs e)
                                          { extraBehavior.Execute(o);
                                            unequipAllGears(); };

            PartitionSettingsCommands.CloseCommand.RegisterCommand(close);
        }

        private static void unequipAllGears()
        {
            CommandUtility.UnequipAll(PartitionSettingsCommands.CloseCommand);
            CommandUtility.UnequipAll(PartitionSettingsCommands.SaveCommand);
        }
    }
}
