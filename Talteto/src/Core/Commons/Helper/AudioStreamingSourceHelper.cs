using System;

namespace Talteto.Core.Commons.Helper
{
    /// <summary>
    /// Ids of the audio streaming sources. The settings keep the chosen source by this Id
    /// (CurrentStreamingPlugin), so the values must never change.
    /// </summary>
    public static class AudioStreamingSourceHelper
    {
        public static readonly Guid SpotifyWebId = new Guid("{00DD683E-B474-45ED-A8DB-AF7A8EC47500}");
        public static readonly Guid DeezerWebId = new Guid("{A0A25D9D-1563-442E-8027-8034639E6FC4}");
        public static readonly Guid AmazonWebId = new Guid("{4B7B3526-27D4-499D-9F0B-3A3843EE11EF}");
        public static readonly Guid AppleMusicId = new Guid("{D22E1988-DA07-4167-95D8-98E9B9DE4B77}");
        public static readonly Guid YouTubeWebId = new Guid("{7AD80844-0D6B-4FE4-AA02-07EE548B309F}");
        public static readonly Guid DefaultStereoMixId = new Guid("{C9B8C497-C7BD-4972-A48A-521C29222BED}");
    }
}
