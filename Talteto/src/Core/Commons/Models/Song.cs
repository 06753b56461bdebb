/*
 * Holds one song's metadata, file location, image paths and playback values, and raises
 * PropertyChanged when most of them are set. Nearly all setters go through SetProperty, which
 * stores the value and notifies on every assignment. RecordingMode, SongType, PlaylistName and
 * PlaylistAsCompilation bypass it and raise nothing. Equality and hashing use only disc, track,
 * title, artist, album and file path. Blank strings count as equal, so two instances with
 * different Ids can still compare equal.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Talteto.Core.Commons.Enums;
using Talteto.Core.Commons.IO.Helpers;

namespace Talteto.Core.Commons.Models
{
    /// <summary>
    /// Holds information about songs.
    /// </summary>
    public class Song : INotifyPropertyChanged
    {
        #region Fields

        private Guid _id;
        private int _discId;
        private int _trackNumber;
        private string _artist;
        private string _title;
        private string _album;
        private string _filePath;
        private SongTypes _songType;
        private string _smallAlbumImageUri;
        private string _mediumAlbumImageUri;
        private string _largeAlbumImageUri;
        private uint _fileHash;
        private int _playbackPosition;
        private int _playbackDuration;

        #endregion

        #region Properties

        public Guid Id
        {
            get { return _id; }
            // Setting Id notifies like the other values, but Id takes no part in Equals or
            // GetHashCode.
            set { SetProperty(ref _id, value); }
        }

        /// <summary>
        /// Original recording mode. [Used for export]
        /// </summary>
        public RecordingMode RecordingMode
        {
            // Writes the field directly, so no PropertyChanged is raised for this property.
            get { return _recordingMode; }
            set { _recordingMode = value; }
        }

        /// <summary>
        /// The Disc id (Disc 2-x) of a Song within it's album (spans multiple discs).
        /// Attention: This value is 0-Based!
        /// </summary>
        public int DiscId
        {
            get { return _discId; }
            set { SetProperty(ref _discId, value); }
        }

        /// <summary>
        /// The Tracknumber of a Song within it's album (spans multiple discs).
        /// Attention: This value is 0-Based!
        /// </summary>
        public int TrackNumber
        {
            get { return _trackNumber; }
            set { SetProperty(ref _trackNumber, value); }
        }

        /// <summary>
        /// Artist.
        /// </summary>
        public string Artist
        {
            get { return _artist; }
            set { SetProperty(ref _artist, value); }
        }

        /// <summary>
        /// Title.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        /// <summary>
        /// Album the song is listed in.
        /// </summary>
        public string Album
        {
            get { return _album; }
            set { SetProperty(ref _album, value); }
        }

        /// <summary>
        /// A plain public field: assigning it raises no notification. Playlist.Add fills it in
        /// compilation mode.
        /// </summary>
        public string PlaylistName;

        /// <summary>
        /// (Full) path to file.
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
            set { SetProperty(ref _filePath, value); }
        }

        /// <summary>
        /// Hash of the file (xxHash).
        /// </summary>
        public uint FileHash
        {
            get { return _fileHash; }
            set { SetProperty(ref _fileHash, value); }
        }

        /// <summary>
        /// Type of the song (mass record / [A-Side / B-Side]).
        /// </summary>
        public SongTypes SongType
        {
            get { return _songType; }
            // Like RecordingMode, this setter bypasses SetProperty and notifies nobody.
            set { _songType = value; }
        }

        /// <summary>
        /// Absolute path to small image.
        /// </summary>
        public string SmallAlbumImageUri
        {
            get { return _smallAlbumImageUri; }
            set { SetProperty(ref _smallAlbumImageUri, value); }
        }

        /// <summary>
        /// Absolute path to medium image.
        /// </summary>
        public string MediumAlbumImageUri
        {
            get { return _mediumAlbumImageUri; }
            set { SetProperty(ref _mediumAlbumImageUri, value); }
        }

        /// <summary>
        /// Absolute path to large image.
        /// </summary>
        public string LargeAlbumImageUri
        {
            get { return _largeAlbumImageUri; }
            set { SetProperty(ref _largeAlbumImageUri, value); }
        }

        /// <summary>
        /// Position of playback (if available).
        /// </summary>
        public int PlaybackPosition
        {
            get { return _playbackPosition; }
            set { SetProperty(ref _playbackPosition, value); }
        }

        /// <summary>
        /// Duration of playback.
        /// </summary>
        public int PlaybackDuration
        {
            get { return _playbackDuration; }
            set { SetProperty(ref _playbackDuration, value); }
        }

        /// <summary>
        /// An auto-property, so changes raise no PropertyChanged.
        /// </summary>
        public bool PlaylistAsCompilation { get; set; }

        /// <summary>
        /// Defaults to Single, which is the mode a song built with the parameterless constructor
        /// keeps.
        /// </summary>
        private RecordingMode _recordingMode = RecordingMode.Single;

        #endregion

        #region Constructors

        public Song(RecordingMode recordingMode)
        {
            RecordingMode = recordingMode;

            // Every instance gets a new Guid, whichever constructor is used.
            this.Id = Guid.NewGuid();
        }

        public Song()
        {
            //Default value
            this.Id = Guid.NewGuid();
        }

        #endregion

        #region Overrides

        public override string ToString()
        {
            string toString;
            // Title comes first. Example: Title "Intro" with a blank Artist gives "Intro - Unknown
            // Artist"; both blank give an empty string.
            if (!String.IsNullOrWhiteSpace(Artist) && !String.IsNullOrWhiteSpace(Title))
                toString = String.Format("{0} - {1}", Title, Artist);
            else if (!String.IsNullOrWhiteSpace(Title))
                toString = String.Format("{0} - Unknown Artist", Title);
            else if (!String.IsNullOrWhiteSpace(Artist))
                toString = String.Format("Unknown Title - {0}", Artist);
            else
                toString = String.Empty;

            return toString;
        }
        public override bool Equals(object obj)
        {
            // Null or any object that is not a Song yields false.
            var song = obj as Song;
            return song != null && this.Equals(song);
        }
        public bool Equals(Song song)
        {
            if (song == null)
                return false;
            // The four string checks start true only when both sides are blank. Null, "" and
            // whitespace all match one another.
            var isDiscIdSame = this.DiscId == song.DiscId;
            var isTrackNumberSame = this.TrackNumber == song.TrackNumber;
            var isTitleSame = String.IsNullOrWhiteSpace(this.Title) && String.IsNullOrWhiteSpace(song.Title);
            var isArtistSame = String.IsNullOrWhiteSpace(this.Artist) && String.IsNullOrWhiteSpace(song.Artist);
            var isAlbumSame = String.IsNullOrWhiteSpace(this.Album) && String.IsNullOrWhiteSpace(song.Album);
            var isFilePathSame = String.IsNullOrWhiteSpace(this.FilePath) && String.IsNullOrWhiteSpace(song.FilePath);

            // Otherwise the strings must be exactly equal under ordinal, case-sensitive ==. For
            // example, "Abba" and "ABBA" differ.
            if (isTitleSame == false)
                isTitleSame = this.Title == song.Title;
            if (isArtistSame == false)
                isArtistSame = this.Artist == song.Artist;
            if (isAlbumSame == false)
                isAlbumSame = this.Album == song.Album;
            if (isFilePathSame == false)
                isFilePathSame = this.FilePath == song.FilePath;

            // Id, FileHash, playback values, SongType and RecordingMode are ignored, so a re-read
            // copy of the same file compares equal.
            return isTitleSame && isArtistSame && isAlbumSame && isFilePathSame && isDiscIdSame && isTrackNumberSame;
        }

        /// <summary>
        /// Blank strings add nothing to the hash. This matches Equals treating all blanks as equal:
        /// a null title and a "  " title give the same code.
        /// </summary>
        public override int GetHashCode()
        {
            int hashcode = 13;

            // Each non-blank field multiplies the running value by 7 and adds its own hash. Track
            // and disc numbers are always mixed in last.
            if (!String.IsNullOrWhiteSpace(this.Title)) hashcode = (hashcode * 7) + this.Title.GetHashCode();
            if (!String.IsNullOrWhiteSpace(this.Artist)) hashcode = (hashcode * 7) + this.Artist.GetHashCode();
            if (!String.IsNullOrWhiteSpace(this.Album)) hashcode = (hashcode * 7) + this.Album.GetHashCode();
            if (!String.IsNullOrWhiteSpace(this.FilePath)) hashcode = (hashcode * 7) + this.FilePath.GetHashCode();
            hashcode = (hashcode * 7) + this.TrackNumber.GetHashCode();
            hashcode = (hashcode * 7) + this.DiscId.GetHashCode();

            return hashcode;
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invokes PropertyChanged event.
        /// </summary>
        /// <param name="propertyName"></param>
        private void InvokePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Checks if property has changed and notifies ui.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="storage"></param>
        /// <param name="value"></param>
        /// <param name="propertyName"></param>
        private void SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            //Skip self assignment check - mayor performance impact
            storage = value;
            // Fires on every assignment, even when the value is unchanged, so listeners may see
            // repeated events for the same value.
            InvokePropertyChanged(propertyName);
        }
        #endregion
    }
}
