namespace DravoNia.Recipe.Interface
{
    /// <summary>
    /// A pin a recipe feeds; input pins connect to it through their ExternalKey.
    /// </summary>
    public interface IRecipeOutputPin : IRecipePin
    {
    }
}
