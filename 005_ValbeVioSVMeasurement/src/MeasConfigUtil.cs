using DravoNia.Imaging;
using ValbeVio.SVMeasurement.WizardRecipes;

namespace ValbeVio.SVMeasurement.Configuration
{
    /// <summary>
    /// Builds a measurement wizard recipe's configuration for a teaching image (written from the
    /// measurement wizard of 022, its caller), with mask and channel information gathered as
    /// SVMeasurement.BuildWizardMeasurementRecipe does.
    /// </summary>
    public static class MeasConfigUtil
    {
        /// <summary>
        /// The configuration follows the field's masks and channels. Teaching starts from the new
        /// configuration; otherwise the recipe's selections are carried over to it.
        /// </summary>
        public static void setupRecipeConfigs(Field fov, bool teaching, WizardMeasurementRecipe recipe)
        {
            if (fov == null || recipe == null)
                return;

            MaskInfo[] masks = new MaskInfo[fov.Masks.Count];
            int idx = 0;
            foreach (Image mask in fov.Masks)
            {
                int ch = 0;
                int mh = 0;
                ImagingUtility.LookupChannelMaskIndices(fov, mask, ref ch, ref mh);
                masks[idx] = new MaskInfo();
                masks[idx].Name = mask.Name;
                masks[idx].Index = mh;
                masks[idx].ChannelInfo.Index = ch;
                masks[idx].ChannelInfo.Name = ImagingUtility.GetMaskChannel(fov, mask).Name;
                idx++;
            }

            ChannelInfo[] channels = new ChannelInfo[fov.Channels.Count];
            idx = 0;
            foreach (Image channel in fov.Channels)
            {
                int c = 0;
                int m = 0;
                ImagingUtility.LookupChannelMaskIndices(fov, channel, ref c, ref m);
                channels[idx] = new ChannelInfo();
                channels[idx].Name = channel.Name;
                channels[idx].Index = c;
                idx++;
            }

            WizardMeasurementConfig config = new WizardMeasurementConfig(recipe, masks, channels);
            if (!teaching && recipe.Config != null)
            {
                config.Reconfigure(recipe.Config);
            }
            recipe.Config = config;
        }
    }
}
