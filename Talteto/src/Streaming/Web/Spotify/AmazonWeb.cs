/*
 * Declares Amazon Music as a browser-based source built on BaseWebAudioStreamingSource, which does
 * all listening and song handling; the empty setters keep its display values fixed.
 */
using Talteto.Core.Commons.Helper;
using System;
using System.Windows;

namespace Talteto.Streaming.Web.Spotify
{
    public class AmazonWeb : BaseWebAudioStreamingSource
    {
        public override Guid Id => AudioStreamingSourceHelper.AmazonWebId;
        /// <summary>
        /// Order 3 puts it after Spotify and Deezer (both 1) and before Apple Music (4).
        /// </summary>
        public override uint Order => 3;
        public override string WebserviceLink
        {
            get => "https://music.amazon.com";
            set
            {

            }
        }
        public override string Name
        {
            get => "Amazon Music";
            set
            {

            }
        }
        public override string Description
        {
            get => "Amazon Music";
            set
            {

            }
        }
        public override string WaitingActionDescription
        {
            get => "Talteto.Streaming.Web.AmazonMusic.Description";
            set
            {
            }
        }
        public AmazonWeb(Application application) : base(application)
        {
        }

    }
}
