using ValbeVio.MainGUI.Utility;
using Xunit;

namespace ValbeVio.Tests.MainGUI
{
	/// <summary>The slider with a number box that parameter panels use for float values.</summary>
	public class ComboTrackBarTests
	{
		/// <summary>Built as the 3-D classification panel builds its scale bars: range 0..1 in steps of 0.05, value 1.</summary>
		[Fact]
		public void BarShowsTheValueItWasBuiltWith()
		{
			using (var bar = new FloatComboTrackBar(0, 1, 0.05f, 1.0f))
				Assert.Equal(1f, bar.Value);
		}
	}
}
