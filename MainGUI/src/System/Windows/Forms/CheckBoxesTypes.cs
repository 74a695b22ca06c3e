/*
 * Selects among three checkbox modes for items: none, simple or recursive.
 */
namespace System.Windows.Forms
{
    [Serializable]
    public enum CheckBoxesTypes
    {
        None,
        Simple,
        Recursive,
    }
}
