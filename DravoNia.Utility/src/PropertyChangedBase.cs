/*
 * Implements INotifyPropertyChanged for derived models. OnPropertyChanged turns a list of names
 * into PropertyChanged events, or into a single reset event whose name is empty. While
 * PropertyChangedEnabled is false, names are not raised but recorded in the topmost scope on the
 * Scopes stack, which PropertyChangedScope() creates on first use and pushes onto.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Threading;

namespace DravoNia.Utility
{
    /// <summary>
    /// Wires up event handling for many of our ViewModels and Models,
    /// and raises PropertyChangedEvents, or collects them in scopes
    /// while notification is disabled.
    /// </summary>
    public abstract class PropertyChangedBase : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// The empty string is the reset name, meaning all properties changed, and IsReset treats
        /// null the same way.
        /// </summary>
        public readonly static string ResetKey = string.Empty;

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Notification Methods

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="propertyNames"></param>
        public virtual void ForcePropertyChangedIfEnabled(params string[] propertyNames)
        {
            this.OnPropertyChanged(propertyNames);
        }

        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            // If no name is given or the first is null or empty, a single reset event is raised
            // and any later names are ignored, so ("", "A") raises only the reset.
            if (IsReset(propertyNames))
            {
                this.RaisePropertyChangedIfEnabled(ResetKey);
            }
            else
            {
                foreach (var name in propertyNames)
                {
                    this.RaisePropertyChangedIfEnabled(name);
                }
            }
        }

        private void RaisePropertyChangedIfEnabled(string propertyName)
        {
            if (this.PropertyChangedEnabled)
            {
                // Copying the delegate before the null check stops a handler removed on another
                // thread from turning the call into a null invocation.
                var handler = this.PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            else if (this.Scopes != null)
            {
                // While disabled, names go to the innermost scope, with null stored as ResetKey.
                // Peek requires at least one pushed scope, and when no stack exists the
                // notification is simply dropped.
                this.Scopes.Peek().Changed.Add(propertyName ?? ResetKey);
            }
        }

        #endregion

        #region Scopes

        public Stack<PropertyChangedScope> Scopes;

        public PropertyChangedScope PropertyChangedScope(bool? notifyAfterLast = null,
            bool notifyAlwaysReset = false)
        {
            if (this.Scopes == null)
            {
                this.Scopes = new Stack<PropertyChangedScope>();
            }
            var scope = new PropertyChangedScope(this, notifyAfterLast, notifyAlwaysReset);
            this.Scopes.Push(scope);
            return scope;
        }

        public static bool IsReset(string propertyName)
        {
            return string.IsNullOrEmpty(propertyName);
        }

        protected static bool IsReset(string[] propertyNames)
        {
            return propertyNames == null || propertyNames.Length == 0 || IsReset(propertyNames[0]);
        }

        #endregion

        #region PropertyChangedEnabled

        public bool PropertyChangedEnabled = true;

        #endregion
    }
} //End of Namespace
