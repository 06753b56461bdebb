/*
 * Declares Apple Music as a browser-based source; all listening and song handling comes from
 * BaseWebAudioStreamingSource. Its Order of 4 places it after Spotify, Deezer and Amazon in the
 * factory's list.
 */
using Talteto.Core.Commons.Helper;
using System;
using System.Windows;

namespace Talteto.Streaming.Web
{
    public class AppleMusic : BaseWebAudioStreamingSource
    {
        public override Guid Id => AudioStreamingSourceHelper.AppleMusicId;
        public override uint Order => 4;
        public override string WebserviceLink
        {
            get => "https://music.apple.com/";
            // The setters discard the value, so link, name and descriptions stay fixed.
            set
            {

            }
        }
        public override string Name
        {
            get => "Apple Music";
            set
            {

            }
        }
        public override string Description
        {
            get => "Apple Music";
            set
            {

            }
        }
        public override string WaitingActionDescription
        {
            get => "Talteto.Streaming.Web.AppleMusic.Description";
            set
            {
            }
        }
        public AppleMusic(Application application) : base(application)
        {
        }

    }
}
