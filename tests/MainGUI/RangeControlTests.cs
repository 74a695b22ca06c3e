using DravoNia.Imaging;
using DravoNia.Utility;
using ValbeVio.MainGUI.Controls;
using Xunit;

namespace ValbeVio.Tests.MainGUI
{
	/// <summary>The Z/T/M range control that recipe panels load a recipe's apply range into.</summary>
	public class RangeControlTests
	{
		[Fact]
		public void AFiniteRangeSetAfterApplyToAllIsKept()
		{
			using (var control = new ZTMRangeControl(9, 9))
			{
				control.Ranges = null; // a recipe applied to all frames
				control.Ranges = new ZTMRange(new Range(2, 5), new Range(1, 3), Range.Infinite); // then one with a range
				Assert.NotNull(control.Ranges);
				Assert.Equal(2, control.ZRange.Min);
			}
		}
	}
}
