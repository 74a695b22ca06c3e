/*
 * Wraps a native PixelClassifier Region made from an SVPolygon outline and an image index. It can
 * also produce a copy of the region's mask as an SVImage. Unlike the other wrappers, the pointer
 * constructor rejects null and takes ownership. A Region passed to Class.AddRegion has that
 * ownership cleared. The default constructor allocates with a null outline and image index -1.
 */
using DRAREMEX.MachineLearningWrapper;
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace DRAREMEX.PixelClassifierWrapper
{
    public unsafe partial class Region : IDisposable
    {
        #region Data Members
        private bool ownsNativeData;
        private bool isDisposed;
        private DRAREMEX.PixelClassifier.Region* wrappedData;

        #region Public Properties
        public IntPtr Native
        {
            get
            {
                return (IntPtr)wrappedData;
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
        public Region(FENDEVO.SVPolygon outline, int imageIndex)
        {
            Allocate(outline, imageIndex);
        }
        /// <summary>
        /// Taking ownership means disposing frees the wrapped region; set OwnsNativeData to false
        /// first when the region is owned elsewhere.
        /// </summary>
        public Region(DRAREMEX.PixelClassifier.Region* toWrap)
        {
            if (toWrap == null)
                throw new MLException("Attempted to wrap null data.");

            wrappedData = toWrap;
            isDisposed = false;
            ownsNativeData = true;
        }
        public Region()
        {
            Allocate(null, -1);
        }
        #endregion

        #region Disposable implementation
        /// <summary>
        /// The isDisposed guard makes repeated Dispose calls release at most once.
        /// </summary>
        private void InternalDispose()
        {
            if (isDisposed)
                return; //dont dispose twice

            InternalReleaseUnmanagedMemory();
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
        /// Returns null when no region is held. Otherwise it creates an empty SVImage and has the
        /// native routine fill that image's native buffer.
        /// </summary>
        public FENDEVO.SVImage GetCroppedMaskCopy()
        {
            if (wrappedData == null)
                return null;

            FENDEVO.SVImage mask = new FENDEVO.SVImage();
            IpImage* target = (IpImage*)mask.Native.ToPointer();
            DRAREMEX.PixelClassifierToolCLI.Utility.Region_GetCroppedMaskCopy(target, (IpImage*)wrappedData);
            return mask;
        }
        #endregion
    }
}
