using System;
using System.Reflection;
using DravoNia.Utility;

namespace FENDEVO
{
	//! Wrapper for connectivity structure in IP
	[System.Serializable,DefaultMember("Item")]
	public class SVITKConnComponentsResult3D:WrapperType
	{
		/// <summary>
		/// The only state is the native pointer, which is set through Native; this class holds no
		/// other data.
		/// </summary>
		unsafe private ItkCCResult3D* m_conn;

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
			// Suppresses finalization, then runs the finalizer chain by reflection at once, so the
			// native result is released now and only once.
			GC.SuppressFinalize(this);
			typeof(object).GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
		}
	}

}
