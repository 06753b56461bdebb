/*
 * Supplies the Spotify Web source as a BaseWebAudioStreamingSource whose identity, order, link and
 * display texts are hard-coded; the constructor only passes the WPF Application to the base class.
 */
using System;
using System.Windows;

namespace Talteto.Streaming.Web
{
    public class SpotifyWeb : BaseWebAudioStreamingSource
    {
        #region SETTINGS
        public override Guid Id { get { return new Guid("{00DD683E-B474-45ED-A8DB-AF7A8EC47500}"); } }
        /// <summary>
        /// Order 1 is below the 2 and 3 given to Google Play Music and Amazon Music.
        /// </summary>
        public override uint Order { get { return 1; } }
        public override String WebserviceLink { get { return @"https://open.spotify.com"; } set { } }
        public override String Name { get { return "Spotify Web"; } set { } }
        public override String Description { get { return "Spotify Web"; } set { } }
        public override string WaitingActionDescription { get { return "Please open \"Spotify Web\" in your browser"; } set { } }
        #endregion
        public SpotifyWeb(Application application) : base(application)
        {
        }
    }
}
