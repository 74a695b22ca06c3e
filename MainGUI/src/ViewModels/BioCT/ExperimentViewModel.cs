/*
 * Holds one experiment's identity, stage mode, source field list and plates for binding, and
 * raises change notifications when these properties change. Plates are added and removed through
 * its methods and exposed as a read-only view of the same collection, so bound views follow
 * changes. Watching each added plate's IsSelected keeps SelectedPlate on the plate most recently
 * selected and unselects the previous one.
 */
using System.Collections.Generic;
using System.ComponentModel;
using DravoNia.Imaging;
using DravoNia.Utility;
using System.Collections.ObjectModel;

namespace ValbeVio.MainGUI.ViewModels.BioCT
{
    public class ExperimentViewModel : ViewModelBase
    {
        public const string StageModeKey = "StageMode";
        public const string SelectedPlateKey = "SelectedPlate";
        public const string IDKey = "ID";
        public const string NameKey = "Name";

        private string stageMode;
        private ObservableCollection<PlateViewModel> plates;
        private ReadOnlyObservableCollection<PlateViewModel> readonlyPlates;
        private PlateViewModel selectedPlate;
        private string name;
        /// <summary>
        /// The constructor replaces this through the ID setter, which raises a change only when the
        /// given id differs.
        /// </summary>
        private string id = "-no id-";

        public FieldList SourceList { get; private set; }

        public ReadOnlyObservableCollection<PlateViewModel> Plates
        {
            get { return readonlyPlates; }
        }

        public PlateViewModel SelectedPlate
        {
            get { return selectedPlate; }
            set
            {
                if (selectedPlate != value)
                {
                    selectedPlate = value;
                    OnPropertyChanged(SelectedPlateKey);
                }
            }
        }

        public string ID
        {
            get { return id; }
            private set
            {
                if (id != value)
                {
                    id = value;
                    OnPropertyChanged(IDKey);
                }
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged(NameKey);
                }
            }
        }

        public string StageMode
        {
            get { return stageMode; }
            private set
            {
                if (stageMode != value)
                {
                    stageMode = value;
                    OnPropertyChanged(StageModeKey);
                }
            }
        }

        public ExperimentViewModel(string id, string name, string stageMode, FieldList source)
        {
            ID = id;
            Name = name;
            SourceList = source;
            StageMode = stageMode;
            plates = new ObservableCollection<PlateViewModel>();
            // The read-only wrapper reflects later additions and removals of the inner collection
            // and cannot itself be modified.
            readonlyPlates = new ReadOnlyObservableCollection<PlateViewModel>(plates);
        }

        public void AddPlate(PlateViewModel add)
        {
            plates.Add(add);
            // Subscribing here is what lets a plate's own selection update SelectedPlate.
            add.PropertyChanged += add_PropertyChanged;
        }

        public void RemovePlate(PlateViewModel remove)
        {
            plates.Remove(remove);
        }

        private void add_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var plate = sender as PlateViewModel;
            switch (e.PropertyName)
            {
                case PlateViewModel.IsSelectedKey:
                    // Unselecting the previous plate raises its own IsSelected change, which this
                    // handler ignores because that plate is no longer selected. A plate becoming
                    // unselected leaves SelectedPlate as it is.
                    if (plate.IsSelected && plate != SelectedPlate)
                    {
                        if (SelectedPlate != null)
                            SelectedPlate.IsSelected = false;

                        SelectedPlate = plate;
                    }
                    break;
            }
        }
    }
}
