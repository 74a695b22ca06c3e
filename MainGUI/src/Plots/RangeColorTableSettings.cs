/*
 * Holds an on/off flag and a range color table for a plot, raising a change notification when
 * either is replaced. It also re-raises a notification of its own whenever the current table
 * reports a change. The Table setter moves the listener from the old table to the new one before
 * storing it, so only the current table is observed.
 */
namespace ValbeVio.MainGUI.Plots
{
    using System.ComponentModel;

    using ValbeVio.Presentation.Support;

    using DravoNia.Utility;

    public class RangeColorTableSettings : ViewModelBase
    {
        public const string EnabledKey = "Enabled";
        public const string TableKey = "Table";

        private bool enabled;
        private RangeColorTable table;
        
        public bool Enabled
        {
            get { return this.enabled; }
            set
            {
                if (value != this.enabled)
                {
                    this.enabled = value;
                    this.OnPropertyChanged(EnabledKey);
                }
            }
        }

        public RangeColorTable Table 
        {
            get { return this.table; }
            set
            {
                if (value != this.table)
                {
                    this.SwitchListeners(this.table, value);
                    this.table = value;
                    this.OnPropertyChanged(TableKey);
                }
            }
        }

        /// <summary>
        /// Unsubscribing from newTable before subscribing leaves exactly one handler attached, even
        /// if that table was already being observed.
        /// </summary>
        private void SwitchListeners(RangeColorTable oldTable, RangeColorTable newTable)
        {
            if (oldTable != null)
            {
                oldTable.PropertyChanged -= this.HandleTablePropertyChanged;
            }

            if (newTable != null)
            {
                newTable.PropertyChanged -= this.HandleTablePropertyChanged;
                newTable.PropertyChanged += this.HandleTablePropertyChanged;
            }
        }

        /// <summary>
        /// Forwards every change the table reports as a change notification of these settings.
        /// </summary>
        private void HandleTablePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnPropertyChanged();
        }
    }
}
