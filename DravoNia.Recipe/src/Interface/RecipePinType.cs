/*
 * Distinguishes variable pins from image pins and is exposed through IRecipePin.PinType.
 */
namespace DravoNia.Recipe.Interface
{

    public enum RecipePinType
    {
        Variable,
        Image,
    }
}
