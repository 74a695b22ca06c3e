/*
 * Registers one ApplyRecipe callback per recipe type, and declares Apply, which takes a recipe and
 * its parameters.
 */
using DravoNia.Recipe.Models;

namespace DravoNia.Recipe.Interface
{
    public interface IRecipeApplicator
    {
        void RegisterApplicator<RecipeType>(ApplyRecipe recipeApplyFunction) where RecipeType : IRecipe;
        void Apply(IRecipe recipe, ApplyParameters args);
    }
}
