namespace DravoNia.Recipe
{
    /// <summary>
    /// Marks a recipe that is taught from example images.
    /// </summary>
    public interface ITeachableRecipe
    {
    }
}
