/*
 * Serializable recipe for the segmentation step. It keeps soft-matching teaching samples, learned
 * data, threshold settings and the channel, mask and confidence-image indexes. Samples live in a
 * private list exposed only as array copies: the setter rejects duplicates and AddSample skips
 * them. The copy constructor and Clone both go through CopyFrom, which copies samples, threshold
 * and learned data rather than sharing them. ClearDataIfRequired empties samples and learned data
 * when UpdateFromScratch is set.
 */
using System;
using ValbeVio.MainGUI.Examination.Thresholding;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using DravoNia.Imaging;
using DravoNia.Imaging.Interfaces;
using DravoNia.Imaging.Processors;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Recipe;
using DravoNia.Utility;
using DravoNia.Utility.Values;

namespace ValbeVio.SVRecognition.DataModels
{
    [Serializable]
    [Model(Name = "Segmentation Procedure")]
    [Spec(550)]
    public class SegmentationRecipe : RecipeBase, IUpdatableRecipe
    {
        /// <summary>
        /// Written into serializedVersion by OnSerializing, so each serialized recipe records this
        /// value.
        /// </summary>
        public const int CURRENT_VERSION = 0;
        protected bool isFluorescent;
        private string customAnnotation = "";
        private string applictionName = "";
        private int serializedVersion;
        private int inputChannelIndex = 0;
        private int outputChannelIndex;
        private int outputMaskindex;
        /// <summary>
        /// Defaults are input channel 0 and confidence image index 1, with confidence saving and
        /// soft matching on; output channel and mask index start at 0.
        /// </summary>
        private int outputConfidenceImageIndex = 1;
        private bool isConfidenceImageSaved = true;
		private bool doSoftMatching = true;
        private bool isUpdateable = true;
        private string serializedUri = "";
        private SoftMatchingLearnedData learnedData;
        private List<SoftMatchingTeachingSample> samples;
        private ThresholdParams threshold;
        private ParameterVisibility visibility;
        private bool updateFromScratch;

        #region Properties

        public bool IsFluorescent
        {
            get
            {
                return isFluorescent;
            }
        }

        public override bool CreatesObjects
        {
            get { return false; }
        }

        public override IList UserParametizedOp
        {
            get
            {
                return null;
            }

            set
            {
            }
        }

        public override bool IsParameterized
        {
            get { return true; }
        }

        /// <summary>
        /// Always true, for now
        /// </summary>
        public override bool FloatUpParams
        {
            get { return true; }
            set { }
        }

        public bool DoSoftMatching
        {
            get
            {
                return doSoftMatching;
            }
            set
            {
                doSoftMatching = value;
            }
        }

        public override string CustomAnnotation
        {
            get { return customAnnotation; }
            // Null becomes empty and surrounding whitespace is trimmed, e.g. "  Nuclei " is stored
            // as "Nuclei".
            set { customAnnotation = value == null ? string.Empty : value.Trim(); }
        }

        public override string ApplicationName
        {
            get { return applictionName; }
            set { applictionName = value == null ? string.Empty : value.Trim(); }
        }

        public int InputChannelIndex
        {
            get { return this.inputChannelIndex; }
            set { this.inputChannelIndex = value; }
        }

        public int OutputChannelIndex
        {
            get { return this.outputChannelIndex; }
            set { this.outputChannelIndex = value; }
        }

        public int OutputMaskindex
        {
            get { return this.outputMaskindex; }
            set { this.outputMaskindex = value; }
        }

        public int OutputConfidenceImageIndex
        {
            get { return this.outputConfidenceImageIndex; }
            set { this.outputConfidenceImageIndex = value; }
        }

        public bool IsConfidenceImageSaved
        {
            get { return this.isConfidenceImageSaved; }
            set { this.isConfidenceImageSaved = value; }
        }

        public SoftMatchingTeachingSample[] Samples
        {
            get
            {
                // Returns a new array on each call, so changes to it don't reach the recipe's
                // list.
                return samples.ToArray();
            }
            set
            {
                // Duplicates cause a throw and leave the current list unchanged; otherwise the
                // values are copied into a fresh list.
                if (CollUtil.ContainsDuplicates(value))
                {
                    throw new Exception("Duplicate training data is not allowed");
                }

                samples = new List<SoftMatchingTeachingSample>(value);
            }
        }

        public SoftMatchingLearnedData LearnedData
        {
            get
            {
                return learnedData;
            }
            set
            {
                this.learnedData = value;
            }
        }

        public bool IsSoftMatchingTrained
        {
            get
            {
                // Trained means only that learned data is present; samples are not checked.
                return LearnedData != null;
            }
        }

        public ThresholdParams Threshold
        {
            get { return this.threshold; }
            set { this.threshold = value; }
        }

        /// <summary>
        /// Always true, for now
        /// </summary>
        public bool WizardCreatedRecipe
        {
            get { return true; }
            // Any assignment throws, so this flag stays true.
            set { throw new ArgumentException("Wizard Create Recipe flag cannot be set.  It is readonly."); }
        }

