using System;

using DravoNia.Modeling;


namespace MotilityTracking_m
{
    [Serializable]
	[ModelAttribute(Name = "PolarFeaturesWrapper")]
	public partial class PolarFeaturesWrapper
	{
		public unsafe nint WrappedData
		{
			get
			{
				return new IntPtr(polarFeatures);
			}
		}

		protected unsafe PolarProcessFeature_s* polarFeatures;

		/// <summary>
		/// Allocates a fixed 248-byte native block for the polar features; nothing in this class
		/// frees it.
		/// </summary>
		public unsafe PolarFeaturesWrapper()
		{
			PolarProcessFeature_s* ptr = (PolarProcessFeature_s*)Module1.Allocate(248uL);
			polarFeatures = ptr;
		}

		/// <summary>
		/// Only suppresses finalization; the native block stays allocated.
		/// </summary>
		public void ReleaseResources()
		{
			GC.SuppressFinalize(this);
		}
	}
}
