using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using AbLog.Commons.Interfaces;
using Newtonsoft.Json;
using Talteto.Converter.Commons.Models;
using Talteto.Core.Commons.Extensions;
using Talteto.Core.Commons.Models;
using Talteto.Core.Normalization.Delegates;
using Talteto.Ffmpeg.Exceptions;
using Talteto.Ffmpeg.ffmpeg3;
using ZetaLongPaths;

namespace Talteto.Core.Normalization.EbuR128
{
    /// <summary>
    /// Normalizes a song in several steps: probe the format, read the duration, measure loudness
    /// with loudnorm, then rewrite the file in a second pass. The result replaces the original file
    /// and progress is reported through events.
    /// </summary>
    public class EbuR128Normalization
    {
        /// <summary>
        /// The log
        /// </summary>
        private readonly IAbLog _log;

        /// <summary>
        ///     The ffmpeg path
        /// </summary>
        private readonly string _ffmpegPath;

        /// <summary>
        ///     The ffmpeg output parser
        /// </summary>
        private readonly FfmpegOutputParser _ffmpegOutputParser;

        /// <summary>
        ///     The integrated loudness target
        /// </summary>
        private double _integratedLoudnessTarget;

        /// <summary>
        ///     The loudness range target
        /// </summary>
        private double _loudnessRangeTarget;

        /// <summary>
        ///     The maximum true peek
        /// </summary>
        private double _maximumTruePeak;

        /// <summary>
        ///     The song
        /// </summary>
        private Song _song;

        /// <summary>
        ///     The song identifier
        /// </summary>
        private Guid _songId;

        /// <summary>
        /// The song duration ticks.
        /// </summary>
        private double _songDurationTicks;

        /// <summary>
        ///     The measured json data
        /// </summary>
        private List<string> _measuredJsonData;

        /// <summary>
        ///     The format information received
        /// </summary>
        private List<string> _formatInformation;

        /// <summary>
        ///     The receiving measuring data
        /// </summary>
        private bool _receivingMeasuringData;

        /// <summary>
        ///     The song conversion item
        /// </summary>
        private SongConversionItem _songConversionItem;

        /// <summary>
        ///     The current step
        /// </summary>
        private int _currentStep;

        /// <summary>
        ///     The maximum steps
        /// </summary>
        private int _maximumSteps;

        /// <summary>
        ///     The wave input parameters
        /// </summary>
        private WaveInputParameters _waveInputParameters;

        /// <summary>
        ///     Occurs when [on song normalization started].
        /// </summary>
        public event SongNormalizationStartedDelegate OnSongNormalizationStarted = delegate { };

        /// <summary>
        ///     Occurs when [on song normalization progress].
        /// </summary>
        public event SongNormalizationProgressDelegate OnSongNormalizationProgress = delegate { };

        /// <summary>
        ///     Occurs when [on song normalization finished].
        /// </summary>
        public event SongNormalizationFinishedDelegate OnSongNormalizationFinished = delegate { };

        /// <summary>
        ///     Occurs when [on song normalization failed].
        /// </summary>
        public event SongNormalizationFailedDelegate OnSongNormalizationFailed = delegate { };

        /// <summary>
        ///     Initializes a new instance of the <see cref="EbuR128Normalization" /> class.
        /// </summary>
        /// <param name="log">The log.</param>
        public EbuR128Normalization(IAbLog log)
        {
            _log = log;
            _ffmpegOutputParser = new FfmpegOutputParser();
            // ffmpeg.exe is expected in the same directory as the executing assembly.
            // IsFfmpegExeAvailable checks exactly this path.
            _ffmpegPath = ZlpPathHelper.Combine(
                ZlpPathHelper.GetDirectoryPathNameFromFilePath(Assembly.GetExecutingAssembly().Location), "ffmpeg.exe");
        }

