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
		/// Allocates a fixed 248-byte native block for the polar features; ReleaseResources frees it.
		/// </summary>
		public unsafe PolarFeaturesWrapper()
		{
			PolarProcessFeature_s* ptr = (PolarProcessFeature_s*)Module1.Allocate(248uL);
			polarFeatures = ptr;
		}

		/// <summary>
		/// Frees the native block and clears the pointer, so WrappedData is zero afterwards.
		/// </summary>
		public unsafe void ReleaseResources()
		{
			Module1.delete(polarFeatures);
			polarFeatures = null;
			GC.SuppressFinalize(this);
		}
	}
}
