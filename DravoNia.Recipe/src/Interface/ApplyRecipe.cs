/*
 * Delegate signature for callbacks that apply an IRecipe using the given ApplyParameters.
 */
using DravoNia.Recipe.Models;
namespace DravoNia.Recipe.Interface
{
    public delegate void ApplyRecipe(IRecipe recipe, ApplyParameters args);	
}
