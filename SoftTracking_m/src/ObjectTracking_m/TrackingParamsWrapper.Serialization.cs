// The object tracking parameter wrapper's serialization half.
using System;
using System.Runtime.Serialization;

namespace ObjectTracking_m
{
    public partial class TrackingParamsWrapper
    {
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The whole native block is stored as one byte array of sizeof(trackLearnedParams)
            // bytes under the key "LearnedParams".
            unsafe { info.AddValue("LearnedParams", Module1.ReadBlock(trackingParams, sizeof(trackLearnedParams))); }
        }

        public virtual unsafe void SetObjectData(SerializationInfo info, StreamingContext context)
        {
            // A wrapper with no block yet gets one allocated, so the bytes have a target; an
            // existing block is overwritten in place.
            if (trackingParams == null)
            {
                trackingParams = (trackLearnedParams*)Module1.Allocate((ulong)sizeof(trackLearnedParams));
            }
            Module1.WriteBlock(trackingParams, sizeof(trackLearnedParams), (byte[])info.GetValue("LearnedParams", typeof(byte[])));
        }
    }
}