        /// <summary>
        ///     Normalizes the specified song.
        /// </summary>
        /// <param name="song">The song.</param>
        /// <param name="id"></param>
        /// <param name="integratedLoudnessTarget">The integrated loudness target.</param>
        /// <param name="loudnessRangeTarget">The loudness range target.</param>
        /// <param name="maximumTruePeak">The maximum true peek.</param>
        public void Normalize(Song song, Guid id, double integratedLoudnessTarget = -24d,
            double loudnessRangeTarget = 7d, double maximumTruePeak = -2d)
        {
            // The bounds are the ones stated in the exception messages. Any value outside them
            // stops the call before any event is raised.
            if (song == null) throw new ArgumentNullException(nameof(song));
            if (!ZlpIOHelper.FileExists(song.FilePath))
                throw new ArgumentNullException(nameof(song.FilePath), "The given file doesn't exist.");
            if (!integratedLoudnessTarget.IsBetweenII(-70, -5))
                throw new ArgumentOutOfRangeException(nameof(integratedLoudnessTarget),
                    integratedLoudnessTarget, "The value must be between -70.00 and -5.00");
            if (!loudnessRangeTarget.IsBetweenII(1, 20))
                throw new ArgumentOutOfRangeException(nameof(loudnessRangeTarget), loudnessRangeTarget,
                    "The value must be between 1.00 and 20.00");
            if (!maximumTruePeak.IsBetweenII(-9, 0))
                throw new ArgumentOutOfRangeException(nameof(maximumTruePeak), maximumTruePeak,
                    "The value must be between -9.00 and +0.00");

            // The per-call state lives in fields that the event handlers write to. One instance
            // should therefore run one Normalize call at a time. Every field is reset here so a
            // later call does not see data from an earlier one.
            _integratedLoudnessTarget = integratedLoudnessTarget;
            _loudnessRangeTarget = loudnessRangeTarget;
            _maximumTruePeak = maximumTruePeak;
            _songId = id;
            _song = song;
            _songDurationTicks = 0;
            _measuredJsonData = new List<string>();
            _receivingMeasuringData = false;
            // Together with the maximum steps, this sets the progress share of each ffmpeg pass.
            _currentStep = 1;
            _maximumSteps = 2;
            _songConversionItem = new SongConversionItem(id, song);
            _formatInformation = new List<string>();
            _waveInputParameters = new WaveInputParameters();

            var ffmpeg = new FfmpegConsoleWrapper(_log);
            var ffmpegProbe = new FFprobeConsoleWrapper(_log);
            var ebuR128Parameters = new EbuR128Parameters
            {
                IntegratedLoudnessTarget = _integratedLoudnessTarget,
                LoudnessRangeTarget = _loudnessRangeTarget,
                MaximumTruePeak = _maximumTruePeak
            };
            var ebuR128MeasuredParameters = new EbuR128MeasuredParameters();
            // Raised only after the argument checks pass. The finished event at the end is raised
            // whether or not the file was replaced, unless replacing it failed.
            OnSongNormalizationStarted(_songConversionItem);

            #region Get infos of wave input file

            // Every line the probe raises is collected. The handler is detached right after the
            // call so later calls cannot add to the format information.
            ffmpegProbe.OnOutputDataReceived += FfprobeConsoleWrapper_OnProbeDataReceived;
            ffmpegProbe.Call($"-v quiet -print_format json -show_streams \"{_song.FilePath}\"");
            ffmpegProbe.OnOutputDataReceived -= FfprobeConsoleWrapper_OnProbeDataReceived;

            // Returns null when the probe output is not usable JSON or has no stream. In that case
            // both ffmpeg passes are skipped and the original file is left as it is.
            _waveInputParameters = GetWaveInputParametersFromJson(_formatInformation);

            // This must equal the output path built in GetNormalizationCommandLine with the suffix
            // "normalized". For example, "song.wav" becomes "song.normalized.wav". The replace
            // step looks only at this path.
            string normalizedFilePath =
                ZlpPathHelper.ChangeExtension(song.FilePath, "normalized" + ZlpPathHelper.GetExtension(song.FilePath));

            #endregion

            if (_waveInputParameters != null)
            {
                #region Step #1: Get Measuring Data

                // The duration has to be known before the measuring pass, because progress is
                // computed against it. The -f null output decodes the whole file and discards the
                // result.
                ffmpeg.OnErrorDataReceived += FfmpegConsoleWrapper_OnDurationDataReceived;

                // Get duration of the file
                ffmpeg.Call($"-i \"{_song.FilePath}\" -f null -");
                // Each handler is detached right after its call, so one ffmpeg instance never
                // feeds two handlers. Otherwise duration parsing would also run on the measuring
                // and normalizing output.
                ffmpeg.OnErrorDataReceived -= FfmpegConsoleWrapper_OnDurationDataReceived;

                // Step #1
                _currentStep = 1;
                ffmpeg.OnErrorDataReceived += FfmpegConsoleWrapper_OnProgressDataReceived;
                ffmpeg.Call(GetMeasuringCommandLine(_songConversionItem.Song, ebuR128Parameters));
                ffmpeg.OnErrorDataReceived -= FfmpegConsoleWrapper_OnProgressDataReceived;

                // Convert the received JSON data to measured parameters
                ebuR128MeasuredParameters = ConvertJsonToMeasuredParameters(_measuredJsonData);

                #endregion

                #region Step #2: Normalize

                // Step #2
                _currentStep = 2;
                // Without captured measuring lines there are no measured values to feed the second
                // pass, so it is skipped.
                if (_measuredJsonData.Count > 0)
                {
                    ffmpeg.OnErrorDataReceived += FfmpegConsoleWrapper_OnProgressDataReceived;
                    var cmdLine = GetNormalizationCommandLine(_songConversionItem.Song, "normalized", ebuR128Parameters,
                        ebuR128MeasuredParameters, _waveInputParameters);
                    // A null or empty command means the probed format was unusable. No ffmpeg call
                    // is made.
                    if (!string.IsNullOrEmpty(cmdLine))
                    {
                        // Start ffmpeg here
                        if (!ffmpeg.Call(cmdLine))
                        {
                            // A failed pass may leave a partial output file. Deleting it keeps the
                            // replace step below from using it.
                            ZlpIOHelper.DeleteFile(normalizedFilePath);
                        }
                    }

                    ffmpeg.OnErrorDataReceived -= FfmpegConsoleWrapper_OnProgressDataReceived;
                }

                #endregion
            }

            #region Replace destination data

            try
            {
                // The replacement happens only when a normalized file exists. A skipped or failed
                // pass therefore leaves the original in place.
                if (ZlpIOHelper.FileExists(normalizedFilePath))
                {
                    // Delete original file
                    ZlpIOHelper.DeleteFile(song.FilePath);
                    // Move normalized file
                    ZlpIOHelper.MoveFile(normalizedFilePath, song.FilePath);
                }
            }
            catch (Exception ex)
            {
                // A failed replace raises the failed event instead of the finished one.
                _log?.Error("Could not replace the original file with the normalized one.", ex);
                OnSongNormalizationFailed(_songId, _song, ex);
                return;
            }

            #endregion

            OnSongNormalizationFinished(_songConversionItem);
        }

