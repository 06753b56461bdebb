/*
 * Declares the same set of player events as RadioPlayer, but without empty default handlers, so
 * each event stays null until something subscribes to it.
 */
using Talteto.Radio.Commons.Delegates;
using Talteto.Radio.Commons.Models;
using Talteto.Radio.Playback.Enums;
using System;
using Talteto.Core.Commons.Models;

namespace Talteto.Radio.Playback
{
    public class LocalRadioPlayer
    {
        public event Action<Station> Connected;
        public event Action<Station> Connecting;
        public event Action<Station> Disconnected;
        public event DataAvailableDelegate OnDataAvailable;
        public event Action<String> OnLogInformation;
        public event Action<Song> OnNewSong;
        public event Action<AggregateException> OnPlayFaulted;
        public event Action<AggregateException> OnProbingFaulted;
        public event Action<StreamState> StreamStateChanged;

        /// <summary>
        /// The constructor sets no state; the class holds nothing but its event fields.
        /// </summary>
        public LocalRadioPlayer()
        {
        }
    }
}
