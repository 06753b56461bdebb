/*
 * Contract for a music file's tags. It reads artist, album, title, genre, nullable track number
 * and year, and cover image. Save writes them in one call with flags for album change, clearing
 * other tags and ID3v1. It also offers Clear and a Changed event.
 */
using System;
using System.Windows.Media;

namespace Mp3Lib
{
    public interface IMusicFile
    {
        event EventHandler Changed;

        void Save(string artist, string title, string album, string genre, short? trackNum, short? year, System.Drawing.Bitmap albumart, bool changeAlbum, bool clearOtherTags, bool setId3TagV1);

        void Clear();

        string Artist { get; }

        string Album { get; }

        string Title { get; }

        string Genre { get; }

        short? TrackNum { get; }

        short? Year { get; }

        ImageSource Image { get; }

        System.Drawing.Bitmap Picture { get; }
    }
}
