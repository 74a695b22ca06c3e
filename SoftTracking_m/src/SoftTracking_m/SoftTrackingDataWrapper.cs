/*
 * Owns a native SoftTrackingData block, exposes its address through WrappedData and the resource
 * object through Data, and releases the block in Dispose.
 */
using System;
using DravoNia.Modeling;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;


namespace SoftTracking_m
{
	[Serializable]
	[ModelAttribute(Name = "SoftTrackingData")]
	public partial class SoftTrackingDataWrapper : ModelBase, ISerializable, IDisposable
	{
		protected unsafe SoftTrackingData* trackingData;

		protected Resource resource;

		protected bool isDisposed;

		public unsafe nint WrappedData
		{
			get
			{
				return new IntPtr(trackingData);
			}
		}

		[ModelProperty]
		public Resource Data
		{
			get
			{
				return resource;
			}
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
		}

		public virtual void SetObjectData(SerializationInfo info, StreamingContext context)
		{
		}

		/// <summary>
		/// The release runs once. The block is first passed to ReleaseSoftTrackingData, then
		/// deleted, and the pointer is cleared so WrappedData reads zero. isDisposed makes any
		/// second call do nothing.
		/// </summary>
		protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (!isDisposed)
			{
				if (trackingData != null)
				{
					SoftTrackingData* ptr = trackingData;
					if (ptr != null)
					{
						Module1.ReleaseSoftTrackingData(ptr);
						Module1.delete(ptr);
					}
					trackingData = null;
				}
				if (disposing)
				{
					GC.SuppressFinalize(this);
				}
				isDisposed = true;
			}
		}

		public virtual void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// This only suppresses finalization and does not free trackingData.
		/// </summary>
		public void ReleaseResources()
		{
			GC.SuppressFinalize(this);
		}
	}
}
