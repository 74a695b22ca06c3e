/*
 * Validates WPF binding input as a whole number from 0 to 65535. Empty or whitespace-only input
 * and unparsable or out-of-range text each get their own failure message.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace ValbeVio.SVEnhancement.ValidationRules
{
    public class VariableStringValidationRule : ValidationRule
    {
        public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
        {
            string stringValue = value as string;
            if (string.IsNullOrWhiteSpace(stringValue))
            {
                return new ValidationResult(false, "You must enter a value between 0 and 65535");
            }
            int result;
            // Parsing ignores the cultureInfo argument; text such as 70000 parses but then fails
            // the range check.
            bool success = int.TryParse(stringValue, out result);
            if (!success || result < 0 || result > 65535)
            {
                return new ValidationResult(false, "You must enter an integer value between 0 and 65535");
            }
            return new ValidationResult(true, "");
        }
    }
}
