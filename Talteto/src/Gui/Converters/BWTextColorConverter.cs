/*
 * Picks one of two fixed text brushes from three bound doubles: the dark brush when the third
 * value exceeds the first, otherwise the light one.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Talteto.Gui.Converters
{
    public class BWTextColorConverter : IMultiValueConverter
    {
        public static Brush LightBrush = new SolidColorBrush(new Color { A = 255, R = 239, G = 239, B = 239 });
        public static Brush DarkBrush = new SolidColorBrush(new Color { A = 255, R = 60, G = 68, B = 71 });

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A wrong number of values, or any value not yet set, falls back to the light brush
            // before any cast is tried.
            if (values.Length != 3) return LightBrush;
            if (values.Contains(DependencyProperty.UnsetValue)) return LightBrush;

            double width = (double)values[0];
            double position = (double)values[1];
            // Ties go light: width 100 with radius 100 gives LightBrush, while radius 120 gives
            // DarkBrush.
            double radius = (double)values[2];

            //only black or white
            return radius > width ? DarkBrush : LightBrush;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
                                     System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
