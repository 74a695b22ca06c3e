/*
 * Holds partition settings, a minimum and maximum cell size and a threshold, plus a title, raising
 * a change notification on each set so bound views refresh.
 */
namespace ValbeVio.Presentation.ViewModels.ProcedureViewModels
{
    using ValbeVio.Presentation.Interfaces;
    using DravoNia.Utility;

    public class PartitionSettingsViewModel : ViewModelBase, IPartitionSettingsViewModel, IMainWindowViewModel
    {
        /// <summary>
        /// Backing field for Threshold property
        /// </summary>
        private double threshold;

        /// <summary>
        /// Backing field for CellSizeMin property
        /// </summary>
        private int cellSizeMin;

        /// <summary>
        /// Backing field for CellSizeMax property
        /// </summary>
        private int cellSizeMax;

        /// <summary>
        /// Backing field for Title property.
        /// </summary>
        private string title;

        /// <summary>
        /// The constructor assigns through the properties, so each value raises its change event;
        /// Title stays null until set.
        /// </summary>
        public PartitionSettingsViewModel(int cellMin, int cellMax, double thresh)
        {
            this.CellSizeMin = cellMin;
            this.CellSizeMax = cellMax;
            this.Threshold = thresh;
        }

        public double Threshold
        {
            get
            {
                return this.threshold;
            }

            // The setters notify even when the new value equals the old one.
            set
            {
                this.threshold = value;
                // The string passed must match the property name, since bindings listen for that
                // exact name.
                this.OnPropertyChanged("Threshold");
            }
        }

        public int CellSizeMin
        {
            get
            {
                return this.cellSizeMin;
            }

            set
            {
                // CellSizeMin and CellSizeMax are stored independently, so setting one never
                // changes the other.
                this.cellSizeMin = value;
                this.OnPropertyChanged("CellSizeMin");
            }
        }

        public int CellSizeMax
        {
            get
            {
                return this.cellSizeMax;
            }

            set
            {
                this.cellSizeMax = value;
                this.OnPropertyChanged("CellSizeMax");
            }
        }

        public string Title
        {
            get
            {
                return this.title;
            }

            set
            {
                this.title = value;
                this.OnPropertyChanged("Title");
            }
        }
    }
}
