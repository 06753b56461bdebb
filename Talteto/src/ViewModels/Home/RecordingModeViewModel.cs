/*
 * Drives the recording-mode chooser. A SelectRecordingMode mediator message supplies the audio
 * streaming source and resets the chooser; the user then picks single track, album or playlist.
 * Single track and album go straight to ConnectToService, while playlist first switches to
 * PlaylistSelectionView, where a name is typed and EstablishConnection sends it. ConnectToService
 * broadcasts WaitingForTarget with the stored source, the mode and the optional playlist, so the
 * source should arrive through SelectRecordingMode before a choice is made. In the website
 * version, album and playlist show the feature-limitation screen instead.
 */
using Talteto.Core.Commons.Models;
using Talteto.Patterns.Interfaces;
using System.Windows.Input;
using AbCommons.Commands;
using AbCommons.ViewModels;
using AbLanguage.Interface;
using AbLog.Commons.Interfaces;
using Talteto.Core.Commons.Enums;
using Talteto.Patterns;
using Talteto.Streaming.Commons.Interfaces;
using Talteto.ViewModels.Base;
using System.Windows;

namespace Talteto.ViewModels.Home
{
    public class RecordingModeViewModel : TaltetoViewModel
    {
        #region Private Properties

        private IAudioStreamingSource _audioStreamingSource;
        private bool _canEstablishConnection;
        private string _playlistName;
        /// <summary>
        /// Toggled between HelpTextGrid and EmptyGrid by WhatsThis, and reset to EmptyGrid whenever
        /// a connection is requested.
        /// </summary>
        private string _selectedHelpView;
        /// <summary>
        /// Name of the sub-view to show; this class sets SelectionView and PlaylistSelectionView.
        /// </summary>
        private string _selectedView;
        private bool _playListAsCompilation = false;

        #endregion

        #region Public Properties

        public string SelectedHelpView
        {
            get
            {
                return _selectedHelpView;
            }
            set
            {
                SetProperty(ref _selectedHelpView, value);
            }
        }

        public string SelectedView
        {
            get
            {
                return _selectedView;
            }
            set
            {
                SetProperty(ref _selectedView, value);
            }
        }

        public string PlaylistName
        {
            get
            {
                return _playlistName;
            }
            set
            {
                // CanEstablishConnection is derived from the name, so a name change must also
                // raise its notification. It is raised only when SetProperty reports a change.
                if (SetProperty(ref _playlistName, value)) InvokePropertyChanged(nameof(CanEstablishConnection));
            }
        }

        public bool PlaylistAsCompilation 
        { 
            get { return _playListAsCompilation; } 
            set { SetProperty(ref _playListAsCompilation, value); } 
        }

        public bool CanEstablishConnection
        {
            get
            {
                // Whitespace-only names count as empty: "" and "   " give false, while "Mix" gives
                // true.
                return !string.IsNullOrWhiteSpace(_playlistName);
            }
            set
            {
                SetProperty(ref _canEstablishConnection, value);
            }
        }

        public bool IsWebsiteVersion
        {
            // Read from App on every access. It decides whether album and playlist modes are
            // blocked.
            get => App.IsWebsiteVersion;
        }

        public ICommand PlaylistCommand { get; }
        public ICommand AlbumCommand { get; }
        public ICommand SingleCommand { get; }
        public ICommand EstablishConnectionCommand { get; }
        public ICommand GoBackCommand { get; }
        public ICommand WhatsThisCommand { get; }

        #endregion

        #region Constructor

        public RecordingModeViewModel(IAbLog log, IMediator mediator) : base(log, mediator)
        {
            PlaylistCommand = new RelayCommand(SinglePlaylist);
            AlbumCommand = new RelayCommand(CompleteAlbum);
            SingleCommand = new RelayCommand(SingleTrack);
            WhatsThisCommand = new RelayCommand(WhatsThis);
            GoBackCommand = new RelayCommand(GoBack);
            EstablishConnectionCommand = new RelayCommand(EstablishConnection);
            SelectedView = "SelectionView";
            SelectedHelpView = "EmptyGrid";
            PlaylistName = string.Empty;
            // Registered in the constructor rather than in RegisterCustomListeners, which this
            // class leaves empty.
            Register(Patterns.MediatorToken.SelectRecordingMode, SelectRecordingMode);
        }

        #endregion
        
        #region Commands

        private void WhatsThis(object obj)
        {
            Log?.Info("[CMD] WhatsThis");
            // Any value other than HelpTextGrid, including the initial EmptyGrid, switches to
            // HelpTextGrid.
            SelectedHelpView = SelectedHelpView.Equals("HelpTextGrid") ? "EmptyGrid" : "HelpTextGrid";
        }

        private void SingleTrack(object obj)
        {
            Log?.Info("[CMD] SingleTrack");
            // Single mode uses the parameter defaults: no playlist and RecordingMode.Single.
            ConnectToService();
        }

        private void SinglePlaylist(object obj)
        {
            Log?.Info("[CMD] SinglePlaylist");

            if (IsWebsiteVersion)
            {
                ((App)Application.Current).ShowTipFeatureLimitationScreen();
            }
            else
            {
                SelectedView = "PlaylistSelectionView";
            }
        }

        private void CompleteAlbum(object obj)
        {
            Log?.Info("[CMD] CompleteAlbum");
            if (IsWebsiteVersion)
            {
                ((App)Application.Current).ShowTipFeatureLimitationScreen();
            }
            else
            {
                // Album recording is sent as a playlist literally named <Album>, with false as the
                // second constructor argument.
                ConnectToService(new Playlist("<Album>", false, Log), RecordingMode.Album);
            }
        }

        private void GoBack(object obj)
        {
            Log?.Info("[CMD] GoBack");
            ResetSelectionView();
        }

        private void SelectRecordingMode(object obj)
        {
            // The as-cast leaves the source null when the payload is not an IAudioStreamingSource.
            _audioStreamingSource = obj as IAudioStreamingSource;
            // Returns to SelectionView with an empty name, so every newly selected source starts
            // from the chooser.
            ResetSelectionView();
        }

        private void EstablishConnection(object obj)
        {
            Log?.Info($"[CMD] EstablishConnection; Playlist: '{PlaylistName}'");
            // Rechecks the name here, so a blank name never reaches ConnectToService even if the
            // command runs.
            if (!CanEstablishConnection) return;
            
            var playlist = new Playlist(PlaylistName, PlaylistAsCompilation, Log);
            ConnectToService(playlist, RecordingMode.Playlist);
        }

        #endregion
        
        // #################################################################

        private void ResetSelectionView()
        {
            // Clearing the name also raises CanEstablishConnection through the PlaylistName
            // setter.
            PlaylistName = string.Empty;
            SelectedView = "SelectionView";
        }

        private void ConnectToService(Playlist playlist = null, RecordingMode recordingMode = RecordingMode.Single)
        {
            // Hides any open help text before handing over to the waiting view.
            SelectedHelpView = "EmptyGrid";
            // WaitingForTargetViewModel.NewTarget receives these args and reads
            // AudioStreamingSource from them.
            NotifyColleagues(
                MediatorToken.WaitingForTarget, 
                new WaitingForTargetArgs()
                {
                    AudioStreamingSource = _audioStreamingSource, 
                    RecordingMode = recordingMode, 
                    Playlist = playlist
                });
        }

        public override void RegisterCustomListeners()
        {
            // ignore
        }

        public override void Shutdown()
        {
            // ignore
        }
    }
}
