/*
 * Turns a DistanceUnit into display text for WPF bindings, one way only. Input that is not a
 * DistanceUnit gives an empty string, Uncalibrated can be replaced by a configurable label, and
 * any other unit is either abbreviated or shown by its enum name.
 */
#region Using Directives

using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

using DravoNia.Imaging;

#endregion

namespace ValbeVio.MainGUI.Converters
{
    [ValueConversion(typeof(DistanceUnit), typeof(string))]
    public class DistanceUnitToStringConverter : IValueConverter
    {
        #region Public Properties

        public bool IsAbbreviated
        {
            get;
            set;
        }

        public bool UseDefaultDisplayName
        {
            get;
            set;
        }

        public string DefaultDisplayName
        {
            get;
            set;
        }

        #endregion Public Properties

        #region Construction

        /// <summary>
        /// Defaults: abbreviated output, and Uncalibrated is shown as the label "Uncalibrated".
        /// </summary>
        public DistanceUnitToStringConverter()
        {
            IsAbbreviated = true;
            UseDefaultDisplayName = true;
            DefaultDisplayName = "Uncalibrated";
        }

        #endregion Construction

        #region Public Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any other type yields an empty string rather than an exception.
            if (!(value is DistanceUnit)) return String.Empty;

            DistanceUnit unit = (DistanceUnit)value;
            // This check runs before the abbreviation branch, so the label wins even when
            // IsAbbreviated is true. Turning UseDefaultDisplayName off sends Uncalibrated down the
            // normal path.
            if (UseDefaultDisplayName && unit == DistanceUnit.Uncalibrated)
            {
                return DefaultDisplayName;
            }

            if (IsAbbreviated)
            {
                return FourRes.Abbreviate(unit);
            }
            else
            {
                // Enum name as declared, e.g. Uncalibrated when the label is disabled.
                return unit.ToString();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion Public Methods
    }
}
