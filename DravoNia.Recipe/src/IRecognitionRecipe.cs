namespace DravoNia.Recipe
{
    /// <summary>
    /// Marks a recognition (segmentation) recipe.
    /// </summary>
    public interface IRecognitionRecipe
    {
    }
}
