using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using DravoNia.Modeling;
using DravoNia.Imaging;
using DravoNia.Imaging.Codecs;
using DravoNia.Imaging.Processors;
using DravoNia.Imaging.ImageTypes;

using DravoNia.Utility;

using DravoNia.Recipe;

using DravoNia.Measurement;
using DravoNia.Measurement.MeasurementOperations;
using DravoNia.Measurement.WorkspaceSchema;
using DravoNia.Measurement.FeatureCalculation;

using FENDEVO;

using ValbeVio.SVMeasurement.ViewModels;
using ValbeVio.SVMeasurement.Objects;

namespace ValbeVio.SVMeasurement.Recipes
{
    /// <summary>
    /// Saved procedure of robust intensity measurements on one channel and one mask. Each
    /// measurement is stored as a dictionary keyed by setting name, so the class itself holds no
    /// view-model types.
    /// </summary>
    [Serializable]
    [ModelAttribute(Name = DEFAULT_NAME)]
    public class RobustMeasurementRecipe : RecipeBase, IRevertible, IUpdatableRecipe
    {
        #region Constants
        /// <summary>
        /// The current recipe version.
        /// </summary>
        private const int CURRENT_VERSION = 0;

        /// <summary>
        /// The default name for recipes.
        /// </summary>
        private const string DEFAULT_NAME = "Robust Measurement Procedure";

        /// <summary>
        /// The default execution index.
        /// </summary>
        private const int DEFAULT_INDEX = 0;
        #endregion



        #region Private Fields
        /// <summary>
        /// Counts instances created in this process and is used only to number default names.
        /// Because it is static, it is never written with a recipe.
        /// </summary>
        [NonSerialized]
        private static int robustRecipeCount;

        /// <summary>
        /// Name of the requesting application.
        /// </summary>
        [OptionalField(VersionAdded = 1)]
        private string applicationName = string.Empty;

        /// <summary>
        /// A custom annotation to show in the collapsed node view.
        /// </summary>
        [OptionalField(VersionAdded = 1)]
        private string customAnnotation = string.Empty;

        /// <summary>
        /// A snapshot of the model.
        /// </summary>
        [NonSerialized]
        private RobustMeasurementRecipe snapshot;



        /// <summary>
        /// Current version of recipe for serialization.
        /// </summary>
        private int version;

        /// <summary>
        /// Index of the channel on which the feature is calculated.
        /// </summary>
        private int channelIndex;

        /// <summary>
        /// The object mask index, (a channel and mask index).
        /// </summary>
        private Tuple<int, int> maskIndex = new Tuple<int, int>(0, 0);

        /// <summary>
        /// The list of robust measurements.
        /// </summary>
        private List<Dictionary<string, object>> robustMeasurements = new List<Dictionary<string, object>>();

        
        #endregion

        #region Constructors
        /// <summary>
        /// The name is taken before the count goes up, so the first recipe is numbered 1.
        /// </summary>
        public RobustMeasurementRecipe()
        {
            Name = GetNewRecipeName();
            ++robustRecipeCount;
        }

        /// <summary>
        /// The base constructor runs first, then CopyFrom repeats the base copy and adds the
        /// recipe's own fields. A clone raises the counter but keeps the original's name.
        /// </summary>
        public RobustMeasurementRecipe(RobustMeasurementRecipe original)
            : base(original)
        {
            ++robustRecipeCount;
            CopyFrom(original);
        }

        public RobustMeasurementRecipe(RobustMeasureViewModel viewModel)
        {
            Name = GetNewRecipeName();
            ++robustRecipeCount;
            LoadViewModel(viewModel);
        }
        #endregion //Constructors

        #region RecipeBase
        /// <summary>
        /// Example: with two recipes already created in this process, this returns "Robust
        /// Measurement Procedure 3". The count never goes down, so numbers can skip.
        /// </summary>
        public static string GetNewRecipeName()
        {
            return string.Format("{0} {1}", DEFAULT_NAME, robustRecipeCount + 1);
        }

