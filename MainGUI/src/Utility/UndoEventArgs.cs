/*
 * Holds an empty event-args class with a nested pair of previous and new state objects.
 */
namespace ValbeVio.MainGUI.Utility
{
    class UndoEventArgs
    {
        public UndoEventArgs()
        {

        }
        public struct StateTransition
        {
            public object PreviousState;
            public object NewState;
        }
    }
}
