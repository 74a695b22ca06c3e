/*
 * Extends the sub-recipe contract with one read-only Ready flag that implementers must expose.
 */
using DravoNia.Recipe;
using DravoNia.Modeling;
using System.Xml.Serialization;

namespace ValbeVio.SytaLor.Recipes
{
    public interface ISpatialTemporalSubRecipe : DravoNia.Recipe.ISubRecipe
    {
        bool Ready { get; }

    }


}
