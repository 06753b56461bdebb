/*
 * Holds one now-playing payload that a browser posts as JSON. BaseWebAudioStreamingSource fills it
 * with JavaScriptSerializer, which matches JSON keys to these property names.
 */
namespace Talteto.Streaming.Commons.Models.Web
{
    public class TaltetoBrowserData
    {
        public string SongTitle { get; set; }
        public string SongArtist { get; set; }
        public string SongAlbum { get; set; }
        public bool IsPlaying { get; set; }
        public string Service { get; set; }
        public string Browser { get; set; }
        public string SmallAlbumImageUri { get; set; }
        public string MediumAlbumImageUri { get; set; }
        public string LargeAlbumImageUri { get; set; }
        public int PlaybackPosition { get; set; }
        public int PlaybackDuration { get; set; }
        /// <summary>
        /// Equals and GetHashCode keep reference equality, so the web source compares title and
        /// artist field by field instead.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
