/*
 * Pairs a soft matching region set with an observable list of per-region view models for binding.
 * The constructor builds one view model for each existing region, with a drawing made from the
 * region's points. AddRegion and RemoveRegion then change the list and the underlying set
 * together, so both hold the same regions.
 */
#region using directives
using System.Collections.ObjectModel;
using ValbeVio.MainGUI.Utility;
using ValbeVio.SVRecognition.DataModels;
using DravoNia.Utility;
#endregion

namespace ValbeVio.SVRecognition.Wizards.SoftMatching
{
    public class SoftMatchingRegionSetViewModel : ViewModelBase
    {
        #region Member Variables

        private SoftMatchingRegionSet regionSet;
        private ObservableCollection<SoftMatchingTeachingRegionViewModel> regions;

        #endregion

        #region Constructors

        public SoftMatchingRegionSetViewModel(SoftMatchingRegionSet set)
        {
            regionSet = set;
            regions = new ObservableCollection<SoftMatchingTeachingRegionViewModel>();

            foreach (var region in regionSet.Regions)
            {
                var regionView = new SoftMatchingTeachingRegionViewModel(region, new RegionDrawing(region.Points));
                regions.Add(regionView);
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Setting RegionSet raises only its own change notice and does not rebuild Regions from
        /// the new set.
        /// </summary>
        public SoftMatchingRegionSet RegionSet
        {
            get
            {
                return regionSet;
            }
            set
            {
                if (regionSet != value)
                {
                    regionSet = value;
                    OnPropertyChanged("RegionSet");
                }
            }
        }

        public ObservableCollection<SoftMatchingTeachingRegionViewModel> Regions
        {
            get
            {
                return regions;
            }
            set
            {
                if (regions != value)
                {
                    regions = value;
                    OnPropertyChanged("Regions");
                }
            }
        }

        #endregion

        #region Methods
        public void AddRegion(SoftMatchingTeachingRegionViewModel regionToAdd)
        {
            // A view model already in the list is ignored, so the model set never gets the same
            // region twice through this method.
            if (!regions.Contains(regionToAdd))
            {
                regions.Add(regionToAdd);
                regionSet.Add(regionToAdd.Region);
                OnPropertyChanged("Regions");
            }
        }

        public void RemoveRegion(SoftMatchingTeachingRegionViewModel regionToRemove)
        {
            // A region that is not in the list is ignored; otherwise the view model and its model
            // region are removed together.
            if (regions.Contains(regionToRemove))
            {
                regions.Remove(regionToRemove);
                regionSet.Remove(regionToRemove.Region);
                OnPropertyChanged("Regions");
            }
        }
        #endregion
    }
}
