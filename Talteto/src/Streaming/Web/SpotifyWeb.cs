/*
 * Declares the Spotify web player as a browser-based source. BaseWebAudioStreamingSource handles
 * the listener, payloads and song events, and the empty setters keep name, link and description
 * fixed.
 */
using AbLanguage;
using AbLog.Commons.Interfaces;
using Talteto.Core.Commons.Helper;
using Talteto.Core.Commons.Models;
using Talteto.Core.Recording.Interfaces;
using System;
using System.Windows;

namespace Talteto.Streaming.Web
{
    public class SpotifyWeb : BaseWebAudioStreamingSource
    {        
        public override Guid Id => AudioStreamingSourceHelper.SpotifyWebId;
        /// <summary>
        /// Order 1 ties with DeezerWeb, but SpotifyWeb is listed first in the factory and the sort
        /// is stable. So it becomes the first source and the factory's fallback when no Id matches.
        /// </summary>
        public override uint Order => 1;
        public override string WebserviceLink
        {
            get => "https://open.spotify.com";
            set
            {

            }
        }
        public override string Name
        {
            get => "Spotify Web";
            set
            {

            }
        }
        public override string Description
        {
            get => "Spotify Web";
            set
            {

            }
        }
        public override string WaitingActionDescription
        {
            get => "Talteto.Streaming.Web.Spotify.Description";
            set
            {
            }
        }
        public SpotifyWeb(Application application) : base(application)
        {
        }
    }
}
