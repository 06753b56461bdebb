using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using ManagedBass.Wasapi;

namespace Audion.Visualization
{
    /// <summary>
    /// Watches what the sound card plays, through the loopback capture that the recorder starts
    /// (with WasapiInitFlags.Buffer, which keeps the latest samples for BassWasapi.GetData). While
    /// PlayAnimation is set it draws the spectrum as bars. Whenever the capture has stayed silent
    /// for the settings' TimeoutForSilence seconds and CancelWhenSilent is on, it raises
    /// HasSilence (once per such stretch); the player stops the recording on it.
    /// </summary>
    public class SpectrumAnalyzer : FrameworkElement
    {
        private const int BarCount = 16;
        private const int FrameCount = 2048;
        private const double LowestFrequency = 50d;
        private const double HighestFrequency = 16000d;
        /// <summary>
        /// Peaks below this, about -60 dBFS, count as silence.
        /// </summary>
        private const float SilenceLevel = 0.001f;

        public static event EventHandler HasSilence;

        public static readonly DependencyProperty PlayAnimationProperty = DependencyProperty.Register(
            nameof(PlayAnimation), typeof(bool), typeof(SpectrumAnalyzer),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
        private readonly double[] _levels = new double[BarCount];
        private float[] _samples;
        private DateTime? _silentSince;

        public bool PlayAnimation
        {
            get => (bool)GetValue(PlayAnimationProperty);
            set => SetValue(PlayAnimationProperty, value);
        }

        public SpectrumAnalyzer()
        {
            _timer.Tick += OnTick;
            Loaded += (sender, e) => _timer.Start();
            Unloaded += (sender, e) => _timer.Stop();
        }

        private void OnTick(object sender, EventArgs e)
        {
            Array.Clear(_levels, 0, BarCount);

            // While nothing is captured (not connected) there are no bars and no silence.
            bool captured = BassWasapi.GetInfo(out WasapiInfo info);
            if (captured)
            {
                _samples = _samples.CheckBuffer(FrameCount * info.Channels, true);
                captured = BassWasapi.GetData(_samples, _samples.Length * sizeof(float)) == _samples.Length * sizeof(float);
            }
            if (!captured)
            {
                _silentSince = null;
                InvalidateVisual();
                return;
            }

            // Channels are mixed down to mono, keeping the loudest sample for the silence check.
            var mono = new double[FrameCount];
            float peak = 0f;
            for (int i = 0; i < _samples.Length; i++)
            {
                mono[i / info.Channels] += _samples[i] / info.Channels;
                peak = Math.Max(peak, Math.Abs(_samples[i]));
            }
            CheckSilence(peak);

            if (PlayAnimation)
            {
                double highest = Math.Min(HighestFrequency, info.Frequency / 2d);
                for (int bar = 0; bar < BarCount; bar++)
                {
                    // Bars are spread evenly over the octaves between the lowest and highest
                    // frequency; 0 dB full scale fills the height, -60 dB and less shows nothing.
                    double frequency = LowestFrequency * Math.Pow(highest / LowestFrequency, bar / (BarCount - 1d));
                    double decibel = 20d * Math.Log10(Amplitude(mono, frequency, info.Frequency) + 1e-9);
                    _levels[bar] = Math.Max(0d, Math.Min(1d, (decibel + 60d) / 60d));
                }
            }
            InvalidateVisual();
        }

        /// <summary>
        /// Amplitude of one frequency in the samples (Goertzel); a full-scale sine gives 1.
        /// </summary>
        private static double Amplitude(double[] samples, double frequency, int sampleRate)
        {
            double coefficient = 2d * Math.Cos(2d * Math.PI * frequency / sampleRate);
            double previous = 0d, beforePrevious = 0d;
            foreach (var sample in samples)
            {
                double current = sample + coefficient * previous - beforePrevious;
                beforePrevious = previous;
                previous = current;
            }
            double power = previous * previous + beforePrevious * beforePrevious - coefficient * previous * beforePrevious;
            return 2d * Math.Sqrt(Math.Max(0d, power)) / samples.Length;
        }

        /// <summary>
        /// The settings are read on every check, so changes made in the settings view apply at once.
        /// </summary>
        private void CheckSilence(float peak)
        {
            var settings = Talteto.App.TaltetoSettings;
            if (peak >= SilenceLevel || settings == null || !settings.CancelWhenSilent)
            {
                _silentSince = null;
                return;
            }

            var now = DateTime.UtcNow;
            if (_silentSince == null)
            {
                _silentSince = now;
            }
            else if (now - _silentSince.Value >= TimeSpan.FromSeconds(settings.TimeoutForSilence))
            {
                _silentSince = now;
                HasSilence?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double width = ActualWidth / BarCount;
            for (int bar = 0; bar < BarCount; bar++)
            {
                double height = _levels[bar] * ActualHeight;
                if (height <= 0d) continue;
                drawingContext.DrawRectangle(SystemColors.HighlightBrush, null,
                    new Rect(bar * width + 1d, ActualHeight - height, Math.Max(0d, width - 2d), height));
            }
        }
    }
}
