using System;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;

namespace FENDEVO
{
	/// <summary> 
	/// This is a three dimensional ROI structure.
	/// </summary>
	public partial class SVRoi3D : WrapperType
	{
		/// <summary>
		/// Null means no native ROI is held; dealloc resets it to null, and pad allocates one on
		/// demand.
		/// </summary>
		unsafe private Roi3D* roi3D;	//internal reference

		public SVRoi3D()
		{
		}

		/// <summary>
		/// Allocates the native ROI (all bounds 0) when none is held.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool alloc()
		{
			if (roi3D == null)
				roi3D = (Roi3D*)Module1.@new((ulong)sizeof(Roi3D));
			return roi3D != null;
		}

		//! Deallocates reference to ROI: only call if object was allocated

		//! within class destructor only.
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool dealloc()
		{
			//destructor-like for the native access--------********
			Roi3D* nativeRoi = roi3D;
			// Deleting resets the pointer to null, so repeated dealloc calls, or a dealloc
			// followed by the finalizer, do not free the same memory twice.
			if (nativeRoi != null)
			{
				Module1.ReleaseRoi3D(nativeRoi);
				Module1.delete((void*)nativeRoi);
				roi3D = null;
			}
			//set to 0 so that subsequent destructor calls will not perform deletion
			return true;
		}

		//! Pads roi on all sides with specified value (negative to shrink)
		unsafe public void pad(int val, int minX, int minY, int minZ, int maxX, int maxY, int maxZ)
		{
			Roi3D* roi3DTemp = roi3D;

			// A null ROI is allocated before padding; if alloc fails, the call does nothing and
			// does not throw.
			if (roi3DTemp != null)
			{
				Module1.pad(roi3DTemp, val, minX, minY, minZ, maxX, maxY, maxZ);
			}
			else if (alloc())
				Module1.pad(roi3D, val, minX, minY, minZ, maxX, maxY, maxZ);
		}

		//! Pads roi on all sides with specified value (negative to shrink)
		unsafe public void pad(int val)
		{
			Roi3D* roi3DTemp = roi3D;

			// Same lazy allocation as the seven-argument pad: padding is silently skipped when
			// alloc fails.
			if (roi3DTemp != null)
			{
				Module1.pad(roi3DTemp, val);
			}
			else if (alloc())
				Module1.pad(roi3D, val);
		}

		unsafe public override IntPtr Native
		{
			get
			{
				return (IntPtr)roi3D;
			}
			set
			{
				roi3D = (Roi3D*)value.ToPointer();
			}
		}

		unsafe public bool isValid
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				// Passes the pointer through even when it is null, leaving the native check to
				// decide what a missing ROI means.
				return Module1.isValid(roi3D);
			}
		}
		//! Destructor

		public void ReleaseRoi3D()
		{
			GC.SuppressFinalize(this);
			typeof(object).GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
		}
	}

}
