using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using ValbeVio.MainGUI.Enums.GalleryViewer;

namespace ValbeVio.MainGUI.Converters {
    public class ScaleModeToBoolConverter : IValueConverter {
        public ScaleModeToBoolConverter() {
            IsInverted = false;
        }

        /// <summary>
        /// When true, Convert reports a mismatch instead of a match, so true means the bound mode
        /// differs from the parameter.
        /// </summary>
        public bool IsInverted { get; set; }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            var scaleMode = (ScaleMode)value;

            // Both value and parameter must be ScaleMode values, because a null or other type
            // makes these casts throw.
            var parameterScaleMode = (ScaleMode)parameter;

            return (IsInverted) ? !scaleMode.Equals(parameterScaleMode) : (scaleMode.Equals(parameterScaleMode));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // Returns the parameter whatever value arrives, so both true and false write back the
            // parameter's mode.
            return parameter;
        }

        #endregion
    }
}
