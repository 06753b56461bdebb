/*
 * Declares read-write user settings covering plugin choice, storage paths, language, naming
 * scheme, and audio and display switches.
 */
using AbCommons.Collections;
using System;

namespace Talteto.Gui.Settings
{
    /// <summary>
    /// Describes access (r/w) to all application settings (configurable by the user).
    /// </summary>
    public interface ISettings
    {
        /// <summary>
        /// A string-to-string map held in the AbCommons SerializableDictionary type rather than a
        /// plain Dictionary.
        /// </summary>
        SerializableDictionary<String, String> ConverterPluginsSettings { get; set; }
        /// <summary>
        /// The current converter and streaming plugins are each chosen by Guid.
        /// </summary>
        Guid CurrentConverterPlugin { get; set; }
        Guid CurrentStreamingPlugin { get; set; }
        String LibraryPath { get; set; }
        String CachePath { get; set; }
        String Language { get; set; }
        Int32 SelectedNamingSchemeId { get; set; }
        Boolean ShowCurrentAlbumAsBackground { get; set; }
        Boolean AutomaticallyFindUpdates { get; set; }
        Boolean UseTaltetoAudioDevice { get; set; }
        Boolean DeactivateWindowsSounds { get; set; }
    }
}
