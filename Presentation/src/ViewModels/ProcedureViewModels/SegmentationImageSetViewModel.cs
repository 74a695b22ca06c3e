/*
 * Backs a view listing learning samples and fields. Each of the two lists has an observable copy
 * for binding; assigning Samples or Fields builds a new copy and assigns it to SamplesView or
 * FieldsView, so both property changes are raised. The fields copy always starts with a shared
 * "[None]" placeholder, and SelectedField reports that placeholder as null.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DravoNia.Utility;
using DravoNia.Imaging.Interfaces;
using ValbeVio.Presentation.Support;
using ValbeVio.Presentation.Interfaces;

namespace ValbeVio.Presentation.ViewModels.ProcedureViewModels
{
    /// <summary>
    /// Represents a single procedure that contains images and fields
    /// </summary>
    public class SegmentationImageSetViewModel : ViewModelBase, ISegmentationImagesViewModel
    {
        #region Private Fields

        /// <summary>
        /// One instance is reused by every rebuild, since SelectedField detects the placeholder by
        /// reference.
        /// </summary>
        SupportField NoneField;

        List<ISoftMatchingLearnDataSample> samples;
        ObservableCollection<ISoftMatchingLearnDataSample> samplesView;
        ISoftMatchingLearnDataSample selectedSample;

        List<IField> fields;
        ObservableCollection<IField> fieldsView;
        IField selectedField;

        #endregion Private Fields


        #region Constructors

        /// <summary>
        /// The views then hold only the placeholder, and Samples and Fields stay null until
        /// assigned.
        /// </summary>
        public SegmentationImageSetViewModel() { initCollections(); }


        /// <summary>
        /// Creates a new <see cref="SegmentationImageSetViewModel"/>.
        /// </summary>
        /// <param name="initialSamples">The samples to show.</param>
        /// <param name="initialFields">The fields to offer besides the empty choice.</param>
        public SegmentationImageSetViewModel(List<ISoftMatchingLearnDataSample> initialSamples, List<IField> initialFields)
        {
            // Must run first so the views exist and the placeholder sits at index 0 before the
            // given fields; the lists themselves are not stored, so Samples and Fields stay null,
            // and null arguments throw.
            initCollections();
            initialFields.ForEach((item) => { FieldsView.Add(item); });

            initialSamples.ForEach((item) => { SamplesView.Add(item); });
        }

        /// <summary>
        /// Initializes collections and objects used for functionality of this object.
        /// </summary>
        private void initCollections()
        {
            FieldsView = new ObservableCollection<IField>();
            SamplesView = new ObservableCollection<ISoftMatchingLearnDataSample>();

            NoneField = new SupportField() { Name = "[None]" };
            FieldsView.Add(NoneField);
        }

        #endregion Constructors


        #region Properties

        #region ISegmentationImagesViewModel Members

        public List<ISoftMatchingLearnDataSample> Samples
        {
            get { return samples; }
            set
            {
                // The value must not be null, since the rebuild enumerates it; the view is
                // replaced before Samples is raised.
                samples = value;
                updateSampleCollection();
                OnPropertyChanged("Samples");
            }
        }

        public ObservableCollection<ISoftMatchingLearnDataSample> SamplesView
        {
            get { return samplesView; }
            set
            {
                samplesView = value;
                OnPropertyChanged("SamplesView");
            }
        }

        public ISoftMatchingLearnDataSample SelectedSample
        {
            get { return selectedSample; }
            set
            {
                selectedSample = value;
                OnPropertyChanged("SelectedSample");
            }
        }

        public List<IField> Fields
        {
            get { return fields; }
            set
            {
                fields = value;
                updateFieldCollection();
                OnPropertyChanged("Fields");
            }
        }

        public ObservableCollection<IField> FieldsView
        {
            get { return fieldsView; }
            set
            {
                fieldsView = value;
                OnPropertyChanged("FieldsView");
            }
        }

        /// <summary>
        /// Selecting the placeholder stores it, keeping the view's selection on it, while the
        /// getter returns null.
        /// </summary>
        public IField SelectedField
        {
            get { return selectedField != NoneField ? selectedField : null; }
            set
            {
                selectedField = value;
                OnPropertyChanged("SelectedField");
            }
        }

        #endregion ISegmentationImagesViewModel Members

        #endregion Properties

        /// <summary>
        /// A fresh collection replaces the old one instead of being cleared, so bound controls pick
        /// it up through the SamplesView notification.
        /// </summary>
        private void updateSampleCollection()
        {
            ObservableCollection<ISoftMatchingLearnDataSample> updated =
                new ObservableCollection<ISoftMatchingLearnDataSample>();

            samples.ForEach((item) => { updated.Add(item); });

            SamplesView = updated;
        }

        /// <summary>
        /// For two fields the new view holds three items: the placeholder, then both fields in
        /// order.
        /// </summary>
        private void updateFieldCollection()
        {
            ObservableCollection<IField> updated = new ObservableCollection<IField>();
            updated.Add(NoneField);

            fields.ForEach((item) => { updated.Add(item); });
            FieldsView = updated;
        }
    }
}
