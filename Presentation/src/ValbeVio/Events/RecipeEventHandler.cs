/*
 * Handler signature for recipe events, taking a sender and recipe event arguments.
 */
using DravoNia.Recipe;

namespace ValbeVio.Events
{
    public delegate void RecipeEventHandler(object sender, RecipeEventArgs e);


}
