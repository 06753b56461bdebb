/*
 * Runs the recording-mode choice screen. A mediator message supplies the streaming source and
 * resets the screen. Commands either switch between named views or pick single track, album or a
 * named playlist. Each pick is sent as a WaitingForTarget notification with the source, mode and
 * playlist. View state is held as string keys in SelectedView and SelectedHelpView.
 */
using AbCommons.Commands;
using AbLog.Commons.Interfaces;
using Talteto.Core.Commons.Enums;
using Talteto.Gui.Patterns;
using Talteto.Gui.Patterns.Interfaces;
using Talteto.Gui.ViewModels.Base;
using Talteto.Gui.ViewModels.Base.Interfaces;
using Talteto.Streaming.Commons.Interfaces;
using System;
using System.Windows.Input;

using PlayList = Talteto.Core.Commons.Models.Playlist;

namespace Talteto.Gui.ViewModels.Home
{
    public class RecordingModeViewModel : TaltetoViewModel
    {
        private string _selectedView;
        private IAudioStreamingSource _audioStreamingSource;

        private string _selectedHelpView;

        private string _playlistName;
        private bool _canEstablishConnection;

        public string SelectedHelpView
        {
            get => _selectedHelpView;
            set => SetProperty(ref _selectedHelpView, value);
        }

        public string SelectedView
        {
            get => _selectedView;
            set => SetProperty(ref _selectedView, value);
        }

        public string PlaylistName
        {
            get => _playlistName;
            set
            {
                SetProperty(ref _playlistName, value);
                // CanEstablishConnection is computed from the name, so its change is raised here
                // to refresh anything bound to it.
                InvokePropertyChanged(nameof(CanEstablishConnection));
            }
        }

        public bool CanEstablishConnection
        {
            // A name of "   " gives false, and "Road trip" gives true.
            get => !string.IsNullOrWhiteSpace(_playlistName);
            set => SetProperty(ref _canEstablishConnection, value);
        }

        public ICommand PlaylistCommand { get; set; }

        public ICommand AlbumCommand { get; set; }

        public ICommand SingleCommand { get; set; }

        public ICommand EstablishConnectionCommand { get; set; }

        public ICommand GoBackCommand { get; set; }

        public ICommand WhatsThisCommand { get; set; }

        public RecordingModeViewModel(IAbLog log, IMediator mediator) : base(log, mediator)
        {
            PlaylistCommand = new RelayCommand(SinglePlaylist);
            AlbumCommand = new RelayCommand(CompleteAlbum);
            SingleCommand = new RelayCommand(SingleTrack);
            WhatsThisCommand = new RelayCommand(WhatsThis);
            GoBackCommand = new RelayCommand(GoBack);
            EstablishConnectionCommand = new RelayCommand(EstablishConnection);

            // These string keys are the starting state: the selection view with no help shown, the
            // same keys that ResetSelectionView and ConnectToService set.
            SelectedView = "SelectionView";
            SelectedHelpView = "EmptyGrid";

            // Setting the name through the property also raises the change for
            // CanEstablishConnection, which starts out false.
            PlaylistName = string.Empty;

            // Until this message arrives, _audioStreamingSource is null, and any connection made
            // before then sends a null source.
            Register(MediatorToken.SelectRecordingMode, SelectRecordingMode);
        }

        private void WhatsThis(object obj) => SelectedHelpView = "HelpTextGrid";

        private void SingleTrack(object obj)
        {
            // No playlist is given, so the notification carries a null Playlist.
            ConnectToService(recordingMode: RecordingMode.Single);
        }

        private void SinglePlaylist(object obj) => SelectedView = "PlaylistSelectionView";

        private void CompleteAlbum(object obj)
        {
            // Album mode sends a placeholder playlist named "<Album>" rather than a user-typed
            // name.
            PlayList playlist = new PlayList("<Album>");
            ConnectToService(playlist, RecordingMode.Album);
        }

        private void GoBack(object obj) => ResetSelectionView();

        private void SelectRecordingMode(object obj)
        {
            // Using `as` yields null instead of throwing when the payload is not an
            // IAudioStreamingSource.
            _audioStreamingSource = obj as IAudioStreamingSource;
            ResetSelectionView();
        }

        private void EstablishConnection(object obj)
        {
            // The command does nothing while the name is empty or whitespace, so no playlist with
            // a blank name is sent.
            if (string.IsNullOrWhiteSpace(PlaylistName)) return;
            if (!CanEstablishConnection) return;

            PlayList playlist = new PlayList(PlaylistName);
            ConnectToService(playlist, RecordingMode.Playlist);
        }

        private void ResetSelectionView()
        {
            // Clearing the name also makes CanEstablishConnection false again.
            PlaylistName = string.Empty;
            SelectedView = "SelectionView";
        }

        private void ConnectToService(PlayList playlist = null, RecordingMode recordingMode = RecordingMode.Single)
        {
            // The help panel is hidden before the hand-off.
            SelectedHelpView = "EmptyGrid";
            NotifyColleagues(MediatorToken.WaitingForTarget, new WaitingForTargetArgs()
            {
                AudioStreamingSource = _audioStreamingSource,
                RecordingMode = recordingMode,
                Playlist = playlist
            });
        }

        /// <summary>
        /// No listeners are added here; the only subscription is the one made in the constructor.
        /// </summary>
        public override void RegisterCustomListeners()
        {

        }

        public override void Shutdown()
        {

        }
    }
}
