/*
 * Delegate signature for running a recipe on fields within a ZTRange for one channel index.
 */
using DravoNia.Imaging;
using DravoNia.Recipe;


namespace ValbeVio.Presentation.Support
{
    public delegate void RecipeRunAllCommand(IRecipe recipe, DravoNia.Imaging.Field[] fields, ZTRange applyRange, int channelIndex);
}
