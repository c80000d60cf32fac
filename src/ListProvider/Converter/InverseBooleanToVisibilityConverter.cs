/*
 * Maps a bool binding value to WPF visibility the inverse way: true collapses the element and
 * false shows it. Null or any non-bool value also yields Visible, so an element bound to a missing
 * value stays shown.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Microsoft.HomeServer.HomeServerConsoleTab.Feedsource.ListProvider.Converter
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class InverseBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
        System.Globalization.CultureInfo culture)
        {
            if (value != null && value is Boolean)
            {
                if ((bool)value)
                {
                    // Collapsed, not Hidden, so the element takes no layout space.
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
