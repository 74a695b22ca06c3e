using ValbeVio.MainGUI.Examination.Thresholding;
using ValbeVio.MainGUI.ViewModels;
using Xunit;

namespace ValbeVio.Tests.MainGUI
{
	/// <summary>The threshold panel's view model: its options reach the threshold parameters.</summary>
	public class ThresholdParamsTests
	{
		[Fact]
		public void IncludeZeroPixelsKeepsZeroPixelsIn()
		{
			var vm = new ThresholdParamsViewModel(new ThresholdParams());
			vm.IncludeZeroPixels = true;
			Assert.False(vm.DataModel.ExcludeZero);
			vm.IncludeZeroPixels = false;
			Assert.True(vm.DataModel.ExcludeZero);
		}
	}
}
