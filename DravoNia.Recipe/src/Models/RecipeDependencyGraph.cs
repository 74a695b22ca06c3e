/*
 * Declares RecipeDependencyGraph, built with a parameterless constructor and given a recipe
 * through SetRecipe.
 */
using DravoNia.Recipe.Models;
using System.CodeDom;

namespace DravoNia.Recipe.Models
{
    public class RecipeDependencyGraph
    {
        public RecipeDependencyGraph()
        {

        }

        public void SetRecipe( IRecipe recipe )
        {
        }
    }
}
