/*
 * Encodes songs to AAC in .m4a files through ffmpeg and tags the results, plugged into the shared
 * conversion flow of BaseConverter. BaseConverter.Convert calls CreateFfmpegCommandline for the
 * encoder arguments and later calls TagMusicFile on the converted file. The chosen bitrate
 * round-trips as XML through AacSongConverterSettings: RefreshSettings reads it, while
 * SaveSettings and GetSerializedSettings write it.
 */
using AbCommons.Helper;
using AbLanguage;
using AbLog.Commons.Interfaces;
using Mp3Lib;
using Talteto.Converter.Commons.Delegates;
using Talteto.Converter.Commons.Interfaces;
using Talteto.Converter.Commons.Models;
using Talteto.Core.Commons.Helper;
using Talteto.Core.Commons.IO.Helpers;
using Talteto.Core.Commons.Models;
using Talteto.Ffmpeg.ffmpeg3;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using ZetaLongPaths;

namespace Talteto.Converter.Aac
{
    public class AacSongConverter : BaseConverter
    {
        private UserControl _gui;
        private AacSongConverterSettings _aacSongConverterSettings;
        #region ISongConverter implementation

        public override string ConverterName { get => "AAC"; }
        public override List<string> FileExtensions { get => new List<string>() { "*.m4a" }; }
        /// <summary>
        /// A new Guid is built on each get, but from a fixed string, so BaseConverter.Equals and
        /// the saved PluginId see a stable value.
        /// </summary>
        public override Guid Id { get => new Guid("C72558B8-38C2-4C04-AC33-D5E11458E45B"); }
        public override int Order { get => 3; }

        /// <summary>
        /// Don't call gui before you don't call constructor.
        /// </summary>
        public override UserControl Gui
        {
            get
            {
                // Created on first access with this converter as its DataContext, so the view
                // binds to the quality list and current quality.
                if (_gui == null) _gui = new AacSongConverterGui(this);
                return _gui;
            }
            set
            {
                _gui = value;
            }
        }
        #endregion


        #region Constructors

        public AacSongConverter(Application application, Language languageHelper) : base(application, languageHelper)
        {
            _defaultExtension = ".m4a";
            // Value is the number placed before "k" in the ffmpeg -b:a argument, so "192" becomes
            // 192k.
            SongConversionQualityList = new List<SongConversionQuality>()
            {
                new SongConversionQuality("96kbit", "96"),
                new SongConversionQuality("128kbit", "128"),
                new SongConversionQuality("192kbit", "192"),
                new SongConversionQuality("256kbit", "256"),
                new SongConversionQuality("320kbit", "320")
            };
            // Must come before the next line: the CurrentSongConversionQuality setter calls
            // SaveSettings, which writes into this object, and a null here would be swallowed by
            // the setter's catch.
            _aacSongConverterSettings = new AacSongConverterSettings();
            CurrentSongConversionQuality = SongConversionQualityList[2];
        }

        #endregion

        public override Song GetSongInstanceFrom(string filePath)
        {
            if (!ZlpIOHelper.FileExists(filePath)) throw new FileNotFoundException("File wasn't found.", filePath);

            IMusicFile currentFile = new AacFile(filePath);
            Song song = new Song()
            {
                FilePath = filePath,
                Album = currentFile.Album,
                Artist = currentFile.Artist,
                Title = currentFile.Title
            };
            return song;
        }

        public override void RefreshSettings(string settings)
        {
            // Empty or blank input resets to a fresh settings object and index 2, the 192kbit
            // entry.
            if (string.IsNullOrWhiteSpace(settings))
            {
                _aacSongConverterSettings = new AacSongConverterSettings();
                CurrentSongConversionQuality = SongConversionQualityList[2];
            }
            else
            {
                _aacSongConverterSettings = SerializationHelper.XmlDeserializeFromString<AacSongConverterSettings>(settings);
                        
                // Contains matches the deserialized copy because SongConversionQuality.Equals
                // compares name and value; an unlisted or missing quality falls back to index 4,
                // the 320kbit entry.
                if (!SongConversionQualityList.Contains(_aacSongConverterSettings.SongConversionQuality))
                    CurrentSongConversionQuality = SongConversionQualityList[4];
                else 
                    CurrentSongConversionQuality = _aacSongConverterSettings.SongConversionQuality;
            }

            RefreshConversionQuality();
        }

        protected override string CreateFfmpegCommandline(Song song, string conversionTargetFile)
        {
            StringBuilder sb = new StringBuilder(" -i \"" + song.FilePath + "\" ");

            // With 192kbit this yields ' -i "a.mp3" -acodec aac -b:a 192k -ac 2 -ar 44100 -vn -y
            // -threads 1 "t.m4a"': stereo at 44.1 kHz, no video stream, and the target overwritten
            // if present.
            sb.Append(string.Format("-acodec aac -b:a {0}k -ac 2 -ar 44100 -vn -y ", CurrentSongConversionQuality.Value))
              .Append("-threads 1 \"" + conversionTargetFile + "\"");

            return sb.ToString();
        }

        protected override void SaveSettings()
        {
            SaveSettingsEventArgs args = new SaveSettingsEventArgs();
            args.PluginId = Id;
            // Copies the current choice into the settings object so the serialized XML carries the
            // value just set.
            _aacSongConverterSettings.SongConversionQuality = _currentSongConversionQuality;

            try
            {
                args.Settings = SerializationHelper.XmlSerializeToString(_aacSongConverterSettings);
            }
            catch (Exception ex)
            {
                _log?.Error("Couldn't serialize settings", ex);
            }

            // Raised even when serialization failed, with Settings then left null.
            OnSaveRequestedInternal(args);
        }

        public override SaveSettingsEventArgs GetSerializedSettings()
        {
            SaveSettingsEventArgs args = new SaveSettingsEventArgs();
            args.PluginId = Id;
            _aacSongConverterSettings.SongConversionQuality = _currentSongConversionQuality;
            try
            {
                args.Settings = SerializationHelper.XmlSerializeToString(_aacSongConverterSettings);
            }
            catch (Exception ex)
            {
                _log?.Error("Couldn't serialize settings", ex);
            }

            return args;
        }

        protected override void TagMusicFile(Song song, Bitmap albumImage)
        {
            // At this point in Convert, song.FilePath points to the converted temporary file, not
            // the source.
            IMusicFile currentFile = new AacFile(song.FilePath);

            // Passes albumImage, so cover art is written. TrackNumber is narrowed to short.
            currentFile.Save(song.Artist, song.Title, song.Album, "", (short)song.TrackNumber, null, albumImage, true, true, false);
        }
    }
}
