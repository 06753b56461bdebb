/*
 * Adds WAV output to the shared converter base: six PCM choices combining 16, 24 or 32 bit samples
 * with 44.1 or 48 kHz, an ffmpeg command line, tag reading and writing through the WAV file
 * wrapper, and XML storage of the choice. As with FLAC, the settings object exists only after
 * RefreshSettings. That call must therefore run before SaveSettings or GetSerializedSettings. The
 * settings view is built on first access with this converter as its data context.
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

using Mp3Lib;

using Talteto.Converter.Commons.Delegates;
using Talteto.Converter.Commons.Interfaces;
using Talteto.Converter.Commons.Models;
using Talteto.Core.Commons.Models;

using ZetaLongPaths;

namespace Talteto.Converter.Wav
{
#pragma warning disable

    #region using directives

    /// <summary>
    /// WavSongConverter
    /// </summary>

    #endregion

    public class WavSongConverter : BaseConverter
    {
        #region private variables

        private UserControl _gui = null;
        private WavSongConverterSettings _wavSongConverterSettings;

        #endregion

        #region public properties

        public override string ConverterName
        {
            get { return "WAV"; }
        }

        /// <summary>
        /// A new list is returned on each read, in glob form, while the constructor sets '.wav' as
        /// the default extension.
        /// </summary>
        public override List<string> FileExtensions => new List<string>() { "*.wav" };

        public override Guid Id => new Guid("4E7FA05B-52AA-4EBC-AC09-9CF0AB028BAF");

        public override int Order { get => 3; }

        #endregion

        #region constructor

        public WavSongConverter(Application application, Language languageHelper) : base(application, languageHelper)
        {
            _defaultExtension = ".wav";
            // Each value holds both a codec name and a sample-rate option, because
            // CreateFfmpegCommandline inserts it whole after -acodec.
            SongConversionQualityList = new List<SongConversionQuality>()
            {
                new SongConversionQuality("16 bit, 44100 Hz", "pcm_s16le -ar 44100"),
                new SongConversionQuality("16 bit, 48000 Hz", "pcm_s16le -ar 48000"),
                new SongConversionQuality("24 bit, 44100 Hz", "pcm_s24le -ar 44100"),
                new SongConversionQuality("24 bit, 48000 Hz", "pcm_s24le -ar 48000"),
                new SongConversionQuality("32 bit, 44100 Hz", "pcm_s32le -ar 44100"),
                new SongConversionQuality("32 bit, 48000 Hz", "pcm_s32le -ar 48000")
            };
        }

        #endregion

        #region plugin

        public override UserControl Gui
        {
            get
            {
                if (_gui == null)
                    _gui = new WavSongConverterGui(this);

                return _gui;
            }
            set => _gui = value;
        }

        #endregion

        /// <summary>
        /// Throws FileNotFoundException for a missing file; the track number is not read.
        /// </summary>
        public override Song GetSongInstanceFrom(string filePath)
        {
            if (!ZlpIOHelper.FileExists(filePath))
                throw new FileNotFoundException("File wasn't found.", filePath);

            // read information from file
            IMusicFile musicFile = new WavFile(filePath);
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
                _wavSongConverterSettings = new WavSongConverterSettings();
                // With no stored settings, the default is index 2, 24 bit at 44100 Hz.
                CurrentSongConversionQuality = SongConversionQualityList[2];
            }
            else
            {
                _wavSongConverterSettings = SerializationHelper.XmlDeserializeFromString<WavSongConverterSettings>(settings);
                // A stored value not found in the list falls back to index 4, 32 bit at 44100 Hz,
                // not to the empty-settings default.
                if (!SongConversionQualityList.Contains(_wavSongConverterSettings.SongConversionQuality))
                    CurrentSongConversionQuality = SongConversionQualityList[4];
                else
                    CurrentSongConversionQuality = _wavSongConverterSettings.SongConversionQuality;
            }

            RefreshConversionQuality();
        }

        protected override string CreateFfmpegCommandline(Song song, string conversionTargetFile)
        {
            StringBuilder cmdLine = new StringBuilder(" -i \"" + song.FilePath + "\" ");
            // For '24 bit, 48000 Hz' this yields ' -i "in.mp3" -acodec pcm_s24le -ar 48000 -ac 2
            // -vn -y -threads 1 "out.wav"'; output is always stereo.
            cmdLine.Append(string.Format("-acodec {0} -ac 2 -vn -y ", CurrentSongConversionQuality.Value))
                .Append("-threads 1 \"" + conversionTargetFile + "\"");

            return cmdLine.ToString();
        }

        protected override void SaveSettings()
        {
            SaveSettingsEventArgs args = new SaveSettingsEventArgs
            {
                PluginId = Id
            };

            // Copies the current quality in first; the settings object is null until
            // RefreshSettings has run.
            _wavSongConverterSettings.SongConversionQuality = _currentSongConversionQuality;

            // Errors are only logged; the save request is raised regardless, then without
            // Settings.
            try
            {
                args.Settings = SerializationHelper.XmlSerializeToString(_wavSongConverterSettings);
            }
            catch (Exception ex)
            {
                _log?.Error("Couldn't serialize settings", ex);
            }

            OnSaveRequestedInternal(args);
        }

        /// <summary>
        /// Returns the same serialized settings that SaveSettings would send, without raising an
        /// event.
        /// </summary>
        public override SaveSettingsEventArgs GetSerializedSettings()
        {
            SaveSettingsEventArgs args = new SaveSettingsEventArgs
            {
                PluginId = Id
            };

            _wavSongConverterSettings.SongConversionQuality = _currentSongConversionQuality;

            try
            {
                args.Settings = SerializationHelper.XmlSerializeToString(_wavSongConverterSettings);
            }
            catch (Exception ex)
            {
                _log?.Error("Couldn't serialize settings", ex);
            }

            return args;
        }

        protected override void TagMusicFile(Song song, Bitmap albumImage)
        {
            IMusicFile musicFile = new WavFile(song.FilePath);
            // Writes artist, title, album and the track number narrowed to short. No album image
            // is passed, so albumImage has no effect for WAV.
            musicFile.Save(song.Artist, song.Title, song.Album, string.Empty, (short)song.TrackNumber,
                null, null, true, true, false);
        }
    }


#pragma warning restore
}
