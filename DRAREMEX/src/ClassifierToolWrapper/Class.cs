/*
 * Wraps a pointer to a native ClassifierTool Class and exposes its class index, sample count and
 * feature count through ClassifierToolCLI getters, each returning -1 when no structure is held.
 * The name-based constructors create the structure through Allocate. The pointer constructor only
 * borrows an existing structure. The native memory is freed on disposal only when OwnsNativeData
 * is true, using Delete_Class followed by delete. AddData needs a live structure and forwards each
 * sample to the single-sample overload.
 */
using DRAREMEX.MachineLearningWrapper;
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Permissions;

namespace DRAREMEX.ClassifierToolWrapper
{
    public unsafe partial class Class : IDisposable

    {
        #region Data Members
        bool isDisposed = false;
        bool ownsNativeData = false;

        /// <summary>
        /// Null means no native structure is held, either because none was wrapped or because an
        /// owned one has already been released.
        /// </summary>
        private unsafe DRAREMEX.ClassifierTool.Class* wrappedData;


        #region Public Properties
        public bool OwnsNativeData
        {

            [return: MarshalAs(UnmanagedType.U1)]
            get { return ownsNativeData; }

            [param: MarshalAs(UnmanagedType.U1)]
            set { ownsNativeData = value; }
        }

        public int ClassIndex
        {
            get 
            {
                // -1 is the sentinel for "no native structure", so it also appears after an owned
                // structure has been disposed.
                if (wrappedData != null)
                    return DRAREMEX.ClassifierToolCLI.Utility.Class_classIndex_get(wrappedData);
                else
                    return -1;
            }
        }

        public int TotalSamples
        {
            get
            {
                // The native count is narrowed to int by a cast.
                if (wrappedData != null)
                    return (int)DRAREMEX.ClassifierToolCLI.Utility.Class_totalSamples_get(wrappedData);
                else
                    return -1;
            }
        }
        public int TotalFeatures
        {
            get
            {
                if (wrappedData != null)
                    return (int)DRAREMEX.ClassifierToolCLI.Utility.Class_totalFeatures_get(wrappedData);
                else
                    return -1;
            }
        }
        /// <summary>
        /// Gives the raw address to other wrappers, or IntPtr.Zero when nothing is held; it becomes
        /// invalid once an owning wrapper releases the structure.
        /// </summary>
        public IntPtr Native
        {
            get
            {
                return (IntPtr)wrappedData;
            }
        }


        #endregion
        #endregion

        #region Constructors

        public Class(string name, Data[] data)
        {
            Allocate(name, data);
        }
        public Class(string name)
        {
            Allocate(name, null);
        }
        /// <summary>
        /// Borrows the pointer without taking ownership, so disposing never frees it unless
        /// OwnsNativeData is later set to true.
        /// </summary>
        public Class(DRAREMEX.ClassifierTool.Class* toWrap)
        {
            wrappedData = toWrap;
            ownsNativeData = false;
            isDisposed = false;
        }
        public Class()
        {
            Allocate(null, null);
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
        /// With disposing true, the isDisposed guard prevents a double release. With disposing
        /// false, the release routine runs directly; it is still harmless to repeat because it
        /// nulls the pointer.
        /// </summary>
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



        /// <summary>
        /// Frees the memory only when it is owned, calling Delete_Class before delete, then nulls
        /// the pointer so that the getters return -1. isDisposed is set even when nothing was
        /// owned.
        /// </summary>
        private void InternalReleaseUnmanagedMemory()
        {
            if (wrappedData != null && ownsNativeData == true)
            {
                DRAREMEX.ClassifierTool.Class* toDelete = wrappedData;
                if (toDelete != null)
                {
                    DRAREMEX.ClassifierToolCLI.Utility.Delete_Class(toDelete);
                    DRAREMEX.ClassifierToolCLI.Utility.delete(toDelete);
                }
                wrappedData = null;
            }
            isDisposed = true;
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Both checks run before anything is added, so a null structure or a null array throws
        /// without partial work. The elements are then forwarded one by one in array order.
        /// </summary>
        public unsafe void AddData(Data[] data)
        {
            if (wrappedData == null)
            {
                throw new InvalidOperationException("Native structure is null");
            }
            if (data == null)
            {
                throw new ArgumentNullException("Data is null");
            }
            for (int i = 0; i < data.Length; i++)
            {
                AddData(data[i]);
            }
            
        }
        #endregion
    }

}
