using System;

namespace Talteto.Streaming.Commons.Delegates
{
    /// <summary>
    /// Informations about a request to get the album Cover's Image Uri.
    ///
    /// This class usualy works with an album Api, like Spotify. To get the ablum Cover's Image to get the Uri of different Scale.
    ///
    /// By default, you have the option to work with the 60px version of the Album Cover (SmallAlbumImageUri),
    /// the 300px version of the Album Cover (MediumAlbumImageUri) and the 640px version of the Album Cover (LargeAlbumImageUri).
    /// </summary>
    public class AlbumUriEventArgs
    {
        /// <summary>
        /// The 60px version of the Album Cover.
        /// </summary>
        public string SmallAlbumImageUri { get; set; }
        /// <summary>
        /// The 300px version of the Album Cover.
        /// </summary>
        public string MediumAlbumImageUri { get; set; }
        /// <summary>
        /// The 640px version of the Album Cover.
        /// </summary>
        public string LargeAlbumImageUri { get; set; }
        /// <summary>
        /// If the request failed, then it will contain the error.
        /// </summary>
        public Exception Error { get; set; }
    }
}
