/*
 * Keeps a teaching image together with region sets keyed by an integer index, and carries the
 * image through binary serialization by hand. The image field is left out of the serialized graph.
 * The serialization callbacks therefore turn it into a byte array before writing, drop that array
 * after writing, and rebuild the image from it after reading. The copy constructor deep-copies
 * each region set and clones the image, so the copy and the source can be edited independently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ValbeVio.MainGUI.Examination;
using ValbeVio.MainGUI.Examination.Thresholding;
using ValbeVio.MainGUI.Modules;
using ValbeVio.SVRecognition.PreProcessing;
using DravoNia.Imaging;
using DravoNia.Recipe;

namespace ValbeVio.SVRecognition.PixelClassifier
{
	/// <summary>
	/// A class that contains a set of regions and an example image to learn from.
	/// </summary>
	[Serializable]
	public class PixelClassifierTeachingSample
	{
		private const Int32 VERSION_NUMBER = 0;
		private Int32 serializedVersion;

		private Dictionary<Int32, PixelClassifierRegionSet> sets;
		[NonSerialized]
		private DravoNia.Imaging.Field teachingImage;
		private byte[] serializedImage;

		#region Properties
		public PixelClassifierRegionSet[] Sets
		{
			get
			{
				// Builds a new array on every read, in the dictionary's enumeration order rather
				// than sorted by index key.
				return sets.Values.ToArray();
			}
		}

		public DravoNia.Imaging.Field TeachingImage
		{
			get
			{
				return teachingImage;
			}
			set
			{
				teachingImage = value;
			}
		}
		#endregion

		public PixelClassifierTeachingSample(DravoNia.Imaging.Field teachingImg)
		{
			TeachingImage = teachingImg;
			sets = new Dictionary<Int32, PixelClassifierRegionSet>();
		}

		public PixelClassifierTeachingSample(PixelClassifierTeachingSample copy)
		{
			sets = new Dictionary<Int32, PixelClassifierRegionSet>();
			foreach (var pair in copy.sets)
			{
				sets.Add(pair.Key, new PixelClassifierRegionSet(pair.Value));
			}
			teachingImage = copy.teachingImage != null ? copy.teachingImage.Clone() : null;
		}

		public void AddSet(PixelClassifierRegionSet set, Int32 index)
		{
			// Dictionary.Add throws if the index is already taken, so each index maps to exactly
			// one set.
			sets.Add(index, set);
		}

		public PixelClassifierRegionSet GetSet(Int32 index)
		{
			// Throws KeyNotFoundException for an index that was never added or has been removed.
			return sets[index];
		}

		public void RemoveSet(Int32 index)
		{
			// Removing an index that is not present does nothing and raises no error.
			sets.Remove(index);
		}

		#region Serialization methods
		[OnSerializing]
		void OnSerializing(StreamingContext context)
		{
			serializedVersion = VERSION_NUMBER;
            // A null image produces no bytes, and a failed conversion aborts the whole
            // serialization.
            if (teachingImage != null && !ValbeVio.MainGUI.Modules.CoreModule.SerializeFov(teachingImage, out this.serializedImage))
			{
				throw new Exception("Unable to serialize teaching image");
			}
		}

		[OnSerialized]
		void OnSerialized(StreamingContext context)
		{
			// Releases the byte copy once it has been written, so it is not kept in memory
			// alongside the live image.
			serializedImage = null;
		}

		[OnDeserialized]
		void OnDeserialized(StreamingContext context)
		{
			// An absent byte array leaves teachingImage null, which matches a sample that was
			// serialized without an image.
			if (serializedImage != null)
			{
				if (!ValbeVio.MainGUI.Modules.CoreModule.DeserializeFov(serializedImage, out teachingImage))
				{
					throw new Exception("Unable to deserialize teaching image");
				}
				serializedImage = null;
			}
		}
		#endregion
	}
}
