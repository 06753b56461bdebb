using Newtonsoft.Json;
using Talteto.Converter.Commons.Models;
using Talteto.Core.Commons.Extensions;
using Talteto.Core.Commons.Models;
using Talteto.Core.Normalization.Delegates;
using Talteto.Ffmpeg.Exceptions;
using Talteto.Ffmpeg.ffmpeg3;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Talteto.Core.Normalization.EbuR128
{
    /// <summary>
    /// Normalizes one song at a time with a two-pass ffmpeg loudnorm run. Every Normalize call
    /// resets the per-song state, so an instance can be reused for songs one after another, but not
    /// for songs processed concurrently.
    /// </summary>
    public class EbuR128Normalization
    {
        #region Public Members

        /// <summary>
        /// Occurs when the normalization has been started.
        /// </summary>
        public event SongNormalizationStartedDelegate OnSongNormalizationStarted = delegate { };

        /// <summary>
        /// Raised for each parsed ffmpeg progress line, with Value between Start 0 and Maximum 100.
        /// </summary>
        public event SongNormalizationProgressDelegate OnSongNormalizationProgress = delegate { };

        /// <summary>
        /// Occurs when the normalization ended.
        /// </summary>
        public event SongNormalizationFinishedDelegate OnSongNormalizationFinished = delegate { };

        /// <summary>
        /// Occurs when the normalization could not be finished.
        /// </summary>
        public event SongNormalizationFailedDelegate OnSongNormalizationFailed = delegate { };

        #endregion

        #region Private Members

        /// <summary>
        /// AbLog logger.
        /// </summary>
        private AbLog.Commons.Interfaces.IAbLog _log;

        /// <summary>
        /// Target integrated loudness for a given song.
        /// </summary>
        private double _integratedLoudnessTarget;

        /// <summary>
        /// Target loudness range, accepted between 1 and 20.
        /// </summary>
        private double _loudnessRangeTarget;
        /// <summary>
        /// Target true peak, accepted between -9 and 0.
        /// </summary>
        private double _maximumTruePeak;
        /// <summary>
        /// Song being processed, included in progress arguments and logs.
        /// </summary>
        private Song _song;

        /// <summary>
        /// Processing song id.
        /// </summary>
        private Guid _songId;

        /// <summary>
        /// ffmpeg executable path.
        /// </summary>
        private string _ffmpegPath;

        /// <summary>
        /// ffmpeg output parser.
        /// </summary>
        private FfmpegOutputParser _ffmpegOutputParser;

        /// <summary>
        /// Duration of the song in ticks.
        /// </summary>
        private double _songDurationTicks;

        /// <summary>
        /// Resulting measured parameters of the first loudnorm stage of ffmpeg process.
        /// </summary>
        private List<string> _measuredJsonData;

        /// <summary>
        /// Format information of the given song (before normalization)
        /// </summary>
        private List<string> _formatInformation;

        /// <summary>
        /// Indicates whether the measuring data are being received.
        /// </summary>
        private bool _receivingMeasuringData;

        /// <summary>
        /// Song conversion item.
        /// </summary>
        private SongConversionItem _songConversionItem;

        /// <summary>
        /// Indicates whether the step is the first one or the second one.
        /// </summary>
        private int _currentStep;

        /// <summary>
        /// 2 Steps is the maximum.
        /// </summary>
        private int _maximumSteps;

        /// <summary>
        /// Given wave information of the song to normalize.
        /// </summary>
        private WaveInputParameters _waveInputParameters;

        #endregion

        /// <summary>
        /// ffmpeg.exe is expected beside this assembly; see IsFfmpegExeAvailable.
        /// </summary>
        public EbuR128Normalization(AbLog.Commons.Interfaces.IAbLog log)
        {
            _log = log;
            _ffmpegOutputParser = new FfmpegOutputParser();
            _ffmpegPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ffmpeg.exe");
        }

        /// <summary>
        /// Starts normalization.
        /// </summary>
        public void Normalize(Song song, Guid id, double integratedLoudnessTarget = -24.0, double loudnessRangeTarget = 7.0, double maximumTruePeak = -2.0)
        {
            // Check the song class.
            if (song == null) throw new ArgumentNullException("song");
            // The file must exist before any ffprobe or ffmpeg call is made.
            if (!File.Exists(song.FilePath)) throw new ArgumentNullException("song.FilePath", "The given file doesn't exist.");

            // Check the parameters according to the supported loudnorm norms.
            if (!integratedLoudnessTarget.IsBetweenII(-70, -5)) throw new ArgumentOutOfRangeException("integratedLoudnessTarget", integratedLoudnessTarget, "The value must be between -70.00 and -5.00");
            if (!loudnessRangeTarget.IsBetweenII(1, 20)) throw new ArgumentOutOfRangeException("loudnessRangeTarget", loudnessRangeTarget, "The value must be between 1.00 and 20.00");
            if (!maximumTruePeak.IsBetweenII(-9.00, 0.00)) throw new ArgumentOutOfRangeException("maximumTruePeak", maximumTruePeak, "The value must be between -9.00 and +0.00");

            _integratedLoudnessTarget = integratedLoudnessTarget;
            _loudnessRangeTarget = loudnessRangeTarget;
            _maximumTruePeak = maximumTruePeak;
            _songId = id;
            _song = song;
            // State from a previous song is cleared so duration, measuring data and step counters
            // start fresh.
            _songDurationTicks = 0;
            _measuredJsonData = new List<string>();
            _receivingMeasuringData = false;
            // Steps count from 1. Progress offsets assume _currentStep is within 1.._maximumSteps.
            _currentStep = 1;
            _maximumSteps = 2;
            _songConversionItem = new SongConversionItem(id, song);
            _formatInformation = new List<string>();
            _waveInputParameters = new WaveInputParameters();

            var ffmpegConsole = new FfmpegConsoleWrapper(_log);
            var ffprobeConsole = new FFprobeConsoleWrapper(_log);
            var ffMpegParameters = new EbuR128Parameters
            {
                IntegratedLoudnessTarget = _integratedLoudnessTarget,
                LoudnessRangeTarget = _loudnessRangeTarget,
                MaximumTruePeak = _maximumTruePeak
            };
            var measuredParameters = new EbuR128MeasuredParameters();

            // Raised before any probing, so listeners see a start even if a later step fails.
            OnSongNormalizationStarted(_songConversionItem);

            // Probing input song wave properties given to the ffprobe executable.
            ffprobeConsole.OnOutputDataReceived += FfprobeConsoleWrapper_OnProbeDataReceived;
            // ffprobe's JSON lines arrive through OnOutputDataReceived and are collected in
            // _formatInformation. The handler is removed right after the call so later runs do not
            // append to it.
            ffprobeConsole.Call(string.Format("-v quiet -print_format json -show_streams \"{0}\"", _song.FilePath));
            ffprobeConsole.OnOutputDataReceived -= FfprobeConsoleWrapper_OnProbeDataReceived;
            // Must run before the second pass, which needs the frequency, codec and channels.
            _waveInputParameters = GetWaveInputParametersFromJson(_formatInformation);

            // First must be the song duration readout
            ffmpegConsole.OnErrorDataReceived += FfmpegConsoleWrapper_OnDurationDataReceived;
            // Decoding to the null muxer writes nothing. It exists only to make ffmpeg print the
            // duration that progress percentages are computed from.
            ffmpegConsole.Call(string.Format("-i \"{0}\" -f null -", _song.FilePath));
            ffmpegConsole.OnErrorDataReceived -= FfmpegConsoleWrapper_OnDurationDataReceived;

            // Second must be the measuring of the input parameters.
            _currentStep = 1;
            // Measuring reuses the progress handler, which both reports progress and captures the
            // loudnorm summary.
            ffmpegConsole.OnErrorDataReceived += FfmpegConsoleWrapper_OnProgressDataReceived;
            ffmpegConsole.Call(GetMeasuringCommandLine(_songConversionItem.Song, ffMpegParameters));
            ffmpegConsole.OnErrorDataReceived -= FfmpegConsoleWrapper_OnProgressDataReceived;
            // Measured values must be complete before the second pass, because they are written
            // into its command line. A missing or incomplete summary throws here, before the
            // second pass, and the caller reports the failure.
            measuredParameters = ConvertJsonToMeasuredParameters(_measuredJsonData);

            // Third must be the normalization process itself. Processes the song over to aimed normalized wave file format.
            _currentStep = 2;
            ffmpegConsole.OnErrorDataReceived += FfmpegConsoleWrapper_OnProgressDataReceived;
            // The output goes to the temporary suffixed file, never directly over the source. The
            // sample rate, codec and channel count probed earlier keep the original wave format.
            ffmpegConsole.Call(GetNormalizationCommandLine(_songConversionItem.Song, "normalized", ffMpegParameters, measuredParameters, _waveInputParameters));
            ffmpegConsole.OnErrorDataReceived -= FfmpegConsoleWrapper_OnProgressDataReceived;

            // Replace.
            try
            {
                // A failed second pass writes no normalized file, and the original then stays.
                if (!File.Exists(Path.ChangeExtension(song.FilePath, "normalized" + Path.GetExtension(song.FilePath))))
                    throw new FileNotFoundException("The normalized file was not written.");
                // Delete and move the normalized song to the original song path with the original suffix.
                File.Delete(song.FilePath);
                // ChangeExtension keeps the original extension behind the suffix. For example,
                // "a\song.wav" becomes "a\song.normalized.wav", the output name built in
                // GetNormalizationCommandLine. The original is deleted first because File.Move
                // fails when the destination exists.
                File.Move(Path.ChangeExtension(song.FilePath, "normalized" + Path.GetExtension(song.FilePath)), song.FilePath);
            }
            catch (Exception ex)
            {
                // A failed replace raises the failed event instead of the finished one.
                _log.Error("Could not replace the original file with the normalized one.", ex);
                OnSongNormalizationFailed(_songId, _song, ex);
                return;
            }
            OnSongNormalizationFinished(_songConversionItem);
        }

        private WaveInputParameters GetWaveInputParametersFromJson(List<string> formatInformation)
        {
            var result = new WaveInputParameters();
            // Lines are rejoined into one string because the JSON arrives one output line at a
            // time.
            string rawFormatInformation = string.Join(Environment.NewLine, formatInformation.ToArray());
            dynamic jsonFormatInformation = JsonConvert.DeserializeObject(rawFormatInformation);

            try
            {
                // Only the first stream is read. A missing or unexpected field is logged, and the
                // partly filled result is returned rather than thrown.
                result.Channels = jsonFormatInformation.streams[0].channels;
                result.CodecName = jsonFormatInformation.streams[0].codec_name;
                result.Frequency = jsonFormatInformation.streams[0].sample_rate;
            }
            catch (Exception ex)
            {
                _log.Error("Unexpected wave data result!", ex);
            }
            return result;
        }

        private void FfprobeConsoleWrapper_OnProbeDataReceived(object sender, DataReceivedEventArgs e)
        {
            _formatInformation.Add(e.Data);
        }

        private EbuR128MeasuredParameters ConvertJsonToMeasuredParameters(List<string> measuredJsonData)
        {
            var result = new EbuR128MeasuredParameters();
            string rawMeasuredData = string.Join(Environment.NewLine, measuredJsonData.ToArray());
            dynamic jsonMeasuredData = JsonConvert.DeserializeObject(rawMeasuredData);
            try
            {
                // A missing key is logged and rethrown, so no default value reaches the second pass.
                result.IntegratedLoudnessTarget = jsonMeasuredData.input_i;
                result.TruePeak = jsonMeasuredData.input_tp;
                result.LoudnessRange = jsonMeasuredData.input_lra;
                result.Threshold = jsonMeasuredData.input_thresh;
                result.TargetOffset = jsonMeasuredData.target_offset;
            }
            catch (Exception ex)
            {
                _log.Error("Unexpected measured data result!", ex);
                throw;
            }
            return result;
        }

        private void FfmpegConsoleWrapper_OnDurationDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                FfmpegLineTypes lineType = _ffmpegOutputParser.GetLineType(e.Data);
                switch (lineType)
                {
                    case FfmpegLineTypes.Duration:
                        TimeSpan duration = _ffmpegOutputParser.GetDurationFrom(e.Data);
                        // A zero duration is ignored, so a later zero line cannot overwrite a
                        // duration already read.
                        if (duration != TimeSpan.Zero)
                        {
                            _songDurationTicks = duration.Ticks;
                        }
                        break;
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

        private void FfmpegConsoleWrapper_OnProgressDataReceived(object sender, DataReceivedEventArgs e)
        {
            FfmpegProgressInfo progressInformation = null;

            // Check the process data.
            try
            {
                FfmpegLineTypes lineType = _ffmpegOutputParser.GetLineType(e.Data);
                switch (lineType)
                {
                    case FfmpegLineTypes.Progress:
                    case FfmpegLineTypes.Finish:
                        progressInformation = _ffmpegOutputParser.GetProgressInformation(e.Data, lineType);
                        break;

                    case FfmpegLineTypes.ParsedLoudnorm:
                        _receivingMeasuringData = true;
                        break;

                    case FfmpegLineTypes.Unknown:
                        // Only lines after the summary header are captured, so ordinary log output
                        // never reaches the JSON buffer. Capturing stops again at the closing
                        // brace.
                        if (_receivingMeasuringData) AddMeasuringData(e.Data);
                        break;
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

            // Invoke the occuring event.
            if (progressInformation != null)
            {
                int song_progress = 0;

                // Conversion errors
                try
                {
                    // Each step fills an equal share of the 0..100 bar. For example, at 30 s of a
                    // 60 s song, step 1 reports 0.5 * 100 / 2 + 0 = 25 and step 2 reports 25 + 50
                    // = 75. If no duration was read, the ticks stay 0 and the division yields
                    // infinity or NaN. Convert.ToInt32 then throws OverflowException, which is
                    // logged, and the reported value stays 0.
                    song_progress = Convert.ToInt32(Math.Round(progressInformation.Position.Ticks / _songDurationTicks * 100 / _maximumSteps + ((_currentStep - 1) * (100d / _maximumSteps))));
                }
                catch (OverflowException ex)
                {
                    _log?.Error($"Position: {progressInformation.Position.Ticks}, Duration: {_songDurationTicks}, Song: {_song.ToString()}", ex);
                }

                SongNormalizationProgressArgs progressArgs = new SongNormalizationProgressArgs()
                {
                    Id = _songId,
                    Maximum = 100,
                    Start = 0,
                    Value = song_progress,
                    Song = _song
                };

                OnSongNormalizationProgress(progressArgs);
            }
        }

        private void AddMeasuringData(string data)
        {
            // The closing brace ends the capture but is still added below, so the collected lines
            // form a complete JSON object for ConvertJsonToMeasuredParameters.
            if (data.Trim() == "}")
            {
                _receivingMeasuringData = false;
            }
            _measuredJsonData.Add(data.Trim());
        }

        /// <summary>
        /// Gets the parametrized string for the second ffmpeg run.
        /// </summary>
        /// <param name="song">Song</param>
        /// <param name="temporarySuffix">Temporary suffix</param>
        /// <param name="ebuR128Parameters">Ebr128 parameters</param>
        /// <param name="ebuR128MeasuredParameters">Measured parameters</param>
        /// <returns>Command-line string for ffmpeg console process.</returns>
        private string GetNormalizationCommandLine(Song song, string temporarySuffix, EbuR128Parameters ebuR128Parameters, EbuR128MeasuredParameters ebuR128MeasuredParameters, WaveInputParameters waveInputParameters)
        {
            if (ebuR128Parameters == null) throw new ArgumentNullException("ebuR128Parameters");
            if (ebuR128MeasuredParameters == null) throw new ArgumentNullException("ebuR128MeasuredParameters");

            // InvariantCulture keeps a dot as the decimal separator so ffmpeg can parse the values
            // in any locale. The measured_* values and offset come from the first pass, and
            // linear=true uses them for the second pass.
            return string.Format(CultureInfo.InvariantCulture, "-i \"{9}\" -af loudnorm=I={0}:TP={1}:LRA={2}:measured_I={3}:measured_LRA={4}:measured_TP={5}:measured_thresh={6}:offset={7}:linear=true:print_format=json -y -vn -f wav -ar {10} -acodec {11} -ac {12} -threads 1 \"{8}\"",
                ebuR128Parameters.IntegratedLoudnessTarget, ebuR128Parameters.MaximumTruePeak, ebuR128Parameters.LoudnessRangeTarget,
                ebuR128MeasuredParameters.IntegratedLoudnessTarget, ebuR128MeasuredParameters.LoudnessRange, ebuR128MeasuredParameters.TruePeak,
                ebuR128MeasuredParameters.Threshold, ebuR128MeasuredParameters.TargetOffset,
                Path.ChangeExtension(song.FilePath, temporarySuffix + Path.GetExtension(song.FilePath)), song.FilePath, waveInputParameters.Frequency, waveInputParameters.CodecName, waveInputParameters.Channels);
        }

        /// <summary>
        /// Gets the parameterized string for the first ffmpeg run.
        /// </summary>
        /// <param name="ebuR128Parameters">Loudnorm parameters</param>
        /// <returns></returns>
        private string GetMeasuringCommandLine(Song song, EbuR128Parameters ebuR128Parameters)
        {
            // Default process without any parameter.
            if (ebuR128Parameters == null)
                return string.Format(CultureInfo.InvariantCulture, "-i \"{3}\" -af loudnorm=I={0}:TP={1}:LRA={2}:print_format=json -f null -", -14, -2, 7, song.FilePath);

            // The first pass only measures. Its JSON summary is captured by the progress handler.
            return string.Format(CultureInfo.InvariantCulture, "-i \"{3}\" -af loudnorm=I={0}:TP={1}:LRA={2}:print_format=json -f null -",
                ebuR128Parameters.IntegratedLoudnessTarget, ebuR128Parameters.MaximumTruePeak, ebuR128Parameters.LoudnessRangeTarget, song.FilePath);
        }

        /// <summary>
        /// Checks only for the executable beside the assembly, the same path built in the
        /// constructor.
        /// </summary>
        public bool IsFfmpegExeAvailable()
        {
            return File.Exists(_ffmpegPath);
        }
    }
}
