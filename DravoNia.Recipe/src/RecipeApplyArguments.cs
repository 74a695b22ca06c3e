using System;
using DravoNia.Imaging;

namespace DravoNia.Recipe
{
    /// <summary>
    /// Arguments used to execute a recipe. 
    /// </summary>
    public class RecipeApplyArguments
    {
        /// <summary>
        /// Recipes to execute.
        /// </summary>
        public IRecipe[] recipes;
        /// <summary>
        /// Fields to use as learning data.
        /// </summary>
        public Field[] fields;
        /// <summary>
        /// Range of Time - Z elements to use when operating 
        /// </summary>
        public ZTRange range;
        /// <summary>
        /// Result after the ApplyRecipes(...) is called.
        /// </summary>
        public RecipeApplyStatus result;

        /// <summary>
        /// Constructs empty RecipeApplyArguments.
        /// </summary>
        public RecipeApplyArguments()
        {
            // Every field starts null, so callers must fill recipes, fields and range before
            // applying.
            recipes = null;
            fields = null;
            range = null;
            // NotApplied marks recipes that have not run yet; ApplyRecipes is documented to set
            // the result.
            result = RecipeApplyStatus.NotApplied;
        }

        /// <summary>
        /// Constructs RecipeApplyArguments with the arguments given.
        /// </summary>
        /// <param name="recipes">Recipes to execute.</param>
        /// <param name="fields">Fields to use as learning data. Usually the current field.</param>
        /// <param name="range">Range of Time - Z elements to use when operating.</param>
        public RecipeApplyArguments(IRecipe[] recipes, Field[] fields, ZTRange range)
        {
            // The arrays are stored by reference, not copied, so later changes to them show
            // through here.
            this.recipes = recipes;
            this.fields = fields;
            this.range = range;
            result = RecipeApplyStatus.NotApplied;
        }
    }
}
