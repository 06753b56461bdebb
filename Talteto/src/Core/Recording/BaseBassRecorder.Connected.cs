using ManagedBass;
using ManagedBass.Wasapi;

namespace Talteto.Core.Recording
{
    public abstract partial class BaseBassRecorder
    {
        /// <summary>
        /// Starts the WASAPI loopback capture once the source is connected. Only when the capture
        /// runs with a known wave format is the source told that Talteto is ready (before that
        /// it starts no songs) and the connection reported; otherwise the error is logged and
        /// the view stays waiting.
        /// </summary>
        private void OnAudioStreamingSourceConnected()
        {
            _isConnected = true;

            BassWasapi.SetNotify(_wasapiNotifyProcedure);
            InitializeBass();
            if (_waveFormat == null || !BassWasapi.Start())
            {
                _log?.Error($"Unable to start the WASAPI loopback capture. Error: {Bass.LastError}");
                return;
            }

            _currentAudioStreamingSource.IsTaltetoReady = true;
            OnStreamIsConnected();
        }

        /// <summary>
        /// Finishes the open song file (the header gets its sizes) so it can be converted, and
        /// ends the writing of capture data into it.
        /// </summary>
        private void CloseWriter()
        {
            lock (_locky)
            {
                _writer?.Dispose();
                _writer = null;
            }
        }
    }
}
