/*
 * Lists the dimension values Z and T, with None as the default.
 */
namespace DravoNia.Recipe.Interface
{
    public enum Dimensions
    {
        None,
        Z,
        T
    }
}
