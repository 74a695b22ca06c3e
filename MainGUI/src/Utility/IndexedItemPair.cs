/*
 * Immutable record of one change at an index, holding a reference-type value from before and
 * after; all three values are fixed by the constructor.
 */
namespace ValbeVio.MainGUI.Utility
{
    internal class IndexedItemPair<T> where T : class
    {
        public IndexedItemPair(int affectedIndex, T previousState, T newState)
        {
            AffectedIndex = affectedIndex;
            PreviousState = previousState;
            NewState = newState;
        }

        public int AffectedIndex { get; private set; }
        public T PreviousState { get; private set; }
        public T NewState { get; private set; }
    }
}
