/*
 * Defines the Google Play Music web source by overriding BaseWebAudioStreamingSource settings with
 * constants; nothing else is added, and construction just forwards the WPF Application to the
 * base.
 */
using System;
using System.Windows;

namespace Talteto.Streaming.Web.Spotify
{
    public class GooglePlayMusicWeb : BaseWebAudioStreamingSource
    {
        #region SETTINGS
        /// <summary>
        /// A new Guid is parsed on each read, but always from the same literal, so every call
        /// yields an equal value.
        /// </summary>
        public override Guid Id { get { return new Guid("{03f57eee-8527-4541-ace8-34ae16591b8b}"); } }
        public override uint Order { get { return 2; } }
        public override String WebserviceLink { get { return @"https://play.google.com/music"; } set { } }
        public override String Name { get { return "Google Play Music"; } set { } }
        public override String Description { get { return "Google Play Music"; } set { } }
        public override string WaitingActionDescription { get { return "Please open \"Google Play Music\" in your browser"; } set { } }
        #endregion
        public GooglePlayMusicWeb(Application application) : base(application)
        {
        }
    }
}
