using System;
using DravoNia.Mining.RTree.Objects;
using SVCell.CyriRex.Recipes;
using Xunit;

namespace ValbeVio.Tests.CyriRex
{
    /// <summary>Fuzzy logic procedures of CyriRex (014): how Apply classifies the samples of a data set.</summary>
    public class FuzzyLogicTests
    {
        static FuzzyLogicFeature Feature(string name, string measurement, FuzzyLogicMembership membership)
        {
            return new FuzzyLogicFeature(name, "None", measurement, new[] { membership });
        }

        [Fact]
        public void TiesGoToTheHigherPriorityAndThenToTheHigherAverageOfThisSample()
        {
            // "All" scores 1 for any area; "Ramp" rises from 0 at a perimeter of 0 to 1 at 10.
            var all = new FuzzyLogicMembership("All", 0, 0, false, 1000, 2000, true);
            var ramp = new FuzzyLogicMembership("Ramp", 0, 10, true, 0, 0, false);
            var recipe = new FuzzyLogicRecipe();
            recipe.AvailableFeatures.Add(Feature("Size", "Area", all));
            recipe.AvailableFeatures.Add(Feature("Perimeter", "Perimeter", ramp));
            var a = new FuzzyLogicRule("A", 2);
            a.Features.Add(Feature("Size", "Area", all));
            a.Features.Add(Feature("Perimeter", "Perimeter", ramp));
            a.Features.Add(Feature("Perimeter", "Perimeter", ramp));
            var b = new FuzzyLogicRule("B", 1);
            b.Features.Add(Feature("Size", "Area", all));
            b.Features.Add(Feature("Perimeter", "Perimeter", ramp));
            recipe.AddRule(a);
            recipe.AddRule(b);
            Assert.True(recipe.UpdateLabelTemplate());

            var samples = new[]
            {
                // Both categories score 1: A has the higher priority.
                new RTreeDataSample(new[] { 5.0, 10.0 }, 0, 1.0, Guid.NewGuid()),
                // Both score 0: B's features average 1/2, A's 1/3.
                new RTreeDataSample(new[] { 5.0, 0.0 }, 0, 1.0, Guid.NewGuid()),
            };
            var data = new RTreeDataSet(samples, new[] { "Area", "Perimeter" }, new[] { "A", "B" });

            Assert.True(recipe.ApplyFuzzyLogicOnDataSet(data));

            Assert.Equal(0, data[0].ClassifiedCategory);
            Assert.Equal(1, data[1].ClassifiedCategory);
        }
    }
}
