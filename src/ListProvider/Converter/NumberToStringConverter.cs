/*
 * Converts between a bound number and its text for WPF bindings. Forward, any non-null value
 * becomes its ToString text and null stays null. Back, a string is parsed as a 32-bit integer:
 * "12" returns 12, while "1.5", "abc" or a value beyond Int32 range returns null.
 */
using System;
using System.Windows.Data;

namespace Microsoft.HomeServer.HomeServerConsoleTab.Feedsource.ListProvider.Converter
{
    public class NumberToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                return value.ToString();
            }
         
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value is String)
            {
                var intValue = 0;
                if (Int32.TryParse((String)value, out intValue))
                {
                    return intValue;
                }
            }

            return null;
        }
    }
}
