using System;
using System.Collections.Generic;
using DravoNia.Imaging.Objects;

namespace ValbeVio.SVRecognition.PixelClassifier
{
	/// <summary>
	/// The teaching regions of one pixel class in a teaching sample.
	/// </summary>
	[Serializable]
	public class PixelClassifierRegionSet
	{
		private List<TeachingRegion> regions = new List<TeachingRegion>();

		public TeachingRegion[] Regions
		{
			get { return regions.ToArray(); }
		}

		public PixelClassifierRegionSet()
		{
		}

		/// <summary>
		/// Deep copy: every region is cloned.
		/// </summary>
		public PixelClassifierRegionSet(PixelClassifierRegionSet copy)
		{
			foreach (TeachingRegion region in copy.regions)
			{
				regions.Add((TeachingRegion)region.Clone());
			}
		}

		/// <summary>
		/// A region already in the set is ignored.
		/// </summary>
		public void Add(TeachingRegion region)
		{
			if (!regions.Contains(region))
			{
				regions.Add(region);
			}
		}

		public void Remove(TeachingRegion region)
		{
			regions.Remove(region);
		}
	}
}
