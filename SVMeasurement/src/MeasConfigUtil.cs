using System.Collections;
using System.Linq;
using DravoNia.Imaging;
using ValbeVio.SVMeasurement.Recipes;
using ValbeVio.SVMeasurement.WizardRecipes;

namespace ValbeVio.SVMeasurement.Configuration
{
    /// <summary>
    /// Builds a measurement wizard recipe's configuration for a teaching image (written from the
    /// measurement wizard of TelmeRen, its caller), with mask and channel information gathered as
    /// SVMeasurement.BuildWizardMeasurementRecipe does; maps a measurement recipe onto a field.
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

        /// <summary>
        /// Maps a measurement recipe's template onto a field when the recipe has no mapping yet (the
        /// recipe window does so for its example field), by name and by index: each mask the template's
        /// categories need (for a derived mask, its sources) to the field's mask of that name, else its
        /// first mask; each category to all the field's channels.
        /// </summary>
        public static void MapRecipeToField(NewMeasurementRecipe recipe, Field fov)
        {
            if (recipe.MaskMapping.Count > 0 || fov == null || fov.Masks.Count == 0 || recipe.Template == null)
                return;
            MeasurementConfig config = recipe.Template.Config;
            foreach (MeasurementCategory category in config.Categories)
            {
                recipe.ChannelMapping[category.CategoryName] = new ArrayList(fov.Channels.Select(c => c.Name).ToList());
                recipe.ChannelIndexMapping[category.CategoryName] = new ArrayList(Enumerable.Range(0, fov.Channels.Count).ToList());
                foreach (string required in config.GetRequiredMasks(category.CategoryName))
                {
                    string source1 = required, source2 = "None", operation = "None";
                    bool single = true;
                    if (config.IsDerivedMask(required))
                        config.GetDerivedMaskInfo(required, ref source1, ref source2, ref operation, ref single);
                    foreach (string name in new[] { source1, source2 }.Where(n => n != "None"))
                    {
                        Image mask = fov.Masks.FirstOrDefault(m => m.Name == name) ?? fov.Masks[0];
                        int channelIndex = 0, maskIndex = 0;
                        ImagingUtility.LookupChannelMaskIndices(fov, mask, ref channelIndex, ref maskIndex);
                        recipe.MaskMapping[name] = new[] { ImagingUtility.GetMaskChannel(fov, mask).Name, mask.Name };
                        recipe.MaskIndexMapping[name] = new[] { channelIndex, maskIndex };
                    }
                }
            }
        }
    }
}
