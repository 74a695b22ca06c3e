/*
 * Wraps a native 3D connected-component result that is reached through a pointer. The constructor
 * allocates that result through Module1, and Native can swap in another block. Select copies each
 * component's bounds and volume out into int arrays indexed by label. Allocation, deallocation,
 * display and ROI lookup all pass the same pointer on to Module1. Each array is rebuilt on every
 * read from the native numCC, so it shows whatever the native result holds at that moment.
 */
using System;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;
using DravoNia.Utility;

namespace FENDEVO
{
	//! Wrapper for connectivity structure in IP
	[System.Serializable, DefaultMember("Item")]
	public class SVConnComponentsResult3D : WrapperType
	{
		private unsafe ConnComponentsResult3D* conn;

		unsafe public SVConnComponentsResult3D()
		{
			conn = (ConnComponentsResult3D*)Module1.@new((ulong)sizeof(ConnComponentsResult3D));
		}

		unsafe private int[] Select(Func<ConnComponent3D, int> field)
		{
			// The array gets one extra slot, so entry i holds component i and entry 0 stays zero.
			// For example, numCC=3 gives length 4, with items[0..2] copied to indices 1..3.
			int[] values = new int[conn[0].numCC + 1];
			for (int i = 1; i < values.Length; i++)
				values[i] = field(conn[0].items[i - 1]);
			return values;
		}

		public int[] CCXMin { get { return Select(c => c.xMin); } }
		public int[] CCXMax { get { return Select(c => c.xMax); } }
		public int[] CCYMin { get { return Select(c => c.yMin); } }
		public int[] CCYMax { get { return Select(c => c.yMax); } }
		public int[] CCZMin { get { return Select(c => c.zMin); } }
		public int[] CCZMax { get { return Select(c => c.zMax); } }
		public int[] CCVolume { get { return Select(c => c.volume); } }

		unsafe public void display()
		{
			Module1.DisplayConnComponentsResult3D(conn);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool allocate(int numCC)
		{
			return Module1.AllocateConnComponents3D(conn, numCC);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool allocate(int count, int actualCount)
		{
			return Module1.AllocateConnComponents3D(conn, count, actualCount);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool deallocate()
		{
			return Module1.DeallocateConnComponents3D(conn);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		unsafe public bool getObjectRoi(int label, SVRoi3D roi)
		{
			IntPtr pTemp = roi.Native;
			// Passes the ROI's own native storage to be filled in, so the ROI must already hold an
			// allocated pointer.
			return Module1.GetConnComponentObjectRoi3D(conn, label, (Roi3D*)pTemp.ToPointer());
		}

		//! Native accessors
		
		unsafe public override IntPtr Native
		{
			get
			{
				return (IntPtr)conn;
			}
			set
			{
				conn = (ConnComponentsResult3D*)value.ToPointer();
			}
		}

		//! Number of created connected components
		unsafe public int numCC
		{
			get
			{
				// Dereferences without a null check; reading this before Native is set fails.
				return conn[0].numCC;
			}
		}
		//! Destructor

		public void ReleaseConnComponents3D()
		{
			// Finalization is suppressed and then Finalize is invoked through reflection, so the
			// cleanup runs now and not again at collection.
			GC.SuppressFinalize(this);
			typeof(object).GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
		}
	}

}
