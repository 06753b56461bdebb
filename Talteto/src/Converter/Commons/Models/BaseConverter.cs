using AbCommons.Helper;
using AbLanguage;
using AbLog.Commons.Interfaces;
using Talteto.Converter.Commons.Delegates;
using Talteto.Converter.Commons.Interfaces;
using Talteto.Converter.Commons.Naming;
using Talteto.Core.Commons.Enums;
using Talteto.Core.Commons.Helper;
using Talteto.Core.Commons.IO.Helpers;
using Talteto.Core.Commons.Models;
using Talteto.Ffmpeg.ffmpeg3;
using Talteto.Ffmpeg.Exceptions;
using Talteto.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ZetaLongPaths;

namespace Talteto.Converter.Commons.Models
{
    /// <summary>
    /// Base class for converter. Contains default implementation for the interface and some more stuff useful for converting.
    /// </summary>
    public abstract class BaseConverter : ISongConverter, INotifyPropertyChanged
    {
        #region Private variables

        /// <summary>
        /// Stays null until Init runs, so every log call below uses the null-conditional operator.
        /// </summary>
        protected IAbLog _log;
        protected string _ffmpegPath;
        protected TaltetoFileNaming _taltetoFileNaming;
        protected Application _application;
        protected Language _language;
        protected Song _currentSong;
        protected string _playlistName;
        protected Guid _currentSongId;
        protected FfmpegOutputParser _ffmpegProgress;
        protected string _defaultExtension;
        protected SongConversionQuality _currentSongConversionQuality;
        /// <summary>
        /// Filled by the duration pass in Convert and used as the divisor when turning the
        /// encoder's position into a percentage.
        /// </summary>
        private long _songDurationTicks;

        /// <summary>
        /// Used for downloading the cover image.
        /// </summary>
        private readonly WebClient _webClient;

        #endregion

        #region Abstract members

        /// <summary>
        /// Guid Id of the Implementation. With this beeing used for referencing the processes.
        /// </summary>
        public abstract Guid Id { get; }

        /// <summary>
        /// Order in combobox in settings and in the application itself
        /// </summary>
        public abstract int Order { get; }

        /// <summary>
        /// File types this converter can operate on.
        /// </summary>
        public abstract List<string> FileExtensions { get; }

        /// <summary>
        /// Settings GUI for the converter.
        /// </summary>
        public abstract UserControl Gui { get; set; }

        /// <summary>
        /// Name of the converter. Needs to be exactly same as in translation file if one is provided.
        /// </summary>
        public abstract string ConverterName { get; }

        /// <summary>
        /// Creates the conversion command line to call ffmpeg.
        /// </summary>
        /// <param name="song"></param>
        /// <param name="conversionTargetFile"></param>
        /// <returns></returns>
        protected abstract string CreateFfmpegCommandline(Song song, string conversionTargetFile);

        /// <summary>
        /// Tags the recently created file after converting.
        /// </summary>
        /// <param name="song"></param>
        /// <param name="albumImage"></param>
        protected abstract void TagMusicFile(Song song, Bitmap albumImage);

        /// <summary>
        /// Reads the current song from the provided path.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public abstract Song GetSongInstanceFrom(string filePath);

        /// <summary>
        /// Refreshes the settings from serialized settings.
        /// </summary>
        /// <param name="settings"></param>
        public abstract void RefreshSettings(string settings);

        /// <summary>
        /// Save the settings of the implemented converter.
        /// </summary>
        protected abstract void SaveSettings();

        /// <summary>
        /// Returns serialized settings.
        /// </summary>
        /// <returns>A new SaveSettingsEventArgs object.</returns>
        public abstract SaveSettingsEventArgs GetSerializedSettings();

        #endregion


        #region Public members

        public NamingScheme CurrentNamingScheme { get; set; }

        public List<SongConversionQuality> SongConversionQualityList { get; set; }
        /// <summary>
        /// Assigning stores the value first, because SaveSettings reads
        /// _currentSongConversionQuality. Any save failure is swallowed, so setting a quality never
        /// throws and listeners are still notified.
        /// </summary>
        public SongConversionQuality CurrentSongConversionQuality
        {
            get
            {
                return _currentSongConversionQuality;
            }
            set
            {
                _currentSongConversionQuality = value;
                try
                {
                    SaveSettings();
                }
                catch
                {
                    // Don't care right now.
                }
                InvokePropertyChanged(nameof(CurrentSongConversionQuality));
            }
        }

