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
