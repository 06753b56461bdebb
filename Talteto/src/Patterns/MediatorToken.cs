/*
 * Message keys for the mediator. They cover connection, recording, song, notification, update,
 * settings, browser and shutdown events passed between parts of the application.
 */
namespace Talteto.Patterns
{
    public enum MediatorToken
    {
        RegisterVisualisation,
        /// <summary>
        /// Connection keys cover establishing, being established, waiting for a target, cancelling
        /// that wait, disconnecting and being disconnected.
        /// </summary>
        EstablishConnection,
        Disconnect,
        StartRecording,
        StopRecording,
        ForceStopRecording,
        ConnectionEstablished,
        WaitingForTarget,
        CancelWaitingForTarget,
        SongStarted,
        ApplicationShutdown,
        ShowInformationNotification,
        CurrentSongConverterChanged,
        SettingsChanged,
        AlbumUri,
        SwitchRecordingState,
        RecordingStateChanged,
        UpdateAvailable,
        ManualUpdateAvailable,
        ShowTipScreen,
        RequestApplicationShutdown,
        Disconnected,
        CheckForUpdate,
        ShowTutorialPage,
        SongStopped,
        /// <summary>
        /// Conversion and normalization notifications each come in show, progress and hide keys,
        /// and separate keys exist for persistent information and error notices.
        /// </summary>
        ShowConversionNotification,
        ProgressConversionNotification,
        HideConversionNotification,
        RadioConnectionEstablished,
        ShowModalMessage,
        ConvertSong,
        ConvertSongWithCuesheet,
        IsOnline,
        IsOffline,
        ProgressNormalizationNotification,
        HideNormalizationNotification,
        ShowNormalizationNotification,
        ShowPersistentInformationNotification,
        ShowPersistentErrorNotification,
        CriticalError,
        SettingsViewSelectionChanged,
        SelectRecordingMode,
        RecordingModeSelected,
        SongDataUpdated,
        UpdateShowPluginMessage,
        CurrentBrowserChanged
    }
}
