/*
 * Plays an internet radio station by running an ffplay decoder that turns the station's first
 * stream URL into 44.1 kHz 16-bit stereo PCM. Each decoded chunk is written into a buffering
 * source that a WASAPI output reads from, and the same chunk is passed on through OnDataAvailable.
 * At the same time, a background loop probes the same URL for its stream title, splits it into
 * artist and title, and raises OnNewSong when it changes. Load sets the station and Play starts
 * the decoder, the probe loop and the output. Stop and Load cancel the loop and stop both decoder
 * and output. Every event starts with an empty handler, so it can be raised without a null check.
 */
using CSCore;
using CSCore.CoreAudioAPI;
using CSCore.SoundOut;
using CSCore.Streams;
using Talteto.Ffmpeg.ffplay;
using Talteto.Core.Commons.Models;
using Talteto.Radio.Commons.Delegates;
using Talteto.Radio.Commons.Models;
using Talteto.Radio.Playback.Enums;
using Talteto.Radio.Playback.Interfaces;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Talteto.Radio.Playback
{
    public class RadioPlayer : IRadioPlayer
    {
        /// <summary>
        /// Created once per player and reused by every Play, which initializes it again with that
        /// call's new buffer.
        /// </summary>
        private ISoundOut _soundOut = new WasapiOut();

        private WaveFormat _format;
        private readonly object _locky = new object();
        private FFPlay ffplay;
        private Ffmpeg.ffprobe.FFProbe _probe;
        
        private Song _oldSong;
        private WriteableBufferingSource stream;
        private System.Threading.Timer _probingTimer;
        private Song _currentSong;
        private bool _dataProcessed;
        private StreamState _currentStreamState;
        private CancellationToken _cancellationToken;
        private CancellationTokenSource _tokenSource;
        private Station _station;
        public Station CurrentStation { get => _station; private set => _station = value; }
        public WaveFormat WaveFormat { get => _format; }

        private float _volume;
        public Song CurrentSong { get => _currentSong; set => _currentSong = value; }
        /// <summary>
        /// Exposed as 0 to 100 while the output works in 0.0 to 1.0, so both directions scale by
        /// 100 and clamp.
        /// </summary>
        public int Volume
        {
            get
            {
                // Reads the live output volume when an output exists; for example 0.5 becomes 50,
                // and values outside the range are clamped to 0 or 100.
                if (_soundOut != null)
                    return Math.Min(100, Math.Max((int)(_soundOut.Volume * 100.0f), 0));
                else
                    return Math.Min(100, Math.Max((int)(_volume * 100.0f), 0));
            }
            set
            {
                // The stored value is clamped too: 150 becomes 1.0 and -10 becomes 0.0.
                _volume = Math.Min(1.0f, Math.Max(value / 100.0f, 0.0f));

                // A stopped output is not touched here; Play applies the stored _volume after
                // initializing the output.
                if (_soundOut != null)
                    if (_soundOut.PlaybackState != PlaybackState.Stopped)
                        _soundOut.Volume = Math.Min(1.0f, Math.Max(value / 100.0f, 0.0f));
            }
        }

        public event Action<Song> OnNewSong = (e) => { };
        public event Action<Station> Connected = (e) => { };
        public event Action<Station> Connecting = (e) => { };
        public event DataAvailableDelegate OnDataAvailable = (e, f, n) => { };
        public event Action<Station> Disconnected = (e) => { };
        public event Action<String> OnLogInformation = (e) => { };
        public event Action<AggregateException> OnProbingFaulted = (e) => { };
        public event Action<AggregateException> OnPlayFaulted = (e) => { };
        public event Action<StreamState> StreamStateChanged = (e) => { };
        public RadioPlayer()
        {
            // A token source exists from the start, so Stop and Load can cancel before any Play
            // has run.
            _tokenSource = new CancellationTokenSource();
            _cancellationToken = _tokenSource.Token;
            _volume = 1.0f;
            _dataProcessed = true;
            _probe = new Ffmpeg.ffprobe.FFProbe(null);
            // This format has to match the ffmpeg arguments used in Play (s16le, 44100 Hz, 2
            // channels), or the buffered bytes would be read with the wrong layout.
            _format = new WaveFormat(44100, 16, 2, AudioEncoding.Pcm);
            _currentStreamState = StreamState.Stopped;
        }
        public void Dispose()
        {
        }
        /// <summary>
        /// Only stops what is running and stores the station; unlike Stop, it raises no
        /// StreamStateChanged event, and playback starts only with Play.
        /// </summary>
        public void Load(Station station)
        {
            _tokenSource.Cancel();
            if (ffplay != null)
                ffplay.Stop();

            if (_soundOut != null)
                _soundOut.Stop();

            _station = station;
        }
        public void Play()
        {
            // A playback still running from an earlier Play is stopped first, so only one decoder
            // writes into the buffer and the output can be initialized again.
            Stop();
            // Raised before the decoder exists; Connected follows once the decoder reports a
            // connection.
            Connecting(_station);
            ffplay = new FFPlay(null);
            ffplay.OnOutputDataReceived += new Action<byte[]>(Ffplay_OnOutputDataReceived);
            ffplay.Connected += new Action(Ffplay_Connected);
            ffplay.OnErrorDataReceived += new Action<String>(Ffplay_OnErrorDataReceived);
            ffplay.OnProcessExited += new Action(Ffplay_OnProcessExited);
            _probe.ResetCache();
            // The buffer holds 15 seconds of audio: 176400 bytes per second times 15 gives 2646000
            // bytes.
            stream = new WriteableBufferingSource(_format, _format.BytesPerSecond * 15);
            // A new source is needed because Stop has just cancelled the previous one.
            _tokenSource = new CancellationTokenSource();
            _cancellationToken = _tokenSource.Token;
            // The loop keeps its own token, so the fresh one of a later Play cannot keep it alive.
            var cancellationToken = _cancellationToken;
            // Each pass probes the URL and compares the parsed Song with the last one. Only a
            // change raises OnNewSong and sleeps 300 ms; an unchanged title is probed again at
            // once.
            Task.Run(() =>
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    Song song = new Song();

                    ParseTitle(ref song, _probe.OpenUrlOrFile(_station.Streams[0].AbsoluteUri));

                    if (!song.Equals(_oldSong))
                    {
                        _oldSong = song;
                        CurrentSong = song;

                        OnNewSong(song);
                        Thread.Sleep(300);
                    }
                }
            }, _cancellationToken).ContinueWith((task) => OnProbingFaulted(task.Exception), TaskContinuationOptions.OnlyOnFaulted);

            Task.Run(() =>
            {
                // ffmpeg writes raw PCM to its standard output, which arrives in
                // Ffplay_OnOutputDataReceived.
                ffplay.Play(string.Empty, string.Format("-i {0} -c:a pcm_s16le -f s16le -ar 44100 -ac 2 pipe:1", _station.Streams[0].AbsoluteUri), "");
            }).ContinueWith((task) => OnPlayFaulted(task.Exception), TaskContinuationOptions.OnlyOnFaulted);

            // The output starts reading from the buffer while the decoder is still filling it.
            _soundOut.Initialize(stream);
            _soundOut.Volume = _volume;
            _soundOut.Play();
        }

        /// <summary>
        /// Splits "Artist - Title" at a single separator. A single hyphen is checked before a
        /// single en dash, so "A-B – C" splits at the hyphen. Any other count of separators keeps
        /// the whole text as the title with an empty artist.
        /// </summary>
        private void ParseTitle(ref Song song, String title)
        {
            try
            {
                int hyphenCount = title.Count(p => p == '-');
                int enDashCount = title.Count(p => p == '–');

                if (hyphenCount == 1)
                {
                    song.Artist = title.Substring(0, title.IndexOf('-')).TrimEnd();
                    // For "Artist - Song" this yields "Song" with a leading space, which is
                    // trimmed at the end of the method.
                    song.Title = title.Substring(title.IndexOf('-') + 1, (title.Length) - title.IndexOf('-') - 1);
                }
                else if (enDashCount == 1)
                {
                    song.Artist = title.Substring(0, title.IndexOf('–')).TrimEnd();
                    song.Title = title.Substring(title.IndexOf('–') + 1, (title.Length) - title.IndexOf('–') - 1);
                }
                else
                {
                    song.Artist = String.Empty;
                    song.Title = title;
                }
            }
            catch (Exception)
            {
                // On an exception, the raw text becomes the title.
                song.Title = title;
            }

            song.Title = song.Title.Trim();
            song.Artist = song.Artist.Trim();
        }

        private void Ffplay_OnProcessExited()
        {
            // Raised whenever the decoder reports that its process has exited.
            Disconnected(CurrentStation);
        }

        private void Ffplay_OnErrorDataReceived(String errorData)
        {
            // The decoder's error stream is forwarded as log text.
            OnLogInformation(errorData);
        }

        public void Stop()
        {
            if (_tokenSource != null)
                _tokenSource.Cancel();

            if (ffplay != null)
                ffplay.Stop();

            if (_soundOut != null)
                _soundOut.Stop();

            // StreamStateChanged is raised on every call, even when the state was already Stopped.
            _currentStreamState = StreamState.Stopped;
            StreamStateChanged(_currentStreamState);
        }

        private void Ffplay_Connected()
        {
            Connected(_station);
        }

        private void Ffplay_OnOutputDataReceived(byte[] data)
        {
            // Empty chunks neither change the state nor reach the buffer.
            if (data.Length == 0)
                return;

            // The first non-empty chunk after a Stop switches the state to Running, so each Play
            // reports Running once.
            if (_currentStreamState == StreamState.Stopped)
            {
                _currentStreamState = StreamState.Running;
               StreamStateChanged(_currentStreamState);
            }

            stream.Write(data, 0, data.Length);
            // Subscribers get the same array and range that went into the playback buffer.
            OnDataAvailable(data, 0, data.Length);
        }

        private void Stream_ConnectionEstablished(object sender, CSCore.Codecs.ConnectionEstablishedEventArgs e)
        {
            _ = e.Success;
        }
        private string PrintNoTitle(String f)
        {
            return "No Title.";
        }
    }
}
