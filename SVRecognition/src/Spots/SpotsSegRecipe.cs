using System;
using System.Collections;
using System.Runtime.Serialization;

using DravoNia.Recipe;

using DravoNia.Modeling;

using ValbeVio.MainGUI;
using ValbeVio.MainGUI.Utility;
using ValbeVio.SVRecognition;
using ValbeVio.SVRecognition.SoftMatching;
using ValbeVio.SVRecognition.Recipes;

namespace ValbeVio.SVRecognition.Spots
{
	/// <summary>
	/// A class implementing <see cref="SVCell.SVRecognition.Recipes.ISegmentationRecipe"/>, used by recognition channels.
	/// </summary>
	[Serializable]
	public class SpotsSegRecipe : SpotSeg_m.SpotsLearnedDataWrapper, ISegmentationRecipe, IRevertible, ISoftMatchingSegRecipe, ISerializable
	{
		/// <summary>
		/// The parent recipe owning the owning recipe. Shouldn't be null.
		/// </summary>
		[NonSerialized]
		protected RecognitionChannelSubRecipe parentRecipe;
		/// <summary>
		/// The parent recipe owning the owning recipe. Can be null - recipe not attached properly yet.
		/// </summary>
		public RecognitionChannelSubRecipe ParentRecipe { get { return parentRecipe; } set { parentRecipe = value; } }

		public bool IsActive { get { return true; } }

		/// <summary>
		/// The list of learned images in the recipe
		/// </summary>
		[NonSerialized]
		protected ArrayList learnedImages = new ArrayList();
		/// <summary>
		/// Maps <see cref="SVCell.SVRecognition.SoftMatching.SoftMatchingLearnDataSample"/> to the learned image from which they are derived.
		/// </summary>
		[NonSerialized]
		protected Hashtable learnedSamples = new Hashtable();
		/// <summary>
		/// To hold the list of learnedSamples prior to serialization. 
		/// We will serialize this in place of the hash tables, and parse the list for recomposition when desrialized.
		/// </summary>
		private ArrayList serializedLearnSamples;

		#region Ready
		/// <summary>
		/// Ready is the same as the base Initialized state.
		/// </summary>
		public bool Ready { get { return Initialized; } }
		#endregion Ready

		#region Parameterized
		/// <summary>
		/// OptionalField lets older streams without this field still load.
		/// </summary>
		[OptionalField]
		protected bool parameterized;
		public bool Parameterized { get { return parameterized; } set { parameterized = value; } }
		#endregion Parameterized

		#region DefaultThreshold
		public int DefaultThreshold { get { return WantT; } }
		#endregion DefaultThreshold

		#region SaveCorrectedImage
		/// <summary>
		/// If true, image gets overwritten with correction results (good for debugging)
		/// </summary>
		private bool saveCorrectedImage = false;
		public bool SaveCorrectedImage { get { return saveCorrectedImage; } set { saveCorrectedImage = value; } }
		#endregion SaveCorrectedImage

		#region InvertImage
		/// <summary>
		/// If true, negativize image by subtracting it from white
		/// </summary>
		[OptionalField]
		protected bool invertImage = false;
		public bool InvertImage { get { return invertImage; } set { invertImage = value; } }
		#endregion InvertImage

		#region LearnedImages
		/// <summary>
		/// Returns a copy, so callers cannot change the internal list.
		/// </summary>
		public ArrayList LearnedImages { get { return new ArrayList(learnedImages); } }
		#endregion LearnedImages

		/// <summary>
		/// Shell initializer. Logs instance instantiation to the console.
		/// </summary>
		private void Initialize()
		{
			Console.WriteLine("Initializing " + GetType());
		}

		#region constructors/deserializers

		/// <summary>
		/// Default constructor.
		/// </summary>
		public SpotsSegRecipe()
			: base()
		{
		}

		/// <summary>
		/// Standard constructor to support deserialization. Passes the standard parameters to 
		/// the <see cref="SetObjectData"/> method.
		/// </summary>
		public SpotsSegRecipe(SerializationInfo info, StreamingContext context)
		{
			SetObjectData(info, context);
		}

		#endregion constructors/deserializers

		#region learned image methods

