/*
 * A cache of field lists keyed by state number, with a current state, getters that return the
 * stored list or a clone, and clearing of one state or all states.
 */
using DravoNia.Imaging;

namespace ValbeVio.Presentation.Interfaces
{
    public interface IFieldListCache
    {
        bool IsEmpty { get; }
        int CurrentState { get; }

        FieldList CurrentFieldList { get; }

        FieldList CurrentFieldListClone { get; }

        FieldList GetFieldList(int stateNumber);
        FieldList GetFieldListClone(int stateNumber);

        /// <summary>
        /// This clone overload also takes z, t and m frame indices.
        /// </summary>
        FieldList GetFieldListClone(int stateNumber, int zFrame, int tFrame, int mFrame);

        void CacheFieldList(FieldList cacheList, int stateNumber);

        void ClearCache();
        void ClearCache(int stateNumber);

        /// <summary>
        /// Takes back a list that came from one of the clone getters.
        /// </summary>
        void CleanUpClone(FieldList list);
    }
}
