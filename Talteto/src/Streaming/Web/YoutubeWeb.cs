/*
 * Declares YouTube as a browser-based source; all listening and song handling comes from
 * BaseWebAudioStreamingSource, and the empty setters keep the display values fixed.
 */
using AbLanguage;
using AbLog.Commons.Interfaces;
using Talteto.Core.Commons.Helper;
using System;
using System.Windows;

namespace Talteto.Streaming.Web
{    
    public class YoutubeWeb : BaseWebAudioStreamingSource
    {
        public override Guid Id => AudioStreamingSourceHelper.YouTubeWebId;
        /// <summary>
        /// Order 200 sorts it last among the web sources, but still ahead of the stereo mix at
        /// 1000.
        /// </summary>
        public override uint Order => 200;
        public override string WebserviceLink
        {
            get => "https://youtube.com";
            set
            {

            }
        }
        public override string Name
        {
            get => "YouTube";
            set
            {

            }
        }
        public override string Description
        {
            get => "YouTube";
            set
            {

            }
        }
        public override string WaitingActionDescription
        {
            get => "Talteto.Streaming.Web.YouTube.Description";
            set
            {
            }
        }
        public YoutubeWeb(Application application) : base(application)
        {
        }
    }
}
