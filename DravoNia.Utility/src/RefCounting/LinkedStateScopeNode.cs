using System;

namespace DravoNia.Utility.RefCounting
{
    /// <summary>
    /// A scope over some state of a target (for example a form's cursor), ended with Dispose. The
    /// owner of the state keeps the open scopes linked in order; ending a scope hands it back to
    /// the owner through the end action, which restores the state of the scopes still open.
    /// </summary>
    public sealed class LinkedStateScopeNode<T> : IDisposable
    {
        private readonly Action<T> end;
        private bool disposed;

        public LinkedStateScopeNode(T target, Action<T> end)
        {
            Target = target;
            this.end = end;
        }

        /// <summary>
        /// The object whose state the scope holds.
        /// </summary>
        public T Target { get; private set; }

        /// <summary>
        /// True once the scope has ended.
        /// </summary>
        public bool IsDisposed
        {
            get { return disposed; }
        }

        /// <summary>
        /// Ends the scope; only the first call runs the end action.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            if (end != null)
                end(Target);
        }
    }
}
