/*
 * Adds MP3 output to the shared converter base: five bitrates from 96 to 320 kbit/s, an ffmpeg
 * command line for the LAME encoder, tag reading and writing through the MP3 file wrapper, and XML
 * storage of the chosen bitrate. Unlike the FLAC and WAV converters, its constructor already
 * creates the settings object and selects 192 kbit/s, so saving works even before RefreshSettings
 * runs. The settings view is built on first access and bound to this converter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using AbCommons.Helper;

using AbDefault;

using AbLanguage;

using AbLog.Commons.Interfaces;

using AbRegistration.Singleton;

using Mp3Lib;

using Talteto.Converter.Commons.Delegates;
using Talteto.Converter.Commons.Interfaces;
using Talteto.Converter.Commons.Models;
using Talteto.Core.Commons.Models;

using ZetaLongPaths;

namespace Talteto.Converter.Mp3
{
#pragma warning disable

    #region using directives

    /// <summary>
    /// Mp3SongConverter
    /// </summary>

    #endregion

    public class Mp3SongConverter : BaseConverter
    {
        #region private variables

        private UserControl _gui = null;
        private Mp3SongConverterSettings _mp3SongConverterSettings;

        #endregion

        #region public properties

        public override Guid Id => new Guid("ee521456-49f5-4eca-a3a7-8272f68f623d");

        /// <summary>
        /// Lowest Order among the converters shown; FLAC is 2 and WAV 3.
        /// </summary>
        public override int Order { get => 1; }

        public override List<string> FileExtensions => new List<string>() { "*.mp3" };

        public override string ConverterName
        {
            get { return "MP3"; }
        }

        public override UserControl Gui
        {
            get
            {
                if (_gui == null)
                    _gui = new Mp3SongConverterGui(this);

                return _gui;
            }
            set => _gui = value;
        }

        #endregion

        #region constructor

        public Mp3SongConverter(Application application, Language languageHelper) : base(application, languageHelper)
        {
            _defaultExtension = ".mp3";
            // The labels are shown to the user; the values go into ffmpeg's -ab option as
            // kilobits.
            SongConversionQualityList = new List<SongConversionQuality>()
            {
                new SongConversionQuality("96kbit", "96"),
                new SongConversionQuality("128kbit", "128"),
                new SongConversionQuality("192kbit", "192"),
                new SongConversionQuality("256kbit", "256"),
                new SongConversionQuality("320kbit", "320")
            };

            _mp3SongConverterSettings = new Mp3SongConverterSettings();
            CurrentSongConversionQuality = SongConversionQualityList[2];

        }

        #endregion
      
        #region plugin

        /// <summary>
        /// Adds nothing to the base initialization; converterPath defaults to an empty string.
        /// </summary>
        public override void Init(IAbLog log, string converterPath = "")
        {
            base.Init(log, converterPath);
        }

        #endregion

        /// <summary>
        /// Throws FileNotFoundException when the file is missing. Only path, album, artist and
        /// title are read, not the track number.
        /// </summary>
        public override Song GetSongInstanceFrom(string filePath)
        {
            if (!ZlpIOHelper.FileExists(filePath))
                throw new FileNotFoundException("File wasn't found.", filePath);

            // read information from file
            IMusicFile musicFile = new Mp3File(filePath);
            Song song = new Song
            {
                FilePath = filePath,
                Album = musicFile.Album,
                Artist = musicFile.Artist,
                Title = musicFile.Title
            };

            return song;
        }

        public override void RefreshSettings(string settings)
        {
            if (string.IsNullOrWhiteSpace(settings))
            {
                _mp3SongConverterSettings = new Mp3SongConverterSettings();
                // Empty settings reset to a fresh settings object and index 2, 192 kbit/s, the
                // same default the constructor picks.
                CurrentSongConversionQuality = SongConversionQualityList[2];
            }
            else
            {
                _mp3SongConverterSettings = SerializationHelper.XmlDeserializeFromString<Mp3SongConverterSettings>(settings);
                CurrentSongConversionQuality = _mp3SongConverterSettings.SongConversionQuality;
            }

            RefreshConversionQuality();
        }

        protected override void SaveSettings()
        {
            SaveSettingsEventArgs args = new SaveSettingsEventArgs
            {
                PluginId = Id
            };

            // The current quality is copied in first, so the XML reflects the latest selection.
            _mp3SongConverterSettings.SongConversionQuality = _currentSongConversionQuality;

            // On a serialization error, only a log entry is written, and the save request still
            // goes out with Settings unset.
            try
            {
                args.Settings = SerializationHelper.XmlSerializeToString(_mp3SongConverterSettings);
            }
            catch (Exception ex)
            {
                _log?.Error("Couldn't serialize settings", ex);
            }

            OnSaveRequestedInternal(args);
        }

        /// <summary>
        /// Builds the same XML as SaveSettings, but returns it instead of raising a save request.
        /// </summary>
        public override SaveSettingsEventArgs GetSerializedSettings()
        {
            SaveSettingsEventArgs args = new SaveSettingsEventArgs
            {
                PluginId = Id
            };

            _mp3SongConverterSettings.SongConversionQuality = _currentSongConversionQuality;

            try
            {
                args.Settings = SerializationHelper.XmlSerializeToString(_mp3SongConverterSettings);
            }
            catch (Exception ex)
            {
                _log?.Error("Couldn't serialize settings", ex);
            }

            return args;
        }

        protected override void TagMusicFile(Song song, Bitmap albumImage)
        {
            IMusicFile musicFile = new Mp3File(song.FilePath);
            // Writes artist, title, album, the track number narrowed to short and the album image
            // into the file at song.FilePath.
            musicFile.Save(song.Artist, song.Title, song.Album, string.Empty, (short)song.TrackNumber,
                null, albumImage, true, true, true);
        }

        protected override string CreateFfmpegCommandline(Song song, string conversionTargetFile)
        {
            StringBuilder cmdLine = new StringBuilder(" -i \"" + song.FilePath + "\" ");
            // With 192 selected, the arguments read ' -i "in.flac" -acodec libmp3lame -ab 192k -ac
            // 2 -ar 44100 -vn -y -threads 1 "out.mp3"', so output is always stereo at 44.1 kHz.
            cmdLine.Append(string.Format("-acodec libmp3lame -ab {0}k -ac 2 -ar 44100 -vn -y ", CurrentSongConversionQuality.Value))
                .Append("-threads 1 \"" + conversionTargetFile + "\"");

            return cmdLine.ToString();
        }
    }

#pragma warning restore
}
