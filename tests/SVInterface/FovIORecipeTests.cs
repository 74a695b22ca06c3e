/*
 * Checks how a FOV import recipe keeps per-channel and per-mask settings. These are reached
 * through an indexer taking a channel, a mask (-1 for the channel itself) and a parameter. Adding
 * paths sets the root to their shared folder, and deleting paths recomputes it. Clones must not
 * share names or path lists with their source.
 */
using System.Collections;
using System.IO;
using DravoNia.Utility;
using ValbeVio.SVInterface.Recipes;
using Xunit;

namespace ValbeVio.Tests.SVInterface
{
    public class FovIORecipeTests
    {
        static readonly string A = Path.Combine(Path.GetTempPath(), "plate", "a", "1.tif");
        static readonly string B = Path.Combine(Path.GetTempPath(), "plate", "b", "2.tif");

        /// <summary>
        /// Roots may end in a directory separator, so it is trimmed before comparing.
        /// </summary>
        static string Trim(object root)
        {
            return ((string)root).TrimEnd(Path.DirectorySeparatorChar);
        }

        [Fact]
        public void PathsNarrowTheRootAndDeletingRebuildsIt()
        {
            FovImportRecipe recipe = new FovImportRecipe();
            recipe.AddPaths(0, -1, new[] { A, B }, true);

            string plate = Path.Combine(Path.GetTempPath(), "plate");
            Assert.Equal(plate, Trim(recipe[0, -1, FovIOParam.RootPath]));

            ArrayList paths = (ArrayList)recipe[0, -1, FovIOParam.UserSpecifiedPaths];
            // After this only A remains, so the root narrows from the plate folder to A's own
            // folder. That holds for channel 0 and for the recipe-wide setting.
            recipe.DeletePaths(0, -1, new[] { (PathEx)paths[1] }, true);

            // The list read earlier has shrunk, so the indexer hands out the recipe's own list
            // rather than a copy.
            Assert.Single(paths);
            Assert.Equal(Path.GetDirectoryName(A), Trim(recipe[0, -1, FovIOParam.RootPath]));
            Assert.Equal(Path.GetDirectoryName(A), Trim(recipe[FovIOParam.RootPath]));
        }

        [Fact]
        public void CloneKeepsItsOwnSettings()
        {
            FovImportRecipe recipe = new FovImportRecipe();
            recipe.AddPaths(0, -1, new[] { A }, true);
            FovImportRecipe copy = (FovImportRecipe)recipe.Clone();

            copy[0, -1, FovIOParam.Name] = "DAPI";
            copy.DeletePaths(0, -1, null, true);

            Assert.Null(recipe[0, -1, FovIOParam.Name]);
            Assert.Single((ArrayList)recipe[0, -1, FovIOParam.UserSpecifiedPaths]);
            Assert.Empty((ArrayList)copy[0, -1, FovIOParam.UserSpecifiedPaths]);
        }

        [Fact]
        public void DeletingATabWithNoSettingsKeepsTheOtherSettings()
        {
            FovImportRecipe recipe = new FovImportRecipe();
            recipe[0, -1, FovIOParam.Name] = "DAPI";
            recipe[1, -1, FovIOParam.Name] = "GFP";
            recipe[1, 0, FovIOParam.Name] = "Nuclei";

            // Channel 2 and mask 1 of channel 1 were never set, so these calls must not move or
            // drop the settings at indices 1 and 0.
            recipe.DeleteChannel(2);
            recipe.DeleteMask(1, 1);

            Assert.Equal("GFP", recipe[1, -1, FovIOParam.Name]);
            Assert.Equal("Nuclei", recipe[1, 0, FovIOParam.Name]);
        }
    }
}
