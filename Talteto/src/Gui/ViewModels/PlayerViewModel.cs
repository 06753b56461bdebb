/*
 * Presents the now-playing state to a WPF view: song text, a recording flag, the record button
 * label and a background image. Handlers for settings and button-text messages are registered in
 * the constructor. Init adds the handlers for song start, album address, recording state and
 * disconnection, so those messages only reach this object after Init has run. An album address
 * starts an asynchronous download, and its completion decodes the bytes into the background image.
 * The error, cancellation and missing-address paths instead queue the packaged logo through the
 * dispatcher.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using AbCommons.Commands;
using AbCommons.ViewModels;
using AbLog.Interfaces;
using Talteto.Core.Commons.Enums;
using Talteto.Core.Commons.IO.Helpers;
using Talteto.Core.Commons.Models;
using Talteto.Gui.Patterns;
using Talteto.Gui.Settings;
using Talteto.Streaming.Commons.Delegates;

namespace Talteto.Gui.ViewModels
{
    public class PlayerViewModel : BaseViewModel
    {
        private string _imageSource;
        private string _songInformation;
        private BitmapImage _backgroundImage;
        /// <summary>
        /// Cache file path picked for the current album download; it is passed only as the
        /// download's user token and is emptied when an album has no usable image.
        /// </summary>
        private string _albumURL;
        private bool _isRecording;
        /// <summary>
        /// Replaced for each album download, and each new client gets its own completion
        /// subscription; the constructor's instance downloads nothing and is only ever cancelled.
        /// </summary>
        private WebClient _webClient;
        private IAbLog _logger;
        private string _recordButtonText;
        /// <summary>
        /// Supplies CachePath for album downloads; replaced whenever a SettingsChanged message
        /// carries an ISettings.
        /// </summary>
        private ISettings _settings;
        private ISettingsPersister _settingsPersister;
        public string ImageSource
        {
            get { return _imageSource; }
            set
            {
                _imageSource = value;
                InvokePropertyChanged("ImageSource");
            }
        }

        public string RecordButtonText
        {
            get { return _recordButtonText; }
            set
            {
                _recordButtonText = value;
                InvokePropertyChanged("RecordButtonText");
            }
        }

        public string SongInformation
        {
            get { return _songInformation; }
            set
            {
                _songInformation = value;
                InvokePropertyChanged("SongInformation");
            }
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

        public bool IsRecording
        {
            get { return _isRecording; }
            set
            {
                _isRecording = value;
                InvokePropertyChanged("IsRecording");
                // Every assignment through this setter broadcasts, including the false written by
                // Init; RecordingState and Disconnected write the field directly to avoid that.
                Mediator.NotifyColleagues(MediatorToken.SwitchRecordingState, value);
            }
        }

        /// <summary>
        /// Shown in place of song details when a Host-type song starts.
        /// </summary>
        public string AdvertismentText { get; set; }

        public ICommand DisconnectCommand { get; set; }

        public ICommand RecordPauseCommand { get; set; }

        /// <summary>
        /// The logger may be null, since every log call uses the null-conditional operator.
        /// </summary>
        public PlayerViewModel(ISettings settings, IAbLog logger)
        {
            DisconnectCommand = new RelayCommand(Disconnect);
            _logger = logger;
            _isRecording = false;
            _settings = settings;

            BackgroundImage = new BitmapImage(new Uri("pack://application:,,,/Talteto;component/Resources/talteto_album_logo.png"));
            _webClient = new WebClient();
            _webClient.DownloadDataCompleted += DownloadDataCompleted;

            Mediator.Register(MediatorToken.SetRecordButtonText, SetRecordButtonText);
            Mediator.Register(MediatorToken.SettingsChanged, SettingsChanged);
        }

        /// <summary>
        /// A payload that isn't an ISettings is ignored, and the previous settings stay in use.
        /// </summary>
        private void SettingsChanged(object obj)
        {
            ISettings settings = obj as ISettings;
            if(settings == null) return;
            
            _settings = settings;
        }

        /// <summary>
        /// Non-string, null or whitespace payloads leave the label as it was.
        /// </summary>
        private void SetRecordButtonText(object obj)
        {
            string recordButtonText = obj as string;
            if (string.IsNullOrWhiteSpace(recordButtonText)) return;

            RecordButtonText = recordButtonText;
        }

        /// <summary>
        /// Error is tested before cancellation, so a download that reports both is logged as an
        /// error. Image changes are queued on the application dispatcher so the bound BitmapImage
        /// is set on the UI thread.
        /// </summary>
        private void DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    BackgroundImage = new BitmapImage(new Uri("pack://application:,,,/Talteto;component/Resources/talteto_album_logo.png"));
                }));
                _logger?.Error("Error while loading Album image", e.Error);
                return;
            }
            if (e.Cancelled)
            {
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    BackgroundImage = new BitmapImage(new Uri("pack://application:,,,/Talteto;component/Resources/talteto_album_logo.png"));
                }));
                _logger?.Info("Image download cancelled.");
                return;
            }
            // Result throws when the download failed or was cancelled, so it is read only after
            // both checks; the background task merely queues the decode on the dispatcher.
            Task.Factory.StartNew(() =>
            {
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    BackgroundImage = ToImage(e.Result);
                }));
            });
        }

        private void Disconnect(object obj)
        {
            Mediator.NotifyColleagues(MediatorToken.Disconnect);
        }

        public void Init()
        {
            BackgroundImage = new BitmapImage(new Uri("pack://application:,,,/Talteto;component/Resources/talteto_album_logo.png"));
            SongInformation = "";
            IsRecording = false;
            Mediator.Register(MediatorToken.SongStarted, NewSong);
            Mediator.Register(MediatorToken.AlbumUri, AlbumLoaded);
            Mediator.Register(MediatorToken.RecordingStateChanged, RecordingState);
            Mediator.Register(MediatorToken.Disconnected, Disconnected);
        }

        /// <summary>
        /// Clears recording through the field plus a manual notification, so no switch request is
        /// broadcast; only the logo goes through the dispatcher.
        /// </summary>
        private void Disconnected(object obj)
        {
            Application.Current.Dispatcher.BeginInvoke((Action)(() => BackgroundImage = new BitmapImage(new Uri("pack://application:,,,/Talteto;component/Resources/talteto_album_logo.png"))));
            _isRecording = false;
            InvokePropertyChanged("IsRecording");
            SongInformation = "";
        }

        private void RecordingState(object obj)
        {
            // The message must carry a boxed bool; unboxing null or any other type throws. The
            // state was changed elsewhere, so it is mirrored without the setter, which would
            // broadcast it back as a switch.
            if (IsRecording == (bool)obj) return;
            _isRecording = (bool)obj;
            InvokePropertyChanged("IsRecording");
        }

        /// <summary>
        /// If a download is still running, its completion takes the cancelled branch and queues the
        /// logo, while a fresh client fetches the new image.
        /// </summary>
        private void AlbumLoaded(object obj)
        {
            _webClient.CancelAsync();
            
            AlbumUriEventArgs e = obj as AlbumUriEventArgs;
            // A payload that isn't AlbumUriEventArgs, a reported error, or a blank small-image
            // address each fall back to the logo.
            if (e == null || e.Error != null || string.IsNullOrWhiteSpace(e.SmallAlbumImageUri))
            {
                _albumURL = "";
                Application.Current.Dispatcher.BeginInvoke((Action) (() =>
                {
                    BackgroundImage = new BitmapImage(new Uri("pack://application:,,,/Talteto;component/Resources/talteto_album_logo.png"));
                }));
            }
            else
            {
                // UriKind.Absolute makes a relative or malformed address throw UriFormatException
                // here, before any download starts.
                Uri uri = new Uri(e.SmallAlbumImageUri, UriKind.Absolute);
                _albumURL = Path.Combine(_settings.CachePath, PathHelper.GetTaltetoRandomFileName());
                // A cancelled client stays busy until its completion has run, so each download gets a new client.
                _webClient = new WebClient();
                _webClient.DownloadDataCompleted += DownloadDataCompleted;
                _webClient.DownloadDataAsync(uri, _albumURL);
            }
        }

        /// <summary>
        /// OnLoad makes EndInit read the whole stream, so the image stays valid after the using
        /// block disposes the MemoryStream, and decoding errors surface at EndInit.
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

        /// <summary>
        /// Ignores payloads that aren't a Song; Host songs show AdvertismentText, and every other
        /// song shows its ToString text.
        /// </summary>
        private void NewSong(object obj)
        {
            Song song = obj as Song;
            if(song == null) return;

            if (song.SongType == SongTypes.Host)
            {
                SongInformation = AdvertismentText;
                return;
            }

            SongInformation = song.ToString();
        }
    }
}
