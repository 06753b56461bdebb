/*
 * Contract for the player view model. It exposes image, song text, background image, recording
 * state, a hint visibility and a disconnect command, takes songs through SetSong and is set up by
 * Init. Events pass the song on recording, stop and disconnect.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Talteto.Core.Commons.Models;
using Talteto.Settings;

namespace Talteto.ViewModels.Interfaces
{
    public interface IPlayerViewModel
    {
        string ImageSource { get; }
        string SongInformation { get; }
        BitmapImage BackgroundImage { get; }
        bool IsRecording { get; }
        Visibility MultiTabHintVisibility { get; }
        ICommand DisconnectCommand { get; }

        event Action<Song> OnRecording;
        event Action<Song> OnStopRecording;
        event Action<Song> OnDisconnect;
        /// <summary>
        /// Passes the whole settings object, the same type TaltetoSettings exposes.
        /// </summary>
        event Action<ITaltetoSettings> OnSettingsChanged;

        ITaltetoSettings TaltetoSettings { get; }

        void SetSong(Song song);
        void Init();
    }
}
