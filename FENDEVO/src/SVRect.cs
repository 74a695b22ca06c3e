/*
 * Wraps a native rectangle that is allocated at construction and exposes its x0 field through the
 * pointer; Native can rebind the wrapper to another block.
 */
using System;
using System.Reflection;
using System.Runtime;
using System.ComponentModel;

namespace FENDEVO
{
	/// <summary> 
	/// This is a two dimensional ROI structure.
	/// </summary>
	public class SVRect : WrapperType
	{
		//! Internal reference
		unsafe protected IpRect* rect;

		unsafe public SVRect()
		{
			rect = (IpRect*)Module1.@new((ulong)sizeof(IpRect));
		}

		unsafe public override IntPtr Native
		{
			get
			{
				return (IntPtr)rect;
			}
			set
			{
				rect = (IpRect*)value.ToPointer();
			}
		}

		[Category("Components")]
		unsafe public int X0
		{
			get
			{
				return rect[0].x0;
			}
			set
			{
				// Writes straight into native memory, so any other holder of the same pointer sees
				// the change.
				rect[0].x0 = value;
			}
		}
		//! Destructor

		public void ReleaseRect()
		{
			GC.SuppressFinalize(this);
			typeof(object).GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
		}
	}

}