        public RobustMeasureViewModel CreateViewModel()
        {
            RobustMeasureViewModel viewModel = new RobustMeasureViewModel();
            viewModel.Recipe = this;
            viewModel.ChannelIndex = channelIndex;
            viewModel.MaskIndex = maskIndex;

            foreach (Dictionary<string, object> measurementData in robustMeasurements)
            {
                viewModel.AddMeasurement(CreateViewModelFromDictionary(measurementData));
            }

            return viewModel;
        }

        /// <summary>
        /// Replaces the whole measurement list rather than merging into it. The view model's
        /// MaskIndex tuple is stored as the same reference.
        /// </summary>
        public void LoadViewModel(RobustMeasureViewModel viewModel)
        {
            robustMeasurements = new List<Dictionary<string, object>>();
            channelIndex = viewModel.ChannelIndex;
            maskIndex = viewModel.MaskIndex;

            foreach (RobustMeasurementViewModel measurement in viewModel.Measurements)
            {
                robustMeasurements.Add(CreateDictionaryFromViewModel(measurement));
            }
        }

        /// <summary>
        /// Every key read here must exist with exactly this boxed type. A missing key throws
        /// KeyNotFoundException, and a value boxed as another type (for example a double in place
        /// of a float) throws InvalidCastException. "MeasurementType" and "UsePercentile" are
        /// stored but not read back here.
        /// </summary>
        private RobustMeasurementViewModel CreateViewModelFromDictionary(Dictionary<string, object> measurementData)
        {
            return new RobustMeasurementViewModel()
            {
                Name = (string)measurementData["Name"],
                Enhancement = (RobustMeasurementViewModel.RobustEnhancement)measurementData["Enhancement"],
                InnerRadius = (float)measurementData["InnerRadius"],
                MiddleRadius = (float)measurementData["MiddleRadius"],
                OuterRadius = (float)measurementData["OuterRadius"],
                UseRingRatio = (bool)measurementData["UseRingRatio"],
                UpperPercentile = (float)measurementData["UpperPercentile"],
                LowerPercentile = (float)measurementData["LowerPercentile"],
                UsePercentileRatio = (bool)measurementData["UsePercentileRatio"],
                UseTrimMean = (bool)measurementData["UseTrimMean"]
            };
        }

        /// <summary>
        /// Keys written here must stay in step with the keys read in CreateViewModelFromDictionary.
        /// Renaming a key breaks reading recipes saved earlier.
        /// </summary>
        private Dictionary<string, object> CreateDictionaryFromViewModel(RobustMeasurementViewModel viewModel)
        {
            return new Dictionary<string, object>()
            {
                { "Name", viewModel.Name },
                { "Enhancement", viewModel.Enhancement },
                { "InnerRadius", viewModel.InnerRadius },
                { "MiddleRadius", viewModel.MiddleRadius },
                { "OuterRadius", viewModel.OuterRadius },
                { "UseRingRatio", viewModel.UseRingRatio },
                { "MeasurementType", viewModel.MeasurementType },
                { "UseTrimMean", viewModel.UseTrimMean },
                { "UsePercentile", viewModel.UsePercentile },
                { "UpperPercentile", viewModel.UpperPercentile },
                { "LowerPercentile", viewModel.LowerPercentile },
                { "UsePercentileRatio", viewModel.UsePercentileRatio }
            };
        }

        public override RecipeBase Clone()
        {
            return new RobustMeasurementRecipe(this);
        }
        #endregion

        #region IUpdatableRecipe
        public bool IsUpdateable
        {
            get { return false; }
            set { throw new NotImplementedException(); }
        }

        public bool WizardCreatedRecipe
        {
            get { return true; }
            set { throw new NotImplementedException(); }
        }

