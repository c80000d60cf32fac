/*
 * Accepts text that parses as a 32-bit integer from 1 to 1000 inclusive. "0" or "1001" gets the
 * range message. "abc", a number beyond Int32 range, null or any non-string value gets the number
 * message.
 */
using System;
using System.Windows.Controls;

namespace Microsoft.HomeServer.HomeServerConsoleTab.Feedsource.ListProvider.Validation
{
    public class IntegerValidation : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            if (value is String)
            {
                var intValue = 0;
                if (Int32.TryParse((string)value, out intValue))
                {
                    if (intValue <= 1000 && intValue >= 1)
                    {
                        return new ValidationResult(true, string.Empty);
                    }

                    return new ValidationResult(false, "Value must be greater or equal to 1 and less than 1000");
                }
            }

            return new ValidationResult(false, "Value must be a number");
        }
    }
}
