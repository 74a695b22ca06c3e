// Stands in for Prism 4's Microsoft.Practices.Prism.Commands: delegate commands that run their
// delegates, and composite commands that run every registered command. Written from the callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> executeMethod;
        private readonly Func<T, bool> canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, o => true) { }

        /// <summary>
        /// Prism 4 also throws InvalidCastException here when T is a non-nullable value type; this
        /// stub does not check.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            if (executeMethod == null || canExecuteMethod == null)
                throw new ArgumentNullException("executeMethod", "Neither the executeMethod nor the canExecuteMethod delegates can be null.");
            this.executeMethod = executeMethod;
            this.canExecuteMethod = canExecuteMethod;
        }

        /// <summary>
        /// Prism holds these handlers through weak references; this plain event keeps every handler
        /// alive.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(T parameter) { return canExecuteMethod(parameter); }

        public void Execute(T parameter) { executeMethod(parameter); }

        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        bool ICommand.CanExecute(object parameter) { return CanExecute(parameter == null ? default(T) : (T)parameter); }

        void ICommand.Execute(object parameter) { Execute(parameter == null ? default(T) : (T)parameter); }
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action executeMethod) : this(executeMethod, () => true) { }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
            : base(o => executeMethod(), o => canExecuteMethod())
        {
            if (executeMethod == null || canExecuteMethod == null)
                throw new ArgumentNullException("executeMethod", "Neither the executeMethod nor the canExecuteMethod delegates can be null.");
        }

        public void Execute() { Execute(null); }

        public bool CanExecute() { return CanExecute(null); }
    }

    /// <summary>A command that runs all its registered commands; it can run when every one of them can.</summary>
    public class CompositeCommand : ICommand
    {
        /// <summary>
        /// Prism's CompositeCommand can be built to monitor IActiveAware commands and then skip
        /// inactive ones; this stub has no such option and uses every registered command.
        /// </summary>
        private readonly List<ICommand> registeredCommands = new List<ICommand>();

        public event EventHandler CanExecuteChanged;

        /// <summary>A copy of the registered commands, so callers may unregister while enumerating.</summary>
        public IList<ICommand> RegisteredCommands
        {
            get { lock (registeredCommands) return registeredCommands.ToList(); }
        }

        public virtual void RegisterCommand(ICommand command)
        {
            if (command == this) throw new ArgumentException("Cannot register a CompositeCommand in itself.");
            lock (registeredCommands)
            {
                if (registeredCommands.Contains(command))
                    throw new InvalidOperationException("Cannot register the same command twice in the same CompositeCommand.");
                registeredCommands.Add(command);
            }
            command.CanExecuteChanged += OnRegisteredCommandCanExecuteChanged;
            OnCanExecuteChanged();
        }

        public virtual void UnregisterCommand(ICommand command)
        {
            bool removed;
            lock (registeredCommands) removed = registeredCommands.Remove(command);
            if (!removed) return;
            command.CanExecuteChanged -= OnRegisteredCommandCanExecuteChanged;
            OnCanExecuteChanged();
        }

        public virtual bool CanExecute(object parameter)
        {
            var commands = RegisteredCommands;
            return commands.Count > 0 && commands.All(c => c.CanExecute(parameter));
        }

        public virtual void Execute(object parameter)
        {
            foreach (ICommand command in RegisteredCommands)
                command.Execute(parameter);
        }

        private void OnRegisteredCommandCanExecuteChanged(object sender, EventArgs e) { OnCanExecuteChanged(); }

        protected virtual void OnCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
