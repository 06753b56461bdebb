using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Talteto.Gui.Converters
{
    public class PercentageConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A binding that is not ready yet shows "0 %".
            if (values.Length != 3) return "0 %";
            if (values.Contains(DependencyProperty.UnsetValue)) return "0 %";

            double minimum = (double)values[0];
            double maximum = (double)values[1];
            double value = (double)values[2];

            // A zero value or a zero range shows "0 %", which avoids dividing by zero.
            if (value == 0)
                return "0 %";

            if (maximum == minimum)
                return "0 %";

            // Value above the minimum over the range span, rounded up: min 0, max 200, value 51
            // gives 25.5, shown as "26 %".
            double percentage = ((value - minimum) / (maximum - minimum)) * 100;
            return $"{Math.Ceiling(percentage):0} %";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
                                     System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
