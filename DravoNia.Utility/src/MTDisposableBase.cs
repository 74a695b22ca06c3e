using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace DravoNia.Utility
{
    /// <summary>
    /// Multi-Thread disposable base class.
    /// Based on: https://msdn.microsoft.com/en-us/library/b1yfkh5e.aspx
    /// </summary>
    [Serializable]
    public abstract class MTDisposableBase : IDisposable
    {
        #region IDisposable implementation.

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            // The lock makes Dispose run Cleanup at most once, even when several threads call it.
            lock (syncObj)
            {
                if (isDisposed)
                    return;

                try
                {
                    Cleanup();
                }
                finally
                {
                    // Set in finally, so a Cleanup that throws still leaves the object disposed
                    // and raises Disposed. The exception still reaches the caller.
                    isDisposed = true;
                    // Disposed handlers run while the lock is held, so a handler that waits on
                    // another thread that takes this lock will deadlock.
                    OnDisposed(EventArgs.Empty);
                }
            }
        }

        #endregion

        #region IsDisposed.

        /// <summary>
        /// Whether this object instance has been disposed of.
        /// </summary>
        [Browsable(false)]
        public bool IsDisposed
        {
            // Locked so a read on another thread sees the flag set by Dispose.
            [DebuggerStepThrough]
            get
            {
                lock (syncObj)
                    return isDisposed;
            }
        }

        /// <summary>
        /// Raises an <see cref="ObjectDisposedException"/> if this instance has been disposed.
        /// </summary>
        protected void CheckDisposed()
        {
            lock (syncObj)
                if (isDisposed)
                    throw new ObjectDisposedException(GetType().FullName);
        }

        #endregion

        #region Disposed.

        /// <summary>
        /// Occurs when this object has been disposed of.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler Disposed;

        /// <summary>
        /// Raises the <see cref="Disposed"/> event.
        /// </summary>
        /// <param name="e">Unused.</param>
        protected virtual void OnDisposed(EventArgs e) => Disposed.Fire(this, e);

        #endregion

        #region Instance fields.

        /// <summary>
        /// Cleanup method that subclasses override to dispose of resources.
        /// </summary>
        protected abstract void Cleanup();

        /// <summary>
        /// Whether Cleanup() has been called.
        /// </summary>
        [NonSerialized]
        protected bool isDisposed;

        /// <summary>
        /// lock object for thread safety.
        /// </summary>
        [NonSerialized]
        protected object syncObj = new object();

        /// <summary>
        /// Recreates the lock object, which is not serialized.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializingRestoreLock(StreamingContext context) => syncObj = new object();
        #endregion
    }
}
