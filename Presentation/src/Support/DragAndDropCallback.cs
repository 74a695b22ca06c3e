using System;

namespace ValbeVio.Presentation.Support
{
    /// <summary>
    /// Holder for a callback to be passed in the DataContext of a View.
    /// </summary>
    [Serializable()]
    public class DragAndDropCallback<T> where T : class
    {
        DragAndDropItem<Action<T>> callback;

        /// <summary>
        /// Returns null once the delegate has been garbage collected or after deserialization.
        /// </summary>
        public Action<T> Callback
        {
            get { return callback.Data; }
        }

        public DragAndDropCallback(Action<T> callback)
        {
            this.callback = new DragAndDropItem<Action<T>>(callback);
        }
    }
}