        /// <summary>
        ///     Gets the wave input parameters from json.
        /// </summary>
        /// <param name="formatInformation">The format information.</param>
        /// <returns>WaveInputParameters.</returns>
        private WaveInputParameters GetWaveInputParametersFromJson(List<string> formatInformation)
        {
            var result = new WaveInputParameters();
            var sbJson = string.Join(Environment.NewLine, formatInformation.ToArray());

            try
            {
                #region Deserialize JSON

                dynamic dynamicData = JsonConvert.DeserializeObject(sbJson);

                // Only the first stream of the probe output is read.
                result.Channels = dynamicData.streams[0].channels;
                result.CodecName = dynamicData.streams[0].codec_name;
                result.Frequency = dynamicData.streams[0].sample_rate;

                #endregion
            }
            catch (Exception ex)
            {
                _log?.Error($"Unexpected wave data result!", ex);
                return null;
            }

            return result;
        }

        /// <summary>
        ///     Handles the OnOutputDataReceived event of the FfprobeConsoleWrapper control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DataReceivedEventArgs" /> instance containing the event data.</param>
        private void FfprobeConsoleWrapper_OnProbeDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Lines arrive one per event and are joined with newlines before deserializing.
            _formatInformation.Add(e.Data);
        }

        /// <summary>
        ///     Converts the json to measured parameters.
        /// </summary>
        /// <param name="measuredJsonData">The measured json data.</param>
        /// <returns>EbuR128MeasuredParameters.</returns>
        private EbuR128MeasuredParameters ConvertJsonToMeasuredParameters(List<string> measuredJsonData)
        {
            var result = new EbuR128MeasuredParameters();
            var sbJson = string.Join(Environment.NewLine, measuredJsonData.ToArray());
            // Missing fields throw inside the try below, are logged and rethrown, so no default
            // value reaches the second pass.
            dynamic dynamicData = JsonConvert.DeserializeObject(sbJson);

            try
            {
                result.IntegratedLoudnessTarget = dynamicData.input_i;
                result.TruePeak = dynamicData.input_tp;
                result.LoudnessRange = dynamicData.input_lra;
                result.Threshold = dynamicData.input_thresh;
                result.TargetOffset = dynamicData.target_offset;
            }
            catch (Exception ex)
            {
                _log?.Error($"Unexpected measured data result!", ex);
                throw;
            }

            return result;
        }

