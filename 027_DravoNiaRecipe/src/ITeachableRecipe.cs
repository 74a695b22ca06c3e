namespace DravoNia.Recipe
{
    /// <summary>
    /// Marks a recipe that is taught from examples (recognition, decision, gating, tracking recipes).
    /// </summary>
    public interface ITeachableRecipe
    {
    }
}
