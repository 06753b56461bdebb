/*
 * Queues songs for conversion and works through them on background tasks. Add captures the queue's
 * current naming scheme, folders and playlist name in an item and puts it on a blocking
 * collection. Each worker started by Start takes one item at a time. For that item it may
 * normalize loudness, then converts the song and retries failed conversions. The normalizer's and
 * converter's events pass through private handlers to the public events, so subscribers are called
 * on worker threads. Start must run before Stop, and items added earlier wait in the collection
 * until a worker takes them.
 */
using AbCommons.Collections;
using AbLog.Commons.Interfaces;
using Talteto.Converter.Commons.Delegates;
using Talteto.Converter.Commons.Extensions;
using Talteto.Converter.Commons.Interfaces;
using Talteto.Converter.Commons.Models;
using Talteto.Converter.Commons.Naming;
using Talteto.Core.Commons.Models;
using Talteto.Core.Converter;
using Talteto.Core.Normalization.Delegates;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Talteto.Converter
{
    /// <summary>
    /// Describes one queued conversion. Only the constructor assigns the properties, so the naming
    /// scheme, folders and playlist name stay as they were when Add ran, even if the queue's own
    /// properties change later.
    /// </summary>
    public class SongConversionQueueItem
    {
        #region Properties

        /// <summary>
        /// Add returns this value. It is passed to Convert and to the failure report, so callers
        /// can match results to what they queued.
        /// </summary>
        public Guid Id { get; private set; }
        public ISongConverter SongConverter { get; private set; }
        public Song Song { get; private set; }
        public string PlaylistName { get; private set; }
        public NamingScheme NamingScheme { get; private set; }
        public string BaseFolder { get; private set; }
        public string CacheFolder { get; private set; }

        #endregion Properties

        #region Constructors

        public SongConversionQueueItem(Guid id, Song song, ISongConverter songConverter, NamingScheme namingScheme, string baseFolder, string cacheFolder, string playlistName)
        {
            this.Id = id;
            this.PlaylistName = playlistName;
            this.Song = song;
            this.SongConverter = songConverter;
            this.NamingScheme = namingScheme;
            this.BaseFolder = baseFolder;
            this.CacheFolder = cacheFolder;
        }

        #endregion Constructors
    }

    public class SongConversionQueue
    {
        #region Fields

        /// <summary>
        /// Unbounded and shared by all workers; Take removes an item, so each item goes to exactly
        /// one worker.
        /// </summary>
        private BlockingCollection<SongConversionQueueItem> _songConversionItems;
        private CancellationToken _cancellationToken;
        private CancellationTokenSource _cancellationTokenSource;
        private IAbLog _log;
        /// <summary>
        /// Holds the started workers; Stop cancels them but does not wait for them to finish.
        /// </summary>
        private List<Task> parallelTasks;
        #endregion Fields

        #region Properties

        private ISongConverter _songConverter { get; set; }
        /// <summary>
        /// Used only by the Add overload that takes a language; ConverterPluginsSettings supplies
        /// that converter's settings, keyed by the id's string form.
        /// </summary>
        public Guid SongConverterId { get; set; }
        public NamingScheme NamingScheme { get; set; }
        public string BaseFolder { get; set; }
        public string CacheFolder { get; set; }
        public SerializableDictionary<string, string> ConverterPluginsSettings { get; set; }
        /// <summary>
        /// Read by a worker for each item it takes, so a change affects every item not yet taken.
        /// </summary>
        public bool NormalizeSongs { get; set; }

        #endregion Properties

        #region Events

        /// <summary>
        /// Every event starts with a no-op handler, so the forwarding methods below can invoke them
        /// with no null check even when nobody has subscribed.
        /// </summary>
        public event SongNormalizationStartedDelegate OnNormalizationStarted = p => { };

        public event SongNormalizationProgressDelegate OnNormalizationProgress = p => { };

        public event SongNormalizationFinishedDelegate OnNormalizationFinished = p => { };

        public event SongNormalizationFailedDelegate OnNormalizationFailed = (id, p, t) => { };

        public event SongConversionStartedDelegate OnConversionStarted = p => { };

        public event SongConversionProgressDelegate OnConversionProgress = p => { };

        public event SongConversionFinishedDelegate OnConversionFinished = p => { };

        public event SongConversionFailedDelegate OnConversionFailed = (id, p, t) => { };

        #endregion Events

        #region Constructors

        public SongConversionQueue(IAbLog log)
        {
            _songConversionItems = new BlockingCollection<SongConversionQueueItem>();
            _log = log;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Creates a new token source and starts two workers when there is more than one processor,
        /// one otherwise. For example, with 8 processors numTasks is 2 and the list only reserves
        /// room for 8.
        /// </summary>
        public void Start()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _cancellationToken = _cancellationTokenSource.Token;

            this.parallelTasks = new List<Task>(Environment.ProcessorCount);
            int numTasks = Environment.ProcessorCount > 1 ? 2 : 1;
            for (int i = 0; i < numTasks; i++)
            {
                // The task is given the token, so a worker that has not begun when cancellation is
                // requested never runs.
                Task task = new Task(PickSongsForConversion, _cancellationToken);
                task.Start();
                this.parallelTasks.Add(task);
            }
        }

        /// <summary>
        /// Needs Start to have created the token source first. Cancelling ends a worker's blocking
        /// Take or its next loop check. A conversion already running is not interrupted, because
        /// the token is never passed to the converter.
        /// </summary>
        public void Stop()
        {
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource?.Dispose();
        }

        public Guid Add(Song song, AbLanguage.Language language, Playlist playlist)
        {
            // The factory builds the converter for each call. If no converters are loaded it
            // returns null; the worker then fails on that item and reports it through
            // OnConversionFailed.
            return Add(song, SongConverterFactory.GetSongConverterBy(SongConverterId, ConverterPluginsSettings, language), playlist);
        }

        public Guid Add(Song song, ISongConverter songConverter, Playlist playlist)
        {
            Guid id = Guid.NewGuid();
            // A null playlist gives an empty playlist name.
            string name = playlist is null ? string.Empty : playlist.Name;
            _songConversionItems.Add(new SongConversionQueueItem(id, song, songConverter, NamingScheme, BaseFolder, CacheFolder, name));
            return id;
        }

        private void PickSongsForConversion()
        {
            while (!_cancellationToken.IsCancellationRequested)
            {
                SongConversionQueueItem item = null;
                try
                {
                    // Blocks until an item arrives or the token is cancelled.
                    item = _songConversionItems.Take(_cancellationToken);
                }
                catch (InvalidOperationException e)
                {
                    // Take throws this when the collection is marked complete and empty; the error
                    // is logged and the loop checks cancellation again.
                    _log?.Error("collection ended", e);
                    continue;
                }
                catch (OperationCanceledException e)
                {
                    // Cancellation ends this worker's loop.
                    _log?.Info($"SongConversionQueue got canceled. IsCancellationRequested={_cancellationToken.IsCancellationRequested}", e);
                    break;
                }
                if (item != null)
                {
                    // Normalization has its own id, separate from item.Id, and
                    // OnNormalizationFailed reports this id.
                    Guid normalizationId = Guid.NewGuid();
                    try
                    {
                        if (NormalizeSongs)
                        {
                            // A new normalizer is built for each item. If ffmpeg is not found,
                            // normalization is skipped without any event, and conversion still
                            // goes ahead.
                            Core.Normalization.EbuR128.EbuR128Normalization normalization = new Core.Normalization.EbuR128.EbuR128Normalization(_log);
                            normalization.ClearEventInvocations("OnSongNormalizationStarted");
                            normalization.ClearEventInvocations("OnSongNormalizationProgress");
                            normalization.ClearEventInvocations("OnSongNormalizationFinished");
                            normalization.ClearEventInvocations("OnSongNormalizationFailed");
                            if (normalization.IsFfmpegExeAvailable())
                            {
                                normalization.OnSongNormalizationStarted += OnSongNormalizationStarted;
                                normalization.OnSongNormalizationProgress += OnSongNormalizationProgress;
                                normalization.OnSongNormalizationFinished += OnSongNormalizationFinished;
                                normalization.OnSongNormalizationFailed += OnSongNormalizationFailed;
                                normalization.Normalize(item.Song, normalizationId, -24d, 7d, -2d);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A normalization failure is reported but does not stop the song from
                        // being converted below.
                        OnSongNormalizationFailed(normalizationId, item.Song, e);
                    }
                    try
                    {
                        int attempt = 0;
                        bool retryScheduled = false;
                        ISongConverter songConverter = item.SongConverter;
                        // A converter can be shared by several queued items, so one worker at a
                        // time sets it up and converts with it. Clearing its handlers first
                        // prevents each subscription from adding duplicate progress and finish
                        // events.
                        lock (songConverter)
                        {
                            songConverter.ClearEventInvocations("OnSongConversionStarted");
                            songConverter.ClearEventInvocations("OnSongConversionProgress");
                            songConverter.ClearEventInvocations("OnSongConversionFinished");
                            songConverter.ClearEventInvocations("OnSongConversionFailed");
                            // Initialised again with the queue's log for every item, while the
                            // lock is held.
                            songConverter.Init(_log, "");
                            songConverter.CurrentNamingScheme = item.NamingScheme;
                            songConverter.OnSongConversionStarted += OnSongConversionStarted;
                            songConverter.OnSongConversionProgress += OnSongConversionProgress;
                            songConverter.OnSongConversionFinished += OnSongConversionFinished;
                            songConverter.OnSongConversionFailed += OnSongConversionFailed;
                            // Makes up to 10 attempts with a 2-second pause after each failure, so a
                            // persistently failing song blocks this worker for about 20 seconds.
                            // Failures inside this loop are logged, and OnConversionFailed is raised
                            // when the last attempt fails.
                            do
                            {
                                try
                                {
                                    // Blocks on the returned task, so this worker and the lock
                                    // stay busy until the conversion ends; GetResult rethrows the
                                    // original exception rather than an AggregateException.
                                    songConverter.Convert(item.Song, item.BaseFolder, item.CacheFolder, item.Id, item.PlaylistName).GetAwaiter().GetResult();
                                    retryScheduled = false;
                                }
                                catch (Exception e)
                                {
                                    _log.Error("Failed while converting. Trying again", e);
                                    Thread.Sleep(2000);
                                    retryScheduled = true;
                                    attempt++;
                                    // Trace: failures raise attempt to 1, 2 and so on; at the
                                    // tenth it reaches 10, the failure is reported once with that
                                    // last exception, and the while condition ends the loop. A
                                    // success clears retryScheduled and ends it at once.
                                    if (attempt == 10) OnSongConversionFailed(item.Id, item.Song, e);
                                }
                            } while (retryScheduled && attempt < 10);
                        }
                    }
                    catch (Exception e)
                    {
                        // Catches failures outside the retry loop, such as a null converter (lock
                        // on null throws ArgumentNullException) or errors while clearing events or
                        // in Init. These are reported once with item.Id and never retried.
                        OnSongConversionFailed(item.Id, item.Song, e);
                    }
                }
            }
        }

        /// <summary>
        /// These private handlers are what the normalizer and converter get subscribed to; each one
        /// passes its arguments unchanged to the matching public event.
        /// </summary>
        private void OnSongNormalizationFailed(Guid id, Song song, Exception ex)
        {
            OnNormalizationFailed.Invoke(id, song, ex);
        }

        private void OnSongNormalizationFinished(SongConversionItem songConversionItem)
        {
            OnNormalizationFinished.Invoke(songConversionItem);
        }

        private void OnSongNormalizationProgress(SongNormalizationProgressArgs args)
        {
            OnNormalizationProgress.Invoke(args);
        }

        private void OnSongNormalizationStarted(SongConversionItem songConversionItem)
        {
            OnNormalizationStarted.Invoke(songConversionItem);
        }

        /// <summary>
        /// The worker also calls this directly for a final retry failure and for setup failures, so
        /// subscribers get the same event whether the converter or the queue detected the problem.
        /// </summary>
        private void OnSongConversionFailed(Guid id, Song song, Exception ex)
        {
            OnConversionFailed(id, song, ex);
        }

        private void OnSongConversionStarted(SongConversionItem songConversionItem)
        {
            this.OnConversionStarted.Invoke(songConversionItem);
        }

        private void OnSongConversionProgress(SongConversionProgressArgs args)
        {
            OnConversionProgress.Invoke(args);
        }

        private void OnSongConversionFinished(SongConversionItem songConversionItem)
        {
            OnConversionFinished.Invoke(songConversionItem);
        }

        #endregion Methods
    }
}
