/*
 * Turns a ThresholdType value into display text for one-way WPF bindings. The None and three
 * bi-modal cases get spaced, hyphenated labels, and any other value shows its enum name.
 * ConvertBack throws, so two-way bindings through this converter fail on write-back.
 */
#region using directives
using System;
using System.Windows;
using System.Windows.Data;
using ValbeVio.MainGUI.Examination.Thresholding;
#endregion
namespace ValbeVio.SVRecognition.Converters
{
    public class ThresholdTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws if the bound value is null or is not a ThresholdType.
            var thresholdType = (ThresholdType)value;

            switch (thresholdType)
            {
                case ThresholdType.None: 
                    return "None";
                case ThresholdType.Bimodal: 
                    return "Bi-modal";
                case ThresholdType.DarkBimodal: 
                    return "Dark Bi-modal";
                case ThresholdType.BrightBimodal: 
                    return "Bright Bi-modal";
                default: 
                    return thresholdType.ToString();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
