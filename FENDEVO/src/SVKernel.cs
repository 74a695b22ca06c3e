/*
 * Exposes the x size of a native kernel structure through the pointer that Native holds.
 */
using System;
using System.Reflection;
using System.Runtime;
using System.ComponentModel;
using DravoNia.Utility;

namespace FENDEVO
{
	/// <summary> 
	/// This class provides access to the kernel structure.
	/// </summary>
	public class SVKernel : WrapperType
	{
		unsafe private IplKernel* kernel;
		unsafe public override IntPtr Native
		{
			get
			{
				return (IntPtr)kernel;
			}
			set
			{
				kernel = (IplKernel*)value.ToPointer();
			}
		}

		/// <summary>
		/// ReadOnly only blocks editing in a property grid; code can still call the setter, which
		/// writes straight into the native kernel.
		/// </summary>
		[Category("Kernel"), ReadOnly(true)]
		unsafe public int KrlXSize
		{
			get
			{
				return kernel[0].xSize;
			}
			set
			{
				kernel[0].xSize = value;
			}
		}
		//Destructor

		public void ReleaseKernel()
		{
			GC.SuppressFinalize(this);
			typeof(object).GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
		}
	}

}
