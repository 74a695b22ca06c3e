/*
 * Reads frames for a frame binding from a fixed address in a backing store, and deletes that frame
 * when the binding disconnects.
 */
using System.IO;
using System;
using System.Drawing;
using System.Collections.Generic;
using DravoNia.Utility;
using DravoNia.Modeling;

namespace DravoNia.Imaging {
	internal class ImportFilter : IFrameBindingFilter {
		internal StoreInfo File;
		internal long Address;
		private Size FrameSize;
		
		internal ImportFilter(StoreInfo file, long addr) {
			this.File = file;
			this.Address = addr;
			FrameSize = file.Owner.Dimensions.SizeXY;
		}

	    public StoreInfo DependencyStore { get { return File; } set { File = value; } }

        /// <summary>
        /// The filter depends on a store, never on another frame, so this returns null and setting
        /// it throws.
        /// </summary>
        public FrameBinding DependencyFrame { get { return null; } set { throw new InvalidOperationException(); } }

        public bool IsFast { get { return File.IsFast; } }

	    /// <summary>
	    /// Connecting needs no setup; all reads go straight to the store.
	    /// </summary>
	    public void Connect( FrameBinding sink ) { }

        /// <summary>
        /// Disconnecting deletes this frame's data at Address from the store.
        /// </summary>
        public void Disconnect( FrameBinding sink ) { File.Delete( Address ); }

        public byte[] ReadFrame() { return File.ReadFrame( Address ); }

		public IEnumerable<byte[]> ReadRows( int start, int end ) { return File.ReadRows( Address, start, end ); }

	}
}
