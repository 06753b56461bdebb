/*
 * Application settings contract extending the shared settings interface. It holds converter plugin
 * settings keyed by string, the current converter, streaming plugin and browser ids, library and
 * cache paths, naming scheme, display and update toggles, storage version and reset flag, and
 * silence handling.
 */
using System;
using System.Security.Permissions;
using AbCommons.Collections;

namespace Talteto.Settings
{
    public interface ITaltetoSettings : AbCommons.Interfaces.ISettings
    {
        SerializableDictionary<string, string> ConverterPluginsSettings { get; set; }
        Guid CurrentConverterPlugin { get; set; }
        Guid CurrentStreamingPlugin { get; set; }
        string LibraryPath { get; set; }
        string CachePath { get; set; }
        int SelectedNamingSchemeId { get; set; }
        bool ShowCurrentAlbumAsBackground { get; set; }
        bool IsAutomaticallyFindUpdates { get; set; }
        bool DeactivateWindowsSounds { get; set; }
        bool NomalizeAfterRecording { get; set; }
        bool ShowAnimation { get; set; }
        double CurrentStorageEngineVersion { get; set; }
        bool ResetStorage { get; set; }
        /// <summary>
        /// Pairs with CancelWhenSilent below, and the recorder contract exposes the same two
        /// settings.
        /// </summary>
        int TimeoutForSilence { get; set; }
        bool CancelWhenSilent { get; set; }
        bool HidePluginMessage { get; set; }
        bool ShowPluginMessage { get; set; }
        Guid CurrentBrowserId { get; set; }
        bool AlbumFolderCreation { get; set; }
    }
}
