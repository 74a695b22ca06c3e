/*
 * Every test builds its own recipe from the two-channel field of TwoChannels and configures it
 * before indexing its channel procedures, so no state is shared between tests. Channel procedures
 * are reached by the recipe's indexer, and tracker procedures are attached to them with
 * AddSubRecipe. The assertions then read the recipe back three ways: by compatibility with a
 * changed field, by Clone, and by the text of ToExportString.
 */
using DravoNia.Imaging;
using ValbeVio.SVTracking.MotilityTracking;
using ValbeVio.SVTracking.Recipes;
using ValbeVio.SVTracking.SoftTracking;
using Xunit;

namespace ValbeVio.Tests.SVTracking
{
    /// <summary>
    /// The tracking procedure as the recipe tools build and apply it: configured from a field (one channel
    /// procedure per channel, derived channels not counted), checked against the fields it is applied to,
    /// and cloned for snapshots and templates.
    /// </summary>
    public class TrackingRecipeTests
    {
        /// <summary>
        /// Two channels of the same size named C0 and C1, so a configured recipe gets two channel
        /// procedures whose names follow the channel names.
        /// </summary>
        static Field TwoChannels()
        {
            var field = new Field { Name = "fov", BasePrecision = 8 };
            field.AddChannel(new Image(field, 4, 3, 1, 2, 8) { Name = "C0" });
            field.AddChannel(new Image(field, 4, 3, 1, 2, 8) { Name = "C1" });
            return field;
        }

        [Fact]
        public void ConfiguredRecipeHasAProcedurePerChannelAndNeedsThemAll()
        {
            Field field = TwoChannels();
            var recipe = new TrackingRecipe();

            // ConfigureBasedOn reports success with true.
            Assert.True(recipe.ConfigureBasedOn(field));

            Assert.Equal(2, recipe.ChannelRecipes.Length);
            Assert.Equal("C1", recipe[1].Name);
            Assert.True(recipe.IsCompatible(field));
            // After one channel is removed, the recipe built for two channels no longer matches
            // the field.
            field.RemoveChannel(1);
            Assert.False(recipe.IsCompatible(field));
        }

        [Fact]
        public void CloneKeepsItsOwnTrackingParameters()
        {
            var recipe = new TrackingRecipe();
            recipe.ConfigureBasedOn(TwoChannels());
            var sub = new TrackingChannelSubRecipe { MinimumTrajLength = 5, TrackingRecipe = new MotilityTrackingSubRecipe { MaxSearchRange = 7 } };
            // Passing true makes this procedure the active one, as the removal test below relies
            // on.
            recipe[0].AddSubRecipe(sub, true);

            // Clone is checked for independence at both levels: the channel procedure and the
            // tracker procedure nested inside it.
            var clone = (TrackingRecipe)recipe.Clone();
            TrackingChannelSubRecipe cloned = clone[0].SubRecipes[0];
            cloned.MinimumTrajLength = 9;
            ((MotilityTrackingSubRecipe)cloned.TrackingRecipe).MaxSearchRange = 20;

            // The original keeps 5 and 7 after the clone was set to 9 and 20.
            Assert.Equal(5, sub.MinimumTrajLength);
            Assert.Equal(7, ((MotilityTrackingSubRecipe)sub.TrackingRecipe).MaxSearchRange);
            Assert.Equal(9, cloned.MinimumTrajLength);
        }

        [Fact]
        public void CloneKeepsEachTrackerTypeAndItsSettings()
        {
            var recipe = new TrackingRecipe();
            recipe.ConfigureBasedOn(TwoChannels());
            // One procedure of each of the three tracker types, spread over both channels, with
            // only the last on channel 1 marked active.
            recipe[0].AddSubRecipe(new TrackingChannelSubRecipe { TrackingRecipe = new PluginTrackingSubRecipe { ParameterFilePath = "cells.par" } }, true);
            recipe[1].AddSubRecipe(new TrackingChannelSubRecipe { TrackingRecipe = new MotilityTrackingSubRecipe { RunPolorMeasOnMIP = true } }, false);
            recipe[1].AddSubRecipe(new TrackingChannelSubRecipe { TrackingRecipe = new SoftTrackingSubRecipe { DiffusionWindowSize = 4, ReferenceDirectionAngle = 30, RemoveUnfinishedTrajectories = true } }, true);

            var clone = (TrackingRecipe)recipe.Clone();

            // The clone must keep the runtime type of each tracker procedure, not only its base
            // type.
            var plugin = Assert.IsType<PluginTrackingSubRecipe>(clone[0].SubRecipes[0].TrackingRecipe);
            Assert.Equal("cells.par", plugin.ParameterFilePath);
            Assert.True(((MotilityTrackingSubRecipe)clone[1].SubRecipes[0].TrackingRecipe).RunPolorMeasOnMIP);
            var soft = (SoftTrackingSubRecipe)clone[1].SubRecipes[1].TrackingRecipe;
            Assert.Equal(4, soft.DiffusionWindowSize);
            Assert.Equal(30, soft.ReferenceDirectionAngle);
            Assert.True(soft.RemoveUnfinishedTrajectories);
        }

        [Fact]
        public void RemovingTheLastActiveProcedureMakesThePreviousOneActive()
        {
            var recipe = new TrackingRecipe();
            recipe.ConfigureBasedOn(TwoChannels());
            var first = new TrackingChannelSubRecipe();
            var second = new TrackingChannelSubRecipe();
            recipe[0].AddSubRecipe(first, false);
            recipe[0].AddSubRecipe(second, true);

            // RemoveSubRecipe returns true when the procedure was found and removed.
            Assert.True(recipe[0].RemoveSubRecipe(second));

            // Removing the active procedure moves the active mark to the one that is left.
            Assert.Same(first, recipe.ActiveSubRecipe);
        }

        [Fact]
        public void ExportWorksForANewRecipeAndANewMotilityProcedure()
        {
            // An unconfigured recipe, with no channel procedures, must still export.
            string fresh = new TrackingRecipe().ToExportString();
            Assert.Contains("Procedure Type", fresh);

            var recipe = new TrackingRecipe();
            recipe.ConfigureBasedOn(TwoChannels());
            Assert.Contains("Procedure Type", recipe.ToExportString());
            // Adding a motility procedure adds its own section, checked here by substring only.
            recipe[0].AddSubRecipe(new TrackingChannelSubRecipe { TrackingRecipe = new MotilityTrackingSubRecipe() }, true);
            string text = recipe.ToExportString();
            Assert.Contains("Motility", text);
            Assert.Contains("Number of measurements", text);
        }
    }
}
