/*
 * Holds the string keys used with Mediator's Register and NotifyColleagues, so senders and
 * receivers agree on a token by its text.
 */
namespace Talteto.Gui.Patterns
{
    public class MediatorToken
    {
        /// <summary>
        /// Mediator compares keys by string value, so any code passing the same literal reaches the
        /// same callbacks. Every value here is distinct, so no two fields share subscribers. These
        /// are writable static fields, so a change at run time affects only later calls, and
        /// callbacks already registered stay under the old key.
        /// </summary>
        public static string RegisterVisualisation = "RegisterVisualisation";
        public static string EstablishConnection = "EstablishConnection";
        public static string Disconnect = "Disconnect";
        public static string StartRecording = "StartRecording";
        public static string StopRecording = "StopRecording";
        public static string ConnectionEstablished = "ConnectionEstablished";
        public static string WaitingForTarget = "WaitingForTarget";
        public static string CancelWaitingForTarget = "CancelWaitingForTarget";
        /// <summary>
        /// The value differs from the field name: a notification sent with the literal "NewSong"
        /// reaches SongStarted subscribers.
        /// </summary>
        public static string SongStarted = "NewSong";
        public static string ApplicationShutdown = "ApplicationShutdown";
        public static string ShowInformationNotification = "ShowInformationNotification";
        public static string CurrentSongConverterChanged = "CurrentSongConverterChanged";
        public static string SettingsChanged = "SettingsChanged";
        /// <summary>
        /// Likewise, AlbumUri carries the value "AlbumLoaded", not its own name.
        /// </summary>
        public static string AlbumUri = "AlbumLoaded";
        public static string SwitchRecordingState = "SwitchRecordingState";
        public static string RecordingStateChanged = "RecordingStateChanged";
        public static string UpdateAvailable = "UpdateAvailable";
        public static string ManualUpdateAvailable = "ManualUpdateAvailable";
        public static string SetRecordButtonText = "SetRecordButtonText";
        public static string ShowTipScreen = "ShowTipScreen";
        public static string RequestApplicationShutdown = "RequestApplicationShutdown";
        public static string Disconnected = "Disconnected";
        public static string CheckForUpdate = "CheckForUpdate";
        public static string ShowTutorialPage = "ShowTutorialPage";
        public static string SongStopped = "SongStopped";
        public static string ShowConversionNotification = "ShowConversionNotification";
        public static string ProgressConversionNotification = "ProgressConversionNotification";
        public static string HideConversionNotification = "HideConversionNotification";
    }
}
