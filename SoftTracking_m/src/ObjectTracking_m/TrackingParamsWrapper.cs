/*
 * Wraps a pointer to an unmanaged trackLearnedParams block and exposes its address and its first
 * int field. The serialization constructor hands the stream to SetObjectData. A clone copies the
 * pointer value, so the original and the clone share one block.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace ObjectTracking_m
{
    [Serializable()]
    public partial class TrackingParamsWrapper : ISerializable, ICloneable
    {
        /// <summary>
        /// Unmanaged block that Threshold0 and WrappedData read; it must point to valid memory
        /// before Threshold0 is used.
        /// </summary>
        unsafe protected trackLearnedParams* trackingParams;

        //
        // Serialization constructor
        //
        public TrackingParamsWrapper(SerializationInfo info, StreamingContext context)
        {
            this.SetObjectData(info, context);
        }  // constructor

        /// <summary>
        /// Returns a pointer to the encapsulated unmanaged memory block.
        /// </summary>
        unsafe public IntPtr WrappedData
        {
            get
            {
                return new IntPtr(trackingParams);
            }
        }

        unsafe public int Threshold0
        {
            get
            {
                // Treats the start of the block as an int, so Threshold0 is the block's first four
                // bytes.
                return *((int*)trackingParams);
            }

            set
            {
                *((int*)trackingParams) = value;
            }
        }

        public virtual Object Clone()
        {
            // MemberwiseClone copies only the pointer value, so a write through the clone's
            // Threshold0 also changes the original.
            Object cloned = MemberwiseClone();

            return cloned;
        }  // Clone

        public void Dispose()
        {
            System.GC.SuppressFinalize(this);
        }  // Dispose
    }  // TrackingParamsWrapper
}  // namespace ObjectTracking_m
