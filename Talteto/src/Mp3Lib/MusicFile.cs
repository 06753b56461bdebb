using System;
using System.Drawing;
using System.IO;
using System.Windows.Media;
using TagLib;
using Talteto.Core.Commons.Helper;

namespace Mp3Lib
{
    /// <summary>
    /// IMusicFile's members over TagLib, for Mp3File, WavFile and FlacFile: works like AacFile, with
    /// the file opened by its extension and tagged with its format's own tag (a Xiph comment for
    /// FLAC, ID3v2 otherwise). It does not declare IMusicFile itself, so it loads where WPF is missing.
    /// </summary>
    public class MusicFile
    {
        #region Private Fields

        private readonly TagLib.File _file;
        private readonly TagTypes _tagType;

        #endregion

        #region Public Properties

        public string Artist => _file.Tag.FirstPerformer;
        public string Album => _file.Tag.Album;
        public string Title => _file.Tag.Title;
        public string Genre => _file.Tag.FirstGenre;
        public short? TrackNum => (short)_file.Tag.Track;
        public short? Year => (short)_file.Tag.Year;
        public ImageSource Image => HasPicture() ? _file.Tag.Pictures[0].Data.Data.ToImage(null) : null;
        /// <summary>
        /// Null when the file has no cover (picture data of 4 bytes or fewer counts as none).
        /// </summary>
        public Bitmap Picture => HasPicture() ? new Bitmap(new MemoryStream(_file.Tag.Pictures[0].Data.Data)) : null;

        #endregion

        #region Constructors

        public MusicFile(string path)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException(nameof(path));
            _file = TagLib.File.Create(path);
            _tagType = _file is TagLib.Flac.File ? TagTypes.Xiph : TagTypes.Id3v2;
        }

        #endregion

        #region Public Methods

        public event EventHandler Changed;

        public void Clear()
        {
            _file.Tag.Clear();
        }

        /// <summary>
        /// clearOtherTags strips every tag before writing; setId3TagV1 adds an ID3v1 tag beside the
        /// format's own one. changeAlbum replaces the cover with albumart (none if null), otherwise
        /// the current cover is kept.
        /// </summary>
        public void Save(string artist, string title, string album, string genre, short? trackNum, short? year, Bitmap albumart, bool changeAlbum, bool clearOtherTags, bool setId3TagV1)
        {
            var pictures = _file.Tag.Pictures;
            if (clearOtherTags) _file.RemoveTags(TagTypes.AllTags);
            // ID3v2.4: in v2.3 a "/" separates artists, so "AC/DC" would read back as "AC".
            if (_file.GetTag(_tagType, true) is TagLib.Id3v2.Tag id3v2) id3v2.Version = 4;
            if (setId3TagV1) _file.GetTag(TagTypes.Id3v1, true);

            if (!string.IsNullOrEmpty(artist)) _file.Tag.Performers = new[] { artist };
            _file.Tag.Title = title;
            _file.Tag.Album = album;
            if (!string.IsNullOrEmpty(genre)) _file.Tag.Genres = new[] { genre };
            if (trackNum != null) _file.Tag.Track = (uint)trackNum.Value;
            if (year != null) _file.Tag.Year = (uint)year.Value;

            if (!changeAlbum)
            {
                _file.Tag.Pictures = pictures;
            }
            else if (albumart == null)
            {
                _file.Tag.Pictures = new IPicture[0];
            }
            else
            {
                using (MemoryStream m = new MemoryStream())
                {
                    albumart.Save(m, System.Drawing.Imaging.ImageFormat.Jpeg);
                    _file.Tag.Pictures = new IPicture[] { new TagLib.Picture(new ByteVector(m.ToArray())) };
                }
            }

            _file.Save();
        }

        #endregion

        #region Private Methods

        private bool HasPicture()
        {
            return _file.Tag.Pictures != null && _file.Tag.Pictures.Length > 0 && _file.Tag.Pictures[0].Data.Count > 4;
        }

        #endregion
    }
}
