/*
 * Turns a ThresholdScale value into display text for WPF bindings, using custom labels for two
 * members and the enum name for any other; converting back is not supported.
 */
using System;
using ValbeVio.MainGUI.Examination.Thresholding;
using System.Globalization;
using System.Windows.Data;

namespace ValbeVio.SVRecognition.Converters
{
	public class ThresholdScaleConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			ThresholdScale valueEnum = (ThresholdScale)value;
			switch (valueEnum)
			{
				case ThresholdScale.AbsoluteIntensity: return "Levels";
				case ThresholdScale.PercentHistogram: return "Histogram Percentile";
				default: return valueEnum.ToString();
			}
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
