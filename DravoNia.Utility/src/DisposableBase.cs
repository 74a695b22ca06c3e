namespace DravoNia.Utility {
	/// <summary>
	/// An extensible mechanism for implementing <see cref="System.IDisposable"/>. A disposable class should derive from <see cref="DisposableBase"/> and
	/// override the <see cref="Cleanup"/> method to provide the cleanup behavior. Unlike the standard implementation for <see cref="System.IDisposable"/>, this does not require a
	/// destructor method.</summary>
	[System.Serializable]
	public abstract class DisposableBase : System.IDisposable {
		/// <summary>
		/// Not serialized, so a deserialized instance starts out undisposed.
		/// </summary>
		[System.NonSerialized]
		protected bool isDisposed;

		protected abstract void Cleanup();

		#region IDisposable Members

		/// <summary>
		/// Releases all resource used by an object.
		/// </summary>
		public void Dispose() {
			if ( isDisposed ) 
				return;
			try {
				// Runs once per instance; a second Dispose returns early, so Cleanup need not
				// guard against repeat calls.
				Cleanup();
			} finally {
				// Set in finally so an exception from Cleanup still marks the object disposed and
				// still raises Disposed, while the exception propagates to the caller.
				isDisposed = true;
				OnDisposed( System.EventArgs.Empty );
			}
		}

		#endregion

		/// <summary>
		/// Gets a value indicating whether this instance is disposed.
		/// </summary>
		/// <value>
		/// 	<c>True</c> if this instance is disposed; otherwise, <c>false</c>.
		/// </value>
		[System.ComponentModel.Browsable( false )]
		public bool IsDisposed {
			[System.Diagnostics.DebuggerStepThrough]
			get { return isDisposed; }
		}

		protected void CheckDisposed() {
			if ( isDisposed )
				throw new System.ObjectDisposedException( GetType().FullName );
		}

		#region Disposed Event

		/// <summary>
		/// Not serialized: listeners are not carried across serialization and must subscribe again.
		/// </summary>
		[System.NonSerialized]
		private System.EventHandler ei;

		/// <summary>
		/// Raised after the object has been disposed.
		/// </summary>
		public event System.EventHandler Disposed {
			add {
				// Lock-free subscribe: retry until no other thread replaced the delegate between
				// the read and the swap, so concurrent adds are never lost.
				System.EventHandler p = ei, prevDel;
				do {
					prevDel = p;
					System.EventHandler newDel = ( System.EventHandler ) System.Delegate.Combine( p, value );
					p = System.Threading.Interlocked.CompareExchange( ref ei, newDel, prevDel );
				} while ( p != prevDel );
			}
			remove {
				// Same retry loop as add; removing a handler that is not subscribed leaves the
				// list unchanged.
				System.EventHandler p = ei, prevDel;
				do {
					prevDel = p;
					System.EventHandler newDel = ( System.EventHandler ) System.Delegate.Remove( p, value );
					p = System.Threading.Interlocked.CompareExchange( ref ei, newDel, prevDel );
				} while ( p != prevDel );
			}
		}

		/// <summary>
		/// Raises the <see cref="Disposed"/> event.
		/// </summary>
		protected virtual void OnDisposed( System.EventArgs e ) {
			EventUtil.Fire( ei, this, e );
		}

		#endregion
	}
}
