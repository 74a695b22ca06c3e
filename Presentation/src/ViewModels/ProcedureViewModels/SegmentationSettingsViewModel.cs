/*
 * A view model for a single segmentation threshold. The threshold starts at 0 and raises a change
 * notification on every assignment, even when the value is unchanged.
 */
using DravoNia.Utility;

namespace ValbeVio.Presentation.ViewModels.ProcedureViewModels
{
    public class SegmentationSettingsViewModel : ViewModelBase
    {
        public SegmentationSettingsViewModel()
        {
            Threshold = 0;
        }

        private double threshold;
        public double Threshold
        {
            get { return threshold; }
            set { threshold = value; OnPropertyChanged("Threshold"); }
        }
    }
}
