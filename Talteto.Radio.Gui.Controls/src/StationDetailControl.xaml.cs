/*
 * A form control for entering a new radio station, with validation and a logo preview. Setting
 * StationName or StationUri validates the value into a per-property error dictionary, which
 * INotifyDataErrorInfo exposes to bindings and from which CanSave is derived. Save turns valid
 * input into a Station, hands it to OnStationSaveRequested subscribers, then clears the form. When
 * CustomLogoUri changes, pack URIs are loaded directly; other URIs are downloaded with a
 * WebClient, decoded on a background task and published through LogoBitmap.
 */
using AbCommons.Commands;
using Talteto.Core.Commons.IO.Helpers;
using Talteto.Radio.Commons.Models;
using Talteto.Ffmpeg.ffprobe;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;


namespace Talteto.Radio.Gui.Controls
{
    /// <summary>
    /// Interaction logic for StationDetailControl.xaml
    /// </summary>
    public partial class StationDetailControl : UserControl, INotifyPropertyChanged, INotifyDataErrorInfo
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Starts with an empty handler, so Save can call Invoke without a null check.
        /// </summary>
        public event Action<Station> OnStationSaveRequested = (d) => { };

        private string _stationName;
        public string StationName
        {
            get { return _stationName; }
            set
            {
                _stationName = value;
                ValidateStationName(value);
                OnPropertyChanged("StationName");

            }
        }

        private string _stationUri;
        public string StationUri
        {
            get { return _stationUri; }
            set
            {
                _stationUri = value;
                ValidateStationUri(value);
                OnPropertyChanged("StationUri");
            }
        }

        /// <summary>
        /// Maps a property name to its current error messages. Each validator reuses its own list
        /// instance, so an empty list means that property is currently valid.
        /// </summary>
        private Dictionary<string, List<string>> _propErrors = new Dictionary<string, List<string>>();

        private WebClient _webClient;


        private int _noOfErrorsOnScreen;

        /// <summary>
        /// Derived from HasErrors. The validators raise its change notification after every run, so
        /// bound buttons re-query it.
        /// </summary>
        public bool CanSave
        {
            get
            {
                return !HasErrors;
            }
        }

        public ICommand SelectImageCommand { get; set; }
        public ICommand SaveCommand { get; set; }

        public Genre CustomGenre
        {
            get { return (Genre)GetValue(CustomGenreProperty); }
            set { SetValue(CustomGenreProperty, value); }
        }


        public Uri CustomLogoUri
        {
            get { return (Uri)GetValue(CustomLogoUriProperty); }

            set
            {
                SetValue(CustomLogoUriProperty, value);
            }
        }

        public static readonly DependencyProperty CustomGenreProperty =
          DependencyProperty.Register("CustomGenre", typeof(Genre), typeof(StationDetailControl));

        public static readonly DependencyProperty CustomLogoUriProperty =
      DependencyProperty.Register("CustomLogoUri", typeof(Uri), typeof(StationDetailControl), new PropertyMetadata(null, CustomLogoUriChangedCallback));

        /// <summary>
        /// A null new value returns early, so clearing the URI leaves the previous LogoBitmap in
        /// place.
        /// </summary>
        private static void CustomLogoUriChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as StationDetailControl;
            if (control == null)
            {
                return;
            }

