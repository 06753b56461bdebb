/*
 * Plays one audio source through CSCore's WASAPI output. Each Load overload first disposes the
 * previous output and source, then builds a WasapiOut, hooks its Stopped event, initialises it
 * with the new source and applies the stored volume. Play cycles paused, playing and stopped
 * states, and Stop halts playback. The output's stop event is forwarded as OnPlaybackStopped with
 * the error flag and exception copied. Volume is kept as a 0 to 1 float and shown as a 0 to 100
 * int.
 */
using AbLog.Commons.Interfaces;
using CSCore;
using CSCore.Codecs;
using CSCore.CoreAudioAPI;
using CSCore.MediaFoundation;
using CSCore.SoundOut;
using Talteto.Core.Commons.Models;
using Talteto.Core.Player.Delegates;
using Talteto.Core.Player.Interfaces;
using System;
using System.IO;
using ZetaLongPaths;

namespace Talteto.Core.Player
{
    public class TaltetoPlayer : ITaltetoPlayer
    {
        /// <summary>
        /// The empty default handler lets _soundOut_Stopped raise the event without a null check.
        /// </summary>
        public event PlaybackStoppedDelegate OnPlaybackStopped = (c) => { };

        private Song _song;
        /// <summary>
        /// The setter ignores its value; only Load(Song) assigns _song, and the Stream and
        /// IWaveSource overloads leave the earlier song in place.
        /// </summary>
        public Song Song
        {
            get
            {
                return _song;
            }
            set { }
        }

        public bool IsLoaded
        {
            get
            {
                return _song != null;
            }
            set
            {
            }
        }

        public long SongPosition
        {
            get
            {
                // Convert.ToInt32 rounds to the nearest whole second, with ties going to the even
                // number: 12.5 s gives 12 and 13.5 s gives 14.
                if (_soundSource != null) return Convert.ToInt32(_soundSource.GetPosition().TotalSeconds);
                else return 0;
            }
            set
            {
                if (_soundSource != null) _soundSource.SetPosition(TimeSpan.FromSeconds(value));
            }
        }

        public long SongLength
        {
            get
            {
                if (_soundSource != null) return Convert.ToInt32(_soundSource.GetLength().TotalSeconds);
                else return 0;
            }
            set { }
        }

        public int Volume
        {
            get
            {
                // Reads the live output volume when an output exists; the cast truncates, so 0.456
                // gives 45, and the result is clamped to 0 to 100.
                if (_soundOut != null) return Math.Min(100, Math.Max((int)(_soundOut.Volume * 100f), 0));
                return Math.Min(100, Math.Max((int)(_volume * 100f), 0));
            }
            set
            {
                // Values are clamped before scaling, so 150 gives 1.0 and -5 gives 0. The value is
                // stored even when there is no output, so InitializeSoundOut applies it on the
                // next load.
                _volume = Math.Min(1.0f, Math.Max(value / 100.0f, 0));

                if (_soundOut != null)
                {
                    _soundOut.Volume = Math.Min(1.0f, Math.Max(value / 100.0f, 0));
                }
            }
        }

        private CSCore.SoundOut.WasapiOut _soundOut;
        private CSCore.IWaveSource _soundSource;
        private IAbLog _log;
        private float _volume;

        public TaltetoPlayer(IAbLog log)
        {
            _log = log;
            _volume = 1.0f;
        }

        public void Load(Song song)
        {
            if (song == null)
            {
                _log?.Error($"Received null song.");
                return;
            }
            if (!ZlpIOHelper.FileExists(song.FilePath))
            {
                _log?.Error($"Received invalid file. Path was: {(string.IsNullOrWhiteSpace(song.FilePath) ? "null" : song.FilePath)}");
                return;
            }

            // _song is set before the codec is opened, so if the codec fails IsLoaded is still
            // true while no source exists. The Dispose call that follows clears only the output
            // and source.
            _song = song;

            //Clean up
            Dispose();

            try
            {
                // CodecFactory picks a decoder from the file. Any exception is logged and the
                // method returns with no source and no output.
                _soundSource = CodecFactory.Instance.GetCodec(song.FilePath);
            }
            catch (MediaFoundationException ex)
            {
                _log?.Error($"Error when trying to determine codec. FilePath: {song.FilePath}", ex);
                return;
            }
            catch (Exception ex)
            {
                _log?.Error($"Error when trying to determine codec. FilePath: {song.FilePath}", ex);
                return;
            }

            if (_soundSource == null)
            {
                _log?.Error($"_soundSource was null.");
                return;
            }

            InitializeSoundOut();

        }

