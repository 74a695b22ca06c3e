/*
 * Wraps a native pixel-classifier parameter structure held by pointer and forwards sigma range,
 * tree count, tree depth, error rate and downsampling settings to the CLI utility setters. Each
 * setter throws InvalidOperationException when the pointer is null rather than writing nowhere.
 * Dispose deletes the structure once and nulls the pointer, after which writes throw and the
 * getter returns -1.
 */
using DRAREMEX.MachineLearningWrapper;
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using DRAREMEX.PixelClassifierToolCLI;

namespace DRAREMEX.PixelClassifierWrapper
{
    /// <summary>
    /// Not every setter has a getter; MinimumSigma is the only one that can be read back.
    /// </summary>
    unsafe public partial class Parameters : IDisposable
    {
        #region Data Members
        private bool isDisposed = false;
        /// <summary>
        /// Owned by this object; it is null both before a structure is attached and after release,
        /// and every accessor checks for that.
        /// </summary>
        private unsafe DRAREMEX.PixelClassifier.Parameters* wrappedData;

        #region Public Properties
        public float MinimumSigma {
            get { if (wrappedData != null)
                return *(float*)wrappedData;
            else
                return -1;
            }
            set { 
                if(wrappedData == null)
                    throw new InvalidOperationException("Native structure is null");

                DRAREMEX.PixelClassifierToolCLI.Utility.MinimumSigma_set(wrappedData, value);
            }
        }
        public float MaximumSigma
        {
            // Write-only; the value can only be changed through the native setter.
            set
            {
                if (wrappedData == null)
                    throw new InvalidOperationException("Native structure is null");

                DRAREMEX.PixelClassifierToolCLI.Utility.MaximumSigma_set(wrappedData, value);
            }
        }
        public int MaximumTrees
        {
            set
            {
                if (wrappedData == null)
                    throw new InvalidOperationException("Native structure is null");

                // Setters pass values through unchecked; any limits on trees, depth, error rate or
                // downsampling factor are left to the native side.
                DRAREMEX.PixelClassifierToolCLI.Utility.MaximumTrees_set(wrappedData, value);
            }
        }

        public float DesiredErrorRate
        {
            set
            {
                if (wrappedData == null)
                    throw new InvalidOperationException("Native structure is null");

                DRAREMEX.PixelClassifierToolCLI.Utility.DesiredErrorRate_set(wrappedData, value);
            }
        }

        public int MaximumTreeDepth
        {
            set
            {
                if (wrappedData == null)
                    throw new InvalidOperationException("Native structure is null");

                DRAREMEX.PixelClassifierToolCLI.Utility.MaximumTreeDepth_set(wrappedData, value);
            }
        }

        public int Downsampling
        {
            set
            {
                if (wrappedData == null)
                    throw new InvalidOperationException("Native structure is null");

                DRAREMEX.PixelClassifierToolCLI.Utility.Downsampling_set(wrappedData, value);
            }
        }
        public IntPtr Native
        {
            get
            {
                // Zero after Dispose; an address copied out earlier then refers to freed memory
                // and must not be handed to native calls.
                return (IntPtr)wrappedData;
            }
        }
        #endregion
        #endregion

        
        #region Disposable implementation

        private void InternalDispose()
        {
            // Stops a second Dispose(true) from running the release again.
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
                // The false path bypasses the guard; repeating it does nothing because the pointer
                // is null after the first release.
                InternalReleaseUnmanagedMemory();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            // Tells the runtime not to call a finalizer later, since the native memory is already
            // freed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only frees memory, with no separate native cleanup call, unlike Segmenter and
        /// Classifier.
        /// </summary>
        private void InternalReleaseUnmanagedMemory()
        {
            if (wrappedData != null)
            {
                DRAREMEX.PixelClassifierToolCLI.Utility.delete(wrappedData);                
                // Nulled so the getter returns -1, setters throw, and any later release skips the
                // delete.
                wrappedData = null;
            }
            isDisposed = true;
        }

        #endregion
    }
}
