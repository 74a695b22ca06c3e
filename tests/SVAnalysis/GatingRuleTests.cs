/*
 * Tests how a GatingRule decides pass or fail, and how gating recipes survive copying. Three cases
 * are checked: a between rule and a not-between rule with the same bounds, cloning a GatingRecipe,
 * and a params panel reading back a recipe that replaced its own. The panel test calls the private
 * UpdateRecipe through reflection, so that test depends on the method's name and its single recipe
 * parameter.
 */
using System.Reflection;
using ValbeVio.SVAnalysis.Controls;
using ValbeVio.SVAnalysis.Recipes;
using Xunit;

namespace ValbeVio.Tests.SVAnalysis
{
    /// <summary>A gating rule decides whether an object's measurement passes the gate.</summary>
    public class GatingRuleTests
    {
        [Fact]
        public void BetweenGateIsInclusiveAndNotBetweenIsItsComplement()
        {
            var between = new GatingRule { Criteria = GatingFilterCriteria.IsBetween, LowerValue = 2, UpperValue = 5 };
            var outside = new GatingRule { Criteria = GatingFilterCriteria.IsNotBetween, LowerValue = 2, UpperValue = 5 };
            // The values lie on both sides of the bounds and exactly on each bound. For every
            // value, exactly one of the two rules passes.
            foreach (double v in new double[] { 1, 2, 3.5, 5, 6 })
                Assert.NotEqual(between.CriteriaMet(v), outside.CriteriaMet(v));
            Assert.True(between.CriteriaMet(2) && between.CriteriaMet(5));
            Assert.False(between.CriteriaMet(1) || between.CriteriaMet(6));
        }

        [Fact]
        public void ACloneKeepsTheRuleTimeFrameAndTheRecipeTrackSettings()
        {
            var recipe = new GatingRecipe { Measurements = new[] { "Speed" }, DeleteTrackOnRuleFail = true, SaveCropTrackDuringApply = true, DeleteAllObjects = true };
            recipe.GatingRules.Add(new GatingRule { MeasureName = "Speed", Criteria = GatingFilterCriteria.IsGreaterThan, LowerValue = 2, timeFrame = 3 });

            var copy = (GatingRecipe)recipe.Clone();
            // After cloning, only the rule's timeFrame is checked, together with the recipe's
            // three track and object flags.
            Assert.Equal(3, copy.GatingRules[0].timeFrame);
            Assert.True(copy.DeleteTrackOnRuleFail && copy.SaveCropTrackDuringApply && copy.DeleteAllObjects);
        }

        [Fact]
        public void AReplacingRecipeKeepsItsOutputOptionsWhenThePanelReadsThemBack()
        {
            var panel = new GatingRecipeParamsPanel(new[] { "Area" }, GatingRecipe.GateRuleType.GateOnObjects);
            var dropped = new GatingRecipe { Measurements = new[] { "Area" }, GenerateSubset = false, GenerateMask = true, GenerateCount = true };
            dropped.GatingRules.Add(new GatingRule { MeasureName = "Area", Criteria = GatingFilterCriteria.IsGreaterThan, LowerValue = 2 });
            panel.ReplaceGatingRecice(dropped);
            // UpdateRecipe gets the panel's own Recipe. Afterwards the output flags must still
            // match the replacing recipe: mask and count on, subset off.
            typeof(GatingRecipeParamsPanel).GetMethod("UpdateRecipe", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { panel.Recipe });
            Assert.True(panel.Recipe.GenerateMask && panel.Recipe.GenerateCount && !panel.Recipe.GenerateSubset);
        }
    }
}
