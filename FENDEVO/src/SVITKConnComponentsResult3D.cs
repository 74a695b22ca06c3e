/*
 * Holds a pointer to a native 3D connected-component result. Each per-component bound and the
 * volume are exposed as a one-based managed array, copied anew on every property read.
 */
using System;
using System.Reflection;
using DravoNia.Utility;

namespace FENDEVO
{
	//! Wrapper for connectivity structure in IP
	[System.Serializable,DefaultMember("Item")]
	public class SVITKConnComponentsResult3D:WrapperType
	{
		unsafe private ItkCCResult3D* m_conn;

		unsafe public SVITKConnComponentsResult3D()
		{
			m_conn = (ItkCCResult3D*)Module1.@new((ulong)sizeof(ItkCCResult3D));
		}

		//! Number of created connected components
		unsafe public int numCC
		{
			get
			{
				return m_conn[0].numCC;
			}
		}

		unsafe private int[] Select(Func<ConnComponent3D, int> field)
		{
			// The length is numCC + 1, so component n sits at index n and index 0 stays 0; with
			// numCC 3 the array has 4 entries, filled from items[0..2].
			int[] values = new int[m_conn[0].numCC + 1];
			for (int i = 1; i < values.Length; i++)
				values[i] = field(m_conn[0].items[i - 1]);
			return values;
		}

		public int[] CCXMin { get { return Select(c => c.xMin); } }
		public int[] CCXMax { get { return Select(c => c.xMax); } }
		public int[] CCYMin { get { return Select(c => c.yMin); } }
		public int[] CCYMax { get { return Select(c => c.yMax); } }
		public int[] CCZMin { get { return Select(c => c.zMin); } }
		public int[] CCZMax { get { return Select(c => c.zMax); } }
		public int[] CCVolume { get { return Select(c => c.volume); } }

		/// <summary>
		/// Native accessors
		/// </summary>
		
		unsafe public override IntPtr Native
		{
			get
			{
				return (IntPtr)m_conn;
			}
			set
			{
				m_conn = (ItkCCResult3D*)value.ToPointer();
			}
		}

		//! Destructor

		public void ReleaseItkConnComponents3D()
		{
			GC.SuppressFinalize(this);
			// Runs the most derived finalizer directly through reflection after turning off the
			// collector's own call.
			typeof(object).GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
		}
	}

}
