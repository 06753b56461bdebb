/*
 * Backs the settings screen. Each editable setting property mirrors a field of the shared settings
 * object. Changing one writes the value into that object, saves the whole object through the
 * persister and, for most of them, broadcasts over the mediator. The constructor copies the stored
 * values into the properties, loads the converter plugins on a background task chain, builds the
 * browser list and subscribes to language changes. A converter plugin gets its stored settings
 * string when it is selected and saves back through OnSaveRequested. Mediator messages switch the
 * visible settings page and reload the settings when the plugin-message flag changes elsewhere.
 */
using AbCommons.Collections;
using AbCommons.Commands;
using AbCommons.Helper;
using AbCommons.Models;
using AbDefault;
using AbDefault.Model;
using AbDefault.ViewModel.ViewModels.Settings;
using AbLanguage;
using AbLanguage.Model;
using AbLog.Commons.Interfaces;
using Talteto.Converter.Commons.Interfaces;
using Talteto.Converter.Commons.Naming;
using Talteto.Core.Browsers;
using Talteto.Core.Browsers.Shared;
using Talteto.Core.Commons.IO.Helpers;
using Talteto.Core.Commons.Models;
using Talteto.Core.Converter;
using Talteto.Patterns;
using Talteto.Patterns.Interfaces;
using Talteto.Settings;
using Talteto.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Talteto.ViewModels
{
    /// <summary>
    /// Every editable setting writes through to the shared ITaltetoSettings, saves it at once
    /// through the persister and then broadcasts SettingsChanged, so other view models read the
    /// same settings object.
    /// </summary>
    public class SettingsViewModel : Base.TaltetoViewModel
    {
        private readonly ISettingsPersister _settingsPersister;
        private readonly IDialogService _dialogService;
        private readonly Language _language;

        /// <summary>
        /// Current converter; while it is current, its OnSaveRequested event is subscribed to this
        /// view model.
        /// </summary>
        private ISongConverter _currentSongConverter;

        private readonly ObservableCollection<BaseBrowser> _availableBrowsers;

        /// <summary>
        /// Per-plugin settings strings keyed by the plugin Id in string form;
        /// LoadSongConverterSettings fills it, and it must be non-null before SupplySettings runs.
        /// </summary>
        private SerializableDictionary<string, string> _converterPluginsSettings;
        private bool _albumFolderCreation = false;
        private bool _showAlbumImageInBackground;
        private NamingScheme _selectedNamingScheme;
        private string _nameSample;
        private bool _deactivateWindowsSounds;
        private bool _normalizeAfterRecording;
        private int _timeoutForSilence;
        private bool _cancelWhenSilent;
        private string _settingsTitle;

        private List<ISongConverter> _songConverters;

        private IBrowser _selectedBrowser;

        /// <summary>
        /// Not readonly because UpdateShowPluginMessage lets the persister replace the reference.
        /// </summary>
        private ITaltetoSettings _settings;

        private int _selectedIndex;

        private string _libraryPath;

        private string _cachePath;
        /// <summary>
        /// True when the library and cache folders are the same path, as decided by CheckForEqPath.
        /// </summary>
        private bool _isLibPathEqTempPath;

        private bool _showAnimation;

        public ICommand SelectLibraryPathCommand { get; }
        public ICommand SelectCachePathCommand { get; }
        public ICommand ManualSearchForUpdateCommand { get; }
        public ICommand BuyPlusVersionCommand { get; }
        public event Func<string, string> GetTranslation;

        public ISongConverter CurrentSongConverter
        {
            get => _currentSongConverter;
            set
            {
                // Returns early only for a non-null value equal to the current one; assigning null
                // runs the whole sequence again.
                if (value != null && value.Equals(_currentSongConverter))
                    return;

                // Colleagues are told before the backing field changes, so a handler reading
                // CurrentSongConverter during the broadcast still sees the previous converter.
                NotifyColleagues(MediatorToken.CurrentSongConverterChanged, value);

                // Moves the save subscription from the old converter to the new one, so only the
                // current converter's save requests reach OnSaveRequested.
                SetAndRemoveSaveEvents(value, _currentSongConverter);
                SupplySettings(value);

                if (_settings != null && !_settings.CurrentConverterPlugin.Equals(value))
                {
                    // No converter is stored as Guid.Empty.
                    if (value == null) _settings.CurrentConverterPlugin = Guid.Empty;
                    else
                        _settings.CurrentConverterPlugin = value.Id;

                    _settingsPersister.Save(_settings);
                }

                // Stored last, after the broadcast, the subscriptions and the save have run.
                SetProperty(ref _currentSongConverter, value);
            }
        }

        /// <summary>
        /// Set by SettingsViewSelectionChanged to pick the visible settings page.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }

            set
            {
                SetProperty(ref _selectedIndex, value);
            }
        }

        public IEnumerable<LanguageMeta> Languages => _language?.Languages;

        public List<ISongConverter> SongConverters
        {
            get => _songConverters;
            private set => SetProperty(ref _songConverters, value);
        }

        public bool IsLibPathEqTempPath
        {
            get => _isLibPathEqTempPath;
            set => SetProperty(ref _isLibPathEqTempPath, value);
        }

        public string LibraryPath
        {
            get => _libraryPath;
            set
            {
                // The setting is written and saved only when the value differs from the stored
                // one, and the equality flag is recomputed only then, so setting the same path
                // again leaves it untouched.
                if (SetSettingsProperty(ref _libraryPath, _settings.LibraryPath, value, v => _settings.LibraryPath = v))
                {
                    IsLibPathEqTempPath = CheckForEqPath(LibraryPath, CachePath);
                }
            }
        }

        public string CachePath
        {
            get => _cachePath;
            set
            {
                // Same rule as LibraryPath with the arguments swapped; the comparison gives the
                // same result in either order.
                if (SetSettingsProperty(ref _cachePath, _settings.CachePath, value, v => _settings.CachePath = v))
                {
                    IsLibPathEqTempPath = CheckForEqPath(CachePath, LibraryPath);
                }
            }
        }

        public bool ShowAnimation
        {
            get => _showAnimation;
            set
            {
                SetSettingsProperty(ref _showAnimation, _settings.ShowAnimation, value, v => _settings.ShowAnimation = v);
            }
        }

        public bool ShowPluginMessage
        {
            // Has no backing field and reads straight from _settings, so a reload in
            // UpdateShowPluginMessage shows up at once.
            get => _settings.ShowPluginMessage;
            set
            {
                SetSettingsProperty(_settings.ShowPluginMessage, value, v => _settings.ShowPluginMessage = v);
            }
        }

        public bool ShowAlbumImageInBackground
        {
            get => _showAlbumImageInBackground;
            set
            {
                SetSettingsProperty(ref _showAlbumImageInBackground, _settings.ShowCurrentAlbumAsBackground, value, v => _settings.ShowCurrentAlbumAsBackground = v);
            }
        }

        public bool IsAutomaticallyFindUpdates
        {
            get => _settings.IsAutomaticUpdateEnabled;   
            set
            {
                // Unlike the other flags, this one is also copied into the application-wide
                // settings; it is saved only on a change, but the broadcast and PropertyChanged
                // fire on every assignment.
                if (_settings != null && !_settings.IsAutomaticUpdateEnabled.Equals(value))
                {
                    _settings.IsAutomaticUpdateEnabled = value;
                    AbstractApplication.Settings.IsAutomaticUpdateEnabled = value;
                    _settingsPersister.Save(_settings);
                }
                NotifyColleagues(MediatorToken.SettingsChanged, _settings);
                InvokePropertyChanged(nameof(IsAutomaticallyFindUpdates));
            }
        }

        public bool NormalizeAfterRecording
        {
            get => _normalizeAfterRecording;
            set
            {
                SetSettingsProperty(ref _normalizeAfterRecording, _settings.NomalizeAfterRecording, value, v => _settings.NomalizeAfterRecording = v);
            }
        }

        public int TimeoutForSilence
        {
            get => _timeoutForSilence;
            set
            {
                SetSettingsProperty(ref _timeoutForSilence, _settings.TimeoutForSilence, value, v => _settings.TimeoutForSilence = v);
            }
        }

        public bool CancelWhenSilent
        {
            get => _cancelWhenSilent;
            set
            {
                SetSettingsProperty(ref _cancelWhenSilent, _settings.CancelWhenSilent, value, v => _settings.CancelWhenSilent = v);
            }
        }

        public bool DeactivateWindowsSounds
        {
            get => _deactivateWindowsSounds;
            set
            {
                SetSettingsProperty(ref _deactivateWindowsSounds, _settings.DeactivateWindowsSounds, value, v => _settings.DeactivateWindowsSounds = v);
            }
        }

        public NamingScheme SelectedNamingScheme
        {
            get => _selectedNamingScheme;
            set
            {
                // Null is ignored, so the selection cannot be cleared; the id is saved only when
                // it differs from the stored one, and the file-name sample is rebuilt on every
                // non-null assignment.
                if (value == null)
                    return;

                if (_settings != null && !_settings.SelectedNamingSchemeId.Equals(value.Id))
                {
                    _settings.SelectedNamingSchemeId = value.Id;
                    _settingsPersister.Save(_settings);
                }
                _selectedNamingScheme = value;
                NotifyColleagues(MediatorToken.SettingsChanged, _settings);
                GenerateSample();
                InvokePropertyChanged();
            }
        }

        /// <summary>
        /// Visible only when the application's feature set enables TipScreen.
        /// </summary>
        public Visibility ProFeaturesHiddenVisibility => AbstractApplication.AppInformation.Features.TipScreen ? Visibility.Visible : Visibility.Collapsed;

        public LanguageMeta SelectedLanguage
        {
            get => AbstractApplication.Language.SelectedLanguage;
            // The language switch is asynchronous, so this setter returns before it ends; the
            // LanguageChanged handler in the constructor updates the dependent properties
            // afterwards.
            set => SetLanguage(value);
        }

        public bool AlbumFolderCreation
        {
            get => _albumFolderCreation;
            set 
            {
                // Passes false, so no SettingsChanged broadcast is sent for this flag; the sample
                // is regenerated because its folder prefix depends on the flag.
                SetSettingsProperty(ref _albumFolderCreation, _settings.AlbumFolderCreation, value, v => _settings.AlbumFolderCreation = v, false);
                GenerateSample();
            } 
        }

        /// <summary>
        /// Shared list from the factory, rebuilt when the language changes.
        /// </summary>
        public ObservableCollection<NamingScheme> NamingSchemes => NamingSchemeFactory.NamingSchemes;

        public string NameSample
        {
            get => _nameSample;
            set => SetProperty(ref _nameSample, value);
        }

        public string SettingsTitle
        {
            get => _settingsTitle;
            set => SetProperty(ref _settingsTitle, value);
        }

        public ObservableCollection<BaseBrowser> AvailableBrowsers => _availableBrowsers;

        public IBrowser SelectedBrowser
        {
            get => _selectedBrowser;
            set
            {
                if (value != null && value.Equals(_selectedBrowser))
                    return;
                // As with the converter, colleagues are notified before the new browser is stored.
                NotifyColleagues(MediatorToken.CurrentBrowserChanged, value);

                if (_settings != null && !_settings.CurrentBrowserId.Equals(value))
                {
                    // No browser is stored as Guid.Empty.
                    if (value == null) _settings.CurrentBrowserId = Guid.Empty;
                    else
                        _settings.CurrentBrowserId = value.Id;

                    _settingsPersister.Save(_settings);
                }

                SetProperty(ref _selectedBrowser, value);
            }
        }

        /// <summary>
        /// Builds a preview of the output file name from a fixed sample song, using the selected
        /// scheme and adding .mp3. With album folders on, the album name and a backslash come
        /// first, giving Here Today\ followed by the generated name.
        /// </summary>
        private void GenerateSample()
        {
            var song = new Song
            {
                TrackNumber = 2,
                Album = "Here Today",
                Artist = "Lena Brookfield",
                Title = "Wake Up"
            };

            var taltetoNaming = new TaltetoFileNaming();
            NameSample = taltetoNaming.GenerateFileName(SelectedNamingScheme, song) + ".mp3";
            if (AlbumFolderCreation)
            {
                NameSample = song.Album + '\\' + NameSample;
            }
        }

        /// <summary>
        /// Because this method is async void, the caller cannot await it, and an exception from the
        /// awaited call is raised on the captured context rather than returned.
        /// </summary>
        private async void SetLanguage(LanguageMeta lang)
        {
            await AbstractApplication.Language.SetLanguage(lang);
        }

        public SettingsViewModel(ITaltetoSettings settings, ISettingsPersister settingsPersister, IDialogService dialogService, IAbLog log, IMediator mediator, Language language) : base(log, mediator)
        {
            // In the designer all initialization is skipped, so the settings, commands and browser
            // list stay unset.
            if (!AbCommons.Helper.DebugHelper.IsDesignTime())
            {
                SelectedIndex = 0;

                _language = language;
                _settings = settings ?? throw new ArgumentNullException(nameof(settings));
                _settingsPersister = settingsPersister;
                _dialogService = dialogService;

                // These steps run in this order in the background: the converters are listed, the
                // per-plugin dictionary is prepared, then the stored converter is selected; that
                // last step needs the dictionary, because SupplySettings reads it. ContinueWith
                // without options runs each step even if the previous one faulted. The constructor
                // does not wait for the chain, so SongConverters and CurrentSongConverter are
                // filled in later.
                Task.Factory.StartNew(LoadSongConverters)
                    .ContinueWith(result => LoadSongConverterSettings())
                    .ContinueWith(result => LoadCurrentSongConverter());

                SelectLibraryPathCommand = new RelayCommand(SelectLibraryPath);
                SelectCachePathCommand = new RelayCommand(SelectCachePath);
                ManualSearchForUpdateCommand = new RelayCommand(ManualSearchForUpdate);
                BuyPlusVersionCommand = new RelayCommand(BuyPlusVersion);

                // An id of 0 or below counts as none stored and leaves the scheme unset.
                if (_settings.SelectedNamingSchemeId > 0)
                    SelectedNamingScheme =
                        NamingSchemeFactory.GetNamingSchemeById(_settings.SelectedNamingSchemeId);

                // Each stored value goes back through its setter; nothing differs, so nothing is
                // saved, but each setter raises PropertyChanged and most broadcast
                // SettingsChanged.
                ShowAlbumImageInBackground = _settings.ShowCurrentAlbumAsBackground;
                IsAutomaticallyFindUpdates = _settings.IsAutomaticUpdateEnabled;
                DeactivateWindowsSounds = _settings.DeactivateWindowsSounds;
                NormalizeAfterRecording = _settings.NomalizeAfterRecording;
                ShowPluginMessage = _settings.ShowPluginMessage;
                TimeoutForSilence = _settings.TimeoutForSilence;
                CancelWhenSilent = _settings.CancelWhenSilent;
                ShowAnimation = _settings.ShowAnimation;
                LibraryPath = _settings.LibraryPath;
                CachePath = _settings.CachePath;
                // Needed because the path setters recompute the flag only on a change, and no
                // change happens here.
                IsLibPathEqTempPath = CheckForEqPath(LibraryPath, CachePath);
                AlbumFolderCreation = _settings.AlbumFolderCreation;

                // Browsers
                _availableBrowsers =
                    new ObservableCollection<BaseBrowser>(BrowserFactory.GetAllBrowsers(log, language));
                // The browser list is built first, and the selection comes from a separate factory
                // call.
                SelectedBrowser = BrowserFactory.GetBrowser(_settings.CurrentBrowserId, log, language);

                // After a language switch the naming schemes are rebuilt with new texts. The
                // selected scheme is therefore looked up again by its stored id and written to the
                // backing field directly, which skips the setter's save and broadcast. The
                // language name is then saved, copied to the application settings, and the title
                // is reset to the General page.
                AbstractApplication.Language.LanguageChanged += lng =>
                {
                    InvokePropertyChanged(nameof(SelectedLanguage));
                    NamingSchemeFactory.Refresh();
                    InvokePropertyChanged(nameof(NamingSchemes));
                    _selectedNamingScheme = NamingSchemeFactory.GetNamingSchemeById(_settings.SelectedNamingSchemeId);
                    InvokePropertyChanged(nameof(SelectedNamingScheme));
                    _settings.Language = lng.LanguageName;
                    _settingsPersister.Save(_settings);
                    AbstractApplication.Settings.Language = lng.LanguageName;
                    SetSettingsTitle(string.Empty);
                };
                SetSettingsTitle(string.Empty);

                Register(MediatorToken.SettingsViewSelectionChanged, SettingsViewSelectionChanged);
                Register(MediatorToken.UpdateShowPluginMessage, UpdateShowPluginMessage);
            }
        }

        /// <summary>
        /// Normalizes both paths with PathHelper and compares them ignoring case under the
        /// invariant culture; if they normalize to C:\Music and c:\music, the result is true.
        /// </summary>
        private bool CheckForEqPath(string firstPath, string secondPath)
        {
            return String.Compare(PathHelper.BeautifyForPathUsage(firstPath), PathHelper.BeautifyForPathUsage(secondPath), StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        private void UpdateShowPluginMessage(object obj)
        {
            // Replaces the whole _settings reference with freshly loaded values; only
            // ShowPluginMessage is announced again, and since it reads _settings directly it shows
            // the new value.
            _settingsPersister.Reload(ref _settings);
            InvokePropertyChanged(nameof(ShowPluginMessage));
        }

        private void SetSettingsTitle(string settingsPage)
        {
            // A blank page key falls back to the General page; the title is the translated menu
            // caption, a hyphen and the translated page name.
            if (string.IsNullOrWhiteSpace(settingsPage))
            {
                SettingsTitle = _language.GetTranslation("Talteto.Menu.Settings") + " - " +
                                _language.GetTranslation("Talteto.SettingsView.General");
            }
            else
            {
                SettingsTitle = _language.GetTranslation("Talteto.Menu.Settings") + " - " +
                                _language.GetTranslation(settingsPage);
            }
        }

        private void SettingsViewSelectionChanged(object obj)
        {
            // Only non-blank strings are handled; any other payload leaves the page and the title
            // as they are.
            if (obj is string s && !string.IsNullOrWhiteSpace(s))
            {
                switch (s)
                {
                    case "SettingsGeneral":
                        SelectedIndex = 0;
                        SetSettingsTitle("Talteto.SettingsView.General");
                        break;
                    case "SettingsPaths":
                        SelectedIndex = 1;
                        SetSettingsTitle("Talteto.SettingsView.Folders");
                        break;
                    case "SettingsNormalization":
                        SelectedIndex = 2;
                        SetSettingsTitle("Talteto.SettingsView.Recording.Normalization");
                        break;
                    case "SettingsPlaylists":
                        SelectedIndex = 3;
                        SetSettingsTitle("Talteto.SettingsView.Recording.Playlist");
                        break;
                    case "SettingsRecordings":
                        SelectedIndex = 4;
                        SetSettingsTitle("Talteto.SettingsView.Recording");
                        break;
                    case "SettingsConversion":
                        SelectedIndex = 5;
                        SetSettingsTitle("Talteto.SettingsView.Converter");
                        break;
                    // Any unknown key selects index 6 with the General title.
                    default:
                        SelectedIndex = 6;
                        SetSettingsTitle("Talteto.SettingsView.General");
                        break;
                }

            }
        }


        private void BuyPlusVersion(object obj)
        {
            Log?.Info("[CMD] Opening Buy Plus Version link in browser...");

            // Hands a fixed address to InternetHelper.OpenUrl after logging the command.
            InternetHelper.OpenUrl("https://go.vendor.example/windows-in-app-buy-donation-functionupgrade-rec");
        }

        private void LoadCurrentSongConverter()
        {
            // Looks up the stored converter id together with the plugin settings and the app
            // language; assigning through the property subscribes to the converter's saves and
            // hands it its settings.
            CurrentSongConverter = SongConverterFactory.GetSongConverterBy(_settings.CurrentConverterPlugin, _settings.ConverterPluginsSettings, AbstractApplication.Language);
        }

        private void LoadSongConverterSettings()
        {
            // Takes the stored dictionary if there is one, otherwise keeps the existing one, and
            // otherwise creates an empty one, so the field is non-null afterwards.
            if (_settings.ConverterPluginsSettings != null) _converterPluginsSettings = _settings.ConverterPluginsSettings;

            if (_converterPluginsSettings == null) _converterPluginsSettings = new SerializableDictionary<string, string>();

            var plugin = SongConverterFactory.GetSongConverterBy(_settings.CurrentConverterPlugin, _settings.ConverterPluginsSettings, AbstractApplication.Language);
        }

        private void LoadSongConverters()
        {
            // Passes the folder containing the entry executable to the factory, together with the
            // application log and language.
            SongConverters = SongConverterFactory.GetAllSongConverters(ZetaLongPaths.ZlpPathHelper.GetDirectoryPathNameFromFilePath(Assembly.GetEntryAssembly().Location), AbstractApplication.Log, AbstractApplication.Language);
        }

        private void ManualSearchForUpdate(object obj)
        {
            // Sends no payload; colleagues registered for CheckForUpdate do the checking.
            NotifyColleagues(MediatorToken.CheckForUpdate, null);
        }

        private void SelectCachePath(object obj)
        {
            Log?.Info("[CMD] Selecting Cache Path...");

            // The dialog opens at the current path; a null dialog service or a blank result leaves
            // the path unchanged.
            var filename = _dialogService?.ShowOpenFolderDialog(CachePath);

            if (!string.IsNullOrWhiteSpace(filename))
            {
                Log?.Info("New Cache Path: " + filename);

                // Assigning through the property saves the new path and rechecks the equality
                // flag.
                CachePath = filename;
            }
        }

        private void SelectLibraryPath(object obj)
        {
            Log?.Info("[CMD] Selecting Library Path...");

            var filename = _dialogService?.ShowOpenFolderDialog(LibraryPath);

            if (!string.IsNullOrWhiteSpace(filename))
            {
                Log?.Info("New Library Path: " + filename);

                LibraryPath = filename;
            }
        }

        /// <summary>
        /// Subscribes before unsubscribing; the guard in CurrentSongConverter keeps both arguments
        /// from being the same non-null converter, so the new one is never removed right after
        /// being added.
        /// </summary>
        private void SetAndRemoveSaveEvents(ISongConverter newSongConverter, ISongConverter currentSongConverter)
        {
            if (newSongConverter != null) newSongConverter.OnSaveRequested += OnSaveRequested;

            if (currentSongConverter != null) currentSongConverter.OnSaveRequested -= OnSaveRequested;
        }

        private void SupplySettings(ISongConverter currentSongConverter)
        {
            if (currentSongConverter == null)
                return;

            // A missing entry leaves settings null, and that null is passed on to RefreshSettings.
            _converterPluginsSettings.TryGetValue(currentSongConverter.Id.ToString(), out var settings);

            currentSongConverter.RefreshSettings(settings);
        }

        private void OnSaveRequested(Converter.Commons.Delegates.SaveSettingsEventArgs e)
        {
            // Overwrites any earlier string for this plugin, writes the dictionary back into the
            // settings and saves the whole object.
            _converterPluginsSettings[e.PluginId.ToString()] = e.Settings;
            _settings.ConverterPluginsSettings = _converterPluginsSettings;
            _settingsPersister.Save(_settings);
        }


        /// <summary>
        /// Listeners are registered in the constructor.
        /// </summary>
        public override void RegisterCustomListeners()
        {
        }

        public override void Shutdown()
        {
        }

        /// <summary>
        /// Compares against the value now in the settings object, not the local field. The setter
        /// and a save run only when they differ; the local field, the optional broadcast and
        /// PropertyChanged always follow. Returns whether a save happened: with TimeoutForSilence
        /// stored as 5, setting 5 returns false and saves nothing but still notifies.
        /// </summary>
        private bool SetSettingsProperty<T>(ref T localStorage, T oldValue, T newValue,
            Action<T> setter, bool notifyColleagues = true, [CallerMemberName] string propertyName = null)
        {
            var dirty = !EqualityComparer<T>.Default.Equals(oldValue, newValue);
            if (dirty)
            {
                setter(newValue);
                _settingsPersister.Save(_settings);
            }

            localStorage = newValue;

            if (notifyColleagues)
            {
                NotifyColleagues(MediatorToken.SettingsChanged, _settings);
            }
            InvokePropertyChanged(propertyName);

            return dirty;
        }

        /// <summary>
        /// Same flow for properties with no local field; it always broadcasts SettingsChanged.
        /// </summary>
        private bool SetSettingsProperty<T>(T oldValue, T newValue,
            Action<T> setter, [CallerMemberName] string propertyName = null)
        {
            var dirty = !EqualityComparer<T>.Default.Equals(oldValue, newValue);
            if (dirty)
            {
                setter(newValue);
                _settingsPersister.Save(_settings);
            }
            NotifyColleagues(MediatorToken.SettingsChanged, _settings);
            InvokePropertyChanged(propertyName);
            return dirty;
        }
    }
}