		/// <summary>
		/// Adds a field to this recipe's list and creates regions to split the field into described image categories.
		/// 
		/// If the image is cloneable, a clone of it is stored instead. Therefore the returned
		/// learnedImageWithData.LearnedImage can differ from the parameter's learnedImage.
		/// </summary>
		public SoftMatchingLearnDataSample AddLearnedImage(IModel learnedImage, ArrayList wantRegions, ArrayList dontwantRegions, ArrayList backgroundRegions)
		{
			IModel image = null;
			// Cloneable images are copied, so later edits by the caller do not reach the recipe.
			if (learnedImage is System.ICloneable)
			{
				image = (IModel)((System.ICloneable)learnedImage).Clone();
			}
			else
			{
				image = learnedImage;
			}

			// The ID is the image's position at the time it is added, for example 2 for the third
			// image. Deserialization uses it to restore the order.
			SoftMatchingLearnDataSample sampleWithData = new SoftMatchingLearnDataSample(image, learnedImages.Count, new ArrayList(), new ArrayList(), new ArrayList());
			sampleWithData.RegionsSerializerMethod = new SoftMatchingLearnDataSample.RegionsSerializer(serializeRegions);
			sampleWithData.RegionsDeserializerMethod = new SoftMatchingLearnDataSample.RegionsDeserializer(deserializeRegions);

			// add image and its corresponding region list to the lists we maintain
			learnedImages.Add(image);
			// Keyed by the stored image, which may be a clone. Lookups must use the returned
			// sample's LearnedImage, not the caller's original.
			learnedSamples[image] = sampleWithData;

			// Null regions are dropped from all three lists.
			sampleWithData.WantRegions.Clear();
			foreach (RegionDrawing r in wantRegions)
			{
				if (r != null)
				{
					sampleWithData.WantRegions.Add(r);
				}
			}
			sampleWithData.DontWantRegions.Clear();
			foreach (RegionDrawing r in dontwantRegions)
			{
				if (r != null)
				{
					sampleWithData.DontWantRegions.Add(r);
				}
			}
			sampleWithData.BackgroundRegions.Clear();
			foreach (RegionDrawing r in backgroundRegions)
			{
				if (r != null)
				{
					sampleWithData.BackgroundRegions.Add(r);
				}
			}

			return sampleWithData;
		}

		/// <summary>
		/// Removes the given field from the recipe's list of learned fields. Does not alter the field.
		/// </summary>
		public void RemoveLearnedImage(IModel learnedImage)
		{
			learnedImages.Remove(learnedImage);
			learnedSamples.Remove(learnedImage);
		}

		/// <summary>
		/// Returns a <see cref="SVCell.SVRecognition.SoftMatching.SoftMatchingLearnDataSample"/>, which will provide destination
		/// ROIs for the given learned image.
		/// </summary>
		public SoftMatchingLearnDataSample GetLearnedSampleData(IModel learnedImage)
		{
			return (learnedSamples[learnedImage] as SoftMatchingLearnDataSample);
		}
		#endregion learned image methods

		#region ISegmentationRecipe methods
		public ISegmentationRecipe Clone()
		{
			// The parent recipe reference is shared, not copied. AddLearnedImage clones the images
			// again and renumbers the IDs by position.
			SpotsSegRecipe cln = new SpotsSegRecipe();
			cln.name = name;
			cln.parentRecipe = parentRecipe;
			cln.saveCorrectedImage = saveCorrectedImage;
			cln.invertImage = invertImage;

			// clone image set and the struct containing want/don't want regions from training
			foreach (IModel img in learnedImages)
			{
				SoftMatchingLearnDataSample sampleData = GetLearnedSampleData(img);
				if (sampleData != null)
				{
					cln.AddLearnedImage(sampleData.LearnedImage, sampleData.WantRegions as ArrayList, sampleData.DontWantRegions as ArrayList, sampleData.BackgroundRegions as ArrayList);
				}
			}

			// clone other recipe settings
			cln.CopyWrappedData(WrappedData);

			return cln;
		}
		#endregion ISegmentationRecipe methods

		#region IRevertible methods
		public bool CanRevert
		{
			get
			{
				// Only a snapshot that has not yet been restored allows a revert.
				return snapShot != null;
			}
		}

		[NonSerialized]
		protected SpotsSegRecipe snapShot;

		public bool TakeSnapshot(object data)
		{
			// save recipe settings
			snapShot = new SpotsSegRecipe();
			snapShot.CopyWrappedData(WrappedData);

			// save learned images, sets of dontwant regions and hashtable that matches arraylist with hashtable
			if (learnedImages != null)
			{
				// Shallow copies: the snapshot shares the same image and sample objects. Only the
				// list and table structure is independent.
				snapShot.learnedImages = learnedImages.Clone() as ArrayList;
			}

			if (learnedSamples != null)
			{
				snapShot.learnedSamples = learnedSamples.Clone() as Hashtable;
			}

			return true;
		}

