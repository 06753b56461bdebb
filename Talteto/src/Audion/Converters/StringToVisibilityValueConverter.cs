/*
 * Maps a bound value to Visibility: non-empty strings show the element and anything else collapses
 * it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Audion.Converters
{
    public class StringToVisibilityValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-string values become null through the cast, so they collapse too.
            return string.IsNullOrEmpty(value as string) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
