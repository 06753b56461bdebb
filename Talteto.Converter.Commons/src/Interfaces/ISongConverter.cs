using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;
using AbLog.Commons.Interfaces;
using Talteto.Converter.Commons.Delegates;
using Talteto.Converter.Commons.Models;
using Talteto.Core.Commons.Models;

namespace Talteto.Converter.Commons.Interfaces
{
    /// <summary>
    /// Interface defining the structure for all song converter plugins.
    /// </summary>
    public interface ISongConverter
    {
        /// <summary>
        /// Unique id of the SongConverter plugin.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Relative sorting position of all SongConverter plugins.
        /// </summary>
        int Order { get; }

        /// <summary>
        /// Naming scheme for converted files.
        /// </summary>
        Naming.NamingScheme CurrentNamingScheme { get; set; }

        /// <summary>
        /// List of supported file extensions for the SongConverter plugin.
        /// </summary>
        List<string> FileExtensions { get; }

        /// <summary>
        /// Quality presets the plug-in offers; CurrentSongConversionQuality is expected to be one
        /// of them.
        /// </summary>
        List<SongConversionQuality> SongConversionQualityList { get; set; }

        /// <summary>
        /// Preset applied to the next Convert call.
        /// </summary>
        SongConversionQuality CurrentSongConversionQuality { get; set; }

        /// <summary>
        /// Graphical user interface to configure the ISongConverter plugin.
        /// </summary>
        UserControl Gui { get; set; }

        /// <summary>
        /// Name of the plugin.
        /// </summary>
        string ConverterName { get; }

        /// <summary>
        /// Indicates if the plugin is capable to report the current progress of the conversion status of the file.
        /// </summary>
        bool CanReportProgress { get; }

        /// <summary>
        /// Event occurs when saving the settings is requested.
        /// </summary>
        event SaveSettingsDelegate OnSaveRequested;

        /// <summary>
        /// Event occurs when a conversion starts.
        /// </summary>
        event SongConversionStartedDelegate OnSongConversionStarted;

        /// <summary>
        /// Event occurs when conversion reports its current progress.
        /// </summary>
        event SongConversionProgressDelegate OnSongConversionProgress;

        /// <summary>
        /// Event occurs when the conversion finished.
        /// </summary>
        event SongConversionFinishedDelegate OnSongConversionFinished;

        /// <summary>
        /// Event occurs when the conversion failed.
        /// </summary>
        event SongConversionFailedDelegate OnSongConversionFailed;

        /// <summary>
        /// Initialization of the SongConverter plugin.
        /// </summary>
        /// <param name="log">IAbLog instance of the main program.</param>
        /// <param name="converterPath">Absolute path to the local directory of the SongConveter plugin.</param>
        void Init(IAbLog log, string converterPath = "");
        
        /// <summary>
        /// Tells whether this plug-in can convert the given song; callers check this before calling
        /// Convert.
        /// </summary>
        bool CanConvert(Song song);
        
        /// <summary>
        /// Same check for a file on disk, typically matched against FileExtensions.
        /// </summary>
        bool CanConvert(string filePath);
        
        /// <summary>
        /// Writes the converted file into targetFolder, using temporaryFolder for intermediate
        /// files; id ties the raised events to this call. The task ends with the conversion and
        /// carries the exceptions for a missing song or quality.
        /// </summary>
        Task Convert(Song song, string targetFolder, string temporaryFolder, Guid id,  string playlistName);

        /// <summary>
        /// Builds a Song from an existing file so it can be handled like a recorded one.
        /// </summary>
        Song GetSongInstanceFrom(string filePath);

        /// <summary>
        /// Applies settings in the serialized form returned by GetSerializedSettings.
        /// </summary>
        void RefreshSettings(string settings);

        /// <summary>
        /// Returns the current settings for storage; the same text must be accepted by
        /// RefreshSettings.
        /// </summary>
        SaveSettingsEventArgs GetSerializedSettings();
    }
}
