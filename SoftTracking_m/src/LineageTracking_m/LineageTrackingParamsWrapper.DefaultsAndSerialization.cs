// The lineage tracking parameter wrapper's missing half: the default block and its serialization.
using System;
using System.Runtime.Serialization;

namespace LineageTracking_m
{
	public partial class LineageTrackingParamsWrapper
	{
		/// <summary>Allocates the native block with the engine's defaults.</summary>
		public unsafe LineageTrackingParamsWrapper()
		{
			// The parameter block is allocated natively, sized to exactly one
			// LineageTrackingParams struct.
			trackingParams = (LineageTrackingParams*)Module1.Allocate((ulong)sizeof(LineageTrackingParams));
			Module1.SetDefaultLineageTrackingParams(trackingParams);
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The whole struct is saved as a single byte array under "TrackingParams", sized the
			// same way SetObjectData reads it back.
			unsafe { info.AddValue("TrackingParams", Module1.ReadBlock(trackingParams, sizeof(LineageTrackingParams))); }
		}

		public virtual unsafe void SetObjectData(SerializationInfo info, StreamingContext context)
		{
			// If no block exists yet, one is allocated and given defaults before the saved bytes
			// overwrite it.
			if (trackingParams == null)
			{
				trackingParams = (LineageTrackingParams*)Module1.Allocate((ulong)sizeof(LineageTrackingParams));
				Module1.SetDefaultLineageTrackingParams(trackingParams);
			}
			// The saved array is written back over sizeof(LineageTrackingParams) bytes, so it
			// should come from GetObjectData with the same struct layout.
			Module1.WriteBlock(trackingParams, sizeof(LineageTrackingParams), (byte[])info.GetValue("TrackingParams", typeof(byte[])));
		}
	}
}
