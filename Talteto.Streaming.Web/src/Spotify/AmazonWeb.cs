/*
 * Describes the Amazon Music web source as fixed settings on top of BaseWebAudioStreamingSource;
 * every value is a constant, and the constructor only hands the WPF Application to the base class.
 */
using System;
using System.Windows;

namespace Talteto.Streaming.Web.Spotify
{
    public class AmazonWeb : BaseWebAudioStreamingSource
    {
        #region SETTINGS
        public override Guid Id { get { return new Guid("{4B7B3526-27D4-499D-9F0B-3A3843EE11EF}"); } }
        public override uint Order { get { return 3; } }
        /// <summary>
        /// Empty setter: assignments are dropped, and the getter keeps returning the constant link.
        /// </summary>
        public override String WebserviceLink { get { return @"https://music.amazon.com"; } set { } }
        public override String Name { get { return "Amazon Music"; } set { } }
        public override String Description { get { return "Amazon Music"; } set { } }
        public override string WaitingActionDescription { get { return "Please open \"Amazon Music\" in your browser"; } set { } }
        #endregion
        public AmazonWeb(Application application) : base(application)
        {
        }
    }
}