        /// <summary>
        /// Indicates if the converter can return progress.
        /// </summary>
        public bool CanReportProgress { get; }
        #endregion



        #region Events

        /// <summary>
        /// Each event starts with an empty handler, so it can be raised without a null check even
        /// when nobody has subscribed.
        /// </summary>
        public event SaveSettingsDelegate OnSaveRequested = c => { /* DO NOTHING - EVENT SUPPORT */ };
        public event SongConversionStartedDelegate OnSongConversionStarted = c => { /* DO NOTHING - EVENT SUPPORT */ };
        public event SongConversionProgressDelegate OnSongConversionProgress = c => { /* DO NOTHING - EVENT SUPPORT */ };
        public event SongConversionFinishedDelegate OnSongConversionFinished = c => { /* DO NOTHING - EVENT SUPPORT */ };
        public event SongConversionFailedDelegate OnSongConversionFailed = (c, d, e) => { /* DO NOTHING - EVENT SUPPORT */ };

        protected virtual void OnSaveRequestedInternal(SaveSettingsEventArgs e)
        {
            OnSaveRequested(e);
        }
        protected virtual void OnSongConversionStartedInternal(SongConversionItem songConversionItem)
        {
            OnSongConversionStarted(songConversionItem);
        }
        protected virtual void OnSongConversionProgressInternal(SongConversionProgressArgs args)
        {
            OnSongConversionProgress(args);
        }
        protected virtual void OnSongConversionFinishedInternal(SongConversionItem songConversionItem)
        {
            OnSongConversionFinished(songConversionItem);
        }
        #endregion


        #region Constructors

        /// <summary>
        /// Naming placeholders are not translated here. Init does that through
        /// SetNamingComponentLanguage. The language-change handler is attached only when a language
        /// is given.
        /// </summary>
        public BaseConverter(Application application, Language language)
        {
            _taltetoFileNaming = new TaltetoFileNaming();
            _application = application;
            _language = language;
            if (_language != null) _language.LanguageChanged += p => LanguageChanged(p);
            _webClient = new WebClient();
            _webClient.DownloadDataCompleted += DownloadDataCompleted;
        }

        #endregion

        public override string ToString()
        {
            return ConverterName ?? base.ToString();
        }

        /// <summary>
        /// Appends the next unused file number if such file exists.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        private string AppendFileNumberIfExists(string file, string ext)
        {
            if (ZlpIOHelper.FileExists(file))
            {
                #region Increment file number
                string dir = ZlpPathHelper.GetDirectoryPathNameFromFilePath(file);
                string fileName = ZlpPathHelper.GetFileNameWithoutExtension(file);
                string fileEx = string.Empty;

                // An empty ext keeps the existing file's own extension.
                if (ext == string.Empty)
                {
                    fileEx = ZlpPathHelper.GetExtension(file);
                }
                else
                {
                    fileEx = ext;
                }

                int i = 0;

                // test if the filename ends with a number in braces (f.e. "(2)")

                Regex regex = new Regex(@"\(([0-9]+)\)$");
                Match match = regex.Match(fileName);

                string separator = " ";

                // A name that already ends in a number, such as "Song (2)", continues from that
                // number with no extra separator, giving "Song (3)".
                if (match.Success)
                {
                    separator = string.Empty;

                    string g1 = match.Groups[1].Captures[0].Value;
                    i = int.Parse(g1);

                    fileName = fileName.Replace("(" + g1 + ")", "");
                }

                do
                {
                    i++;

                    file = ZlpPathHelper.Combine(dir, $"{fileName}{separator}({i}){fileEx}");
                } while (ZlpIOHelper.FileExists(file));
                #endregion
            }

            return file;
        }

        
        #region Language Change

        /// <summary>
        /// Called if language changed.
        /// Records naming component unknown artist etc.
        /// </summary>
        /// <param name="newLanguage"></param>
        protected virtual void LanguageChanged(AbLanguage.Model.LanguageMeta newLanguage)
        {
            SetNamingComponentLanguage();
        }

