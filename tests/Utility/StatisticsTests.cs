using DravoNia.Utility;
using Xunit;

namespace ValbeVio.Tests.Utility
{
	/// <summary>The statistics rows under the data grid, read by Stat.</summary>
	public class StatisticsTests
	{
		[Fact]
		public void StatsOfKnownValuesSkippingNaN()
		{
			var s = new Statistics(new[] { 1.0, 2.0, double.NaN, 3.0, 4.0 }, true);
			Assert.Equal(4, s[Stat.Count]);
			Assert.Equal(2.5, s[Stat.Mean]);
			Assert.Equal(1.2909944, s[Stat.StdDev], 6);
			Assert.Equal(1.1180340, s[Stat.StdDevPop], 6);
			Assert.Equal(0.0, s[Stat.Skewness], 9);
		}
	}
}
