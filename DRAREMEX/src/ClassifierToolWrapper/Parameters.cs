/*
 * Wraps a native classifier parameter structure held by pointer and exposes tree count, tree depth
 * and target error rate as properties that forward to the CLI utility accessors. Every accessor
 * checks the pointer first: getters fall back to -1 and setters throw InvalidOperationException
 * when it is null. Disposal deletes the native structure once and nulls the pointer, so later
 * reads return -1 and later writes throw.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using DRAREMEX.ClassifierToolCLI;
using DRAREMEX.MachineLearningWrapper;
namespace DRAREMEX.ClassifierToolWrapper
{
    unsafe public partial class Parameters : IDisposable
    {
        #region Data Members
        private bool isDisposed = false;
        /// <summary>
        /// Owned by this object and deleted on dispose; null means there is no native structure,
        /// either because none was set or because it was already released.
        /// </summary>
        private DRAREMEX.ClassifierTool.Parameters* wrappedData;

        #region Public Properties
        public int MaximumTrees
        {
            get
            {
                // -1 from the getters means there is no native structure, not a real setting.
                if (wrappedData != null)
                    return ClassifierToolCLI.Utility.MaximumTrees_get(wrappedData);
                else
                    return -1;
            }
            set
            {
                if (wrappedData == null)
                    throw new InvalidOperationException("Native structure is null");
                // The value is passed on unchecked; any range rules for it are left to the native
                // setter.
                ClassifierToolCLI.Utility.MaximumTrees_set(wrappedData, value);
            }
        }

        public int MaximumTreeDepth
        {
            get
            {
                if (wrappedData != null)
                    return ClassifierToolCLI.Utility.MaximumTreeDepth_get(wrappedData);
                else
                    return -1;
            }
            set
            {
                if (wrappedData == null)
                    throw new InvalidOperationException("Native structure is null");
                ClassifierToolCLI.Utility.MaximumTreeDepth_set(wrappedData, value);
            }
        }

        public float DesiredErrorRate
        {
            get
            {
                if (wrappedData != null)
                    return ClassifierToolCLI.Utility.DesiredErrorRate_get(wrappedData);
                else
                    return -1.0f;
            }
            set
            {
                if (wrappedData == null)
                    throw new InvalidOperationException("Native structure is null");
                ClassifierToolCLI.Utility.DesiredErrorRate_set(wrappedData, value);
            }

        }

        public IntPtr Native
        {

            get
            {
                // Raw address for passing to native calls; it becomes zero after Dispose, and a
                // copy taken earlier then points at freed memory.
                return (IntPtr)wrappedData;
            }
        }
        #endregion
        #endregion

        #region Disposable implementation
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
            // The false path skips the isDisposed guard and calls the release directly; a second
            // call does nothing because the pointer is already null.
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
            // Runs after the native memory is freed, so the runtime does not call a finalizer for
            // this object later.
            GC.SuppressFinalize(this);
        }

        private void InternalReleaseUnmanagedMemory()
        {
            if (wrappedData != null)
            {
                // Nulled after deletion so that a later finalizer or Dispose does nothing.
                ClassifierToolCLI.Utility.delete(wrappedData);
                wrappedData = null;
            }
            // Set even when the pointer was already null.
            isDisposed = true;
        }
        #endregion
    }

}
