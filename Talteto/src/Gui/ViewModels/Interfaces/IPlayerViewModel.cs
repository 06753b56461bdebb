/*
 * Declares the contract a player view model offers to its view and its owner: bindable song,
 * image, button and advert properties, two commands, and events raised with a Song or with
 * settings.
 */
namespace Talteto.Gui.ViewModels.Interfaces
{
    using System.Windows.Input;
    using System.Windows.Media.Imaging;

    using Models;

    using Talteto.Core.Commons.Models;
    using Talteto.Gui.Settings;

    public interface IPlayerViewModel
    {
        /// <summary>
        /// Each of the three song events passes the Song it concerns, while OnSettingsChanged
        /// passes an ITaltetoSettings instead.
        /// </summary>
        event System.Action<Song> OnRecording;
        event System.Action<Song> OnStopRecording;
        event System.Action<Song> OnDisconnect;
        event System.Action<ITaltetoSettings> OnSettingsChanged;

        ITaltetoSettings TaltetoSettings { get; }

        void SetSong(Song song);

        void Init();

        string ImageSource { get; set; }

        string RecordButtonText { get; set; }

        void SetRecordButtonText(string text);

        string SongInformation { get; set; }

        BitmapImage BackgroundImage { get; set; }

        bool IsRecording { get; set; }

        string AdvertismentText { get; set; }

        ICommand DisconnectCommand { get; set; }

        ICommand RecordPauseCommand { get; set; }
    }
}
