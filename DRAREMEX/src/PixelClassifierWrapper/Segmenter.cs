/*
 * Wraps a pointer to a native pixel segmenter the same way the classifier wrapper does: getters
 * return false, -1 or RandomForest when the pointer is null, and setters and Clone throw.
 * Serialization goes through a byte image, with GetObjectData storing the native bytes under
 * "buffer" and SetObjectData plus the byte[] constructor rebuilding the native object from them.
 * Native hands out the raw pointer for interop. Disposal runs native cleanup, frees the object and
 * nulls the pointer.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace DRAREMEX.PixelClassifierWrapper
{
    [Serializable]
    public unsafe partial class Segmenter : ISerializable, IDisposable
    {
        #region Data Members
        /// <summary>
        /// There is no ownership flag; a segmenter always deletes its own native object.
        /// </summary>
        private bool isDisposed;
        /// <summary>
        /// Owned native segmenter; every accessor tests it for null before use.
        /// </summary>
        private DRAREMEX.PixelClassifier.Segmenter* wrappedData;

        #region Public Properties
        /// <summary>
        /// The getter returns false without a native object, but the setter throws.
        /// </summary>
        public bool LowMemoryMode
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (wrappedData != null)
                    return DRAREMEX.PixelClassifierToolCLI.Utility.Segmenter_lowMemoryMode_get(wrappedData);
                else
                    return false;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if (wrappedData == null)
                    throw new InvalidOperationException("Native structure is null");
                DRAREMEX.PixelClassifierToolCLI.Utility.Segmenter_lowMemoryMode_set(wrappedData, value);
            }
        }

        /// <summary>
        /// Reads false after disposal, so a disposed segmenter looks untrained.
        /// </summary>
        public bool Trained
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (wrappedData != null)
                    return DRAREMEX.PixelClassifierToolCLI.Utility.Segmenter_trained_get(wrappedData);
                else
                    return false;
            }
        }

        /// <summary>
        /// With no native object this reports RandomForest, which cannot be told apart from a real
        /// RandomForest.
        /// </summary>
        public DRAREMEX.MachineLearningWrapper.ClassifierTypes ClassifierType
        {
            get
            {
                // The native enum is converted with the classifier tool's converter, so both
                // wrappers share one ClassifierTypes mapping.
                if (wrappedData != null)
                    return DRAREMEX.ClassifierToolCLI.Utility.ConvertNativeToManagedType(DRAREMEX.PixelClassifierToolCLI.Utility.Segmenter_ClassifierType_get(wrappedData));
                else
                    return DRAREMEX.MachineLearningWrapper.ClassifierTypes.RandomForest;
            }
            set
            {
                if (wrappedData == null)
                    throw new InvalidOperationException("Native structure is null");
                DRAREMEX.PixelClassifierToolCLI.Utility.Segmenter_ClassifierType_set(wrappedData, DRAREMEX.ClassifierToolCLI.Utility.ConvertManagedToNativeType(value));
            }
        }

        /// <summary>
        /// -1 stands for no native object, distinct from any real count.
        /// </summary>
        public int TotalClasses
        {
            get
            {
                if (wrappedData != null)
                    return DRAREMEX.PixelClassifierToolCLI.Utility.Segmenter_totalClasses_get(wrappedData);
                else
                    return -1;
            }
        }

        /// <summary>
        /// Same -1 convention as TotalClasses.
        /// </summary>
        public int TotalChannels
        {
            get
            {
                if (wrappedData != null)
                    return DRAREMEX.PixelClassifierToolCLI.Utility.Segmenter_totalChannels_get(wrappedData);
                else
                    return -1;
            }
        }

        /// <summary>
        /// Returns the raw pointer with no null check, so it is IntPtr.Zero before deserialization
        /// and after disposal; the segmenter still owns it, so a caller must not free it or keep
        /// using it past Dispose.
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
        /// <summary>
        /// wrappedData is cleared first so that SetObjectData starts from no native object.
        /// </summary>
        public Segmenter(byte[] serializedData)
        {
            wrappedData = null;
            // Rebuilds the native segmenter from the byte image.
            SetObjectData(serializedData);
            // Reached only if the rebuild returns without throwing.
            isDisposed = false;
        }
        #endregion

        #region Disposable implementation
        /// <summary>
        /// Called on the disposing path; the guard stops a second release.
        /// </summary>
        private void InternalDispose()
        {
            if (isDisposed)
                return; //dont dispose twice

            InternalReleaseUnmanagedMemory();
            isDisposed = true;
        }

        private void InternalReleaseUnmanagedMemory()
        {
            if (wrappedData != null)
            {
                DRAREMEX.PixelClassifier.Segmenter* toDelete = wrappedData;
                if (toDelete != null)
                {
                    // Native cleanup runs before delete frees the memory; reversing the two would
                    // clean up memory that is already freed.
                    DRAREMEX.PixelClassifierToolCLI.Utility.DeleteSegmenter(toDelete);
                    DRAREMEX.PixelClassifierToolCLI.Utility.delete(toDelete);
                }
                // Later accessors then fall back to defaults and a repeat release skips the
                // deletion.
                wrappedData = null;
            }
            isDisposed = true;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // The non-disposing path skips the isDisposed guard, but the null test in the release
            // keeps it harmless.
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
        #endregion

        #region Public Methods
        /// <summary>
        /// Throws rather than copying an empty segmenter.
        /// </summary>
        public Segmenter Clone([MarshalAs(UnmanagedType.U1)] bool copyFeatureData)
        {
            if (wrappedData == null)
                throw new InvalidOperationException("Native structure is null.");

            return new Segmenter(this, copyFeatureData);
        }

        /// <summary>
        /// Stores the native byte image under "buffer"; SetObjectData reads back the same key.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The parameterless overload produces the byte image of the native segmenter.
            byte[] buffer = GetObjectData();
            info.AddValue("buffer", buffer);
        }

        public virtual void SetObjectData(SerializationInfo info, StreamingContext context)
        {
            // A missing or mistyped entry yields null through the 'as' cast.
            byte[] buffer = info.GetValue("buffer", typeof(byte[])) as byte[];
            // A null buffer is passed on to the byte[] overload unchanged.
            SetObjectData(buffer);
        }
        #endregion
    }
}
