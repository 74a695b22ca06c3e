using System;
using DravoNia.Recipe;

namespace ValbeVio.MainGUI.Controls
{
    /// <summary>
    /// Carries the recipe for an event raised from a UI button.
    /// </summary>
    public class RecipeDataEventArgs : EventArgs
    {
        private SuperRecipe recipe;

        /// <summary>
        /// A custom EventArgs class that contains a recipe. This is used when the user clicks a button in the UI calling an event that
        /// contains a recipe.
        /// </summary>        
        public RecipeDataEventArgs(SuperRecipe rec)
        {
            this.recipe = rec;
        }

        /// <summary>
        /// This may be null if the event was raised with null.
        /// </summary>
        public SuperRecipe Recipe { get { return this.recipe; } }
    }
}