        /// <summary>
        ///     Handles the OnDurationDataReceived event of the FfmpegConsoleWrapper control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DataReceivedEventArgs" /> instance containing the event data.</param>
        private void FfmpegConsoleWrapper_OnDurationDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                var ffmpegLineType = _ffmpegOutputParser.GetLineType(e.Data);
                if (ffmpegLineType == FfmpegLineTypes.Duration)
                {
                    var duration = _ffmpegOutputParser.GetDurationFrom(e.Data);
                    // A zero duration is ignored so it cannot overwrite a duration already read.
                    // Progress is computed relative to this value.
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

        /// <summary>
        ///     Handles the OnProgressDataReceived event of the FfmpegConsoleWrapper control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DataReceivedEventArgs" /> instance containing the event data.</param>
        private void FfmpegConsoleWrapper_OnProgressDataReceived(object sender, DataReceivedEventArgs e)
        {
            FfmpegProgressInfo progressInfo = null;
            try
            {
                var ffmpegLineType = _ffmpegOutputParser.GetLineType(e.Data);
                switch (ffmpegLineType)
                {
                    case FfmpegLineTypes.Progress:
                    case FfmpegLineTypes.Finish:
                        progressInfo = _ffmpegOutputParser.GetProgressInformation(e.Data, ffmpegLineType);
                        break;
                    // Loudnorm prints its JSON report after this marker line. Capture starts here
                    // and AddMeasuringData stops it at the closing brace.
                    case FfmpegLineTypes.ParsedLoudnorm:
                        _receivingMeasuringData = true;
                        break;
                    case FfmpegLineTypes.Unknown:
                        if (_receivingMeasuringData)
                            AddMeasuringData(e.Data);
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

            if (progressInfo != null)
            {
                var progressPosition = 0;
                try
                {
                    // Step 1 fills 0 to 50 and step 2 fills 50 to 100. For example, 30 s into a 60
                    // s song during step 2 gives 0.5 * 100 / 2 + 1 * 50 = 75. If no duration was
                    // read, the ticks stay 0 and the division gives NaN or infinity.
                    // Convert.ToInt32 then throws OverflowException, so the value reported stays
                    // 0.
                    progressPosition = Convert.ToInt32(Math.Round(progressInfo.Position.Ticks / _songDurationTicks * 100d /
                                                                  _maximumSteps +
                                                                  (_currentStep - 1) * (100d / _maximumSteps)));
                }
                catch (OverflowException ex)
                {
                    _log?.Error(
                        $"Position: {progressInfo.Position.Ticks}, Duration: {_songDurationTicks}, Song: {_song}",
                        ex);
                }

                var progressArgs = new SongNormalizationProgressArgs
                {
                    Id = _songId,
                    Maximum = 100,
                    Start = 0,
                    Value = progressPosition,
                    Song = _song,
                };

                OnSongNormalizationProgress(progressArgs);
            }
        }

        /// <summary>
        ///     Adds the measuring data.
        /// </summary>
        /// <param name="data">The data.</param>
        private void AddMeasuringData(string data)
        {
            // The closing brace ends capture but is still added below. This keeps the collected
            // lines a complete JSON object for ConvertJsonToMeasuredParameters.
            if (data.Trim() == "}")
            {
                _receivingMeasuringData = false;
            }

            _measuredJsonData.Add(data.Trim());
        }

        /// <summary>
        ///     Gets the normalization command line.
        /// </summary>
        /// <param name="song">The song.</param>
        /// <param name="temporarySuffix">The temporary suffix.</param>
        /// <param name="ebuR128Parameters">The Ebur128 parameters.</param>
        /// <param name="ebuR128MeasuredParameters">The ebu r128 measured parameters.</param>
        /// <param name="waveInputParameters">The wave input parameters.</param>
        /// <returns>System.String.</returns>
        /// <exception cref="ArgumentNullException">ebuR128Parameters</exception>
        /// <exception cref="System.ArgumentNullException">ebuR128Parameters</exception>
        private string GetNormalizationCommandLine(Song song, string temporarySuffix,
            EbuR128Parameters ebuR128Parameters, EbuR128MeasuredParameters ebuR128MeasuredParameters,
            WaveInputParameters waveInputParameters)
        {
            if (ebuR128Parameters == null) throw new ArgumentNullException(nameof(ebuR128Parameters));
            if (ebuR128MeasuredParameters == null) throw new ArgumentNullException(nameof(ebuR128MeasuredParameters));
            // Frequency and channels go into the command line as text and must parse as integers.
            // A null return makes the caller skip the second pass.
            if (!int.TryParse(waveInputParameters.Frequency, out _) || !int.TryParse(waveInputParameters.Channels, out _))
            {
                return null;
            }

            // InvariantCulture keeps decimal points as '.', so -24.5 is never written as "-24,5",
            // which would break the filter arguments. The measured values from pass one go back
            // into loudnorm for the linear second pass. The output keeps the probed sample rate,
            // codec and channel count.
            return string.Format(
                CultureInfo.InvariantCulture,
                "-i \"{9}\" -af loudnorm=I={0}:TP={1}:LRA={2}:measured_I={3}:measured_LRA={4}:measured_TP={5}:measured_thresh={6}:offset={7}:linear=true:print_format=json -y -vn -f wav -ar {10} -acodec {11} -ac {12} -threads 1 \"{8}\"",
                ebuR128Parameters.IntegratedLoudnessTarget,
                ebuR128Parameters.MaximumTruePeak,
                ebuR128Parameters.LoudnessRangeTarget,
                ebuR128MeasuredParameters.IntegratedLoudnessTarget,
                ebuR128MeasuredParameters.LoudnessRange,
                ebuR128MeasuredParameters.TruePeak,
                ebuR128MeasuredParameters.Threshold,
                ebuR128MeasuredParameters.TargetOffset,
                ZlpPathHelper.ChangeExtension(song.FilePath, temporarySuffix + ZlpPathHelper.GetExtension(song.FilePath)),
                song.FilePath,
                waveInputParameters.Frequency,
                waveInputParameters.CodecName,
                waveInputParameters.Channels);
        }

        /// <summary>
        ///     Gets the measuring command line.
        /// </summary>
        /// <param name="song">The song.</param>
        /// <param name="ebuR128Parameters">The Ebur128 parameters.</param>
        /// <returns>System.String.</returns>
        private string GetMeasuringCommandLine(Song song, EbuR128Parameters ebuR128Parameters)
        {
            // Without parameters the measuring pass falls back to -14, -2 and 7. The output goes
            // to the null muxer because only the printed loudness report is needed.
            if (ebuR128Parameters == null)
                return string.Format(CultureInfo.InvariantCulture,
                    "-i \"{3}\" -af loudnorm=I={0}:TP={1}:LRA={2}:print_format=json -f null -", -14d, -2d, 7d,
                    song.FilePath);
            return string.Format(CultureInfo.InvariantCulture,
                "-i \"{3}\" -af loudnorm=I={0}:TP={1}:LRA={2}:print_format=json -f null -",
                ebuR128Parameters.IntegratedLoudnessTarget,
                ebuR128Parameters.MaximumTruePeak,
                ebuR128Parameters.LoudnessRangeTarget,
                song.FilePath);
        }

        /// <summary>
        ///     Determines whether [is ffmpeg exe available].
        /// </summary>
        /// <returns><c>true</c> if [is ffmpeg exe available]; otherwise, <c>false</c>.</returns>
        public bool IsFfmpegExeAvailable()
        {
            return ZlpIOHelper.FileExists(_ffmpegPath);
        }
    }
}
