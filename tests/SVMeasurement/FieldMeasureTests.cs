/*
 * Runs the wizard's field measurement on a one-channel, two-frame field and reads the results back
 * from the data manager. Only the selected intensity features are stored, each named after the
 * channel with a Field prefix and holding one value per frame. A call without a FOV entry must
 * throw.
 */
using System;
using System.Collections;
using DravoNia.Imaging;
using ValbeVio.SVMeasurement.Configuration;
using ValbeVio.SVMeasurement.WizardRecipes;
using Xunit;

namespace ValbeVio.Tests.SVMeasurement
{
    /// <summary>A wizard recipe's field measurement as the recipe invokes it: every channel measured as one object per frame, with the measures the recipe selects.</summary>
    public class FieldMeasureTests
    {
        [Fact]
        public void ChannelPlaneIsMeasuredAsFieldSeries()
        {
            var field = new Field();
            var channel = new Image(field, 2, 2, 1, 2, 8) { Name = "C0", ID = Guid.NewGuid() };
            // Frame 0 holds 10, 20, 30 and 40, so its mean is 100 / 4 = 25. Frame 1 is all zero
            // except one 8, so its max is 8.
            channel.SetPixels(0, 0, new byte[] { 10, 20, 30, 40 });
            channel.SetPixels(0, 1, new byte[] { 0, 0, 0, 8 });
            field.AddChannel(channel);
            field.AddMask(new Image(field, 2, 2, 1, 2, 8) { Name = "M0", ID = Guid.NewGuid() }, 0);
            var recipe = new WizardMeasurementRecipe();
            MeasConfigUtil.setupRecipeConfigs(field, true, recipe);
            recipe.Config.Categories[0].IntensityGroups[0].SelectAFeature("Mean", true);
            recipe.Config.Categories[0].IntensityGroups[0].SelectAFeature("Max", true);

            // The operation takes its inputs from a hashtable under the keys FOV and
            // MeasurementRecipe.
            WizardMeasureOperationForField.Instance.Invoke(new Hashtable { { "FOV", field }, { "MeasurementRecipe", recipe } }, null);

            int id = DataManager.Instance.GetSampleID(field);
            Assert.Equal(25.0, DataManager.Instance.GetValueAt("C0 Field Mean", id, 0, 0), 6);
            Assert.Equal(8.0, DataManager.Instance.GetValueAt("C0 Field Max", id, 0, 1), 6);
            // Total was never selected, so no series for it may exist.
            Assert.DoesNotContain("C0 Field Total", DataManager.Instance.GetAllMeasures(id, false));
        }

        [Fact]
        public void MissingFieldIsRefused()
        {
            Assert.ThrowsAny<Exception>(() => WizardMeasureOperationForField.Instance.Invoke(new Hashtable(), null));
        }
    }
}
