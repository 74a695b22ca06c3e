/*
 * Checks that the PSF parameter panel keeps the values of the recipe it was given and writes them
 * back when saved, even after the recipe's parameter object has been replaced.
 */
using Deconvolution_m;
using ValbeVio.SVEnhancement.Deconvolution;
using Xunit;

namespace ValbeVio.Tests.SVEnhancement
{
    /// <summary>The PSF parameter panel edits the deconvolution recipe's PsfGenerationParams.</summary>
    public class PsfParamsPanelTests
    {
        [Fact]
        public void PanelSavesWhatItLoaded()
        {
            var recipe = new DeconvolutionRecipe();
            recipe.PSFParams.ImageWidth = 100;
            recipe.PSFParams.RefractiveIndexImmersion = 1.5;
            recipe.PSFParams.CoverslipThickness = 150;
            using (var panel = new PSFGenParamsPanel())
            {
                panel.Recipe = recipe;
                // The recipe now holds defaults, so the asserted values can only come from what
                // the panel loaded.
                recipe.PSFParams = new PsfGenerationParams();
                panel.SaveToRecipe();
            }
            Assert.Equal(100, recipe.PSFParams.ImageWidth);
            Assert.Equal(1.5, recipe.PSFParams.RefractiveIndexImmersion, 3);
            Assert.Equal(150, recipe.PSFParams.CoverslipThickness, 3);
        }
    }
}
