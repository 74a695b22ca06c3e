/*
 * Delegate type that is given one recipe to act on.
 */
using DravoNia.Recipe;

namespace ValbeVio.Presentation.ViewModels
{
    public delegate void RecipeUIHack(IRecipe hacked);
}
