using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Text;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Recipe;
using ValbeVio.SVMeasurement.Recipes;
using ValbeVio.SVTracking.Recipes;

namespace ValbeVio.SVTracking.MotilityTracking
{
    /// <summary>
    /// Recipe holding the parameters of the motility tracking model
    /// </summary>
    [Serializable]
    [ModelValue]
    [Spec(1580)]
    public class MotilityTrackingSubRecipe : ITrackingSubRecipe
    {
        // The parent recipe must be set
        [NonSerialized]
        protected TrackingChannelSubRecipe parentRecipe = null;
        /// <summary>
        /// OptionalField lets older streams without these fields load. A missing field is left at
        /// zero, false or null, not at its initializer, because deserialization does not run the
        /// constructor.
        /// </summary>
        [OptionalField]
        protected TrackingMeasurementTemplate measurementConfig = null;

        [OptionalField]
        public bool CutUsingCentroids = false;
        [OptionalField]
        public bool IgnoreSmallMatches = false;
        [OptionalField]
        public MotilityTracking_m.MotilityTrackingParamsWrapper.MergeOption MergeOption;
        [OptionalField]
        public bool EnableLineage = false;
        [OptionalField]
        public bool EnableRobustMeasurement = false;
        [OptionalField]
        public bool RemoveShortTrackWhenMerging = false;
        [OptionalField]
        public bool Track3D = false;
        //for track by seed/ 3d
        [OptionalField]
        public bool Detect3DSingleChannelContacts = false;
        [OptionalField]
        public bool Detect3DCrossChannelContacts = false;
        [OptionalField]
        public bool RunPolorMeasOnMIP = false;
        [OptionalField]
        public int ChannelIndex = 0;
        [OptionalField]
        public int MaskIndex; // invalid is -1
        [OptionalField]
        public bool TrackWtihConfidenceImageEnabled = false;
        [OptionalField]
        public int TrackWtihConfidenceType;
        [OptionalField]
        public int ConfidenceChannelIndex = 0;
        [OptionalField]
        public int BimodalThresholdOffset = 0;
        [OptionalField]
        protected bool parameterized = false;
        [OptionalField]
        public int ReferenceDirectionAngle = 0;

        // Expose these params
        [OptionalField]
        public int SampleWindowSize = 1;
        [OptionalField]
        public float SplitThreshold = 0.5f;
        [OptionalField]
        public float MergeThreshold = 0.5f;
        [OptionalField]
        public int MinObjectSize = 50;
        [OptionalField]
        public int MaxObjectSize = 3000;
        [OptionalField]
        public bool UniqueMutualMatchesOnly = true;
        [OptionalField]
        public bool ObjToObjOverlap = true;
        [OptionalField]
        public bool AllowSplit = true;
        [OptionalField]
        public int SizeConstraintPct = -1;
        [OptionalField]
        public int MinFramesToBecomeClustered = 1;
        [OptionalField]
        public int MaxSearchRange = 1000;

        // These are processed in the GUI and passed to params in different ways
        [OptionalField]
        public int MinSeedSize = 50;
        [OptionalField]
        public int SeedContrastThreshold = 13;
        [OptionalField]
        public int StabilityFrames = 5;
        [OptionalField]
        public int SmoothingKernelSize = 5;
        [OptionalField]
        public int MaskShrinkingKernelSize = 1;
        [OptionalField]
        public int ConfScaleFactor = 1;
        [OptionalField]
        public bool ConsiderOpticalFlow = true;

        public MotilityTrackingSubRecipe()
        {
        }



        /// <summary>
        /// Property that determines whether the recipe is active
        /// </summary>
        public bool IsActive
        {
            get { return true; }
        }

        /// <summary>
        ///  Property that determines whether the recipe is parameterized and ready to be used.
        /// </summary>
        public bool Parameterized
        {
            get
            {
                return this.parameterized;
            }
            set
            {
                this.parameterized = value;
            }
        }

        /// <summary>
        ///  Property that provides access to the parent recipe.
        /// </summary>
        public IModel ParentRecipe
        {
            get 
            {
                return this.parentRecipe;
            }
            set
            {
                // The cast throws if the value is not a TrackingChannelSubRecipe. Null is
                // accepted.
                this.parentRecipe = (TrackingChannelSubRecipe)value;
            }
        }

        /// <summary>
        ///  Read-only Property that indicates whether the recipe is ready to run.
        /// </summary>
        public bool Ready
        {
            // Always ready, with no check of the parameters.
            get
            {
                bool ready = true;
                return ready;
            }
        }

