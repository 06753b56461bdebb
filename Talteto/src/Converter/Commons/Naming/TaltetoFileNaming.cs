/*
 * Turns a song's tags into a file name by walking a naming scheme's fields in order, cleaning each
 * value for path use and joining the parts with ' - '. Blank tags are replaced by placeholder
 * texts, which UpdateLanguage can swap for translated ones. A positive track number becomes a
 * zero-padded prefix, and no extension is added.
 */
using System;

using System.Collections.Generic;
using System.Linq;

using Talteto.Core.Commons.IO.Helpers;
using Talteto.Core.Commons.Models;

using ZetaLongPaths;

namespace Talteto.Converter.Commons.Naming
{
    public class TaltetoFileNaming
    {
        #region private variables

        private string _unknownArtist = "Unknown Artist";
        private string _unknownTitle = "Unknown Title";
        private string _unknownAlbum = "Unknown Album";

        #endregion

        /// <summary>
        /// Throws on a null song or scheme. Example: scheme 8 with track 3 and tags that clean to
        /// 'A', 'B' and 'T' yields '003. A - B - T'.
        /// </summary>
        public string GenerateFileName(NamingScheme namingScheme, Song song)
        {
            if (song == null)
                throw new ArgumentNullException("song");
            if (namingScheme == null)
                throw new ArgumentNullException("namingScheme");

            string delimiter = " - ";
            string generatedFileNameAndPath = string.Empty;

            List<string> tempSongFileParts = new List<string>();

            string trackNumberStr = String.Empty;
            foreach (NamingFeaturesFlags namingFeature in namingScheme.NamingFeatures)
            {
                switch (namingFeature)
                {
                    case NamingFeaturesFlags.TrackNumber:
                        // Zero or negative numbers give no prefix. The format pads to at least
                        // three digits, so 7 gives '007. ' and 1234 gives '1234. '.
                        if (song.TrackNumber > 0)
                            trackNumberStr = String.Format("{0:000}", song.TrackNumber) + ". ";
                        break;
                    case NamingFeaturesFlags.Artist:
                        // The cleaned value is tested rather than the raw tag, so a tag that
                        // cleans down to whitespace also gets the placeholder.
                        if (!string.IsNullOrWhiteSpace(PathHelper.BeautifyForPathUsage(song.Artist)))
                            tempSongFileParts.Add(PathHelper.BeautifyForPathUsage(song.Artist));
                        else
                            tempSongFileParts.Add(_unknownArtist);
                        break;
                    case NamingFeaturesFlags.Title:
                        if (!string.IsNullOrWhiteSpace(PathHelper.BeautifyForPathUsage(song.Title)))
                            tempSongFileParts.Add(PathHelper.BeautifyForPathUsage(song.Title));
                        else
                            tempSongFileParts.Add(_unknownTitle);
                        break;
                    case NamingFeaturesFlags.Album:
                        if (!string.IsNullOrWhiteSpace(PathHelper.BeautifyForPathUsage(song.Album)))
                            tempSongFileParts.Add(PathHelper.BeautifyForPathUsage(song.Album));
                        else
                            tempSongFileParts.Add(_unknownAlbum);
                        break;
                }
            }

            // Aggregate without a seed throws on an empty list, hence the count check. A scheme
            // with no artist, title or album field returns an empty string, and the track prefix
            // is dropped as well.
            if (tempSongFileParts.Count > 0)
                generatedFileNameAndPath = tempSongFileParts.Aggregate((i, j) => i + delimiter + j);

            if (!string.IsNullOrWhiteSpace(generatedFileNameAndPath))
                generatedFileNameAndPath = trackNumberStr + generatedFileNameAndPath;

            return generatedFileNameAndPath;
        }

        public void UpdateLanguage(string unknownArtist, string unknownTitle, string unknownAlbum)
        {
            this._unknownAlbum = unknownAlbum;
            this._unknownTitle = unknownTitle;
            this._unknownArtist = unknownArtist;
        }
    }
}
