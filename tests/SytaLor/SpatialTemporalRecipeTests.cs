/*
 * Configures a spatial-temporal recipe from a field with one plain channel and one channel tagged
 * as a confidence image. It then checks that the active channel procedure follows the index for
 * the plain channel and is null for the tagged one after it.
 */
using DravoNia.Imaging;
using SVCell.SytaLor.Recipes;
using Xunit;

namespace ValbeVio.Tests.SytaLor
{
    /// <summary>The spatial-temporal procedure of SytaLor (015) as the viewer's channel selects it.</summary>
    public class SpatialTemporalRecipeTests
    {
        [Fact]
        public void ATaggedChannelAfterTheLastRecipeSelectsNoChannelProcedure()
        {
            var field = new Field { Name = "fov", BasePrecision = 8 };
            field.AddChannel(new Image(field, 4, 3, 1, 2, 8) { Name = "C0" });
            var confidence = new Image(field, 4, 3, 1, 2, 8) { Name = "C0 Confidence" };
            confidence.Tags["TaggedImage"] = "Confidence";
            field.AddChannel(confidence);
            var recipe = new SpatialTemporalRecipe();
            Assert.True(recipe.ConfigureBasedOn(field));

            recipe.ActiveChannelRecipeIndex = 0;
            Assert.Same(recipe[0], recipe.ActiveChannelRecipe);
            recipe.ActiveChannelRecipeIndex = 1;
            // Index 1 is the tagged channel, which lies past the last channel procedure, so no
            // procedure is selected.
            Assert.Null(recipe.ActiveChannelRecipe);
        }
    }
}
