/*
 * Wraps a native SoftTrackingLearnedParams block, and XSearchRange reads and writes that block in
 * place.
 */
using System;
using System.Runtime.Serialization;

using DravoNia.Modeling;

namespace SoftTracking_m

{
	[Serializable]
	public partial class SoftTrackingParamsWrapper : ISerializable, ICloneable
	{
		protected unsafe SoftTrackingLearnedParams* trackingParams;

		public unsafe nint WrappedData
		{
			get
			{
				return new IntPtr(trackingParams);
			}
		}

		public unsafe int XSearchRange
		{
			get
			{
				// The accessor reads the first four bytes of the block as an int, so the block
				// must be allocated before either accessor runs.
				return *(int*)trackingParams;
			}
			set
			{
				*(int*)trackingParams = value;
			}
		}

		/// <summary>
		/// The constructor stores the given pointer itself, so the wrapper and the caller address
		/// the same block.
		/// </summary>
		private unsafe SoftTrackingParamsWrapper(SoftTrackingLearnedParams* @params)
		{
			trackingParams = @params;
		}

		public SoftTrackingParamsWrapper(SerializationInfo info, StreamingContext context)
		{
			SetObjectData(info, context);
		}

		public SoftTrackingParamsWrapper()
		{
			setDefaultLearnedParameters();
		}

		public void ReleaseResources()
		{
			GC.SuppressFinalize(this);
		}
	}
}
