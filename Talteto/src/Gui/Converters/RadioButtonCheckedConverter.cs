/*
 * Checks a radio button when the bound value equals the converter parameter, and writes the
 * parameter back once the button is checked.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace Talteto.Gui.Converters
{
    public class RadioButtonCheckedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A string array parameter checks the button for any of its entries.
            if (parameter is string[] strings)
                return value != null && strings.Contains(value);
            
            return value != null && value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value.Equals(true) ? parameter : Binding.DoNothing;
        }
    }
}
