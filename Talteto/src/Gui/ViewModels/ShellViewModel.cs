/*
 * Drives the main window's background and its floating notifications. A two-minute timer swaps in
 * a random built-in picture from a folder chosen by the UI language, unless an album cover is
 * showing. An AlbumUri message starts a download of the cover, which is blurred on a worker task
 * and set as the background. Mediator messages for conversions, updates and information become
 * notifications on the UI dispatcher, because they can arrive on other threads. Init must run
 * after construction to show the home view and start the delayed update check.
 */
using AbApi.Models;
using AbApi.Models.DataTransferObjects;
using AbCommons.Commands;
using AbCommons.ViewModels;
using AbCommons.Web;
using AbLanguage;
using AbLanguage.Model;
using AbLog;
using AbLog.Interfaces;
using AbRegistration.Commands;
using Newtonsoft.Json.Linq;
using Talteto.Converter.Commons.Delegates;
using Talteto.Converter.Commons.Models;
using Talteto.Core.Commons.IO.Helpers;
using Talteto.Gui.Controls;
using Talteto.Gui.Controls.FloatingNotification;
using Talteto.Gui.Controls.FloatingNotification.Model;
using Talteto.Gui.Controls.NotificationPanels;
using Talteto.Gui.Patterns;
using Talteto.Gui.Settings;
using Talteto.Streaming.Commons.Delegates;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Media.Imaging;
using Timer = System.Timers.Timer;

namespace Talteto.Gui.ViewModels
{
    public class ShellViewModel : BaseViewModel, IDisposable
    {
        private BitmapImage _backgroundImage;
        private string _selectedView;
        private Random _random;
        private Timer _backgroundChangeTimer;
        private bool _showAlbumAsBackgroundImage;
        /// <summary>
        /// Set once a cover has downloaded, and while it is true the timer leaves the background
        /// alone. Disconnects, setting changes and failed downloads clear it.
        /// </summary>
        private bool _songHasAlbumImage = false;
        private string _albumURL;
        /// <summary>
        /// The last cover address and cache path are kept even while covers are turned off, so
        /// switching the setting on later can still show the current song's cover.
        /// </summary>
        private Uri _lastAlbumUri;
        private ISettings _settings;
        private ISettingsPersister _settingsPersister;
        private IAbLog _logger;
        private FloatingNotificationStack _notificationStack;
        /// <summary>
        /// Folder under BackgroundImages that holds the rotating pictures; only "default" and
        /// "pt-br" are ever assigned.
        /// </summary>
        private string _currentLanguagePath;
        /// <summary>
        /// Replaced for each cover download in SetAlbumAsBackground, and every instance gets the
        /// same completion handler.
        /// </summary>
        private WebClient _webClient;
        private string _selectedMenuView;

        public string SelectedMenuView
        {
            get { return _selectedMenuView; }
            set { _selectedMenuView = value; InvokePropertyChanged("SelectedMenuView"); }
        }
       

        public string VersionInfo
        {
            get { return App.GetAppVersion(); }
        }

        public BitmapImage BackgroundImage
        {
            get { return _backgroundImage; }
            set
            {
                _backgroundImage = value;
                InvokePropertyChanged("BackgroundImage");
            }
        }

        public string SelectedView
        {
            get { return _selectedView; }
            set
            {
                _selectedView = value;
                InvokePropertyChanged("SelectedView");
            }
        }

