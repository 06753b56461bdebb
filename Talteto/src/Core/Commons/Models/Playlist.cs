/*
 * Keeps a named list of songs under a random Guid and works out track numbers for the next song
 * added to it. In compilation mode, Add rewrites each song's album and playlist fields to the
 * playlist name before storing it, so those songs later group under that name. GetNextTracknumber
 * takes the highest track number, either over the whole list or over one album, adds one, and logs
 * a summary through the optional logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AbLog.Commons.Interfaces;
using Talteto.Core.Commons.Enums;
using Talteto.Helpers;

namespace Talteto.Core.Commons.Models
{
    public class Playlist
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool PlaylistAsCompilation { get; set; }
        public List<Song> Songs { get; set; }
        private readonly IAbLog _log;

        /// <summary>
        /// The logger is optional; when it is null, GetNextTracknumber computes its result but
        /// writes nothing.
        /// </summary>
        public Playlist(string name, bool playlistAsCompilation = false, IAbLog log=null)
        {
            PlaylistAsCompilation = playlistAsCompilation;
            Id = Guid.NewGuid();
            Name = name;
            Songs = new List<Song>();
            _log = log;
        }

        /// <summary>
        /// Returns the next "default" track number, based on the settings used in the given album.
        /// </summary>
        /// <param name="albumName">Album name, or, respectively "playlist" name.</param>
        /// <param name="recordingMode">Mode to use for next track number calculation.</param>
        /// <returns></returns>
        public int GetNextTracknumber(string albumName = "", RecordingMode recordingMode = RecordingMode.Single)
        {
            var result = 0;
            var songs = Songs as IEnumerable<Song>;
            // The album filter applies only when a non-blank name and Album mode come together; in
            // every other case the whole playlist counts. The match ignores case, so "Live" and
            // "LIVE" select the same songs.
            if (!String.IsNullOrWhiteSpace(albumName)&&recordingMode==RecordingMode.Album)
                songs = songs.Where(song => song.Album.Equals(
                    albumName,
                    StringComparison.InvariantCultureIgnoreCase));
            
            // Null entries count as track 0. Example: filtered track numbers 0, 2 and 5 give 5 + 1
            // = 6.
            result = songs.MaxOrDefault(s=>s?.TrackNumber??0)+1;

            // Any exception while building or writing the log text is swallowed, so logging never
            // changes the returned number.
            try
            {
                var sb = new StringBuilder();
                sb.AppendLine($"Determined next track number: {result}");
                sb.AppendLine($"Recording Mode: {recordingMode}");
                if (recordingMode == RecordingMode.Album)
                {
                    sb.AppendLine($"Album name: '{albumName}'");
                    // Count() runs the lazy album filter a second time rather than reusing an
                    // earlier pass.
                    sb.AppendLine($"Songs in album (so far): {songs.Count()}");
                }

                sb.AppendLine($"Songs in playlist (so far): {this.Songs.Count}");
                _log?.Info(sb.ToString().Trim());
            }
            catch { }

            return result;
        }

        public void Add(Song song)
        {
            // In compilation mode the song's Album, flag and PlaylistName are overwritten, so a
            // later GetNextTracknumber with this playlist's Name in Album mode matches these
            // songs.
            if (PlaylistAsCompilation)
            {
                song.Album = Name;
                song.PlaylistAsCompilation = true;
                song.PlaylistName = Name;
            }
            Songs.Add(song);
        }

        public override string ToString()
        {
            // Falls back to the Guid text when Name is null.
            return $"Playlist '{Name??Id.ToString()}' ({Songs.Count} songs)";
        }
    }
}
