using System;
using Microsoft.Practices.Prism.Commands;
using System.Windows.Controls;
using ValbeVio.Presentation.Commands;
using System.Windows.Media;
using ValbeVio.Presentation.Controls;
using System.Windows;

namespace ValbeVio.Presentation.Presenters
{
    public class ColorSelectorPresenter                                       
    {
        protected ColorSelectorBootstrapper bootstrapper;

        private ColorSelector selector;

        private EventHandler at;
        /// <summary>
        /// Lock-free add and remove. If another thread replaces `at` between the read and the
        /// exchange, CompareExchange returns the newer delegate and the loop retries against it.
        /// Delegates are combined into new instances, so comparing references detects the change.
        /// </summary>
        private event EventHandler letsDoThis
        {
            add
            {
                EventHandler currentValue = this.at;
                EventHandler newValue;
                do
                {
                    newValue = currentValue;
                    EventHandler newAggregateValue = newValue + value;
                    currentValue = System.Threading.Interlocked.CompareExchange(ref at, newAggregateValue, newValue);
                }
                while (currentValue != newValue);
            }

            remove
            {
                EventHandler currentValue = this.at;
                EventHandler newValue;
                do
                {
                    newValue = currentValue;
                    EventHandler newAggregateValue = newValue - value;
                    currentValue = System.Threading.Interlocked.CompareExchange(ref at, newAggregateValue, newValue);
                }
                while (currentValue != newValue);
            }
        }

        /// <summary>
        /// Must be called before SetupControl or any Register method, because they dereference
        /// bootstrapper and its window.
        /// </summary>
        public void LaunchBootstrapper()
        {
            bootstrapper = new ColorSelectorBootstrapper();
            bootstrapper.Run();
        }

        public void ShowFrame()
        {
            // Does nothing if LaunchBootstrapper has not run.
            if (bootstrapper == null)
            {
                return; //This is a sensible thing for this to do.
            }

            bootstrapper.MainWin.Show();
        }

        public void SetupControl(ValbeVio.Presentation.Interfaces.IColorSelectorViewModel model)
        {
            selector = new ColorSelector();
            selector.DataContext = model;
            bootstrapper.MainWin.stpContent.Children.Add(selector);
        }

        public void RegisterCloseCommand(DelegateCommand<object> extraBehavior)
        {
            DelegateCommand<object> command = new DelegateCommand<object>(delegate(object o)
            {
                this.bootstrapper.MainWin.Close();
            });

            // Every way of closing the window (the close command, completing a selection or the
            // window's own close button) raises Closing. So the injected behaviour and the command
            // cleanup run on all of them, with the window passed as the parameter.
            this.bootstrapper.MainWin.Closing += delegate(Object o, System.ComponentModel.CancelEventArgs e)
            {
                extraBehavior.Execute(o); //We inject the close logic of the specific menu in here.
                this.unequipBaseGears();  //Behind the scenes stuff.
            };

            ColorSelectorCommands.CloseCommand.RegisterCommand(command);
        }

        /// <summary>
        /// The shared close command is cleared first, then the overridable cleanup runs.
        /// </summary>
        private void unequipBaseGears()
        {
            CommandUtility.UnequipAll(ColorSelectorCommands.CloseCommand);
            this.unequipAllGears();
        }

        /// <summary>
        /// Override this method to perform your shutdown of Commands related to your type specific method.  This is done before
        /// the window is closed.  It is the opposite function of RegisterCloseCommand.
        /// </summary>
        protected virtual void unequipAllGears()
        {
            CommandUtility.UnequipAll(ColorSelectorCommands.CompleteSelectionCommand);
        }

        /// <summary>
        /// Each call registers another command, so calling twice makes both handlers run on one
        /// selection.
        /// </summary>
        public void RegisterCompleteSelectionCommandWithALowlyEvent(EventHandler thatOne) //Lowly event handlers, beware of typed/strong-typed use.
        {
            ColorSelectorCommands.CompleteSelectionCommand.RegisterCommand(new DelegateCommand<object>(delegate(object o)
            {
                // Only a SolidColorBrush passes a colour on. The Color is sent boxed as the sender
                // with null event arguments, so the handler must cast the sender to Color. Any
                // other parameter still closes the window.
                if (o is SolidColorBrush)
                {
                    thatOne(((SolidColorBrush)o).Color, null); //Unless someones using a Computed Brush (and why would they), this is safe.
                }

                this.bootstrapper.MainWin.Close();
            }));
        }
    }
}
