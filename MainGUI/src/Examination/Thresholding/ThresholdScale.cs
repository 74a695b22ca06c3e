namespace ValbeVio.MainGUI.Examination.Thresholding
{
	/// <summary>
	/// Explicit values keep existing numeric settings stable; do not renumber these members.
	/// </summary>
	public enum ThresholdScale
	{
		Absolute = 0,
		Percentile = 1,
		DeviceMax = 2,
		ImageMax = 3,
		NormalizedProjection = 4,

		// Names SVRecognition uses; Percentage is per cent of the device maximum.
		AbsoluteIntensity = Absolute, Raw = Absolute, PercentHistogram = Percentile,
		Percentage = 5
	}
}
