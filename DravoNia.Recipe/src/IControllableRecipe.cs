namespace DravoNia.Recipe
{
    /// <summary>
    /// A recipe that records whether it was created by a controller.
    /// </summary>
    public interface IControllableRecipe
    {
        /// <summary>
        /// Callers read and write this flag; nothing here sets it automatically.
        /// </summary>
        bool ControllerCreatedRecipe { get; set; }
    }

}
