/*
 * Wraps a pointer to a native classifier and exposes its fields as managed properties, each
 * forwarding to a ClassifierToolCLI.Utility accessor on that pointer. Getters fall back to a
 * default (RandomForest, -1 or false) when the pointer is null, while setters, Clone and
 * SetParameters throw InvalidOperationException instead. The serialization constructor starts from
 * a null pointer and fills it through SetObjectData. Disposal runs native cleanup, frees the
 * object and nulls the pointer, after which the fallbacks apply again.
 */
using DRAREMEX.MachineLearningWrapper;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace DRAREMEX.ClassifierToolWrapper
{
    [Serializable]
    unsafe public partial class Classifier : IDisposable, ISerializable
    {
        #region Data Members
        /// <summary>
        /// Set once the native memory has been released; InternalDispose checks it so that a second
        /// Dispose call does nothing.
        /// </summary>
        private bool isDisposed = false;
        /// <summary>
        /// Owned native classifier; null before deserialization fills it and after disposal, which
        /// is the state every member tests for.
        /// </summary>
        private DRAREMEX.ClassifierTool.Classifier* wrappedData;

        #region Public Properties

        /// <summary>
        /// The native enum is converted in both directions, so managed and native values only meet
        /// through the ConvertNativeToManagedType and ConvertManagedToNativeType pair.
        /// </summary>
        public MachineLearningWrapper.ClassifierTypes ClassifierType
        {
            get
            {
                if (wrappedData != null)
                    return ClassifierToolCLI.Utility.ConvertNativeToManagedType(ClassifierToolCLI.Utility.Classifier_ClassifierType_get(wrappedData));
                else
                    return MachineLearningWrapper.ClassifierTypes.RandomForest;
            }
            set
            {
                if (wrappedData == null)
                    throw new InvalidOperationException("Native structure is null");
                ClassifierToolCLI.Utility.Classifier_ClassifierType_set(wrappedData, ClassifierToolCLI.Utility.ConvertManagedToNativeType(value));
            }
        }
        /// <summary>
        /// The native count is cast to int; -1 marks that no native classifier exists, so a caller
        /// can tell it apart from a real count of zero.
        /// </summary>
        public int TotalFeatures
        {
            get
            {
                if (wrappedData != null)
                    return (int)ClassifierToolCLI.Utility.Classifier_totalFeatures_get(wrappedData);
                else
                    return -1;
            }
        }
        /// <summary>
        /// Same -1 convention as TotalFeatures when the pointer is null.
        /// </summary>
        public int TotalClasses
        {
            get
            {
                if (wrappedData != null)
                    return (int)ClassifierToolCLI.Utility.Classifier_totalClasses_get(wrappedData);
                else
                    return -1;
            }
        }
        /// <summary>
        /// Same -1 convention; a trained classifier reports a count of zero or more.
        /// </summary>
        public int TotalSamples
        {
            get
            {
                if (wrappedData != null)
                    return (int)ClassifierToolCLI.Utility.Classifier_totalSamples_get(wrappedData);
                else
                    return -1;
            }
        }
        /// <summary>
        /// The setter throws without a native classifier; the getter returns false instead.
        /// </summary>
        public bool SaveData
        {
            // U1 marshals the bool as a single byte, matching a one-byte native bool.
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                if (wrappedData != null)
                    return ClassifierToolCLI.Utility.Classifier_saveData_get(wrappedData);
                else
                    return false;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set 
            { 
                if(wrappedData == null)
                    throw new InvalidOperationException("Native structure is null");

                ClassifierToolCLI.Utility.Classifier_saveData_set(wrappedData, value);
            }

        }
        /// <summary>
        /// Returned without a cast, unlike the counts; -1 again means no native object.
        /// </summary>
        public int Version
        {
            get
            {
                if (wrappedData != null)
                    return ClassifierToolCLI.Utility.Classifier_version_get(wrappedData);
                else
                    return -1;
            }
        }
        /// <summary>
        /// Reads false after disposal, so a disposed classifier looks untrained rather than
        /// throwing.
        /// </summary>
        public bool IsTrained
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (wrappedData != null)
                    return ClassifierToolCLI.Utility.Classifier_isTrained_get(wrappedData);
                else
                    return false;
            }
        }
        #endregion
        #endregion


        #region Constructors
        /// <summary>
        /// The serialization constructor rebuilds the native classifier from the stored buffer; the
        /// pointer is null until SetObjectData runs.
        /// </summary>
        public Classifier(SerializationInfo info, StreamingContext context)
        {
            wrappedData = null;
            SetObjectData(info,context);
            // Reached only if SetObjectData returns; if the rebuild throws, the constructor does
            // not complete.
            isDisposed = false;
        }

        #endregion
        #region Disposable implementation

        /// <summary>
        /// Called on the disposing path; the isDisposed guard makes repeated Dispose calls no-ops.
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

            // On the non-disposing path the release runs without the isDisposed guard, which stays
            // harmless because it tests the pointer for null first.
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
            // Tells the runtime not to finalize this object, since its native memory is already
            // freed.
            GC.SuppressFinalize(this);
        }
        private void InternalReleaseUnmanagedMemory()
        {
            if (wrappedData != null)
            {
                // Native cleanup runs before the memory is freed; there is no ownership flag, so
                // the classifier is always deleted.
                DRAREMEX.ClassifierTool.Classifier* toDelete = wrappedData;
                if (toDelete != null)
                {
                    ClassifierToolCLI.Utility.DeleteClassifier(toDelete);
                    ClassifierToolCLI.Utility.delete(toDelete);
                }
                // Nulling the pointer makes later getters return defaults and setters throw, and
                // makes a repeat release skip the deletion.
                wrappedData = null;
            }
            isDisposed = true;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The flag is forwarded unchanged to the copying constructor.
        /// </summary>
        public Classifier Clone([MarshalAs(UnmanagedType.U1)] bool copyClassData)
        {
            // Throws rather than copying a disposed or never-filled classifier.
            if (wrappedData == null)
                throw new InvalidOperationException("Native structure is null.");


            return new Classifier(this, copyClassData);
        }
        public void SetParameters(Parameters parameters)
        {
            if (wrappedData == null)
                throw new InvalidOperationException("Native structure is null");
            // Rejects both a null wrapper and a wrapper whose native parameters were already
            // released.
            if (parameters == null || parameters.Native.ToPointer() == null)
                throw new ArgumentNullException("Input parameters are null");

            // Native carries the parameters as an IntPtr; it is cast back to the native type the
            // utility call expects.
            DRAREMEX.ClassifierTool.Parameters* pp = (DRAREMEX.ClassifierTool.Parameters*)parameters.Native.ToPointer();
            // Copies the settings into the native classifier.
            ClassifierToolCLI.Utility.SetClassifierParameters(wrappedData, pp);
        }


        #endregion

    }
}