        /// <summary>
        /// The device is set and Stopped is hooked before Initialize, and the stored volume is
        /// applied after it, so every new output starts at the current volume.
        /// </summary>
        private void InitializeSoundOut(MMDevice mmDevice = null)
        {
            _soundOut = GetSoundOut();
            if (mmDevice != null)
                _soundOut.Device = mmDevice;
            _soundOut.Stopped += _soundOut_Stopped;
            _soundOut.Initialize(_soundSource);
            _soundOut.Volume = _volume;
        }

        /// <summary>
        /// Takes the given source without a null check. The next Dispose or Load disposes it
        /// together with the output.
        /// </summary>
        public void Load(IWaveSource soundSource, MMDevice mmDevice)
        {

            //Clean up
            Dispose();

            _soundSource = soundSource;

            InitializeSoundOut(mmDevice);
        }

        public void Load(Stream soundSource, MMDevice mmDevice)
        {

            //Clean up
            Dispose();

            // The decoder reads the caller's stream and is disposed with the source on the next
            // Dispose or Load.
            _soundSource = new MediaFoundationDecoder(soundSource);

            InitializeSoundOut(mmDevice);
        }

        private void _soundOut_Stopped(object sender, CSCore.SoundOut.PlaybackStoppedEventArgs e)
        {
            OnPlaybackStopped(new Delegates.PlaybackStoppedEventArgs()
            {
                HasError = e.HasError,
                Exception = e.Exception
            });
        }

        public void Play(bool loop = false)
        {
            if (_soundSource == null) throw new InvalidOperationException("Call Load() before playing.");

            if (_soundOut == null) throw new InvalidOperationException("Call Load() before playing.");

            // Acts as a toggle: Playing pauses, Paused resumes, and Stopped starts from the
            // current position.
            switch (_soundOut.PlaybackState)
            {
                case CSCore.SoundOut.PlaybackState.Paused:
                    _soundOut.Resume();
                    break;
                case CSCore.SoundOut.PlaybackState.Playing:
                    _soundOut.Pause();
                    break;
                case CSCore.SoundOut.PlaybackState.Stopped:
                    _soundOut.Play();
                    break;
            }
        }

        public void Stop()
        {
            if (_soundSource == null) return;

            if (_soundOut == null) return;

            // An already stopped output gets no Stop call.
            switch (_soundOut.PlaybackState)
            {
                case CSCore.SoundOut.PlaybackState.Playing:
                    _soundOut.Stop();
                    break;
                case CSCore.SoundOut.PlaybackState.Paused:
                    _soundOut.Stop();
                    break;
            }
        }

        public PlaybackState GetCurrentPlaybackState()
        {
            if (_soundSource == null) return PlaybackState.Stopped;

            if (_soundOut == null) return PlaybackState.Stopped;

            return GetPlaybackStatefromCSCore(_soundOut.PlaybackState);
        }

        private WasapiOut GetSoundOut()
        {
            return new WasapiOut();
        }

        /// <summary>
        /// Also serves as the cleanup step of every Load. Stopped is unhooked before Stop, so
        /// stopping during cleanup does not raise OnPlaybackStopped. A playing output is paused
        /// first.
        /// </summary>
        public void Dispose()
        {
            if (_soundOut != null)
            {
                if (_soundOut.PlaybackState == CSCore.SoundOut.PlaybackState.Playing)
                    _soundOut.Pause();

                _soundOut.Stopped -= _soundOut_Stopped;
                _soundOut.Stop();
                _soundOut.Dispose();
                _soundOut = null;
            }

            if (_soundSource != null)
            {
                _soundSource.Dispose();
                _soundSource = null;
            }
        }

        private PlaybackState GetPlaybackStatefromCSCore(CSCore.SoundOut.PlaybackState wasapiPlaybackState)
        {
            switch (wasapiPlaybackState)
            {
                case CSCore.SoundOut.PlaybackState.Paused:
                    return PlaybackState.Paused;
                case CSCore.SoundOut.PlaybackState.Playing:
                    return PlaybackState.Playing;
                case CSCore.SoundOut.PlaybackState.Stopped:
                    return PlaybackState.Stopped;
                // Any state outside the three listed ones is reported as Stopped.
                default:
                    return PlaybackState.Stopped;
            }
        }
    }
}
