/*
 * Declares Deezer as a browser-based source; listening and song handling come from
 * BaseWebAudioStreamingSource, and the setters below discard values so name, link and description
 * stay fixed.
 */
using Talteto.Core.Commons.Helper;
using System;
using System.Windows;

namespace Talteto.Streaming.Web
{
    public class DeezerWeb : BaseWebAudioStreamingSource
    {
        public override Guid Id => AudioStreamingSourceHelper.DeezerWebId;
        /// <summary>
        /// Order 1 ties with SpotifyWeb; the factory's stable sort keeps list order, so Deezer
        /// comes second.
        /// </summary>
        public override uint Order => 1;
        public override string WebserviceLink
        {
            get => "https://deezer.com";
            set
            {

            }
        }
        public override string Name
        {
            get => "Deezer";
            set
            {

            }
        }
        public override string Description
        {
            get => "Deezer";
            set
            {

            }
        }
        public override string WaitingActionDescription
        {
            get => "Talteto.Streaming.Web.Deezer.Description";
            set
            {
            }
        }
        public DeezerWeb(Application application) : base(application)
        {
        }

    }
}