        /// <summary>
        /// Set the naming components languages.
        /// </summary>
        protected virtual void SetNamingComponentLanguage()
        {
            // These defaults stay in use when a lookup throws. A null _language also lands in the
            // catch.
            string artist = "Unknown Artist";
            string title = "Unknown Title";
            string album = "Unknown Album";

            // Naming scheme components need translation as well.
            try
            {
                artist = _language.GetTranslation("Talteto.Converter.Naming.UnknownArtist");
                title = _language.GetTranslation("Talteto.Converter.Naming.UnknownTitle");
                album = _language.GetTranslation("Talteto.Converter.Naming.UnknownAlbum");
            }
            catch (Exception ex)
            {
                _log?.Error("Failed to set names. Falling back.", ex);
                // translation failed, so we reset to default naming.
                artist = "Unknown Artist";
                title = "Unknown Title";
                album = "Unknown Album";
            }
            // Generated file names use these placeholders for missing artist, title or album.
            _taltetoFileNaming.UpdateLanguage(artist, title, album);
        }

        #endregion Language Change

        /// <summary>
        /// Initializes the converter.
        /// </summary>
        /// <param name="log">The proper log reference.</param>
        /// <param name="converterPath">The path to the converter executable. Passing "" will force to usage of ffmpeg.exe that is located next to the entry assembly.</param>
        /// <exception cref="FileNotFoundException"></exception>
        public virtual void Init(IAbLog log, string converterPath = "")
        {
            // An empty or whitespace path means ffmpeg.exe in the directory of the entry assembly.
            if (string.IsNullOrWhiteSpace(converterPath)) _ffmpegPath = ZlpPathHelper.Combine(ZlpPathHelper.GetDirectoryPathNameFromFilePath(System.Reflection.Assembly.GetEntryAssembly().Location), "ffmpeg.exe");
            else _ffmpegPath = converterPath;

            // Throws before the log is stored and before naming is set up, so a failed Init leaves
            // both unset.
            if (!ZlpIOHelper.FileExists(_ffmpegPath)) throw new FileNotFoundException("Cannot find ffmpeg.exe", _ffmpegPath);
            _log = log;
            SetNamingComponentLanguage();
        }

