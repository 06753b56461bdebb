/*
 * Defines a tagged audio file: tag fields and cover art read through properties, with cover art
 * offered both as a WPF image and as a GDI+ bitmap. A single Save writes every field at once, with
 * flags that choose cover replacement and tag clearing.
 */
using System;
using System.Drawing;
using System.Windows.Media;

namespace Mp3Lib
{
    public interface IMusicFile
    {
        event EventHandler Changed;
        void Save(string artist, string title, string album, string genre, short? trackNum, short? year, Bitmap albumart, bool changeAlbum, bool clearOtherTags, bool setId3TagV1);
        void Clear();
        string Artist { get; }
        string Album { get; }
        string Title { get; }
        string Genre { get; }
        short? TrackNum { get; }
        short? Year { get; }
        ImageSource Image { get; }
        Bitmap Picture { get; }
    }
}