        public ShellViewModel(ISettings settings, ISettingsPersister settingsPersister, IAbLog logger, FloatingNotificationStack notificationStack)
        {
            _settings = settings;
            _settingsPersister = settingsPersister;
            _notificationStack = notificationStack;
            _logger = logger;

            _webClient = new WebClient();
            _webClient.DownloadDataCompleted += DownloadDataCompleted;

            _currentLanguagePath = "default";

            SelectedMenuView = "ShowMenuView";
            if (_settings != null)
                _showAlbumAsBackgroundImage = settings.ShowCurrentAlbumAsBackground;

            // Design-time instances skip the message handlers below and the timer, so no
            // background or update work runs in a designer; _random and the timer stay null there.
            if (!AbCommons.Helper.DebugHelper.IsDesignTime())
            {
                Mediator.Register(MediatorToken.ShowInformationNotification, ShowInformationNotification);
                Mediator.Register(MediatorToken.ManualUpdateAvailable, ShowManualUpdateAvailable);
                Mediator.Register(MediatorToken.UpdateAvailable, ShowUpdateAvailable);
                Mediator.Register(MediatorToken.AlbumUri, AlbumLoaded);
                Mediator.Register(MediatorToken.CheckForUpdate, CheckForUpdate);
                Mediator.Register(MediatorToken.ShowConversionNotification, ShowConversionNotification);
                Mediator.Register(MediatorToken.ProgressConversionNotification, ProgressConversionNotification);
                Mediator.Register(MediatorToken.HideConversionNotification, HideConversionNotification);

                _random = new Random(DateTime.Now.Millisecond);
                // 120000 ms, so the rotating picture changes every two minutes while no cover is
                // shown.
                _backgroundChangeTimer = new Timer(120000);
                _backgroundChangeTimer.Enabled = true;
                _backgroundChangeTimer.Elapsed += _backgroundChangeTimer_Elapsed;
                // Called directly so a picture shows at once instead of after the first two-minute
                // tick.
                _backgroundChangeTimer_Elapsed(this, null);
            }

            // Registered even at design time, unlike the handlers above.
            Mediator.Register(MediatorToken.Disconnected, this.DisconnectedShellView);
            Mediator.Register(MediatorToken.SettingsChanged, this.ShellViewModelSettingsChanged);
        }