            if (e.NewValue == null)
            {
                return;
            }
            control.FetchLogoBitmap(e.NewValue as Uri);
        }

        private void FetchLogoBitmap(Uri logo)
        {
            if (logo == null)
            {
                return;
            }
            // Pack URIs point at application resources, so they are loaded synchronously without a
            // download.
            if (logo.Scheme == "pack")
            {
                LogoBitmap = new BitmapImage(logo);
               
                return;
            }

            // Cancelling first makes an earlier download finish as Cancelled, so its image cannot
            // overwrite the newer logo. A WebClient takes no new request while that one is still
            // finishing, so the new download gets its own client.
            _webClient.CancelAsync();
            _webClient = new WebClient();
            _webClient.DownloadDataCompleted += DownloadDataCompleted;
            var tempFilePath = Path.Combine(Path.GetTempPath(), PathHelper.GetTaltetoRandomFileName());
            _webClient.DownloadDataAsync(logo, tempFilePath);
       
           
        }

        /// <summary>
        /// Failed and cancelled downloads are ignored, so LogoBitmap keeps its previous image.
        /// </summary>
        private void DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                return;
            }
            if (e.Cancelled)
            {
                return;
            }
            // Decoding runs on a thread pool task. If ToImage fails, the continuation assigns null
            // and the preview is cleared.
            Task.Run(() =>
            {

                return ToImage(e.Result);
            }).ContinueWith((result) => { return LogoBitmap = result.Result; });
        }

        private BitmapImage ToImage(byte[] array)
        {
            try
            {
                // For an empty array, MemoryStream would succeed but BitmapImage.EndInit would
                // throw on an empty stream.
                if (array.Length == 0)
                {
                    return null;
                    // We are returning this here because passing a null value into the MemoryStream OOTB ctor causes exceptions.
                }

                using (var ms = new MemoryStream(array))
                {
                    var image = new BitmapImage();
                    image.BeginInit(); 
                    // OnLoad reads the whole stream during EndInit, so the image stays usable
                    // after the using block disposes ms.
                    image.CacheOption = BitmapCacheOption.OnLoad; 
                    image.StreamSource = ms;
                    image.EndInit();

                    image.Freeze(); // So that this data can be transfered to other threads.

                    return image;
                }
            }
            catch (Exception)
            {
                // Any decoding failure, such as bytes that are not an image, yields null instead
                // of an exception.
                return null;
            }
        }

        private BitmapImage _logoBitmap;
        public BitmapImage LogoBitmap
        {
            get { return _logoBitmap; }
            set { _logoBitmap = value; OnPropertyChanged("LogoBitmap"); }
        }

        public bool HasErrors
        {
            get
            {
                try
                {
                    // True as soon as any property has at least one message. Right after
                    // construction both lists hold one message each, so this is true and CanSave
                    // is false.
                    if (_propErrors.Values.FirstOrDefault(r => r.Count > 0) != null)
                    {
                        return true;
                    }
                    return false;
                }
                catch  { }
                // If enumerating the dictionary throws, the control reports errors and blocks
                // saving.
                return true;
            }
        }

        private void ValidateStationName(string value)
        {
            List<string> errorsList;

            if (!_propErrors.TryGetValue("StationName", out errorsList))
            {
                errorsList = new List<string>();
            }
            else
            {
                // The list is cleared in place, so a list returned earlier by GetErrors changes
                // along with it.
                errorsList.Clear();
            }


            // Reads the property, not the parameter; the setter has already stored value in the
            // field, so both are the same.
            if (string.IsNullOrWhiteSpace(StationName))
            {
                errorsList.Add(Application.Current.FindResource("Talteto.Radio.Gui.Errors.NoName") as string);
            }
            _propErrors["StationName"] = errorsList;

            if (errorsList.Count > 0)
            {
                OnPropertyErrorsChanged("StationName");
            }

            OnPropertyChanged("CanSave");

        }

        private void ValidateStationUri(string value)
        {

            List<string> errorsList;

            if (!_propErrors.TryGetValue("StationUri", out errorsList))
            {
                errorsList = new List<string>();
            }
            else
            {
                errorsList.Clear();
            }



            // Null, empty or relative strings fail here. For example, "radio" gets only the
            // InvalidUri message, and FFProbe is never called for it.
            if (!Uri.IsWellFormedUriString(value, UriKind.Absolute))

            {
                errorsList.Add(Application.Current.FindResource("Talteto.Radio.Gui.Errors.InvalidUri") as string);
            }
            else
            {
                if (!FFProbe.IsUrlValidStreamingTarget(value))
                {
                    errorsList.Add(Application.Current.FindResource("Talteto.Radio.Gui.Errors.InvalidStationUri") as string);
                }
            }



            _propErrors["StationUri"] = errorsList;

            if (errorsList.Count > 0)
            {
                OnPropertyErrorsChanged("StationUri");
            }

            OnPropertyChanged("CanSave");

        }

        public StationDetailControl()
        {
            // The client must exist before any logo URI arrives, because FetchLogoBitmap cancels
            // the current client without a null check.
            _webClient = new WebClient();
            _webClient.DownloadDataCompleted += DownloadDataCompleted;
            SelectImageCommand = new RelayCommand(SelectImage);
            SaveCommand = new RelayCommand(Save);
            // InitializeComponent must run first so that Content exists. Only the content's
            // DataContext is set to this control, so the control's own DataContext is still
            // inherited from its parent.
            InitializeComponent();
            (this.Content as FrameworkElement).DataContext = this;
            // Runs both validators on the initial null values, so the form opens with errors and
            // Save disabled.
            ValidateStationName(_stationName);
            ValidateStationUri(_stationUri);

        }

        private void Save(object obj)
        {
            // Blank fields are rejected before HasErrors is consulted.
            if (string.IsNullOrWhiteSpace(StationName) || string.IsNullOrWhiteSpace(StationUri))
            {
                return;
            }

            if (HasErrors)
            {
                return;
            }
            // new Uri cannot fail here, because a stored URI without errors passed the absolute
            // well-formed check.
            var station = new Station
            {
                Id = Guid.NewGuid(),
                Name = _stationName,
                Streams = new List<Uri> { new Uri(_stationUri) },
                Genre = CustomGenre,
                Logo = CustomLogoUri
            };

            OnStationSaveRequested.Invoke(station);

            // Clearing happens after the event, since the Station already holds the values. Each
            // setter re-validates, so the emptied form shows errors and CanSave turns false again.
            StationName = string.Empty;
            StationUri = string.Empty;
        }

        private void SelectImage(object obj)
        {

        }

        protected void OnPropertyChanged(string propertyName)
        {

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Called by the validators only when the new list is non-empty.
        /// </summary>
        private void OnPropertyErrorsChanged(string propertyName)
        {
            if (ErrorsChanged != null)
            {
                this.ErrorsChanged.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }

        public IEnumerable GetErrors(string propertyName)
        {

            List<string> errorsForName = new List<string>();
            if (propertyName != null)
            {
                // When the name is unknown, TryGetValue overwrites the new list with null, so
                // unknown names return null, just as a null name does.
                _propErrors.TryGetValue(propertyName, out errorsForName);

                return errorsForName;
            }

            return null;
        }
    }
}
