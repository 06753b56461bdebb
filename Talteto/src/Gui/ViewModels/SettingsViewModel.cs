/*
 * Backs a settings view. Each bindable setting property mirrors a field of the shared ISettings,
 * writes it back and saves through the persister only when the value differs, and then always
 * broadcasts SettingsChanged with the whole settings object. The constructor starts a background
 * chain that loads converter plugins from the entry assembly's folder, then their stored settings,
 * then the saved current converter. Meanwhile it fills the other properties from settings on the
 * calling thread. The selected converter is handed its saved settings string, and its save
 * requests are written into a plugin-settings dictionary that is persisted with the settings.
 * Language changes refresh the naming schemes and are saved too.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AbCommons.Collections;
using AbCommons.Commands;
using AbCommons.Helper;
using AbCommons.ViewModels;
using AbLanguage;
using AbLog;
using AbLog.Helper;
using AbLog.Interfaces;
using AbLog.Loggable;
using Talteto.Converter.Commons.Delegates;
using Talteto.Converter.Commons.Interfaces;
using Talteto.Converter.Commons.Naming;
using Talteto.Core.Commons.IO.Files;
using Talteto.Core.Commons.Models;
using Talteto.Core.Converter;
using Talteto.Gui.Patterns;
using Talteto.Gui.Services;
using Talteto.Gui.Settings;
using AbLanguage.Model;
using System.IO;

namespace Talteto.Gui.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        public event Func<string, string> GetTranslation;

        /// <summary>
        /// Plugin settings strings keyed by converter Id text; the same dictionary instance is
        /// assigned back into settings on every save.
        /// </summary>
        private SerializableDictionary<string, string> _converterPluginsSettings;
        private List<ISongConverter> _songConverters;
        private ISongConverter _currentSongConverter;
        private ISettings _settings;
        private ISettingsPersister _settingsPersister;
        private IDialogService _dialogService;
        private string _libraryPath;
        private bool _showAlbumImageInBackground;
        private NamingScheme _selectedNamingScheme;
        private string _nameSample;
        private bool _automaticallyFindUpdates;
        private bool _useTaltetoAudioDevice;
        private string _cachePath;
        private bool _deactivateWindowsSounds;

        public ICommand SelectLibraryPathCommand { get; set; }

        public ICommand SelectCachePathCommand { get; set; }

        public ICommand ManualSearchForUpdateCommand { get; set; }

        /// <summary>
        /// The order matters: colleagues are notified first, then the save-request subscription
        /// moves from the old converter to the new one. The new converter next receives its saved
        /// settings, and its Id is written to settings before the field changes.
        /// </summary>
        public ISongConverter CurrentSongConverter
        {
            get { return _currentSongConverter; }
            set
            {
                // A non-null converter equal to the current one returns early; null always passes
                // this check, so clearing re-runs the whole setter.
                if (value != null && value.Equals(_currentSongConverter)) return;

                Mediator.NotifyColleagues(MediatorToken.CurrentSongConverterChanged, value);

                SetAndRemoveSaveEvents(ref value, ref _currentSongConverter);
                // Relies on LoadSongConverterSettings having created the dictionary, which the
                // constructor's chain does before LoadCurrentSongConverter runs.
                SupplySettings(ref value);

                if (_settings != null && !_settings.CurrentConverterPlugin.Equals(value))
                {
                    // A cleared selection is stored as Guid.Empty.
                    if (value == null)
                        _settings.CurrentConverterPlugin = Guid.Empty;
                    else
                        _settings.CurrentConverterPlugin = value.Id;

                    _settingsPersister.Save(_settings);
                }
                _currentSongConverter = value;
                InvokePropertyChanged("CurrentSongConverter");
            }
        }

        /// <summary>
        /// Assigned from the background loading task, so this change notification may be raised off
        /// the UI thread.
        /// </summary>
        public List<ISongConverter> SongConverters
        {
            get { return _songConverters; }
            set
            {
                _songConverters = value;
                InvokePropertyChanged("SongConverters");
            }
        }

        /// <summary>
        /// The same pattern runs in the path and flag setters below. The value is compared with
        /// settings, written and saved only on a change, and then SettingsChanged and
        /// PropertyChanged are always raised. Assigning a value already in settings therefore
        /// broadcasts without saving.
        /// </summary>
        public string LibraryPath
        {
            get { return _libraryPath; }
            set
            {
                if (_settings != null && !_settings.LibraryPath.Equals(value))
                {
                    _settings.LibraryPath = value;
                    _settingsPersister.Save(_settings);
                }
                _libraryPath = value;

                Mediator.NotifyColleagues(MediatorToken.SettingsChanged, _settings);

                InvokePropertyChanged("LibraryPath");
            }
        }

        public string CachePath
        {
            get { return _cachePath; }
            set
            {
                if (_settings != null && !_settings.CachePath.Equals(value))
                {
                    _settings.CachePath = value;
                    _settingsPersister.Save(_settings);
                }
                _cachePath = value;

                Mediator.NotifyColleagues(MediatorToken.SettingsChanged, _settings);

                InvokePropertyChanged("CachePath");
            }
        }

        public bool ShowAlbumImageInBackground
        {
            get { return _showAlbumImageInBackground; }
            set
            {
                if (_settings != null && !_settings.ShowCurrentAlbumAsBackground.Equals(value))
                {
                    _settings.ShowCurrentAlbumAsBackground = value;
                    _settingsPersister.Save(_settings);
                }
                _showAlbumImageInBackground = value;

                Mediator.NotifyColleagues(MediatorToken.SettingsChanged, _settings);

                InvokePropertyChanged("ShowAlbumImageInBackground");
            }
        }

        public bool AutomaticallyFindUpdates
        {
            get { return _automaticallyFindUpdates; }
            set
            {
                if (_settings != null && !_settings.AutomaticallyFindUpdates.Equals(value))
                {
                    _settings.AutomaticallyFindUpdates = value;
                    _settingsPersister.Save(_settings);
                }
                _automaticallyFindUpdates = value;

                Mediator.NotifyColleagues(MediatorToken.SettingsChanged, _settings);

                InvokePropertyChanged("AutomaticallyFindUpdates");
            }
        }

        public bool UseTaltetoAudioDevice
        {
            get { return _useTaltetoAudioDevice; }
            set
            {
                if (_settings != null && !_settings.UseTaltetoAudioDevice.Equals(value))
                {
                    _settings.UseTaltetoAudioDevice = value;
                    _settingsPersister.Save(_settings);
                }
                _useTaltetoAudioDevice = value;

                Mediator.NotifyColleagues(MediatorToken.SettingsChanged, _settings);

                InvokePropertyChanged("UseTaltetoAudioDevice");
            }
        }

        public bool DeactivateWindowsSounds
        {
            get { return _deactivateWindowsSounds; }
            set
            {
                if (_settings != null && !_settings.DeactivateWindowsSounds.Equals(value))
                {
                    _settings.DeactivateWindowsSounds = value;
                    _settingsPersister.Save(_settings);
                }
                _deactivateWindowsSounds = value;

                Mediator.NotifyColleagues(MediatorToken.SettingsChanged, _settings);

                InvokePropertyChanged("DeactivateWindowsSounds");
            }
        }

        /// <summary>
        /// A null value is ignored, so the previous scheme stays selected. Each accepted scheme
        /// regenerates NameSample before its own change notification.
        /// </summary>
        public NamingScheme SelectedNamingScheme
        {
            get { return _selectedNamingScheme; }
            set
            {
                if (value == null) return;
                if (_settings != null && !_settings.SelectedNamingSchemeId.Equals(value.Id))
                {
                    _settings.SelectedNamingSchemeId = value.Id;
                    _settingsPersister.Save(_settings);
                }
                _selectedNamingScheme = value;

                Mediator.NotifyColleagues(MediatorToken.SettingsChanged, _settings);

                GenerateSample();

                InvokePropertyChanged("SelectedNamingScheme");
            }
        }

        /// <summary>
        /// Evaluated on every read: Visible only when the app's TipScreen feature is on, Collapsed
        /// otherwise. No change notification is raised for it.
        /// </summary>
        public Visibility ProFeaturesHiddenVisibility
        {
            get
            {
                AppInformation appInformation = App.GetAppInformation();
                return appInformation.Features.TipScreen ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// With no subscriber the result is an empty string; with several, a multicast Func returns
        /// the last handler's result.
        /// </summary>
        private string GetTranslationLocal(string key)
        {
            string result = string.Empty;

            if (GetTranslation != null)
                result = GetTranslation(key);

            return result;
        }

        /// <summary>
        /// Builds the preview from a fixed sample song and appends .mp3 to the file name the
        /// selected scheme generates.
        /// </summary>
        private void GenerateSample()
        {
            Song testSong = new Song();
            testSong.Album = "Here Today";
            testSong.Artist = "Alex Rivers";
            testSong.Title = "Wake Up";


            TaltetoFileNaming taltetoNaming = new TaltetoFileNaming();
            NameSample = taltetoNaming.GenerateFileName(SelectedNamingScheme, testSong) + ".mp3";
        }

        /// <summary>
        /// The setter starts an asynchronous language switch and returns before it finishes. The
        /// getter reflects the new language once LanguageChanged fires and the handler raises the
        /// notification.
        /// </summary>
        public LanguageMeta SelectedLanguage
        {
            get { return LanguageHelper.Instance.SelectedLanguage; }
            set { SetLanguage(value); }
        }

        private async void SetLanguage(LanguageMeta lang)
        {
            await LanguageHelper.Instance.SetLanguage(lang);
        }

        /// <summary>
        /// Backed by the factory's static collection, so setting it replaces the schemes for every
        /// reader of NamingSchemeFactory.
        /// </summary>
        public ObservableCollection<NamingScheme> NamingSchemes
        {
            get { return NamingSchemeFactory.NamingSchemes; }
            set
            {
                NamingSchemeFactory.NamingSchemes = value;
                InvokePropertyChanged(nameof(NamingSchemes));
            }
        }

        public string NameSample
        {
            get { return _nameSample; }
            set
            {
                _nameSample = value;
                InvokePropertyChanged(nameof(NameSample));
            }
        }

        /// <summary>
        /// In design-time mode nothing is initialised and the commands stay null; otherwise a null
        /// settings object throws ArgumentNullException.
        /// </summary>
        public SettingsViewModel(ISettings settings, ISettingsPersister settingsPersister, IDialogService dialogService)
        {
            if (!DebugHelper.IsDesignTime())
            {
                if (settings == null) throw new ArgumentNullException(nameof(settings));

                // Converters, saved plugin settings and the current converter load in that order
                // on background tasks. Plain ContinueWith runs each step even when the previous
                // one faulted.
                Task.Factory.StartNew(() => LoadSongConverters()).ContinueWith(result => LoadSongConverterSettings()).ContinueWith(result => LoadCurrentSongConverter());

                _settings = settings;
                _settingsPersister = settingsPersister;
                _dialogService = dialogService;
                SelectLibraryPathCommand = new RelayCommand(SelectLibraryPath);
                SelectCachePathCommand = new RelayCommand(SelectCachePath);
                ManualSearchForUpdateCommand = new RelayCommand(ManualSearchForUpdate);
                // An Id of zero or less leaves no scheme selected and NameSample unset; a lookup
                // returning null is also dropped by the setter.
                if (_settings.SelectedNamingSchemeId > 0)
                    SelectedNamingScheme = NamingSchemeFactory.GetNamingSchemeById(_settings.SelectedNamingSchemeId);
                // Each assignment runs its setter, which finds settings already equal, so it saves
                // nothing but still broadcasts SettingsChanged.
                ShowAlbumImageInBackground = _settings.ShowCurrentAlbumAsBackground;
                AutomaticallyFindUpdates = _settings.AutomaticallyFindUpdates;
                UseTaltetoAudioDevice = _settings.UseTaltetoAudioDevice;
                DeactivateWindowsSounds = _settings.DeactivateWindowsSounds;
                LibraryPath = _settings.LibraryPath;
                CachePath = _settings.CachePath;

                // Runs on every language change. Refresh is called before NamingSchemes is
                // re-announced so the view reads the refreshed schemes, and then the new language
                // name is persisted.
                LanguageHelper.Instance.LanguageChanged += language =>
                {
                    InvokePropertyChanged(nameof(SelectedLanguage));

                    NamingSchemeFactory.Refresh();
                    InvokePropertyChanged(nameof(NamingSchemes));

                    _settings.Language = language.LanguageName;
                    _settingsPersister.Save(_settings);
                };
            }
        }

        /// <summary>
        /// Assigning through the property runs the full setter, so the loaded converter gets its
        /// settings string and the save-request subscription.
        /// </summary>
        private void LoadCurrentSongConverter()
        {
            CurrentSongConverter = SongConverterFactory.GetSongConverterBy(_settings.CurrentConverterPlugin, _settings.ConverterPluginsSettings);
        }

        /// <summary>
        /// Keeps the saved dictionary when one exists and otherwise creates an empty one, so later
        /// lookups and saves always have a dictionary.
        /// </summary>
        private void LoadSongConverterSettings()
        {
            if (_settings.ConverterPluginsSettings != null)
                _converterPluginsSettings = _settings.ConverterPluginsSettings;

            if (_converterPluginsSettings == null)
                _converterPluginsSettings = new SerializableDictionary<string, string>();

            ISongConverter testLoadedConverter = SongConverterFactory.GetSongConverterBy(_settings.CurrentConverterPlugin, _settings.ConverterPluginsSettings);
        }

        /// <summary>
        /// Plugins are searched in the folder holding the entry executable.
        /// </summary>
        private void LoadSongConverters()
        {
            SongConverters = SongConverterFactory.GetAllSongConverter(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), Log.Instance);
        }

        private void ManualSearchForUpdate(object obj)
        {
            Mediator.NotifyColleagues(MediatorToken.CheckForUpdate);
        }

        /// <summary>
        /// A cancelled dialog or blank path leaves the setting unchanged, and without a dialog
        /// service the command does nothing.
        /// </summary>
        private void SelectCachePath(object obj)
        {
            if (_dialogService != null)
            {
                string path = _dialogService.ShowOpenFolderDialog();
                if (!string.IsNullOrWhiteSpace(path))
                {
                    CachePath = path;
                }
            }
        }

        private void SelectLibraryPath(object obj)
        {
            if (_dialogService != null)
            {
                string path = _dialogService.ShowOpenFolderDialog();
                if (!string.IsNullOrWhiteSpace(path))
                {
                    LibraryPath = path;
                }
            }
        }

        /// <summary>
        /// The new converter is subscribed and the old one unsubscribed, so save requests reach
        /// OnSaveRequested from the selected converter and not from the one it replaced.
        /// </summary>
        private void SetAndRemoveSaveEvents(ref ISongConverter newSongConverter, ref ISongConverter currentSongConverter)
        {
            if (newSongConverter != null)
                newSongConverter.OnSaveRequested += OnSaveRequested;

            if (currentSongConverter != null)
                currentSongConverter.OnSaveRequested -= OnSaveRequested;
        }

        /// <summary>
        /// A null converter gets nothing. The empty initial value is always overwritten, because
        /// TryGetValue must assign its out parameter, so a converter without a saved entry receives
        /// the default value for string.
        /// </summary>
        private void SupplySettings(ref ISongConverter currentSongConverter)
        {
            string savedPluginSetting = "";
            if (currentSongConverter == null) return;
            _converterPluginsSettings.TryGetValue(currentSongConverter.Id.ToString(), out savedPluginSetting);
            currentSongConverter.RefreshSettings(savedPluginSetting);
        }

        /// <summary>
        /// Stores the plugin's string under its Id text, the same key format SupplySettings reads,
        /// replacing any earlier entry. All settings are then saved.
        /// </summary>
        private void OnSaveRequested(SaveSettingsEventArgs e)
        {
            _converterPluginsSettings[e.PluginId.ToString()] = e.Settings;
            _settings.ConverterPluginsSettings = _converterPluginsSettings;

            _settingsPersister.Save(_settings);
        }
    }
}
