/*
 * Teaches an event soft-matching procedure from a small measurement series and records a learned
 * image in it. A clone is then checked: it must be ready, enhance the data exactly as the original
 * does, and keep the learned regions and measures. A second test checks that cloning a new
 * subregion procedure keeps its channel, mask and filter settings.
 */
using System.Collections.Generic;
using DravoNia.Utility;
using SoftMatching_m;
using ValbeVio.SVEventDetection.Recipes;
using ValbeVio.SVEventDetection.EventSoftMatching;
using Xunit;

namespace ValbeVio.Tests.SVEventDetection
{
    /// <summary>An event soft-matching procedure taught from measurement series, then copied (procedure copy/paste).</summary>
    public class EventSoftMatchingRecipeTests
    {
        [Fact]
        public void CopyKeepsWhatWasLearned()
        {
            // Two measures over ten frames; frames 6-8 are the wanted event, 0-2 not, 3-4 background.
            double[] data = { 0, 0, 0, 0, 0, 10, 10, 10, 10, 10, 1, 1, 1, 1, 1, 5, 5, 5, 5, 5 };
            var recipe = new EventSoftMatchingRecipe();
            Assert.False(recipe.Ready);
            // Before learning the procedure is not ready. The three ranges are the wanted,
            // unwanted and background frames named above.
            Assert.True(InteractiveSegWrapper.LearnData(data, 2, 10, new[] { 6, 8 }, 1, new[] { 0, 2 }, 1, new[] { 3, 4 }, 1, recipe));
            // Learn mode (EventSoftMatching.OnSMEvent) records the field, its regions and measures in the procedure.
            var field = new DravoNia.Imaging.Field();
            recipe.AddLearnedImage(field, new List<Range<double>> { new Range<double>(6, 8) }, new List<Range<double>> { new Range<double>(0, 2) },
                new List<Range<double>> { new Range<double>(3, 4) }, new List<string> { "A", "B" });

            var copy = (EventSoftMatchingRecipe)recipe.Clone();

            Assert.True(copy.Ready);
            double[] original = null, copied = null;
            Assert.True(InteractiveSegWrapper.EnhanceData(data, 2, 10, recipe, ref original));
            Assert.True(InteractiveSegWrapper.EnhanceData(data, 2, 10, copy, ref copied));
            // Equal output from the copy shows that the learned model was copied, not only the
            // Ready flag.
            Assert.Equal(original, copied);
            // Index 7 lies in the wanted range and index 1 in the unwanted one, so enhancement
            // must rank 7 higher.
            Assert.True(copied[7] > copied[1]);
            var sample = copy.GetLearnedSampleData((DravoNia.Modeling.IModel)copy.LearnedImages[0]);
            Assert.Equal(8.0, ((Range<double>)sample.WantRegions[0]).Max);
            Assert.Equal(new List<string> { "A", "B" }, copy.LearnedMeasures);
        }

        [Fact]
        public void CopyOfANewSubregionProcedureKeepsItsChannelAndFilter()
        {
            var recipe = new SubregionProcessingRecipe { ChannelIndex = 1, MaskIndex = 2, FilterType = SubregionProcessingRecipe.FilterType_e.Size };

            // Clone is called through ICloneable, so the interface implementation is the one being
            // checked.
            var copy = (SubregionProcessingRecipe)((System.ICloneable)recipe).Clone();

            Assert.Equal(1, copy.ChannelIndex);
            Assert.Equal(2, copy.MaskIndex);
            Assert.Equal(SubregionProcessingRecipe.FilterType_e.Size, copy.FilterType);
        }
    }
}
