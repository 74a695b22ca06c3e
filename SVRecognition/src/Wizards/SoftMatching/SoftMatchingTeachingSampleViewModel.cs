/*
 * Wraps a soft-matching teaching sample and exposes its region sets as an observable collection of
 * view models. The constructor builds one view model per model set, in the sample's order. If the
 * sample has none, it creates an empty set and adds it to both the collection and the sample, so
 * at least one set exists after construction. AddRegionSet and RemoveRegionSet change only the
 * view-model collection; they do not touch the sample's own sets.
 */
using ValbeVio.SVRecognition.DataModels;
using DravoNia.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ValbeVio.SVRecognition.Wizards.SoftMatching
{
    public class SoftMatchingTeachingSampleViewModel : ViewModelBase
    {
        private SoftMatchingTeachingSample teachingSample;
        private ObservableCollection<SoftMatchingRegionSetViewModel> sets;
        public SoftMatchingTeachingSampleViewModel(SoftMatchingTeachingSample sample)
        {
            teachingSample = sample;
            sets = new ObservableCollection<SoftMatchingRegionSetViewModel>();
            foreach (SoftMatchingRegionSet set in teachingSample.Sets)
            {
                SoftMatchingRegionSetViewModel vm = new SoftMatchingRegionSetViewModel(set);
                sets.Add(vm);
            }
            // Example: a sample with zero sets leaves the constructor with one new empty set, also
            // stored in the sample through AddSet.
            if (sets.Count == 0)
            {
                SoftMatchingRegionSet set = new SoftMatchingRegionSet();
                sets.Add(new SoftMatchingRegionSetViewModel(set));
                teachingSample.AddSet(set);
            }
        }
        public SoftMatchingTeachingSample TeachingSample 
        {
            get { return teachingSample; }
            set { if (teachingSample != value) { teachingSample = value; OnPropertyChanged("TeachingSample"); } }
        }
        public ObservableCollection<SoftMatchingRegionSetViewModel> Sets
        {
            get { return sets; }
            set { if (sets != value) { sets = value; OnPropertyChanged("Sets"); } }
        }
        public void AddRegionSet(SoftMatchingRegionSetViewModel setToAdd)
        {
            // A set that is already present is ignored, so the collection holds no duplicates
            // added through this method.
            if (!sets.Contains(setToAdd))
            {
                sets.Add(setToAdd);
                // Raised in addition to the collection's own change notification, so bindings to
                // the Sets property itself also refresh.
                OnPropertyChanged("Sets");
            }
        }
        public void RemoveRegionSet(SoftMatchingRegionSetViewModel setToRemove)
        {
            if (sets.Contains(setToRemove))
            {
                sets.Remove(setToRemove);
                OnPropertyChanged("Sets");
            }
        }
    }
}
