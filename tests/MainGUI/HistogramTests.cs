using System.Linq;
using DravoNia.Imaging;
using ValbeVio.MainGUI.Plots;
using Xunit;

namespace ValbeVio.Tests.MainGUI
{
	/// <summary>
	/// The bins of a histogram of a field's object measurements. HistogramPlot itself cannot load
	/// under Mono (its base Plot holds a WPF legend window), so the layout it asks for is checked.
	/// </summary>
	public class HistogramTests
	{
		[Fact]
		public void BinLayoutSpansTheFieldsMeasurements()
		{
			MainWindow.Get();
			var field = new Field { Name = "fov", BasePrecision = 8 };
			foreach (double a in new double[] { 2, 3, 3, 5, 7, 11 })
			{
				var f = new Feature { Field = field };
				field.Objects.Add(f);
				DataManager.Instance.AddStat("Area", DataManager.Instance.AcquireSampleID(f), a);
			}
			double[] data = DataManager.Instance.GetValues("Area", DataManager.Instance.GetSampleIDs(field.Objects));

			BinLayout layout = new DynamicBinLayoutCalculator(DynamicModeType.Integer).CalculateBins(new[] { data }, 5);

			Assert.Equal(5, layout.numBins);
			Assert.Equal(2, layout.min);
			Assert.Equal(11, layout.max);
			Assert.Equal(new[] { 2, 5, 10 }, layout.valid.ToArray()); // bin counts that divide the 10 integer values

			// Values all below zero and ending within one span of it: the axis is pinned at zero and padded
			// below, the mirror of 2..10 giving 0..18.
			layout = new DynamicBinLayoutCalculator(DynamicModeType.Decimal).CalculateBins(new[] { new double[] { -10, -6, -2 } }, 5);
			Assert.Equal(-18, layout.min);
			Assert.Equal(0, layout.max);
		}
	}
}