        /// <summary>
        ///  Return arraylist of learned images.
        /// </summary>
        public ArrayList LearnedImages { get { return new ArrayList(); } }

        /// <summary>
        ///  Returns the results of the learning procedure, a set of initial trajectories to track.
        /// </summary>
        public ArrayList LearnedTrajectories
        {
            // A new empty list on every read. The setter discards what it is given.
            get { return new ArrayList(); }
            set { ; }
        }


        public TrackingMeasurementTemplate MeasurementConfig
        {
            get
            {
                // Created lazily, so a recipe loaded or cloned without a template gets the default
                // one on first access.
                if (this.measurementConfig == null)
                    // The measurementConfig maintains a reference to the current generic MeasurementConfig/SVMeasurementConfig. 
                    this.measurementConfig = TrackingMeasurementCalculator.GetDefaultMeasurementConfig();
                return this.measurementConfig;
            }
            set
            {
                this.measurementConfig = value;
            }
        }


        ///<summary>
        /// Clone this object.
        /// It is important to note that cloning does NOT copy all the elements
        /// contained in the recipe -- merely those necessary for an IP to alter the recipe;
        /// specifically, the number of images and trajectories
        /// are NOT copied.  If you desire to copy those elements, please do so after cloning.
        /// Reasoning:  An IP needs to clone the recipe to alter one parameter before
        /// propogating through its DTL, and the inclusion of the other elements would be
        /// detrimental to performance.
        /// </summary>
        public ISubRecipe Clone()
        {
            var result = new MotilityTrackingSubRecipe();
            return this.Clone(result);
        }

        /// <summary>
        /// Copies into an existing instance so subclasses can reuse it for their own type. Fields
        /// not listed here, such as Parameterized, keep the target's own
        /// values.
        /// </summary>
        public ISubRecipe Clone(MotilityTrackingSubRecipe clone)
        {
            // Also clone the exposed params
            clone.ChannelIndex = this.ChannelIndex;
            clone.MaskIndex = this.MaskIndex;
            // The parent is not serialized and is shared by reference rather than copied.
            clone.parentRecipe = this.parentRecipe;
            clone.SampleWindowSize = this.SampleWindowSize;
            clone.SplitThreshold = this.SplitThreshold;
            clone.MergeThreshold = this.MergeThreshold;
            clone.MinObjectSize = this.MinObjectSize;
            clone.MaxObjectSize = this.MaxObjectSize;
            clone.MaxSearchRange = this.MaxSearchRange;
            clone.CutUsingCentroids = this.CutUsingCentroids;
            clone.IgnoreSmallMatches = this.IgnoreSmallMatches;
            clone.UniqueMutualMatchesOnly = this.UniqueMutualMatchesOnly;
            clone.ObjToObjOverlap = this.ObjToObjOverlap;
            clone.MergeOption = this.MergeOption;
            clone.AllowSplit = this.AllowSplit;
            clone.EnableLineage = this.EnableLineage;
            clone.MinFramesToBecomeClustered = this.MinFramesToBecomeClustered;
            clone.EnableRobustMeasurement = this.EnableRobustMeasurement;
            clone.RemoveShortTrackWhenMerging = this.RemoveShortTrackWhenMerging;
            clone.Track3D = this.Track3D;
            clone.Detect3DCrossChannelContacts = this.Detect3DCrossChannelContacts;
            clone.Detect3DSingleChannelContacts = this.Detect3DSingleChannelContacts;
            clone.RunPolorMeasOnMIP = this.RunPolorMeasOnMIP;
            clone.SizeConstraintPct = this.SizeConstraintPct;
            if (this.measurementConfig != null)
                clone.measurementConfig = this.measurementConfig.Clone();

            // Clone the non-exposed params
            clone.TrackWtihConfidenceImageEnabled = this.TrackWtihConfidenceImageEnabled;
            clone.TrackWtihConfidenceType = this.TrackWtihConfidenceType;
            clone.ConfidenceChannelIndex = this.ConfidenceChannelIndex;
            clone.MinSeedSize = this.MinSeedSize;
            clone.BimodalThresholdOffset = this.BimodalThresholdOffset;
            clone.SeedContrastThreshold = this.SeedContrastThreshold;
            clone.StabilityFrames = this.StabilityFrames;
            clone.SmoothingKernelSize = this.SmoothingKernelSize;
            clone.MaskShrinkingKernelSize = this.MaskShrinkingKernelSize;
            clone.ConfScaleFactor = this.ConfScaleFactor;
            clone.ConsiderOpticalFlow = this.ConsiderOpticalFlow;
            clone.ReferenceDirectionAngle = this.ReferenceDirectionAngle;
            return clone;
        }

