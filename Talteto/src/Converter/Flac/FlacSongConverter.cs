/*
 * Adds FLAC output to the shared converter base: it offers compression levels 1 to 7, builds the
 * ffmpeg arguments, reads and writes tags through the FLAC file wrapper and stores the chosen
 * level as XML. The settings object is created only in RefreshSettings. That call must therefore
 * run before SaveSettings or GetSerializedSettings, which both copy the current quality into it.
 * The settings view is built on first access with this converter as its data source.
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

using AbRegistration.Singleton;

using Mp3Lib;

using Talteto.Converter.Commons.Delegates;
using Talteto.Converter.Commons.Interfaces;
using Talteto.Converter.Commons.Models;
using Talteto.Core.Commons.Models;

using ZetaLongPaths;

namespace Talteto.Converter.Flac
{

#pragma warning disable

    #region using directives

    /// <summary>
    /// FlacSongConverter
    /// </summary>

    #endregion

    public class FlacSongConverter : BaseConverter
    {
        #region private variables

        private UserControl _gui = null;
        private FlacSongConverterSettings _flacSongConverterSettings;

        #endregion

        #region public properties

        public override string ConverterName
        {
            get { return "FLAC"; }
        }

        /// <summary>
        /// A new list is returned on each read, in the glob form '*.flac', while the constructor
        /// sets the plain '.flac' default extension.
        /// </summary>
        public override List<string> FileExtensions => new List<string>() { "*.flac" };

        /// <summary>
        /// A new Guid is built on each read, but its value is fixed; it is stamped on saved
        /// settings as PluginId.
        /// </summary>
        public override Guid Id => new Guid("19939471-345c-4542-a707-94d893f99194");

        /// <summary>
        /// Among the converters shown, MP3 is 1, FLAC 2 and WAV 3.
        /// </summary>
        public override int Order { get => 2; }

        public override UserControl Gui
        {
            get
            {
                if (_gui == null)
                    _gui = new FlacSongConverterGui(this);

                return _gui;
            }

            set => _gui = value;
        }

        /// <summary>
        /// Throws FileNotFoundException for a missing file. Only path, album, artist and title are
        /// filled; the track number is not read here.
        /// </summary>
        public override Song GetSongInstanceFrom(string filePath)
        {
            if (!ZlpIOHelper.FileExists(filePath))
                throw new FileNotFoundException("File wasn't found.", filePath);

            // read information from file
            IMusicFile musicFile = new FlacFile(filePath);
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
                _flacSongConverterSettings = new FlacSongConverterSettings();
                // With no stored settings, the default is index 2, compression level 3.
                CurrentSongConversionQuality = SongConversionQualityList[2];
            }
            else
            {
                _flacSongConverterSettings = SerializationHelper.XmlDeserializeFromString<FlacSongConverterSettings>(settings);
                // A stored level that Contains does not find falls back to index 4, level 5, not
                // to the empty-settings default. Whether a deserialized value is found depends on
                // how SongConversionQuality compares.
                if (!SongConversionQualityList.Contains(_flacSongConverterSettings.SongConversionQuality))
                    CurrentSongConversionQuality = SongConversionQualityList[4];
                else
                    CurrentSongConversionQuality = _flacSongConverterSettings.SongConversionQuality;
            }

            RefreshConversionQuality();
        }

        #endregion

        #region constructor

        public FlacSongConverter(Application application, Language languageHelper) : base(application, languageHelper)
        {
            _defaultExtension = ".flac";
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

        #endregion

        protected override string CreateFfmpegCommandline(Song song, string conversionTargetFile)
        {
            StringBuilder cmdLine = new StringBuilder(" -i \"" + song.FilePath + "\" ");
            // For level 5 the arguments read ' -i "in.wav" -c:a flac -sample_fmt s16
            // -compression_level 5 -vn -y -threads 1 "out.flac"'. Samples are forced to 16 bit,
            // -vn drops video streams and -y overwrites the target.
            cmdLine.Append(string.Format("-c:a flac -sample_fmt s16 -compression_level {0} -vn -y ", CurrentSongConversionQuality.Value))
                .Append("-threads 1 \"" + conversionTargetFile + "\"");

            return cmdLine.ToString();
        }

        protected override void SaveSettings()
        {
            SaveSettingsEventArgs args = new SaveSettingsEventArgs
            {
                PluginId = Id
            };

            _flacSongConverterSettings.SongConversionQuality = _currentSongConversionQuality;

            // A serialization error is only logged; the save request is still raised, with
            // Settings left unset.
            try
            {
                args.Settings = SerializationHelper.XmlSerializeToString(_flacSongConverterSettings);
            }
            catch (Exception ex)
            {
                _log?.Error("Couldn't serialize settings", ex);
            }

            OnSaveRequestedInternal(args);
        }

        /// <summary>
        /// Performs the same serialization as SaveSettings, but returns the result instead of
        /// raising a save request.
        /// </summary>
        public override SaveSettingsEventArgs GetSerializedSettings()
        {
            SaveSettingsEventArgs args = new SaveSettingsEventArgs
            {
                PluginId = Id
            };

            _flacSongConverterSettings.SongConversionQuality = _currentSongConversionQuality;

            try
            {
                args.Settings = SerializationHelper.XmlSerializeToString(_flacSongConverterSettings);
            }
            catch (Exception ex)
            {
                _log?.Error("Couldn't serialize settings", ex);
            }

            return args;
        }

        protected override void TagMusicFile(Song song, Bitmap albumImage)
        {
            IMusicFile musicFile = new FlacFile(song.FilePath);
            // Writes artist, title, album, the track number narrowed to short and the album image
            // into the file at song.FilePath. The final flag is false here but true in the MP3
            // converter.
            musicFile.Save(song.Artist, song.Title, song.Album, string.Empty, (short)song.TrackNumber, null, albumImage, true, true, false);
        }
    }

#pragma warning restore
}
