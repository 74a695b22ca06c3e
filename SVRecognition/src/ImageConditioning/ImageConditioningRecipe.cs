/*
 * Holds the settings for one image-conditioning preprocessing step: the operation (Median by
 * default), a filter size (10 by default), whether to save the output image, and an output channel
 * ID (-1 by default). The settings are exposed as model properties. The step's name comes from the
 * operation enum, and its input and output tags come from ImageConditioning. Binary serialization
 * stores every setting except the parent link, and Clone produces an independent copy that points
 * to the same parent.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using DravoNia.Modeling;
using DravoNia.Modeling.Documentation;
using DravoNia.Recipe;
using ValbeVio.SVRecognition.PreProcessing;

namespace ValbeVio.SVRecognition.ImageConditioning
{
    [Serializable]
    [ModelValue()]
    public class ImageConditioningRecipe : ISubRecipe, IPreProcessingOpRecipe
    {
        /// <summary>
        /// Not serialized, so after deserialization this is null until ParentRecipe is assigned
        /// again.
        /// </summary>
        [NonSerialized]
        protected IModel parentRecipe;
        protected ImageConditioningOperation operation = ImageConditioningOperation.Median;
        protected float filterSize = 10.0f;
        protected bool saveOutputImage = false;
        protected int outputImageChannelID = -1;
        /// <summary>
        /// Marked optional so that serialized data lacking this field still deserializes; the field
        /// then holds false.
        /// </summary>
        [OptionalField]
        protected bool parameterized = false;

        public ImageConditioningRecipe()
        {
        }

        #region IRecipe Members

        /// <summary>
        /// Hard-wired to true, so this recipe can never report itself as inactive.
        /// </summary>
        public bool IsActive
        {
            get { return true; }
        }
        public bool Parameterized
        {
            get { return parameterized; }
            set { parameterized = value; }
        }

        public IModel ParentRecipe
        {
            get { return parentRecipe; }
            set { parentRecipe = value; }
        }

        [ModelProperty]
        public ImageConditioningOperation Operation
        {
            get { return operation; }
            set { operation = value; }
        }
        [ModelProperty]
        public float FilterSize
        {
            get { return filterSize; }
            set { filterSize = value; }
        }
        [ModelProperty]
        public bool SaveOutputImage
        {
            get { return saveOutputImage; }
            set { saveOutputImage = value; }
        }
        [ModelProperty]
        public int OutputImageChannelID
        {
            get
            {
                return outputImageChannelID;
            }
            set
            {
                outputImageChannelID = value;
            }
        }

        #endregion

        /// <summary>
        /// The enum member name of the operation, e.g. "Median" with the default setting.
        /// </summary>
        public string OpString
        {
            get
            {
                return operation.ToString();
            }
        }
        /// <summary>
        /// Both tags are read from static ImageConditioning members, so every instance reports the
        /// same pair.
        /// </summary>
        public string InputTag
        {
            get { return ImageConditioning.ImageConditioningInputTag; }
        }
        public string OutputTag
        {
            get { return ImageConditioning.ImageConditioningOutputTag; }
        }

        /// <summary>
        /// The clone shares the parent reference but has its own copies of the value-type settings.
        /// </summary>
        public ISubRecipe Clone()
        {
            return new ImageConditioningRecipe()
            {
                parentRecipe = this.parentRecipe,
                operation = this.operation,
                filterSize = this.filterSize,
                saveOutputImage = this.saveOutputImage,
                outputImageChannelID = this.outputImageChannelID,
            };
        }
    }
}
