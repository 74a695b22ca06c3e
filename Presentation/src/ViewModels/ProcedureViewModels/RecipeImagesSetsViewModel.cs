/*
 * Keeps two bindable lists, one of teaching samples and one of fields, for picking an image sample
 * and a field. Setting Samples or Fields replaces the matching view with a newly built collection,
 * so a bound list sees one whole-collection swap rather than item edits. Fields views built here
 * start with a placeholder "[None]" entry, and SelectedField reports null when that entry is
 * chosen, so callers only ever see a real field or nothing.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DravoNia.Imaging.Interfaces;
using ValbeVio.Presentation.Support;
using ValbeVio.Presentation.Interfaces;

namespace ValbeVio.Presentation.ViewModels.ProcedureViewModels
{
	public class RecipeImagesSetsViewModel : DravoNia.Utility.ViewModelBase, IRecipeImagesViewModel
	{
		/// <summary>
		/// Placeholder listed first in FieldsView; SelectedField compares against this one instance
		/// by reference.
		/// </summary>
		private SupportField NoneField;

		public RecipeImagesSetsViewModel()
		{
			initCollections();
		}

		/// <summary>
		/// Fills the views directly instead of going through Samples and Fields, so those list
		/// properties stay null until assigned; the given fields follow the placeholder.
		/// </summary>
		public RecipeImagesSetsViewModel(List<ISoftFittingTeachingSample> initialSamples, List<IField> initialFields)
		{
			initCollections();
			initialFields.ForEach(item => FieldsView.Add(item));
			initialSamples.ForEach(item => SamplesView.Add(item));
		}

		/// <summary>
		/// Must run before anything is added, since both constructors append to the collections it
		/// creates.
		/// </summary>
		private void initCollections()
		{
			FieldsView = new ObservableCollection<IField>();
			SamplesView = new ObservableCollection<ISoftFittingTeachingSample>();
			NoneField = new SupportField() { Name = "[None]" };
			FieldsView.Add(NoneField);
		}

		#region IRecipeImagesViewModel Members

		private List<ISoftFittingTeachingSample> samples;
		public List<ISoftFittingTeachingSample> Samples
		{
			get { return samples; }
			set
			{
				samples = value;
				updateSampleCollection();
				OnPropertyChanged("Samples");
			}
		}

		private ObservableCollection<ISoftFittingTeachingSample> samplesView;
		public ObservableCollection<ISoftFittingTeachingSample> SamplesView
		{
			get { return samplesView; }
			set
			{
				samplesView = value;
				OnPropertyChanged("SamplesView");
			}
		}

		private ISoftFittingTeachingSample selectedSample;
		public ISoftFittingTeachingSample SelectedSample
		{
			get { return selectedSample; }
			set
			{
				selectedSample = value;
				OnPropertyChanged("SelectedSample");
			}
		}

		private List<IField> fields;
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

		private ObservableCollection<IField> fieldsView;
		public ObservableCollection<IField> FieldsView
		{
			get { return fieldsView; }
			set
			{
				fieldsView = value;
				OnPropertyChanged("FieldsView");
			}
		}

		private IField selectedField;
		public IField SelectedField
		{
			get
			{
				// The UI may store the placeholder, but readers get null, meaning no field is
				// chosen.
				return selectedField != NoneField ? selectedField : null;
			}
			set
			{
				selectedField = value;
				OnPropertyChanged("SelectedField");
			}
		}

		#endregion

		/// <summary>
		/// Builds a new collection and assigns it, so bindings receive the SamplesView change
		/// notification rather than per-item events.
		/// </summary>
		private void updateSampleCollection()
		{
			ObservableCollection<ISoftFittingTeachingSample> updated = new ObservableCollection<ISoftFittingTeachingSample>();
			samples.ForEach(item => updated.Add(item));
			SamplesView = updated;
		}

		/// <summary>
		/// The placeholder is added first so it stays at index 0 after every rebuild.
		/// </summary>
		private void updateFieldCollection()
		{
			ObservableCollection<IField> updated = new ObservableCollection<IField>();
			updated.Add(NoneField);
			fields.ForEach(item => updated.Add(item));
			FieldsView = updated;
		}

	}
}
