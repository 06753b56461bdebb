/*
 * Wraps a Song so it can be mapped to a SQLite table: each column property reads and writes
 * straight through to the wrapped object, and the attributes set the primary key, the non-null
 * columns, the 255-length limits and a unique file hash. BaseSong hands back that same wrapped
 * instance, so changes made through either view show in both.
 */
using Talteto.Core.Commons.Enums;
using Talteto.Core.Commons.Models;
using SQLite.Net.Attributes;
using System;

namespace Talteto.Core.Storage.Services.SQLite.Models
{
    public class SQLiteSong
    {
        Song _song;

        #region Properties

        [PrimaryKey]
        public Guid Id { get { return _song.Id; } set { _song.Id = value; } }

        [NotNull]
        [MaxLength(255)]
        public string Artist { get { return _song.Artist; } set { _song.Artist = value; } }

        [NotNull]
        [MaxLength(255)]
        public string Title { get { return _song.Title; } set { _song.Title = value; } }

        [MaxLength(255)]
        public string Album { get { return _song.Album; } set { _song.Album = value; } }

        [NotNull]
        [MaxLength(255)]
        public string FilePath { get { return _song.FilePath; } set { _song.FilePath = value; } }

        /// <summary>
        /// Unique makes SQLite reject a second row with the same FileHash, so two entries for one
        /// hash cannot be stored.
        /// </summary>
        [Unique]
        public UInt32 FileHash { get { return _song.FileHash; } set { _song.FileHash = value; } }

        public SongTypes SongType { get { return _song.SongType; } set { _song.SongType = value; } }

        public string SmallAlbumImageUri { get { return _song.SmallAlbumImageUri; } set { _song.SmallAlbumImageUri = value; } }

        public string MediumAlbumImageUri { get { return _song.MediumAlbumImageUri; } set { _song.MediumAlbumImageUri = value; } }

        public string LargeAlbumImageUri { get { return _song.LargeAlbumImageUri; } set { _song.LargeAlbumImageUri = value; } }

        public Song BaseSong { get { return _song; } }

        #endregion

        #region Constructors

        public SQLiteSong(Song song)
        {
            _song = song;
        }

        /// <summary>
        /// Without this new Song, every property setter would dereference a null _song.
        /// </summary>
        public SQLiteSong()
        {
            _song = new Song();
        }

        #endregion

    }
}
