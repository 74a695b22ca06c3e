/*
 * View model for one plate. It groups incoming fields into samples by their "sample id" tag and
 * builds a vessel view model that matches the vessel's concrete type. It subscribes to each
 * sample's PropertyChanged, so a change to a sample's IsSelected updates the selected list, and
 * the first selection sets the displayed sample. Samples and SelectedSamples are read-only
 * wrappers over private collections, so observers see changes but only this class makes them.
 * Setting FieldView pushes the new value to every sample.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;



using SVim = DravoNia.Imaging;
using SVUtil = DravoNia.Utility;
using SVUtilModel = DravoNia.Utility.Model;

using DravoNia.Imaging;
using ValbeVio.MainGUI.Model.BioCT;
using DravoNia.Modeling;


namespace ValbeVio.MainGUI.ViewModels.BioCT
{
    public class PlateViewModel : SVUtil.ViewModelBase
    {
        public const string FieldViewKey = "FieldView";
		public const string VesselKey = "Vessel";
        public const string DisplayedSampleKey = "DisplayedSample";
        public const string IsSelectedKey = "IsSelected";

		private ObservableCollection<BioSampleViewModel> samples;
        /// <summary>
        /// Created once in initSamples, so each wrapper always reflects its backing collection.
        /// </summary>
        private ReadOnlyObservableCollection<BioSampleViewModel> readonlySamples;

		private ObservableCollection<BioSampleViewModel> selected;
        private ReadOnlyObservableCollection<BioSampleViewModel> readonlySelectedSamples;

        private FieldViewerViewModel fieldView;
        private VesselViewModelBase vessel;
        private BioSampleViewModel displayedSample;
        private bool isSelected;


        public ReadOnlyObservableCollection<BioSampleViewModel> Samples 
        { 
            get 
            {
                return readonlySamples;
            }
        }
        public ReadOnlyObservableCollection<BioSampleViewModel> SelectedSamples 
        { 
            get { return readonlySelectedSamples; }
        }
        public FieldViewerViewModel FieldView{ 
            get{ return fieldView; }
            set
            {
                // Assigning the same value sends no notification and does not touch the samples.
                if(this.fieldView != value)
                {
                    fieldView = value;
                    foreach (var samp in this.Samples)
                    {
                        samp.FieldView = fieldView;
                    }
					this.OnPropertyChanged(FieldViewKey);
                }
            }
        }
        public VesselViewModelBase Vessel
        {
            get{ return vessel; }
            set{ 
				if(this.vessel != value)
				{
					this.vessel = value; 
					this.OnPropertyChanged(VesselKey);
				}
			}
        }
        public BioSampleViewModel DisplayedSample {
			get { return displayedSample; }
			set {
				if (this.displayedSample != value) {
					// Before switching, the previously displayed sample's selected field is
					// deselected, so it does not stay highlighted.
					if (this.displayedSample != null && this.displayedSample.SelectedField != null) {
						this.displayedSample.SelectedField.IsSelected = false;
					}
					this.displayedSample = value;
					this.OnPropertyChanged(DisplayedSampleKey);
				}
			}
		}
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    // When the plate becomes selected, has samples and none of them is selected,
                    // the first sample is selected and shown.
                    if (IsSelected && Samples.Count > 0 && SelectedSamples.Count <= 0)
                    {
                        this.Samples[0].IsSelected = true;
                        DisplayedSample = Samples[0];
                    }
                    this.OnPropertyChanged(IsSelectedKey);
                }
            }
        }
        public string HeaderSampleID
        {
            get;
            private set;
        }


        public PlateViewModel(string id, IEnumerable<Field> sampleFields, Vessel vessel)
        {
            this.HeaderSampleID = id;
            this.initSamples(sampleFields, vessel);
            // Built after the samples exist, and receives this plate as its second argument.
            this.Vessel = getVesselVM(vessel);
        }


        private void initSamples(IEnumerable<Field> sampleFields, Vessel vessel)
        {
            this.samples = new ObservableCollection<BioSampleViewModel>();
			this.selected = new ObservableCollection<BioSampleViewModel>();
			this.readonlySamples = new ReadOnlyObservableCollection<BioSampleViewModel>(samples);
			this.readonlySelectedSamples = new ReadOnlyObservableCollection<BioSampleViewModel>(selected);
            // Fields sharing a sample id form one sample; for example, ids "A1", "A1", "B2" yield
            // two samples, with A1 holding two fields.
            Dictionary<string, List<Field>> pointdata = new Dictionary<string, List<Field>>();
            string name;
            foreach (Field sampleField in sampleFields)
            {
                name = TagUtil.GetStringTag(sampleField, "sample id");
                if (!pointdata.ContainsKey(name))
                {
                    pointdata[name] = new List<Field>();
                }
                pointdata[name].Add(sampleField);
            }
            Field first;
            string sampn, samppos;
            BioSampleViewModel newsample;
            foreach (KeyValuePair<string, List<Field>> pair in pointdata)
            {
                // Each group holds at least one field, so First() cannot fail; the name and
                // position come only from that first field.
                first = pair.Value.First();

                sampn = TagUtil.GetStringTag(first, "sample name");
                samppos = TagUtil.GetStringTag(first, "sample position");
                newsample = new BioSampleViewModel(sampn, pair.Key, samppos, vessel.ContainerWidth, pair.Value, vessel);
                // FieldView is not assigned here; the FieldView setter pushes it to these samples
                // later.
                newsample.PropertyChanged += new PropertyChangedEventHandler(samplePropertyChanged);
                samples.Add(newsample);
            }
        }
		private VesselViewModelBase getVesselVM (Vessel vessel)
        {
			if (vessel is WellPlateVessel)
            {
				return new WellPlateVesselViewModel(vessel as WellPlateVessel, this);
			} else if (vessel is DishVessel) {
				return new DishVesselViewModel (vessel as DishVessel,this);
			} else if( vessel is DefaultVessel){
                return new DefaultVesselViewModel(vessel as DefaultVessel, this);
            }
			// Any other vessel type produces a null Vessel.
			return null;
        }
        private void AddSample(BioSampleViewModel add)
        {
            add.FieldView = this.fieldView;
            add.PropertyChanged += new PropertyChangedEventHandler(samplePropertyChanged);
            this.samples.Add(add);
        }
        private void samplePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            BioSampleViewModel sampVM = sender as BioSampleViewModel;
            if (sampVM == null)
                return;

			switch (e.PropertyName)
            {
                case IsSelectedKey:
					// Every selection adds the sample to the selected list, and every deselection
					// removes it. Only the first selection made while nothing is displayed becomes
					// the displayed sample.
					if (sampVM.IsSelected)
                    {
						if (this.DisplayedSample == null)
                        {
							this.DisplayedSample = sampVM;
						}
						this.selected.Add (sampVM);
					} else {
						this.selected.Remove (sampVM);
					}
					break;
			}
        }
    }
}
