/*
 * Wraps a recipe so that a list control can display it, since the item text comes from ToString.
 */
using DravoNia.Recipe;
namespace ValbeVio.SVRecipeExecutor
{
    public class RecipeView
    {
        private IRecipe recipe;
        public IRecipe Recipe
        {
            get { return recipe; }
            set { recipe = value; }
        }

        public RecipeView(IRecipe recipe)
        {
            this.recipe = recipe;
        }

        public override string ToString()
        {
            // Appends a modified marker when the recipe's Modified flag is set.
            string s = Recipe.ToString();
            if (Recipe.Modified)
                s += " - [modified]";

            return s;
        }
    }
}
