/*
 * Builds the song repository, the song converters and the LibraryViewModel. It also forwards list
 * double-clicks and slider drags to the view model, and draws a start/end range selection over a
 * marker canvas. RangeStart, RangeEnd and TotalDuration map linearly onto the canvas width. Thumb
 * drags turn pixels back into time and write the result to the view model, while view-model
 * changes and canvas resizes reposition the thumbs. The border lines follow the thumbs'
 * Canvas.Left values.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Threading;
using NAudio.Wave;
using Talteto.Commons.Controls;
using System.Collections.Generic;
using Talteto.Converter.Commons.Interfaces;
using Talteto.Core.Commons.Models;
using Talteto.Core.Converter;
using Talteto.Core.Library.Interfaces;
using Talteto.Core.Library.Repositories;
using Talteto.Patterns;
using System;
using AbCommons.Helper;
using AbDefault;
using AbLanguage.Interfaces;
using AbLog.Commons.Interfaces;
using Talteto.Core.Library;
using Talteto.ViewModels;
using ZetaLongPaths;

namespace Talteto.Views
{
    /// <summary>
    /// Interaction logic for LibraryView.xaml
    /// </summary>
    public partial class LibraryView
    {
        private LibraryViewModel _libraryViewModel;
        private readonly ISongRepository _songRepository;
        private readonly List<ISongConverter> _songConverters;
        
        public LibraryView()
        {
            // The song library is stored at the path taken from settings. Converters are loaded
            // from the folder that contains the entry executable.
            _songRepository = new LiteDbSongRepository(App.TaltetoSettings.LibraryPath);
            _songConverters = SongConverterFactory.GetAllSongConverters(ZlpPathHelper.GetDirectoryPathNameFromFilePath(Assembly.GetEntryAssembly().Location), AbstractApplication.Log, AbstractApplication.Language);

            _libraryViewModel = new LibraryViewModel(App.TaltetoSettings, App.TaltetoSettingsPersister, _songRepository, _songConverters, Mediator.Instance, AbstractApplication.Log, AbstractApplication.Language,
                App.WaveformService, App.AudioCuttingService, System.Windows.Application.Current.Dispatcher, ApplicationPathHelper.GetApplicationLocalAppDataPath(AbstractApplication.AppInformation));
            // DataContext is set before InitializeComponent so that bindings resolve against the
            // view model while the markup loads.
            DataContext = _libraryViewModel;
            InitializeComponent();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }
        
        private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The clicked element's DataContext identifies the row. Clicks on anything not bound
            // to a Song, such as empty space, are ignored.
            var song = ((FrameworkElement)e.OriginalSource).DataContext as Song;

            if (song == null) return;

            _libraryViewModel.LaunchSong(song);

        }

        private void Slider_DragStarted(object sender, DragStartedEventArgs e)
        {
            _libraryViewModel.IsCurrentlyDragging = true;
        }

        private void Slider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            _libraryViewModel.IsCurrentlyDragging = false;
        }


        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _libraryViewModel = DataContext as LibraryViewModel;
            if (_libraryViewModel != null)
            {
                _libraryViewModel.PropertyChanged += LibraryViewModel_PropertyChanged;
            }

            // Handlers are attached on Loaded and detached on Unloaded, so a view that is loaded
            // repeatedly never holds more than one subscription.
            MarkerCanvas.SizeChanged += MarkerCanvas_SizeChanged;

            // Deferred to Loaded priority so that the canvas has been measured and has a real
            // ActualWidth before the thumbs are placed.
            Dispatcher.BeginInvoke(new Action(() => UpdateThumbPositions()), DispatcherPriority.Loaded);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_libraryViewModel != null)
            {
                _libraryViewModel.PropertyChanged -= LibraryViewModel_PropertyChanged;
            }

            MarkerCanvas.SizeChanged -= MarkerCanvas_SizeChanged;
        }

        private void LibraryViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LibraryViewModel.RangeStart) || e.PropertyName == nameof(LibraryViewModel.RangeEnd) || e.PropertyName == nameof(LibraryViewModel.TotalDuration))
            {
                UpdateThumbPositions();
            }
        }

        private void MarkerCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateThumbPositions();
        }

        private void UpdateThumbPositions()
        {
            AbDefault.AbstractApplication.Log?.Debug($"Canvas ActualWidth: {MarkerCanvas.ActualWidth}, TotalDuration: {_libraryViewModel?.TotalDuration}");

            // Nothing is placed before layout or while the duration is zero, which also avoids
            // dividing by zero.
            if (_libraryViewModel == null || MarkerCanvas.ActualWidth <= 0 || _libraryViewModel.TotalDuration <= 0) return;

            var totalWidth = MarkerCanvas.ActualWidth;
            var thumbWidth = StartThumb.Width;

            // Each thumb is centred on its value's fraction of the width. For example, width 400,
            // thumb 20, duration 200 and RangeStart 50 give 50/200*400-10 = 90.
            var startPosition = (_libraryViewModel.RangeStart / _libraryViewModel.TotalDuration) * totalWidth - (thumbWidth / 2);
            var endPosition = (_libraryViewModel.RangeEnd / _libraryViewModel.TotalDuration) * totalWidth - (thumbWidth / 2);

            // Clamping keeps the whole thumb inside the canvas. RangeEnd 200 would give 390, which
            // is limited to 400-20 = 380.
            startPosition = Math.Max(0, Math.Min(startPosition, totalWidth - thumbWidth));
            endPosition = Math.Max(0, Math.Min(endPosition, totalWidth - thumbWidth));

            Canvas.SetLeft(StartThumb, startPosition);
            Canvas.SetLeft(EndThumb, endPosition);

            UpdateLinePositions();
        }

        private void StartThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (_libraryViewModel == null) return;

            var totalWidth = MarkerCanvas.ActualWidth;
            if (totalWidth <= 0 || _libraryViewModel.TotalDuration <= 0) return;

            // Pixels are converted to time: a 40-pixel drag on a 400-wide canvas with duration 200
            // moves the start by 0.1*200 = 20.
            double dragPercentage = e.HorizontalChange / totalWidth;
            double deltaSeconds = dragPercentage * _libraryViewModel.TotalDuration;

            double newRangeStart = _libraryViewModel.RangeStart + deltaSeconds;

            // The start stays between zero and the current end, so the range never inverts.
            newRangeStart = Math.Max(0, Math.Min(newRangeStart, _libraryViewModel.RangeEnd));

            _libraryViewModel.RangeStart = newRangeStart;
            // The thumb is moved only through UpdateThumbPositions, which runs when the view model
            // reports a change to RangeStart. The lines are refreshed straight away.
            _libraryViewModel.MarkDirty();

            UpdateLinePositions();
        }

        private void EndThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (_libraryViewModel == null || MarkerCanvas.ActualWidth <= 0 || _libraryViewModel.TotalDuration <= 0) return;

            var totalWidth = MarkerCanvas.ActualWidth;

            double dragPercentage = e.HorizontalChange / totalWidth;
            double deltaSeconds = dragPercentage * _libraryViewModel.TotalDuration;

            double newRangeEnd = _libraryViewModel.RangeEnd + deltaSeconds;

            // The end stays between the current start and the total duration.
            newRangeEnd = Math.Max(_libraryViewModel.RangeStart, Math.Min(newRangeEnd, _libraryViewModel.TotalDuration));

            _libraryViewModel.RangeEnd = newRangeEnd;
            _libraryViewModel.MarkDirty();

            UpdateLinePositions();
        }

        private void UpdateLinePositions()
        {
            if (TopBorderLine == null || BottomBorderLine == null || StartThumb == null || EndThumb == null) return;

            var startPosition = Canvas.GetLeft(StartThumb);
            var endPosition = Canvas.GetLeft(EndThumb);

            var thumbWidth = StartThumb.Width;
            // Lines begin 10 units to the right of the start thumb's left edge and end at the end
            // thumb's left edge. Thumbs at 90 and 380 give a line from 100 to 380.
            var x1 = startPosition + 10;
            var x2 = endPosition;

            // When the thumbs are too close to give a positive length, the lines keep their
            // previous coordinates.
            if (x2 > x1)
            {
                TopBorderLine.X1 = x1;
                TopBorderLine.X2 = x2;

                BottomBorderLine.X1 = x1;
                BottomBorderLine.X2 = x2;
            }
        }

        private void StartThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
        }

        private void EndThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
        }
    }
}