        /// <summary>
        /// Write the parameters
        /// </summary>
        /// <param name="sb"></param>
        private void exportParameters(StringBuilder sb)
        {
            String DELIM = RecipeBase.DELIMITER;
            string CMT = RecipeBase.COMMENT_CHAR;

            // Lines go into a separate builder because the parameter count has to be written
            // before them.
            var config = new StringBuilder();

            var nParams = 0;

            config.AppendLine("Sample Window Size" + DELIM + this.SampleWindowSize.ToString());
            // Each nParams++ must follow exactly one AppendLine, or the header count will not
            // match the number of lines a reader expects.
            nParams++;

            config.AppendLine("Min Object Size" + DELIM + this.MinObjectSize.ToString());
            nParams++;

            config.AppendLine("Max Object Size" + DELIM + this.MaxObjectSize.ToString());
            nParams++;

            config.AppendLine("Max Search Range" + DELIM + this.MaxSearchRange.ToString());
            nParams++;

            // Float ToString follows the current culture, so the decimal separator can differ
            // between machines.
            config.AppendLine("Split Threshold" + DELIM + this.SplitThreshold.ToString());
            nParams++;

            config.AppendLine("Merge Threshold" + DELIM + this.MergeThreshold.ToString());
            nParams++;

            config.AppendLine("Min frames for overlapping" + DELIM + this.MinFramesToBecomeClustered.ToString());
            nParams++;

            // parentRecipe is not serialized, so it must be set again after loading before
            // exporting, or this line throws.
            config.AppendLine("Min Trajectory Length" + DELIM + this.parentRecipe.MinimumTrajLength.ToString());
            nParams++;

            config.AppendLine("Object split" + DELIM + (this.AllowSplit ? "Allow split" : "Ignore split"));
            nParams++;

            config.AppendLine("Object merge" + DELIM + this.MergeOption.ToString());
            nParams++;

            config.AppendLine("Enable Lineage" + DELIM + this.EnableLineage.ToString());
            nParams++;

            config.AppendLine("Enable Robust Measurement" + DELIM + this.EnableRobustMeasurement.ToString());
            nParams++;

            config.AppendLine("Object-to-object overlap" + DELIM + this.ObjToObjOverlap.ToString());
            nParams++;

            config.AppendLine("RemoveShortTrackWhenMerging" + DELIM + this.RemoveShortTrackWhenMerging.ToString());
            nParams++;

            config.AppendLine("ConsiderOpticalFlow" + DELIM + this.ConsiderOpticalFlow.ToString());
            nParams++;

            // With 15 lines the header reads "Parameters", then "15", the delimiter, the comment
            // marker and "Number of parameters".
            sb.AppendLine("Parameters");
            sb.Append(nParams.ToString());
            sb.AppendLine(DELIM + CMT + "Number of parameters");
            sb.Append(config.ToString());
        }


        public string ToExportString()
        {
            String DELIM = RecipeBase.DELIMITER;
            string CMT = RecipeBase.COMMENT_CHAR;

            var sb = new StringBuilder();
            sb.AppendLine("Motility");
            sb.Append(this.ChannelIndex.ToString());
            sb.AppendLine(DELIM + CMT + "Channel index");
            sb.Append(this.MaskIndex.ToString());
            sb.AppendLine(DELIM + CMT + "Mask index");
            this.exportParameters(sb);
            sb.AppendLine();

            sb.AppendLine("Measurements");
            // Reads through MeasurementConfig, so the default template is created here if none
            // exists yet.
            var names = this.MeasurementConfig.GetSelectedNames();
            sb.Append(names.Count.ToString());
            sb.AppendLine(DELIM + CMT + "Number of measurements");
            foreach (string name in names)
            {
                sb.AppendLine(name);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Runs before stored values are read. A stream that holds ConsiderOpticalFlow overrides
        /// this, and an older stream keeps true instead of false.
        /// </summary>
        [System.Runtime.Serialization.OnDeserializing()]
        internal void OnDeserializing(System.Runtime.Serialization.StreamingContext context)
        {
            //Set new added run-time recipe fields to default values
            this.ConsiderOpticalFlow = true;
        }
    }
}