        public FieldList LearningSet
        {
            get
            {
                return FieldList.GetEmptyFieldList();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Kept in the base class tags, so it is copied and saved along with them. The getter
        /// returns null when the tag is absent or is not a string.
        /// </summary>
        public string SerializedUri
        {
            get
            {
                if (tags.Contains("Uri"))
                    return tags["Uri"] as string;
                else
                    return null;
            }
            set
            {
                tags["Uri"] = value;
            }
        }

        public bool UpdateFromScratch
        {
            get { return false; }
            set { throw new NotImplementedException(); }
        }

        public void ClearDataIfRequired() { }
        #endregion

        #region IRevertible
        public bool CanRevert { get { return false; } }

        /// <summary>
        /// Create a copy of the model and store it locally.
        /// </summary>
        /// <param name="data"> A RobustMeasurementRecipe Object </param>
        /// <returns>True if the snapshot was successful.</returns>
        public bool TakeSnapshot(object data)
        {
            // Only a RobustMeasurementRecipe is accepted; a null or any other type leaves the
            // current snapshot unchanged and returns false. The snapshot is a deep clone, so later
            // edits to the source do not reach it.
            RobustMeasurementRecipe recipe = data as RobustMeasurementRecipe;
            if (recipe is RobustMeasurementRecipe)
            {
                snapshot = recipe.Clone() as RobustMeasurementRecipe;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Restores the snapshot of the model.
        /// </summary>
        /// <returns>True if the snapshot is successfully restored.</returns>
        public bool RestoreSnapshot()
        {
            // Returns true even when there is no snapshot to restore. The snapshot is cleared
            // after one restore, so a second call changes nothing.
            if (snapshot is RobustMeasurementRecipe)
            {
                CopyFrom(snapshot);
                snapshot = null;
            }
            return true;
        }
        #endregion

        #region ICopyable
        /// <summary>
        /// Determines if the Algorithm Step being edited consists of operators with visible object outputs.
        /// This determines whether a displayable object plane gets created for the algorithm step.
        /// </summary>
        public override bool CreatesObjects
        {
            get { return false; }
        }

        /// <summary>
        /// The operator parameters that are exposed in the Algorithm Step's user interface.
        /// </summary>
        public override System.Collections.IList UserParametizedOp
        {
            get { return null; }
            set { throw new System.NotImplementedException(); }
        }

        /// <summary>
        /// Determines if a recipe has exposed parameters.
        /// </summary>
        public override bool IsParameterized
        {
            get { return false; }
        }

        /// <summary>
        /// Determines if exposed parameters should be duplicated in other instances of identical Algorithm Step.
        /// </summary>
        public override bool FloatUpParams
        {
            get { return false; }
            set { throw new System.NotImplementedException(); }
        }

        /// <summary>
        /// Used for a custom annotation text to appear when the node is collapsed.
        /// </summary>
        public override string CustomAnnotation
        {
            get 
            {
                if (customAnnotation != null)
                    return customAnnotation;

                return string.Empty;
            }
            set { customAnnotation = value; }
        }

        /// <summary>
        /// Identifies the name of the application that requests the service.
        /// </summary>
        public override string ApplicationName
        {
            get { return applicationName; }
            set { applicationName = value; }
        }

        /// <summary>
        /// Copies all non-static values from the original recipe.
        /// </summary>
        public override void CopyFrom(RecipeBase original)
        {
            base.CopyFrom(original);

            RobustMeasurementRecipe robustRecipe = original as RobustMeasurementRecipe;
            if (robustRecipe != null && robustRecipe != this)
            {
                channelIndex = robustRecipe.channelIndex;
                maskIndex = robustRecipe.maskIndex;
                robustMeasurements = new List<Dictionary<string, object>>();
                
                // Necessary: You have to copy each dictionary into its own dictionary
                foreach (Dictionary<string, object> measurementData in robustRecipe.robustMeasurements)
                {
                    // A shallow copy of the entries. Because the stored values are strings, enums,
                    // floats and bools, edits to the copy do not reach the source.
                    Dictionary<string, object> measurementDataCopy = new Dictionary<string, object>();
                    foreach (string key in measurementData.Keys)
                    {
                        measurementDataCopy[key] = measurementData[key];
                    }

                    robustMeasurements.Add(measurementDataCopy);
                }
            }
        }
        #endregion ICopyable
    }
}
