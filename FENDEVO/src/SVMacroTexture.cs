/*
 * Measures texture through the image processor and caches the results in a native block.
 * MeasureField or MeasureObjects must run before the measure properties are read. Store replaces
 * the value buffer and count on each run, and every property copies one measure per label out of
 * it with a stride of 25 floats.
 */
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
			// Raw storage for the native structure, which CreateMacroTexture then builds in place.
			IpMacroTexture* memory = (IpMacroTexture*)Module1.@new(120UL);
			bool constructed = false;
			IpMacroTexture* texture;
			try
			{
				if (memory != null)
					texture = Module1.CreateMacroTexture(memory);
				else
					texture = null;
				// Set only once construction returns; if CreateMacroTexture throws, the finally
				// block frees the raw memory and the exception propagates.
				constructed = true;
			}
			finally
			{
				if (!constructed)
					Module1.delete((void*)memory);
			}
			nativeMeasurements = texture;
		}

		//! Destructor
		unsafe public bool IsMeasured
		{
			get
			{
				// Nonzero once Store has run.
				return nativeMeasurements->measured != 0;
			}
		}

		/// <summary>
		/// Measures the texture of the intensity image over the mask's non-zero pixels.
		/// </summary>
		unsafe public void MeasureField(SVRowWiseImage intensity, SVRowWiseImage mask)
		{
			// A null mask is passed as a null pointer, and the whole field is measured as a single
			// object, so the count is 1.
			Store(X86ImageProcessor.Texture(intensity.Native.ToPointer(), mask == null ? null : mask.Native.ToPointer(), 1, true), 1);
		}

		/// <summary>
		/// Measures the texture of each object 1..objectCount of the label image.
		/// </summary>
		unsafe public void MeasureObjects(SVRowWiseImage intensity, SVRowWiseImage labels, int objectCount)
		{
			Store(X86ImageProcessor.Texture(intensity.Native.ToPointer(), labels.Native.ToPointer(), objectCount, false), objectCount);
		}

		unsafe private void Store(float[] values, int count)
		{
			// The previous buffer is freed before the new one is made; arrays returned earlier by
			// the properties are unaffected because they were copies.
			Module1.delete(nativeMeasurements->values);
			// Allocates at least one float, even when the result is empty.
			nativeMeasurements->values = (float*)Module1.@new((ulong)(sizeof(float) * Math.Max(1, values.Length)));
			for (int i = 0; i < values.Length; i++)
				nativeMeasurements->values[i] = values[i];
			nativeMeasurements->count = count;
			nativeMeasurements->measured = 1;
		}

		/// <summary>
		/// One value per label 1..count (entry 0 unused) of the measure at index (measure * 5 + direction).
		/// </summary>
		unsafe private double[] Values(int index)
		{
			// Index 0 is left at 0, so label n sits at index n.
			double[] values = new double[nativeMeasurements->count + 1];
			for (int i = 1; i < values.Length; i++)
				values[i] = nativeMeasurements->values[(i - 1) * 25 + index];
			return values;
		}

		/// <summary>
		/// Indices follow measure * 5 + direction, with the measures in the order energy, entropy,
		/// inertia, homogony, correlation and the directions in the order east, 2east, south,
		/// southeast, southwest.
		/// </summary>
		public double[] EnergyEast { get { return Values(0); } }
		public double[] Energy2East { get { return Values(1); } }
		public double[] EnergySouth { get { return Values(2); } }
		public double[] EnergySouthEast { get { return Values(3); } }
		public double[] EnergySouthWest { get { return Values(4); } }
		public double[] EntropyEast { get { return Values(5); } }
		public double[] Entropy2East { get { return Values(6); } }
		public double[] EntropySouth { get { return Values(7); } }
		public double[] EntropySouthEast { get { return Values(8); } }
		public double[] EntropySouthWest { get { return Values(9); } }
		public double[] InertiaEast { get { return Values(10); } }
		public double[] Inertia2East { get { return Values(11); } }
		public double[] InertiaSouth { get { return Values(12); } }
		public double[] InertiaSouthEast { get { return Values(13); } }
		public double[] InertiaSouthWest { get { return Values(14); } }
		public double[] HomogonyEast { get { return Values(15); } }
		public double[] Homogony2East { get { return Values(16); } }
		public double[] HomogonySouth { get { return Values(17); } }
		public double[] HomogonySouthEast { get { return Values(18); } }
		public double[] HomogonySouthWest { get { return Values(19); } }
		public double[] CorrelationEast { get { return Values(20); } }
		public double[] Correlation2East { get { return Values(21); } }
		public double[] CorrelationSouth { get { return Values(22); } }
		public double[] CorrelationSouthEast { get { return Values(23); } }
		public double[] CorrelationSouthWest { get { return Values(24); } }

		public void ReleaseMacroTexture()
		{
			GC.SuppressFinalize(this);
			typeof(object).GetMethod("Finalize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, null);
		}
	}

}
