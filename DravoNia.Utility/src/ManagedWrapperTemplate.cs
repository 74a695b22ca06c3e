namespace DravoNia.Utility {
	/// <summary>
	/// A template for creating object wrapper classes.
	/// </summary>
	public sealed class ManagedWrapperTemplate : System.IDisposable {
		#region Dispose Pattern

		bool isDisposed;

		/// <summary>
		/// <see cref="ManagedWrapperTemplate"/>Finalizer.
		/// </summary>
		~ManagedWrapperTemplate() {
			// The finalizer passes false so only unmanaged state is touched; managed objects may
			// already be finalized.
			Dispose( false );
		}

		/// <summary>
		/// Called to dispose the <see cref="ManagedWrapperTemplate"/> instance.
		/// </summary>
		public void Dispose() {
			// Locks so two threads cannot both pass the disposed check and release the resources
			// twice.
			lock ( syncObj ) {
				if ( isDisposed )
					return;
				Dispose( true );
				// Called only after a successful explicit dispose, so the finalizer is skipped
				// once cleanup has run.
				System.GC.SuppressFinalize( this );
			}
		}

		void Dispose( bool disposing ) {
			if ( isDisposed )
				return;
			// Release code goes inside the try; the flag is set in finally so a failed release is
			// not retried.
			try {
			} finally {
				isDisposed = true;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is disposed.
		/// </summary>
		/// <value>
		/// <c>True</c> if this instance is disposed; otherwise, <c>false</c>.
		/// </value>
		public bool IsDisposed {
			[System.Diagnostics.DebuggerStepThrough]
			get { lock( syncObj ){ return isDisposed; } }
		}

		void CheckDisposed() {
			lock ( syncObj ) {
				if ( isDisposed )
					throw new System.ObjectDisposedException( GetType().FullName );
			}
		}

		#endregion

		/// <summary>
		/// Synchorinization object for the object instance.
		/// </summary>
		object syncObj = new object();
	}
}
