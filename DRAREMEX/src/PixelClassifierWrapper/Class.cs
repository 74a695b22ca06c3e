/*
 * Wraps a native PixelClassifier Class, to which training regions are attached through
 * PixelClassifierToolCLI. Regions can come from Region wrappers, from polygons with an image
 * index, or from an image file path. Every constructor calls Allocate with the given name, and the
 * name-and-region constructor then attaches the region. AddRegion clears the Region wrapper's
 * ownership after attaching it, so disposing that Region no longer frees the native region. The
 * owned Class itself is released with Delete_Class followed by delete.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace DRAREMEX.PixelClassifierWrapper
{
    public unsafe partial class Class : IDisposable
    {
        #region Data Members
        private bool isDisposed;
        private bool ownsNativeData;
        private DRAREMEX.PixelClassifier.Class* wrappedData;

        #region Public Properties
        public IntPtr Native
        {
            get
            {
                return (IntPtr)wrappedData;
            }
        }

        public int ClassIndex
        {
            get
            {
                if (wrappedData != null)
                    return DRAREMEX.PixelClassifierToolCLI.Utility.Class_classIndex_get(wrappedData);
                else
                    return -1;
            }
        }

        public bool OwnsNativeData
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return ownsNativeData; }

            [param: MarshalAs(UnmanagedType.U1)]
            set { ownsNativeData = value; }
        }
        #endregion
        #endregion

        #region Constructors
        /// <summary>
        /// A null region is silently ignored by AddRegion, leaving a named class with no regions.
        /// </summary>
        public Class(string name, Region region)
        {
            Allocate(name);
            AddRegion(region);
        }
        public Class(string name)
        {
            Allocate(name);
        }
        public Class()
        {
            Allocate(null);
        }
        #endregion

        #region Disposable implementation
        private void InternalDispose()
        {
            if (isDisposed)
                return; //dont dispose twice

            InternalReleaseUnmanagedMemory();
            isDisposed = true;
        }

        /// <summary>
        /// The pointer is nulled after freeing, so ClassIndex then returns -1 and a repeated call
        /// does nothing.
        /// </summary>
        private void InternalReleaseUnmanagedMemory()
        {
            if (wrappedData != null && ownsNativeData)
            {
                DRAREMEX.PixelClassifier.Class* toDelete = wrappedData;
                if (toDelete != null)
                {
                    DRAREMEX.PixelClassifierToolCLI.Utility.Delete_Class(toDelete);
                    DRAREMEX.PixelClassifierToolCLI.Utility.delete(toDelete);
                }
                wrappedData = null;
            }
            isDisposed = true;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                InternalDispose();
            }
            else
            {
                InternalReleaseUnmanagedMemory();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The temporary Region built here is never disposed, but after AddRegion it no longer owns
        /// its native data.
        /// </summary>
        public void AddRegion(FENDEVO.SVPolygon polygon, int imageIndex)
        {
            Region region = new Region(polygon, imageIndex);
            AddRegion(region);
        }

        public void AddRegion(Region region)
        {
            if (wrappedData == null)
                throw new InvalidOperationException("Native structure is null");
            // A null region is accepted and ignored rather than treated as an error.
            if (region == null)
                return;

            DRAREMEX.PixelClassifier.Region* nativeRegion = (DRAREMEX.PixelClassifier.Region*)region.Native.ToPointer();
            DRAREMEX.PixelClassifierToolCLI.Utility.Class_AddRegion(wrappedData, nativeRegion);
            // Ownership is cleared only after the native call returns, so if that call throws, the
            // Region keeps ownership.
            region.OwnsNativeData = false;
        }

        /// <summary>
        /// Returns silently for a negative image index or a null path. Otherwise the path is copied
        /// to unmanaged ANSI memory, passed as sbyte*, and freed once the call returns.
        /// </summary>
        public void AddRegions(string imageFilePath, int trainingImageIndex)
        {
            if (wrappedData == null)
                throw new InvalidOperationException("Native structure is null");
            if (trainingImageIndex < 0 || imageFilePath == null)
                return;

            // The ANSI conversion uses the system code page, so characters it cannot represent are
            // replaced in the path the native code sees.
            IntPtr path = Marshal.StringToHGlobalAnsi(imageFilePath);
            DRAREMEX.PixelClassifierToolCLI.Utility.Class_AddRegions(wrappedData, (sbyte*)path.ToPointer(), trainingImageIndex);
            Marshal.FreeHGlobal(path);
        }
        #endregion
    }
}
