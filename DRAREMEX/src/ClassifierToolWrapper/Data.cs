/*
 * Wraps a native ClassifierTool Data sample built from a float or double feature array, exposing
 * its truth and predicted labels through ClassifierToolCLI accessors. The constructors that take
 * no truth value pass -1 to Allocate. The pointer constructor borrows the structure without
 * ownership. The getters return -1 when no structure is held, while setting Truth in that case
 * throws MLException. Disposal follows the same guarded pattern as the other wrappers, so the
 * memory is released at most once.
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
    public unsafe partial class Data : IDisposable
    {

        #region Data Members
        /// <summary>
        /// These fields are public, so outside code can change ownership or swap the pointer
        /// directly, bypassing OwnsNativeData.
        /// </summary>
        public bool isDisposed = false;
        public bool ownsNativeData = false;

        public unsafe DRAREMEX.ClassifierTool.Data* wrappedData;

        #region Public Properties
        public bool OwnsNativeData
        {

            [return: MarshalAs(UnmanagedType.U1)]
            get { return ownsNativeData; }

            [param: MarshalAs(UnmanagedType.U1)]
            set { ownsNativeData = value; }
        }

        public IntPtr Native
        {
            get
            {
                return (IntPtr)wrappedData;
            }
        }

        public int Truth
        {
            get 
            {
                if (wrappedData != null)
                    return DRAREMEX.ClassifierToolCLI.Utility.Data_truth_get(wrappedData);
                else
                    return -1;
            }
            // Unlike the getters, which return -1, the setter fails loudly when there is no native
            // structure to write into.
            set 
            { 
                if(wrappedData != null)
                {
                    DRAREMEX.ClassifierToolCLI.Utility.Data_truth_set(wrappedData, value);
                }
                else
                    throw new MLException("Native data is not allocated.");
            }
        }

        public int Predicted
        {
            get 
            {
                if (wrappedData != null)
                    return DRAREMEX.ClassifierToolCLI.Utility.Data_predicted_get(wrappedData);
                else
                    return -1;
            }
        }


        #endregion
        #endregion
        #region Constructors

        public Data(DRAREMEX.ClassifierTool.Data* toWrap)
        {
            wrappedData = toWrap;
            isDisposed = false;
            ownsNativeData = false;
        }

        /// <summary>
        /// The truth value -1 is passed here, which is the same value Truth reports when no
        /// structure is held.
        /// </summary>
        public Data(double[] features)
        {
            Allocate(-1, features);
        }
        public Data(float[] features)
        {
            Allocate(-1, features);
        }
        public Data(int truth, double[] features)
        {
            Allocate(truth, features);
        }
        public Data(int truth, float[] features)
        {
            Allocate(truth, features);
        }
        /// <summary>
        /// Allocates a real native sample with zero features and truth -1, rather than leaving the
        /// pointer null.
        /// </summary>
        public Data()
        {
            float[] sampleValue = null;
            sampleValue = new float[0];
            Allocate(-1, sampleValue);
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
        /// Both branches end in a release, and the disposing path also goes through the isDisposed
        /// guard.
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

        #endregion

    }
}
