/*
 * Holds the main window's state: which main view, menu state and settings sub-view are shown, the
 * background image, and the floating notifications requested through the mediator. The constructor
 * sets the initial views and starts a two-minute timer that picks a random default background. It
 * also shows the first background immediately and starts cleaning *.rectmp files from the cache
 * path on a background task. Init must then be called to show Home and, if settings allow, check
 * for updates about four seconds later. Handlers that touch the notification stack or the
 * background queue their work onto the UI thread through
 * Application.Current.Dispatcher.BeginInvoke, while view-switching handlers set properties
 * directly.
 */
using AbApi.Models;
using AbApi.Models.DataTransferObjects;
using AbDefault;
using AbLanguage;
using Newtonsoft.Json.Linq;
using Talteto.Gui;
using Talteto.Patterns;
using Talteto.Patterns.Interfaces;
using Talteto.Settings;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AbCommons.Helper;
using AbLog.Commons.Interfaces;
using Talteto.Commons;
using Talteto.Commons.Controls;
using Talteto.Commons.Controls.FloatingNotification;
using Talteto.Commons.Controls.FloatingNotification.Model;
using Talteto.Commons.Controls.NotificationPanels;
using Talteto.Converter.Commons.Delegates;
using Talteto.Converter.Commons.Models;
using Talteto.Core.Normalization.Delegates;
using Talteto.Services;
using Talteto.ViewModels.Base;
using Color = System.Windows.Media.Color;
using Action = System.Action;
using Timer = System.Timers.Timer;

namespace Talteto.ViewModels
{
    public class ShellViewModel : TaltetoViewModel, IDisposable
    {
        private readonly Random _random;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why
        /// BackgroundChangeTimer_Elapsed dispatches the image change.
        /// </summary>
        private readonly Timer _backgroundChangeTimer;
        private readonly FloatingNotificationStack _notificationStack;

        private ImageSource _backgroundImage;
        private string _selectedView;
        private ITaltetoSettings _settings;
        private string _selectedMenuView;
        /// <summary>
        /// Boxed int from 1 to 6 chosen by the timer. It is only interpolated into the resource
        /// file name.
        /// </summary>
        private object _currentImageIndex;
        /// <summary>
        /// True between ConnectionEstablished and Disconnected. While true, the solid background is
        /// used instead of the random image.
        /// </summary>
        private bool _isConnected;
        private string _selectedSettingsView;
        private Visibility _subSettingsVisibility;
        private string _criticalErrorMessage;
        
        // #################################################################
        public string SelectedMenuView
        {
            get => _selectedMenuView;
            set => SetProperty(ref _selectedMenuView, value);
        }

        public ImageSource BackgroundImage
        {
            get => _backgroundImage;
            set => SetProperty(ref _backgroundImage, value);
        }

        public string SelectedView
        {
            get => _selectedView;
            set
            {
                // Assigned without a change check, so PropertyChanged is raised on every set, even
                // for the same value.
                _selectedView = value;
                // The comparison ignores case, so "settings" also shows the settings sub-menu.
                // Every other view collapses it.
                if (_selectedView.Equals("Settings", StringComparison.OrdinalIgnoreCase))
                {
                    SubSettingsVisibility = Visibility.Visible;
                }
                else
                {
                    SubSettingsVisibility = Visibility.Collapsed;
                }
                InvokePropertyChanged();
            }
        }

        public string SelectedSettingsView
        {
            get => _selectedSettingsView;
            set
            {
                _selectedSettingsView = value;
                // Broadcasts on every assignment, before raising PropertyChanged. This includes
                // the initial SettingsGeneral set by the constructor.
                NotifyColleagues(MediatorToken.SettingsViewSelectionChanged, _selectedSettingsView);
                InvokePropertyChanged();
            }
        }

        public Visibility SubSettingsVisibility
        {
            get => _subSettingsVisibility;
            set => SetProperty(ref _subSettingsVisibility, value);
        }

        public string CriticalErrorMessage
        {
            get => _criticalErrorMessage;
            set => SetProperty(ref _criticalErrorMessage, value);
        }

        public string Title
        {
            get
            {
                // The application title and the year, separated by a space.
                return $"{AbstractApplication.AppInformation.Title} {AbstractApplication.AppInformation.Year}";
            }
        }

