/*
 * Computes a left-only margin from two widths, placing the element either just inside the first
 * width's right edge or just past it.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Talteto.Gui.Converters
{
    public class WidthToMarginConverter : IMultiValueConverter
    {
        private const double EPSILON = 0.0001;

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double width = (double)values[0];
            double sbWidth = (double)values[1];

            Thickness t = new Thickness(0, 0, 0, 0);

            // A near-zero second width yields a zero margin.
            if (Math.Abs(sbWidth) < EPSILON)
                return t;

            // For example, width 100 and sbWidth 40 give Left 55, while width 30 and sbWidth 40
            // give Left 35.
            if (width - 5 > sbWidth)
                t.Left = width - sbWidth - 5;
            else
                t.Left = width + 5;

            return t;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
                                     System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
