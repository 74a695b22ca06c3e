/*
 * Holds one change to a collection: its kind (added, removed or replaced) and the index/item pairs
 * it touched. It is fixed at construction, because the property setters are private.
 */
using DravoNia.Utility.Model;

namespace ValbeVio.MainGUI.Utility
{
    class UndoRecord<T>
    where T : class
    {
        /// <summary>
        /// A list of consecutive items affected in the collection. 
        /// </summary>
        public IndexedItemPair<T>[] AffectedItems { get; private set; }
        public ActionType CauseForCreation { get; private set; }

        public UndoRecord(ActionType causeForCreation, params IndexedItemPair<T>[] affectedItems)
        {
            this.AffectedItems = affectedItems;
            this.CauseForCreation = causeForCreation;
        }
      

        public enum ActionType
        { Added, Removed, Replaced }
    }
}
