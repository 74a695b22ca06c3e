/*
 * Declares an empty public Utility class in the ClassifierToolWrapper namespace.
 */
namespace DRAREMEX.ClassifierToolWrapper
{
    public class Utility
    {
    }
}
