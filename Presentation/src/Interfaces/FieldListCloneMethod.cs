using DravoNia.Imaging;

namespace ValbeVio.Presentation.Interfaces
{
    /// <summary>
    /// Clones a field list within a range, for field list caches (GlobalOperations.CloneHiddenList).
    /// </summary>
    public delegate FieldList FieldListCloneMethod(FieldList list, ZTMRange range);
}
