/*
 * WPF validation rule that accepts a string only if it parses as a double, with NaN and infinities
 * rejected unless AllowNan or AllowInfinite is set.
 */
using System.Windows.Controls;
using System.Globalization;

namespace ValbeVio.Presentation.ValidationRules
{
    public class IsStringDoubleValidationRule : ValidationRule
    {
        private bool allowNaN;
        private bool allowInfinite;

        public bool AllowNan
        {
            get { return allowNaN; }
            set { allowNaN = value; }
        }

        public bool AllowInfinite
        {
            get { return allowInfinite; }
            set { allowInfinite = value; }
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string stringValue = value as string;
            if (stringValue != null)
            {
                double doubleValue;
                // TryParse uses the thread's current culture rather than cultureInfo; an empty
                // string fails, and a string parsing to NaN fails while AllowNan is false.
                if ((!double.TryParse(stringValue, out doubleValue))
                     || (!allowNaN && double.IsNaN(doubleValue))
                     || (!allowInfinite && double.IsInfinity(doubleValue)))
                {
                    return new ValidationResult(false, string.Format("{0} is not a valid number.", stringValue));
                }
                return new ValidationResult(true, null);
            }
            // Null and non-string values are rejected.
            return new ValidationResult(false, "Value is not a string");
        }
    }
}
