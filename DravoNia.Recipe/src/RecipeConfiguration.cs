/*
 * Model value recording a field's frame width, height, channel count and whether it is RGB, filled
 * from a Field or from an extent and explicit values. Both SetFrom overloads set all four
 * properties, so a configuration built from a field never keeps the -1 defaults.
 */
using System;
using System.Xml.Serialization;

using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;


namespace DravoNia.Recipe
{
    [Serializable]
    [ModelValue]
    public class RecipeConfiguration
    {
        /// <summary>
        /// -1 marks a size or count that was never set from a field.
        /// </summary>
        protected int fovWidth = -1;
        protected int fovHeight = -1;
        protected int fovChannels = -1;
        protected Boolean hasCombined = false;

        public RecipeConfiguration()
        {
        }
        public RecipeConfiguration(Field field)
        {
            SetFrom(field);
        }

        [ModelProperty]
        public int FovWidth
        {
            set { fovWidth = value; }
            get { return fovWidth; }
        }
        [ModelProperty]
        public int FovHeight
        {
            set { fovHeight = value; }
            get { return fovHeight; }
        }
        [ModelProperty]
        public int FovChannels
        {
            get { return fovChannels; }
            set { fovChannels = value; }
        }
        [ModelProperty]
        public Boolean HasCombined
        {
            get { return hasCombined; }
            set { hasCombined = value; }
        }

        public void SetFrom(FourSpace extent, int fovChannels, Boolean hasCombined)
        {
            if (extent != null)
            {
                FovWidth  = (int)extent.Width;
                FovHeight = (int)extent.Height;
            }
            else
            {
                // Without an extent the frame is recorded as 0 by 0, not -1.
                FovWidth = 0;
                FovHeight = 0;
            }

            FovChannels = fovChannels;
            HasCombined = hasCombined;
        }
        public void SetFrom(Field field)
        {
            // A null channel list counts as 0 channels; a null field throws NullReferenceException
            // at field.Extent.
            SetFrom(field.Extent, field.Channels != null ? field.Channels.Count : 0, ImagingUtility.IsRGB(field));
        }
    }
}
