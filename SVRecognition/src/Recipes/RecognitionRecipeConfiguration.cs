/*
 * Records the field-of-view width, height and channel count, plus a flag taken from the field's
 * IsRGB result, either from explicit values or from an imaging field. Both the constructor that
 * takes a field and the field overload of SetFrom route through the extent overload, which does
 * the actual assignments.
 */
using System;

using DravoNia.Modeling;
using DravoNia.Imaging;

namespace ValbeVio.SVRecognition.Recipes
{
    /// <summary>
    /// Holds some metadata the user must select the very first time
    /// </summary>
    [Serializable, ModelValue]
    public class RecognitionRecipeConfiguration
    {
        protected bool hasCombined = false;

        [ModelProperty]
        public int FovWidth
        {
            get { return fovWidth; }
            set { fovWidth = value; }
        }
        [ModelProperty]
        public int FovHeight
        {
            get { return fovHeight; }
            set { fovHeight = value; }
        }
        [ModelProperty]
        public int FovChannels
        {
            get { return fovChannels; }
            set { fovChannels = value; }
        }
        [ModelProperty]
        public bool HasCombined
        {
            get { return hasCombined; }
            set { hasCombined = value; }
        }

        /// <summary>
        /// These start at -1 until a setter or SetFrom assigns them, and SetFrom writes 0 for a
        /// null extent, so -1 and 0 can be told apart.
        /// </summary>
        protected int fovWidth = -1;
        protected int fovHeight = -1;
        protected int fovChannels = -1;

        public RecognitionRecipeConfiguration() {}
        public RecognitionRecipeConfiguration(DravoNia.Imaging.Field field)
        {
            SetFrom(field);
        }

        /// <summary>
        /// Sets metada based on parameters.
        /// </summary>
        public void SetFrom(FourSpace extent, int fovChannels, bool hasCombined)
        {
            if (extent != null)
            {
                // The cast to int drops any fractional part of the extent's dimensions.
                FovWidth = (int)extent.Width;
                FovHeight = (int)extent.Height;
            }
            else
            {
                FovWidth = 0;
                FovHeight = 0;
            }
            FovChannels = fovChannels;
            HasCombined = hasCombined;
        }
        /// <summary>
        /// Sets metada based on parameters.
        /// </summary>
        public void SetFrom(DravoNia.Imaging.Field field)
        {
            // A null Channels list counts as 0 channels; a null field throws when Extent is read.
            SetFrom(field.Extent, (field.Channels != null) ? field.Channels.Count : 0, field.IsRGB());
        }
    }
}
