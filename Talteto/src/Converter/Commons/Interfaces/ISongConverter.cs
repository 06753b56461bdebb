/*
 * Contract for a pluggable song converter. It identifies itself by id, order and name, offers a
 * list of qualities and a current one, a naming scheme and its own settings control. It is set up
 * through Init with a log and an optional converter path. Events cover start, progress, finish and
 * failure of a conversion. Settings come in as a string through RefreshSettings and go out through
 * GetSerializedSettings or the save-requested event.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;
using Talteto.Converter.Commons.Delegates;
using Talteto.Converter.Commons.Models;
using Talteto.Converter.Commons.Naming;
using Talteto.Core.Commons.Models;
using AbLog.Commons.Interfaces;

namespace Talteto.Converter.Commons.Interfaces
{
    public interface ISongConverter
    {
        Guid Id { get; }
        int Order { get; }
        NamingScheme CurrentNamingScheme { get; set; }
        List<string> FileExtensions { get; }
        
        List<SongConversionQuality> SongConversionQualityList { get; set; }
        /// <summary>
        /// The chosen quality is held apart from the list of offered qualities.
        /// </summary>
        SongConversionQuality CurrentSongConversionQuality { get; set; }

        UserControl Gui { get; set; }
        string ConverterName { get; }
        bool CanReportProgress { get; }

        event SaveSettingsDelegate OnSaveRequested;
        event SongConversionStartedDelegate OnSongConversionStarted;
        event SongConversionProgressDelegate OnSongConversionProgress;
        event SongConversionFinishedDelegate OnSongConversionFinished;
        event SongConversionFailedDelegate OnSongConversionFailed;

        /// <summary>
        /// converterPath defaults to an empty string, so callers may leave it out.
        /// </summary>
        void Init(IAbLog log, string converterPath = "");
        /// <summary>
        /// Two overloads answer the same question, one for a Song object and one for a raw file
        /// path.
        /// </summary>
        bool CanConvert(Song song);
        bool CanConvert(string filePath);
        /// <summary>
        /// id is a Guid, the same type the failed event reports alongside the song. The task ends
        /// with the conversion and carries the exceptions for a missing song or quality.
        /// </summary>
        Task Convert(Song song, string targetFolder, string temporaryFolder, Guid id, string playlistName);
        Song GetSongInstanceFrom(string filePath);
        void RefreshSettings(string settings);
        SaveSettingsEventArgs GetSerializedSettings();
    }
}
