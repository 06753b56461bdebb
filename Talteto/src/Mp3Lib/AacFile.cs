/*
 * Wraps a TagLib file opened from a path and exposes its tag through IMusicFile. Every property
 * reads the in-memory tag on each access, and cover art is decoded from the first stored picture.
 * Clear and Save change that tag in memory, and only Save writes it to disk.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TagLib;
using TagLib.Aac;
using File = TagLib.File;

namespace Mp3Lib
{
    public class AacFile : IMusicFile
    {
        #region Private Fields 

        /// <summary>
        /// Opened once in the constructor; every property and both Clear and Save work on its Tag.
        /// </summary>
        private File _aacFile;

        #endregion

        #region Public Properties

        public string Artist => _aacFile.Tag.FirstPerformer;
        public string Album => _aacFile.Tag.Album;
        public string Title => _aacFile.Tag.Title;
        public string Genre => _aacFile.Tag.FirstGenre;
        /// <summary>
        /// The cast always produces a value, so a missing track or year reads as 0 and never as
        /// null.
        /// </summary>
        public short? TrackNum => (short)_aacFile.Tag.Track;
        public short? Year => (short)_aacFile.Tag.Year;
        /// <summary>
        /// Decoded again on each read; null when the tag has no pictures.
        /// </summary>
        public ImageSource Image => GetPicturesFromAacFile();
        public Bitmap Picture
        {
            get
            {
                // Four exception types each get one more LoadBitmap attempt, and a second failure
                // yields null; any other exception type propagates to the caller.
                try
                {
                    return LoadBitmap();
                }
                catch (ArgumentNullException)
                {
                    try
                    {
                        return LoadBitmap();
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
                catch (NotSupportedException)
                {
                    try
                    {
                        return LoadBitmap();
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
                catch (NullReferenceException)
                {
                    try
                    {
                        return LoadBitmap();
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
                catch (AccessViolationException)
                {
                    try
                    {
                        return LoadBitmap();
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }
        }


        #endregion

        #region Constructors

        public AacFile(string path)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException(nameof(path));
            // Opened by its extension: the converter writes .m4a (MP4), whose tag is an Apple tag.
            _aacFile = File.Create(path);
        }
        #endregion

        #region Public Methods

        public event EventHandler Changed;
        public void Clear()
        {
            _aacFile.Tag.Clear();
        }
        public void Save(string artist, string title, string album, string genre, short? trackNum, short? year, Bitmap albumart, bool changeAlbum, bool clearOtherTags, bool setId3TagV1)
        {
            // Captured before any tags are removed, so the cover can be put back in the else
            // branch when changeAlbum is false.
            var pictures = _aacFile.Tag.Pictures;
            _aacFile.GetTag(TagTypes.Id3v2);
            // With clearOtherTags every tag type is stripped, so fields not passed in here are
            // lost on save; setId3TagV1 has no effect.
            if (clearOtherTags) _aacFile.RemoveTags(TagTypes.AllTags);
            // The Apple (MP4) tag, created empty when it is missing; the setters below write into
            // it.
            _aacFile.GetTag(TagTypes.Apple, true);

            // An empty artist or genre keeps the stored value, while title and album are always
            // assigned, so passing null clears them.
            if (!string.IsNullOrEmpty(artist)) _aacFile.Tag.Performers = new[] { artist };
            _aacFile.Tag.Title = title;
            _aacFile.Tag.Album = album;
            if (!string.IsNullOrEmpty(genre)) _aacFile.Tag.Genres = new[] { genre };
            // A null trackNum or year keeps the stored number.
            if (trackNum != null) _aacFile.Tag.Track = (uint) trackNum.Value;
            if (year != null) _aacFile.Tag.Year = (uint) year.Value;
            if (changeAlbum)
            {
                // With changeAlbum set and no albumart, pictures stay as they are, which after
                // clearOtherTags means there are none.
                if (albumart != null)
                {
                    try
                    {
                        using (MemoryStream m = new MemoryStream())
                        {
                            // The bitmap is re-encoded as JPEG whatever its source format, and
                            // this single picture replaces all stored pictures.
                            albumart.Save(m,System.Drawing.Imaging.ImageFormat.Jpeg);
                            byte[] data = m.ToArray();

                            _aacFile.Tag.Pictures = new IPicture[] { new Picture(new ByteVector(data, data.Length)) };
                        }
                    }
                    catch (AccessViolationException)
                    {
                        // ignored
                    }
                }
            }
            else
            {
                _aacFile.Tag.Pictures = pictures;
            }

            _aacFile.Save();
        }
        #endregion

        #region Private Methods
        private Bitmap LoadBitmap()
        {
            // Picture data of four bytes or fewer, or no picture at all, yields null without
            // decoding.
            if (_aacFile.Tag.Pictures != null && _aacFile.Tag.Pictures.Length>0 &&
                _aacFile.Tag.Pictures[0].Data.Count > 4)
            {
                // The stream is not disposed because, without OnLoad caching, the BitmapImage may
                // still read from it after EndInit.
                MemoryStream stream = new MemoryStream(_aacFile.Tag.Pictures[0].Data.Data);
                stream.Seek(0, SeekOrigin.Begin);
                BitmapImage img = new BitmapImage();
                img.BeginInit();
                img.StreamSource = stream;
                img.EndInit();
                return new Bitmap(ImageHelper.ToBitmap(img));
            }
            return null;
        }
        private ImageSource GetPicturesFromAacFile()
        {
            ImageSource imgsrc;
            // Unlike LoadBitmap, this path has no minimum size check, so any picture data is
            // handed to the decoder.
            if (_aacFile.Tag.Pictures != null && _aacFile.Tag.Pictures.Length>0)
            {
                
                using (MemoryStream ms = new MemoryStream(_aacFile.Tag.Pictures[0].Data.Data))
                {
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    // OnLoad makes EndInit decode the whole image at once, so the stream can be
                    // disposed when the using block ends.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = ms;
                    image.EndInit();
                    imgsrc = image;
                }
            }
            else
                return null;
            return imgsrc;
        }
        #endregion
    }
}
