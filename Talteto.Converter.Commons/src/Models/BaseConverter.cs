/*
 * Provides the shared conversion pipeline for song converters: subclasses supply the ffmpeg
 * command line, tagging, settings and file-type details, and Convert takes each song from its
 * source file to a named target file. Convert first runs ffmpeg once to read the source duration,
 * then runs the real command while ffmpeg's error output is parsed into percentage progress
 * events. After a successful run the source file is deleted and the temporary output is tagged,
 * with a downloaded cover when the song has a cover URI. The output is then moved into the target
 * folder under a name built from CurrentNamingScheme. The current song, its id, the output parser
 * and the duration are instance fields shared between Convert and the output handlers, so
 * overlapping Convert calls on one instance would share them.
 */
using AbLanguage;
using AbLog.Commons.Interfaces;
using Talteto.Converter.Commons.Delegates;
using Talteto.Converter.Commons.Interfaces;
using Talteto.Converter.Commons.Naming;
using Talteto.Core.Commons.Helper;
using Talteto.Core.Commons.IO.Helpers;
using Talteto.Core.Commons.Models;
using Talteto.Ffmpeg.ffmpeg3;
using Talteto.Ffmpeg.Exceptions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Talteto.Converter.Commons.Models
{
    public abstract class BaseConverter : ISongConverter, INotifyPropertyChanged
    {
        /// <summary>
        /// Receives the song and a random temporary path ending in _defaultExtension that the
        /// command should write to; Convert runs the returned string through
        /// FfmpegConsoleWrapper.Call with temporaryFolder as the second argument.
        /// </summary>
        protected abstract string CreateFfmpegCommandline(Song song, string conversionTargetFile);
        /// <summary>
        /// Called after a successful ffmpeg run, with song.FilePath already pointing at the
        /// temporary output; albumImage is null when there is no cover or it could not be loaded,
        /// and any exception is logged while the file is still moved.
        /// </summary>
        protected abstract void TagMusicFile(Song song, Bitmap albumImage);
        /// <summary>
        /// Each event starts with an empty handler, so raising it directly needs no null check
        /// while that handler stays attached.
        /// </summary>
        public event SaveSettingsDelegate OnSaveRequested = delegate { };
        public event SongConversionStartedDelegate OnSongConversionStarted = delegate { };
        public event SongConversionProgressDelegate OnSongConversionProgress = delegate { };
        public event SongConversionFinishedDelegate OnSongConversionFinished = delegate { };
        public event SongConversionFailedDelegate OnSongConversionFailed = delegate { };

        public abstract Song GetSongInstanceFrom(string filePath);
        public abstract void RefreshSettings(string settings);
        protected abstract void SaveSettings();
        public abstract SaveSettingsEventArgs GetSerializedSettings();

        protected IAbLog _log;
        protected string _ffmpegPath;
        protected TaltetoFileNaming _taltetoFileNaming;
        protected Application _application;
        protected Language _languageHelper;
        /// <summary>
        /// _currentSong, _currentSongId and _ffmpegProgress are set by Convert and read by the
        /// ffmpeg output handlers while ffmpeg runs.
        /// </summary>
        protected Song _currentSong;
        protected Guid _currentSongId;
        protected FfmpegOutputParser _ffmpegProgress;
        protected string _defaultExtension;
        protected SongConversionQuality _currentSongConversionQuality;

        public abstract Guid Id { get; }

        public abstract int Order { get; }

        public abstract List<string> FileExtensions { get; }

        public abstract UserControl Gui { get; set; }

        public abstract string ConverterName { get; }

        public NamingScheme CurrentNamingScheme { get; set; }

        public List<SongConversionQuality> SongConversionQualityList { get; set; }

        public SongConversionQuality CurrentSongConversionQuality
        {
            get
            {
                return _currentSongConversionQuality;
            }
            set
            {
                // The new value is stored before SaveSettings runs, so SaveSettings sees it; any
                // save exception is swallowed and the change notification is still raised.
                _currentSongConversionQuality = value;

                try
                {
                    SaveSettings();
                }
                catch { }

                InvokePropertyChanged("CurrentSongConversionQuality");
            }
        }


        public bool CanReportProgress
        {
            get;
        }

        /// <summary>
        /// Invoke OnSaveRequested
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnSaveRequestedInternal(SaveSettingsEventArgs e)
        {
            OnSaveRequested?.Invoke(e);
        }

        /// <summary>
        /// Invoke OnSongConversionStarted
        /// </summary>
        protected virtual void OnSongConversionStartedInternal(SongConversionItem songConversionItem)
        {
            OnSongConversionStarted?.Invoke(songConversionItem);
        }

        /// <summary>
        /// Invoke OnSongConversionProgress
        /// </summary>
        protected virtual void OnSongConversionProgressInternal(SongConversionProgressArgs args)
        {
            OnSongConversionProgress?.Invoke(args);
        }

        /// <summary>
        /// Invoke OnSongConversionFinished
        /// </summary>
        protected virtual void OnSongConversionFinishedInternal(SongConversionItem songConversionItem)
        {
            OnSongConversionFinished?.Invoke(songConversionItem);
        }

        /// <summary>
        /// Subscribes to language changes only when a language helper is given; the WebClient
        /// created here is reused by every Convert call to download covers.
        /// </summary>
        public BaseConverter(Application application, Language languageHelper)
        {
            _taltetoFileNaming = new TaltetoFileNaming();
            _application = application;
            _languageHelper = languageHelper;

            if (_languageHelper != null)
            {
                _languageHelper.LanguageChanged += (LanguageChanged);
            }

            _webClient = new WebClient();
            _webClient.DownloadDataCompleted += DownloadDataCompleted;

        }

        /// <summary>
        /// Check for exisiting files wit same name. Add a "(number)" to the new file.
        /// </summary>
        /// <param name="file">File path to check</param>
        /// <returns></returns>
        string AppendFileNumberIfExists(string file, string ext)
        {
            if (File.Exists(file))
            {
                var path = Path.GetDirectoryName(file);
                var fileName = Path.GetFileNameWithoutExtension(file);
                string extWithPoint = string.Empty;

                // An empty ext keeps the file's own extension; otherwise ext replaces it and is
                // appended as given, so it must include its dot.
                if (ext == string.Empty)
                {
                    extWithPoint = Path.GetExtension(file);
                }
                else
                {
                    extWithPoint = ext;
                }

                // Example: if "Song.mp3" exists, the names tried are "Song (1).mp3", "Song
                // (2).mp3" and so on; if "Song (3).mp3" exists, the trailing (3) becomes the start
                // value and the result is "Song (4).mp3" with no extra space.
                int i = 0;
                Regex reg = new Regex(@"\(([0-9]+)\)$");
                var m = reg.Match(fileName);
                string separator = " ";
                if (m.Success)
                {
                    separator = string.Empty;
                    var num = m.Groups[1].Captures[0].Value;
                    i = int.Parse(num);
                    // Replace removes every "(n)" carrying that number from the name, not only the
                    // trailing one.
                    fileName = fileName.Replace("(" + num + ")", "");
                }

                while (File.Exists(file))
                {
                    i++;
                    file = Path.Combine(path, string.Format(@"{0}{3}({1}){2}", fileName, i, extWithPoint, separator));
                }
            }
            return file;
        }

        /// <summary>
        /// Raised by the language helper subscribed in the constructor; re-reads the localized
        /// placeholder names.
        /// </summary>
        protected virtual void LanguageChanged(AbLanguage.Model.LanguageMeta newLanguage)
        {
            SetNamingComponentLanguage();
        }

        /// <summary>
        /// Set translation for Unknown Artist, Unknown Title and Unknown Album if available. Otherwise set English.
        /// </summary>
        protected virtual void SetNamingComponentLanguage()
        {
            string unknownArtist = "Unknown Artist";
            string unknownTitle = "Unknown Title";
            string unknownAlbum = "Unknown Album";

            // FindResource throws when a key is missing, and a null _application also throws here;
            // either way all three names fall back to English together, even if some lookups had
            // succeeded.
            try
            {
                unknownArtist = (_application.FindResource("Talteto.Converter.Naming.UnknownArtist") as string);
                unknownTitle = (_application.FindResource("Talteto.Converter.Naming.UnknownTitle") as string);
                unknownAlbum = (_application.FindResource("Talteto.Converter.Naming.UnknownAlbum") as string);
            }
            catch (Exception ex)
            {
                _log?.Error("Failed to set names. Falling back.", ex);

                unknownArtist = "Unknown Artist";
                unknownTitle = "Unknown Title";
                unknownAlbum = "Unknown Album";
            }

            // Pushes the names into the naming helper, so file names generated afterwards use
            // them.
            _taltetoFileNaming.UpdateLanguage(unknownArtist, unknownTitle, unknownAlbum);
        }

        /// <summary>
        /// Initialize provider by given log and encoder path if needed.
        /// If converterPath is empty, ffmpeg.exe will be searched in runnig applications directory
        /// </summary>
        /// <param name="log"></param>
        /// <param name="converterPath"></param>
        public virtual void Init(IAbLog log, string converterPath = "")
        {
            if (string.IsNullOrWhiteSpace(converterPath))
            {
                _ffmpegPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location),
                "ffmpeg.exe");
            }
            else
            {
                _ffmpegPath = converterPath;
            }


            // The check runs before _log is stored, so a missing executable throws and leaves the
            // log unset.
            if (!File.Exists(_ffmpegPath))
                throw new FileNotFoundException("Cannot find ffmpeg.exe", _ffmpegPath);

            _log = log;

            // Loads the localized placeholders now, because the language-change subscription only
            // reacts to later changes.
            SetNamingComponentLanguage();
        }

        /// <summary>
        /// Check if file in path is supported from provider
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public virtual bool CanConvert(string filePath)
        {
            try
            {
                string extension = Path.GetExtension(filePath);

                if (extension != null)
                {
                    // Exact, case-sensitive comparison with the extension as Path.GetExtension
                    // returns it, dot included, so "a.MP3" does not match ".mp3"; a null path
                    // gives a null extension and false, and a path GetExtension rejects lands in
                    // the catch.
                    if (extension.Equals(_defaultExtension))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                /* Path does not contain a valid string for an extension */
                return false;
            }

            return false;
        }

        /// <summary>
        /// Check if specific song information are supported from converter
        /// </summary>
        /// <param name="song">Song information to check</param>
        /// <returns></returns>
        public virtual bool CanConvert(Song song)
        {
            // A null song is reported as unsupported rather than throwing.
            if (song == null)
                return false;

            return CanConvert(song.FilePath);
        }

        /// <summary>
        /// Convert given song by passing song information and an unique id to identify the current song conversion process
        /// </summary>
        /// <param name="song"></param>
        /// <param name="id"></param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="FileNotFoundException"></exception>
        public virtual async Task Convert(Song song, string targetFolder, string temporaryFolder, Guid id, string playlistName)
        {
            // Cleared before validation, so after a rejected call the instance holds no current
            // song.
            _currentSong = null;

            if (song == null)
                throw new ArgumentNullException(nameof(song));

            if (CurrentSongConversionQuality == null)
                throw new ArgumentNullException(nameof(CurrentSongConversionQuality));

            // Only a blank path is rejected here; whether the file exists is not checked before
            // ffmpeg runs.
            if (string.IsNullOrWhiteSpace(song.FilePath))
                throw new FileNotFoundException("Song could not be found.", song.FilePath);

            _currentSong = song;
            _currentSongId = id;
            _ffmpegProgress = new FfmpegOutputParser();
            var conversionItem = new SongConversionItem(id, song);

            // ffmpeg writes to a random file name in temporaryFolder with the converter's
            // extension; the final name is applied only by the move at the end.
            string songTempfilePath = Path.ChangeExtension(Path.Combine(temporaryFolder, PathHelper.GetTaltetoRandomFileName()),_defaultExtension);

            playlistName = playlistName ?? string.Empty;

            // A null or empty playlist name leaves the target as targetFolder itself; otherwise a
            // subfolder with that name is created if needed.
            targetFolder = Directory.CreateDirectory(Path.Combine(targetFolder, playlistName)).FullName;

            // The folder path plus "{0}" and the extension is used as a format string, and the
            // name generated from CurrentNamingScheme fills {0}; a null CurrentNamingScheme makes
            // GenerateFileName throw ArgumentNullException.
            var targetFile = string.Format(Path.Combine(targetFolder, @"{0}" + _defaultExtension), _taltetoFileNaming.GenerateFileName(CurrentNamingScheme, song));

            string command;
            command = CreateFfmpegCommandline(song, songTempfilePath);

            _log?.Info("ffmpeg commandline: " + command);

            // First pass: ffmpeg decodes the source to the null muxer only to print its duration,
            // which OnDurationDataReceived stores in _songDurationTicks for the percentage
            // calculation.
            FfmpegConsoleWrapper ff = new FfmpegConsoleWrapper(_log);
            ff.OnErrorDataReceived += OnDurationDataReceived;

            ff.Call("ffmpeg.exe -i \"" + song.FilePath + "\" -f null -", "");

            // Handlers are swapped after the first pass, so duration lines and progress lines are
            // parsed by different methods.
            ff.OnErrorDataReceived -= OnDurationDataReceived;
            ff.OnErrorDataReceived += OnErrorDataReceived;

            // Subscribers hear about the start only after the duration pass has finished.
            OnSongConversionStarted(conversionItem);
            var ffmpegResult = ff.Call(command, temporaryFolder);

            // When ffmpeg fails, the source is kept and the failure is reported instead.
            if (!ffmpegResult)
            {
                OnSongConversionFailed(id, song, new InvalidOperationException("ffmpeg could not convert the song: " + command));
                return;
            }

            await Task.Delay(2000);

            // Deletes the source at song.FilePath, not the temporary output; a failed delete is
            // logged and the conversion continues.
            try
            {
                /* Remove the old file */
                File.Delete(song.FilePath);
            }
            catch (Exception ex)
            {
                _log?.Error("Could not delete temporary file.", ex);
            }



            /* Update the filepath */
            song.FilePath = songTempfilePath;

            // From here song.FilePath names the temporary output; the loop waits up to five
            // seconds, one second at a time, for it to appear and continues either way.
            for (int i = 0; (!File.Exists(song.FilePath) && i < 5); i++)
                await Task.Delay(1000);

            BitmapImage bitmap = null;

            // A relative or malformed cover URI, or a failed download, is logged and the song is
            // tagged without a cover.
            if (!string.IsNullOrEmpty(song.LargeAlbumImageUri))
            {
                try
                {
                    var uri = new Uri(song.LargeAlbumImageUri, UriKind.Absolute);
                    var tempCoverPath = System.IO.Path.Combine(temporaryFolder, PathHelper.GetTaltetoRandomFileName());
                    var data = await _webClient.DownloadDataTaskAsync(uri);

                    bitmap = ImageHelper.ToImage(data, _log);
                }
                catch (Exception ex)
                {
                    _log?.Error("Creation of LargeAlbumImageUri failed.", ex);
                }
            }

            try
            {
                if (bitmap != null)
                    TagMusicFile(song, BitmapImage2Bitmap(bitmap));
                else
                    TagMusicFile(song, null);
            }
            catch (Exception ex)
            {
                _log?.Error("Error while tagging file.", ex);
            }
            finally
            {
                /* Move the file in any case */
                try
                {
                    // Runs after tagging whether or not tagging failed; an existing target gets a
                    // numbered name, and if the move fails song.FilePath keeps the temporary path.
                    targetFile = AppendFileNumberIfExists(targetFile, string.Empty);
                    File.Move(song.FilePath, targetFile);
                    song.FilePath = targetFile;
                }
                catch (Exception ex)
                {
                    _log?.Error((string.Format("Failed copying the file from \"{0}\" to \"{1}\"", song.FilePath, targetFile)), ex);
                }
            }

            // Raised even when tagging or the move failed; only a failed ffmpeg run skips it.
            OnSongConversionFinished(conversionItem);
        }

        /// <summary>
        /// Handle output from ffmpeg for duration
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnDurationDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                // Only duration lines are used, and a zero duration is ignored.
                var type = _ffmpegProgress.GetLineType(e.Data);

                if (type == FfmpegLineTypes.Duration)
                {
                    var timespan = _ffmpegProgress.GetDurationFrom(e.Data);

                    if (timespan != TimeSpan.Zero)
                    {
                        _songDurationTicks = timespan.Ticks;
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

        /// <summary>
        /// Source duration in ticks from the first ffmpeg pass; it starts at 0 and is only
        /// overwritten when a nonzero duration is parsed.
        /// </summary>
        long _songDurationTicks = 0;
        WebClient _webClient;

        private void DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {

        }

        /// <summary>
        /// Handle output from ffmpeg for progress
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Parse errors are logged and leave the info null, so that output line raises no
            // progress event.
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
                var pos = 0;

                try
                {
                    // Rounded percentage of position over duration: 90 s into a 180 s song gives
                    // 0.5 × 100 = 50. With a zero duration the division yields infinity or NaN,
                    // Convert.ToInt32 throws OverflowException, and pos stays 0. The result is not
                    // clamped to 0–100.
                    pos = System.Convert.ToInt32(Math.Round((double)ffmpegProgressInfo.Position.Ticks / _songDurationTicks * 100));
                }
                catch (OverflowException)
                {
                    _log?.Error($"Position: {ffmpegProgressInfo.Position.Ticks}, Duration: {_songDurationTicks}, Song: {_currentSong}");
                }

                // Start and Maximum are fixed at 0 and 100, so Value is a percentage.
                var args = new SongConversionProgressArgs();
                args.Id = _currentSongId;
                args.Maximum = 100;
                args.Start = 0;
                args.Value = pos;
                args.Song = _currentSong;

                OnSongConversionProgress(args);
            }
        }

        /// <summary>
        /// Encodes the WPF image as BMP into memory and reads it back with GDI+; the outer Bitmap
        /// copies the pixels, so the returned image no longer depends on the stream, which is
        /// disposed when the using block ends.
        /// </summary>
        private Bitmap BitmapImage2Bitmap(BitmapImage bitmapImage)
        {
            using (MemoryStream outStream = new MemoryStream())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                enc.Save(outStream);
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(outStream);

                return new System.Drawing.Bitmap(bitmap);
            }
        }

        /// <summary>
        /// Comparer for different converters
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Any ISongConverter with the same Id is equal, even one of a different class;
            // GetHashCode also uses only Id, keeping the two consistent.
            var target = obj as ISongConverter;
            if (target == null)
                return false;

            return this.Id.Equals(target.Id);
        }

        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                int hash = 345645234;

                hash ^= this.Id.GetHashCode() * 10;

                return hash;
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        public void InvokePropertyChanged(string propertyName)
        {
            // Copies the handler to a local first, so a handler removed on another thread between
            // the null check and the call cannot cause a NullReferenceException.
            var propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
