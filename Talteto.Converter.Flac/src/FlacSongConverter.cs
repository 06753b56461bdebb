/*
 * Adds FLAC output to the converter framework: it reads tags from existing FLAC files into Song
 * objects, builds the ffmpeg arguments that encode a song to FLAC at a chosen compression level,
 * and writes tags and cover art into the result. RefreshSettings loads the stored quality from an
 * XML string and must run before SaveSettings or GetSerializedSettings. Those two copy the current
 * quality back into the same settings object, serialize it, and tag it with the fixed Id.
 */
using LordaNia;
using Mp3Lib;
using Talteto.Converter.Commons.Delegates;
using Talteto.Converter.Commons.Models;
using Talteto.Core.Commons.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using AlbeLix.Helper;

namespace Talteto.Converter.Flac
{
    public class FlacSongConverter : BaseConverter
    {
        #region Member Variables
        /// <summary>
        /// Created on first read of Gui unless a caller has assigned one through the setter.
        /// </summary>
        private UserControl _gui;
        /// <summary>
        /// Only assigned in RefreshSettings, so the save methods need that call to have happened
        /// first.
        /// </summary>
        private FlacSongConverterSettings _flacSongConverterSettings;
        #endregion

        #region Constructors
        public FlacSongConverter(Application application, Language languageHelper)
            : base(application, languageHelper)
        {
            _defaultExtension = ".flac";

            // Formats: http://ffmpeg.org/ffmpeg-all.html#Audio-Options
            SongConversionQualityList = new List<SongConversionQuality>()
            {
                new SongConversionQuality("1", "1"),
                new SongConversionQuality("2", "2"),
                new SongConversionQuality("3", "3"),
                new SongConversionQuality("4", "4"),
                new SongConversionQuality("5", "5"),
                new SongConversionQuality("6", "6"),
                new SongConversionQuality("7", "7")
            };
        }
        #endregion Constructors

        #region Properties (Overrides)
        public override string ConverterName
        {
            get
            {
                return "FLAC";
            }
        }

        public override List<string> FileExtensions
        {
            get
            {
                return new List<string> { "*.flac" };
            }
        }

        /// <summary>
        /// Lazily builds the settings control, passing this converter so the control can work with
        /// it.
        /// </summary>
        public override UserControl Gui
        {
            get
            {
                if (_gui == null)
                {
                    _gui = new FlacSongConverterGui(this);
                }
                return _gui;
            }
            set
            {
                _gui = value;
            }
        }

        public override Guid Id
        {
            get
            {
                // Fixed identity, written as PluginId into every settings event this converter
                // produces.
                return new Guid("19939471-345c-4542-a707-94d893f99194");
            }
        }

        public override int Order
        {
            get
            {
                return 2;
            }
        }
        #endregion Properties (Overrides)

        #region Methods (Overrides)
        public override Song GetSongInstanceFrom(string filePath)
        {
            Song song = new Song();

            // Checked before FlacFile is opened, so a missing path raises FileNotFoundException
            // with the path attached.
            if (!File.Exists(filePath)) { throw new FileNotFoundException("File wasn't found.", filePath); }

            IMusicFile flacFile = new FlacFile(filePath);
            song.FilePath = filePath;
            song.Album = flacFile.Album;
            song.Artist = flacFile.Artist;
            song.Title = flacFile.Title;

            return song;
        }

        public override void RefreshSettings(string settings)
        {
            // With no stored settings, quality starts at index 2, the "3" entry.
            if (string.IsNullOrWhiteSpace(settings))
            {
                _flacSongConverterSettings = new FlacSongConverterSettings();
                CurrentSongConversionQuality = SongConversionQualityList[2];
            }
            else
            {
                _flacSongConverterSettings = SerializationHelper.XmlDeserializeFromString<FlacSongConverterSettings>(settings);

                // A stored quality that the list does not contain falls back to index 4, the "5"
                // entry.
                if (!SongConversionQualityList.Contains(_flacSongConverterSettings.SongConversionQuality))
                {
                    CurrentSongConversionQuality = SongConversionQualityList[4];
                }
                else
                {
                    CurrentSongConversionQuality = _flacSongConverterSettings.SongConversionQuality;
                }
            }
            // Raised in both branches so a bound GUI shows the quality that was chosen.
            InvokePropertyChanged("CurrentSongConversionQuality");
        }

        protected override string CreateFfmpegCommandline(Song song, string conversionTargetFile)
        {
            // Both paths are wrapped in quotes so that spaces in them stay inside one argument.
            StringBuilder sb = new StringBuilder(" -i \"" + song.FilePath + "\" ");

            // For quality "5" this yields: -i "a.mp3" -c:a flac -sample_fmt s16 -compression_level
            // 5 -vn -y -threads 1 "b.flac". The output is forced to 16-bit samples, any video
            // stream is dropped, and an existing target file is overwritten.
            sb.Append(string.Format("-c:a flac -sample_fmt s16 -compression_level {0} -vn -y ", CurrentSongConversionQuality.Value))
                .Append("-threads 1 \"" + conversionTargetFile + "\"");

            return sb.ToString();
        }

        protected override void SaveSettings()
        {
            SaveSettingsEventArgs eventArgs = new SaveSettingsEventArgs();
            eventArgs.PluginId = Id;
            _flacSongConverterSettings.SongConversionQuality = _currentSongConversionQuality;

            // If serialization fails, the error is logged and the event is still raised with
            // Settings left unset.
            try
            {
                eventArgs.Settings = SerializationHelper.XmlSerializeToString(_flacSongConverterSettings);
            }
            catch (Exception ex)
            {
                if (_log != null) { _log.Error("Couldn't serialize settings", ex); }
            }

            this.OnSaveRequestedInternal(eventArgs);
        }

        /// <summary>
        /// Builds the same payload as SaveSettings but returns it instead of raising the save
        /// request.
        /// </summary>
        public override SaveSettingsEventArgs GetSerializedSettings()
        {
            SaveSettingsEventArgs eventArgs = new SaveSettingsEventArgs();
            eventArgs.PluginId = Id;
            _flacSongConverterSettings.SongConversionQuality = _currentSongConversionQuality;

            try
            {
                eventArgs.Settings = SerializationHelper.XmlSerializeToString(_flacSongConverterSettings);
            }
            catch (Exception ex)
            {
                if (_log != null) { _log.Error("Couldn't serialize settings", ex); }
            }
            return eventArgs;
        }


        protected override void TagMusicFile(Song song, Bitmap albumImage)
        {
            // Reopens the converted file at song.FilePath and writes artist, title, album, track
            // number and the album image.
            IMusicFile musicFile = new FlacFile(song.FilePath);
            musicFile.Save(song.Artist, song.Title, song.Album, "", (short)song.TrackNumber, null, albumImage, true, true, false);
        }
        #endregion Methods (Overrides)
    }
}
