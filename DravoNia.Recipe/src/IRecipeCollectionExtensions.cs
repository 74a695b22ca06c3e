/*
 * Hands one RecipeVariableStore to every RecipeBase among a collection's flattened recipes and
 * skips other IRecipe types; with RecipeList.Flatten, nested lists themselves receive none.
 */
using DravoNia.Modeling;
using DravoNia.Recipe;
using DravoNia.Imaging;

#pragma warning disable 1591
namespace DravoNia.Recipe
{
    public static class IRecipeCollectionExtensions
    {
        public static void PropagateVariableStore( this IRecipeCollection collection, RecipeVariableStore variables )
        {
            IRecipe[] flatList = collection.Flatten();
            foreach( var recipe in flatList )
            {
                // Each recipe gets the same store reference, not a copy, so a value set through
                // one is seen by all.
                if( recipe is RecipeBase )
                    ( recipe as RecipeBase ).TransientVariableStore = variables;
            }
        }
    }
}
#pragma warning restore 1591
