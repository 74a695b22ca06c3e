/*
 * Delegate signature for applying a recipe to an array of fields within a ZTRange.
 */
using DravoNia.Imaging;
using DravoNia.Recipe;


namespace ValbeVio.Presentation.Support
{
    public delegate void RecipeApplyCommand(IRecipe recipe, DravoNia.Imaging.Field[] fields, ZTRange applyRange);
}
