using System;
using System.Linq;
using System.Text;
using System.Windows.Data;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace ValbeVio.Presentation.Converters
{
    /// <summary>
    /// Provides the ability to convert a collection of validation errors to a single string for an error "summary" (such as a tooltip)
    /// Source is presumed to be a ReadOnlyCollection of ValidationError, if the errors are null then string.Empty is returned.
    /// </summary>
    public class ValidationErrorsToStringConverter : IValueConverter
    {
        
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var sb = new StringBuilder();
            // Any value that is not this exact collection type yields an empty string.
            ReadOnlyCollection<ValidationError> errors = value as ReadOnlyCollection<ValidationError>;

            if (errors != null)
            {
                // Errors with null content are skipped. Each remaining message ends with a line
                // break, so the result carries a trailing newline.
                foreach (var error in errors.Where(e => e.ErrorContent != null))
                    sb.AppendLine(error.ErrorContent.ToString());
            }

            return sb.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
