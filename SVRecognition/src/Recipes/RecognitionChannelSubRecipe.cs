/*
 * Holds one recognition channel's sub-procedure: preprocessing steps, a segmentation recipe with a
 * threshold recipe as fallback, post-processing, a soft-fitting partition, and output channel and
 * mask indices kept in a tags table. Child setters point each child's ParentRecipe back at this
 * instance, and deserialization runs those setters again to restore the links. On serialization
 * the output indices are written as plain fields, taken from the threshold recipe's tags when they
 * are unset here. Deserialization rebuilds the tags and copies the indices into the threshold
 * recipe. TakeSnapshot followed by RestoreSnapshot undoes edits by having each child snapshot
 * itself and later restore itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using ValbeVio.MainGUI.Examination;
using ValbeVio.MainGUI.Examination.Thresholding;
using ValbeVio.MainGUI.Modules;
using ValbeVio.SVRecognition.PostProcessing;
using ValbeVio.SVRecognition.PreProcessing;
using ValbeVio.SVRecognition.SoftFitting;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Utility;

namespace ValbeVio.SVRecognition.Recipes
{
	[Serializable]
	[Model(Name = "Segmentation Channel Sub Procedure")]
	public class RecognitionChannelSubRecipe : RecipeBase, IRevertible, IUpdatableRecipe, IRecipe, IModel, ICloneable, IParameterizable
	{
		/// <summary>
		/// Used as a key both in this object's tags and in the threshold recipe's Tags; the
		/// trailing tilde is part of the key.
		/// </summary>
		private const string OUTPUT_CHAN_INDEX_TAG_KEY = "OutputChannelIndex~";

		private const string OUTPUT_MASK_INDEX_TAG_KEY = "OutputMaskIndex~";

		private const string COMBINED_CHANNEL_SETTINGS_TAG_KEY = "CombinedChannelSettings";

		private const string TRANSIENT_MODELS_TAG_KEY = "TransientModels~";

		private const string URI_TAG_KEY = "Uri";

		/// <summary>
		/// Not serialized, so after deserialization it stays null until a parent assigns
		/// ParentRecipe again.
		/// </summary>
		[NonSerialized]
		protected IModel parentRecipe;

		protected ISegmentationRecipe segRecipe;

		protected ThresholdParams thresholdRecipe;

		protected bool applyThresholding;

		protected bool saveConfidenceImage;

		[OptionalField] protected ISubRecipe preRecipe;

		protected ISubRecipe ppRecipe;

		[OptionalField] protected SoftFittingRecipe sfPartitionRecipe;
		[OptionalField] protected List<ISubRecipe> preprocRecipes;
		[OptionalField] protected ISubRecipe activePreProcessingRecipe;

		[OptionalField] protected OffsetInfo singleFrameOffset;

		/// <summary>
		/// Holds references to the live child recipes, not copies; undo depends on each child's own
		/// snapshot.
		/// </summary>
		[NonSerialized]
		protected RecognitionChannelSubRecipe snapShot;

		/// <summary>
		/// -1 means no channel is selected, and switching SaveConfidenceImage off resets it to -1.
		/// </summary>
		protected int confidenceImageChannel = -1;

		/// <summary>
		/// Only read during deserialization; OnSerializing nulls it, so streams written by this
		/// class always rebuild their tags from the three fields below.
		/// </summary>
		[OptionalField] protected string serializedTags;

		[OptionalField] private Hashtable serializedCombinedChannelSettings;

		[OptionalField] private bool updateFromScratch;

		[OptionalField] private int serializedOutputMaskIndex = -1;

		[OptionalField] private int serializedOutputChannelIndex = -1;


		public bool UpdateFromScratch
		{
			get
			{
				return updateFromScratch;
			}
			set
			{
				updateFromScratch = value;
			}
		}

		public bool Ready
		{
			get
			{
				// A threshold recipe alone counts as ready, so a freshly constructed instance with
				// no segmentation recipe is already ready.
				return (segRecipe != null && segRecipe.Ready) || thresholdRecipe != null;
			}
		}

		public bool IsActive
		{
			get
			{
				var isActive = false;

				if (PreProcessingRecipes != null)
				{
					// Inactive entries are skipped, and the first active entry ends the search.
					foreach (var preRecipe in PreProcessingRecipes)
					{
						if (!preRecipe.IsActive)
						{
							continue;
						}
						isActive = true;
						break;
					}
				}
				// If no preprocessing step, pre-, post- or segmentation recipe is active, the
				// result falls back to ApplyThresholding. For example, everything inactive with
				// ApplyThresholding false gives false, while one active post-processing recipe
				// gives true.
				if (!isActive)
				{
					if (PreProcessingRecipe == null
						|| !PreProcessingRecipe.IsActive)
					{
						if (PostProcessingRecipe == null
							|| !PostProcessingRecipe.IsActive)
						{
							if (SegmentationRecipe == null
								|| !SegmentationRecipe.IsActive)
							{
								return ApplyThresholding;
							}
						}
					}
				}
				return true;
			}
		}

		public bool Parameterized
		{
			get
			{
				// The getter creates an empty list when none exists, so this loop needs no null
				// check.
				foreach (var preRecipe in PreProcessingRecipes)
				{
					if (preRecipe.Parameterized)
					{
						return true;
					}
				}
				if ((SegmentationRecipe != null && SegmentationRecipe.Parameterized)
					|| (ThresholdRecipe != null && ThresholdRecipe.Parameterized)
					|| (PostProcessingRecipe != null && PostProcessingRecipe.Parameterized))
				{
					return true;
				}
				return false;
			}
			set
			{
			}
		}

		[ModelRelation]
		public RecognitionChannelRecipe ParentRecipe
		{
			get
			{
				// A parent of any other type is still stored but reads back as null here.
				return parentRecipe as RecognitionChannelRecipe;
			}
			set
			{
				parentRecipe = value;
			}
		}

		[ModelProperty]
		public ISegmentationRecipe SegmentationRecipe
		{
			get
			{
				return segRecipe;
			}
			set
			{
				segRecipe = value;
				if (segRecipe != null)
				{
					segRecipe.ParentRecipe = this;
				}
			}
		}

		[ModelProperty]
		public ThresholdParams ThresholdRecipe
		{
			get
			{
				return thresholdRecipe;
			}
			set
			{
				thresholdRecipe = value;
			}
		}

		[ModelProperty]
		public bool ApplyThresholding
		{
			get
			{
				return applyThresholding;
			}
			set
			{
				applyThresholding = value;
			}
		}

		[ModelProperty]
		public bool SaveConfidenceImage
		{
			get
			{
				return saveConfidenceImage;
			}
			set
			{
				saveConfidenceImage = value;
				// Example: setting false while the channel is 3 leaves the channel at -1, and
				// setting true again does not bring back the 3.
				if (!saveConfidenceImage)
				{
					confidenceImageChannel = -1;
				}
			}
		}

		[ModelProperty]
		public int ConfidenceImageChannel
		{
			get
			{
				return confidenceImageChannel;
			}
			set
			{
				confidenceImageChannel = value;
			}
		}

		[ModelPropertyAttribute]
		public ISubRecipe PreProcessingRecipe
		{
			get
			{
				return preRecipe;
			}
			set
			{
				preRecipe = value;
				if (preRecipe != null)
				{
					preRecipe.ParentRecipe = this;
				}
			}
		}	
		
		[ModelPropertyAttribute]
		public List<ISubRecipe> PreProcessingRecipes
		{
			get
			{
				// Created lazily, which is also how a list dropped during deserialization becomes
				// empty instead of null.
				if (preprocRecipes == null)
				{
					preprocRecipes = new List<ISubRecipe>();
				}
				return preprocRecipes;
			}
			set
			{
				preprocRecipes = value;
				if (preprocRecipes != null)
				{
					foreach (var preRecipe in preprocRecipes)
					{
						preRecipe.ParentRecipe = this;
					}
				}
			}
		}

		public ISubRecipe ActivePreProcessingRecipe
		{
			get
			{
				return activePreProcessingRecipe;
			}
			set
			{
				activePreProcessingRecipe = value;
			}
		}
		
		[ModelPropertyAttribute]
		public ISubRecipe PostProcessingRecipe
		{
			get
			{
				return ppRecipe;
			}
			set
			{
				ppRecipe = value;
				if (ppRecipe != null)
				{
					ppRecipe.ParentRecipe = this;
				}
			}
		}
		
		public SoftFittingRecipe SFPartitionRecipe
		{
			get
			{
				// This recipe's own partition takes precedence; otherwise the post-processing
				// recipe's partition is used, and the result is null when neither exists.
				if (sfPartitionRecipe != null)
				{
					return sfPartitionRecipe;
				}
				if (PostProcessingRecipe != null)
				{
					return (PostProcessingRecipe as PostProcessingRecipe).SFPartitionRecipe;
				}
				return null;
			}
			set
			{
				sfPartitionRecipe = value;
				if (sfPartitionRecipe != null)
				{
					sfPartitionRecipe.ParentRecipe = this;
				}
			}
		}

		[ModelProperty]
		public OffsetInfo SingleFrameOffset
		{
			get
			{
				return singleFrameOffset;
			}
			set
			{
				singleFrameOffset = value;
			}
		}

		public int OutputChannelIndex
		{
			get
			{
				// this workaround makes OutputChannelIndex work for RecognitionChannelSubRecipes,
				// even though they don't implement ISegmentationRecipe
				if (tags.ContainsKey(OUTPUT_CHAN_INDEX_TAG_KEY))
				{
					// Stored as a boxed int in tags; reads -1 when the key is absent.
					return (int) tags[OUTPUT_CHAN_INDEX_TAG_KEY];
				}
				return -1;
			}
			set
			{
				tags[OUTPUT_CHAN_INDEX_TAG_KEY] = value;
			}
		}
		
		public int OutputMaskIndex
		{
			get
			{
				// this workaround makes OutputMaskIndex work for RecognitionChannelSubRecipes,
				// even though they don't implement ISegmentationRecipe
				if (tags.ContainsKey(OUTPUT_MASK_INDEX_TAG_KEY))
				{
					return (int) tags[OUTPUT_MASK_INDEX_TAG_KEY];
				}
				return -1;
			}
			set
			{
				tags[OUTPUT_MASK_INDEX_TAG_KEY] = value;
			}
		}
		
		public Hashtable CombinedChannelSettings
		{
			get
			{
				// Reads null when the key is missing, because the Hashtable indexer returns null
				// and the cast uses as.
				return  tags[COMBINED_CHANNEL_SETTINGS_TAG_KEY] as Hashtable;
			}
			set
			{
				tags[COMBINED_CHANNEL_SETTINGS_TAG_KEY] = value;
			}
		}

		
		public RecognitionChannelSubRecipe()
		{
			// Starts with default pre-processing, post-processing and threshold recipes but no
			// segmentation recipe.
			segRecipe = null;

			PreProcessingRecipe = new PreProcessingRecipe();
			PostProcessingRecipe = new PostProcessingRecipe();

			ThresholdRecipe = new ThresholdParams();

			name = "Sub Procedure";

			tags = new Hashtable();
		}

		public RecognitionChannelSubRecipe CloneWithParent(RecognitionChannelRecipe parent)
		{
			// The parent passed in is assigned to the clone. This instance keeps its current
			// parent.
			var clone = Clone();
			// The clone takes the given parent, while this instance keeps its own.
			clone.ParentRecipe = parent;
			return clone;
		}

		public RecognitionChannelSubRecipe Clone()
		{
			var clone = new RecognitionChannelSubRecipe();
			clone.Name = Name;

			// Only carries a parent of type RecognitionChannelRecipe across, because the getter
			// returns null for any other type.
			clone.ParentRecipe = ParentRecipe;

			if (SegmentationRecipe != null)
			{
				clone.SegmentationRecipe = SegmentationRecipe.Clone();
			}
			clone.ThresholdRecipe = ThresholdRecipe.Clone();
			clone.ApplyThresholding = ApplyThresholding;
			// Must come before ConfidenceImageChannel, because setting it to false resets the
			// channel to -1.
			clone.SaveConfidenceImage = SaveConfidenceImage;
			clone.ConfidenceImageChannel = ConfidenceImageChannel;
			
			// Each step is cloned individually, so the clone and this instance share no
			// preprocessing objects.
			clone.PreProcessingRecipes = new List<ISubRecipe>();
			foreach (var preRecipe in PreProcessingRecipes)
			{
				clone.PreProcessingRecipes.Add(preRecipe.Clone());
			}

			if (PostProcessingRecipe != null)
			{
				clone.PostProcessingRecipe = PostProcessingRecipe.Clone();
			}
			clone.SingleFrameOffset = (SingleFrameOffset != null) ? SingleFrameOffset.Clone() as OffsetInfo : null;
			clone.UpdateFromScratch = UpdateFromScratch;
			
			return clone;
		}


		FieldList cloneMainLearningSet()
		{
			var refSet = new List<Field>();
			// Requires a non-null SegmentationRecipe; each learned image is wrapped in a Field
			// that keeps its name, and a clone of that Field is returned.
			var images = (Image[])SegmentationRecipe.LearnedImages.ToArray(typeof (Image));
			foreach (var image in images)
			{
				var ref_img = new Field(image);
				ref_img.Name = image.Name;
				refSet.Add(ref_img.Clone(true, true));
			}
			return new FieldList(refSet);
		}

		[OnSerializing]
		void OnSerializing(StreamingContext context)
		{
			// Example: with no index in this object's tags (-1) and the threshold recipe's tag
			// holding 2, the value 2 is written.
			if (OutputChannelIndex <= -1
				&& thresholdRecipe.Tags[OUTPUT_CHAN_INDEX_TAG_KEY] is Int32)
			{
				serializedOutputChannelIndex = (Int32)thresholdRecipe.Tags[OUTPUT_CHAN_INDEX_TAG_KEY];
			}
			else
			{
				serializedOutputChannelIndex = OutputChannelIndex;
			}

			if (OutputMaskIndex <= -1
				&& thresholdRecipe.Tags[OUTPUT_MASK_INDEX_TAG_KEY] is Int32)
			{
				serializedOutputMaskIndex = (Int32)thresholdRecipe.Tags[OUTPUT_MASK_INDEX_TAG_KEY];
			}
			else
			{
				serializedOutputMaskIndex = OutputMaskIndex;
			}

			// The settings field is only assigned when the key is present.
			if (tags.ContainsKey(COMBINED_CHANNEL_SETTINGS_TAG_KEY))
			{
				serializedCombinedChannelSettings = tags[COMBINED_CHANNEL_SETTINGS_TAG_KEY] as Hashtable;
			}

			serializedTags = null;
		}

        [Conditional("DEBUG")]
        void testAllTagsSerializable()
		{
			var c = 0;
			if (tags.ContainsKey(OUTPUT_CHAN_INDEX_TAG_KEY))
			{
				c++;
			}
			if (tags.ContainsKey(OUTPUT_MASK_INDEX_TAG_KEY))
			{
				c++;
			}
			if (tags.ContainsKey(COMBINED_CHANNEL_SETTINGS_TAG_KEY))
			{
				c++;
			}
			if (tags.ContainsKey(TRANSIENT_MODELS_TAG_KEY))
			{
				c++;
			}
			if (tags.ContainsKey(URI_TAG_KEY))
			{
				c++;
			}
			foreach (var v in tags.Values)
			{
			}
		}

		[OnDeserialized]
		void OnDeserialized(StreamingContext context)
		{
			// Running each setter again re-points the children's ParentRecipe at this newly
			// deserialized instance.
			SegmentationRecipe = segRecipe;
			PreProcessingRecipe = preRecipe;
			// For streams created with either of these two revisions, the stored preprocessing
			// list is discarded and the getter later yields an empty list.
			if (VersionCreated.Revision == 25100 ||
				VersionCreated.Revision == 21975)
			{
				PreProcessingRecipes = null;
			}
			else
			{
				PreProcessingRecipes = preprocRecipes;
			}
			PostProcessingRecipe = ppRecipe;
			ThresholdRecipe = thresholdRecipe;
			SFPartitionRecipe = sfPartitionRecipe;

			// Tags must be rebuilt before updateTags, because OutputChannelIndex and
			// OutputMaskIndex read from tags.
			tags = deserializeTags();
			updateTags();
		}

		private Hashtable deserializeTags()
		{
			Hashtable ht;
			if (serializedTags != null)
			{
				// Older streams carry the tags as an encoded string, which is decoded as-is.
				ht = DravoNia.Imaging.ImagingUtility.DecodeTags(serializedTags);
			}
			else
			{
				// Always writes all three keys, even when an index is -1 or the settings are null.
				ht = new Hashtable();
				ht.Add(OUTPUT_CHAN_INDEX_TAG_KEY, serializedOutputChannelIndex);
				ht.Add(OUTPUT_MASK_INDEX_TAG_KEY, serializedOutputMaskIndex);
				ht.Add(COMBINED_CHANNEL_SETTINGS_TAG_KEY, serializedCombinedChannelSettings);
			}
			return ht;
		}

		/// <summary>
		/// Example: OutputChannelIndex 4 with no matching key in the threshold recipe's tags adds 4
		/// there; an existing key is never overwritten, and negative indices are never copied.
		/// </summary>
		private void updateTags()
		{
			// migrate tags to thresholding recipe so old recipes work correctly
			if (OutputChannelIndex >= 0
				&& !thresholdRecipe.Tags.Contains(OUTPUT_CHAN_INDEX_TAG_KEY))
			{
				thresholdRecipe.Tags.Add(OUTPUT_CHAN_INDEX_TAG_KEY, OutputChannelIndex);
			}
			if (OutputMaskIndex >= 0
				&& !thresholdRecipe.Tags.Contains(OUTPUT_MASK_INDEX_TAG_KEY))
			{
				thresholdRecipe.Tags.Add(OUTPUT_MASK_INDEX_TAG_KEY, OutputMaskIndex);
			}
		}

		public void ClearDataIfRequired()
		{
			// Does nothing unless UpdateFromScratch is set; otherwise it drops the segmentation,
			// post-processing and partition recipes and installs a fresh pre-processing recipe and
			// a fresh threshold recipe.
			if (UpdateFromScratch)
			{
				segRecipe = null;
				PreProcessingRecipe = new PreProcessingRecipe();
				PostProcessingRecipe = null;
				SFPartitionRecipe = null;
				ThresholdRecipe = new ThresholdParams();
			}
		}

		#region IRevertible Members
		public bool CanRevert
		{
			get
			{
				return (SegmentationRecipe != null && SegmentationRecipe.CanRevert)
					|| (ThresholdRecipe != null && ThresholdRecipe.CanRevert);
			}
		}

		/// <summary>
		/// The snapshot object shares this instance's child objects; each child records its own
		/// state through TakeSnapshot, and the list itself is shared, not copied.
		/// </summary>
		public bool TakeSnapshot(object data)
		{
			snapShot = new RecognitionChannelSubRecipe();


			if (preprocRecipes !=null && preprocRecipes.Count > 0)
			{
				for (int i = 0; i < preprocRecipes.Count; i++)
				{
					if (preprocRecipes[i] is NewPreProcessingRecipe)
					{
						(preprocRecipes[i] as NewPreProcessingRecipe).TakeSnapshot(null);
					}
				}
			}
			snapShot.preprocRecipes = preprocRecipes;

			snapShot.saveConfidenceImage = saveConfidenceImage;

			if (segRecipe != null)
			{
				segRecipe.TakeSnapshot(null);
			}
			snapShot.segRecipe = segRecipe;

			snapShot.ApplyThresholding = ApplyThresholding;
			if (thresholdRecipe != null)
			{
				thresholdRecipe.TakeSnapshot(null);
			}
			snapShot.thresholdRecipe = thresholdRecipe;


			if (ppRecipe != null && ppRecipe is PostProcessingRecipe)
			{
				(ppRecipe as PostProcessingRecipe).TakeSnapshot(null);
			}
			snapShot.ppRecipe = ppRecipe;
			return true;
		}

		public bool RestoreSnapshot()
		{
			// Returns false when no snapshot exists, including on a second call, because a
			// successful restore clears the snapshot.
			if (snapShot == null)
			{
				return false;
			}

			if (snapShot.preprocRecipes != null && snapShot.preprocRecipes.Count > 0)
			{
				for (int i = 0; i < snapShot.preprocRecipes.Count; i++)
				{
					if (snapShot.preprocRecipes[i] is NewPreProcessingRecipe)
					{
						(snapShot.preprocRecipes[i] as NewPreProcessingRecipe).RestoreSnapshot();
					}
				}
			}
			// Reassigning through the setters also re-links the restored children to this instance
			// as their parent.
			PreProcessingRecipes = snapShot.PreProcessingRecipes;

			if (snapShot.SegmentationRecipe != null)
			{
				snapShot.SegmentationRecipe.RestoreSnapshot();
			}
			SegmentationRecipe = snapShot.SegmentationRecipe;

			if (snapShot.ThresholdRecipe != null)
			{
				snapShot.ThresholdRecipe.RestoreSnapshot();
			}
			ThresholdRecipe = snapShot.ThresholdRecipe;
			ApplyThresholding = snapShot.ApplyThresholding;

			if (snapShot.ppRecipe != null && snapShot.ppRecipe is PostProcessingRecipe)
			{
				(snapShot.ppRecipe as PostProcessingRecipe).RestoreSnapshot();
			}
			PostProcessingRecipe = snapShot.PostProcessingRecipe;

			// nullify snapshot
			snapShot = null;

			return true;
		}
		#endregion

		#region BASE CLASS RECIPE REQUIREMENTS
		public override IList UserParametizedOp
		{
			get
			{
				// Exposes the threshold recipe as the only user-parameterized operation.
				var arr = new List<ThresholdParams>();
				arr.Add(ThresholdRecipe);
				return arr;
			}
			set { }
		}

		public override bool IsParameterized
		{
			get { return true; }
		}

		public override bool CreatesObjects
		{
			get { return false; }
		}

		public override bool FloatUpParams
		{
			get { return true; }
			set { }
		}

		[OptionalField] private string annotation = string.Empty;

		[OptionalField] private string applicationName = string.Empty;

		public override string CustomAnnotation
		{
			// The null checks exist because optional fields missing from an older stream stay
			// null; field initializers do not run during deserialization.
			get { return annotation ?? string.Empty; }
			set { annotation = value ?? string.Empty; }
		}

		public override string ApplicationName
		{
			get { return applicationName ?? string.Empty; }
			set { applicationName = value ?? string.Empty; }
		}
		#endregion

		#region IUpdatableRecipe Members
		[OptionalField] private bool isUpdateable;

		[OptionalField] private bool wizardCreatedRecipe;

		public bool IsUpdateable
		{
			get { return isUpdateable; }
			set { isUpdateable = value; }
		}

		public bool WizardCreatedRecipe
		{
			get { return wizardCreatedRecipe; }
			set { wizardCreatedRecipe = value; }
		}

		/// <summary>
		/// Built on each read from the segmentation recipe's learned images; assignments are ignored.
		/// </summary>
		public FieldList LearningSet
		{
			get { return cloneMainLearningSet(); }
			set { }
		}

		public string SerializedUri
		{
			get { return tags[URI_TAG_KEY] as string; }
			set { tags[URI_TAG_KEY] = value; }
		}

		public IDictionary UserParametizedValues()
		{
			var args = new Dictionary<string, string>();
			var rp = this.ThresholdRecipe;
			// Returns an empty dictionary without a threshold recipe; otherwise the threshold
			// recipe's own values are returned.
			if (rp == null)
			{
				return args;
			}
			return rp.UserParametizedValues();
		}
		#endregion

		#region ICloneable Members
		object ICloneable.Clone()
		{
			return this.Clone();
		}
		#endregion
	}
}
