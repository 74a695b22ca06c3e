/*
 * Wraps one pixel-classifier feature type as a list box entry that shows the feature type's name
 * as its text and reports selection changes to data binding through PropertyChanged.
 */
using System.ComponentModel;
using DRAREMEX;
using PixelClassifierWrapper = DRAREMEX.PixelClassifierWrapper;

namespace ValbeVio.SVRecognition.Wizards
{
    public class FeatureListBoxItem : INotifyPropertyChanged
    {
        private bool isSelected;
        public PixelClassifierWrapper.FeatureTypes FeatureType;

        public bool IsSelected
        {
            get { return isSelected; }
            // Raises PropertyChanged on every assignment, even when the new value equals the old
            // one.
            set { isSelected = value;
            NotifyPropertyChanged("IsSelected");}
        }

        /// <summary>
        /// FeatureType keeps the enum's default value until it is assigned.
        /// </summary>
        public FeatureListBoxItem()
        {

        }

        public FeatureListBoxItem(PixelClassifierWrapper.FeatureTypes featureType)
        {
            FeatureType = featureType;
        }

        public override string ToString()
        {
            return FeatureType.ToString();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion
    }
}
