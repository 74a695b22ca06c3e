using System;
using System.Windows.Data;
using DravoNia.Imaging;

namespace ValbeVio.MainGUI.Converters {
  /// <summary>
  /// Converts from a TimeUnit to a String to be displayed
  /// </summary>
  public class TimeUnitToStringConverter:IValueConverter {
    /// <summary>
    /// String to be used when the TimeUnit is None
    /// </summary>
    public string DefaultDisplayName {
      get; set;
    }
    /// <summary>
    /// Whether to display full unit names or abbreviated symbols
    /// </summary>
    public bool IsAbbreviated {
      get; set;
    }
    /// <summary>
    /// Constructor. By default, DefaultDisplayName is "Frame", and IsAbbreviated is true
    /// </summary>
    public TimeUnitToStringConverter() {
      this.DefaultDisplayName = "Frame";
      this.IsAbbreviated = true;
    }
    /// <summary>
    /// Converts a value
    /// </summary>
    /// <param name="value">the value to convert - must be a TimeUnit</param>
    /// <param name="targetType">the type of the binding target property. This is ignored.</param>
    /// <param name="parameter">an optional converter parameter. This is ignored.</param>
    /// <param name="culture">the culture to use in the converter. This is ignored.</param>
    /// <returns>the converted value</returns>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      // A non-TimeUnit value throws here.
      TimeUnit unit = (TimeUnit)value;
      if (unit == TimeUnit.None) {
        return this.DefaultDisplayName;
      } else {
        // Named units are either shortened or shown by their enum name.
        return this.IsAbbreviated ? FourRes.Abbreviate(unit) : unit.ToString();
      }
    }
    /// <summary>
    /// Converts back by returning the converter parameter.
    /// </summary>
    /// <param name="value">the converted value. This is ignored.</param>
    /// <param name="targetType">the type of the converted value. This is ignored.</param>
    /// <param name="parameter">an optional converter parameter, which is returned.</param>
    /// <param name="culture">the culture to use in the converter. This is ignored.</param>
    /// <returns>the converter parameter</returns>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      // Returns the converter parameter, so two-way bindings need the intended unit passed as that
      // parameter.
      return parameter;
    }
  }
}
