namespace DravoNia.Utility
{
	/// <summary>
	/// A statistic that RunningStats gives by index.
	/// </summary>
	public enum Stat
	{
		Count,
		Sum,
		Min,
		Max,
		Mean,
		StdDev,
		StdDevPop,
		Skewness,
		Kurtosis,
	}
}
