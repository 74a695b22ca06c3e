/*
 * Wraps a pixel-classifier region set for binding. The constructor builds one region view model
 * per teaching region, each paired with a drawing that is a polygon when the region is closed and
 * a line otherwise. AddRegion and RemoveRegion then change the view-model collection and the
 * underlying set together, so both keep holding the same regions, and raise a change notice for
 * Regions.
 */
using System.Collections.ObjectModel;
using ValbeVio.MainGUI.Utility;
using ValbeVio.SVRecognition.DataModels;
using ValbeVio.SVRecognition.PixelClassifier;
using DravoNia.Imaging;
using DravoNia.Imaging.Objects;
using DravoNia.Utility;

namespace ValbeVio.SVRecognition.Wizards.PixelClassifier
{
	public class PixelClassifierRegionSetViewModel : DravoNia.Utility.ViewModelBase
	{
		private PixelClassifierRegionSet regionSet;

        private  ObservableCollection<PixelClassifierRegionViewModel> regions;

        public PixelClassifierRegionSetViewModel(PixelClassifierRegionSet set)
        {
			regionSet = set;
            regions = new ObservableCollection<PixelClassifierRegionViewModel>();
			foreach (TeachingRegion region in regionSet.Regions)
			{
				PixelClassifierRegionViewModel regionViewModel = new PixelClassifierRegionViewModel(region, new MainGUI.Utility.RegionDrawing(region.IsClosed ? MainGUI.Utility.RegionType.Polygon : MainGUI.Utility.RegionType.Line, region.Points));
                
				regions.Add(regionViewModel);
			}
        }

        public PixelClassifierRegionSet RegionSet
        {
            get { return regionSet; }
            // Only the reference changes here; Regions still holds the view models that were built
            // from the earlier set.
            set
            {
                if (regionSet != value)
                {
                    regionSet = value;
                    OnPropertyChanged("RegionSet");
                }
            }
        }

        public ObservableCollection<PixelClassifierRegionViewModel> Regions
        {
            get { return regions; }
            set
            {
                if (regions != value)
                {
                    regions = value;
                    OnPropertyChanged("Regions");
                }
            }
        }

        public void AddRegion(PixelClassifierRegionViewModel regionToAdd)
        {
            // A view model that is already listed is skipped, so neither the collection nor the
            // set gets it twice.
            if (!regions.Contains(regionToAdd))
            {
                this.regions.Add(regionToAdd);
                this.regionSet.Add(regionToAdd.Region);
                OnPropertyChanged("Regions");
            }
        }

        public void RemoveRegion(PixelClassifierRegionViewModel regionToRemove)
        {
            // A view model that is not listed is ignored, and the set is left untouched as well.
            if (regions.Contains(regionToRemove))
            {
                this.regions.Remove(regionToRemove);
                this.regionSet.Remove(regionToRemove.Region);
                OnPropertyChanged("Regions");
            }
        }
    }
}
