/*
 * Wraps a general settings configurator for data binding. The constructor keeps the configurator
 * and builds the Settings collection from its keys. Replacing Settings raises a change
 * notification only when a different collection instance is assigned.
 */
using System.Collections.ObjectModel;

using DravoNia.Utility;
using DravoNia.Imaging.Utility;

namespace ValbeVio.MainGUI.ViewModels
{
    /// <summary>
    /// Exposes one ConfiguratorSettingViewModel per key of the configurator, in the order the keys
    /// come back.
    /// </summary>
    public class GeneralSettingsConfiguratorViewModel : ViewModelBase
    {
        //fields
        private ValbeVio.MainGUI.Settings.GeneralConfigurator model;
        private ObservableCollection<ConfiguratorSettingViewModel> settings;

        //properties
        public ObservableCollection<ConfiguratorSettingViewModel> Settings
        {
            get { return settings; }
            set
            {
                // This is a reference comparison, so assigning the same collection again raises no
                // notification. The constructor's first assignment passes through here and
                // notifies once.
                if (settings != value)
                {
                    settings = value;
                    OnPropertyChanged("Settings");
                }
            }
        }

        public GeneralSettingsConfiguratorViewModel(ValbeVio.MainGUI.Settings.GeneralConfigurator dataModel)
        {
            model = dataModel;
            Settings = this.initSettings(model);
        }

        /// <summary>
        /// An empty key set gives an empty collection, not null.
        /// </summary>
        private ObservableCollection<ConfiguratorSettingViewModel> initSettings(ValbeVio.MainGUI.Settings.GeneralConfigurator source)
        {
            ObservableCollection<ConfiguratorSettingViewModel> vm;
            vm = new ObservableCollection<ConfiguratorSettingViewModel>();
            ConfiguratorSettingViewModel model;

            foreach (string key in source.Keys)
            {
                // Each item receives its key together with the same configurator object, so all
                // items are built against one shared source.
                model = new ConfiguratorSettingViewModel(key, source);
                vm.Add(model);
            }

            return vm;
        }
    }
}