        /// <summary>
        /// Checks if the passed file can be converted.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public virtual bool CanConvert(string filePath)
        {
            try
            {
                string filePathExtension = ZlpPathHelper.GetExtension(filePath);
                // The extension is lower-cased and compared with _defaultExtension, which includes
                // the dot, so "Song.M4A" matches ".m4a". A path that cannot be parsed yields
                // false.
                if (filePathExtension != null && filePathExtension.ToLower().Equals(_defaultExtension)) return true;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Checks if the passed song can be converted.
        /// </summary>
        /// <param name="song"></param>
        /// <returns></returns>
        public virtual bool CanConvert(Song song)
        {
            if (song == null) return false;
            return CanConvert(song.FilePath);
        }

        /// <summary>
        /// Steps run in a fixed order: read the duration, convert to a temp file, delete the
        /// source, tag the temp file, then move it to a unique name in the target folder. When the
        /// encoder fails, the source stays and OnSongConversionFailed is raised instead.
        /// </summary>
        public virtual async Task Convert(Song song, string targetFolder, string temporaryFolder, Guid id, string playlistName)
        {
            const int PROCESS_STARTUP_TIMEOUT = 2000;
            const int PROCESS_RETRY_TIMEOUT = 1000;
            const int PROCESS_RETRY = 5;

            #region Clear values
            // Cleared before the guards, so a rejected call leaves no song from an earlier call.
            _currentSong = null;
            _playlistName = string.Empty;
            #endregion Clear values

            #region Set values
            if (song == null) throw new ArgumentNullException(nameof(song));
            if (CurrentSongConversionQuality == null) throw new ArgumentNullException(nameof(CurrentSongConversionQuality));

            if (string.IsNullOrWhiteSpace(song.FilePath)) throw new FileNotFoundException("Song could not be found.", song.FilePath);

            _currentSong = song;
            _currentSongId = id;
            _ffmpegProgress = new FfmpegOutputParser();
            #endregion Set values


            SongConversionItem sci = new SongConversionItem(id, song);
            // The encoder writes to a random name in the temp folder, which already has the
            // converter's extension.
            string tmpTarget = ZlpPathHelper.ChangeExtension(ZlpPathHelper.Combine(temporaryFolder, PathHelper.GetTaltetoRandomFileName()), _defaultExtension);
            
            #region Create Playlist / Album Folder
            // Other recording modes, and album mode with folder creation switched off, leave
            // _playlistName empty. The Combine below then yields the target folder itself.
            switch (song.RecordingMode)
            {
                case RecordingMode.Playlist:
                    _playlistName = PathHelper.BeautifyForPathUsage(playlistName) ?? string.Empty;
                    break;

                case RecordingMode.Album:
                    if (App.TaltetoSettings.AlbumFolderCreation)
                    {
                        _playlistName = PathHelper.BeautifyForPathUsage(song.Album) ?? string.Empty;
                    }
                    break;
            }

            string playlistFolder = ZlpPathHelper.Combine(targetFolder, _playlistName);
            ZlpIOHelper.CreateDirectory(playlistFolder);
            targetFolder = new ZlpDirectoryInfo(playlistFolder).FullName;
            #endregion Create Playlist Folder

            string targetFile = ZlpPathHelper.Combine(targetFolder, _taltetoFileNaming.GenerateFileName(CurrentNamingScheme, song) + _defaultExtension);
            string params_ffmpeg = CreateFfmpegCommandline(song, tmpTarget);
            _log?.Info("ffmpeg commandline: " + params_ffmpeg);
            FfmpegConsoleWrapper ffmpeg = new FfmpegConsoleWrapper(_log);

            // get duration first
            ffmpeg.OnErrorDataReceived += OnDurationDataReceived;
            // This must run before the conversion, because progress is computed against
            // _songDurationTicks. The handler is detached afterwards so conversion output is not
            // read as duration.
            ffmpeg.Call($"ffmpeg.exe -i \"{song.FilePath}\" -f null -");
            ffmpeg.OnErrorDataReceived -= OnDurationDataReceived;

            // now - convert the file.
            ffmpeg.OnErrorDataReceived += OnErrorDataReceived;
            // The event is raised directly, so overrides of OnSongConversionStartedInternal are
            // not called here.
            OnSongConversionStarted(sci);

            if (!ffmpeg.Call(params_ffmpeg, temporaryFolder))
            {
                OnSongConversionFailed(id, song, new InvalidOperationException("ffmpeg could not convert the song: " + params_ffmpeg));
                return;
            }

            #region Delete original file
            try
            {
                // Windows defender holds the file afterwards for... reasons.
                await Task.Delay(PROCESS_STARTUP_TIMEOUT);
                // The source recording is removed here. From this point the converted temp file is
                // the only copy.
                ZlpIOHelper.DeleteFile(song.FilePath);
            }
            catch (Exception ex)
            {
                _log?.Error("Could not delete temporary file.", ex);
            }
            #endregion Delete original file

            // set tmp file to filepath to ensure precise target filepath tagging.
            song.FilePath = tmpTarget;

            // Waits at least 1 s and at most 5 × 1000 ms for the temp file. It continues even if
            // the file never appears, and tagging then fails and is logged.
            int counter = 0;
            do
            {
                // file might be in use, so we wait for it to be free, then continue with tagging.
                await Task.Delay(PROCESS_RETRY_TIMEOUT);
                counter++;
            } while (!ZlpIOHelper.FileExists(song.FilePath) && counter < PROCESS_RETRY);
            
            BitmapImage bitmapImage = null;

            #region Download large image
            // A failed download only logs, and the file is tagged without a cover.
            if (!String.IsNullOrEmpty(song.LargeAlbumImageUri))
            try
            {
                Uri uri = new Uri(song.LargeAlbumImageUri, UriKind.Absolute);
                string target = ZlpPathHelper.Combine(temporaryFolder, PathHelper.GetTaltetoRandomFileName());
                byte[] data = await _webClient.DownloadDataTaskAsync(uri);
                bitmapImage = ImageHelper.ToImage(data, _log);
            }
            catch (Exception ex)
            {
                _log?.Error("Creation of LargeAlbumImageUri failed.", ex);
            }
            #endregion

            try
            {
                // A null cover still writes the text tags.
                if (bitmapImage != null) TagMusicFile(song, BitmapImage2Bitmap(bitmapImage));
                else TagMusicFile(song, null);
            }
            catch (Exception ex)
            {
                _log?.Error("Error while tagging file.", ex);
            }

            #region Move file to new playlist folder
            try
            {
                // If numbering or the move throws, song.FilePath stays on the temp file.
                targetFile = AppendFileNumberIfExists(targetFile, string.Empty);

                // do not overwrite
                string finalFile = ZlpPathHelper.GetFileNameFromFilePath(targetFile);
                string finalDir = ZlpPathHelper.GetDirectoryPathNameFromFilePath(targetFile);
                targetFile = FileNameHelper.GetSafeFilePath(finalDir, finalFile);
                ZlpIOHelper.MoveFile(song.FilePath, targetFile);
                song.FilePath = targetFile;
            }
            catch (Exception ex)
            {
                _log?.Error($"Failed copying the file from \"{song.FilePath}\" to \"{targetFile}\"", ex);
            }
            #endregion Move file to new playlist folder

            // Raised even when tagging or moving failed. Those errors are only logged.
            OnSongConversionFinished(sci);
        }

        /// <summary>
        /// Handles duration response from ffmpeg.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnDurationDataReceived(object sender, DataReceivedEventArgs e)
        {
            // ffmpeg writes its status lines to stderr, which is why this is wired to the error
            // stream. A zero duration is ignored.
            try
            {
                FfmpegLineTypes type = _ffmpegProgress.GetLineType(e.Data);
                if (type == FfmpegLineTypes.Duration)
                {
                    TimeSpan duration = _ffmpegProgress.GetDurationFrom(e.Data);
                    if (duration != TimeSpan.Zero)
                    {
                        _songDurationTicks = duration.Ticks;
                    }
                }
            }
            catch (FFmpegDurationUnavailableException ex)
            {
                _log?.Error("Received invalid duration from source.", ex);
            }
            catch (Exception ex)
            {
                _log?.Error("General exception while receiving ffmpeg data.", ex);
            }
        }

        private void DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Example: a position of 90 s in a 180 s song gives 50.
        /// </summary>
        protected virtual void OnErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            FfmpegProgressInfo ffmpegProgressInfo = null;
            try
            {
                ffmpegProgressInfo = _ffmpegProgress.GetProgressInformation(e.Data, _ffmpegProgress.GetLineType(e.Data));
            }
            catch (FFmpegDurationUnavailableException ex)
            {
                _log?.Error("Received invalid duration from source.", ex);
            }
            catch (Exception ex)
            {
                _log?.Error("General exception while receiving ffmpeg data.", ex);
            }

            if (ffmpegProgressInfo != null)
            {
                int position = 0;
                try
                {
                    // An unknown duration of 0 divides to infinity. ToInt32 then throws
                    // OverflowException, and position stays 0.
                    position = System.Convert.ToInt32(Math.Round((double)ffmpegProgressInfo.Position.Ticks / _songDurationTicks * 100d));
                }
                catch (OverflowException oex)
                {
                    _log?.Error($"Position: {ffmpegProgressInfo.Position.Ticks}, Duration: {_songDurationTicks}, Song: {_currentSong}", oex);
                }

                SongConversionProgressArgs args = new SongConversionProgressArgs()
                {
                    Id = _currentSongId,
                    Maximum = 100,
                    Start = 0,
                    Value = position,
                    Song = _currentSong
                };
                OnSongConversionProgress(args);
            }
        }

        /// <summary>
        /// The image is re-encoded as BMP in memory. A GDI+ Bitmap built from a stream needs that
        /// stream kept open, so a copy is returned that outlives the disposed stream.
        /// </summary>
        private Bitmap BitmapImage2Bitmap(BitmapImage bitmapImage)
        {
            using (MemoryStream outStream = new MemoryStream())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                enc.Save(outStream);
                Bitmap bitmap = new Bitmap(outStream);

                return new Bitmap(bitmap);
            }
        }

        /// <summary>
        /// Converters are equal when their Id matches, even across different ISongConverter types.
        /// </summary>
        public override bool Equals(object obj)
        {
            ISongConverter target = obj as ISongConverter;
            if (target == null) return false;
            return Id.Equals(target.Id);
        }

        /// <summary>
        /// The hash uses only Id, which keeps it consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 345645234;
            hash ^= Id.GetHashCode() * 10;
            return hash;
        }


        /// <summary>
        /// Re-notifies bindings after settings are loaded, without going through the setter and its
        /// SaveSettings call.
        /// </summary>
        protected void RefreshConversionQuality()
        {
            InvokePropertyChanged(nameof(CurrentSongConversionQuality));
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        public void InvokePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged
    }
}
