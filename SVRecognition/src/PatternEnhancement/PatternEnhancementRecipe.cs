/*
 * Serializable settings for one pattern-enhancement step. PreProcessing chains the step through
 * its input and output tags, which are the PatternEnhancement module's own tags.
 */
using System;
using System.Runtime.Serialization;

using DravoNia.Modeling;
using DravoNia.Recipe;
using ValbeVio.SVRecognition.PreProcessing;

namespace ValbeVio.SVRecognition.PatternEnhancement
{
    /// <summary>
    /// A pattern-enhancement pre-processing step: the operation, the filter size it was taught
    /// with and the kernel sizes learned from the drawn regions.
    /// </summary>
    [Serializable]
    [ModelValue()]
    public class PatternEnhancementRecipe : ISubRecipe, IPreProcessingOpRecipe
    {
        /// <summary>
        /// Not serialized, so a deserialized recipe has no parent until one is set again.
        /// </summary>
        [NonSerialized]
        protected IModel parentRecipe;
        protected bool parameterized;

        public PatternEnhancementOperation Operation { get; set; }
        public float FilterSize { get; set; }
        public int HorzKernelSize { get; set; }
        public int VertKernelSize { get; set; }

        /// <summary>
        /// Reports active whatever its settings are.
        /// </summary>
        public bool IsActive => true;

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

        public string OpString => Operation.ToString();
        public string InputTag => PatternEnhancement.PatternEnhancementInputTag;
        public string OutputTag => PatternEnhancement.PatternEnhancementOutputTag;

        /// <summary>
        /// A shallow copy. Every field is a number, flag or enum, except the parent, which the copy
        /// shares.
        /// </summary>
        public ISubRecipe Clone()
        {
            return (ISubRecipe)MemberwiseClone();
        }
    }
}