        public ShellViewModel(ITaltetoSettings settings, ISettingsPersister settingsPersister, IAbLog log, IMediator mediator, FloatingNotificationStack notificationStack) 
            : base(log, mediator)
        {
            // In the designer the constructor stops here. Settings, timer, random and notification
            // stack stay unassigned, and no background or cache work starts.
            if (DebugHelper.IsDesignTime()) return;
            _settings = settings;
            _notificationStack = notificationStack;
            SubSettingsVisibility = Visibility.Collapsed;
            SelectedMenuView = "ShowMenuView";
            // Set through the property so the initial sub-view is also announced on the mediator.
            SelectedSettingsView = "SettingsGeneral";
            // Seeded with the current millisecond, a value from 0 to 999.
            _random = new Random(DateTime.Now.Millisecond);
            // 120000 ms is two minutes between background changes.
            _backgroundChangeTimer = new Timer(120000);
            _backgroundChangeTimer.Enabled = true;
            _backgroundChangeTimer.Elapsed += BackgroundChangeTimer_Elapsed;
            // Called directly with null event args so a background appears at once, instead of
            // after the first two-minute tick.
            BackgroundChangeTimer_Elapsed(this, null);
            _isConnected = false;
            // Runs after _settings is assigned, because the cleaning task reads
            // _settings.CachePath.
            StartCacheCleaning(Log);
        }

        // #################################################################
        // Commands

        private void ShowCriticalError(object obj)
        {
            // Switches to the error view and hides the menu. A non-string payload leaves the
            // message null.
            SelectedView = "CriticalError";
            CriticalErrorMessage = obj as string;
            SelectedMenuView = "HideMenuView";
        }

