/*
 * Wraps a pointer to a native LineageTrackingParams block and exposes its address as WrappedData.
 * Dispose(bool) has an empty body here, and ReleaseResources only suppresses finalization.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace LineageTracking_m
{
    [Serializable]
	public partial class LineageTrackingParamsWrapper : ISerializable, ICloneable, IDisposable
	{
		public unsafe nint WrappedData
		{
			get
			{
				return new IntPtr(trackingParams);
			}
		}

		public bool isDisposed;

		protected unsafe LineageTrackingParams* trackingParams;

		public LineageTrackingParamsWrapper(SerializationInfo info, StreamingContext context)
		{
			SetObjectData(info, context);
		}

		public virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
		}

		public virtual void Dispose()
		{
			Dispose(true);
		}

		public virtual object Clone()
		{
			// MemberwiseClone copies the pointer, so the clone and the original share one native
			// block.
			System.Object obj = MemberwiseClone();
			return obj;
		}

		public void ReleaseResources()
		{
			GC.SuppressFinalize(this);
		}
	}
}
