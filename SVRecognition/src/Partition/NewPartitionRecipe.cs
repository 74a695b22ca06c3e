/*
 * Holds the settings of a partition step as a serializable recipe: teaching samples, a nested
 * soft-fitting recipe, a seed-mask threshold, cell-size limits and channel and mask index fields.
 * Most properties read and write private fields directly, but SmoothingKernelSize is kept inside
 * the nested soft-fitting recipe. Cloning goes through a private copy constructor that runs the
 * base copy and then CopyFrom, which clones each teaching sample and the soft-fitting recipe.
 * Serialization hooks drop the teaching samples before saving unless the settings keep learning
 * history, and give the optional index fields their defaults before loading.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using ValbeVio.MainGUI;
using ValbeVio.SVRecognition.Recipes;
using ValbeVio.SVRecognition.SoftFitting;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Recipe;
using DravoNia.Utility;
using DravoNia.Utility.Values;

#endregion

namespace ValbeVio.SVRecognition.Partition
{
    /// <summary>
    /// This recipe is used to do partition.
    /// </summary>
    [Serializable]
    [ModelAttribute(Name = "Partition Procedure")]
    public class NewPartitionRecipe : RecipeBase, IUpdatableRecipe, INewPartitionRecipe, ICloneable
    {
        #region Properties

        public List<SoftFittingTeachingSample> TeachingSamples
        {
            get { return teachingSamples; }
            // Null is replaced by an empty list, so callers and CopyFrom can iterate without a
            // null check.
            set { teachingSamples = value ?? new List<SoftFittingTeachingSample>(); }
        }

        public SoftFittingRecipe SoftFittingRecipe
        {
            get { return softFittingRecipe; }
            // Null becomes a fresh default recipe, which matters because SmoothingKernelSize reads
            // and writes through this object.
            set { softFittingRecipe = value ?? new SoftFittingRecipe(); }
        }

        /// <summary>
        /// UserParametizedValues shows this to users under the label "Threshold", and
        /// ClearDataIfRequired restores it to 10.
        /// </summary>
        public double SeedMaskThreshold
        {
            get { return seedMaskThreshold; }
            [Spec(SpecAttribute.SpecType.IntegerOrMore)]
            set { seedMaskThreshold = value; }
        }
        
        /// <summary>
        /// Get or set the minimum size (area) of a cell for inspection.
        /// </summary>
        public int MinCellSize
        {
            get { return minCellSize; }
            [Spec(SpecAttribute.SpecType.IntegerOrMore)]
            set { minCellSize = value; }
        }


        /// <summary>
        /// Get or set the maximum size (area) of a cell for inspection.
        /// </summary>
        public int MaxCellSize
        {
            get { return maxCellSize; }
            [Spec(SpecAttribute.SpecType.IntegerOrMore)]
            set { maxCellSize = value; }
        }

        /// <summary>
        /// Get or set the kernel size for seed mask smoothing.
        /// </summary>
        public int SmoothingKernelSize
        {
            // There is no field of its own here. The value lives in the soft-fitting recipe, so it
            // is cloned with that recipe in CopyFrom and returns to that recipe's default when
            // ClearDataIfRequired replaces it.
            get { return softFittingRecipe.SmoothingKernelSize; }
            set { softFittingRecipe.SmoothingKernelSize = value; }
        }


        /// <summary>
        /// Get or set whether seed masks are generated.
        /// </summary>
        public bool GenerateSeedMasks
        {
            get { return generateSeedMasks; }
            set { generateSeedMasks = value; }
        }

        /// <summary>
        /// Gets or sets the visibility of this recipe.
        /// </summary>
        public override ParameterVisibility Visibility
        {
            get { return visibility; }
            set { visibility = value; }
        }

        /// <summary>
        /// The five index properties are plain storage. Their defaults are input channel 0, input
        /// mask 0, output channel 0, output mask 1 and confidence channel 1, set by the field
        /// initializers and again by OnDeserializing.
        /// </summary>
        public int InputPartitionChannelIndex
        {
            get { return inputPartitionChannelIndex; }
            set { inputPartitionChannelIndex = value; }
        }

        public int InputPartitionMaskIndex
        {
            get { return inputPartitionMaskIndex; }
            set { inputPartitionMaskIndex = value; }
        }

        public int OutputPartitionChannelIndex
        {
            get { return outputPartitionChannelIndex; }
            set { outputPartitionChannelIndex = value; }
        }

        public int OutputPartitionMaskIndex
        {
            get { return outputPartitionMaskIndex; }
            set { outputPartitionMaskIndex = value; }
        }

        public int OutputConfidenceChannelIndex
        {
            get { return outputConfidenceChannelIndex; }
            set { outputConfidenceChannelIndex = value; }
        }
        #endregion

        #region Data Members

        private List<SoftFittingTeachingSample> teachingSamples = new List<SoftFittingTeachingSample>();
        private SoftFittingRecipe softFittingRecipe = new SoftFittingRecipe();
        private double seedMaskThreshold = 10;
        private int minCellSize = 100;
        private int maxCellSize = 500;
        private bool generateSeedMasks;
        private bool floatsUpParams;
        /// <summary>
        /// annotation and applicationName never hold null through their properties, because the
        /// setters turn null into an empty string.
        /// </summary>
        private string annotation = "";
        private string applicationName = "";
        private bool isUpdateable = true;
        private bool updateFromScratch;
        private ParameterVisibility visibility;

        /// <summary>
        /// OptionalField lets streams written without these fields still load; in that case the
        /// values set in OnDeserializing remain.
        /// </summary>
        [OptionalField]
        private int inputPartitionChannelIndex;
        [OptionalField]
        private int inputPartitionMaskIndex;
        [OptionalField]
        private int outputPartitionChannelIndex;
        [OptionalField]
        private int outputPartitionMaskIndex = 1;
        [OptionalField]
        private int outputConfidenceChannelIndex = 1;
        #endregion


        #region Constructor

        public NewPartitionRecipe()
        {
        }

        // ReSharper disable UnusedMember.Local
        private NewPartitionRecipe(NewPartitionRecipe oldOne)
            : base(oldOne)
        {
            // The base constructor copies base state first. CopyFrom then overwrites this class's
            // own fields along with the Name and Modified values.
            CopyFrom(oldOne);
        }
        // ReSharper restore UnusedMember.Local

        #endregion

        #region IParameterized Interface

        public override IList UserParametizedOp
        {
            get
            {
                // The recipe itself is exposed as its only user-parameterized operation, and the
                // setter ignores any list assigned to it.
                return new List<IRecipe> { this };
            }
            set
            {
            }
        }

        public IDictionary UserParametizedValues()
        {
            // Maps property names to display labels, and only these three properties appear in the
            // result.
            Dictionary<string, string> names = new Dictionary<string, string>();
            names.Add("SeedMaskThreshold", "Threshold");
            names.Add("MinCellSize", "Min Cell Size");
            names.Add("MaxCellSize", "Max Cell Size");

            // Reads every public instance property by reflection. Returning null from the error
            // handler keeps a getter that throws from aborting the whole call.
            Dictionary<string, object> all = TypeUtil.GetPropertyValues(this, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance,
                                                    delegate(string propName, Exception exc)
                                                    {
                                                        return null; // Any exception results in removing the param from display list.
                                                    });

            Dictionary<string, string> ret = new Dictionary<string, string>();
            // Only mapped properties are kept, keyed by their label; for example,
            // SeedMaskThreshold at its default of 10 yields "Threshold" -> "10".
            foreach (string key in all.Keys)
            {
                if (names.ContainsKey(key))
                {
                    ret.Add(names[key], all[key].ToString());
                }
            }
            return ret;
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
            get { return floatsUpParams; }
            set { floatsUpParams = value; }
        }

        public override string CustomAnnotation
        {
            get { return annotation; }
            set { annotation = value ?? ""; }
        }

        public override string ApplicationName
        {
            get { return applicationName; }
            set { applicationName = value ?? ""; }
        }

        [OnDeserializing]
        protected void OnDeserializing(StreamingContext context)
        {
            // Field initializers do not run when the formatter builds this object, so these
            // assignments set the initializer defaults before stored values overwrite them.
            // Streams that lack these fields keep these defaults.
            inputPartitionChannelIndex = 0;
            inputPartitionMaskIndex = 0;
            outputPartitionChannelIndex = 0;
            outputPartitionMaskIndex = 1;
            outputConfidenceChannelIndex = 1;
        }

        [OnSerializing]
        protected void OnSerializing(StreamingContext context)
        {
            // This replaces the list on the live object, not just in the stream. After a save with
            // history disabled, the teaching samples are gone from this recipe as well.
            if (!Settings.SaveRecipeLearningHistory)
            {
                TeachingSamples = new List<SoftFittingTeachingSample>();
            }
        }
        #endregion

        #region IUpdatableRecipe Interface

        public bool IsUpdateable
        {
            get { return isUpdateable; }
            set { isUpdateable = value; }
        }

        public bool UpdateFromScratch
        {
            get { return updateFromScratch; }
            set { updateFromScratch = value; }
        }

        public void ClearDataIfRequired()
        {
            // Restores the same values as the field initializers and leaves the index fields,
            // flags, names and annotation unchanged.
            softFittingRecipe = new SoftFittingRecipe();
            teachingSamples.Clear();
            seedMaskThreshold = 10;
            minCellSize = 100;
            maxCellSize = 500;
        }

        #endregion

        #region INewPartitionRecipe Interface

        public bool WizardCreatedRecipe
        {
            // Always reports true; like LearningSet and SavedImagePaths, it returns a fixed value
            // and ignores assignments.
            get { return true; }
            set { }
        }

        public FieldList LearningSet
        {
            get { return new FieldList(); }
            set { }
        }

        public string SerializedUri
        {
            // Stored in the base Tags collection. A read gives null when the "Uri" entry is not a
            // string, and a write stores "" for null.
            get { return Tags["Uri"] as string; }
            set { Tags["Uri"] = value ?? ""; }
        }

        public string[] SavedImagePaths
        {
            get { return new string[0]; }
            set { }
        }

        public void CopyFrom(NewPartitionRecipe copyingRecipe)
        {
            // Each sample is stored as the result of its Clone() instead of the source's
            // reference. Null entries are skipped, so the copy can hold fewer samples than the
            // source.
            teachingSamples.Clear();
            foreach (SoftFittingTeachingSample sample in copyingRecipe.teachingSamples)
            {
                if (sample != null)
                {
                    teachingSamples.Add(sample.Clone() as SoftFittingTeachingSample);
                }
            }

            name = copyingRecipe.Name;
            modified = copyingRecipe.Modified;
            // Takes a clone instead of the source's reference, and a null value in the source
            // stays null here.
            softFittingRecipe = copyingRecipe.softFittingRecipe == null ? null : copyingRecipe.softFittingRecipe.Clone() as SoftFittingRecipe;
            seedMaskThreshold = copyingRecipe.seedMaskThreshold;
            minCellSize = copyingRecipe.minCellSize;
            maxCellSize = copyingRecipe.maxCellSize;
            generateSeedMasks = copyingRecipe.generateSeedMasks;
            floatsUpParams = copyingRecipe.floatsUpParams;
            annotation = copyingRecipe.annotation;
            applicationName = copyingRecipe.applicationName;
            isUpdateable = copyingRecipe.isUpdateable;
            visibility = copyingRecipe.visibility;

            // These go through the properties, but the setters are plain, so the effect is the
            // same as copying the fields directly.
            InputPartitionChannelIndex = copyingRecipe.InputPartitionChannelIndex;
            InputPartitionMaskIndex = copyingRecipe.InputPartitionMaskIndex;
            OutputPartitionChannelIndex = copyingRecipe.OutputPartitionChannelIndex;
            OutputPartitionMaskIndex = copyingRecipe.OutputPartitionMaskIndex;
            OutputConfidenceChannelIndex = copyingRecipe.OutputConfidenceChannelIndex;
        }

        #endregion

        #region ICloneable Members

        public object Clone()
        {
            // The private copy constructor copies both the base state and this class's fields, in
            // that order.
            return new NewPartitionRecipe(this);
        }

        #endregion
    }
}
