using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Talteto.Commons.Controls
{
    /// <summary>
    /// Draws the bound peaks (0..1) as vertical bars mirrored around the middle, spread over the
    /// full width. Nothing is drawn while WaveformData is null or empty.
    /// </summary>
    public class WaveformControl : FrameworkElement
    {
        public static readonly DependencyProperty WaveformDataProperty = DependencyProperty.Register(
            nameof(WaveformData), typeof(IReadOnlyList<float>), typeof(WaveformControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        private static readonly Pen WaveformPen = new Pen(Brushes.SteelBlue, 1);

        public IReadOnlyList<float> WaveformData
        {
            get => (IReadOnlyList<float>)GetValue(WaveformDataProperty);
            set => SetValue(WaveformDataProperty, value);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var peaks = WaveformData;
            if (peaks == null || peaks.Count == 0 || ActualWidth <= 0 || ActualHeight <= 0)
                return;

            double middle = ActualHeight / 2;
            double step = ActualWidth / peaks.Count;

            for (int i = 0; i < peaks.Count; i++)
            {
                double x = i * step + step / 2;
                double halfHeight = peaks[i] * middle;
                drawingContext.DrawLine(WaveformPen, new Point(x, middle - halfHeight), new Point(x, middle + halfHeight));
            }
        }
    }
}
