using System;
using System.Runtime;

namespace FENDEVO
{
	/// <summary>
	/// Histogram Wrapper
	/// </summary>
	public class SVHistogram:WrapperType
	{
		//! Internal reference to IpHistogram object
		unsafe private IpHistogram* histResult;

		unsafe public SVHistogram()
		{
			histResult = (IpHistogram*)Module1.@new((ulong)sizeof(IpHistogram));
		}

		unsafe ~SVHistogram()
		{
			if (histResult != null)
				Module1.delete(histResult->counts);
			Module1.delete(histResult);
			histResult = null;
		}

		/// <summary>
		/// Gets a copy of the bin counts; bin i counts the pixels of value i.
		/// </summary>
		unsafe public uint[] GetCounts()
		{
			uint[] counts = new uint[histResult->numBins];
			for (int i = 0; i < counts.Length; i++)
				counts[i] = histResult->counts[i];
			return counts;
		}

		unsafe public float Minimum
		{
			get
			{
				return histResult->minimum;
			}
		}

		unsafe public float Maximum
		{
			get
			{
				return histResult->maximum;
			}
		}

		unsafe public float Mean
		{
			get
			{
				return histResult->mean;
			}
		}

		unsafe public float Stddev
		{
			get
			{
				return histResult->stddev;
			}
		}

		/// <summary>
		/// The value at the lower percentile of the counted pixels.
		/// </summary>
		unsafe public int LowerEnd
		{
			get
			{
				return histResult->lowerEnd;
			}
		}

		/// <summary>
		/// The value at the upper percentile of the counted pixels.
		/// </summary>
		unsafe public int UpperEnd
		{
			get
			{
				return histResult->upperEnd;
			}
		}

		unsafe public override IntPtr Native
		{
			get
			{
				return (IntPtr)histResult;
			}
			set
			{
				histResult = (IpHistogram*)value.ToPointer();
			}
		}
	}

}
