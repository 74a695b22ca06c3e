using System;
using System.Reflection;

namespace FENDEVO
{
	/// <summary>
	/// The SvMacroTexture class is used to calculate macro texture
	/// measurements on a specified image.
	/// </summary>
	public class SVMacroTexture
	{
		unsafe private IpMacroTexture* nativeMeasurements;

		/// <summary>
		/// Create an IpMacroTexture variable.
		/// </summary>
		unsafe public SVMacroTexture()
		{
			// Raw storage is allocated first and the native constructor then runs in place in that
			// memory. The size must cover IpMacroTexture.
			IpMacroTexture* memory = (IpMacroTexture*)Module1.@new(120UL);
			bool constructed = false;
			IpMacroTexture* texture;
			try
			{
				if (memory != null)
					texture = Module1.CreateMacroTexture(memory);
				else
					texture = null;
				constructed = true;
			}
			finally
			{
				// Frees the raw block only when construction threw, so a failed constructor leaves
				// no orphaned allocation. If allocation itself returned null, the texture stays
				// null.
				if (!constructed)
					Module1.delete((void*)memory);
			}
			nativeMeasurements = texture;
		}

		//! Destructor
		public void ReleaseMacroTexture()
		{
			GC.SuppressFinalize(this);
			typeof(object).GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
		}
	}

}
