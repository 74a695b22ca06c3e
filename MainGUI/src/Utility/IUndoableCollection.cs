using System.Collections.Generic;

namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// A collection whose changes can be undone (UndoableList).
    /// </summary>
    public interface IUndoableCollection<T> : IEnumerable<T>
    {
    }
}
