/*
 * Exposes one named entry of a Configurator for editing: its name, the runtime type of its current
 * value, and a Value that reads and writes straight through the configurator's indexer.
 */
using DravoNia.Utility;

namespace ValbeVio.MainGUI.ViewModels
{
    public class ConfiguratorSettingViewModel : ViewModelBase
    {
        Configurator source;
        private string settingName;
        private System.Type propertyType;

        public string SettingName
        {
            get => settingName;
            private set
            {
                if (settingName != value)
                {
                    settingName = value;
                    OnPropertyChanged(nameof(SettingName));
                }
            }
        }

        public System.Type PropertyType
        {
            get => propertyType;
            private set
            {
                if (propertyType != value)
                {
                    propertyType = value;
                    OnPropertyChanged(nameof(PropertyType));
                }
            }
        }

        public object Value
        {
            get => source[SettingName];
            set
            {
                // Comparison is on object references, so writing a newly boxed value equal to the
                // current one still stores it and raises the notification.
                if (source[SettingName] != value)
                {
                    source[SettingName] = value;
                    this.OnPropertyChanged(nameof(Value));
                }
            }
        }

        public ConfiguratorSettingViewModel(string setting, Configurator settingSource)
        {
            source = settingSource;
            settingName = setting;
            // The type is taken from the value present at construction, so source and settingName
            // must be assigned first; a null current value makes GetType throw.
            propertyType = Value.GetType();
        }
    }
}
