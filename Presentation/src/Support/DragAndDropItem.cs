using System;

namespace ValbeVio.Presentation.Support
{
    /// <summary>
    /// Preserves a weak reference to an object in a way that will allow it to survive serialization.
    /// </summary>
    /// <typeparam name="T">Must be a reference type</typeparam>
    [Serializable()]
    public class DragAndDropItem<T> where T : class
    {
        /// <summary>
        /// Strong reference that keeps the target alive for as long as this object lives. It is not
        /// serialized.
        /// </summary>
        [NonSerialized()]
        T originalReference;

        public T Data
        {
            get
            {
                // Returns null when the weak target has been collected or never came through
                // deserialization.
                return vmAddress.IsAlive ? (T)vmAddress.Target : default(T);
            }
        }

        // WeakReference because we don't want this item alone to keep the reference alive
        System.WeakReference vmAddress;

        public DragAndDropItem(T data)
        {
            originalReference = data;
            vmAddress = new WeakReference(data);
        }
    }
}
