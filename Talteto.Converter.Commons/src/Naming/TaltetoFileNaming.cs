/*
 * Builds a base file name from a song's tags in the order a NamingScheme lists them. Artist, title
 * and album are joined with " - ", and a two-digit track number is put in front when present. Tags
 * that are blank after PathHelper.BeautifyForPathUsage are replaced by placeholder texts, which
 * start in English and can be changed through UpdateLanguage.
 */
using Talteto.Core.Commons.IO.Helpers;
using Talteto.Core.Commons.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talteto.Converter.Commons.Naming
{
    /// <summary>
    /// Class to hanlde naming of files
    /// </summary>
    public class TaltetoFileNaming
    {
        /// <summary>
        /// Placeholders for blank tags; they are inserted as given, without path cleanup.
        /// </summary>
        string _unknownArtist = "Unknown Artist";
        string _unknownTitle ="Unknown Title";
        string _unknownAlbum = "Unknown Album";

        /// <summary>
        /// Generate a filename from a NamingScheme and a song
        /// </summary>
        /// <param name="namingScheme"></param>
        /// <param name="song"></param>
        /// <returns></returns>
        public string GenerateFileName(NamingScheme namingScheme, Song song)
        {
            if (song == null)
                throw new ArgumentNullException(nameof(song));

            if (namingScheme == null)
                throw new ArgumentNullException(nameof(namingScheme));

            // Example: features TrackNumber, Artist, Album, Title with track 3, artist A, album B
            // and title C give pieces A, B, C and trackNumber "03. ", so the result is "03. A - B
            // - C" if those values pass through BeautifyForPathUsage unchanged.
            var delimiter = " - ";
            string currentFileName = string.Empty;

            List<string> pieces = new List<string>();
            string trackNumber = string.Empty;

            // NamingFeatures must not be null, since the loop reads it directly; a repeated entry
            // adds its part again.
            foreach (var item in namingScheme.NamingFeatures)
            {
                switch (item)
                {
                    case NamingFeaturesFlags.Artist:
                        if (!string.IsNullOrWhiteSpace(PathHelper.BeautifyForPathUsage(song.Artist)))
                        {
                            pieces.Add(PathHelper.BeautifyForPathUsage(song.Artist));
                        }
                        else
                        {
                            pieces.Add(_unknownArtist);
                        }
                        break;
                    case NamingFeaturesFlags.Title:
                        if (!string.IsNullOrWhiteSpace(PathHelper.BeautifyForPathUsage(song.Title)))
                        {
                            pieces.Add(PathHelper.BeautifyForPathUsage(song.Title));
                        }
                        else
                        {
                            pieces.Add(_unknownTitle);
                        }
                        break;
                    case NamingFeaturesFlags.Album:
                        if (!string.IsNullOrWhiteSpace(PathHelper.BeautifyForPathUsage(song.Album)))
                        {
                            pieces.Add(PathHelper.BeautifyForPathUsage(song.Album));
                        }
                        else
                        {
                            pieces.Add(_unknownAlbum);
                        }
                        break;
                    // Any other value adds nothing to the name.
                    default:
                        break;

                    // Only positive track numbers count: 1 to 9 are zero-padded (7 becomes "07.
                    // "), and 10 and above are used as they are. Where TrackNumber sits in the
                    // list does not matter, since it is always put in front.
                    case NamingFeaturesFlags.TrackNumber:
                        if (song.TrackNumber > 0)
                        {
                            if (song.TrackNumber < 10)
                            {
                                trackNumber = "0" + song.TrackNumber.ToString() + ". ";
                            }
                            else
                            {
                                trackNumber = song.TrackNumber.ToString() + ". ";
                            }
                        }

                        break;
                }
            }

            if (pieces.Count > 0)
            {
                // Aggregate without a seed throws on an empty sequence, which the count check
                // prevents.
                currentFileName = pieces.Aggregate((i, j) => i + delimiter + j);
            }

            /* Append the track number. Can't be part of the normal pieces as an aggregate would generate xyz - 01 trackname */
            if (!string.IsNullOrWhiteSpace(currentFileName))
                currentFileName = trackNumber + currentFileName;

            // A scheme with only TrackNumber, or with none of the handled parts, returns an empty
            // string and drops the track number.
            return currentFileName;
        }

        /// <summary>
        /// Update used language
        /// </summary>
        /// <param name="unknownArtist"></param>
        /// <param name="unknownTitle"></param>
        /// <param name="unknownAlbum"></param>
        public void UpdateLanguage(string unknownArtist, string unknownTitle, string unknownAlbum)
        {
            // Values are stored as given, including null, and GenerateFileName uses them from its
            // next call on.
            _unknownAlbum = unknownAlbum;
            _unknownTitle = unknownTitle;
            _unknownArtist = unknownArtist;
        }
    }
}