		public bool RestoreSnapshot()
		{
			// failed if no snapshot before
			if (!CanRevert)
			{
				return false;
			}

			// re-get recipe settings from snapshot
			CopyWrappedData(snapShot.WrappedData);

			// re establish learned images, dontwant regions from snapshot shallow copy
			learnedImages = snapShot.learnedImages;
			learnedSamples = snapShot.learnedSamples;

			// A snapshot is used once. A second restore returns false until TakeSnapshot runs
			// again.
			snapShot = null;
			return true;
		}
		#endregion IRevertible methods

		#region serialization methods
		/// <summary>
		/// Standard serialization event handler for deserialized types. Hooks each deserialized learn sample
		/// so that it is registered with this recipe once it has been fully deserialized.
		/// </summary>
		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			// after all sample objects are deserialized, add them properly
			foreach (SoftMatchingLearnDataSample sample in serializedLearnSamples)
			{
				if (sample != null)
				{
					// Registration waits until each sample has finished its own deserialization,
					// because its LearnedImage is not available before then.
					sample.ObjectDeserialized += sample_ObjectDeserialized;
				}
			}
		}

		/// <summary>
		/// Serializes dependent objects
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			// Hashtable value order is undefined. The stored sample IDs restore the image order on
			// load.
			serializedLearnSamples = new ArrayList(this.learnedSamples.Values);
			info.AddValue("learnedSamples", serializedLearnSamples);
			info.AddValue("saveCorrectedImage", saveCorrectedImage);
			info.AddValue("invertImage", invertImage);
			info.AddValue("parameterized", parameterized);
		}

		/// <summary>
		/// Deserialize dependent objects
		/// </summary>
		public override void SetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.SetObjectData(info, context);

			serializedLearnSamples = info.GetValue("learnedSamples", typeof(ArrayList)) as ArrayList;

			saveCorrectedImage = (bool)info.GetValue("saveCorrectedImage", typeof(bool));
			// Streams written before invertImage existed lack the entry, and those load as false.
			try
			{
				invertImage = (bool)info.GetValue("invertImage", typeof(bool));
			}
			catch
			{
				invertImage = false;
			}
			// Streams written before parameterized was stored lack the entry, and those load as false.
			try
			{
				parameterized = (bool)info.GetValue("parameterized", typeof(bool));
			}
			catch
			{
				parameterized = false;
			}
		}

		// hand recomposition off to learn sample
		void sample_ObjectDeserialized(object sender, System.EventArgs e)
		{
			SoftMatchingLearnDataSample learnDataSample = sender as SoftMatchingLearnDataSample;
			if (learnDataSample == null || learnDataSample.LearnedImage == null)
			{
				return;
			}

			// if not present by reference, add by id
			if (!learnedImages.Contains(learnDataSample.LearnedImage))
			{
				int learnedCt = learnedImages.Count;
				int i = 0;
				// Inserts in ID order. For example, with IDs 0 and 2 present, a sample with ID 1
				// goes to index 1.
				for (i = 0; i < learnedCt; i++)
				{
					SoftMatchingLearnDataSample sampleAt = learnedSamples[learnedImages[i]] as SoftMatchingLearnDataSample;
					if (sampleAt != null && sampleAt.ID > learnDataSample.ID)
					{
						learnedImages.Insert(i, learnDataSample.LearnedImage);
						break;
					}
				}
				// When no larger ID is found, the loop runs to the end and the image is appended.
				if (i >= learnedCt)
				{
					learnedImages.Add(learnDataSample.LearnedImage);
				}

				learnedSamples[learnDataSample.LearnedImage] = learnDataSample;
			}
		}
		#endregion serialization methods

		#region method injections into SoftMatchingLearnDataSample
		protected void serializeRegions(IList regions, ArrayList serializedList, SoftMatchingRegionType type)
		{
			SVRecognition.SerializeRegions(regions, serializedList, type);
		}

		protected void deserializeRegions(ArrayList serializedList, IList regions, SoftMatchingRegionType type)
		{
			SVRecognition.DeserializeRegions(serializedList, regions, type);
		}
		#endregion method injections
	}
}
