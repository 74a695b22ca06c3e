using System.Collections.Generic;
using System.Linq;
using ValbeVio.SVRecognition.PixelClassifier;
using DravoNia.Utility;

namespace ValbeVio.SVRecognition.Wizards.PixelClassifier
{
	/// <summary>
	/// Wraps a pixel-classifier teaching sample with one view model per region set, keyed by the
	/// class (want type) index; the sample's sets are taken in order as classes 0, 1, ...
	/// </summary>
	public class PixelClassifierTeachingSampleViewModel : ViewModelBase
	{
		private PixelClassifierTeachingSample teachingSample;
		private SortedDictionary<int, PixelClassifierRegionSetViewModel> sets = new SortedDictionary<int, PixelClassifierRegionSetViewModel>();

		public PixelClassifierTeachingSampleViewModel(PixelClassifierTeachingSample sample)
		{
			teachingSample = sample;
			PixelClassifierRegionSet[] sampleSets = sample.Sets;
			for (int i = 0; i < sampleSets.Length; i++)
			{
				sets[i] = new PixelClassifierRegionSetViewModel(sampleSets[i]);
			}
		}

		public PixelClassifierTeachingSample TeachingSample
		{
			get { return teachingSample; }
		}

		public PixelClassifierRegionSetViewModel[] Sets
		{
			get { return sets.Values.ToArray(); }
		}

		/// <summary>
		/// Returns null when the sample has no set for that class.
		/// </summary>
		public PixelClassifierRegionSetViewModel GetRegionSet(int wantType)
		{
			PixelClassifierRegionSetViewModel set;
			return sets.TryGetValue(wantType, out set) ? set : null;
		}

		public void AddRegionSet(PixelClassifierRegionSetViewModel set, int wantType)
		{
			sets[wantType] = set;
			OnPropertyChanged("Sets");
		}
	}
}