        private void ShowPersistentInformationNotification(object obj)
        {
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                // Checked inside the queued action, so the value used is the one present when the
                // action runs on the UI thread.
                if (_notificationStack == null)
                {
                    return;
                }
                // Uses Guid.Empty as the id, because nothing in this class looks this notification
                // up later. Conversion and normalization notifications are created with item.Id
                // instead.
                _notificationStack.AddNotification(new Notification(Guid.Empty)
                {
                    IsPermanent = true,
                    Content = new GenericTextNotification(obj as string),
                    Title = "Information"
                });
            }));
        }

        private void ShowPersistentErrorNotification(object obj)
        {
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (_notificationStack == null)
                {
                    return;
                }
                _notificationStack.AddNotification(new Notification(Guid.Empty)
                {
                    IsPermanent = true,
                    Content = new GenericTextNotification(obj as string),
                    Title = "Error"
                });
            }));
        }

        private void StartCacheCleaning(IAbLog log)
        {
            var cacheCleaningService = new CacheCleaningService(log);
            // Started without waiting, so construction does not block on cleaning. Only the
            // *.rectmp pattern is passed.
            Task.Factory.StartNew(() => cacheCleaningService.CleanCache(_settings.CachePath, new[] { "*.rectmp" }));
        }

        private void HideNormalizationNotification(object obj)
        {
            var item = obj as SongConversionItem;
            Application.Current.Dispatcher.BeginInvoke((Action) (() =>
            {
                // Looks up the notification by the same item Id that ShowNormalizationNotification
                // used when adding it.
                _notificationStack?.MakeNotPermanent(item.Id);
            }));
        }

        private void ProgressNormalizationNotification(object obj)
        {
            // Payloads of any other type are rejected with an error log before anything is queued.
            var args = obj as SongNormalizationProgressArgs;
            if (args == null)
            {
                Log?.Error("Progress Conversion Notification arguments were null.");
                return;
            }
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                // Maximum and Value set the progress bar. Id ties the update to the notification
                // added with that id.
                _notificationStack?.UpdateNotificationProgress(args.Id, args.Maximum, args.Value);
            }));
        }

        private void ShowNormalizationNotification(object obj)
        {
            var item = obj as SongConversionItem;
            // Requires a SongConversionItem payload with a song; otherwise only an error is
            // logged.
            if (item?.Song == null)
            {
                Log?.Error("Song for conversion was null");
                return;
            }            
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                // Pinned and without a close button, so the user cannot dismiss it while
                // normalization runs. The item Id lets later progress and hide messages reach it.
                _notificationStack?.AddNotification(new Notification(item.Id)
                {
                    CloseButtonVisibility = Visibility.Collapsed,
                    IsPermanent = true,
                    Content = new ConverterProgressNotification(item.Song.ToString()),
                    Title = AbstractApplication.Language.GetTranslation("Talteto.SettingsView.Recording.Normalization")
                });
            }));
        }

        private void ShowModalMessage(object obj)
        {
            // Only switches the view and hides the menu; the payload is not used.
            SelectedView = "ModalMessageBox";
            SelectedMenuView = "HideMenuView";
        }

        private void HideConversionNotification(object obj)
        {
            var item = obj as SongConversionItem;
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                // Same lookup by item Id as the normalization case, here for the notification
                // added by ShowConversionNotification.
                _notificationStack?.MakeNotPermanent(item.Id);
            }));
        }

        private void ProgressConversionNotification(object obj)
        {
            var args = obj as SongConversionProgressArgs;
            if (args == null)
            {
                Log?.Error("Progress Conversion Notification arguments were null.");
                return;
            }
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                _notificationStack?.UpdateNotificationProgress(args.Id, args.Maximum, args.Value);
            }));
        }

        private void ShowConversionNotification(object obj)
        {
            var item = obj as SongConversionItem;
            if (item?.Song == null)
            {
                Log?.Error("Song for conversion was null");
                return;
            }
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                // Same shape as the normalization notification, but with the conversion
                // translation as its title.
                _notificationStack?.AddNotification(new Notification(item.Id)
                {
                    CloseButtonVisibility = Visibility.Collapsed,
                    IsPermanent = true,
                    Content = new ConverterProgressNotification(item.Song.ToString()),
                    Title = AbstractApplication.Language.GetTranslation("Talteto.ShellView.Conversion.Converting")
                });
            }));
        }

        private void ShowUpdateAvailable(object obj)
        {
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                // Pinned update notice; the payload is not used.
                _notificationStack?.AddNotification(new Notification(Guid.Empty)
                {
                    Content = new UpdateNotification(),
                    Title = "Update",
                    IsPermanent = true
                });
            }));
        }

        private void ShowManualUpdateAvailable(object obj)
        {
            try
            {
                AbApiEventData eventData = obj as AbApiEventData;

                // eventData.Data is expected to carry a url field. A wrong payload type, a missing
                // field or a malformed URI throws here and is logged by the catch.
                JObject jsonData = eventData.Data;

                // The Uri is built before queuing, so parse errors are caught in this method
                // rather than on the UI thread.
                Uri uri = new Uri((string)jsonData["url"]);

                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    _notificationStack?.AddNotification(new Notification(Guid.Empty)
                    {
                        Content = new ManualUpdateNotification(uri),
                        Title = "Update"
                    });
                }));
            }
            catch (Exception e)
            {
                Log?.Error("Couldn't display the update notification.", e);
            }
        }

        private void CheckForUpdate(object obj)
        {
            // Starts the check on a background task and returns immediately.
            SearchForUpdateAsync();
        }

        public void SearchForUpdateAsync()
        {
            Task.Factory.StartNew(() =>
            {
                AbApiCall call = new AbApiCall(Log, false);

                // Request settings carry the app information, the selected language name, a map
                // from each language name to its version, and the stored update install date.
                NameValueCollection defaultRequestSettings = AbApiDefault.DefaultRequestSettings(App.GetAppInformation(),
                                        LanguageHelper.Instance.SelectedLanguage.LanguageName,
                                        LanguageHelper.Instance.Languages.ToDictionary(languageMeta => languageMeta.LanguageName, languageMeta => languageMeta.Version),
                                        AbApiDefault.RetrieveUpdateInstallDate());

                // Wraps those defaults together with the registered user. Responses are handled by
                // the default event handlers.
                call.Settings = new TaltetoRequestSettings(defaultRequestSettings, AbRegistration.Model.Api.RegistrationApi.GetUser());
                call.ResponseExecution = new TaltetoResponseExecution(AbApiDefault.GetDefaultAbApiEventHandlers());
                call.Call();
            });
        }

        private void ShellViewModelSettingsChanged(object obj)
        {
            // The as-cast yields null for any object that is not a TaltetoSettings.
            _settings = obj as TaltetoSettings;
        }

        private void DisconnectedShellView(object obj)
        {
            // Cleared before the dispatched redraw so SetBackgroundImage shows the random image
            // again.
            _isConnected = false;
            // Queued on the UI thread. ConnectionEstablished, by contrast, calls
            // SetBackgroundImage on the thread that delivers the message.
            Application.Current.Dispatcher.BeginInvoke((Action)SetBackgroundImage);
        }

        private void ShowInformationNotification(object obj)
        {
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                _notificationStack?.AddNotification(new Notification(Guid.Empty)
                {
                    IsPermanent = false,
                    Content = new GenericTextNotification(obj as string),
                    Title = "Information"
                });
            }));
        }

        private void BackgroundChangeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Next's upper bound is exclusive, so the index is 1 to 6. The timer keeps firing
            // while connected; the new index is simply not shown until disconnect.
            _currentImageIndex = _random.Next(1, 7);
            Application.Current.Dispatcher.BeginInvoke((Action) (() => SetBackgroundImage()));
        }

        private static BitmapSource CreateSolidColorBitmap(int width, int height, Color color)
        {
            PixelFormat pf = PixelFormats.Indexed1;
            // Indexed1 has one bit per pixel, so each row takes width bits rounded up to whole
            // bytes. A width of 1000 gives (1000 + 7) / 8 = 125 bytes.
            int rawStride = (width * pf.BitsPerPixel + 7) / 8;
            // The buffer is all zeros, so every pixel is palette index 0, the single palette
            // color. 852 rows of 125 bytes is 106500 bytes.
            byte[] pixelData = new byte[height * rawStride];
            System.Collections.Generic.List<Color> colors = new()
            {
                color
            };
            BitmapPalette myPalette = new(colors);
            return BitmapSource.Create(width, height,
                                96, 96, pf, myPalette, pixelData,
                                rawStride);
        }

        private void SetBackgroundImage()
        {
            if (_isConnected)
            {
                // Solid RGB 14, 25, 71 at 1000 x 852 pixels while connected.
                this.BackgroundImage = CreateSolidColorBitmap(1000, 852, Color.FromRgb(14, 25, 71));
            }
            else
            {
                try
                {
                    // Pack URI into the application's embedded resources; for example, index 4
                    // selects default/4.png.
                    this.BackgroundImage = new BitmapImage(new Uri($"pack://application:,,,/Talteto;component/Resources/BackgroundImages/default/{_currentImageIndex}.png"));
                }
                catch (Exception ex)
                {
                    Log?.Error("Could not load default backgroundimage, creating empty image instead.", ex);
                    // Black fallback of the same size if the resource cannot be loaded.
                    this.BackgroundImage = CreateSolidColorBitmap(1000, 852, Color.FromRgb(0, 0, 0));
                }
            }
        }

        public void Init()
        {
            SelectedView = "Home";
            _backgroundChangeTimer.Enabled = true;
            // Settings are null if the last SettingsChanged payload was not a TaltetoSettings. In
            // that case the automatic update check is skipped, but Home is still shown.
            if (_settings == null)
            {
                Log?.Error("Settings was null, Updates not checked");
                return;
            }

            if (_settings.IsAutomaticallyFindUpdates)
            {
                // Runs on a pool thread so the 4000 ms wait does not block the caller.
                // SearchForUpdateAsync then starts its own task.
                ThreadPool.QueueUserWorkItem(delegate
                {
                    Thread.Sleep(4000);
                    SearchForUpdateAsync();
                });
            }
        }

        internal void ShutDown()
        {
        }

        private void ShowTipScreen(object obj)
        {
            // Dispatched so the view switch happens on the UI thread. ShowDonationPage can also be
            // called directly.
            Application.Current.Dispatcher.BeginInvoke((Action)ShowDonationPage);
        }

        internal void ShowDonationPage()
        {
            SelectedView = "Donation";
            SelectedMenuView = "HideMenuView";
        }

        public void Dispose()
        {
            _backgroundChangeTimer?.Dispose();
        }

        public override void RegisterCustomListeners()
        {
            Register(MediatorToken.ShowInformationNotification, ShowInformationNotification);
            Register(MediatorToken.ShowPersistentInformationNotification, ShowPersistentInformationNotification);
            Register(MediatorToken.ShowPersistentErrorNotification, ShowPersistentErrorNotification);
            Register(MediatorToken.UpdateAvailable, ShowUpdateAvailable);
            Register(MediatorToken.ManualUpdateAvailable, ShowManualUpdateAvailable);
            Register(MediatorToken.CheckForUpdate, CheckForUpdate);
            Register(MediatorToken.ShowTipScreen, ShowTipScreen);
            Register(MediatorToken.ShowConversionNotification, ShowConversionNotification);
            Register(MediatorToken.ProgressConversionNotification, ProgressConversionNotification);
            Register(MediatorToken.HideConversionNotification, HideConversionNotification);
            Register(MediatorToken.CriticalError, ShowCriticalError);
            Register(MediatorToken.ShowNormalizationNotification, ShowNormalizationNotification);
            Register(MediatorToken.ProgressNormalizationNotification, ProgressNormalizationNotification);
            Register(MediatorToken.HideNormalizationNotification, HideNormalizationNotification);
            Register(MediatorToken.ShowModalMessage, ShowModalMessage);
            Register(MediatorToken.ConnectionEstablished, ConnectionEstablished);
            Register(MediatorToken.Disconnected, DisconnectedShellView);
            Register(MediatorToken.SettingsChanged, ShellViewModelSettingsChanged);
            // This is separate from the base class's own ApplicationShutdown registration, which
            // only calls the empty Shutdown override. Timer teardown happens in this handler.
            Register(MediatorToken.ApplicationShutdown, ApplicationShutdown);
        }

        private void ApplicationShutdown(object obj)
        {
            if (_backgroundChangeTimer != null)
            {
                // Stops the timer and detaches the handler, so no further background changes are
                // queued during shutdown.
                _backgroundChangeTimer.Stop();
                _backgroundChangeTimer.Elapsed -= BackgroundChangeTimer_Elapsed;
            }
        }

        private void ConnectionEstablished(object obj)
        {
            _isConnected = true;
            // Runs synchronously on the caller's thread and sets the solid background immediately.
            SetBackgroundImage();
        }

        public override void Shutdown()
        {
        }
    }
}