        private void HideConversionNotification(object obj)
        {
            // Only clears the permanent flag of the notification with the item's Id, turning the
            // one added by ShowConversionNotification back into an ordinary notification.
            SongConversionItem songConversionItem = obj as SongConversionItem;

            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                _notificationStack?.MakeNotPermanent(songConversionItem.Id);
            }));
        }

        private void ProgressConversionNotification(object obj)
        {
            SongConversionProgressArgs args = obj as SongConversionProgressArgs;

            if (args == null)
            {
                _logger?.Error("Progress Conversion Notification arguments were null.");
                return;
            }

            // The notification is found by the same Id that ShowConversionNotification gave it;
            // Maximum and Value are passed on unchanged.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                _notificationStack?.UpdateNotificationProgress(args.Id, args.Maximum, args.Value);
            }));
        }

        private void ShowConversionNotification(object obj)
        {
            SongConversionItem songConversionItem = obj as SongConversionItem;

            if (songConversionItem.Song == null)
            {
                _logger?.Error("Song for conversion was null");
                return;
            }

            // Permanent and without a close button, so the entry stays until
            // HideConversionNotification clears the flag for the same Id.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                _notificationStack?.AddNotification(new Notification(songConversionItem.Id)
                {
                    CloseButtonVisibility = Visibility.Collapsed,
                    IsPermanent = true,
                    Content = new ConverterProgressNotification(songConversionItem.Song.ToString()),
                    Title = Application.Current.FindResource("Talteto.Gui.ShellView.Conversion.Converting") as string
                });
            }));
        }

        public void LanguageChanged(LanguageMeta newLanguage)
        {
            try
            {
                // Only Brazilian Portuguese has its own picture folder. Every other tag, and any
                // exception while reading the culture such as a null CultureInfo, falls back to
                // default.
                if (newLanguage.CultureInfo.IetfLanguageTag.ToLowerInvariant() == "pt-br")
                {
                    _currentLanguagePath = "pt-br";
                }
                else
                {
                    _currentLanguagePath = "default";
                }
            }
            catch
            {
                _currentLanguagePath = "default";
            }

            // Shows a picture from the new folder at once, unless a cover is being shown.
            _backgroundChangeTimer_Elapsed(null, null);
        }

        private void CheckForUpdate(object obj)
        {
            SearchForUpdateAsync();
        }

        private void DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            // A failed download drops back to the rotating pictures.
            if (e.Error != null)
            {
                _logger?.Error("Error while downloading background image.", e.Error);
                _songHasAlbumImage = false;
                _backgroundChangeTimer_Elapsed(null, null);
                return;
            }

            // Cancellation only comes from SetAlbumAsBackground, when a newer request or a switch
            // back to pictures replaces this download, so nothing changes here.
            if (e.Cancelled)
            {
                _logger?.Info("Download got cancelled");
                return;
            }

            _songHasAlbumImage = true;

            // The blur runs on a worker task to keep the UI thread free; only the final
            // BitmapImage is built on the dispatcher.
            Task.Factory.StartNew(() => {
                byte[] newImage;
                using (var readStream = new MemoryStream(e.Result))
                using (var writeStream = new MemoryStream())
                using (var imageFactory = new ImageProcessor.ImageFactory(false))
                {
                    // The cover is resized to 96 by 96, pixelated in blocks of 8, blurred five
                    // times and scaled up to 512 by 512, so the background becomes a soft wash of
                    // the cover's colours rather than a readable picture.
                    imageFactory.Load(readStream)
                         .Resize(new System.Drawing.Size(new System.Drawing.Point(96, 96)))
                         .Pixelate(8)
                         .GaussianBlur(new ImageProcessor.Imaging.GaussianLayer(10, 1.4, 0))
                         .GaussianBlur(new ImageProcessor.Imaging.GaussianLayer(10, 1.2, 1))
                         .GaussianBlur(new ImageProcessor.Imaging.GaussianLayer(10, 1.2, 1))
                         .GaussianBlur(new ImageProcessor.Imaging.GaussianLayer(10, 1.2, 1))
                         .GaussianBlur(new ImageProcessor.Imaging.GaussianLayer(10, 1.2, 1))
                         .Resize(new System.Drawing.Size(new System.Drawing.Point(512, 512)))
                         .Save(writeStream);

                    newImage = writeStream.ToArray();
                }

                Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                    if (newImage != null)
                        this.BackgroundImage = this.ToImage(newImage);
                    else
                        this.BackgroundImage = this.ToImage(e.Result);
                }));
            });
        }

        private void ShowManualUpdateAvailable(object obj)
        {
            try {

                // A missing event payload, a missing url field or a malformed address all end in
                // the catch, and no notification appears.
                AbApiEventData eventData = obj as AbApiEventData;

                JObject jsonData = eventData.Data;

                Uri uri = new Uri((string)jsonData["url"]);

                Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                    _notificationStack?.AddNotification(new Notification(Guid.Empty)
                    {
                        Content = new ManualUpdateNotification(uri),
                        Title = "Update"
                    });
                }));

            } catch (Exception e) {
                Log.Instance?.Error("Couldn't display the update notification.", e);
            }
        }

        private void ShowUpdateAvailable(object obj)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => {

                _notificationStack?.AddNotification(new Notification(Guid.Empty)
                {
                    Content = new UpdateNotification(),
                    Title = "Update"
                });
            }));
        }

        private void ShellViewModelSettingsChanged(object obj)
        {
            // A message that is not a TaltetoSettings leaves _settings null and stops here.
            _settings = obj as TaltetoSettings;
            if (_settings == null) return;

            // Only a change of the album-background option matters; other setting changes do
            // nothing here.
            if (_settings.ShowCurrentAlbumAsBackground != _showAlbumAsBackgroundImage)
            {
                _showAlbumAsBackgroundImage = _settings.ShowCurrentAlbumAsBackground;

                // When the option is turned off, or the tip-screen feature is active, covers are
                // never shown and a rotating picture returns. Otherwise the last loaded cover is
                // fetched again.
                if (!_showAlbumAsBackgroundImage || App.GetAppInformation().Features.TipScreen)
                {
                    _songHasAlbumImage = false;
                    Application.Current.Dispatcher.BeginInvoke(new Action(SetBackgroundImage));
                }
                else
                {
                    SetAlbumAsBackground(_lastAlbumUri, _albumURL);
                }
            }
        }

        private void DisconnectedShellView(object obj)
        {
            // A lost connection ends the current song's cover, so a rotating picture takes over.
            _songHasAlbumImage = false;
            Application.Current.Dispatcher.BeginInvoke(new Action(SetBackgroundImage));
        }

        private void AlbumLoaded(object obj)
        {
            AlbumUriEventArgs args = obj as AlbumUriEventArgs;
            if (args == null)
                return;

            if (args.Error != null)
                return;

            // The cover address must be absolute, or the Uri constructor throws. A fresh random
            // cache path is made for every album.
            _lastAlbumUri = new Uri(args.LargeAlbumImageUri, UriKind.Absolute);
            _albumURL = Path.Combine(_settings.CachePath, PathHelper.GetTaltetoRandomFileName());

            // Same rule as in ShellViewModelSettingsChanged: the address is stored, but nothing is
            // downloaded.
            if (!_showAlbumAsBackgroundImage || App.GetAppInformation().Features.TipScreen)
                return;

            SetAlbumAsBackground(_lastAlbumUri, _albumURL);
            return;
        }

        private void SetAlbumAsBackground(Uri albumUri, string albumUrl)
        {
            // Any running download is cancelled before a new one starts or the rotating pictures
            // return, so its cover cannot replace them.
            _webClient.CancelAsync();
            if (albumUri == null || string.IsNullOrWhiteSpace(albumUrl))
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => this.SetBackgroundImage()));
                _songHasAlbumImage = false;
            }
            else
            {
                // A cancelled client stays busy until its completion has run, so each download gets a new client.
                _webClient = new WebClient();
                _webClient.DownloadDataCompleted += DownloadDataCompleted;
                // DownloadDataAsync takes the second argument as its user token; the cover bytes
                // come back in memory through DownloadDataCompleted.
                _webClient.DownloadDataAsync(albumUri, albumUrl);
            }
        }

        /// <summary>
        /// OnLoad makes the image read all bytes during EndInit, so the memory stream can be
        /// disposed as the method returns.
        /// </summary>
        private BitmapImage ToImage(byte[] array)
        {
            using (var ms = new System.IO.MemoryStream(array))
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = ms;
                image.EndInit();
                return image;
            }
        }

        private void ShowInformationNotification(object obj)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                _notificationStack?.AddNotification(new Notification(Guid.Empty)
                {
                    IsPermanent = false,
                    Content = new GenericTextNotification(obj as string),
                    Title = "Information"
                });
            }));
        }

        /// <summary>
        /// Also called directly with null arguments from the constructor, LanguageChanged and a
        /// failed download. When the timer ticks it runs on a pool thread, hence the dispatcher.
        /// </summary>
        private void _backgroundChangeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!_songHasAlbumImage)
                Application.Current.Dispatcher.BeginInvoke(new Action(() => this.SetBackgroundImage()));
        }

        private void SetBackgroundImage()
        {
            // Next(1, 8) yields 1 to 7, so one of 1.png to 7.png is picked. For example, folder
            // default with 3 gives .../BackgroundImages/default/3.png.
            BackgroundImage = new BitmapImage(new Uri(string.Format("pack://application:,,,/Talteto;component/Resources/BackgroundImages/{0}/{1}.png", _currentLanguagePath, _random.Next(1, 8))));
        }

        public void Init()
        {
            SelectedView = "Home";
            _backgroundChangeTimer.Enabled = true;

            if (_settings == null)
            {
                _logger.Error("Settings was null, Updates not checked");
                return;
            }

            // The check starts about 4000 ms after Init, on a pool thread, so Init itself returns
            // at once.
            if (_settings.AutomaticallyFindUpdates)
            {
                ThreadPool.QueueUserWorkItem(delegate {
                    Thread.Sleep(4000);
                    SearchForUpdateAsync();
                });
            }
        }

        public void SearchForUpdateAsync()
        {
            // Runs the whole API call on a worker task. The request carries the app information,
            // the selected language, every known language with its version and the update install
            // date, and the reply goes to the default event handlers.
            Task.Factory.StartNew(() => {
                AbApiCall call = new AbApiCall(Log.Instance, false);

                NameValueCollection defaultRequestSettings = AbDefault.AbApiDefault.DefaultRequestSettings(App.GetAppInformation(),
                                        LanguageHelper.Instance.SelectedLanguage.LanguageName,
                                        LanguageHelper.Instance.Languages.ToDictionary(languageMeta => languageMeta.LanguageName, languageMeta => languageMeta.Version),
                                         AbDefault.AbApiDefault.RetrieveUpdateInstallDate());

                call.Settings = new TaltetoRequestSettings(defaultRequestSettings, AbRegistration.Model.Api.RegistrationApi.GetUser());
                call.ResponseExecution = new TaltetoResponseExecution(AbDefault.AbApiDefault.GetDefaultAbApiEventHandlers());
                call.Call();
            });
        }

        internal void ShutDown()
        {
        }

        internal void ShowDonationPage()
        {
            // Switches to the donation view and hides the menu.
            SelectedView = "Donation";
            SelectedMenuView = "HideMenuView";
        }

        public void Dispose()
        {
            // Stops the rotating pictures by disposing the timer.
            if (_backgroundChangeTimer != null)
                _backgroundChangeTimer.Dispose();
        }
    }
}
