/*
 * Shows a WPF element only when the bound value is the Full license type. Every other license
 * type, null, or a value of another type collapses it, so the element then takes no layout space.
 */
using System;
using System.Windows;
using System.Windows.Data;
using TentacleLicense.Common.Types;

namespace Microsoft.HomeServer.HomeServerConsoleTab.Feedsource.ListProvider.Converter
{
    [ValueConversion(typeof(TentacleLicenseType), typeof(Visibility))]
    public class LicenseTypeIsFullVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value is TentacleLicenseType && (TentacleLicenseType)value == TentacleLicenseType.Full)
            {
                return Visibility.Visible;
            }
         
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