        #endregion

        #region IRecipeBase Impl

        public override ParameterVisibility Visibility
        {
            get { return visibility; }
            set { visibility = value; }
        }

        public bool IsUpdateable
        {
            get { return isUpdateable; }
            set { isUpdateable = value; }
        }

        /// <summary>
        /// The teaching images of the samples; assignments are ignored.
        /// </summary>
        public FieldList LearningSet
        {
            // Builds a new FieldList on each get from the Samples array copy; the teaching images
            // in it are the samples' own objects, not clones.
            get { return new FieldList(Samples.Select(s => s.TeachingImage).ToList()); }
            set { }
        }

        public string SerializedUri
        {
            get { return serializedUri; }
            set { serializedUri = value; }
        }

        public bool UpdateFromScratch
        {
            get { return updateFromScratch; }
            set { updateFromScratch = value; }
        }

        #endregion

        #region Construction

        public SegmentationRecipe()
            : base()
        {
            samples = new List<SoftMatchingTeachingSample>();
            threshold = new ThresholdParams();
            // Thresholding starts off and learnedData starts null, so a new recipe reports itself
            // as untrained.
            threshold.ThresholdOn = false;
        }

        /// <summary>
        /// Do a deep copy of another recipe
        /// </summary>
        /// <param name="recipeToClone"></param>
        public SegmentationRecipe(SegmentationRecipe recipeToClone)
            : base(recipeToClone)
        {
            // CopyFrom runs base.CopyFrom again after the base copy constructor, then copies this
            // class's fields.
            CopyFrom(recipeToClone);
        }

        #endregion

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            // Stamps the version just before the fields are written.
            serializedVersion = CURRENT_VERSION;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
        }

        public void AddSample(SoftMatchingTeachingSample sample)
        {
            // Duplicates are skipped silently here, where the Samples setter throws; equality is
            // whatever SoftMatchingTeachingSample defines.
            if (!samples.Contains(sample))
            {
                samples.Add(sample);
            }
        }

        public void RemoveSample(SoftMatchingTeachingSample sample)
        {
            // Removing a sample that isn't present does nothing.
            samples.Remove(sample);
        }

        public void ClearDataIfRequired()
        {
            // Only samples and learned data are cleared; threshold, indexes and flags stay as they
            // are.
            if (updateFromScratch)
            {
                this.learnedData = null;
                this.samples.Clear();
            }
        }

        private void Invariants()
        {

        }

        #region ICloneable Members

		/// <summary>
		/// Creates a deep copy of the recipe.
		/// </summary>
		/// <returns></returns>
		public override RecipeBase Clone()
		{
			return new SegmentationRecipe(this);
		}

        public override void CopyFrom(RecipeBase revertRecipe)
        {
            base.CopyFrom(revertRecipe);
            // revertRecipe must be a SegmentationRecipe; otherwise the as-cast yields null and the
            // first access below throws NullReferenceException.
            SegmentationRecipe sfRevertRecipe = revertRecipe as SegmentationRecipe;

            //Deep copy the images
            samples = new List<SoftMatchingTeachingSample>();
            foreach (var it in sfRevertRecipe.samples)
            {
                samples.Add(new SoftMatchingTeachingSample(it));
            }

            // The source threshold must be non-null for this Clone call.
            this.threshold = sfRevertRecipe.threshold.Clone();
            this.isUpdateable = sfRevertRecipe.isUpdateable;
            this.updateFromScratch = sfRevertRecipe.updateFromScratch;
            this.serializedUri = sfRevertRecipe.serializedUri;

            this.visibility = sfRevertRecipe.visibility;
            this.inputChannelIndex = sfRevertRecipe.inputChannelIndex;
            this.outputChannelIndex = sfRevertRecipe.outputChannelIndex;
            this.outputMaskindex = sfRevertRecipe.outputMaskindex;
            this.outputConfidenceImageIndex = sfRevertRecipe.outputConfidenceImageIndex;
            this.customAnnotation = sfRevertRecipe.customAnnotation;
            // Assigned through the property, so the value is trimmed again on the way in.
            this.ApplicationName = sfRevertRecipe.ApplicationName;
            this.isConfidenceImageSaved = sfRevertRecipe.isConfidenceImageSaved;

            // When the source has no learned data, this recipe's learned data is cleared as well.
            if (sfRevertRecipe.learnedData != null)
            {
                // Learned data is rebuilt through its copy constructor rather than shared by
                // reference.
                this.learnedData = new SoftMatchingLearnedData(sfRevertRecipe.LearnedData);
            }
            else
            {
                this.learnedData = null;
            }

            this.isFluorescent = sfRevertRecipe.isFluorescent;
            this.doSoftMatching = sfRevertRecipe.doSoftMatching;

        }

        #endregion

    }
}
