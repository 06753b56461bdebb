/*
 * Code-behind for the library screen that builds its own settings, song repository, converters and
 * view model, then forwards double clicks and slider drags to that view model.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using AbLog;
using Talteto.Converter.Commons.Interfaces;
using Talteto.Core.Library.Interfaces;
using Talteto.Core.Library.Repositories;
using Talteto.Gui.Helper;
using Talteto.Gui.Options.File;
using Talteto.Gui.Services;
using Talteto.Gui.Settings;
using Talteto.Gui.Settings.File;
using Talteto.Gui.ViewModels;
using System.IO;
using Talteto.Core.Converter;

namespace Talteto.Gui.Views
{
    /// <summary>
    /// Interaction logic for LibraryView.xaml
    /// </summary>
    public partial class LibraryView : UserControl
    {
        private LibraryViewModel _libraryViewModel;
        private ISettings _settings;
        private ISettingsPersister _settingsPersister;
        private ISongRepository _songRepository;
        private List<ISongConverter> _songConverters;

        public LibraryView()
        {
            _settings = new TaltetoSettings();
            _settingsPersister = new TaltetoSettingsPersister(Log.Instance);

            _songRepository = new FileSystemSongRepository();
            // Converters are looked up from the directory holding the entry assembly, not from the
            // current working directory.
            _songConverters = SongConverterFactory.GetAllSongConverter(System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), Log.Instance);
            // Init's result replaces the freshly constructed settings object, and the view model
            // receives that loaded instance.
            _settings = _settingsPersister.Init();

            _libraryViewModel = new LibraryViewModel(_settings, _settingsPersister, _songRepository, _songConverters, Log.Instance, new MessageBoxService());
            // DataContext is set before InitializeComponent, so the view model already exists when
            // the XAML is loaded.
            DataContext = _libraryViewModel;

            InitializeComponent();
        }

        private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only double clicks whose original source carries a Song as its data context start
            // playback; clicks on empty space or other elements are ignored.
            if (!(((FrameworkElement)e.OriginalSource).DataContext is Core.Commons.Models.Song song)) return;
            _libraryViewModel.IsCurrentlyPlaying = true;
            _libraryViewModel.LaunchSong(song);
        }

        /// <summary>
        /// The drag flags tell the view model when the user is holding the slider, from DragStarted
        /// until DragCompleted.
        /// </summary>
        private void Slider_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            _libraryViewModel.IsCurrentlyDragging = true;
        }

        private void Slider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            _libraryViewModel.IsCurrentlyDragging = false;
        }
    }
}
