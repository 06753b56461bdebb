/*
 * Supplies a static preview of the player screen for the tutorial, choosing between two sample
 * tracks based on the source passed in. The constructor sets the record button text from
 * application resources, the song line and the background image. It also subscribes to
 * LanguageHelper's LanguageChanged event, so that only the button text is read again when the
 * language switches.
 */
using AbCommons.Core;
using AbCommons.ViewModels;
using AbLanguage;
using AbLanguage.Model;
using Talteto.Core.Commons.Models;
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Talteto.Gui.ViewModels.Tutorial.Pages
{
    class TutorialPlayerViewModel : BaseViewModel
    {
        #region fields
        private string _imageSource;

        private string _songInformation;
        private string _selectedSource;
        private string _albumURL;
        private bool _isRecording;
        private string _recordButtonText;
        private BitmapImage _backgroundImage;
        #endregion

        #region properties

        public BitmapImage BackgroundImage
        {
            get { return _backgroundImage; }
            set
            {
                _backgroundImage = value;
                InvokePropertyChanged();
            }
        }
        public string ImageSource
        {
            get { return _imageSource; }
            set
            {
                _imageSource = value;
                InvokePropertyChanged();
            }
        }
        
        public string RecordButtonText
        {
            get { return _recordButtonText; }
            set
            {
                _recordButtonText = value;
                InvokePropertyChanged();
            }
        }

        public string SongInformation
        {
            get { return _songInformation; }
            set
            {
                _songInformation = value;
                InvokePropertyChanged();
            }
        }

        #endregion

        /// <summary>
        /// selectedSource must not be null, because ToLowerInvariant is called on it. The
        /// comparison with "stereomix" ignores case, so "Stereomix" and "STEREOMIX" both take the
        /// first branch.
        /// </summary>
        public TutorialPlayerViewModel(string selectedSource)
        {
            // Sample entry for the recording-from-output case. Its title is the local date and
            // time at construction, formatted by the current culture, and it does not change
            // afterwards.
            var consoleSong = new Song()
            {
                Title = DateTime.Now.ToString(),
                Artist = "Stereomix",
                Album = "Talteto"
            };

            var sampleSong = new Song()
            {
                Title = "Dear Rebecca",
                Artist = "Josh Woodward",
                Album = ""
            };

            // Subscribed before the text is set, so any language change after construction
            // refreshes RecordButtonText through LanguageChanged.
            LanguageHelper.Instance.LanguageChanged += LanguageChanged;
            _selectedSource = selectedSource;
            if(_selectedSource.ToLowerInvariant().Equals("stereomix"))
            {
                // FindResource throws if the key is absent from the application resources. The as
                // cast yields null if the resource exists but is not a string.
                RecordButtonText = System.Windows.Application.Current.FindResource("Talteto.Gui.PlayerView.StartRecord") as string;
                SongInformation = consoleSong.ToString();
                // Pack URI; the image must be compiled as a resource into the Talteto assembly.
                BackgroundImage = new BitmapImage(new Uri("pack://application:,,,/Talteto;component/Resources/talteto_album_logo.png"));
            }
            else
            {
                RecordButtonText = System.Windows.Application.Current.FindResource("Talteto.Gui.PlayerView.Record") as string;
                SongInformation = sampleSong.ToString();
                BackgroundImage = new BitmapImage(new Uri("pack://application:,,,/Talteto;component/Resources/Images/dearrebecca_joshwoodward.jpg"));
            }
        }

        /// <summary>
        /// Re-reads the button label using the same branch as the constructor, so the text follows
        /// whatever resources are loaded when the event fires. The song text and the background
        /// image are not touched.
        /// </summary>
        private void LanguageChanged(LanguageMeta newLanguage)
        {
            if (_selectedSource.ToLowerInvariant().Equals("stereomix"))
            {
                RecordButtonText = System.Windows.Application.Current.FindResource("Talteto.Gui.PlayerView.StartRecord") as string;
            }
            else
            {
                RecordButtonText = System.Windows.Application.Current.FindResource("Talteto.Gui.PlayerView.Record") as string;
            }
        }
    }
}
